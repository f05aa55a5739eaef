using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Cruscotto2018
{
	/// <summary>
	/// Funzioni di supporto per le form, le pagine html e le impostazioni di installazione
	/// </summary>
	public static class UIExtensions
	{
		/// <summary>
		/// Dimensiona la form e la centra sullo schermo
		/// </summary>
		public static void CenterScreen(this Form Frm, Size FormSize)
		{
			Rectangle Area = Screen.FromControl(Frm).WorkingArea;
			Frm.StartPosition = FormStartPosition.Manual;
			Frm.Size = FormSize;
			Frm.Location = new Point(Area.Left + (Area.Width - Frm.Width) / 2, Area.Top + (Area.Height - Frm.Height) / 2);
		}

		/// <summary>
		/// Elemento discendente con l'id indicato, null se non c'è
		/// </summary>
		public static HtmlElement FindChild(this HtmlElement Element, string Id)
		{
			return Element.All[Id];
		}

		/// <summary>
		/// Copia di ogni elemento della lista
		/// </summary>
		public static List<InstallInfo> Clone(this List<InstallInfo> List)
		{
			return List.ConvertAll(I => (InstallInfo)I.Clone());
		}

		public static bool IsMonoutenza()
		{
			return IsChecked("RadioMono");
		}

		public static bool IsMultiutenza()
		{
			return IsChecked("RadioMulti");
		}

		public static bool IsClient()
		{
			return IsChecked("CheckboxClient");
		}

		public static bool IsServer()
		{
			return IsChecked("CheckboxServer");
		}

		public static string PercorsoClient()
		{
			return Percorso("PercorsoClient");
		}

		public static string PercorsoServer()
		{
			return Percorso("PercorsoServer");
		}

		public static string PercorsoClientServer()
		{
			return Percorso("PercorsoClientServer");
		}

		private static bool IsChecked(string Name)
		{
			return "True" == Percorso(Name);
		}

		private static string Percorso(string Name)
		{
			return XmlHelper.StringValue(Home.mDocImpostazioni, "root/Path/" + Name);
		}
	}
}
