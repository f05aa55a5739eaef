/*
 * Checks the installation's prerequisites: framework and SQL Server entries in the registry, a
 * connection to the configured database instance, the previous year's product, and the download of
 * missing components. Most answers come from SetupUtils.GetRegistryValue or Home.mConfigDoc, so
 * Home must have loaded the configuration first. DownloadComponenti also reads
 * Home.ListaComponentiNecessari, which Home.Installa fills before starting the worker thread.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Xml;
using SetupWebService;

namespace Cruscotto2018
{
	/// <summary>
	/// Controlli sul sistema: framework, SQL Server, prodotti dell'anno precedente e download dei componenti
	/// </summary>
	static class Controlli
	{
		private const string RegistryNDP = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\";
		private const string RegistrySQL = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Microsoft SQL Server\";

		public static bool is64BitOperatingSystem = Environment.Is64BitOperatingSystem;

		public static bool IsFramework4Installed()
		{
			return Convert.ToInt32(SetupUtils.GetRegistryValue(RegistryNDP + @"v4\Full\Install", 0)) == 1;
		}

		public static bool IsFramework35Installed()
		{
			return Convert.ToInt32(SetupUtils.GetRegistryValue(RegistryNDP + @"v3.5\Install", 0)) == 1;
		}

		public static bool IsFramework46Installed()
		{
			// Unlike the two checks above, this compares the Release value against a minimum
			// rather than testing an Install flag equal to 1.
			return Convert.ToInt32(SetupUtils.GetRegistryValue(RegistryNDP + @"v4\Full\Release", 0)) >= 393295;
		}

		/// <summary>
		/// Vero se l'istanza configurata è di SQL Server 2008 (versione 10.x nel registry)
		/// </summary>
		public static bool IsSQL2008Installed
		{
			get
			{
				string Istanza = GetSQLServerInstance();
				// The instance name is the part after the last backslash: "PC\SQLEXPRESS" gives
				// "SQLEXPRESS", while a bare host such as "localhost" gives the default instance
				// name MSSQLSERVER.
				int n = Istanza.LastIndexOf('\\');
				string Nome = n >= 0 ? Istanza.Substring(n + 1) : "MSSQLSERVER";
				string IdIstanza = Convert.ToString(SetupUtils.GetRegistryValue(RegistrySQL + @"Instance Names\SQL\" + Nome, null));
				// Convert.ToString turns a null value into an empty string, so an instance with no
				// registry entry ends here as false.
				if (IdIstanza.Length == 0) return false;
				return Convert.ToString(SetupUtils.GetRegistryValue(RegistrySQL + IdIstanza + @"\Setup\Version", null)).StartsWith("10.");
			}
		}

		public static string GetSQLServerInstance()
		{
			return XmlHelper.StringValue(Home.mConfigDoc, "/root/IstanzaDB");
		}

		public static bool CanConnectToSQLServer()
		{
			return CanConnectToSQL();
		}

		/// <summary>
		/// Vero se si apre una connessione all'istanza configurata (quella locale predefinita se è vuota)
		/// </summary>
		public static bool CanConnectToSQL()
		{
			string Istanza = GetSQLServerInstance();
			SqlConnectionStringBuilder Csb = new SqlConnectionStringBuilder();
			Csb.DataSource = Istanza.Length == 0 ? "localhost" : Istanza;
			Csb.UserID = XmlHelper.StringValue(Home.mConfigDoc, "/root/UtenteDB");
			Csb.Password = XmlHelper.StringValue(Home.mConfigDoc, "/root/PasswordDB");
			// With no user name in the configuration, Windows authentication is used and the
			// password is ignored.
			Csb.IntegratedSecurity = Csb.UserID.Length == 0;
			Csb.ConnectTimeout = 5;
			try
			{
				using (SqlConnection Conn = new SqlConnection(Csb.ConnectionString))
				{
					Conn.Open();
					return true;
				}
			}
			catch (Exception ex)
			{
				// Any failure, including the five-second timeout, is logged and reported as false
				// rather than thrown.
				Program.WriteLog(5, "Connessione a SQL Server non riuscita: " + ex.Message);
				return false;
			}
		}

		public static bool ControllaSQLClient()
		{
			return Convert.ToString(SetupUtils.GetRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\ODBCINST.INI\ODBC Drivers\SQL Server", null)) == "Installed";
		}

		/// <summary>
		/// Vero se il prodotto dell'anno precedente della selezione è installato o non è previsto; Descr ne riceve la descrizione
		/// </summary>
		public static bool EsisteDicAnnoPrec(string Selezione, ref string Descr)
		{
			XmlNode Prodotto = Home.mConfigDoc.SelectSingleNode("root/AnnoPrecedente/Prodotto[@Id='" + Selezione + "']");
			// A selection with no previous-year product needs nothing, so it passes and Descr is
			// left unchanged.
			if (Prodotto == null) return true;
			Descr = XmlHelper.StringValue(Prodotto, "Description");
			return SetupUtils.IsInstalledAP(Prodotto);
		}

		/// <summary>
		/// Scarica accanto al setup dei componenti i file dei componenti necessari che ancora mancano
		/// </summary>
		public static bool DownloadComponenti(XmlDocument ConfigDoc, SetupWorkerClass Worker, ref string MsgError)
		{
			string Cartella = Path.GetDirectoryName(Path.Combine(Program.GetSetupPath(), XmlHelper.StringValue(ConfigDoc, "root/PercorsoSetupComponenti")));
			// An empty list splits into one empty code; no node matches it, so its Url reads empty
			// and it is skipped.
			foreach (string Codice in Home.ListaComponentiNecessari.Split(','))
			{
				XmlNode Componente = ConfigDoc.SelectSingleNode("root/Componenti/Componente[@Id='" + Codice + "']");
				string Url = XmlHelper.StringValue(Componente, "Url");
				string FileName = XmlHelper.StringValue(Componente, "File");
				if (Url.Length == 0 || FileName.Length == 0) continue;
				FileName = Path.Combine(Cartella, FileName);
				if (File.Exists(FileName)) continue;

				string Descrizione = XmlHelper.StringValue(Componente, "Description");
				Program.WriteLog(5, "Download di " + Url + " in " + FileName);
				try
				{
					using (SetupWebClient Client = new SetupWebClient())
					{
						if (XmlHelper.StringValue(Home.mDocImpostazioni, "root/CheckProxy") == "True")
						{
							// The proxy address is host and port joined by a colon, so "proxy" and
							// "8080" give "proxy:8080".
							WebProxy Proxy = new WebProxy(XmlHelper.StringValue(Home.mDocImpostazioni, "root/ProxyUrl") + ":" + XmlHelper.StringValue(Home.mDocImpostazioni, "root/ProxyPort"));
							string Utente = XmlHelper.StringValue(Home.mDocImpostazioni, "root/ProxyUser");
							if (Utente.Length > 0) Proxy.Credentials = new NetworkCredential(Utente, XmlHelper.StringValue(Home.mDocImpostazioni, "root/ProxyPassword"));
							Client.Proxy = Proxy;
						}
						int Last = -1;
						Client.Scarica(Url, FileName, Perc =>
						{
							// Progress is reported only when the percentage changes, so blocks
							// read at the same percentage don't call Worker.SetSetupMeter again.
							if (Perc == Last) return;
							Last = Perc;
							Worker.SetSetupMeter(15, Descrizione + " " + Perc + "%");
						});
					}
				}
				catch (Exception ex)
				{
					Program.LogError(ex);
					// The partial file is removed because an existing file is skipped as already
					// downloaded on the next run; the first failure stops the loop, so later
					// components are not fetched.
					if (File.Exists(FileName)) File.Delete(FileName);
					MsgError = string.Format(M.Msg("178"), Descrizione);
					return false;
				}
			}
			return true;
		}
	}
}
