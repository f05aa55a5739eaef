/*
 * Starts the application: reads logging settings from the app config, resolves the XML
 * configuration file, the HTML folder and the setup folder from the command-line arguments, falls
 * back to the executable's folder, then runs the Home form. The resolved paths live in static
 * fields that the Get methods hand to the rest of the program. WriteLog filters each message by
 * LogLevel and sends it to trace output, to the Windows event log when enabled, and to a log file.
 * GetLogFileName must run before logging for the configured level and file to take effect.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Cruscotto2018
{
	/// <summary>
	/// Summary description for Program.
	/// </summary>
	static class Program
	{
		public static string RegistryKey="Software\\SolraDex\\Cruscotto";
		public static string AppXmlFileName=string.Empty;
		public static string HtmlPath=string.Empty;
		public static string SetupPath=string.Empty;
		public static string MappedDrive=string.Empty;
		public static string MapCommand=string.Empty;
		public static string LogFileName=string.Empty;
		public static bool LogInEventViewer=false;
		/// <summary>
		/// Messages whose level is above this value are dropped by WriteLog; it stays 0 until
		/// GetLogFileName reads the LogLevel setting.
		/// </summary>
		public static int LogLevel=0;


		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] argv)
		{
			try
			{
				// Controllo se va sull'evntviewer
				GetLogFileName();
				
				// Written only after GetLogFileName, so the configured level and log file already
				// apply.
				WriteLog(1,"Avvio");


				if (argv.Length>0)
				{
					AppXmlFileName=argv[0];
					// A first argument naming a file that does not exist falls back to
					// Static.app.xml beside the executable instead of failing.
					if (!File.Exists(AppXmlFileName)) AppXmlFileName=Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),"Static.app.xml");
				}
				else
				{
					AppXmlFileName=Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),"Static.app.xml");
				}

				// An empty argument counts as absent, so a caller can pass "" for the HTML folder
				// and still give a setup folder as the third argument.
				if(argv.Length>1 && argv[1].Length>0)
				{
					HtmlPath=argv[1];
				}
				else
				{
					HtmlPath=Path.GetDirectoryName(Application.ExecutablePath);
				}

				if(argv.Length>2 && argv[2].Length>0)
				{
					SetupPath=argv[2];
				}
				else
				{
					SetupPath=Path.GetDirectoryName(Application.ExecutablePath);
				}

				WriteLog(1,"Cartella Setup "+SetupPath);
				WriteLog(1,"Cartella Html "+HtmlPath);
				WriteLog(1,"File Di Configurazione "+AppXmlFileName);

				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				// Run blocks until the Home form closes, so the closing entry is written only on a
				// normal exit; an exception escaping the form goes to LogError instead.
				Application.Run(new Home());
				WriteLog(1,"Fine");
			}
			catch(Exception ex)
			{
				LogError(ex);
			}
		}

		/// <summary>
		/// Funzine per la gestione degli errori
		/// </summary>
		public static void LogError(Exception exch)
		{
			// Log dell'errore verificatosi
			WriteLog(LogLevels.Error, "Errore:"+exch.Message+ " "+exch.Source + " " + exch.StackTrace);
		}

		/// <summary>
		/// Ritorna il nome del file con la definiizone del site xml
		/// </summary>
		public static string GetAppxml()
		{
			return(AppXmlFileName);
		}

		public static string GetHtmlBasePath()
		{
			return(Program.HtmlPath);
		}

		public static string GetSetupPath()
		{
			return(SetupPath);
		}

		public static void GetLogFileName()
		{
			try
			{
				// Only exactly "1" enables event-log output; a missing or empty setting leaves the
				// default false.
				string LogInEvntWr=ConfigurationSettings.AppSettings.Get("LogInEventViewer");
				if (!string.IsNullOrEmpty(LogInEvntWr))
				{
					Program.LogInEventViewer=(LogInEvntWr=="1");
				}

				// The executable's location supplies the root used below to move a configured log
				// path onto the executable's own drive.
				string AppPath=Assembly.GetExecutingAssembly().Location;

				// Locazione del assembly per calcolare un eventuale spostamento del log
				int n=AppPath.IndexOf('\\',2);

				LogFileName=ConfigurationSettings.AppSettings.Get("LogFileName");
				// A path with a drive letter keeps everything after the colon but takes the
				// executable's root: with the assembly at C:\apps\prog.exe, n is 2, and
				// X:\logs\app.log becomes C:\logs\app.log. A missing LogFileName setting throws
				// here, and the catch then disables file logging and skips LogLevel.
				if(LogFileName.Length>2 && LogFileName.Substring(1,1)==":")
				{
					LogFileName=AppPath.Substring(0,n)+LogFileName.Substring(2);
				}

				// Creating the folder here lets File.AppendText in WriteLog open the file later.
				if (!Directory.Exists(Path.GetDirectoryName(LogFileName)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(LogFileName));
				}

				// A missing or non-numeric LogLevel makes TryParse store 0.
				int.TryParse(ConfigurationSettings.AppSettings.Get("LogLevel"),out LogLevel);
			}
			catch
			{
				/* Non gestisce errori */
				Program.LogFileName="";
			}
			
		}

		/// <summary>
		/// Scrive nel log ed in debug i messaggi
		/// </summary>
		/// <param name="Level">Livello del messaggio (da comparare con il livello di log)</param>
		public static void WriteLog(int Level, string Log)
		{
			// Higher numbers are more detailed: with LogLevel 5, WriteLog(5, ...) is written while
			// WriteLog(6, ...) is dropped before it even reaches trace output.
			if (Level>LogLevel) return;

			System.Diagnostics.Trace.WriteLine(Log);
			try
			{
				if(Program.LogInEventViewer)
				{
					// Any event-log failure is swallowed, so the file output below still runs.
					System.Diagnostics.EventLog.WriteEntry("TorviNor",Log);
				}
			}
			catch
			{
				/* Non gestisce errori */
			}

			try
			{
				// An empty LogFileName, set when GetLogFileName fails, turns file output off.
				if (Program.LogFileName.Length>0)
				{
					// The same string instance is locked on every call, so threads in this process
					// append one line at a time.
					lock(Program.LogFileName)
					{
						StreamWriter sw=File.AppendText(LogFileName);
						// Each line holds a timestamp, the managed thread id padded to seven
						// digits (thread 12 appears as 0000012), then the text.
						sw.WriteLine(DateTime.Now.ToString("yyMMdd HH.mm.ss") + " " + Thread.CurrentThread.ManagedThreadId.ToString().PadLeft(7,'0') + " " + Log);
						sw.Close();
					}
				}
			}
			catch (Exception exc)
			{
				// Write failures go only to trace output, so logging never throws to its caller.
				System.Diagnostics.Trace.WriteLine("*** Error " + exc.Message + " " + exc.Source + " " + exc.StackTrace);
			}
		}
		
	/// <summary>
	/// Returns false both when the subkey is absent and when opening it throws.
	/// </summary>
	public static bool RegistryKeyExists(Microsoft.Win32.RegistryKey baseKey, string subKeyName)
	{
		try
		{
			return baseKey.OpenSubKey(subKeyName) != null;
		}
		catch
		{
			return false;
		}
	}
	}
}
