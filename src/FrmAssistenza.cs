/*
 * Shows a support page in an embedded browser. On load, the form is sized and centred from
 * Home.mConfigDoc and opens the HTML file named there. After the page loads, the form is handed to
 * the page's script, which reports button presses through OnChiudi.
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
	/// Descrizione di FrmAssistenza.
	/// </summary>
	public class FrmAssistenza : Form
	{
		public Home home;
		private System.ComponentModel.IContainer components;
		private TSWebBrowser webBrowser;

		public FrmAssistenza()
		{			
			InitializeComponent();
		}

		private void FrmAssistenza_Load(object sender, EventArgs e)
		{
			int iWidth = XmlHelper.Int32Value(Home.mConfigDoc, "root/Form/Assistenza/Size/Width");
			int iHeight = XmlHelper.Int32Value(Home.mConfigDoc, "root/Form/Assistenza/Size/Height");
			// CenterScreen receives the size read from the Assistenza section of the
			// configuration, not the designer size.
			this.CenterScreen(new Size(iWidth , iHeight));

			string sFileHTML = XmlHelper.StringValue(Home.mConfigDoc,"/root/HTMLAssistenza");
			webBrowser.Open(sFileHTML);
		}

		private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			// Set only after the document has loaded, so script in the page can call this form's
			// public methods such as OnChiudi.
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
				// Only these four strings have an effect; any other value leaves DialogResult
				// unset, so the dialog stays open.
				switch(ActionResult) 
				{
					case "Ok" :
						if (!VerificaDati()) 
						{
							// Returning before DialogResult is set keeps the dialog open.
							return;
						}
						SalvaDati();
						DialogResult = DialogResult.OK;
						break;

					case "Cancel" :
						DialogResult = DialogResult.Cancel;
						break;

					case "Yes" :
						DialogResult = DialogResult.Yes;
						break;

					case "No" :
						DialogResult = DialogResult.No;
						break;
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged and swallowed, which also leaves the dialog open.
				Program.LogError(ex);
			}
		}

		private void CaricaDatiAnagrafici()
		{
		}

		public void SetItemValue(String ElementId, String XPath)
		{
			// Copies the text at XPath in Home.mDocAnagrafica into the input with id ElementId;
			// nothing happens when the page has no element with that id.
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
				return true; //tutto ok
			}
			catch (Exception ex)
			{
				Program.LogError(ex);
				return false;
			}
		}

		public void SalvaDati()
		{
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
			// FrmAssistenza
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(838, 430);
			this.ControlBox = false;
			this.Controls.Add(this.webBrowser);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "FrmAssistenza";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.FrmAssistenza_Load);
			this.ResumeLayout(false);

		}
		#endregion

	}
}
