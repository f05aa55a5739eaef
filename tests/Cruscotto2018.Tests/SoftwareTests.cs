/*
 * Tests the product page that Home opens from IdPaginaDIC. Each test starts Home on a
 * configuration whose registry paths point at a test key under HKEY_CURRENT_USER, queues a handler
 * for FrmSoftware with Ui.When, then presses IdPaginaDIC to open it. The handler reads and presses
 * the page's elements, and Home's InstallList shows what the page handed back. Dispose removes the
 * test key after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace Cruscotto2018.Tests
{
	public class SoftwareTests : IDisposable
	{
		public const string TestKey = @"HKEY_CURRENT_USER\Software\Cruscotto2018Test";

		/// <summary>
		/// Points the products' registry values at HKEY_CURRENT_USER, which Mono keeps in files.
		/// </summary>
		public static void TestRegistry(XmlDocument config)
		{
			// Every occurrence of the prefix in the whole document is replaced, and LoadXml
			// reloads the caller's own document.
			config.LoadXml(config.OuterXml.Replace(@"HKEY_LOCAL_MACHINE\SOFTWARE\SolraDex", TestKey));
		}

		public void Dispose()
		{
			// Passing false means no error when a test never wrote the key.
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\Cruscotto2018Test", false);
		}

		/// <summary>
		/// Installs BEP: the registry names its folder, which holds Base.exe, a script leaving a file.
		/// </summary>
		static string InstallBase()
		{
			string folder = Path.Combine(Ui.DataDir, "Base");
			Directory.CreateDirectory(folder);
			string exe = Path.Combine(folder, "Base.exe");
			// The script creates "avviato" beside itself, so a test can tell that it was launched.
			File.WriteAllText(exe, "#!/bin/sh\ntouch \"$(dirname \"$0\")/avviato\"\n");
			Ui.Chmod(exe);
			// The "Percorso" value holds the folder, which the page then reports as "Installato".
			Registry.SetValue(TestKey + @"\Base", "Percorso", folder);
			return folder;
		}

		static bool Ticked(Form form, string id)
		{
			return Ui.Element(form, "Check_" + id).GetAttribute("checked") == "True";
		}

		static InstallInfo.InstalledStateType State(string id)
		{
			// Single throws if the id is missing or appears twice.
			return Home.InstallList.Single(i => i.Id == id).InstalledState;
		}

		[Fact]
		public void ThePageShowsTheProductsInColumnsWithTheirNoteAndStateAndRunsAnInstalledOne()
		{
			string zip = Path.Combine(Path.GetTempPath(), "SetupLite.zip");
			Ui.Run(() =>
			{
				Home home = Ui.StartHome(TestRegistry);
				string baseFolder = InstallBase();
				// An empty SetupDic.exe is enough for DIC to show "Setup presente".
				File.WriteAllText(Path.Combine(Ui.DataDir, "SetupDic.exe"), "");
				File.WriteAllText(zip, "");
				// This is queued before IdPaginaDIC is pressed; Ui.Run fails if no FrmSoftware
				// comes.
				Ui.When<FrmSoftware>(f =>
				{
					string[] Column(string id)
					{
						return Ui.Element(f, id).Children.Cast<HtmlElement>().Select(e => e.Id).ToArray();
					}
					Assert.Equal(new[] { "IdRepItem_1", "IdRepItem_2", "IdRepItem_3" }, Column("InstalledContent"));
					Assert.Equal(new[] { "IdRepItem_7", "IdRepItem_8" }, Column("InstalledContent1"));
					Assert.Empty(Column("InstalledContent2"));
					Assert.NotNull(Ui.Element(f, "InstalledContent1").FindChild("Check_WEB"));

					Assert.Equal("Installato", Ui.Element(f, "Stato_BEP").InnerText);
					Assert.Equal("Setup presente", Ui.Element(f, "Stato_DIC").InnerText);
					Assert.Equal("Da installare dal file " + zip, Ui.Element(f, "Stato_LITE").InnerText);
					Assert.Equal("Non disponibile", Ui.Element(f, "Stato_WEB").InnerText);
					// An empty hidden attribute means DIC's note is shown.
					Assert.Equal("", Ui.Element(f, "Nota_DIC").GetAttribute("hidden"));
					Assert.Equal("hidden", Ui.Element(f, "Nota_BEP").GetAttribute("hidden"));

					Ui.Press(f, "Avvia_BEP");
					Ui.WaitFor(() => File.Exists(Path.Combine(baseFolder, "avviato")));
					Ui.Press(f, "IdCancel");
				});
				Ui.Press(home, "IdPaginaDIC");
				home.Close();
			});
			File.Delete(zip);
		}

		[Fact]
		public void TickingFollowsRequirementsExclusionsAndModesAndOnlyOkHandsTheSelectionToHome()
		{
			Ui.Run(() =>
			{
				Home home = Ui.StartHome(TestRegistry);
				Ui.When<FrmSoftware>(f =>
				{
					// Ticking F24 also ticks DIC and BEP, which it requires.
					Ui.Press(f, "Check_F24");
					Assert.True(Ticked(f, "F24") && Ticked(f, "DIC") && Ticked(f, "BEP"));
					// Unticking DIC also unticks F24, which needs it.
					Ui.Press(f, "Check_DIC");
					Assert.False(Ticked(f, "DIC") || Ticked(f, "F24"));
					Ui.Press(f, "Check_DIC");
					// LITE excludes DIC, so ticking it unticks DIC.
					Ui.Press(f, "Check_LITE");
					Assert.True(Ticked(f, "LITE"));
					Assert.False(Ticked(f, "DIC"));
					// This is queued before WEB is pressed, so the message box that WEB raises
					// gets OK, and its text is kept for the check below.
					Ui.Answer(DialogResult.OK);
					Ui.Press(f, "Check_WEB");
					Ui.Press(f, "Check_BEP");
					Assert.True(Ticked(f, "BEP"));
					Ui.Press(f, "IdOk");
				});
				Ui.Press(home, "IdPaginaDIC");
				Assert.Equal(new[] { string.Format(M.Msg("172"), "Servizi web") }, Ui.Messages);
				// Only the products ticked when OK was pressed become Selezionato; WEB stays
				// Nullo.
				Assert.Equal(InstallInfo.InstalledStateType.Selezionato, State("BEP"));
				Assert.Equal(InstallInfo.InstalledStateType.Selezionato, State("LITE"));
				Assert.Equal(InstallInfo.InstalledStateType.Nullo, State("DIC"));
				Assert.Equal(InstallInfo.InstalledStateType.Nullo, State("F24"));
				Assert.Equal(InstallInfo.InstalledStateType.Nullo, State("WEB"));

				Ui.When<FrmSoftware>(f =>
				{
					Assert.True(Ticked(f, "LITE"));
					// The reopened page still shows LITE; DIC ticked here is dropped by Cancel.
					Ui.Press(f, "Check_DIC");
					Ui.Press(f, "IdCancel");
				});
				Ui.Press(home, "IdPaginaDIC");
				Assert.Equal(InstallInfo.InstalledStateType.Nullo, State("DIC"));
				home.Close();
			});
		}
	}
}
