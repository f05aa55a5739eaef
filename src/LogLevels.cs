namespace Cruscotto2018
{
	/// <summary>
	/// Livelli dei messaggi di Program.WriteLog
	/// </summary>
	public static class LogLevels
	{
		public const int Error = 1;
	}
}
