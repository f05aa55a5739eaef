/*
 * Shows messages to the user by passing each call straight to the standard MessageBox with the
 * given owner window.
 */
using System.Windows.Forms;

namespace Cruscotto2018
{
	/// <summary>
	/// Finestra dei messaggi all'utente
	/// </summary>
	public static class frmMessageBox
	{
		public static DialogResult Show(IWin32Window Owner, string Text, string Caption, MessageBoxButtons Buttons, MessageBoxIcon Icon)
		{
			return MessageBox.Show(Owner, Text, Caption, Buttons, Icon);
		}
	}
}
