using System;

namespace Cruscotto2018
{
	/// <summary>
	/// Rappresenta le informazioni di installazione di un ogetto del prodotto
	/// </summary>
	public class InstallInfo : ICloneable
	{
		public InstallInfo()
		{
		}

		/// <summary>
		/// Ritorna una copia di se stesso
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}

		/// <summary>
		/// Id dell'oggetto
		/// </summary>
		public string Id=string.Empty;
		public enum InstalledStateType
		{
			Nullo=0,
			DaInstallare=1,
			Selezionato=2,
			AppenaInstallato=3,
			InInstallazione=4,
			Installato=5
		}
		/// <summary>
		/// Nome del file Zip
		/// </summary>
		public string ZipFileName=string.Empty;
		/// <summary>
		/// Nome del file Setup
		/// </summary>
		public string SetupFileName=string.Empty;
		/// <summary>
		/// Stato della installazione
		/// </summary>
		public InstalledStateType InstalledState=InstalledStateType.Nullo;
		/// <summary>
		/// Stato del prodotto 1=Da Installare 2=già installato non scaricare 3 è sui files temporanei e non serve scaricare
		/// </summary>
		public int SoftwareState=0;
	}
}
