using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Cruscotto2018;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cruscotto2018.Tests
{
	/// <summary>
	/// Runs the program's forms on one UI thread and answers their dialogs the way a user would:
	/// page buttons are pressed through their onclick script, message boxes get a button.
	/// </summary>
	static class Ui
	{
		static Control pump;
		static readonly List<KeyValuePair<string, Action<Form>>> expected = new List<KeyValuePair<string, Action<Form>>>();
		static readonly HashSet<Form> handled = new HashSet<Form>();
		public static readonly List<string> Messages = new List<string>();
		static Exception failure;

		static void Start()
		{
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread thread = new Thread(() =>
			{
				pump = new Control();
				pump.CreateControl();
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
				timer.Tick += delegate { Dispatch(); };
				timer.Start();
				ready.Set();
				Application.Run();
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			ready.WaitOne();
		}

		/// <summary>
		/// Runs the test body on the UI thread; every dialog it expected must have come.
		/// </summary>
		public static void Run(Action body)
		{
			if (pump == null) Start();
			Exception error = null;
			IAsyncResult done = pump.BeginInvoke((MethodInvoker)delegate
			{
				try { body(); }
				catch (Exception ex) { error = ex; }
			});
			if (!done.AsyncWaitHandle.WaitOne(120000)) throw new TimeoutException("the UI did not finish");
			string[] left = expected.Select(e => e.Key).ToArray();
			expected.Clear();
			error = failure ?? error;
			failure = null;
			if (error != null) throw new Exception("UI test failed", error);
			Assert.Empty(left);
		}

		/// <summary>
		/// Starts the program as Program.Main does, on a copy of the shipped configuration in a new
		/// folder, and waits for Home's page.
		/// </summary>
		public static Home StartHome(Action<XmlDocument> config = null)
		{
			string dir = Path.Combine(Path.GetTempPath(), "cruscotto-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(BaseDir, "Static.app.xml"));
			if (config != null) config(doc);
			doc.Save(Path.Combine(dir, "Static.app.xml"));
			Program.AppXmlFileName = Path.Combine(dir, "Static.app.xml");
			Program.HtmlPath = BaseDir;
			Program.SetupPath = dir;
			Home.InstallList.Clear();
			Home.ListaComponentiNecessari = string.Empty;
			Messages.Clear();
			Home home = new Home();
			home.Show();
			WaitFor(() => Ready(home));
			return home;
		}

		public static string BaseDir
		{
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}

		public static string DataDir
		{
			get { return Path.GetDirectoryName(Program.AppXmlFileName); }
		}

		/// <summary>
		/// Handles the next form of type T once its page has loaded.
		/// </summary>
		public static void When<T>(Action<T> action) where T : Form
		{
			expected.Add(new KeyValuePair<string, Action<Form>>(typeof(T).Name, f => action((T)f)));
		}

		/// <summary>
		/// Answers the next message box with the given button, keeping its text in Messages.
		/// </summary>
		public static void Answer(DialogResult result)
		{
			expected.Add(new KeyValuePair<string, Action<Form>>("MessageBoxForm", f =>
			{
				Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
				f.DialogResult = result;
			}));
		}

		static void Dispatch()
		{
			if (expected.Count == 0) return;
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
			{
				if (handled.Contains(form) || !form.Visible || !Ready(form) || form.GetType().Name != expected[0].Key) continue;
				Action<Form> action = expected[0].Value;
				expected.RemoveAt(0);
				handled.Add(form);
				form.BeginInvoke((MethodInvoker)delegate
				{
					try { action(form); }
					catch (Exception ex)
					{
						failure = failure ?? ex;
						form.Close();
					}
				});
				return;
			}
		}

		static bool Ready(Form form)
		{
			WebBrowser browser = Browser(form);
			return browser == null || browser.ObjectForScripting != null;
		}

		public static WebBrowser Browser(Form form)
		{
			return form.Controls.OfType<WebBrowser>().FirstOrDefault();
		}

		public static HtmlElement Element(Form form, string id)
		{
			return Browser(form).Document.GetElementById(id);
		}

		/// <summary>
		/// Presses a page button: its onclick script runs as on a click.
		/// </summary>
		public static void Press(Form form, string id)
		{
			Element(form, id).RaiseEvent("onclick");
		}

		public static void Type(Form form, string id, string value)
		{
			Element(form, id).SetAttribute("value", value);
		}

		/// <summary>
		/// Makes a script the test writes executable, as a setup program is.
		/// </summary>
		public static void Chmod(string file)
		{
			System.Diagnostics.Process.Start("chmod", "+x \"" + file + "\"").WaitForExit();
		}

		public static void WaitFor(Func<bool> condition, int milliseconds = 30000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!condition())
			{
				if (DateTime.Now > end) throw new TimeoutException("condition not met");
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}
	}
}
