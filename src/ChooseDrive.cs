using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Cruscotto2018
{
	/// <summary>
	/// Scelta di un'unità fra quelle del computer, senza le unità di rete se bNoNetworkDrive è vero
	/// </summary>
	public class ChooseDrive : Form
	{
		/// <summary>
		/// Informazioni su un'unità: il server che la ospita, se è di rete
		/// </summary>
		public class DriveInfoExt
		{
			public string Server;
			public bool Network;
		}

		public bool bNoNetworkDrive = false;
		/// <summary>
		/// Unità proposta all'apertura e scelta alla conferma
		/// </summary>
		public string SelectedDrive = string.Empty;
		private ListBox lstDrive;

		public ChooseDrive()
		{
			lstDrive = new ListBox { Dock = DockStyle.Fill, Name = "lstDrive" };
			Button btnOk = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK, Name = "btnOk" };
			Button btnCancel = new Button { Text = "Annulla", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel, Name = "btnCancel" };
			Controls.Add(lstDrive);
			Controls.Add(btnOk);
			Controls.Add(btnCancel);
			AcceptButton = btnOk;
			CancelButton = btnCancel;
			Text = "Unità";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			Load += delegate
			{
				foreach (DriveInfo Drive in DriveInfo.GetDrives())
				{
					if (!bNoNetworkDrive || Drive.DriveType != DriveType.Network) lstDrive.Items.Add(Drive.Name);
				}
				lstDrive.SelectedItem = SelectedDrive;
			};
			FormClosing += delegate
			{
				if (DialogResult == DialogResult.OK && lstDrive.SelectedItem != null) SelectedDrive = (string)lstDrive.SelectedItem;
			};
		}

		/// <summary>
		/// Vero se l'unità del percorso non è un'unità di rete
		/// </summary>
		public static bool IsLocalDrive(string Percorso)
		{
			DriveInfoExt Info;
			return !GetDriveInfo(Percorso, out Info) || !Info.Network;
		}

		/// <summary>
		/// Informazioni sull'unità del percorso (un percorso \\server\condivisione è di rete); falso se l'unità non è nota
		/// </summary>
		public static bool GetDriveInfo(string Percorso, out DriveInfoExt Info)
		{
			Info = null;
			if (string.IsNullOrEmpty(Percorso)) return false;
			if (Percorso.StartsWith(@"\\"))
			{
				Info = new DriveInfoExt { Server = Percorso.Substring(2).Split('\\')[0], Network = true };
				return true;
			}
			DriveInfo Drive = DriveInfo.GetDrives()
				.Where(D => Percorso.StartsWith(D.Name, StringComparison.OrdinalIgnoreCase))
				.OrderByDescending(D => D.Name.Length).FirstOrDefault();
			if (Drive == null) return false;
			Info = new DriveInfoExt { Network = Drive.DriveType == DriveType.Network };
			return true;
		}
	}
}
