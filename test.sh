#!/usr/bin/env bash
# Builds the program, the browser-engine stand-in and the tests, then runs all tests with xunit's
# console runner under Mono, in a virtual X display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Cruscotto2018.Tests -c Release -nologo -v q
out="$PWD/tests/Cruscotto2018.Tests/bin/Release/net48"
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
MONO_BROWSER_ENGINE=webkit MONO_PATH="$out" xvfb-run -a mono "$runner" "$out/Cruscotto2018.Tests.dll" -parallel none
