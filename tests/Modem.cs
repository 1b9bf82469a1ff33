using Xunit;

//The modem stand-in keeps one state for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyreZo.Tests
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Threading;

	/// <summary>
	/// Opens NovaTel on the modem stand-in as the host does: hands it a PCCardModem, subscribes to
	/// its events, recording each as a line of text, and opens it. Its state file is the lines
	/// below, then the extra lines given, which override them.
	/// </summary>
	public class Modem : IDisposable
	{
		public const string DELIVER_7BIT = "0791447758100650040C9144770009103200006221100103000018CD72990E0AD34131986E06036D50F2F7BB0DA26D52";
		public const string DELIVER_UCS2 = "0791447758100650040B817007900054F60008622120905154000E0047007200FC00DF0065002003A9";
		public const string SUBMIT = "0011000C914477000970980000AA0CD37219947FD741F3F7DB0D";
		public const string SUBMIT_UNSENT = "0011000B817007900023F10000AA054479D84C07";

		private static readonly string[] STATE = new string[] {
			"manufacturer Novatel Wireless Inc.", "model UMTS PC Card", "revision 1.0.0", "imei 351234567890123",
			"pin 1234", "puk 12345678", "lock off", "smsc +447785016005", "rssi 4", "rat 2",
			"operator 2 23415 Home Net", "operator 1 23410 Other Net", "operator 3 23433 Barred Net",
			"entry 1 +447700900123 Alice", "entry 2 07700900456 Bob",
			"sms 0 " + DELIVER_7BIT, "sms 1 " + DELIVER_UCS2, "sms 3 " + SUBMIT,
			"sms 1 " + DELIVER_UCS2, "sms 2 " + SUBMIT_UNSENT, "sms 2 " + SUBMIT_UNSENT };

		public NovaTel NovaTel = new NovaTel();
		public PCCardModem Device = new PCCardModem();
		public ArrayList Events = ArrayList.Synchronized(new ArrayList());
		private string m_strStateFile = Path.GetTempFileName();

		public Modem(params string[] strExtraLines) : this(true, strExtraLines)
		{
		}

		public Modem(bool blnWithDevice, params string[] strExtraLines)
		{
			string[] strLines = new string[STATE.Length + strExtraLines.Length];
			STATE.CopyTo(strLines, 0);
			strExtraLines.CopyTo(strLines, STATE.Length);
			File.WriteAllLines(m_strStateFile, strLines);
			Environment.SetEnvironmentVariable("NOVAIMPORT_MODEM", m_strStateFile);

			if(blnWithDevice)
				NovaTel.Device = Device;
			NovaTel.DeviceInitialized += delegate(NetworkType t, int code, string m) { Events.Add("DeviceInitialized " + code); };
			NovaTel.SIMSecurityEventOccurred += delegate(NetworkType t, int code, string m) { Events.Add("SIM " + code); };
			NovaTel.NetworkSwitched += delegate(NetworkType t, int code, string m) { Events.Add("NetworkSwitched " + t + " " + code); };
			NovaTel.NetworkStateChanged += delegate(NetworkType t, int code, string m, NetworkStateType s) { Events.Add("NetworkStateChanged " + t + " " + code + " " + s); };
			NovaTel.NetworkSelected += delegate(NetworkType t, int code, string m) { Events.Add("NetworkSelected " + t + " " + code + m); };
			NovaTel.SignalStrengthChanged += delegate(NetworkType t, SignalStrengthType s) { Events.Add("Signal " + s); };
			NovaTel.ConnectionStateChanged += delegate(NetworkType t, int code, string m) { Events.Add("Connection " + code); };
			NovaTel.TrafficOccurred += delegate(NetworkType t, int sent, int recd) { Events.Add("Traffic"); };
			NovaTel.SMSArrived += delegate(NetworkType t, SMSInfo[] messages)
			{
				foreach(SMSInfo objMessage in messages)
					Events.Add("SMS " + objMessage.PhoneNumber + " " + objMessage.Message);
			};
			NovaTel.OpenDevice();
		}

		/// <summary>
		/// Waits up to the given seconds for an event that starts with the text.
		/// </summary>
		public bool WaitFor(string strEvent, int intSeconds)
		{
			for(int i = 0; i < intSeconds * 10; i++)
			{
				if(IndexOf(strEvent) >= 0)
					return true;
				Thread.Sleep(100);
			}
			return false;
		}

		public int IndexOf(string strEvent)
		{
			lock(Events.SyncRoot)
			{
				for(int i = 0; i < Events.Count; i++)
				{
					if(((string)Events[i]).StartsWith(strEvent))
						return i;
				}
			}
			return -1;
		}

		public static Gen3NetworkProfile Profile(string strNumber)
		{
			Gen3NetworkProfile objProfile = new Gen3NetworkProfile();
			objProfile.Name = "Test";
			objProfile.NetworkInformation.APN = "internet";
			objProfile.DialupInformation.PhoneNumber = strNumber;
			return objProfile;
		}

		public virtual void Dispose()
		{
			NovaTel.CloseDevice();
			File.Delete(m_strStateFile);
		}
	}

	/// <summary>
	/// One opened modem with a ready SIM, shared by the tests of the "Ready modem" collection. Once
	/// the poll thread has read the network, the signal and the new message, it is paused, so that
	/// the tests' commands do not meet its own; InitialEvents keeps what it raised until then.
	/// </summary>
	public class ReadyModem : Modem
	{
		public string[] InitialEvents;

		public ReadyModem()
		{
			WaitFor("SMS ", 20);
			WaitFor("Signal ", 20);
			NovaTel.PauseProcess();
			//A poll step that had started still ends.
			Thread.Sleep(1500);
			InitialEvents = (string[])Events.ToArray(typeof(string));
		}
	}

	[CollectionDefinition("Ready modem")]
	public class ReadyModemCollection : ICollectionFixture<ReadyModem>
	{
	}
}
