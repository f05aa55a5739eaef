/*
 * Starts Home once to get a data folder and writes stored settings and personal data there. A
 * second Home then checks that both files were loaded, and closes from its own page.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Cruscotto2018.Tests
{
	public class StartTests
	{
		[Fact]
		public void HomeLoadsConfigurationAndStoredDocumentsThenClosesFromItsPage()
		{
			Ui.Run(() =>
			{
				Home first = Ui.StartHome();
				File.WriteAllText(Path.Combine(Ui.DataDir, "Impostazioni.xml"), "<root><Path><RadioMono>True</RadioMono></Path></root>");
				File.WriteAllText(Path.Combine(Ui.DataDir, "Anagrafica.xml"), "<root><Anagrafica><Nome>Mario</Nome></Anagrafica></root>");
				first.Close();

				// It is built directly, not through StartHome, so the folder and the written files
				// are kept.
				Home home = new Home();
				home.Show();
				Ui.WaitFor(() => Ui.Browser(home).ObjectForScripting == home);
				Assert.Same(home, Home.This);
				Assert.Equal("Home.html", XmlHelper.StringValue(Home.mConfigDoc, "/root/HTMLHome"));
				Assert.True(UIExtensions.IsMonoutenza());
				Assert.Equal("Mario", XmlHelper.StringValue(Home.mDocAnagrafica, "root/Anagrafica/Nome"));

				Ui.Press(home, "IdChiudi");
				Ui.WaitFor(() => home.IsDisposed);
			});
		}
	}
}
