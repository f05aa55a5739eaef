/*
 * Shows the available software packages on an HTML page hosted in a docked web browser, splits
 * them into columns of entries, and asks page scripts to show each package's note and state. Load
 * reads the window size, the column limit and the page path from xn, opens the page and starts a
 * working list from Home.InstallList; DocumentCompleted then exposes the form to page scripts and
 * fills the page. The page calls back OnChiudi, OnNote, MarkInstall and ExecuteSoftware.
 * Selections change only the working list until the page closes with "Ok", which writes it back to
 * Home. The static MarkInstall and CanSelect work on whatever list and browser they are given.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;

namespace Cruscotto2018
{
	public class FrmSoftware : Form
	{
		public Home home;
		/// <summary>
		/// Number of packages placed in each HTML column; replaced on load by the #MaxItem value of
		/// xn.
		/// </summary>
		private int MaxElementInColumns = 6; 
		/// <summary>
		/// Working selection list, one InstallInfo per software Id, holding selection state,
		/// software state and setup and zip file names.
		/// </summary>
		private List<InstallInfo> InstallList = new List<InstallInfo>();
		/// <summary>
		/// Configuration node for the page: size, column limit, page file, destination element Id
		/// and the Software children; it must be set before the form loads, because Load and
		/// SetProdData read it without a null check.
		/// </summary>
		public XmlNode xn;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private TSWebBrowser webBrowser;

		public FrmSoftware()
		{
			Program.WriteLog(9, "FrmSoftware prima di  InitializeComponent");
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			Program.WriteLog(9, "FrmSoftware dopo di  InitializeComponent");
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.webBrowser = new Cruscotto2018.TSWebBrowser();
			this.SuspendLayout();
			// 
			// webBrowser
			// 
			this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser.IsWebBrowserContextMenuEnabled = false;
			this.webBrowser.Location = new System.Drawing.Point(0, 0);
			this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser.Name = "webBrowser";
			this.webBrowser.Size = new System.Drawing.Size(830, 422);
			this.webBrowser.TabIndex = 0;
			this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
			// 
			// FrmSoftware
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(830, 422);
			this.ControlBox = false;
			this.Controls.Add(this.webBrowser);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "FrmSoftware";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.FrmSoftware_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void FrmSoftware_Load(object sender, System.EventArgs e)
		{
			try
			{
				Program.WriteLog(9, "FrmSoftware inizio load");
				int iWidth  = XmlHelper.Int32Value(this.xn, "#Width");
				int iHeight = XmlHelper.Int32Value(this.xn, "#Height");
				MaxElementInColumns = XmlHelper.Int32Value(this.xn, "#MaxItem");
				this.CenterScreen(new Size(iWidth, iHeight));
				string sHtmlFile = this.xn.Attributes["SetupHtml"].Value;
				Program.WriteLog(9, "FrmSoftware filename " + sHtmlFile);
				// Navigation finishes later, so the page is filled in
				// webBrowser_DocumentCompleted, not here.
				this.webBrowser.Open(sHtmlFile);
				// Home's own list is replaced only by OnChiudi on "Ok"; until then all changes go
				// to this form's list.
				this.InstallList.AddRange(Home.InstallList.Clone());
				Program.WriteLog(9, "FrmSoftware fine load");
			}
			catch(Exception ex)
			{
				Program.LogError(ex);
			}
		}


		private void webBrowser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
		{
			// Lets page scripts call this form's public methods; it is set before SetProdData so
			// the page can call back while its entries are being shown.
			this.webBrowser.ObjectForScripting = this;
			SetProdData(this.xn);
		}

		public void GetZipPath(string Id)
		{
		}

		/// <summary>
		/// Called by the page with a result string; null or any other string leaves DialogResult
		/// unchanged, so the form stays open.
		/// </summary>
		public void OnChiudi(string ActionResult)
		{
			try
			{
				if (ActionResult!=null)
				{
					switch (ActionResult)
					{
						case "Ok":
							// Clearing and refilling keeps the same list instance that Home and
							// other callers hold.
							Home.InstallList.Clear();
							Home.InstallList.AddRange(this.InstallList);
							this.DialogResult = DialogResult.OK;
							break;
						case "Cancel":
							this.DialogResult = DialogResult.Cancel;
							break;
						case "Yes":
							this.DialogResult = DialogResult.Yes;
							break;
						case "No":
							this.DialogResult = DialogResult.No;
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Program.LogError(ex);
			}
		}

		/// <summary>
		/// Fills numbered containers, one column at a time, then sets each package's state. With
		/// MaxElementInColumns 6 and 14 packages: pass 1 fills "InstalledContent" with items 1 to
		/// 6; pass 2 fills "InstalledContent1", skipping the first 6 and taking 7 to 12; pass 3
		/// fills "InstalledContent2" with 13 and 14, and stops because the column is not full. The
		/// loop also stops when a container is missing.
		/// </summary>
		public void SetProdData(XmlNode xm)
		{
			try
			{
				int iCompleted = 0;
				string sHtml = string.Empty;
				string IdDestHml =xm.Attributes["IdDestHml"].Value;
				HtmlElement htmlDest = webBrowser.Document.GetElementById(IdDestHml);
				HtmlElement htmlInstalled = null;
				int iModuloDestinazione = 0;
				int NumeroElementi = 0;
				XmlNodeList xnSoftlist = null;
				while (true)
				{
					iModuloDestinazione ++;
					if (iCompleted == 0)
					{
						htmlInstalled = htmlDest.FindChild("InstalledContent");
					}
					else
					{
						htmlInstalled = htmlDest.FindChild("InstalledContent" + iCompleted);
					}
					// The row template is reloaded on every pass; %DESC%, %NAME% and IdRepItem are
					// then replaced for each package.
					string sReportItemComplete = Home.LoadRepItem();
					xnSoftlist = xm.SelectNodes("Software");
                    // Se ho il div per inserire
					if (htmlInstalled != null)
					{
						int iModuloOrigine = 0;
						bool bColonnaPiena = false;
						foreach (XmlNode xnSoft in xnSoftlist)
						{
							// This count also covers the skipped nodes and runs across all passes,
							// so the IdRepItem suffixes keep rising and never repeat within the
							// page (pass 2 above uses 13 to 18).
							NumeroElementi ++;
							if (iModuloOrigine < (iModuloDestinazione-1) * this.MaxElementInColumns)
							{
								iModuloOrigine ++;
								continue;
							}
							string sSoftId      = xnSoft.Attributes["Id"].Value;
							string sDescription = xnSoft["Description"].InnerText;
							string sLinea       = sReportItemComplete.Replace("%DESC%", sDescription).Replace("%NAME%", sSoftId).Replace("IdRepItem", "IdRepItem_" + NumeroElementi.ToString());
							sHtml += sLinea;
							iModuloOrigine++;
							// A full column is written and the next pass begins with the next
							// container; iCompleted picks its numeric suffix.
							if (iModuloOrigine >= iModuloDestinazione * this.MaxElementInColumns)
							{
								iCompleted++;
								htmlInstalled.InnerHtml = sHtml;
								sHtml = string.Empty;
								bColonnaPiena = true;
								break;
							}
						}
						if (bColonnaPiena)
							continue;
						// A partly filled column is written, and the break below ends the loop. If
						// the package count is an exact multiple, this pass writes empty HTML into
						// one extra container.
						htmlInstalled.InnerHtml = sHtml;
						sHtml = string.Empty;
					}
					break;
				}
				//POST CHECK_INSTALLED
				foreach (XmlNode xnSoft in xnSoftlist)
				{
					string SoftwareId = xnSoft.Attributes["Id"].Value; 
					 // Packages not yet in the working list are added with default states, so
					 // every package shown has an entry.
					 InstallInfo ii = this.InstallList.Find(t=>t.Id == SoftwareId); 
					 if (ii == null)
					 {
					 	ii = new InstallInfo(){ Id = SoftwareId};
					 	this.InstallList.Add(ii);
					 }
					webBrowser.Document.InvokeScript("SetSoftwareNote", new object [] {Home.ExistNota(xnSoft), SoftwareId});
					//SoftwareState => 1 - Installed; 2 - Setup Exists; 3 GoProdotti; 4 GoDetails
					if ( Home.IsInstalled(xnSoft) )
					{
						ii.SoftwareState = 1;
					}
					
					if (ii.SoftwareState == 1)
					{
						webBrowser.Document.InvokeScript("SetSoftwareState", new object [] {ii.InstalledState, 1, SoftwareId});
					}
					else
					{
						string sSetupFileName = Home.GetSetupFileName(xnSoft);
						ii.SetupFileName = sSetupFileName;
						// An entry already at state 3 skips the setup-file branch and keeps its
						// zip handling.
						if (File.Exists(sSetupFileName) && ii.SoftwareState != 3)
						{
							ii.SoftwareState = 2;
							webBrowser.Document.InvokeScript("SetSoftwareState", new object [] {ii.InstalledState, 2, SoftwareId});
						}
						else
						{
							// The zip name is recomputed only when the stored path is not an
							// existing file; File.Exists returns false for a null path, so a fresh
							// entry always gets one.
							if (!File.Exists(ii.ZipFileName))
							{	
								ii.ZipFileName = Home.GetZipFileName(xnSoft);
							}
							// A non-empty zip name gives state 3 and is passed to the page; an
							// empty one gives state 4.
							if (!string.IsNullOrEmpty(ii.ZipFileName))
							{
								ii.SoftwareState = 3;
								webBrowser.Document.InvokeScript("SetSoftwareState", new object [] {ii.InstalledState, 3, SoftwareId, ii.ZipFileName});
							}
							else
							{
								ii.SoftwareState = 4;
								webBrowser.Document.InvokeScript("SetSoftwareState", new object [] {ii.InstalledState, 4, SoftwareId});
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Program.LogError(ex);
			}
		}

		public void OnNote(string SoftwareId)
		{
			try
			{
				// Only an existing note file is opened, through the shell; otherwise nothing
				// happens.
				string sCmd =  Home.GetNotaFileName(Home.GetSoftwareNodeById(SoftwareId));
				if (File.Exists(sCmd))
				{
					Process.Start(sCmd);
				}
			}
			catch (Exception ex)
			{
				Program.LogError(ex);
			}
		}

		public void MarkInstall(string Id)
		{
			// Passes bHome false, so deselecting here sets the entry to Nullo.
			MarkInstall(Id, this.webBrowser, ref InstallList, false);
		}

		/// <summary>
		/// Returns true when any selected entry has a different "Modalità" value than the
		/// candidate; a missing value counts as "1". For example, candidate "2" against a selected
		/// entry with no value gives "1" != "2", so true. Errors give false, which lets the
		/// selection go ahead.
		/// </summary>
		public static bool IsNotCompatible(InstallInfo iiInSelect, ref List<InstallInfo> InstallList)
		{
			try
			{
				string sMode = XmlHelper.StringValue(Home.GetSoftwareById(iiInSelect.Id), "Modalità");
				if (string.IsNullOrEmpty(sMode))
					sMode = "1"; 
				foreach(InstallInfo ii in InstallList)
				{
		            if (ii.InstalledState == InstallInfo.InstalledStateType.Selezionato)
		            {
						string sModeInList = XmlHelper.StringValue(Home.GetSoftwareById(ii.Id), "Modalità");
						if (string.IsNullOrEmpty(sModeInList))
							sModeInList = "1"; 
						Trace.WriteLine("=========>  " + ii.Id + " - " + sModeInList);
						if (sMode != sModeInList)
							return true;
		            }
				}
				return false;
			}
			catch (Exception ex)
			{
				Program.LogError(ex);
				return false;
			}
		}

        /// <summary>
        /// Refuses an incompatible package and shows message 172 with its description; errors also
        /// refuse it.
        /// </summary>
        public static bool CanSelect(InstallInfo ii, ref List<InstallInfo> InstallList)
        {
        	try
        	{
				if (IsNotCompatible(ii, ref InstallList))
				{
					XmlNode xnSoft = Home.GetSoftwareById(ii.Id);
					string sMes = string.Format(M.Msg("172"), xnSoft["Description"].InnerText);  
		            frmMessageBox.Show(Home.This, sMes, M.Msg("1"),
								MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				Program.LogError(ex);
				return false;
			}
        }
        
        /// <summary>
        /// Toggles a package. An unknown Id is added as selected if compatible; "BEP" is always
        /// selected and returns before any dependency handling; any other entry flips between
        /// selected and the state chosen by bHome (Installato or Nullo).
        /// </summary>
        public static void MarkInstall(string Id, TSWebBrowser webBrowser, ref List<InstallInfo> InstallList, bool bHome)
		{
			try
			{
				InstallInfo ii = InstallList.Find(t=>t.Id == Id); 
				if ( ii == null)
				{
					if (!CanSelect(new InstallInfo(){ Id = Id }, ref  InstallList ))
						return;
		            ii = new InstallInfo(){ Id =Id, InstalledState = InstallInfo.InstalledStateType.Selezionato};
					InstallList.Add(ii);
		            webBrowser.Document.InvokeScript("CheckToInstall", new object [] {true, Id });
				}
				else
				{
					if ( Id == "BEP" ) 
					{	
			            ii.InstalledState = InstallInfo.InstalledStateType.Selezionato;
			            webBrowser.Document.InvokeScript("CheckToInstall", new object [] {true, Id });
			            return;
					}
					else
					{
			            if (ii.InstalledState != InstallInfo.InstalledStateType.Selezionato)
			            {
							if (!CanSelect(ii ,ref  InstallList ))
								return;
				            ii.InstalledState = InstallInfo.InstalledStateType.Selezionato;
			            }
			            else
			            {
				            ii.InstalledState = bHome ? InstallInfo.InstalledStateType.Installato : InstallInfo.InstalledStateType.Nullo;
			            }
			            webBrowser.Document.InvokeScript("CheckToInstall", new object [] {ii.InstalledState == InstallInfo.InstalledStateType.Selezionato, Id});
					}
				}
	            // Only direct requirements are followed: each one not installed is ticked and
	            // marked selected without a compatibility check, but its own ModuloNecessario list
	            // is not walked. Each excluded package not installed is unticked and, if listed,
	            // set to Nullo.
	            if (ii.InstalledState == InstallInfo.InstalledStateType.Selezionato)
	            {
	                // qui traverso il campo escludi e segno se necessario
	                XmlNode xnSoft = Home.GetSoftwareById(Id);
	                string sReqList = (xnSoft["ModuloNecessario"] == null ? "" : xnSoft["ModuloNecessario"].InnerText);
	                string sExcList = (xnSoft["EscludiModulo"] == null ? "" : xnSoft["EscludiModulo"].InnerText);
	                // An empty list splits into one empty element, which the Length check skips.
	                string[] sSplit = sReqList.Split(new char[]{','});
	                for (int i = 0; i < sSplit.Length; i++)
	                {
	                    string ss1 = sSplit[i];
	                    if (ss1.Length > 0 && 
	                    	  !Home.IsInstalled(Home.GetSoftwareById(ss1)))
		                    {
				                webBrowser.Document.InvokeScript("CheckToInstall", new object [] {true, ss1});
								InstallInfo iiRif = InstallList.Find(t=>t.Id == ss1); 
								if ( iiRif == null)
								{
						            iiRif = new InstallInfo(){ Id = ss1, InstalledState = InstallInfo.InstalledStateType.Selezionato};
									InstallList.Add(iiRif);
								}
								else
								{
						            iiRif.InstalledState = InstallInfo.InstalledStateType.Selezionato;
								}
						    }
					}
	                sSplit = sExcList.Split(new char[]{','});
	                for (int i = 0; i < sSplit.Length; i++)
	                {
	                    string ss1 = sSplit[i];
	                    if (ss1.Length > 0 && 
	                    	  !Home.IsInstalled(Home.GetSoftwareById(ss1)))
		                    {
				                webBrowser.Document.InvokeScript("CheckToInstall", new object [] {false, ss1});
								InstallInfo iiRif = InstallList.Find(t=>t.Id == ss1); 
								if ( iiRif != null)
						            iiRif.InstalledState = InstallInfo.InstalledStateType.Nullo;
						    }
					}
	            }
	            else
	            {
		            // Verifico se anche i prodotti dipendenti da questo dovranno cambiare stato
		            // a questo punto le dipendenze dovranno essere solo da selezionato a non selezionato stop
		            //e non il contrario. Di conseguenza non ho dubbi nel settrare direttamente lo stato
		            // se non è Nullo.
		            XmlNodeList NodeList = Home.mConfigDoc.GetElementsByTagName("Software");
		            // Scans every Software node in the whole configuration, not just this page,
		            // and unticks every package that needs this one, even packages not in the
		            // list.
		            foreach(XmlNode xn in NodeList)
		            {
		                string NodeId = xn.Attributes["Id"].Value;
		                if (xn["ModuloNecessario"] == null)
		                    continue;
		                string[] sSplit = xn["ModuloNecessario"].InnerText.Split(new char[]{','});
		                for (int i = 0; i < sSplit.Length; i++)
		                {
		                    string ss1 = sSplit[i];
		                    if (ss1.Length > 0 && ss1 == ii.Id)
		                    {
				                webBrowser.Document.InvokeScript("CheckToInstall", new object [] {false, NodeId});
								InstallInfo iiRif = InstallList.Find(t=>t.Id == NodeId); 
								if ( iiRif != null)
								{
									if (iiRif.InstalledState != InstallInfo.InstalledStateType.Nullo)
						            		iiRif.InstalledState = bHome ? InstallInfo.InstalledStateType.Installato : InstallInfo.InstalledStateType.Nullo;
								}
							}
						}
					}
	            }
			}
			catch (Exception ex)
			{
				Program.LogError(ex);
			}
		}

        /// <summary>
        /// Runs an installed program: the folder is read from the registry value named by
        /// RegistryEseguibile and joined with ExePrg, and the program starts without the shell.
        /// Nothing happens if either setting is empty or the file is missing.
        /// </summary>
        public void ExecuteSoftware(string SoftwareId)
        {
            try
            {
                XmlNode nodeSoft = Home.GetSoftwareById(SoftwareId);
                string sRegEseguibile = XmlHelper.StringValue(nodeSoft, "Eseguibile/RegistryEseguibile");
                string sExePrg        = XmlHelper.StringValue(nodeSoft, "Eseguibile/ExePrg");
                if (string.IsNullOrEmpty(sRegEseguibile) || string.IsNullOrEmpty(sExePrg))
                    return;
                // Convert.ToString turns a null registry value into an empty string, leaving just
                // sExePrg, resolved against the current directory.
                string Path = System.IO.Path.Combine(Convert.ToString(SetupUtils.GetRegistryValue(sRegEseguibile, null)) , sExePrg); 
                if ( File.Exists(Path))
                {
                    Process processStart = new Process();
                    processStart.StartInfo.FileName = Path;
                    processStart.StartInfo.RedirectStandardOutput = false;
                    processStart.StartInfo.UseShellExecute = false;
                    processStart.StartInfo.CreateNoWindow = true;
                    processStart.Start();
                    processStart.Dispose();
                }
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }
	}
}
