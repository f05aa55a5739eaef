using System;
using System.IO;
using System.Net;

namespace SetupWebService
{
	/// <summary>
	/// Client web del setup: scarica i file dei componenti
	/// </summary>
	public class SetupWebClient : WebClient
	{
		/// <summary>
		/// Scarica Url nel file FileName riportando a Progress la percentuale scaricata
		/// </summary>
		public void Scarica(string Url, string FileName, Action<int> Progress)
		{
			using (Stream Source = OpenRead(Url))
			using (Stream Dest = File.Create(FileName))
			{
				long Total;
				long.TryParse(ResponseHeaders[HttpResponseHeader.ContentLength], out Total);
				byte[] Buffer = new byte[65536];
				long Done = 0;
				int Read;
				while ((Read = Source.Read(Buffer, 0, Buffer.Length)) > 0)
				{
					Dest.Write(Buffer, 0, Read);
					Done += Read;
					if (Total > 0) Progress((int)(Done * 100 / Total));
				}
			}
		}
	}
}
