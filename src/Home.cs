/*
 * The main window: shows the page named by /root/HTMLHome and is its scripting object. At start it
 * loads the configuration (Program.GetAppxml()) and the settings and registration documents named
 * by /root/FileImpostazioni and /root/FileAnagrafica, beside the configuration file. The page opens
 * each dialog, starts the installation on a background thread and shows its progress.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace Cruscotto2018
{
	public class Home : Form
	{
		public static XmlDocument mConfigDoc = new XmlDocument();
		public static XmlDocument mDocImpostazioni = new XmlDocument();
		public static XmlDocument mDocAnagrafica = new XmlDocument();
		/// <summary>
		/// Prodotti scelti e loro stato di installazione
		/// </summary>
		public static List<InstallInfo> InstallList = new List<InstallInfo>();
		/// <summary>
		/// Codici dei componenti comuni necessari, separati da virgola
		/// </summary>
		public static string ListaComponentiNecessari = string.Empty;
		public static Home This;
		/// <summary>
		/// Fase della barra di avanzamento: 0 prima metà, 1 seconda metà, -1 tutta la scala
		/// </summary>
		public int FaseServerClient = -1;
		private TSWebBrowser webBrowser;

		public Home()
		{
			InitializeComponent();
			This = this;
			mConfigDoc = new XmlDocument();
			mConfigDoc.Load(Program.GetAppxml());
			mDocImpostazioni = CaricaDati("/root/FileImpostazioni");
			mDocAnagrafica = CaricaDati("/root/FileAnagrafica");
		}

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
			// Home
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(838, 430);
			this.Controls.Add(this.webBrowser);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "Home";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Cruscotto";
			this.Load += new System.EventHandler(this.Home_Load);
			this.ResumeLayout(false);
		}

		private void Home_Load(object sender, EventArgs e)
		{
			int iWidth = XmlHelper.Int32Value(mConfigDoc, "root/Form/Home/Size/Width");
			int iHeight = XmlHelper.Int32Value(mConfigDoc, "root/Form/Home/Size/Height");
			this.CenterScreen(new Size(iWidth, iHeight));
			webBrowser.Open(XmlHelper.StringValue(mConfigDoc, "/root/HTMLHome"));
		}

		private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			webBrowser.ObjectForScripting = this;
		}

		/// <summary>
		/// Percorso del file di dati indicato da XPath nella configurazione, accanto al file di configurazione
		/// </summary>
		private static string FileDati(string XPath)
		{
			return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Program.GetAppxml())), XmlHelper.StringValue(mConfigDoc, XPath));
		}

		private static XmlDocument CaricaDati(string XPath)
		{
			string FileName = FileDati(XPath);
			XmlDocument Doc = new XmlDocument();
			if (File.Exists(FileName)) Doc.Load(FileName);
			return Doc;
		}

		#region Chiamate della pagina
		public void ApriAnagrafica()
		{
			using (FrmAnagrafica Frm = new FrmAnagrafica { home = this })
			{
				if (Frm.ShowDialog(this) == DialogResult.OK) mDocAnagrafica.Save(FileDati("/root/FileAnagrafica"));
			}
		}

		public void ApriAssistenza()
		{
			using (FrmAssistenza Frm = new FrmAssistenza { home = this })
			{
				Frm.ShowDialog(this);
			}
		}

		public void ApriParametri()
		{
			using (FrmParametri Frm = new FrmParametri { home = this })
			{
				Frm.ShowDialog(this);
			}
		}

		public void ApriPercorsi(string Selezione)
		{
			using (FrmPath Frm = new FrmPath(Selezione) { home = this })
			{
				if (Frm.ShowDialog(this) == DialogResult.OK) mDocImpostazioni.Save(FileDati("/root/FileImpostazioni"));
			}
		}

		public void ApriSoftware(string IdPagina)
		{
			using (FrmSoftware Frm = new FrmSoftware { home = this })
			{
				Frm.xn = mConfigDoc.SelectSingleNode("root/Pagine/Pagina[@Id='" + IdPagina + "']");
				Frm.ShowDialog(this);
			}
		}

		/// <summary>
		/// Avvia in background l'installazione dei prodotti selezionati e dei loro componenti
		/// </summary>
		public void Installa()
		{
			List<Char> Componenti = new List<Char>();
			foreach (InstallInfo I in InstallList)
			{
				if (I.InstalledState == InstallInfo.InstalledStateType.Selezionato)
					SetupWorkerClass.AggiungiComponenti(XmlHelper.StringValue(GetSoftwareById(I.Id), "ComponentiNecessari"), ref Componenti);
			}
			ListaComponentiNecessari = string.Join(",", Componenti);
			FaseServerClient = -1;
			new Thread(new SetupWorkerClass { home = this }.DoWork) { IsBackground = true }.Start();
		}

		public void Chiudi()
		{
			Close();
		}
		#endregion

		#region Avanzamento dell'installazione
		public void SetSetupMeter(int Perc, string Text)
		{
			webBrowser.Document.InvokeScript("SetMeter", new object[] { Perc, Text });
		}

		public void OnEndInstall(string MsgError)
		{
			if (string.IsNullOrEmpty(MsgError))
				frmMessageBox.Show(this, M.Msg("179"), M.Msg("1"), MessageBoxButtons.OK, MessageBoxIcon.Information);
			else
				frmMessageBox.Show(this, MsgError, M.Msg("1"), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		#endregion

		#region Prodotti della configurazione
		public static XmlNode GetSoftwareById(string Id)
		{
			return mConfigDoc.SelectSingleNode("//Software[@Id='" + Id + "']");
		}

		public static XmlNode GetSoftwareNodeById(string Id)
		{
			return GetSoftwareById(Id);
		}

		public static bool IsInstalled(XmlNode SoftwareNode)
		{
			return SetupUtils.IsInstalled(SoftwareNode, true);
		}

		public static string GetSetupFileName(XmlNode SoftwareNode)
		{
			return Path.Combine(Program.GetSetupPath(), XmlHelper.StringValue(SoftwareNode, "PercorsoSetup"));
		}

		/// <summary>
		/// File zip del prodotto nella cartella temporanea, stringa vuota se non c'è
		/// </summary>
		public static string GetZipFileName(XmlNode SoftwareNode)
		{
			string FileZip = XmlHelper.StringValue(SoftwareNode, "FileZip");
			if (FileZip.Length == 0) return string.Empty;
			FileZip = Path.Combine(Path.GetTempPath(), FileZip);
			return File.Exists(FileZip) ? FileZip : string.Empty;
		}

		public static string GetNotaFileName(XmlNode SoftwareNode)
		{
			return Path.Combine(Program.GetHtmlBasePath(), XmlHelper.StringValue(SoftwareNode, "Nota"));
		}

		public static bool ExistNota(XmlNode SoftwareNode)
		{
			return File.Exists(GetNotaFileName(SoftwareNode));
		}

		/// <summary>
		/// Testo del modello di riga dei prodotti
		/// </summary>
		public static string LoadRepItem()
		{
			return File.ReadAllText(Path.Combine(Program.GetHtmlBasePath(), XmlHelper.StringValue(mConfigDoc, "/root/HTMLRepItem")));
		}

		/// <summary>
		/// Vero, con la descrizione, se un prodotto selezionato non supporta i dischi di rete
		/// </summary>
		public static bool EsisteSoftwareDaInstallareCheNonSupportaDischiDiRete(out string Descrizione)
		{
			Descrizione = string.Empty;
			foreach (InstallInfo I in InstallList)
			{
				XmlNode SoftwareNode = GetSoftwareById(I.Id);
				if (I.InstalledState == InstallInfo.InstalledStateType.Selezionato && XmlHelper.StringValue(SoftwareNode, "NonSupportaDischiDiRete").ToLower() == "true")
				{
					Descrizione = XmlHelper.StringValue(SoftwareNode, "Description");
					return true;
				}
			}
			return false;
		}
		#endregion
	}
}
