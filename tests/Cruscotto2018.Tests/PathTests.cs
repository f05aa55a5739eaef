/*
 * Tests the FrmPath and FrmPathAltri dialogs opened by Home's IdPercorsi, reading and setting page
 * elements by id. Checked and Check treat the "checked" attribute as the strings "True" and
 * "False". Stored reads Home.mDocImpostazioni, whose contents OK saves to Impostazioni.xml. Mode
 * always unchecks IdRadioServerClient, so only the mode given to it stays set.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Cruscotto2018.Tests
{
	public class PathTests
	{
		static bool Checked(Form form, string id)
		{
			return Ui.Element(form, id).GetAttribute("checked") == "True";
		}

		static void Check(Form form, string id, bool value)
		{
			Ui.Element(form, id).SetAttribute("checked", value.ToString());
		}

		static string Value(Form form, string id)
		{
			return Ui.Element(form, id).GetAttribute("value");
		}

		static string Stored(string name)
		{
			return XmlHelper.StringValue(Home.mDocImpostazioni, name);
		}

		static void Mode(Form form, bool mono, bool multi, bool server, bool client)
		{
			Check(form, "IdRadioMono", mono);
			Check(form, "IdRadioMulti", multi);
			Check(form, "IdRadioServerClient", false);
			Check(form, "IdServer", server);
			Check(form, "IdClient", client);
		}

		static void Proxy(Form form, bool on, string address, string port)
		{
			Check(form, "ckbProxy", on);
			Ui.Type(form, "indirizzo", address);
			Ui.Type(form, "porta", port);
		}

		[Fact]
		public void FirstOpenShowsMultiAndClientThenOkStoresThePageAndTheNextStartShowsItAgain()
		{
			Ui.Run(() =>
			{
				Home home = Ui.StartHome();
				Ui.When<FrmPath>(f =>
				{
					// First-open defaults: Multi and Client checked, folder "Cnm".
					Assert.True(Checked(f, "IdRadioMulti"));
					Assert.True(Checked(f, "IdClient"));
					Assert.False(Checked(f, "IdRadioMono"));
					Assert.False(Checked(f, "IdServer"));
					Assert.Equal("Cnm", Value(f, "IdPercorsoClient"));
					Mode(f, true, false, false, true);
					// Each drive is stored joined with the folder, e.g. "D:/" gives "D:/Cnm".
					// IdDriveLocale lands in PercorsoClientServer and IdDriveServerClient in
					// PercorsoServerClient.
					Ui.Type(f, "IdDriveClient", "D:/");
					Ui.Type(f, "IdDriveServer", "F:/");
					Ui.Type(f, "IdDriveServerClient", "G:/");
					Ui.Type(f, "IdDriveLocale", "E:/");
					Proxy(f, true, "proxy.local", "8080");
					Ui.Type(f, "utente", "u");
					Ui.Type(f, "password", "p");
					Ui.Press(f, "IdOk");
				});
				Ui.Press(home, "IdPercorsi");
				home.Close();

				// The stored values are asserted on a new Home before it is shown.
				home = new Home();
				Assert.Equal("True", Stored("root/Path/RadioMono"));
				Assert.Equal("False", Stored("root/Path/RadioMulti"));
				Assert.Equal("False", Stored("root/Path/CheckboxServer"));
				Assert.Equal("True", Stored("root/Path/CheckboxClient"));
				Assert.Equal("D:/Cnm", Stored("root/Path/PercorsoClient"));
				Assert.Equal("F:/Cnm", Stored("root/Path/PercorsoServer"));
				Assert.Equal("G:/Cnm", Stored("root/Path/PercorsoServerClient"));
				Assert.Equal("E:/Cnm", Stored("root/Path/PercorsoClientServer"));
				Assert.Equal("True", Stored("root/CheckProxy"));
				Assert.Equal("proxy.local", Stored("root/ProxyUrl"));
				Assert.Equal("8080", Stored("root/ProxyPort"));
				Assert.Equal("u", Stored("root/ProxyUser"));
				Assert.Equal("p", Stored("root/ProxyPassword"));
				home.Show();
				Ui.WaitFor(() => Ui.Browser(home).ObjectForScripting != null);
				Ui.When<FrmPath>(f =>
				{
					Assert.True(Checked(f, "IdRadioMono"));
					Assert.False(Checked(f, "IdRadioMulti"));
					Assert.Equal("D:/", Value(f, "IdDriveClient"));
					Assert.Equal("F:/", Value(f, "IdDriveServer"));
					Assert.Equal("G:/", Value(f, "IdDriveServerClient"));
					Assert.Equal("E:/", Value(f, "IdDriveLocale"));
					Assert.Equal("Cnm", Value(f, "IdPercorsoServer"));
					Assert.True(Checked(f, "ckbProxy"));
					Assert.Equal("8080", Value(f, "porta"));
					// The stored Mono mode shows the Mono section (empty hidden attribute) and
					// hides the Multi one.
					Assert.Equal("", Ui.Element(f, "IdSezioneMono").GetAttribute("hidden"));
					Assert.Equal("hidden", Ui.Element(f, "IdSezioneMulti").GetAttribute("hidden"));
					Ui.Press(f, "IdOk");
				});
				Ui.Press(home, "IdPercorsi");
				// OK with no changes keeps the local drive's path.
				Assert.Equal("E:/Cnm", Stored("root/Path/PercorsoClientServer"));
				home.Close();
			});
		}

		[Fact]
		public void ProxyAndMonoChecksShowTheirMessageKeepTheDialogOpenAndSaveNothing()
		{
			Ui.Run(() =>
			{
				Home home = Ui.StartHome();
				Ui.When<FrmPath>(f =>
				{
					// Cases: empty address, empty port, a non-numeric port, 0 and 70000. Expected
					// ids are 106, 107, 108, 109 and 109, so both 0 and 70000 fail the same range
					// check.
					string[][] proxies = { new[] { "", "8080" }, new[] { "proxy", "" }, new[] { "proxy", "80a" }, new[] { "proxy", "0" }, new[] { "proxy", "70000" } };
					foreach (string[] p in proxies)
					{
						Mode(f, false, true, false, true);
						Proxy(f, true, p[0], p[1]);
						Ui.Answer(DialogResult.OK);
						Ui.Press(f, "IdOk");
						Assert.True(f.Visible);
					}
					// Mono with a blank local drive and the proxy off gives 165.
					Mode(f, true, false, false, true);
					Ui.Type(f, "IdDriveLocale", " ");
					Proxy(f, false, "", "");
					Ui.Answer(DialogResult.OK);
					Ui.Press(f, "IdOk");
					Assert.True(f.Visible);
					Ui.Press(f, "IdCancel");
				});
				Ui.Press(home, "IdPercorsi");
				Assert.Equal(new[] { "106", "107", "108", "109", "109", "165" }.Select(M.Msg), Ui.Messages);
				// Failed checks save nothing: RadioMulti stays empty and no Impostazioni.xml is
				// written.
				Assert.Equal("", Stored("root/Path/RadioMulti"));
				Assert.False(File.Exists(Path.Combine(Ui.DataDir, "Impostazioni.xml")));
				home.Close();
			});
		}

		[Fact]
		public void PreviousYearQuestionAnsweredNoKeepsTheDialogOpenAndYesGoesOn()
		{
			Ui.Run(() =>
			{
				Home home = Ui.StartHome();
				Ui.When<FrmPath>(f =>
				{
					// Multi with Server asks the question of message 174. No keeps the dialog
					// open; Yes goes on, stores the mode and writes the file.
					Mode(f, false, true, true, false);
					Ui.Answer(DialogResult.No);
					Ui.Press(f, "IdOk");
					Assert.True(f.Visible);
					Mode(f, false, true, true, false);
					Ui.Answer(DialogResult.Yes);
					Ui.Press(f, "IdOk");
				});
				Ui.Press(home, "IdPercorsi");
				Assert.Equal(2, Ui.Messages.Count);
				Assert.Equal(string.Format(M.Msg("174"), "Dichiarazioni dell'anno precedente"), Ui.Messages[0]);
				Assert.Equal("True", Stored("root/Path/CheckboxServer"));
				Assert.True(File.Exists(Path.Combine(Ui.DataDir, "Impostazioni.xml")));
				home.Close();
			});
		}

		[Fact]
		public void OtherRequirementsStoreTheLocalDriveChosenInFrmPathAltriAndClose()
		{
			Ui.Run(() =>
			{
				Home home = Ui.StartHome();
				// FrmPathAltri, opened from IdRequisitiAltri, stores its local drive as E:/Cnm in
				// PercorsoClientServer and in the saved file.
				Ui.When<FrmPath>(f => Ui.Press(f, "IdRequisitiAltri"));
				Ui.When<FrmPathAltri>(f =>
				{
					Ui.Type(f, "IdDriveLocale", "E:/");
					Ui.Press(f, "IdOk");
				});
				Ui.Press(home, "IdPercorsi");
				Assert.Equal("E:/Cnm", Stored("root/Path/PercorsoClientServer"));
				Assert.Contains("E:/Cnm", File.ReadAllText(Path.Combine(Ui.DataDir, "Impostazioni.xml")));
				home.Close();
			});
		}

		[Fact]
		public void BrowsingADriveReturnsTheChosenDriveAndSetsOrClearsTheServerFolder()
		{
			Ui.Run(() =>
			{
				Home home = Ui.StartHome();
				Ui.When<FrmPath>(f =>
				{
					Ui.When<ChooseDrive>(c =>
					{
						// ChooseDrive must have exactly one ListBox. Choosing "/" sets the server
						// drive and keeps the folder "Cnm".
						ListBox drives = c.Controls.OfType<ListBox>().Single();
						drives.SelectedItem = "/";
						((Button)c.AcceptButton).PerformClick();
					});
					Ui.Press(f, "IdSfogliaServer");
					Assert.Equal("/", Value(f, "IdDriveServer"));
					Assert.Equal("Cnm", Value(f, "IdPercorsoServer"));

					// A share path accepted unchanged keeps the drive but clears the server folder
					// to "".
					Ui.Type(f, "IdDriveServer", @"\\server\share");
					Ui.When<ChooseDrive>(c => ((Button)c.AcceptButton).PerformClick());
					Ui.Press(f, "IdSfogliaServer");
					Assert.Equal(@"\\server\share", Value(f, "IdDriveServer"));
					Assert.Equal("", Value(f, "IdPercorsoServer"));

					Ui.Type(f, "IdDriveClient", "D:/");
					// Cancel leaves the client drive as typed.
					Ui.When<ChooseDrive>(c => ((Button)c.CancelButton).PerformClick());
					Ui.Press(f, "IdSfogliaClient");
					Assert.Equal("D:/", Value(f, "IdDriveClient"));
					Ui.Press(f, "IdCancel");
				});
				Ui.Press(home, "IdPercorsi");
				home.Close();
			});
		}
	}
}
