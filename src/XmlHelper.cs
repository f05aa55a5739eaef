using System;
using System.Xml;

namespace Cruscotto2018
{
	/// <summary>
	/// Lettura e creazione dei nodi dei documenti xml di configurazione e dei dati
	/// </summary>
	public static class XmlHelper
	{
		/// <summary>
		/// Testo del nodo indicato da XPath sotto Node, stringa vuota se manca; "#Nome" indica l'attributo Nome di Node
		/// </summary>
		public static string StringValue(XmlNode Node, string XPath)
		{
			if (Node == null) return string.Empty;
			if (XPath.StartsWith("#"))
			{
				XmlAttribute Attr = Node.Attributes == null ? null : Node.Attributes[XPath.Substring(1)];
				return Attr == null ? string.Empty : Attr.Value;
			}
			XmlNode Result = Node.SelectSingleNode(XPath);
			return Result == null ? string.Empty : Result.InnerText;
		}

		/// <summary>
		/// Valore intero del nodo indicato da XPath, 0 se manca o non è un numero
		/// </summary>
		public static int Int32Value(XmlNode Node, string XPath)
		{
			int Value;
			int.TryParse(StringValue(Node, XPath), out Value);
			return Value;
		}

		/// <summary>
		/// Ritorna il nodo indicato da XPath sotto Parent creando ogni elemento mancante del percorso
		/// </summary>
		public static XmlNode CreateNodeEx(XmlDocument Doc, XmlNode Parent, string XPath)
		{
			XmlNode Node = Parent;
			foreach (string Name in XPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				XmlNode Child = Node.SelectSingleNode(Name);
				if (Child == null)
				{
					Child = Node.AppendChild(Doc.CreateElement(Name));
				}
				Node = Child;
			}
			return Node;
		}
	}
}
