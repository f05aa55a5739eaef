/*
 * Inspects products described by the Software nodes of the shared XML configuration and performs
 * setup tasks. GetInstallationType reads registry values named in a node to classify it as server,
 * local, client or client-server. IsInstalled and IsInstalledAP combine that type with the
 * executable found through the registry and compare its file version against the version the node
 * requires. The IsThere methods scan the Software nodes of Home.mConfigDoc for one type. Other
 * helpers hash strings, map a drive letter to its server, find a dashed separator row in text and
 * create a network share with permissions.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Cruscotto2018;
using Microsoft.Win32;

namespace Cruscotto2018
{
	/// <summary>
	/// Summary description for SetupUtils.
	/// </summary>
	class SetupUtils
	{
		/// <summary>
		/// Null means that no registry marker matched or that the lookup failed.
		/// </summary>
		public enum TipoInstallazione
		{
			Null=0,
			Locale=1,
			Client=2,
			Server=3,
			ClientServer=4
		}

		/// <summary>
		/// The bView flag matters only for server installs, which count as installed exactly when
		/// bView is true; other installs need the executable to exist with a file version at least
		/// VersPrg.
		/// </summary>
		public static bool IsInstalled(XmlNode SoftwareNode,bool bView)
		{
			try
			{
				bool bInstall=false;
				if(SoftwareNode.Attributes["Id"].Value=="BEP") bInstall=true;
				// Eseguibile
				string RegistryEseguibile=XmlHelper.StringValue(SoftwareNode, "Eseguibile/RegistryEseguibile");
				string ExePrg=XmlHelper.StringValue(SoftwareNode, "Eseguibile/ExePrg");
				// Without both the registry location of the install folder and the executable name
				// there is nothing to check, so the product counts as not installed.
				if (string.IsNullOrEmpty(RegistryEseguibile) || string.IsNullOrEmpty(ExePrg))
				{
					return(false);
				}
				else
				{
					// Controllo installazione server
					if (GetInstallationType(SoftwareNode)==TipoInstallazione.Server)
					{
						// Server installs are judged only by the registry marker; no executable or
						// version is checked.
						if (bView==true)
						{
							bInstall=true;
						}
						else
						{
							bInstall=false;
						}
					}
					else
					{

						// The registry value holds the install folder; a missing value becomes an
						// empty string, so Path.Combine yields just ExePrg, and that is looked up
						// relative to the current directory.
						string FileNameEseguibile=Path.Combine(Convert.ToString(GetRegistryValue(RegistryEseguibile,null)), ExePrg);
						if (!File.Exists(FileNameEseguibile)) return(false);

						if (bView==true)
						{
							bInstall=true;
						}
						
						
						// Controllo versione
						string VersPrg=XmlHelper.StringValue(SoftwareNode, "Eseguibile/VersPrg");
						FileVersionInfo InfoVersione = FileVersionInfo.GetVersionInfo(FileNameEseguibile);
						// An executable without version information counts as installed and skips
						// the comparison.
						if (InfoVersione==null || InfoVersione.FileVersion==null) return(true);

						// A FileVersion with non-numeric parts makes the Version constructor
						// throw, which ends in the catch below.
						Version vr=new Version(InfoVersione.FileVersion);
						if (vr.Build<0) vr=new Version(vr.Major,vr.Minor,0);
						if (vr.Revision<0) vr=new Version(vr.Major,vr.Minor,vr.Build,0);

						// An empty or malformed VersPrg throws here, so the product is reported as
						// not installed after an error box.
						Version vrConfig=new Version(VersPrg);
						//Controllo versione eseguibili dei prodotti diversa da quelli del cd
						if(vrConfig>vr)
						{
							bInstall=false;
						}
						else
						{
							bInstall=true;
							if (bView==false && GetInstallationType(SoftwareNode)==TipoInstallazione.Server)
							{
								bInstall=false;
							}
						}
					}
				}
				return(bInstall);
			}
			catch(Exception e)
			{
				// Every failure in the check is shown to the user and logged, and the product is
				// treated as not installed.
				MessageBox.Show("Errore in " + SoftwareNode.Attributes["Id"].Value , "ERRORE", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Program.LogError(e);
				return(false);
			}

		}

		/// <summary>
		/// Runs the same registry and version checks as IsInstalled but without bView: a server
		/// install always counts as installed. Each outcome is logged at level 5, so a decision can
		/// be traced in the log.
		/// </summary>
		public static bool IsInstalledAP(XmlNode SoftwareNode)
		{
			try
			{
				bool bInstall=false;
				if(SoftwareNode.Attributes["Id"].Value=="BEP") bInstall=true;
				// Eseguibile
				string RegistryEseguibile=XmlHelper.StringValue(SoftwareNode, "Eseguibile/RegistryEseguibile");
				string ExePrg=XmlHelper.StringValue(SoftwareNode, "Eseguibile/ExePrg");
				if (string.IsNullOrEmpty(RegistryEseguibile) || string.IsNullOrEmpty(ExePrg))
				{
					return(false);
				}
				else
				{
					// Controllo installazione server
					if (GetInstallationType(SoftwareNode)==TipoInstallazione.Server)
					{
						Program.WriteLog(5,"Rilevata installazione server "+ SoftwareNode.Attributes["Id"].Value);
						bInstall=true;
					}
					else
					{
						string FileNameEseguibile=Path.Combine(Convert.ToString(GetRegistryValue(RegistryEseguibile,null)), ExePrg);
						if (!File.Exists(FileNameEseguibile)) 
						{
							Program.WriteLog(5,"Rilevata installazione client ma manca exe "+ SoftwareNode.Attributes["Id"].Value);
							return(false);
						}

						// Controllo versione
						string VersPrg=XmlHelper.StringValue(SoftwareNode, "Eseguibile/VersPrg");
						FileVersionInfo InfoVersione = FileVersionInfo.GetVersionInfo(FileNameEseguibile);
						if (InfoVersione==null || InfoVersione.FileVersion==null) 
						{
							Program.WriteLog(5,"Rilevata installazione client ma manca versione "+ SoftwareNode.Attributes["Id"].Value);
							// As in IsInstalled, a missing version resource means installed
							// without a version comparison.
							return(true);
						}

						Version vr=new Version(InfoVersione.FileVersion);
						if (vr.Build<0) vr=new Version(vr.Major,vr.Minor,0);
						if (vr.Revision<0) vr=new Version(vr.Major,vr.Minor,vr.Build,0);

						Version vrConfig=new Version(VersPrg);
						//Controllo versione eseguibili dei prodotti diversa da quelli del cd
						if(vrConfig>vr)
						{
							Program.WriteLog(5,"Rilevata installazione client ma versione errata "+ SoftwareNode.Attributes["Id"].Value);
							bInstall=false;
						}
						else
						{
							bInstall=true;
						}
					}
				}
				// Negative client outcomes log their own reason above, so only positive results
				// reach this line.
				if(bInstall)
				{
					Program.WriteLog(5,"Rilevata installazione client "+ SoftwareNode.Attributes["Id"].Value);
				}
				return(bInstall);
			}
			catch(Exception e)
			{
				MessageBox.Show("Errore in " + SoftwareNode.Attributes["Id"].Value , "ERRORE", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Program.LogError(e);
				return(false);
			}

		}


		/// <summary> 
		/// Render check installati client in configuratore
		/// </summary>
		public static bool IsThereClientInstalled()
		{
			// Returns at the first Software node classified as Client whose IgnoraClient element
			// is not "true" in any letter case; flagged nodes are logged and skipped. Every call
			// reads the registry again for each node.
			foreach (XmlNode SoftwareNode in Home.mConfigDoc.GetElementsByTagName("Software"))
			{
				if (SetupUtils.GetInstallationType(SoftwareNode) == SetupUtils.TipoInstallazione.Client)
				{
					if (SoftwareNode["IgnoraClient"]!=null && SoftwareNode["IgnoraClient"].InnerText.ToLower()=="true")
					{
						Program.WriteLog(6,"Ignorata installazione Client " + SoftwareNode.Attributes["Id"].Value);
					}
					else
					{
						Program.WriteLog(6,"Individuata installazione Client " + SoftwareNode.Attributes["Id"].Value);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Same scan as the client check, for local installs; it honours the same IgnoraClient
		/// flag.
		/// </summary>
		public static bool IsThereLocalInstalled()
		{
			foreach (XmlNode SoftwareNode in Home.mConfigDoc.GetElementsByTagName("Software"))
			{
				if (SetupUtils.GetInstallationType(SoftwareNode) == SetupUtils.TipoInstallazione.Locale)
				{
					if (SoftwareNode["IgnoraClient"]!=null && SoftwareNode["IgnoraClient"].InnerText.ToLower()=="true")
					{
						Program.WriteLog(6,"Ignorata installazione locale " + SoftwareNode.Attributes["Id"].Value);
					}
					else
					{
						Program.WriteLog(6,"Individuata installazione Locale " + SoftwareNode.Attributes["Id"].Value);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Server installs have no ignore flag, so the first node classified as Server makes this
		/// true.
		/// </summary>
		public static bool IsThereServerInstalled()
		{
			foreach (XmlNode SoftwareNode in Home.mConfigDoc.GetElementsByTagName("Software"))
			{
				if (SetupUtils.GetInstallationType(SoftwareNode) == SetupUtils.TipoInstallazione.Server)
				{
					Program.WriteLog(6,"Individuata installazione server " + SoftwareNode.Attributes["Id"].Value);
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Ritorna il tipo di installazione in base al registry
		/// </summary>
		public static TipoInstallazione GetInstallationType(XmlNode SoftwareNode)
		{
			try
			{
				// The four checks run in a fixed order and each match overwrites Tipo, so when
				// several markers match, the last wins: ClientServer over Client over Locale over
				// Server.
				TipoInstallazione Tipo=TipoInstallazione.Null;

				string RegistryInstalazione=XmlHelper.StringValue(SoftwareNode, "TipoInstallazione/Server/RegistryInstallazione");
				string RegistryValore=XmlHelper.StringValue(SoftwareNode, "TipoInstallazione/Server/RegistryValore");

				// A match needs the registry value, read as a string, to equal RegistryValore
				// exactly; an absent registry value becomes an empty string before the comparison.
				if (!string.IsNullOrEmpty(RegistryInstalazione) &&
					Convert.ToString(GetRegistryValue(RegistryInstalazione, null))==RegistryValore)
				{
					Tipo=TipoInstallazione.Server;
				}
				
				RegistryInstalazione=XmlHelper.StringValue(SoftwareNode, "TipoInstallazione/Locale/RegistryInstallazione");
				if (!string.IsNullOrEmpty(RegistryInstalazione))
				{
					RegistryValore=XmlHelper.StringValue(SoftwareNode, "TipoInstallazione/Locale/RegistryValore");
					if (Convert.ToString(GetRegistryValue(RegistryInstalazione, null))==RegistryValore)
					{
						Tipo=TipoInstallazione.Locale;
					}
				}

				RegistryInstalazione=XmlHelper.StringValue(SoftwareNode, "TipoInstallazione/Client/RegistryInstallazione");
				if (!string.IsNullOrEmpty(RegistryInstalazione))
				{
					RegistryValore=XmlHelper.StringValue(SoftwareNode, "TipoInstallazione/Client/RegistryValore");
					if (Convert.ToString(GetRegistryValue(RegistryInstalazione, null))==RegistryValore)
					{
						Tipo=TipoInstallazione.Client;
					}
				}
				// The client-server marker is read from elements spelled ClienSterver, so
				// configuration files must use that spelling.
				RegistryInstalazione=XmlHelper.StringValue(SoftwareNode, "TipoInstallazione/ClienSterver/RegistryInstallazione");
				if (!string.IsNullOrEmpty(RegistryInstalazione))
				{
					RegistryValore=XmlHelper.StringValue(SoftwareNode, "TipoInstallazione/ClienSterver/RegistryValore");
					if (Convert.ToString(GetRegistryValue(RegistryInstalazione, null))==RegistryValore)
					{
						Tipo=TipoInstallazione.ClientServer;
					}
				}

				return(Tipo);
			}
			catch(Exception e)
			{
				// Any failure is logged and the node is treated as having no installation type.
				Program.LogError(e);
				return(TipoInstallazione.Null);
			}
		}

		/// <summary>
		/// Ritorna il valore desiderato dal registry considerando che va a controllare 
		/// anche il 32 bit e il 64 bit
		/// </summary>
		public static object GetRegistryValue(string Path, object def)
		{
			try
			{
				// Splits at the last backslash into key and value name:
				// HKEY_LOCAL_MACHINE\Software\X\Path reads value Path of key
				// HKEY_LOCAL_MACHINE\Software\X, and Registry.GetValue requires the key to start
				// with a root name like that.
				int n=Path.LastIndexOf('\\');
				if(n>0)
				{
					return Microsoft.Win32.Registry.GetValue(Path.Substring(0,n), Path.Substring(n+1) ,def); 
				}
			}
			catch(Exception e)
			{
				Program.LogError(e);
			}
			// A path without a backslash after its first character, or any exception, yields null
			// rather than def.
			return(null);
		}

		/// <summary>
		/// Ritorna le assciazioni drive/cartella
		/// </summary>
		public string[] GetNetworkDrive()
		{
			List<string> Str=new List<string>();
			try
			{
				// Esegue il comando net use
				CommandRunner.Run("net use", false).Split('\n');
			}
			catch(Exception ) // Non gestisce errori
			{
			}
			return(Str.ToArray());

		}

		public static int FindStartRow(string[] arr)
		{
			try
			{
				// Finds the first line whose trimmed text starts with the dash run; a null array
				// or a null line throws and is caught, giving -1 as when nothing is found.
				for(int i=0;i<arr.Length;i++)
				{
					if (arr[i].Trim().StartsWith("-----------"))
					{
						return(i);
					}
				}
				return(-1);
			}
			catch(Exception e)
			{
				Program.LogError(e);
				return(-1);
			}
		}

		public static string CreateMD5(string input)
		{
			// Use input string to calculate MD5 hash
			using (MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				// Characters outside ASCII become '?' before hashing, so inputs that differ only
				// in such characters give the same hash.
				byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
				byte[] hashBytes = md5.ComputeHash(inputBytes);

				// Convert the byte array to hexadecimal string
				StringBuilder sb = new StringBuilder();
				// Each byte becomes two lowercase hex digits, so the 16-byte digest yields a
				// 32-character string.
				for (int i = 0; i < hashBytes.Length; i++)
				{
					sb.Append(hashBytes[i].ToString("x2"));
				}
				return sb.ToString();
			}
		}

		public static string GetServerNameFromDriveLetter(string Drive)
		{
			// Ritorono localhost se non sa rilevare il server per il percorso
			ChooseDrive.DriveInfoExt di;
			// An empty server name is handled the same way as a failed lookup.
			if (ChooseDrive.GetDriveInfo(Drive, out di))
			{
				if (string.IsNullOrEmpty(di.Server)) return("localhost");
				return di.Server;
			}
			return("localhost");
		}

		public static bool ShareFolder(string Folder, string ShareName, string Description)
		{
			try
			{
				// Creating the folder first lets the permission change and share creation below
				// work on a new path.
				if (!Directory.Exists(Folder))
				{
					Directory.CreateDirectory(Folder);
				}

				DirectoryInfo dInfo = new DirectoryInfo(Folder);
				DirectorySecurity dSecurity = dInfo.GetAccessControl();
				// Grants Modify to Authenticated Users on contained files and subfolders;
				// PropagationFlags.InheritOnly keeps the rule off the folder itself.
				dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), FileSystemRights.Modify, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
				dInfo.SetAccessControl(dSecurity);

				ManagementClass managementClass = new ManagementClass("win32_share");
				ManagementBaseObject inParams = managementClass.GetMethodParameters("Create");

				inParams["Description"] = Description;
				inParams["Name"] = ShareName;
				inParams["Path"] = Folder;
				inParams["Type"] = 0x0; // Disk Drive
				inParams["MaximumAllowed"] = null;
				inParams["Password"] = null;
				inParams["Access"] = null;
				// Win32_Share.Create returns 0 on success; a nonzero code only shows a message,
				// and the method still goes on to set share permissions.
				ManagementBaseObject outParams = managementClass.InvokeMethod("Create", inParams, null);
				if ((uint)outParams.Properties["ReturnValue"].Value != 0)
				{
					MessageBox.Show("Error sharing MMS folders. Please make sure you install as Administrator.", "Error!");
				}

				// Builds the share-level access list from WMI objects: a trustee holding the
				// Authenticated Users SID in binary form, one allow ACE for it with the mask
				// below, and a security descriptor holding that single ACE.
				var tmpSecId = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
				var tmpSidArray = new byte[tmpSecId.BinaryLength];
				tmpSecId.GetBinaryForm(tmpSidArray, 0);

				var win32Trustee = new ManagementClass(new System.Management.ManagementPath("Win32_Trustee"), null);
				win32Trustee["Name"] = "Authenticated Users";
				win32Trustee["SID"] = tmpSidArray;

				var win32Ace = new ManagementClass(new System.Management.ManagementPath("Win32_Ace"), null);
				win32Ace["AccessMask"] = 0x1301BF; // Change: read, write, delete
				win32Ace["AceFlags"] = AceFlags.ObjectInherit | AceFlags.ContainerInherit;
				win32Ace["AceType"] = AceType.AccessAllowed;
				win32Ace["Trustee"] = win32Trustee;

				ManagementClass win32SecurityDescriptor = new ManagementClass(new System.Management.ManagementPath("Win32_SecurityDescriptor"), null);
				win32SecurityDescriptor["ControlFlags"] = 4;
				win32SecurityDescriptor["DACL"] = new object[] { win32Ace };

				// SetShareInfo replaces the permissions of the share just created; its arguments
				// are the connection limit, the description and the descriptor.
				var shareObject = new ManagementObject(managementClass.Path.ToString() + ".Name='" + ShareName + "'");
				shareObject.InvokeMethod("SetShareInfo", new Object[] { Int32.MaxValue, Description, win32SecurityDescriptor });

				return true;
			}
			catch (Exception ex)
			{
				// Any exception from the folder ACL change or the WMI calls is shown to the user
				// and returns false.
				MessageBox.Show(ex.Message);
				return false;
			}
		}
	}

}
