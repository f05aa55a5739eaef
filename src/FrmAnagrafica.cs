/*
 * Collects a company's registration data in an HTML page hosted by the embedded browser and writes
 * it into the shared Home.mDocAnagrafica document. On load, the form is sized from
 * Home.mConfigDoc, an installation ID is created if missing, and the page is opened. When loading
 * finishes, the form is exposed to the page's script and the inputs are filled from the document.
 * The Ok action runs VerificaDati and only then SalvaDati, so nothing is written unless every
 * check passes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Web.Services;

namespace Cruscotto2018
{
	/// <summary>
	/// Descrizione di FrmAnagrafica.
	/// </summary>
	public class FrmAnagrafica : Form
	{
		public Home home;
		private System.ComponentModel.IContainer components;
		private TSWebBrowser webBrowser;

		public FrmAnagrafica()
		{			
			InitializeComponent();
		}

		private void FrmAnagrafica_Load(object sender, EventArgs e)
		{
			int iWidth = XmlHelper.Int32Value(Home.mConfigDoc, "root/Form/Anagrafica/Size/Width");
			int iHeight = XmlHelper.Int32Value(Home.mConfigDoc, "root/Form/Anagrafica/Size/Height"); 

			this.CenterScreen( new Size(iWidth , iHeight));

			String sFileHTML = XmlHelper.StringValue(Home.mConfigDoc,"/root/HTMLAnagrafica");

			// An existing non-empty root/IDImpianto is kept; otherwise a new upper-case GUID is
			// stored before the page opens, so the ID is created only once.
			if (string.IsNullOrEmpty(XmlHelper.StringValue(Home.mDocAnagrafica, "/root/IDImpianto")))
			{
				SetAnagraficaValue(Guid.NewGuid().ToString().ToUpper(), "root/IDImpianto");
			}

			webBrowser.Open(sFileHTML);
		}

		private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			// The inputs exist only once the document has loaded, which is why filling them
			// happens here rather than in the Load handler.
			webBrowser.ObjectForScripting = this;
			CaricaDatiAnagrafici();
		}

		/// <summary>
		/// Gestione bottoni nella pagina html
		/// </summary>
		/// <param name="ActionResult"></param>
		public void OnChiudi(String ActionResult)
		{
			try
			{
				switch (ActionResult)
				{
					case "Ok":
						// A failed check returns without setting DialogResult, so the dialog stays
						// open after the message shown by VerificaDati.
						if (!VerificaDati())
						{
							return;
						}
						SalvaDati();
						DialogResult = DialogResult.OK;
						break;

					case "Cancel":
						DialogResult = DialogResult.Cancel;
						break;

					case "Yes":
						DialogResult = DialogResult.Yes;
						break;

					case "No":
						DialogResult = DialogResult.No;
						break;
				}
			}
			catch (Exception ex)
			{
				Program.LogError(ex);
			}
		}

		private void CaricaDatiAnagrafici()
		{
			try
			{
				// Each input id is paired with the same XPath that SalvaDati writes, so values
				// round-trip between page and document; an exception stops the remaining fills and
				// is only logged.
				SetItemValue("IdDenominazione", "root/Anagrafica/Denominazione");
				SetItemValue("IdNome", "root/Anagrafica/Nome");
				SetItemValue("IdPIVA", "root/Anagrafica/PIVA");
				SetItemValue("IdCodCli", "root/Anagrafica/CodCliente");
				SetItemValue("IdCodMySupport", "root/Anagrafica/CodMySupport");
			}
			catch (Exception ex)
			{
				Program.LogError(ex);
			}
		}

		public void SetItemValue(String ElementId, String XPath)
		{
			// Skips ids missing from the page; otherwise the node's text becomes the input value.
			if (webBrowser.Document.GetElementById(ElementId) != null && webBrowser.Document.GetElementById(ElementId).DomElement != null)
			{
				((mshtml.IHTMLInputElement)webBrowser.Document.GetElementById(ElementId).DomElement).value = XmlHelper.CreateNodeEx( Home.mDocAnagrafica, Home.mDocAnagrafica, XPath).InnerText;
			}
		}

		/// <summary>
		/// Controlla e normalizza i dati ricevuti in input, avvertendo l'utente in caso di valori non congrui
		/// </summary>
		/// <returns></returns>
		public bool VerificaDati()
		{
			try
			{
				string sDenominazione = webBrowser.GetInputItemValue("IdDenominazione").Trim();
				string sNome = webBrowser.GetInputItemValue("IdNome").Trim();
				string sPIVA = webBrowser.GetInputItemValue("IdPIVA").Trim();
				string sCodCliente = webBrowser.GetInputItemValue("IdCodCli").Trim();
				string sCodMySupport = webBrowser.GetInputItemValue("IdCodMySupport").Trim();

				// Checks run in a fixed order and stop at the first failure, showing one error
				// message and returning false.
				if (string.IsNullOrEmpty(sDenominazione))
				{
					frmMessageBox.Show(this, M.Msg("100"), M.Msg("1"), MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
				if (string.IsNullOrEmpty(sNome))
				{
					frmMessageBox.Show(this, M.Msg("101"), M.Msg("1"), MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}

				if (string.IsNullOrEmpty(sPIVA))
				{
					frmMessageBox.Show(this, M.Msg("102"), M.Msg("1"), MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}

				// With strict checking, the value passes either as a 16-character tax code whose
				// check letter matches or as an 11-digit VAT number whose checksum passes.
				if (!CodiceFiscale.CheckCodiceFiscalePI(sPIVA, true))
				{
					frmMessageBox.Show(this, M.Msg("104"), M.Msg("1"), MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}

				return true; //tutto ok
			}
			catch (Exception ex)
			{
				// Any exception counts as failed validation, so OnChiudi keeps the dialog open.
				Program.LogError(ex);
				return false;
			}
		}

		public void SetAnagraficaValue(string Value, string XPath)
		{
			try
			{
				XmlHelper.CreateNodeEx( Home.mDocAnagrafica, Home.mDocAnagrafica,XPath ).InnerText = Value;
			}
			catch (Exception ex)
			{
				// Exceptions are logged and not rethrown, so SalvaDati carries on with the next
				// field.
				Program.LogError(ex);
			}
		}

		public void SalvaDati()
		{
			try
			{
				// Values are read again from the page and trimmed the same way as in VerificaDati,
				// so what is saved is what was checked.
				string sDenominazione = webBrowser.GetInputItemValue("IdDenominazione").Trim();
				string sNome = webBrowser.GetInputItemValue("IdNome").Trim();
				string sPIVA = webBrowser.GetInputItemValue("IdPIVA").Trim();
				string sCodCliente = webBrowser.GetInputItemValue("IdCodCli").Trim();
				string sCodMySupport = webBrowser.GetInputItemValue("IdCodMySupport").Trim();

				SetAnagraficaValue(sDenominazione, "root/Anagrafica/Denominazione");
				SetAnagraficaValue(sNome, "root/Anagrafica/Nome");
				SetAnagraficaValue(sPIVA, "root/Anagrafica/PIVA");
				SetAnagraficaValue(sCodCliente, "root/Anagrafica/CodCliente");
				SetAnagraficaValue(sCodMySupport, "root/Anagrafica/CodMySupport");
			}
			catch (Exception ex)
			{
				Program.LogError(ex);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Codice generato da Progettazione Windows Form
		/// <summary>
		/// Metodo necessario per il supporto della finestra di progettazione. Non modificare
		/// il contenuto del metodo con l'editor di codice.
		/// </summary>
		private void InitializeComponent()
		{
			this.webBrowser = new Cruscotto2018.TSWebBrowser();
			this.SuspendLayout();
			// 
			// webBrowser
			// 
			this.webBrowser.AllowWebBrowserDrop = false;
			this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser.IsWebBrowserContextMenuEnabled = false;
			this.webBrowser.Location = new System.Drawing.Point(0, 0);
			this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser.Name = "webBrowser";
			this.webBrowser.ScriptErrorsSuppressed = true;
			this.webBrowser.ScrollBarsEnabled = false;
			this.webBrowser.Size = new System.Drawing.Size(838, 430);
			this.webBrowser.TabIndex = 0;
			this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
			// 
			// FrmAnagrafica
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(838, 430);
			this.ControlBox = false;
			this.Controls.Add(this.webBrowser);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "FrmAnagrafica";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.FrmAnagrafica_Load);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
