/*
 * Tests the registration dialog, the VAT and tax-code checks, and two other dialogs reached from
 * Home's page. The dialog tests start Home, set a handler for the dialog before pressing the
 * button that opens it, and then read the results. They read Home.mDocAnagrafica, which is static,
 * so asserts can read it both after a dialog closes and after a second Home starts. The check
 * tests call PartitaIva and CodiceFiscale directly with fixed strings.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Cruscotto2018.Tests
{
	public class AnagraficaTests
	{
		/// <summary>
		/// Fills only the three fields that the failing-check cases vary; the code fields are typed
		/// separately where they matter.
		/// </summary>
		static void Fill(Form form, string denominazione, string nome, string piva)
		{
			Ui.Type(form, "IdDenominazione", denominazione);
			Ui.Type(form, "IdNome", nome);
			Ui.Type(form, "IdPIVA", piva);
		}

		[Fact]
		public void RegistrationIsSavedAndReadBackOnTheNextStartKeepingTheInstallationId()
		{
			Ui.Run(() =>
			{
				Home home = Ui.StartHome();
				Ui.When<FrmAnagrafica>(f =>
				{
					// The spaces around the name must not survive: the stored Denominazione is
					// asserted as "Rossi Srl" after the restart.
					Fill(f, " Rossi Srl ", "Mario", "12345678903");
					Ui.Type(f, "IdCodCli", "C01");
					Ui.Type(f, "IdCodMySupport", "MS9");
					Ui.Press(f, "IdOk");
				});
				Ui.Press(home, "IdAnagrafica");
				// This IDImpianto is compared again after the restart and a cancelled reopen, so
				// it must be saved with the registration and not made anew on later opens.
				string id = XmlHelper.StringValue(Home.mDocAnagrafica, "root/IDImpianto");
				Assert.NotEmpty(id);
				home.Close();

				// A second Home over the same data folder; the three asserts that follow expect
				// the values typed in the first run.
				home = new Home();
				home.Show();
				Assert.Equal("Rossi Srl", XmlHelper.StringValue(Home.mDocAnagrafica, "root/Anagrafica/Denominazione"));
				Assert.Equal("12345678903", XmlHelper.StringValue(Home.mDocAnagrafica, "root/Anagrafica/PIVA"));
				Assert.Equal("MS9", XmlHelper.StringValue(Home.mDocAnagrafica, "root/Anagrafica/CodMySupport"));
				// Waits for the page's ObjectForScripting before pressing IdAnagrafica on the new
				// Home.
				Ui.WaitFor(() => Ui.Browser(home).ObjectForScripting != null);
				Ui.When<FrmAnagrafica>(f => Ui.Press(f, "IdCancel"));
				Ui.Press(home, "IdAnagrafica");
				Assert.Equal(id, XmlHelper.StringValue(Home.mDocAnagrafica, "root/IDImpianto"));
				home.Close();
			});
		}

		[Fact]
		public void EachFailedCheckShowsItsMessageKeepsTheDialogOpenAndSavesNothing()
		{
			Ui.Run(() =>
			{
				Home home = Ui.StartHome();
				FrmAnagrafica dialog = null;
				Ui.When<FrmAnagrafica>(f =>
				{
					dialog = f;
					// Each row breaks one rule: empty name, blank first name, empty VAT number, a
					// VAT number with a wrong last digit, and a tax code where a VAT number is
					// expected.
					string[][] cases =
					{
						new[] { "", "Mario", "12345678903" },
						new[] { "Rossi Srl", " ", "12345678903" },
						new[] { "Rossi Srl", "Mario", "" },
						new[] { "Rossi Srl", "Mario", "12345678904" },
						new[] { "Rossi Srl", "Mario", "RSSMRA85T10A562X" },
					};
					foreach (string[] c in cases)
					{
						Fill(f, c[0], c[1], c[2]);
						// One OK answer per expected message, given before each press.
						Ui.Answer(DialogResult.OK);
						Ui.Press(f, "IdOk");
						Assert.True(f.Visible);
					}
					Ui.Press(f, "IdCancel");
				});
				Ui.Press(home, "IdAnagrafica");
				Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
				// Messages come in row order, and the last two rows share id 104, so a tax code is
				// rejected like a bad VAT number. No shown text may contain "[".
				Assert.Equal(new[] { M.Msg("100"), M.Msg("101"), M.Msg("102"), M.Msg("104"), M.Msg("104") }, Ui.Messages);
				Assert.DoesNotContain("[", string.Concat(Ui.Messages));
				// A failed check saves nothing: Denominazione stays empty and Anagrafica.xml is
				// never written.
				Assert.Equal("", XmlHelper.StringValue(Home.mDocAnagrafica, "root/Anagrafica/Denominazione"));
				Assert.False(File.Exists(Path.Combine(Ui.DataDir, "Anagrafica.xml")));
				home.Close();
			});
		}

		[Fact]
		public void VatNumberRulesIncludingTheEightAndNineRule()
		{
			// Changing only the last digit turns a pass into a fail, so that digit is checked. All
			// zeros, ten digits or a letter also fail.
			Assert.True(PartitaIva.CheckPartitaIva("12345678903"));
			Assert.False(PartitaIva.CheckPartitaIva("12345678904"));
			Assert.False(PartitaIva.CheckPartitaIva("00000000000"));
			Assert.False(PartitaIva.CheckPartitaIva("1234567890"));
			Assert.False(PartitaIva.CheckPartitaIva("1234567890A"));
			// 81234567899 passes the plain check but fails CheckPartitaIva89, while 12345678903
			// passes both. The 89 variant therefore adds a rule that this number breaks.
			Assert.True(PartitaIva.CheckPartitaIva("81234567899"));
			Assert.False(PartitaIva.CheckPartitaIva89("81234567899"));
			Assert.True(PartitaIva.CheckPartitaIva89("12345678903"));
			Assert.False(PartitaIva.CheckPartitaIva89("12345678904"));
		}

		[Fact]
		public void TaxCodeRulesStrictAndNotStrictAndEitherCode()
		{
			// Strict mode accepts lowercase and rejects a wrong last character. Non-strict accepts
			// that character and letters in the digit places, and rejects 17 or 7 characters.
			Assert.True(CodiceFiscale.CheckCodiceFiscale("rssmra85t10a562s", true));
			Assert.False(CodiceFiscale.CheckCodiceFiscale("RSSMRA85T10A562X", true));
			Assert.True(CodiceFiscale.CheckCodiceFiscale("RSSMRA85T10A562X", false));
			Assert.True(CodiceFiscale.CheckCodiceFiscale("RSSMRAURTMLARSNS", false));
			Assert.False(CodiceFiscale.CheckCodiceFiscale("RSSMRA85T10A562SX", false));
			Assert.False(CodiceFiscale.CheckCodiceFiscale("RSSMRA8", false));
			// CheckCodiceFiscalePI takes either a valid VAT number or a valid tax code.
			Assert.True(CodiceFiscale.CheckCodiceFiscalePI("12345678903", true));
			Assert.True(CodiceFiscale.CheckCodiceFiscalePI("RSSMRA85T10A562S", true));
			Assert.False(CodiceFiscale.CheckCodiceFiscalePI("12345678904", true));
		}

		[Fact]
		public void SupportAndParametersCloseWithTheirButtons()
		{
			Ui.Run(() =>
			{
				Home home = Ui.StartHome();
				Form support = null, okParameters = null, cancelParameters = null;
				// FrmParametri is handled twice, once closed with OK and once with Cancel, and
				// each result is asserted separately.
				Ui.When<FrmAssistenza>(f => { support = f; Ui.Press(f, "IdOk"); });
				Ui.Press(home, "IdAssistenza");
				Ui.When<FrmParametri>(f => { okParameters = f; Ui.Press(f, "IdOk"); });
				Ui.Press(home, "IdParametri");
				Ui.When<FrmParametri>(f => { cancelParameters = f; Ui.Press(f, "IdCancel"); });
				Ui.Press(home, "IdParametri");
				Assert.Equal(DialogResult.OK, support.DialogResult);
				Assert.Equal(new System.Drawing.Size(640, 420), support.Size);
				Assert.Equal(DialogResult.OK, okParameters.DialogResult);
				Assert.Equal(DialogResult.Cancel, cancelParameters.DialogResult);
				home.Close();
			});
		}
	}
}
