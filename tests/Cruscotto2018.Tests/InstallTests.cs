/*
 * Tests the install run started from Home's IdInstalla, with shell scripts in the data folder
 * standing as the setup programs. Program writes a script that appends its name and arguments to
 * calls.log and then exits as told. Calls reads that log and deletes it, so each assert sees only
 * the calls made since the previous read. Settings writes the mode and paths straight into
 * Home.mDocImpostazioni, and Select replaces Home.InstallList; both must come before Install.
 * Registry keys set by a test are deleted in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Cruscotto2018.Tests
{
	public class InstallTests
	{
		/// <summary>
		/// The registry key handed to the programs; Mono splits a program's arguments by the shell's
		/// rules, where a backslash escapes, so the test data holds none.
		/// </summary>
		const string Reg = "Registro/Componenti";

		/// <summary>
		/// The caller's change runs after RegistryComponenti is set to Reg, so it can still rewrite
		/// the whole config.
		/// </summary>
		static Home Start(Action<XmlDocument> config = null)
		{
			return Ui.StartHome(c =>
			{
				c.SelectSingleNode("root/RegistryComponenti").InnerText = Reg;
				if (config != null) config(c);
			});
		}

		/// <summary>
		/// Writes a program of the setup folder: a script that records its name and arguments in
		/// calls.log, then runs the given shell statement (its exit).
		/// </summary>
		static void Program(string name, string exit)
		{
			string file = Path.Combine(Ui.DataDir, name);
			// printf writes the name and $* as one line, and dirname "$0" puts calls.log beside
			// the script, in the data folder.
			File.WriteAllText(file, "#!/bin/sh\nprintf '%s\\n' \"" + name + " $*\" >> \"$(dirname \"$0\")/calls.log\"\n" + exit + "\n");
			Ui.Chmod(file);
		}

		static string[] Calls()
		{
			string log = Path.Combine(Ui.DataDir, "calls.log");
			// No log means no program ran, giving an empty array. Deleting the log resets it for
			// the next Calls.
			string[] calls = File.Exists(log) ? File.ReadAllLines(log) : new string[0];
			File.Delete(log);
			return calls;
		}

		/// <summary>
		/// The setup folder of a working installation: every program exits 0 and the component
		/// files are already there.
		/// </summary>
		static void SetupFolder()
		{
			foreach (string name in new[] { "Controlli.exe", "Componenti.exe", "SetupBase.exe", "SetupDic.exe", "SetupLite.exe" })
				Program(name, "exit 0");
			// These two files are left empty; the download test deletes ndp48.exe to make the run
			// fetch it.
			File.WriteAllText(Path.Combine(Ui.DataDir, "ndp48.exe"), "");
			File.WriteAllText(Path.Combine(Ui.DataDir, "SQLEXPR.exe"), "");
		}

		/// <summary>
		/// Stores the flags as "True"/"False" from bool.ToString. The fixed client paths C:/Cnm and
		/// L:/Cnm reappear in the expected program arguments.
		/// </summary>
		static void Settings(bool mono, bool multi, bool server, bool client)
		{
			XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, "root/Path/RadioMono").InnerText = mono.ToString();
			XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, "root/Path/RadioMulti").InnerText = multi.ToString();
			XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, "root/Path/CheckboxServer").InnerText = server.ToString();
			XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, "root/Path/CheckboxClient").InnerText = client.ToString();
			XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, "root/Path/PercorsoClient").InnerText = "C:/Cnm";
			XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, "root/Path/PercorsoServer").InnerText = Server;
			XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, "root/Path/PercorsoClientServer").InnerText = "L:/Cnm";
		}

		/// <summary>
		/// The server folder: local, so a server run shares it.
		/// </summary>
		static string Server
		{
			get { return Path.Combine(Ui.DataDir, "Server"); }
		}

		static void Select(params string[] ids)
		{
			// With no ids the list ends empty, which the first test uses to run only the final
			// check.
			Home.InstallList.Clear();
			foreach (string id in ids)
				Home.InstallList.Add(new InstallInfo { Id = id, InstalledState = InstallInfo.InstalledStateType.Selezionato });
		}

		/// <summary>
		/// Presses Install on Home's page and returns the message shown at the end.
		/// </summary>
		static string Install(Home home, int messages = 1)
		{
			// Example: with 3 messages already shown and messages = 2, it gives two OK answers and
			// waits until 5 are shown; the last one is returned.
			int count = Ui.Messages.Count + messages;
			for (int i = 0; i < messages; i++) Ui.Answer(DialogResult.OK);
			Ui.Press(home, "IdInstalla");
			Ui.WaitFor(() => Ui.Messages.Count == count, 60000);
			return Ui.Messages.Last();
		}

		static InstallInfo.InstalledStateType State(string id)
		{
			// Single throws if the id is missing or listed twice.
			return Home.InstallList.Single(i => i.Id == id).InstalledState;
		}

		[Fact]
		public void ARunInEachModePassesItsArgumentsMergesLinkedProductsAndEndsWithTheFinalCheck()
		{
			Ui.Run(() =>
			{
				Home home = Start();
				SetupFolder();

				Settings(true, false, false, false);
				// Mono mode gives letter A and L:/Cnm paths. There is one Controlli "1" check per
				// product in order (Dic twice, for DIC and F24), then Componenti once. Then each
				// setup program runs once, DIC and F24 merged as "DIC,F24", and a final Controlli
				// "0" check follows.
				Select("BEP", "DIC", "F24");
				Assert.Equal(M.Msg("179"), Install(home));
				Assert.Equal(new[]
				{
					"Controlli.exe 1;A;L:/Cnm/Base",
					"Controlli.exe 2;A;L:/Cnm/Dic",
					"Controlli.exe 2;A;L:/Cnm/Dic",
					"Componenti.exe 6;A;L:/Cnm;;" + Reg + ";",
					"SetupBase.exe 0;Locale;L:/Cnm/Base;;;User;User;BEP",
					"SetupDic.exe 0;Locale;L:/Cnm/Dic;;;User;User;DIC,F24",
					"Controlli.exe 0;A;L:/Cnm;;" + Reg,
				}, Calls());
				Assert.True(new[] { "BEP", "DIC", "F24" }.All(id => State(id) == InstallInfo.InstalledStateType.AppenaInstallato));
				Assert.Equal("100", Ui.Element(home, "IdMeter").GetAttribute("value"));
				Assert.Equal("Completo", Ui.Element(home, "IdMeterText").InnerText);

				Select();
				Assert.Equal(M.Msg("179"), Install(home));
				Assert.Equal(new[] { "Controlli.exe 0;A;L:/Cnm;;" + Reg }, Calls());

				// Multi server mode gives letter B with every path under Server, shows two
				// messages, and creates the Server folder.
				Settings(false, true, true, false);
				Select("BEP");
				Assert.Equal(M.Msg("179"), Install(home, 2));
				Assert.True(Directory.Exists(Server));
				Assert.Equal(new[]
				{
					"Controlli.exe 1;B;" + Server + "/Base",
					"Componenti.exe 6;B;" + Server + ";;" + Reg + ";",
					"SetupBase.exe 0;Server;;;" + Server + "/Base;User;User;BEP",
					"Controlli.exe 0;B;" + Server + ";;" + Reg,
				}, Calls());

				// Client mode gives letter C: Componenti gets the local C:/Cnm, while the checks
				// and SetupBase get the server's Base folder.
				Settings(false, true, false, true);
				Select("BEP");
				Assert.Equal(M.Msg("179"), Install(home));
				Assert.Equal(new[]
				{
					"Controlli.exe 1;C;" + Server + "/Base",
					"Componenti.exe 6;C;C:/Cnm;;" + Reg + ";",
					"SetupBase.exe 0;Client;;C:/Cnm/Base;" + Server + "/Base;User;User;BEP",
					"Controlli.exe 0;C;" + Server + ";;" + Reg,
				}, Calls());
				home.Close();
			});
		}

		[Fact]
		public void ControlProgramFailuresGiveTheirMessageAndNoSetupRuns()
		{
			Ui.Run(() =>
			{
				Home home = Start();
				SetupFolder();
				Settings(true, false, false, false);
				Select("BEP");
				// Each pair is Controlli's exit code and the message id expected for it, formatted
				// with "Base". Only the first check is logged, so no setup runs.
				string[][] cases =
				{
					new[] { "2", "154" }, new[] { "3", "155" }, new[] { "4", "156" }, new[] { "100", "170" }, new[] { "1", "143" },
				};
				foreach (string[] c in cases)
				{
					Program("Controlli.exe", "exit " + c[0]);
					Assert.Equal(string.Format(M.Msg(c[1]), "Base"), Install(home));
					Assert.Equal(new[] { "Controlli.exe 1;A;L:/Cnm/Base" }, Calls());
				}
				// Exit code 5 ends with "***" after the single check.
				Program("Controlli.exe", "exit 5");
				Assert.Equal("***", Install(home));
				Assert.Single(Calls());

				// This script fails only when its first argument starts with "0;", the final
				// check, so everything before it passes and message 147 is shown.
				Program("Controlli.exe", "case \"$1\" in 0\\;*) exit 1;; esac");
				Assert.Equal(M.Msg("147"), Install(home));
				Assert.Equal("Controlli.exe 0;A;L:/Cnm;;" + Reg, Calls().Last());

				Program("Controlli.exe", "exit 0");
				// A failed SetupBase gives message 180 for "Base" and leaves BEP Selezionato
				// rather than installed.
				Program("SetupBase.exe", "exit 1");
				Select("BEP");
				Assert.Equal(string.Format(M.Msg("180"), "Base"), Install(home));
				Assert.Equal("SetupBase.exe 0;Locale;L:/Cnm/Base;;;User;User;BEP", Calls().Last());
				Assert.Equal(InstallInfo.InstalledStateType.Selezionato, State("BEP"));

				Program("SetupDic.exe", "exit 1");
				Select("DIC", "F24");
				// For the Dic program the message argument is the text for id 162, not a literal
				// name. The bare Calls() only clears the log before the retry.
				Assert.Equal(string.Format(M.Msg("180"), M.Msg("162")), Install(home));
				Calls();
				Program("SetupDic.exe", "exit 0");
				Install(home);
				Assert.Contains("SetupDic.exe 0;Locale;L:/Cnm/Dic;;;User;User;DIC,F24", Calls());
				Assert.True(new[] { "DIC", "F24" }.All(id => State(id) == InstallInfo.InstalledStateType.AppenaInstallato));
				home.Close();
			});
		}

		[Fact]
		public void CommonComponentsFailureGivesMessage153AndSqlServer2008TurnsSInto7()
		{
			string sql = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Microsoft SQL Server\";
			Ui.Run(() =>
			{
				Home home = Start();
				SetupFolder();
				Settings(false, true, false, true);
				Select("BEP");
				Program("Componenti.exe", "exit 1");
				// Componenti failing gives 153, and the log stops right after it.
				Assert.Equal(M.Msg("153"), Install(home));
				Assert.Equal(new[] { "Controlli.exe 1;C;" + Server + "/Base", "Componenti.exe 6;C;C:/Cnm;;" + Reg + ";" }, Calls());

				Program("Componenti.exe", "exit 0");
				// Selecting LITE turns Componenti's first argument into "6,S".
				Select("LITE");
				Assert.Equal(M.Msg("153"), Install(home));
				Assert.Equal("Componenti.exe 6,S;C;C:/Cnm;;" + Reg + ";", Calls().Last());

				// With an instance whose Setup Version is 10.50.1600.1, the S in that argument
				// becomes 7.
				Registry.SetValue(sql + @"Instance Names\SQL", "MSSQLSERVER", "MSSQL10.MSSQLSERVER");
				Registry.SetValue(sql + @"MSSQL10.MSSQLSERVER\Setup", "Version", "10.50.1600.1");
				try
				{
					Assert.Equal(M.Msg("153"), Install(home));
					Assert.Equal("Componenti.exe 6,7;C;C:/Cnm;;" + Reg + ";", Calls().Last());
				}
				finally
				{
					// Passing false means no exception if the key is already gone.
					Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Microsoft SQL Server", false);
				}
				home.Close();
			});
		}

		[Fact]
		public void GlobalChecksKeepOnlyTheComponentsStillMissing()
		{
			string ndp = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\";
			Ui.Run(() =>
			{
				Home home = Start();
				Settings(false, true, true, false);
				// Observed results: "3,6,7,8,9,X" is left whole (returning true), "6,8,9" loses 8,
				// and "8,S" is unchanged.
				Home.ListaComponentiNecessari = "3,6,7,8,9,X";
				Assert.True(SetupWorkerClass.PulisciControlliGlobali());
				Assert.Equal("3,6,7,8,9,X", Home.ListaComponentiNecessari);

				Home.ListaComponentiNecessari = "6,8,9";
				SetupWorkerClass.PulisciControlliGlobali();
				Assert.Equal("6,9", Home.ListaComponentiNecessari);
				Home.ListaComponentiNecessari = "8,S";
				SetupWorkerClass.PulisciControlliGlobali();
				Assert.Equal("8,S", Home.ListaComponentiNecessari);

				// With these NDP keys present, "3,6,7,8,9" shrinks to "3,7".
				Registry.SetValue(ndp + @"v4\Full", "Install", 1);
				Registry.SetValue(ndp + @"v4\Full", "Release", 393295);
				Registry.SetValue(ndp + "v3.5", "Install", 1);
				try
				{
					Home.ListaComponentiNecessari = "3,6,7,8,9";
					SetupWorkerClass.PulisciControlliGlobali();
					Assert.Equal("3,7", Home.ListaComponentiNecessari);
				}
				finally
				{
					Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\NET Framework Setup", false);
				}
				home.Close();
			});
		}

		[Fact]
		public void MissingComponentsAreDownloadedFromTheConfiguredServerAndAFailedDownloadStops()
		{
			int port;
			// Port 0 takes a free port; it is read and released so the Python server can bind it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string served = Path.Combine(Path.GetTempPath(), "cruscotto-served-" + port);
			Directory.CreateDirectory(Path.Combine(served, "componenti"));
			// A 200000-byte file, whose size is checked after the download.
			File.WriteAllText(Path.Combine(served, "componenti", "ndp48.exe"), new string('x', 200000));
			Process server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory " + served) { UseShellExecute = false, RedirectStandardError = true });
			try
			{
				Ui.Run(() =>
				{
					// Points the download address in the config at the local server's port.
					Home home = Start(c => c.LoadXml(c.OuterXml.Replace("http://localhost:8000/", "http://127.0.0.1:" + port + "/")));
					SetupFolder();
					string component = Path.Combine(Ui.DataDir, "ndp48.exe");
					File.Delete(component);
					Settings(true, false, false, false);
					Select("BEP");
					// Waits until the server accepts connections before installing.
					Ui.WaitFor(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
					Assert.Equal(M.Msg("179"), Install(home));
					Assert.Equal(200000, new FileInfo(component).Length);

					File.Delete(component);
					// With the server gone, the download fails with 178, leaves no file, and the
					// run stops after the first check.
					server.Kill();
					server.WaitForExit();
					Calls();
					Select("BEP");
					Assert.Equal(string.Format(M.Msg("178"), "Microsoft .NET Framework 4.8"), Install(home));
					Assert.False(File.Exists(component));
					Assert.Equal(new[] { "Controlli.exe 1;A;L:/Cnm/Base" }, Calls());
					home.Close();
				});
			}
			finally
			{
				// Stops the server if still running and removes the served folder, whether or not
				// the test passed.
				if (!server.HasExited) server.Kill();
				Directory.Delete(served, true);
			}
		}

		[Fact]
		public void TheMeterIsHalvedForTheFirstPhaseAndShiftedForTheSecond()
		{
			Ui.Run(() =>
			{
				Home home = Start();
				SetupWorkerClass worker = new SetupWorkerClass { home = home };
				// Worked: SetSetupMeter(30) shows 15 in phase 0 (halved), 65 in phase 1 (50 + 15),
				// and 30 in phase -1 (unchanged).
				int[] phases = { 0, 1, -1 };
				int[] shown = { 15, 65, 30 };
				for (int i = 0; i < phases.Length; i++)
				{
					home.FaseServerClient = phases[i];
					worker.SetSetupMeter(30, "Fase " + i);
					// Waits for the text so the value is read after the update.
					Ui.WaitFor(() => Ui.Element(home, "IdMeterText").InnerText == "Fase " + i);
					Assert.Equal(shown[i].ToString(), Ui.Element(home, "IdMeter").GetAttribute("value"));
				}
				home.Close();
			});
		}
	}
}
