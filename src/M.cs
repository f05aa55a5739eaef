/*
 * Looks up message text by Id in Home.mConfigDoc, returning the bracketed Id when none matches and
 * an empty string on any failure.
 */
using System;
using System.Xml;

namespace Cruscotto2018
{
	/// <summary>
	/// Summary description for M.
	/// </summary>
	public class M
	{
		public static string Msg(string MsgId)
		{
			try
			{
				foreach(XmlNode Nd in Home.mConfigDoc.SelectNodes("root/Messages/Message"))
				{
					if (Nd["Id"].InnerText==MsgId) 
					{
						return Nd["Message"].InnerText;
					}
				}
				return "["+MsgId+"]";
			}
			catch(Exception)
			{
				return(string.Empty);
			}
		}
	}
}
