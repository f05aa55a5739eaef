using System.Diagnostics;

namespace Cruscotto2018
{
	/// <summary>
	/// Esecuzione di comandi attraverso la shell di Windows
	/// </summary>
	public static class CommandRunner
	{
		/// <summary>
		/// Esegue la riga di comando e ritorna quello che ha scritto
		/// </summary>
		public static string Run(string Command, bool ShowWindow)
		{
			ProcessStartInfo Info = new ProcessStartInfo("cmd.exe", "/c " + Command)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				CreateNoWindow = !ShowWindow
			};
			using (Process P = Process.Start(Info))
			{
				string Output = P.StandardOutput.ReadToEnd();
				P.WaitForExit();
				return Output;
			}
		}
	}
}
