/*
 * Runs the whole installation of the selected products from one call to DoWork. EseguiControlli
 * first runs each selected product's check program with a mode letter (A local, B server, C
 * client) and a path. When multi-user server mode is chosen, the server folder is then shared.
 * PulisciControlliGlobali trims Home.ListaComponentiNecessari to the shared components still
 * missing, and those are downloaded and installed in one run of the components setup. Each
 * product's setup then runs, with products that share a Link merged into one run, and
 * EseguiControlloFinale closes the sequence. Every external program goes through StartSetup,
 * progress reaches the Home form through BeginInvoke, and the static bShutingDown flag is read
 * between product setups.
 */
namespace Cruscotto2018
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Threading;
    using System.Management;
    using System.Net.Cache;
    using System.Net.Sockets;
    using System.Diagnostics;
    using System.Data.Common;
    using System.ServiceProcess;
    using System.Collections.Generic;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Security;
    using System.Security.Permissions;
    using System.Windows.Forms;
    using System.Drawing.Printing;
    using System.Data.OleDb;
    using System.Xml.Xsl;

    class SetupWorkerClass
    {
        /// <summary>
        /// Signature of InvokeMethod; SetSetupMeter wraps InvokeMethod in it so the progress update
        /// runs on the thread that owns the home form.
        /// </summary>
        public delegate void InvokeDelegate(int perc, string Text);

        /// <summary>
        /// Signature of InvokeMsgBoxMethod, posted by MessageBoxShow through home.BeginInvoke.
        /// </summary>
        public delegate void InvokeMsgBoxDelegate(string Message, string Title, MessageBoxButtons Btn, MessageBoxIcon Icon);

        /// <summary>
        /// Signature of InvokeOnEndInstallMethod, posted by OnEndInstall once DoWork has finished.
        /// </summary>
        public delegate void OnEndIstallDelegate(string MsgError);

        /// <summary>
        /// Form that receives every BeginInvoke call for progress, message boxes and the end
        /// notice. It must be set before DoWork runs: with a null home each post throws, and the
        /// catch only logs it.
        /// </summary>
        public Home home;

        /// <summary>
        /// Static stop flag. DoWork resets it to false at start, then reads it after the one-second
        /// pause before the product loop and after each product. If it is true at either point, the
        /// remaining setups and the final check are skipped, but the end notice is still posted.
        /// </summary>
        public static bool bShutingDown;

        /// <summary>
        /// Splits a comma list and adds the first character of each item to ComponentiComuni when
        /// it is not already present. For example, "6,S,6" adds '6' and 'S' once each. An empty
        /// string adds nothing, but an empty item as in "6,,S" makes s[0] throw.
        /// </summary>
        public static void AggiungiComponenti(string sComponenti, ref List<Char> ComponentiComuni)
        {
            if (sComponenti.Length > 0)
            {
                String[] sComps = sComponenti.Split(',');

                foreach (Char c in Array.ConvertAll<string, Char>(sComps, s => s[0]))
                {
                    if (ComponentiComuni.IndexOf(c) < 0)
                        ComponentiComuni.Add(c);
                }
            }
        }

        /// <summary>
        /// Checks every product whose state is Selezionato and stops at the first failure,
        /// returning false with MsgError set. Count gets the number of selected products, which
        /// DoWork later uses as a divisor for progress. Products with an empty ChkFunServer are
        /// counted but not checked.
        /// </summary>
        bool EseguiControlli(out int Count, ref string MsgError)
        {
            Count = 0;
            try
            {
                bool bSQLServerTrovata = false;
                List<Char> ComponentiComuni = new List<char>();

                foreach (InstallInfo I in Home.InstallList)
                {
                    if (I.InstalledState == InstallInfo.InstalledStateType.Selezionato)
                    {
                        Count += 1;
                        // XML description of the product; the check settings below are read from
                        // its child elements.
                        XmlNode xSoftware = Home.GetSoftwareById(I.Id);

                        string chkPathSetup = XmlHelper.StringValue(xSoftware, "ChkExeServer");
                        string chkFunction = XmlHelper.StringValue(xSoftware, "ChkFunServer");
                        string sComponentiNecessari = XmlHelper.StringValue(xSoftware, "ComponentiNecessari");

                        // The whole check, including the SQL Server probe, runs only for products
                        // that name a check function.
                        if (!String.IsNullOrEmpty(chkFunction))
                        {
                            Program.WriteLog(5, "Esecuzione del controllo " + chkFunction + " per " + I.Id);
                            // Generic control program, given relative to the setup folder and
                            // combined with it on the next line.
                            string ControlSetupPath = XmlHelper.CreateNodeEx(Home.mConfigDoc, Home.mConfigDoc, "root/PercorsoSetupControlli").InnerText;
                            ControlSetupPath = Path.Combine(Program.GetSetupPath(), ControlSetupPath);
                            string pathnode = "root/Path";

                            // The flags are compared case-sensitively with "True", so any other
                            // text, including "true" or an empty node, reads as false.
                            bool bMonoClick = "True" == XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/RadioMono").InnerText;
                            bool bMultiClick = "True" == XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/RadioMulti").InnerText;
                            bool bIsClientClick = "True" == XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/CheckboxClient").InnerText;
                            bool bIsServerClick = "True" == XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/CheckboxServer").InnerText;

                            string sPathClick = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/PercorsoClient").InnerText;
                            string sPathServerClick = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/PercorsoServer").InnerText;
                            string sPathClientServerClick = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/PercorsoClientServer").InnerText;

                            string sModuloSpecifico = (xSoftware["ModuloSpecifico"] == null ? "" : xSoftware["ModuloSpecifico"].InnerText);
                            string sInstallLocation = (xSoftware["DirectoryInstallazione"] == null ? "" : xSoftware["DirectoryInstallazione"].InnerText);

                            string sDescrizione = XmlHelper.StringValue(xSoftware, "Description");

                            string sUtenteDB = XmlHelper.StringValue(Home.mConfigDoc, "/root/UtenteDB");
                            string sPasswordDB = XmlHelper.StringValue(Home.mConfigDoc, "/root/PasswordDB");
                            string sIstanzaDB = XmlHelper.StringValue(Home.mConfigDoc, "/root/IstanzaDB");

                            string Parametri = String.Empty;

                            // Parametri is "function;mode;path". Later blocks overwrite earlier
                            // ones, so local mode wins if both radio flags are set. Multi-user
                            // mode with neither checkbox leaves Parametri empty. For example,
                            // function "2", server root D:\Srv and folder Prog give
                            // "2;B;D:\Srv\Prog".
                            if (bMultiClick && bIsServerClick)
                            {
                                string serverPath = Path.Combine(sPathServerClick, sInstallLocation);
                                Parametri = string.Format(chkFunction + ";B;{0}", serverPath);
                                Program.WriteLog(5, "Individuata installazione multiutenza server.Parametro:" + Parametri);
                            }


                            // Client mode passes the server path as well. For example,
                            // "2;C;D:\Srv\Prog" is used even though the client root differs.
                            if (bMultiClick && bIsClientClick)
                            {
                                string clientPath = Path.Combine(sPathClick, sInstallLocation);
                                string serverPath = Path.Combine(sPathServerClick, sInstallLocation);
                                Parametri = string.Format(chkFunction + ";C;{0}", serverPath);
                                Program.WriteLog(5, "Individuata installazione multiutenza client. Parametro:" + Parametri);
                            }

                            if (bMonoClick)
                            {
                                string clientServerPath = Path.Combine(sPathClientServerClick, sInstallLocation);
                                Parametri = string.Format(chkFunction + ";A;{0}", clientServerPath);
                                Program.WriteLog(5, "Individuata installazione locale client. Parametro:" + Parametri);
                            }

                            // The SQL probe runs at most once per call, only in server or local
                            // mode, and only for products whose ComponentiNecessari contains the
                            // character S anywhere.
                            if ((sComponentiNecessari.LastIndexOf("S") >= 0) && !bSQLServerTrovata && (bIsServerClick | bMonoClick))
                            {
                                bSQLServerTrovata = true;
                                // Empty both when no instance is configured and when the lookup
                                // throws, because the wrapper turns exceptions into an empty
                                // string.
                                String sIstanza = GetSQLServerInstance();
                                // A reachable server passes; an empty instance in that case is
                                // only logged.
                                if (CanConnectToSQLServer())
                                {
                                    if (String.IsNullOrEmpty(sIstanza))
                                    {
                                        // Devo aggiungere comunque il prefisso all'istanza di connessione
                                        Program.WriteLog(5, "La connessione a SQL c'è stata, la l'istanza è vuota!");
                                    }
                                }
                                else
                                {
                                    // --- prima di dire che non è installato sql verifichiamo se l'utente
                                    // --- ha inserito una istanza
                                    if (!String.IsNullOrEmpty(sIstanza))
                                    {
                                        // --- ESCE IL MESSAGGIO DI SQL SERVER INESISTENTE
                                        Program.WriteLog(5, "E’ stata rilevata la presenza dell’istanza " + sIstanza + " ma non risulta raggiungibile. Verificare");
                                        MsgError = String.Format(M.Msg("175"), sIstanza);
                                        // Any value other than 0 or 1 makes SetSetupMeter pass
                                        // percentages through unscaled.
                                        Home.This.FaseServerClient = -1;
                                        return false;
                                    }
                                    else
                                    {
                                        // No reachable server and no instance means SQL Server
                                        // will have to be installed. That is refused on a 32-bit
                                        // OS or on OS version 6.1. On other systems the check
                                        // carries on to the control programs.
                                        if (!Controlli.is64BitOperatingSystem || ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor == 1)))
                                        {
                                            // msg errore: il sistema operativo non è abilitato
                                            if (!Controlli.is64BitOperatingSystem)
                                            {
                                                Program.WriteLog(5, "Bisogna installare SQL2016 ma il SO è a 32bit !");
                                                MsgError = String.Format(M.Msg("176"));

                                            }
                                            else
                                            {
                                                Program.WriteLog(5, "Bisogna installare SQL2016 ma il SO è Win 7 o ");
                                                MsgError = String.Format(M.Msg("177"));
                                            }
                                            Home.This.FaseServerClient = -1;
                                            return false;
                                        }
                                    }
                                }
                            }
                           


                            // A product-specific check program replaces the generic control. Exit
                            // 0 moves on to the next product. Exit 2 also moves on but leaves
                            // message 143 in MsgError, which a later success does not clear, so
                            // DoWork still reports it at the end. Any other code, including -1
                            // when the program could not be started, fails the run.
                            if (!String.IsNullOrEmpty(chkPathSetup))
                            {
                                int ret = StartSetup(Path.Combine(Program.GetSetupPath(), chkPathSetup), Parametri);
                                if (ret == 2)
                                {
                                    MsgError = String.Format(M.Msg("143"), sDescrizione);
                                    continue;
                                }
                                else if (ret == 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    MsgError = String.Format(M.Msg("143"), sDescrizione);
                                    return false;
                                }
                            }

                            // Generic control with the same parameters. Only exit code 0 lets the
                            // loop continue; each listed code maps to its own message.
                            int Result = StartSetup(ControlSetupPath, Parametri);
                            switch (Result)
                            {
                                case 0:
                                    break;
                                case 2://  2 = il disco di installazione è attualmente diverso
                                    MsgError = String.Format(M.Msg("154"), sDescrizione);
                                    return false;
                                case 3://  3 = exe di istallazione non trovato
                                    MsgError = String.Format(M.Msg("155"), sDescrizione);
                                    return false;
                                case 4://  4 = istanza sql non raggiungibile
                                    MsgError = String.Format(M.Msg("156"), sDescrizione);
                                    return false;
                                case 100://  100 = SQLServer non trovato
                                    MsgError = String.Format(M.Msg("170"), sDescrizione);
                                    Home.This.FaseServerClient = -1;
                                    return false;
                                case 5: // setup filename vuoto
                                    MsgError = "***";
                                    return false;
                                // Also reached by -1, which StartSetup returns when the process
                                // cannot be started.
                                default:
                                    MsgError = String.Format(M.Msg("143"), sDescrizione);
                                    return false;
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The exception's text becomes MsgError, and DoWork then skips the installation.
                Program.LogError(ex);
                MsgError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Runs the control program once more after all setups, with function "0", the mode letter,
        /// the base path (the install folder is empty, so Path.Combine returns the root unchanged)
        /// and, after an empty field, RegistryComponenti. For example, local root C:\App and key R
        /// give "0;A;C:\App;;R".
        /// </summary>
        bool EseguiControlloFinale(ref string MsgError)
        {
            try
            {

                Program.WriteLog(5, "Esecuzione del controllo finale");
                string ModuleTester = XmlHelper.CreateNodeEx(Home.mConfigDoc, Home.mConfigDoc, "root/PercorsoSetupControlli").InnerText;
                ModuleTester = Path.Combine(Program.GetSetupPath(), ModuleTester);
                string pathnode = "root/Path";

                bool bMonoClick = "True" == XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/RadioMono").InnerText;
                bool bMultiClick = "True" == XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/RadioMulti").InnerText;
                bool bIsClientClick = "True" == XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/CheckboxClient").InnerText;
                bool bIsServerClick = "True" == XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/CheckboxServer").InnerText;

                string sPathClick = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/PercorsoClient").InnerText;
                string sPathServerClick = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/PercorsoServer").InnerText;
                string sPathClientServerClick = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/PercorsoClientServer").InnerText;


                string sUtenteDB = XmlHelper.StringValue(Home.mConfigDoc, "/root/UtenteDB");
                string sPasswordDB = XmlHelper.StringValue(Home.mConfigDoc, "/root/PasswordDB");
                string sIstanzaDB = XmlHelper.StringValue(Home.mConfigDoc, "/root/IstanzaDB");

                string chkFunction = "0";
                string sInstallLocation = "";

                string sComponentiNecessari = XmlHelper.StringValue(Home.mConfigDoc, "root/RegistryComponenti");

                string Parametri = String.Empty;

                if (bMultiClick && bIsServerClick)
                {
                    string serverPath = Path.Combine(sPathServerClick, sInstallLocation);
                    Parametri = string.Format(chkFunction + ";B;{0};;{1}", serverPath, sComponentiNecessari);
                    Program.WriteLog(5, "Individuata installazione multiutenza server.Parametro:" + Parametri);
                }


                if (bMultiClick && bIsClientClick)
                {
                    string clientPath = Path.Combine(sPathClick, sInstallLocation);
                    string serverPath = Path.Combine(sPathServerClick, sInstallLocation);
                    Parametri = string.Format(chkFunction + ";C;{0};;{1}", serverPath, sComponentiNecessari);
                    Program.WriteLog(5, "Individuata installazione multiutenza client. Parametro:" + Parametri);
                }

                if (bMonoClick)
                {
                    string clientServerPath = Path.Combine(sPathClientServerClick, sInstallLocation);
                    Parametri = string.Format(chkFunction + ";A;{0};;{1}", clientServerPath, sComponentiNecessari);
                    Program.WriteLog(5, "Individuata installazione locale client. Parametro:" + Parametri);
                }


                // Any non-zero exit code, or -1 from a failed start, sets message 147. DoWork
                // ignores the return value and reports only MsgError.
                int retval = StartSetup(ModuleTester, Parametri);
                if (retval != 0)
                {
                    MsgError = String.Format(M.Msg("147"));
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

        // --- MDAC 2.8 verifica file msado15.dll
        public static bool ControllaMDACJETADO()
        {
            try
            {
                // Presence of this one file under Common Program Files is taken as the whole
                // check; read and access errors are logged and treated as absent.
                string sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"System\ado\msado15.dll");
                if (File.Exists(sPath))
                {
                    // --- il componente è presente
                    return true;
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
        /// In local mode, or whenever the server box is unchecked, the LMwd service must be
        /// running. In server mode LMService must be running too, so local plus server mode checks
        /// both. Reading Status of a service that is not installed throws, and the catch turns that
        /// into false.
        /// </summary>
        public static bool ControllaProtezioneSW(bool bMonutenza, bool bServer)
        {
            try
            {
                if (bMonutenza || (!bServer))
                {
                    ServiceController MyClientWd = new ServiceController("LMwd");
                    
                    Program.WriteLog(7, "Verifica protezione Client");
                    if (MyClientWd.Status != ServiceControllerStatus.Running)
                    {
                        Program.WriteLog(7, "La protezione Client non è presente");
                        return false;
                    }
                }
                if (bServer)
                {
                    ServiceController MyService = new ServiceController("LMService");

                    Program.WriteLog(7, "Verifica protezione Server");
                    if (MyService.Status != ServiceControllerStatus.Running)
                    {
                        Program.WriteLog(7, "La protezione Server non è presente");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // il servizio non installato genera un'eccezione
                return false;
            }
        }
        
        /// <summary>
        /// Always returns true; the try/catch can never reach its catch.
        /// </summary>
        public static bool ControllaVLSpooler()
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

     
        /// <summary>
        /// Always returns true.
        /// </summary>
        public static bool ControllaSIST24()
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
     
        /// <summary>
        /// Wrappers like this one log any exception from Controlli and return false. A failed probe
        /// therefore looks the same as a missing component, and PulisciControlliGlobali keeps that
        /// component in the install list.
        /// </summary>
        public static bool IsFramework4Installed()
        {
            try
            {
                return Controlli.IsFramework4Installed();
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
                return false;
            }
        }

        public static bool IsFramework35Installed()
        {
            try
            {
                return Controlli.IsFramework35Installed();
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
                return false;
            }
        }
     
        public static bool IsFramework46Installed()
        {
            try
            {
                return Controlli.IsFramework46Installed();
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
                return false;
            }
        }
     
        /// <summary>
        /// Used both by EseguiControlli and by PulisciControlliGlobali for code 7; an exception
        /// counts as "cannot connect".
        /// </summary>
        public static bool CanConnectToSQLServer()
        {
            try
            {
                return Controlli.CanConnectToSQLServer();
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string on any exception, which EseguiControlli reads as "no instance
        /// configured".
        /// </summary>
        public static string GetSQLServerInstance()
        {
            try
            {
                return Controlli.GetSQLServerInstance();
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
                return string.Empty ;
            }
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public static bool ControllaWindowsInstaller()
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

        /// <summary>
        /// Exceptions from Controlli are logged and reported as false.
        /// </summary>
        public static bool ControllaSQLClient()
        {
            try
            {
                return Controlli.ControllaSQLClient();
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public static bool ControllaLetturaScritturaPercorsoServer()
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

        /// <summary>
        /// Always returns true.
        /// </summary>
        public static bool ControllaAccessoAllIstanzaSQLDelProdotto()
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

        /// <summary>
        /// Always returns true.
        /// </summary>
        public static bool ControllaLetturaScritturaPercorsoClient()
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

        /// <summary>
        /// Rewrites Home.ListaComponentiNecessari so it keeps only the component codes still
        /// needed. Codes 6, 8 and 9 drop out when IsFramework4Installed, IsFramework35Installed or
        /// IsFramework46Installed report true. Code 7 drops out only in multi-user server mode with
        /// SQL Server reachable. Code 3 is probed and logged but always kept, and unknown codes are
        /// kept. Returns false only when an exception is logged, and the list may then be left
        /// unchanged.
        /// </summary>
        public static bool PulisciControlliGlobali()
        {
            try
            {
                Program.WriteLog(5, "Verifichiamo quali componenti sono già installati " + Home.ListaComponentiNecessari);

                // An empty list is left as it is and the method returns true.
                if (Home.ListaComponentiNecessari.Length > 0)
                {
                    String[] sComps = Home.ListaComponentiNecessari.Split(',');

                    List<string> lsResult = new List<string>();

                    string pathnode = "root/Path";

                    bool bMonoClick = "True" == XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/RadioMono").InnerText;
                    bool bMultiClick = "True" == XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/RadioMulti").InnerText;
                    bool bIsCheckboxServer = "True" == XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/CheckboxServer").InnerText;

                    foreach (string s in sComps)
                    {
                        bool bAdd = true;

                        if (s == "3")
                        {
                            // The local-mode flag is passed as the first argument, so in local
                            // mode the client protection service is probed.
                            if (ControllaProtezioneSW(bMonoClick, bIsCheckboxServer))
                                Program.WriteLog(5, "La protezione software '3' è installata");
                        }
                        else if (s == "6")
                        {
                           
                            if (IsFramework4Installed())
                            {
                                Program.WriteLog(5, "Il Framework è installato");
                                bAdd = false;
                            }
                        }
                        else if (s == "8")
                        {
                          
                            if (IsFramework35Installed())
                            {
                                Program.WriteLog(5, "Il Framework è installato 3.5");
                                bAdd = false;
                            }
                        }
                        else if (s == "9")
                        {
                           
                            if (IsFramework46Installed())
                            {
                                Program.WriteLog(5, "Il Framework è installato 4.6");
                                bAdd = false;
                            }
                        }
                        else if (s == "7")
                        {
                            // In client or local mode code 7 is always kept, whatever the probe
                            // would say.
                            if (bMultiClick && bIsCheckboxServer)
                            {
                                if (CanConnectToSQLServer())
                                {
                                    bAdd = false;
                                }
                                else
                                {
                                    Program.WriteLog(5, "SQLServer NON è installato");
                                }
                            }
                            else
                            {
                                Program.WriteLog(5, "SQLServer va installato perchè client o monoutenza ");
                                bAdd = true;
                            }
                        }
                        if (bAdd)
                        {
                            lsResult.Add(s);
                        }
                    }
                    // Rebuilds the list with a trailing comma, for example "8,7,", which the Trim
                    // below removes.
                    Home.ListaComponentiNecessari = string.Empty;
                    foreach (string s in lsResult)
                    {
                        Home.ListaComponentiNecessari += s + ",";
                    }
                    // --- se inseriamo 8 e nessuna componente che ne ha bisogno lo togliamo...
                    if ((Home.ListaComponentiNecessari.IndexOf('8') >= 0) && (Home.ListaComponentiNecessari.IndexOf('S') < 0) && (Home.ListaComponentiNecessari.IndexOf('7') < 0))
                    {
                        Home.ListaComponentiNecessari = Home.ListaComponentiNecessari.Replace("8,", "");
                        Home.ListaComponentiNecessari = Home.ListaComponentiNecessari.Replace("8", "");
                        Home.ListaComponentiNecessari = Home.ListaComponentiNecessari.Replace(",,", ",");
                        Program.WriteLog(5, "Rimuovo 8 dalla Lista Componenti Necessari ");
                    }

                    // For example, "8,7," becomes "8,7".
                    Home.ListaComponentiNecessari = Home.ListaComponentiNecessari.Trim(',');
                    Program.WriteLog(5, "I componenti necessari sono " + Home.ListaComponentiNecessari);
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
        /// Runs the components setup once for every code left in Home.ListaComponentiNecessari and
        /// then requires SQL Server to be reachable if it was part of the list. On success the list
        /// is cleared. A missing components setup file also returns true, with nothing installed.
        /// </summary>
        public bool InstallaComponentiComuni(ref string MsgError)
        {
            try
            {
                if (Home.ListaComponentiNecessari.Length > 0)
                {
                    string ControlSetupPath = XmlHelper.StringValue(Home.mConfigDoc, "root/PercorsoSetupComponenti");
                    ControlSetupPath = Path.Combine(Program.GetSetupPath(), ControlSetupPath);
                    if (File.Exists(ControlSetupPath))
                    {
                        string[] sComps = Home.ListaComponentiNecessari.Split(',');
                        string pathnode = "root/Path";

                        bool bMonoClick = "True" == XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/RadioMono").InnerText;
                        bool bMultiClick = "True" == XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/RadioMulti").InnerText;
                        bool bIsClientClick = "True" == XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/CheckboxClient").InnerText;
                        bool bIsServerClick = "True" == XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/CheckboxServer").InnerText;

                        string sPathClick = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/PercorsoClient").InnerText;
                        string sPathServerClick = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/PercorsoServer").InnerText;
                        string sPathClientServerClick = XmlHelper.CreateNodeEx(Home.mDocImpostazioni, Home.mDocImpostazioni, pathnode + "/PercorsoClientServer").InnerText;

                        string regkey = XmlHelper.StringValue(Home.mConfigDoc, "root/RegistryComponenti");



                        // Default is local mode with the client/server path. Multi-user mode
                        // switches to C with the client path when the client box is checked, and
                        // to B with the server path otherwise, even when neither box is set.
                        string xPath = sPathClientServerClick; //per sicurezza

                        string _whichsetup = "A";//monoutenza

                        if (bMultiClick)
                        {
                            if (bIsClientClick)
                            {
                                _whichsetup = "C";//multutenza client
                                xPath = sPathClick;
                            }
                            else { _whichsetup = "B";//multiutenza server
                                xPath = sPathServerClick;
                            }
                        }
                        // When IsSQL2008Installed is true, every S in the list becomes 7. For
                        // example, "6,S" becomes "6,7", so the SQL check below still applies.
                        if (Controlli.IsSQL2008Installed)
                        {
                            if (Home.ListaComponentiNecessari.IndexOf("S") >= 0)
                            {
                                //Se è necessaria ed è già installata, viene sostituita con il 7...
                                Home.ListaComponentiNecessari = Home.ListaComponentiNecessari.Replace("S", "7");
                                Program.WriteLog(5, "E' richiesta l'intallazione SQL2016 ma il server è 2008, la lista dei componenti necessari ora è " + Home.ListaComponentiNecessari);
                            }

                        }

                        // Format is "list;mode;path;;registry key;". For example,
                        // "6,7;B;D:\Srv;;R;".
                        string parametri = Home.ListaComponentiNecessari + ";" + _whichsetup + ";" + xPath + ";;" + regkey + ";";
                        Program.WriteLog(5, "Installazione componenti comuni " + ControlSetupPath + " " + parametri);
                        // Any non-zero exit code, or -1 from a failed start, stops with message
                        // 153 and keeps the list.
                        if (StartSetup(ControlSetupPath, parametri) != 0)
                        {
                            MsgError = M.Msg("153");
                            return false;
                        }
                        // After a reported success, a list containing 7 or S still fails with
                        // message 153 if Controlli.CanConnectToSQL is false.
                        if (Home.ListaComponentiNecessari.IndexOf("7") >= 0 || Home.ListaComponentiNecessari.IndexOf("S") >= 0)
                        {
                            if (!Controlli.CanConnectToSQL())
                            {
                                MsgError = M.Msg("153");
                                Program.WriteLog(5, "SQL Server non è stato installato correttamente. Interrompo l'installazione");
                                return false;
                            }
                               
                        }
                    }
                }
                // Cleared so a later call does not install the same components again.
                Home.ListaComponentiNecessari = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
                // Unlike the other wrappers, an exception here also sets the user message, so
                // DoWork reports it.
                MsgError = M.Msg("153");
                return false;
            }
        }
        #region Thread di installazione

        /// <summary>
        /// Runs on the form's thread through BeginInvoke from SetSetupMeter. Form errors are logged
        /// and never reach the worker.
        /// </summary>
        public void InvokeMethod(int perc, string Text)
        {
            try
            {
                home.SetSetupMeter(perc, Text);
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }

        /// <summary>
        /// Runs on the form's thread; posted by OnEndInstall at the end of DoWork.
        /// </summary>
        public void InvokeOnEndInstallMethod(string MsgError)
        {
            try
            {
                home.OnEndInstall(MsgError);
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }

        /// <summary>
        /// Shown with Home.This as owner, on the form's thread.
        /// </summary>
        public void InvokeMsgBoxMethod(string Message, string Title, MessageBoxButtons Btn, MessageBoxIcon Icon)
        {
            try
            {
                frmMessageBox.Show(Home.This, Message, Title, Btn, Icon);
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }

        /// <summary>
        /// BeginInvoke queues the box and returns at once, so the caller neither waits for the user
        /// nor gets the button pressed.
        /// </summary>
        public void MessageBoxShow(string Message, string Title, MessageBoxButtons Btn, MessageBoxIcon Icon)
        {
            try
            {
                object[] param = { Message, Title, Btn, Icon };
                home.BeginInvoke(new InvokeMsgBoxDelegate(InvokeMsgBoxMethod), param);
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }

        /// <summary>
        /// Maps a step percentage onto the whole run. With FaseServerClient 0 it is halved into
        /// 0–50, with 1 it moves to 50–100, and any other value passes through. For example, 30
        /// becomes 15 in phase 0 and 65 in phase 1, and 15 becomes 7 in phase 0 through integer
        /// division.
        /// </summary>
        public void SetSetupMeter(int perc, string Text)
        {
            try
            {
                if (Home.This.FaseServerClient == 0)
                {
                    perc = perc / 2;
                }
                if (Home.This.FaseServerClient == 1)
                {
                    perc = 50 + (perc / 2);
                }
                object[] param = { perc, Text };

                home.BeginInvoke(new InvokeDelegate(InvokeMethod), param);
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }

        public void OnEndInstall(string MsgError)
        {
            try
            {
                object[] param = { MsgError };
                // Posts the final message, empty when everything succeeded, to the form without
                // waiting for it to be handled.
                home.BeginInvoke(new OnEndIstallDelegate(InvokeOnEndInstallMethod), param);
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }
        #endregion

      
       

        /// <summary>
        /// Lists the local shares through WMI (Win32_Share in root\CIMV2) and compares names
        /// case-insensitively. Any exception, including a null ShareName, returns false, so
        /// CondividiCartella would then try to create the share.
        /// </summary>
        public static bool ExistShare(string ShareName)
        {
            try
            {
                // --- controlliamo se la share è già esistente
                ConnectionOptions Conn = new ConnectionOptions();
                ManagementScope Scope = new ManagementScope(@"\\.\root\CIMV2", Conn);
                Scope.Connect();

                ManagementObjectSearcher Search = new ManagementObjectSearcher(Scope, new ObjectQuery("select Name from win32_share"));
                foreach (ManagementObject share in Search.Get())
                {
                    string st = share["Name"].ToString();

                    if (ShareName.ToLower() == st.ToLower())
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Shares the server install folder under the ShareName and ShareDesc from the config. A
        /// path that ChooseDrive does not treat as local is skipped, and an existing share name is
        /// left alone. Failures are only logged, so the installation goes on without the share.
        /// </summary>
        public static void CondividiCartella()
        {
            try
            {
                string sPathShare = UIExtensions.PercorsoServer();
                Program.WriteLog(6, "Creo la condivisione di " + sPathShare);
                if (!ChooseDrive.IsLocalDrive(sPathShare))
                {
                    Program.WriteLog(6, sPathShare + " è un percorso di rete");
                    return;
                }

                string sShareName = XmlHelper.StringValue(Home.mConfigDoc, "/root/ShareName");

                if (!ExistShare(sShareName))
                {
                    string sDescrizione = XmlHelper.StringValue(Home.mConfigDoc, "/root/ShareDesc");

                    if (SetupUtils.ShareFolder(sPathShare, sShareName, sDescrizione))
                    {
                        Program.WriteLog(6, "Codivisione " + sShareName + " creata");
                    }
                    else
                    {
                        Program.WriteLog(6, "Errore nel creare la codivisione " + sShareName);
                    }
                }
                else
                {
                    Program.WriteLog(6, sShareName + " è già esistente");

                }
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }

        /// <summary>
        /// Merges every other selected product whose Link matches xnFirst into one setup run. Their
        /// ids, ModuloSpecifico values and descriptions are appended, and each is set to
        /// InInstallazione so ToBeInstall skips it later in DoWork's loop. For example, first A
        /// with module M1 plus B with M2 gives "M1,M2" and ids "A,B". xnFirst itself stays
        /// Selezionato until MarkAsInstalled.
        /// </summary>
        public string AccorpaSetup(XmlNode xnFirst, out string SetupIds, out string SetupDesc)
        {
            string sLink = XmlHelper.StringValue(xnFirst, "Link");
            string sModuloSpecifico = (xnFirst["ModuloSpecifico"] == null ? "" : xnFirst["ModuloSpecifico"].InnerText);
            // Read before the try, so a node without an Id attribute throws straight to the
            // caller's catch.
            SetupIds = xnFirst.Attributes["Id"].Value;
            SetupDesc = xnFirst["Description"].InnerText;
            string Result = sModuloSpecifico;
            try
            {
                foreach (InstallInfo I in Home.InstallList)
                {
                    if (I.InstalledState == InstallInfo.InstalledStateType.Selezionato && xnFirst.Attributes["Id"].Value != I.Id)
                    {
                        XmlNode xSoftware = Home.GetSoftwareById(I.Id);
                        if (XmlHelper.StringValue(xSoftware, "Link") == sLink)
                        {
                            SetupIds = SetupIds + "," + I.Id;
                            // A merged product without ModuloSpecifico adds an empty module.
                            Result = Result + "," + XmlHelper.StringValue(xSoftware, "ModuloSpecifico");
                            SetupDesc = SetupDesc + ", " + xSoftware["Description"].InnerText;
                            I.InstalledState = InstallInfo.InstalledStateType.InInstallazione;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
            return Result;
        }

        /// <summary>
        /// Runs the full sequence: checks, share, component trim, download, component install,
        /// product setups and final check. A failure at any stage jumps to the end with MsgError
        /// set, and the form always gets 100 and the end notice unless an exception reaches the
        /// outer catch.
        /// </summary>
        public void DoWork()
        {
            try
            {
                string MsgError = string.Empty;
                int SelectionCount = 0;

                bShutingDown = false;

                Program.WriteLog(5, "Inzio procedura di installazione");

                bool bMonoClick = UIExtensions.IsMonoutenza();
                bool bMultiClick = UIExtensions.IsMultiutenza();
                bool bIsClientClick = UIExtensions.IsClient();
                bool bIsServerClick = UIExtensions.IsServer();

                // A failed check skips all installing; only the final progress and MsgError are
                // posted.
                if (EseguiControlli(out SelectionCount, ref MsgError))
                {
                    // The share is created before any component or product is installed.
                    if (bMultiClick && bIsServerClick) CondividiCartella();

                    SetSetupMeter(10, M.Msg("126"));
                   
                   
                    // The result is ignored; on an exception the list is left as it was and
                    // installed as is.
                    PulisciControlliGlobali();

                    SetSetupMeter(15, M.Msg("127"));

                    // On a failed download, MsgError from Controlli.DownloadComponenti is what the
                    // form shows.
                    if (!DownloadComponenti(ref MsgError))
                    {
                        Program.WriteLog(5, "Download Fallito");
                    }
                    else
                    {
                        SetSetupMeter(15, M.Msg("152"));
                        if (InstallaComponentiComuni(ref MsgError))
                        {
                            SetSetupMeter(20, M.Msg("128"));

                            Thread.Sleep(1000);

                            if (!bShutingDown)
                            {
                                // Spreads 70 points over the selected products. For example, 3
                                // products give 23, so the steps show 30, 53 and 76. With no
                                // product selected no setup runs, and the final check follows.
                                int Increment = 70 / Math.Max(SelectionCount, 1);
                                int Count = 0;
                                bool bInterrotto = false;
                                // Walks every Software node in config order. Only nodes still
                                // Selezionato are run, so products merged by AccorpaSetup are
                                // skipped here.
                                foreach (XmlNode xSoftware in Home.mConfigDoc.GetElementsByTagName("Software"))
                                {
                                    if (ToBeInstall(xSoftware))
                                    {
                                        string FilePath = Home.GetSetupFileName(xSoftware);
                                        if (File.Exists(FilePath))
                                        {
                                            string User = "User";
                                            string Company = "User";
                                            string ClientLocation = UIExtensions.PercorsoClient();
                                            string ServerLocation = UIExtensions.PercorsoServer();
                                            string ClientServerLocation = UIExtensions.PercorsoClientServer();

                                            string InstallLocation = (xSoftware["DirectoryInstallazione"] == null ? "" : xSoftware["DirectoryInstallazione"].InnerText);
                                            
                                            string sUtenteDB = XmlHelper.StringValue(Home.mConfigDoc, "/root/UtenteDB");
                                            string sPasswordDB = XmlHelper.StringValue(Home.mConfigDoc, "/root/PasswordDB");
                                            string sIstanzaDB = XmlHelper.StringValue(Home.mConfigDoc, "/root/IstanzaDB");
                                            
                                            string sSetupIds;
                                            string sDescription;

                                            // Ids, descriptions and modules of this product and those merged with it.
                                            string ModuleSpecifico = AccorpaSetup(xSoftware, out sSetupIds, out sDescription);
                                            // More than one id replaces the description shown with
                                            // message 162.
                                            if (sSetupIds.IndexOf(',') > 0) sDescription = M.Msg("162");

                                            SetSetupMeter(30 + Count * Increment, sDescription);

                                            string Arguments = string.Empty;

                                            // Later blocks overwrite earlier ones, so local mode
                                            // wins as in EseguiControlli. Only the values named in
                                            // the template are written. For example, server mode
                                            // with D:\Srv\Prog and modules M1,M2 gives
                                            // "0;Server;;;D:\Srv\Prog;User;User;M1,M2".
                                            if (bMultiClick && bIsServerClick)
                                            {
                                                string serverPath = Path.Combine(ServerLocation, InstallLocation);
                                                Arguments = string.Format("0;Server;;;{0};{1};{2};{3}", serverPath, Company, User, ModuleSpecifico, sIstanzaDB, sUtenteDB, sPasswordDB);
                                            }

                                            if (bMultiClick && bIsClientClick)
                                            {
                                                string clientPath = Path.Combine(ClientLocation, InstallLocation);
                                                string serverPath = Path.Combine(ServerLocation, InstallLocation);
                                                // Client template: the client path and then the
                                                // server path fill the fourth and fifth fields.
                                                Arguments = string.Format("0;Client;;{0};{1};{2};{3};{4}", clientPath, serverPath, Company, User, ModuleSpecifico, sIstanzaDB, sUtenteDB, sPasswordDB);
                                            }

                                            if (bMonoClick)
                                            {
                                                string clientServerPath = Path.Combine(ClientServerLocation,InstallLocation);
                                                Arguments = string.Format("0;Locale;{0};;;{1};{2};{3}", clientServerPath, Company, User, ModuleSpecifico, sIstanzaDB, sUtenteDB, sPasswordDB);
                                            }

                                            // A setup that fails or cannot be started (-1) stops
                                            // the run with message 180, setting the products merged
                                            // into it back to Selezionato; the final check is skipped.
                                            if (StartSetup(FilePath, Arguments) != 0)
                                            {
                                                foreach (InstallInfo I in Home.InstallList)
                                                    if (I.InstalledState == InstallInfo.InstalledStateType.InInstallazione)
                                                        I.InstalledState = InstallInfo.InstalledStateType.Selezionato;
                                                MsgError = String.Format(M.Msg("180"), sDescription);
                                                bInterrotto = true;
                                                break;
                                            }

                                            MarkAsInstalled(sSetupIds);
                                        }

                                        // A missing setup file still advances Count and pauses. A
                                        // merged group advances Count once, so the meter may stop
                                        // short of 100 before the final step.
                                        Thread.Sleep(1000);
                                        Count++;
                                        Thread.Sleep(1000);

                                        if (bShutingDown)
                                        {
                                            bInterrotto = true;
                                            break;
                                        }
                                    }
                                }
                                // The final check runs only if no stop was seen. Its result
                                // reaches the form only through MsgError.
                                if (!bInterrotto)
                                    EseguiControlloFinale(ref MsgError);
                                
                            }
                        }
                    }
                }
                SetSetupMeter(100, "Completo");
                OnEndInstall(MsgError);
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }

        /// <summary>
        /// Starts the program with no shell and no window, blocks until it exits and returns its
        /// exit code. Any exception, such as a missing file, is logged and returns -1, which
        /// callers cannot tell apart from a program that exits with -1 itself.
        /// </summary>
        static public int StartSetup(string ExeFilename, string Arguments)
        {
            try
            {
                Program.WriteLog(5, "Avvio di " + ExeFilename + " " + Arguments);

                Process P = new Process()
                {
                    StartInfo =
                        {
                            FileName = ExeFilename,
                            Arguments = Arguments,
                            RedirectStandardOutput = false,
                            UseShellExecute = false,
                            CreateNoWindow = true,
                            Verb = "runas"
                        }
                };
                P.Start();
                P.WaitForExit();

                int Ret = P.ExitCode;
                P.Close();

                Program.WriteLog(5, "Terminato " + ExeFilename + " " + Arguments + " ritorno " + Ret.ToString());
                return Ret;
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
                return -1;
            }
        }
       
        /// <summary>
        /// Hands the config document and this worker to Controlli.DownloadComponenti. An exception
        /// is logged and returns false without changing MsgError.
        /// </summary>
        public bool DownloadComponenti(ref string MsgError)
        {
            try
            {
                return Controlli.DownloadComponenti(Home.mConfigDoc, this, ref MsgError);
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Sets every listed id found in Home.InstallList to AppenaInstallato. Unknown ids are
        /// ignored, and an empty string does nothing.
        /// </summary>
        public void MarkAsInstalled(string SetupIds)
        {
            try
            {
                if (String.IsNullOrEmpty(SetupIds)) return;

                string[] SetupIdList = SetupIds.Split(',');
                for (int i = 0; i < SetupIdList.Length; i++)
                {
                    string Id = SetupIdList[i];
                    InstallInfo I = Home.InstallList.Find(t => t.Id == Id);
                    if (I != null)
                        I.InstalledState = InstallInfo.InstalledStateType.AppenaInstallato;
                }
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
            }
        }

        /// <summary>
        /// True only when the node's Id belongs to an InstallInfo still in state Selezionato.
        /// Merged products in InInstallazione, or an empty InstallList, give false. A node without
        /// Id throws inside the lambda, and the catch turns that into false.
        /// </summary>
        public bool ToBeInstall(XmlNode xn)
        {
            try
            {
                return (Home.InstallList.Exists(t => t.Id == xn.Attributes["Id"].Value && t.InstalledState == InstallInfo.InstalledStateType.Selezionato));
            }
            catch (Exception ex)
            {
                Program.LogError(ex);
                return false;
            }
        }

    }
}
