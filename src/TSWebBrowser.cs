using System.IO;
using System.Windows.Forms;

namespace Cruscotto2018
{
	/// <summary>
	/// Browser delle form: apre le pagine della cartella html e legge o scrive i valori dei loro input
	/// </summary>
	public class TSWebBrowser : WebBrowser
	{
		/// <summary>
		/// Apre il file indicato della cartella html
		/// </summary>
		public void Open(string FileName)
		{
			Navigate(Path.Combine(Program.GetHtmlBasePath(), FileName));
		}

		/// <summary>
		/// Valore dell'input con l'id indicato, stringa vuota se non c'è
		/// </summary>
		public string GetInputItemValue(string Id)
		{
			HtmlElement Element = Document.GetElementById(Id);
			return Element == null ? string.Empty : Element.GetAttribute("value");
		}

		public void SetInputItemValue(string Id, string Value)
		{
			HtmlElement Element = Document.GetElementById(Id);
			if (Element != null) Element.SetAttribute("value", Value);
		}

		/// <summary>
		/// Vero se il checkbox o il radio con l'id indicato è selezionato
		/// </summary>
		public bool GetCheck(string Id)
		{
			HtmlElement Element = Document.GetElementById(Id);
			bool Checked;
			return Element != null && bool.TryParse(Element.GetAttribute("checked"), out Checked) && Checked;
		}

		/// <summary>
		/// Stato del checkbox o del radio come "True" o "False", la forma in cui viene salvato nelle impostazioni
		/// </summary>
		public string GetCheckValue(string Id)
		{
			return GetCheck(Id).ToString();
		}

		public void SetCheckValue(string Id, bool Value)
		{
			HtmlElement Element = Document.GetElementById(Id);
			if (Element != null) Element.SetAttribute("checked", Value.ToString());
		}
	}
}
