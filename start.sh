#!/usr/bin/env bash
# Builds and starts the program under Mono with the browser-engine stand-in, in a virtual X display.
# Optional arguments: configuration file, HTML folder, setup folder (as Program.Main takes them).
# The log file (App.config: Log/Cruscotto2018.log) is written below the current folder.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
dotnet build "$here/src" -c Release -nologo -v q >&2
dotnet build "$here/stubs/mono-webkit" -c Release -nologo -v q >&2
MONO_BROWSER_ENGINE=webkit MONO_PATH="$here/stubs/mono-webkit/bin/Release/net48" \
  xvfb-run -a mono "$here/src/bin/Release/net48/Cruscotto2018.exe" "$@"
