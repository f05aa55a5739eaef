/*
 * Asks, in its HTML page, for the local drive of an installation for other requirements. On Ok the
 * drive joined with CnmFolder is stored as root/Path/PercorsoClientServer in Home.mDocImpostazioni
 * and the dialog closes with OK, so FrmPath.OnRequisitiAltri can read it back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cruscotto2018
{
	public class FrmPathAltri : Form
	{
		private TSWebBrowser webBrowser;

		public FrmPathAltri()
		{
			webBrowser = new TSWebBrowser();
			webBrowser.Dock = DockStyle.Fill;
			webBrowser.IsWebBrowserContextMenuEnabled = false;
			webBrowser.Name = "webBrowser";
			webBrowser.DocumentCompleted += webBrowser_DocumentCompleted;
			Controls.Add(webBrowser);
			ControlBox = false;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			Name = "FrmPathAltri";
			ShowInTaskbar = false;
			Load += FrmPathAltri_Load;
		}

		private void FrmPathAltri_Load(object sender, EventArgs e)
		{
			int width = XmlHelper.Int32Value(Home.mConfigDoc, "root/Form/PathAltri/Size/Width");
			int height = XmlHelper.Int32Value(Home.mConfigDoc, "root/Form/PathAltri/Size/Height");
			this.CenterScreen(new Size(width, height));
			webBrowser.Open(XmlHelper.StringValue(Home.mConfigDoc, "/root/HTMLPathAltri"));
		}

		private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			webBrowser.ObjectForScripting = this;
		}

		/// <summary>
		/// Gestione bottoni nella pagina html
		/// </summary>
		public void OnChiudi(String ActionResult)
		{
			try
			{
				switch (ActionResult)
				{
					case "Ok":
						string CnmFolder = XmlHelper.StringValue(Home.mConfigDoc, "/root/CnmFolder");
						string Drive = webBrowser.GetInputItemValue("IdDriveLocale").Trim();
						XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, "root/Path/PercorsoClientServer").InnerText = System.IO.Path.Combine(Drive, CnmFolder);
						DialogResult = DialogResult.OK;
						break;
					case "Cancel":
						DialogResult = DialogResult.Cancel;
						break;
				}
			}
			catch (Exception ex)
			{
				Program.LogError(ex);
			}
		}
	}
}
