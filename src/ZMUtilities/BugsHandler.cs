namespace ZMUtilities
{
	using System;
	using System.Diagnostics;

	/// <summary>
	/// Level of a log entry.
	/// </summary>
	public enum LogInfoLevel
	{
		DEBUG,
		FLOW
	}

	/// <summary>
	/// The one logger of the application. Every entry is written through System.Diagnostics.Trace,
	/// so the host chooses where it goes by adding its trace listeners.
	/// </summary>
	public class BugsHandler
	{
		private static BugsHandler m_objInstance = new BugsHandler();

		private BugsHandler()
		{
		}

		/// <summary>
		/// The shared instance.
		/// </summary>
		public static BugsHandler Instance
		{
			get
			{
				return m_objInstance;
			}
		}

		/// <summary>
		/// Logs a message of the given level.
		/// </summary>
		/// <param name="enLevel">Level of the entry</param>
		/// <param name="strMessage">Text to log</param>
		/// <param name="strSource">Module that logs it</param>
		public void Log(LogInfoLevel enLevel, string strMessage, string strSource)
		{
			Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + enLevel.ToString() + " " + strMessage, strSource);
		}

		/// <summary>
		/// Logs an exception with its stack trace.
		/// </summary>
		/// <param name="exp">The exception caught</param>
		/// <param name="strSource">Module that caught it</param>
		public void Log(Exception exp, string strSource)
		{
			Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " ERROR " + exp.ToString(), strSource);
		}
	}
}
