/*
 * Shows an HTML page in a hosted browser as the installation-type dialog and links page and form
 * both ways. On Load the page is opened; once it has loaded, the form becomes the page's scripting
 * object and CaricaDati fills radios, checkboxes, drive fields and proxy fields from
 * Home.mDocImpostazioni and Home.mConfigDoc, then calls page functions to match the view. The page
 * can then call the public methods: ImpostaPercorso picks a drive through ChooseDrive, and
 * OnChiudi or OnRequisitiAltri run VerificaDati before SalvaDati writes the fields back to the
 * nodes CaricaDati reads. Each method logs its own exceptions instead of throwing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using mshtml;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Microsoft.Win32;
using System.Management;
using SetupWebService;
using System.IO;


namespace Cruscotto2018
{
    public partial class FrmPath : Form
    {
        public Home home;
        /// <summary>
        /// Passed in by the creator; VerificaDati runs the Controlli.EsisteDicAnnoPrec check only
        /// when it equals "DIC".
        /// </summary>
        private String _Selezione;

        public FrmPath(string selezione)
        {
            InitializeComponent();
            _Selezione = selezione;
        }

        /// <summary>
        /// Sizes the form from Width and Height under root/Form/Path/Size, centres it, then opens
        /// the page named by /root/HTMLPath; filling the fields must wait for DocumentCompleted,
        /// because the page's elements do not exist until the document has loaded.
        /// </summary>
        private void FrmPath_Load(object sender, EventArgs e)
        {
            int width = XmlHelper.Int32Value(Home.mConfigDoc, "root/Form/Path/Size/Width");
            int height = XmlHelper.Int32Value(Home.mConfigDoc, "root/Form/Path/Size/Height");
            this.CenterScreen(new Size(width, height));
            //
            String FilePath = XmlHelper.StringValue(Home.mConfigDoc, "/root/HTMLPath");
            webBrowser.Open(FilePath);
        }

        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Set before CaricaDati so the page's script, including the functions CaricaDati
            // invokes, can call this form's public methods through window.external; it runs on
            // every completed load, so a reload refills the page from the settings.
            webBrowser.ObjectForScripting = this;
            //
            CaricaDati();
        }

        /// <summary>
        /// Lets the user pick a drive and returns it, or an empty string on cancel or on an
        /// exception, which is logged. Type and Install decide whether network drives are offered,
        /// and for Type 2 the choice also decides whether IdPercorsoServer shows CnmFolder or is
        /// cleared.
        /// </summary>
        public String ImpostaPercorso(String OldValue, int Type, int Install)
        {
            try
            {
                string CnmFolder = XmlHelper.StringValue(Home.mConfigDoc, "/root/CnmFolder");

                // When both CnmFolder and the old value are set, the old value is cut after its
                // first separator so the chooser starts from a bare drive: D:\Prog\X becomes D:\.
                // A value with no separator is kept whole.
                if (!string.IsNullOrEmpty(CnmFolder) && !string.IsNullOrEmpty(OldValue))
                {
                    // rimuove la parte finale "CNM" per il funzionamento con il formbrowse
                    int index = OldValue.IndexOf(System.IO.Path.DirectorySeparatorChar);
                    if (index >= 0)
                    {
                        OldValue = OldValue.Substring(0, index + 1);
                    }
                }
                
                ChooseDrive ChooseDriveForm = new ChooseDrive();
                // Network drives are barred for Type 0; with Install 1 only for Type 1; otherwise,
                // for any Type but 1, when
                // Home.EsisteSoftwareDaInstallareCheNonSupportaDischiDiRete returns true, logging
                // the component it names. Type 1 with Install other than 1 keeps ChooseDrive's own
                // setting.
                if (Type == 0)
                    ChooseDriveForm.bNoNetworkDrive = true;
                else if (Install == 1)
                {
                    if (Type == 1)
                        ChooseDriveForm.bNoNetworkDrive = true; // no network paths in case of INSTALLAZIONI
                    else
                        ChooseDriveForm.bNoNetworkDrive = false;
                }
                else if (Type != 1)
                {
                    string szComponent = string.Empty;
                    if (Home.EsisteSoftwareDaInstallareCheNonSupportaDischiDiRete(out szComponent))
                    {
                        Program.WriteLog(LogLevels.Error, "Il software " + szComponent + "non supporta i dischi di rete");
                        ChooseDriveForm.bNoNetworkDrive = true;
                    }
                }
               

                ChooseDriveForm.SelectedDrive = OldValue;
                if (ChooseDriveForm.ShowDialog() == DialogResult.OK)
                {
                    // Both alternatives mean Type 2 with Install 0 or 1. A non-local choice clears
                    // IdPercorsoServer and a local one sets it to CnmFolder, the same rule
                    // CaricaDati applies on load.
                    if (Type == 2 && Install == 1 || Type == 2 && Install == 0)
                    {
                        if (!ChooseDrive.IsLocalDrive(ChooseDriveForm.SelectedDrive))
                        {
                            webBrowser.SetInputItemValue("IdPercorsoServer", "");
                        }
                        else
                        {
                            webBrowser.SetInputItemValue("IdPercorsoServer", CnmFolder);
                        }
                    }
                    return ChooseDriveForm.SelectedDrive;
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Called by the page with the button's action text. "Ok" saves only after VerificaDati
        /// passes, so a failed check returns with the dialog still open; the other three set the
        /// matching DialogResult, which closes the modal form. Other text does nothing, and an
        /// exception is logged without closing.
        /// </summary>
        public void OnChiudi(String ActionResult)
        {
            try
            {
                switch (ActionResult)
                {
                    case "Ok":
                        {
                            if (!this.VerificaDati())
                                return;
                            this.SalvaDati();
                            DialogResult = System.Windows.Forms.DialogResult.OK;
                            break;
                        }
                    case "Cancel":
                        {
                            DialogResult = System.Windows.Forms.DialogResult.Cancel;
                            break;
                        }
                    case "Yes":
                        {
                            DialogResult = System.Windows.Forms.DialogResult.Yes;
                            break;
                        }
                    case "No":
                        {
                            DialogResult = System.Windows.Forms.DialogResult.No;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }

        private void CaricaDati()
        {
            try
            {
                String XmlParentPath = "root/Path";
                // A flag counts as set only when its node text, lowercased, is "true", so empty or
                // other text means unset; SalvaDati stores these as the strings GetCheckValue
                // returns.
                Boolean bRadioMono = (XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/RadioMono").InnerText).ToLower() == "true";
                Boolean bRadioMulti = (XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/RadioMulti").InnerText).ToLower() == "true";
                Boolean bRadioServerClient = (XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/RadioServerClient").InnerText).ToLower() == "true";
                Boolean bChkServer = (XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/CheckboxServer").InnerText).ToLower() == "true";
                Boolean bChkClient = (XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/CheckboxClient").InnerText).ToLower() == "true";

                // Installazioni
                //-----------------------------------
                if (!bRadioMono && !bRadioMulti && !bRadioServerClient)
                    bRadioMulti = true;
                // With the line above: if no installation type is stored, multi is chosen, and if
                // neither server nor client is stored, client is checked. These defaults only
                // reach the page; the settings change only when SalvaDati runs.
                if (!bChkServer && !bChkClient)
                    bChkClient = true;
                webBrowser.SetCheckValue("IdRadioMono", bRadioMono);
                webBrowser.SetCheckValue("IdRadioMulti", bRadioMulti);
                webBrowser.SetCheckValue("IdRadioServerClient", bRadioServerClient);
                webBrowser.SetCheckValue("IdServer", bChkServer);
                webBrowser.SetCheckValue("IdClient", bChkClient);

                String CnmFolder = XmlHelper.StringValue(Home.mConfigDoc, "/root/CnmFolder");
                webBrowser.SetInputItemValue("IdPercorsoClient", CnmFolder);
                webBrowser.SetInputItemValue("IdPercorsoServer", CnmFolder);
                webBrowser.SetInputItemValue("IdPercorsoClientServer", CnmFolder);
                webBrowser.SetInputItemValue("IdPercorsoServerClient", CnmFolder);


                // Stored values are full paths from SalvaDati; GetPercorso reduces each to its
                // drive, so D:\Prog\App becomes D:\ and an empty value becomes C:\.
                string PercorsoServerClient = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/PercorsoServerClient").InnerText;
                string PercorsoClientServer = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/PercorsoClientServer").InnerText;
                string PercorsoServerLocale = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/PercorsoServer").InnerText;
                string PercorsoClientLocale = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/PercorsoClient").InnerText;

                PercorsoServerClient = this.GetPercorso(PercorsoServerClient);
                PercorsoClientServer = this.GetPercorso(PercorsoClientServer);
                PercorsoServerLocale = this.GetPercorso(PercorsoServerLocale);
                PercorsoClientLocale = this.GetPercorso(PercorsoClientLocale);

                // The server label shows CnmFolder only when the stored server drive is local,
                // matching ImpostaPercorso.
                if (!ChooseDrive.IsLocalDrive(PercorsoServerLocale))
                {
                    webBrowser.SetInputItemValue("IdPercorsoServer", "");
                }
                else
                {
                    webBrowser.SetInputItemValue("IdPercorsoServer", CnmFolder);
                }

                webBrowser.SetInputItemValue("IdDriveClient", PercorsoClientLocale);
                webBrowser.SetInputItemValue("IdDriveServer", PercorsoServerLocale);
                webBrowser.SetInputItemValue("IdDriveServerClient", PercorsoServerClient);
                webBrowser.SetInputItemValue("IdDriveLocale", PercorsoClientServer);

                // The page receives these in the order client, server, local, which differs from
                // the order declared here.
                bool bClient = SetupUtils.IsThereClientInstalled();
                bool bLocale = SetupUtils.IsThereLocalInstalled();
                bool bServer = SetupUtils.IsThereServerInstalled();

                webBrowser.Document.InvokeScript("SetLastInstallationsType", new object[] { bClient, bServer, bLocale });

                // Because of the default above, the last branch also covers the case where nothing
                // was stored. CheckServer runs only after the mode and checkboxes are set.
                if (bRadioMono)
                    webBrowser.Document.InvokeScript("UtenzaChange", new object[] { "mono" });
                else if (bRadioServerClient)
                    webBrowser.Document.InvokeScript("UtenzaChange", new object[] { "sercli" });
                else
                    webBrowser.Document.InvokeScript("UtenzaChange", new object[] { "multi" });
                webBrowser.Document.InvokeScript("CheckServer", new object[] { });


                //-----------------------------------

                // Proxy
                XmlParentPath = "root";

                // Proxy settings sit directly under root, not root/Path; the enabled flag follows
                // the same lowercase "true" rule.
                Boolean bProxy = (XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/CheckProxy").InnerText).ToLower() == "true";
                string ProxyUrl = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/ProxyUrl").InnerText;
                string ProxyPort = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/ProxyPort").InnerText;
                string ProxyUser = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/ProxyUser").InnerText;
                string ProxyPwd = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/ProxyPassword").InnerText;

                webBrowser.SetCheckValue("ckbProxy", bProxy);
                webBrowser.SetInputItemValue("indirizzo", ProxyUrl);
                webBrowser.SetInputItemValue("porta", ProxyPort);
                webBrowser.SetInputItemValue("utente", ProxyUser);
                webBrowser.SetInputItemValue("password", ProxyPwd);

                webBrowser.Document.InvokeScript("ProxyCheck", new object[] { });
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }

        /// <summary>
        /// Returns a path up to and including its first separator, so E:\Data\App gives E:\. It
        /// returns C:\ for null or empty input, when there is no separator, when the separator is
        /// the first character as in \\server\share, and on any exception.
        /// </summary>
        public String GetPercorso(String Percorso)
        {
            try
            {
                if (string.IsNullOrEmpty(Percorso))
                {
                    return "C:\\"; // per i computer x86
                }
                int nFirstSeparatorPosition = Percorso.IndexOf(System.IO.Path.DirectorySeparatorChar);
                if (nFirstSeparatorPosition > 0)
                {
                    return Percorso.Substring(0, nFirstSeparatorPosition + 1);
                }
                // Se non funziona nè la prima nè la seconda ritorno "C:\"
                return "C:\\";
            }
            catch (Exception)
            {
                return "C:\\";
            }
        }

        /// <summary>
        /// If the element is missing or is not an input element, nothing is written.
        /// </summary>
        public void SetItemValue(String ElementId, String XPath)
        {
            // Imposta il value di ElementId con il valore dell'XPath
            if ((webBrowser.Document.GetElementById(ElementId) != null) && (webBrowser.Document.GetElementById(ElementId).DomElement as IHTMLInputElement != null))
            {
                (webBrowser.Document.GetElementById(ElementId).DomElement as IHTMLInputElement).value = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XPath).InnerText;
            }
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure, showing its message and
        /// returning false. An exception is logged and also gives false, so the dialog stays open
        /// and nothing is saved.
        /// </summary>
        public Boolean VerificaDati()
        {
            try
            {
                String PercorsoIstallazione = XmlHelper.StringValue(Home.mConfigDoc, "/root/CnmFolder");

                Boolean RadioServerClient = webBrowser.GetCheck("IdRadioServerClient");
                Boolean RadioMono = webBrowser.GetCheck("IdRadioMono");
                Boolean RadioMulti = webBrowser.GetCheck("IdRadioMulti");

                Boolean ChkServer = webBrowser.GetCheck("IdServer");
                Boolean ChkClient = webBrowser.GetCheck("IdClient");

                // With server-client mode or the server box and selection "DIC", a failed
                // Controlli.EsisteDicAnnoPrec check asks the user, showing szDicPrec, which is
                // passed by ref; Yes continues and No rejects the data.
                if ((RadioServerClient || ChkServer) && _Selezione == "DIC") // Se mono non deve apparire
                {
                    string szDicPrec = string.Empty;
                    if (!Controlli.EsisteDicAnnoPrec(_Selezione, ref szDicPrec))
                        if (frmMessageBox.Show(this, string.Format(M.Msg("174"), szDicPrec), M.Msg("1"),
                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                            return false;
                }

                Boolean bMono = webBrowser.GetCheck("IdRadioMono");
                // Mono mode needs a non-blank IdDriveLocale; whitespace alone counts as blank.
                if (webBrowser.GetInputItemValue("IdDriveLocale").Trim().Length == 0 && bMono == true)
                {
                    frmMessageBox.Show(this, M.Msg("165"), M.Msg("1"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                Boolean bProxy = webBrowser.GetCheckValue("ckbProxy").ToLower() == "true";
                String strIndirizzo = webBrowser.GetInputItemValue("indirizzo");
                String strPorta = webBrowser.GetInputItemValue("porta");
                // Only with the proxy box ticked: address present, port present, port an integer,
                // port from 1 to 65535. So 8080 passes, 80a fails the parse check, and 0 or 70000
                // fail the range check.
                if (bProxy)
                {
                    if (string.IsNullOrEmpty(strIndirizzo))
                    {
                        frmMessageBox.Show(this, M.Msg("106"), M.Msg("1"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    if (string.IsNullOrEmpty(strPorta))
                    {
                        frmMessageBox.Show(this, M.Msg("107"), M.Msg("1"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    int nTmp = 0;
                    if (int.TryParse(strPorta, out nTmp) == false)
                    {
                        frmMessageBox.Show(this, M.Msg("108"), M.Msg("1"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    if (nTmp < 1 || nTmp > 65535)
                    {
                        frmMessageBox.Show(this, M.Msg("109"), M.Msg("1"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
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
        /// Writes the page's values into the Home.mDocImpostazioni nodes that CaricaDati reads;
        /// callers run VerificaDati first. On an exception it is logged, and nodes already written
        /// keep their new values.
        /// </summary>
        public void SalvaDati()
        {
            try
            {
                String XmlParentPath = "root/Path";

                String PercorsoIstallazione = XmlHelper.StringValue(Home.mConfigDoc, "/root/CnmFolder");

                Boolean RadioServerClient = webBrowser.GetCheck("IdRadioServerClient");
                Boolean RadioMono = webBrowser.GetCheck("IdRadioMono");
                Boolean RadioMulti = webBrowser.GetCheck("IdRadioMulti");

                Boolean ChkServer = webBrowser.GetCheck("IdServer");
                Boolean ChkClient = webBrowser.GetCheck("IdClient");

                string strPercorsoClient = webBrowser.GetInputItemValue("IdDriveClient");
                string strPercorsoServer = webBrowser.GetInputItemValue("IdDriveServer");
                string strPercorsoLocale = webBrowser.GetInputItemValue("IdDriveLocale");
                string strPercorsoServerClient = webBrowser.GetInputItemValue("IdDriveServerClient");

                // Dati della Installazione
                //-----------------------------------
                strPercorsoClient = System.IO.Path.Combine(strPercorsoClient, PercorsoIstallazione);
                // With the line above, the client and server-client drives get CnmFolder appended
                // by Path.Combine, so D:\ with App gives D:\App; the server drive gets it only if
                // IsLocalDrive accepts it, otherwise it is stored as entered.
                strPercorsoServerClient = System.IO.Path.Combine(strPercorsoServerClient, PercorsoIstallazione);

                if (ChooseDrive.IsLocalDrive(strPercorsoServer))
                    strPercorsoServer = System.IO.Path.Combine(strPercorsoServer, PercorsoIstallazione);

                XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/RadioMono").InnerText = webBrowser.GetCheckValue("IdRadioMono");
                XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/RadioMulti").InnerText = webBrowser.GetCheckValue("IdRadioMulti");
                XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/RadioServerClient").InnerText = webBrowser.GetCheckValue("IdRadioServerClient");

                XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/CheckboxServer").InnerText = webBrowser.GetCheckValue("IdServer");
                XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/CheckboxClient").InnerText = webBrowser.GetCheckValue("IdClient");

                // A blank local drive leaves the stored PercorsoClientServer as it was; a
                // non-blank one is stored with CnmFolder appended. OnRequisitiAltri reads this
                // node back into IdDriveLocale.
                if (strPercorsoLocale.Trim().Length != 0)
                {
                    strPercorsoLocale = System.IO.Path.Combine(strPercorsoLocale, PercorsoIstallazione);
                    XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/PercorsoClientServer").InnerText = strPercorsoLocale;
                }

                XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/PercorsoServerClient").InnerText = strPercorsoServerClient;
                XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/PercorsoServer").InnerText = strPercorsoServer;
                XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/PercorsoClient").InnerText = strPercorsoClient;

                //-----------------------------------

                XmlParentPath = "root";

                // Dati del Proxy
                //-----------------------------------
                XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/ProxyUrl").InnerText = webBrowser.GetInputItemValue("indirizzo");
                // With ProxyUrl above, the proxy fields are stored as typed, under root next to
                // CheckProxy, where CaricaDati reads them.
                XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/ProxyPort").InnerText = webBrowser.GetInputItemValue("porta");
                XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/ProxyUser").InnerText = webBrowser.GetInputItemValue("utente");
                XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/ProxyPassword").InnerText = webBrowser.GetInputItemValue("password");
                XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/CheckProxy").InnerText = webBrowser.GetCheckValue("ckbProxy");
                //-----------------------------------
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }

        /// <summary>
        /// Only when FrmPathAltri returns OK: reads PercorsoClientServer, reduces it to a drive
        /// with GetPercorso and puts it into IdDriveLocale, then validates and saves as the Ok
        /// button does and closes with OK. If VerificaDati fails, the form stays open showing the
        /// new drive.
        /// </summary>
        public void OnRequisitiAltri()
        {
            try
            {
                FrmPathAltri frm = new FrmPathAltri();
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    String XmlParentPath = "root/Path";

                    string strPercorso = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, XmlParentPath + "/PercorsoClientServer").InnerText;
                    strPercorso = this.GetPercorso(strPercorso);

                    webBrowser.SetInputItemValue("IdDriveLocale", strPercorso);

                    if (this.VerificaDati())
                    {
                        this.SalvaDati();
                        DialogResult = System.Windows.Forms.DialogResult.OK;
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }
    }
}
