/*
 * Stand-in for the browser engine that Mono's WebBrowser hands its work to (Internet Explorer's page
 * engine on Windows; none exists on this machine). Mono loads it when MONO_BROWSER_ENGINE=webkit and
 * this assembly, mono-webkit, can be found. It opens the local page that Navigate asks for, keeps
 * its DOM with AngleSharp, runs its scripts with AngleSharp.Js (Jint), raises LoadFinished so that
 * WebBrowser raises DocumentCompleted, and answers what Mono's HtmlDocument and HtmlElement ask of
 * it. In page script window.external is the WebBrowser's ObjectForScripting. It draws nothing;
 * members that no caller reaches throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using AngleSharp;
using AngleSharp.Html.Dom;
using AngleSharp.Js;
using AngleSharp.Scripting;
using Jint;
using Jint.Native;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;
using Dom = AngleSharp.Dom;

#pragma warning disable 67
namespace Mono.WebKit
{
	public class WebBrowser : IWebBrowser, INavigation
	{
		private IntPtr handle;
		private IBrowsingContext context;
		internal Document document;

		internal static System.Exception No()
		{
			return new NotSupportedException();
		}

		public bool Load(IntPtr handle, int width, int height)
		{
			this.handle = handle;
			return true;
		}

		public void Shutdown()
		{
			if (context != null) context.Dispose();
		}

		public void FocusIn(FocusOption focus) { }
		public void FocusOut() { }
		public void Activate() { }
		public void Deactivate() { }
		public void Resize(int width, int height) { }
		public void Render(byte[] data) { throw No(); }
		public void Render(string html) { throw No(); }
		public void Render(string html, string uri, string contentType) { throw No(); }
		public void ExecuteScript(string script) { throw No(); }
		public bool Initialized { get { throw No(); } }
		public IWindow Window { get { throw No(); } }
		public IDocument Document { get { return document; } }
		public bool Offline { get { throw No(); } set { throw No(); } }
		public INavigation Navigation { get { return this; } }

		public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp;
		public event EventHandler Focus;
		public event CreateNewWindowEventHandler CreateNewWindow;
		public event AlertEventHandler Alert;
		public event LoadStartedEventHandler LoadStarted;
		public event LoadCommitedEventHandler LoadCommited;
		public event ProgressChangedEventHandler ProgressChanged;
		public event LoadFinishedEventHandler LoadFinished;
		public event StatusChangedEventHandler StatusChanged;
		public event SecurityChangedEventHandler SecurityChanged;
		public event ContextMenuEventHandler ContextMenuShown;
		public event NavigationRequestedEventHandler NavigationRequested;

		/// <summary>
		/// Loads the local file after the current message, as a browser loads asynchronously.
		/// </summary>
		public void Go(string url)
		{
			Control.FromHandle(handle).BeginInvoke((MethodInvoker)delegate { Open(url); });
		}

		private void Open(string url)
		{
			string file = url.StartsWith("file:") ? new Uri(url).LocalPath : Path.GetFullPath(url);
			string address = new Uri(file).AbsoluteUri;
			string html = File.Exists(file) ? File.ReadAllText(file) : string.Empty;
			if (context != null) context.Dispose();
			context = BrowsingContext.New(Configuration.Default.WithJs());
			Dom.IDocument page = Task.Run(() => context.OpenAsync(req => req.Content(html).Address(address))).Result;
			document = new Document(this, page);
			if (LoadFinished != null) LoadFinished(this, new LoadFinishedEventArgs(address));
		}

		/// <summary>
		/// Mono's WebBrowser asks for this as a repaint whenever the control is enabled or disabled
		/// (a modal dialog disables its owner), and forgets its document until a load finishes.
		/// Nothing is drawn, so the page is kept as it is and the control is told at once that its
		/// document is ready again (Mono's own flag, which LoadFinished sets), without a second
		/// DocumentCompleted: Internet Explorer raises none for a refresh either.
		/// </summary>
		public void Reload(ReloadOption option)
		{
			if (document == null) return;
			typeof(WebBrowserBase).GetField("documentReady", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Control.FromHandle(handle), true);
		}

		/// <summary>
		/// The page's script engine, with window.external set to the form's ObjectForScripting.
		/// </summary>
		internal Engine Script()
		{
			Engine engine = context.GetService<JsScriptingService>().GetOrCreateJint(document.page);
			object external = ((System.Windows.Forms.WebBrowser)Control.FromHandle(handle)).ObjectForScripting;
			engine.SetValue("__external", external == null ? JsValue.Null : JsValue.FromObject(engine, external));
			document.page.ExecuteScript("window.external = __external;");
			return engine;
		}

		public bool Back() { throw No(); }
		public bool Forward() { throw No(); }
		public void Home() { throw No(); }
		public void Reload() { throw No(); }
		public void Stop() { throw No(); }
		public void Go(int index) { throw No(); }
		public void Go(int index, bool relative) { throw No(); }
		public void Go(string url, LoadFlags flags) { throw No(); }
		public bool CanGoBack { get { throw No(); } }
		public bool CanGoForward { get { throw No(); } }
		public int HistoryCount { get { throw No(); } }
	}

	internal abstract class Node : INode
	{
		internal readonly WebBrowser browser;
		internal readonly Dom.INode node;

		protected Node(WebBrowser browser, Dom.INode node)
		{
			this.browser = browser;
			this.node = node;
		}

		internal static System.Exception No()
		{
			return WebBrowser.No();
		}

		/// <summary>
		/// Dispatches the DOM event, so "onclick" runs the element's onclick script.
		/// </summary>
		public void FireEvent(string eventName)
		{
			browser.Script();
			((Dom.IEventTarget)node).Dispatch(new Dom.Events.Event(eventName.StartsWith("on") ? eventName.Substring(2) : eventName));
		}

		public IDocument Owner { get { return browser.document; } }

		public override bool Equals(object obj)
		{
			Node other = obj as Node;
			return other != null && other.node == node;
		}

		public override int GetHashCode()
		{
			return node.GetHashCode();
		}

		public INode InsertBefore(INode newChild, INode refChild) { throw No(); }
		public INode ReplaceChild(INode newChild, INode oldChild) { throw No(); }
		public INode RemoveChild(INode child) { throw No(); }
		public INode AppendChild(INode child) { throw No(); }
		public void AttachEventHandler(string eventName, EventHandler handler) { throw No(); }
		public void DetachEventHandler(string eventName, EventHandler handler) { throw No(); }
		public void AttachEventHandler(string eventName, Delegate handler) { throw No(); }
		public void DetachEventHandler(string eventName, Delegate handler) { throw No(); }
		public IAttributeCollection Attributes { get { throw No(); } }
		public INodeList ChildNodes { get { throw No(); } }
		public INode FirstChild { get { throw No(); } }
		public INode LastChild { get { throw No(); } }
		public string LocalName { get { throw No(); } }
		public INode Next { get { throw No(); } }
		public INode Parent { get { throw No(); } }
		public INode Previous { get { throw No(); } }
		public NodeType Type { get { throw No(); } }
		public string Value { get { throw No(); } set { throw No(); } }
		public IntPtr AccessibleObject { get { throw No(); } }
		public event NodeEventHandler Click, DoubleClick, KeyDown, KeyPress, KeyUp, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseOver, MouseUp, OnFocus, OnBlur;
	}

	internal class Document : Node, IDocument
	{
		internal readonly Dom.IDocument page;

		public Document(WebBrowser browser, Dom.IDocument page) : base(browser, page)
		{
			this.page = page;
		}

		public IElement GetElementById(string id)
		{
			Dom.IElement element = page.GetElementById(id);
			return element == null ? null : new Element(browser, element);
		}

		/// <summary>
		/// Runs Mono's text "eval ('Name(a1,a2)');": the arguments are read back (a double-quoted
		/// text as a string, True and False as booleans, digits as a number, any other bare word as
		/// that word) and the page function is called with them. A missing function gives null.
		/// </summary>
		public string InvokeScript(string script)
		{
			const string prefix = "eval ('", suffix = ")');";
			int open = script.IndexOf('(', prefix.Length);
			string name = script.Substring(prefix.Length, open - prefix.Length);
			string text = script.Substring(open + 1, script.Length - suffix.Length - open - 1);
			Engine engine = browser.Script();
			if (!(engine.GetValue(name) is Jint.Native.Function.Function)) return null;
			JsValue result = engine.Invoke(name, Arguments(text));
			return result.IsNull() || result.IsUndefined() ? null : result.ToString();
		}

		private static object[] Arguments(string text)
		{
			List<object> args = new List<object>();
			int i = 0;
			while (i < text.Length)
			{
				int end;
				if (text[i] == '"')
				{
					end = text.IndexOf("\",", i + 1);
					if (end < 0) end = text.Length - 1;
					args.Add(text.Substring(i + 1, end - i - 1));
					i = end + 2;
					continue;
				}
				end = text.IndexOf(',', i);
				if (end < 0) end = text.Length;
				string word = text.Substring(i, end - i);
				double number;
				if (word == "True" || word == "False") args.Add(word == "True");
				else if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) args.Add(number);
				else args.Add(word);
				i = end + 1;
			}
			return args.ToArray();
		}

		public IAttribute CreateAttribute(string name) { throw No(); }
		public IElement CreateElement(string tagName) { throw No(); }
		public IElement GetElement(int x, int y) { throw No(); }
		public IElementCollection GetElementsByTagName(string id) { throw No(); }
		public void Write(string text) { throw No(); }
		public IElement Active { get { throw No(); } }
		public string ActiveLinkColor { get { throw No(); } set { throw No(); } }
		public IElementCollection Anchors { get { throw No(); } }
		public IElementCollection Applets { get { throw No(); } }
		public string Background { get { throw No(); } set { throw No(); } }
		public string BackColor { get { throw No(); } set { throw No(); } }
		public IElement Body { get { throw No(); } }
		public string Charset { get { throw No(); } set { throw No(); } }
		public string Cookie { get { throw No(); } set { throw No(); } }
		public IElement DocumentElement { get { throw No(); } }
		public IDocumentType DocType { get { throw No(); } }
		public string Domain { get { throw No(); } }
		public string ForeColor { get { throw No(); } set { throw No(); } }
		public IElementCollection Forms { get { throw No(); } }
		public IElementCollection Images { get { throw No(); } }
		public IDOMImplementation Implementation { get { throw No(); } }
		public string LinkColor { get { throw No(); } set { throw No(); } }
		public IElementCollection Links { get { throw No(); } }
		public IStylesheetList Stylesheets { get { throw No(); } }
		public string Title { get { throw No(); } set { throw No(); } }
		public string Url { get { throw No(); } }
		public string VisitedLinkColor { get { throw No(); } set { throw No(); } }
		public IWindow Window { get { throw No(); } }
		public event EventHandler LoadStopped;
	}

	internal class Element : Node, IElement
	{
		private readonly Dom.IElement element;

		public Element(WebBrowser browser, Dom.IElement element) : base(browser, element)
		{
			this.element = element;
		}

		/// <summary>
		/// The "value" and "checked" of an input are its live state, as in Internet Explorer.
		/// </summary>
		public string GetAttribute(string name)
		{
			IHtmlInputElement input = element as IHtmlInputElement;
			name = name.ToLowerInvariant();
			if (input != null && name == "value") return input.Value;
			if (input != null && name == "checked") return input.IsChecked.ToString();
			return element.GetAttribute(name) ?? string.Empty;
		}

		public void SetAttribute(string name, string value)
		{
			IHtmlInputElement input = element as IHtmlInputElement;
			name = name.ToLowerInvariant();
			if (input != null && name == "value") input.Value = value;
			else if (input != null && name == "checked") input.IsChecked = value.Length > 0 && !value.Equals("false", StringComparison.OrdinalIgnoreCase);
			else element.SetAttribute(name, value);
		}

		public bool HasAttribute(string name) { return element.HasAttribute(name); }
		public IElementCollection All { get { return new ElementList(browser, element.QuerySelectorAll("*")); } }
		public IElementCollection Children { get { return new ElementList(browser, element.Children); } }
		/// <summary>
		/// AngleSharp.Js binds an inline handler (onclick="...") when such an attribute is set, not
		/// when markup is parsed into an element, so the new elements' handlers are set again, as a
		/// browser binds them.
		/// </summary>
		public string InnerHTML
		{
			get { return element.InnerHtml; }
			set
			{
				element.InnerHtml = value;
				foreach (Dom.IElement child in element.QuerySelectorAll("*"))
				{
					foreach (Dom.IAttr handler in child.Attributes.Where(a => a.Name.StartsWith("on")).ToArray())
						child.SetAttribute(handler.Name, handler.Value);
				}
			}
		}
		public string InnerText { get { return element.TextContent; } set { element.TextContent = value; } }
		public string TagName { get { return element.TagName; } }

		public IElement AppendChild(IElement child) { throw No(); }
		public void Blur() { throw No(); }
		public void Focus() { throw No(); }
		public IElementCollection GetElementsByTagName(string id) { throw No(); }
		public void ScrollIntoView(bool alignWithTop) { throw No(); }
		public int ClientWidth { get { throw No(); } }
		public int ClientHeight { get { throw No(); } }
		public int ScrollHeight { get { throw No(); } }
		public int ScrollWidth { get { throw No(); } }
		public int ScrollLeft { get { throw No(); } set { throw No(); } }
		public int ScrollTop { get { throw No(); } set { throw No(); } }
		public int OffsetHeight { get { throw No(); } }
		public int OffsetWidth { get { throw No(); } }
		public int OffsetLeft { get { throw No(); } }
		public int OffsetTop { get { throw No(); } }
		public IElement OffsetParent { get { throw No(); } }
		public string OuterText { get { throw No(); } set { throw No(); } }
		public string OuterHTML { get { throw No(); } set { throw No(); } }
		public string Style { get { throw No(); } set { throw No(); } }
		public int TabIndex { get { throw No(); } set { throw No(); } }
		public bool Disabled { get { throw No(); } set { throw No(); } }
		public Stream ContentStream { get { throw No(); } }
	}

	internal class ElementList : ArrayList, IElementCollection
	{
		public ElementList(WebBrowser browser, IEnumerable<Dom.IElement> elements)
		{
			foreach (Dom.IElement element in elements) Add(new Element(browser, element));
		}

		IElement IElementCollection.this[int index] { get { return (IElement)this[index]; } set { throw WebBrowser.No(); } }
		INode INodeList.this[int index] { get { return (INode)this[index]; } set { throw WebBrowser.No(); } }
	}
}
