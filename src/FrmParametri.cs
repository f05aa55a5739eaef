/*
 * Shows the parameters page in a hosted browser: Load sizes the form from root/Form/Parametri/Size
 * in Home.mConfigDoc and opens the page named by /root/HTMLParametri, and once it has loaded the
 * form becomes the page's scripting object and CaricaDati runs. The page closes the dialog through
 * OnChiudi, where "Ok" saves only after VerificaDati returns true.
 */
using System;
using System.Management;
using mshtml;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using System.Security.Principal;
using SetupWebService;
using System.Xml.Serialization;


namespace Cruscotto2018
{
    public partial class FrmParametri : Form
    {
        public Home home;
        public FrmParametri()
        {
            InitializeComponent();
        }

        private void FrmParametri_Load(object sender, EventArgs e)
        {
            int width = XmlHelper.Int32Value(Home.mConfigDoc, "root/Form/Parametri/Size/Width");
            int height = XmlHelper.Int32Value(Home.mConfigDoc, "root/Form/Parametri/Size/Height");
            this.CenterScreen(new Size(width, height));
            
            //
            String FilePath = XmlHelper.StringValue(Home.mConfigDoc, "/root/HTMLParametri");
            webBrowser.Open(FilePath);
        }

        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Set before CaricaDati so the page's script can call OnChiudi through
            // window.external; it runs again on every completed load.
            webBrowser.ObjectForScripting = this;
            //
            CaricaDati();
        }

        /// <summary>
        /// Works as in FrmPath: "Ok" validates, saves and sets OK; the other three set the matching
        /// DialogResult, which closes the modal form; unknown text is ignored and exceptions are
        /// logged.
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
                
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }

        public Boolean VerificaDati()
        {
            try
            {
                
                return true;
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
                return false;
            }

        }

        public void SalvaDati()
        {
            try
            {
               
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }
    }
}
