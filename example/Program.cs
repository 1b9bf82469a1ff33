/*
 * Drives the plug-in through a whole session as a host would. It assigns a PCCardModem as the
 * device, sends every event to a console handler and opens the device, then uses the SIM, SMS,
 * phonebook, network selection and connection interfaces in turn before closing. Each interface is
 * a cast of the same plug-in object, so every section works on one open device and its state. The
 * device must be set before OpenDevice, and the traffic handler signals a shared wait handle that
 * the connection section waits on. A ZMException from connecting is caught and printed, while an
 * exception from any other section ends the program.
 */
namespace CyreZo.Example
{
	using System;
	using System.Threading;

	/// <summary>
	/// Does the host's part: creates the plug-in, hands it its device, subscribes to its events
	/// and calls each of its interfaces once. The PIN, when the SIM asks for one, is the first
	/// argument.
	/// </summary>
	public class Program
	{
		/// <summary>
		/// Set by onTrafficOccurred, on whatever thread raises that event, and waited on after
		/// connecting. It starts unsignalled, so the wait ends on the first traffic report or at
		/// its timeout; it is never reset.
		/// </summary>
		private static ManualResetEvent m_evtTraffic = new ManualResetEvent(false);

		public static int Main(string[] args)
		{
			NovaTel objNovaTel = new NovaTel();
			PCCardModem objModem = new PCCardModem();
			// The device must be given before OpenDevice. RefreshDeviceData fills this same
			// object, so the identification below is read from objModem rather than from the
			// plug-in.
			objNovaTel.Device = objModem;

			#region Events

			// Handlers are attached before OpenDevice so the events raised while opening are
			// printed too; five events share one handler because they carry the same arguments.
			objNovaTel.DeviceInitialized += new StateChangedDelegate(onStateChanged);
			objNovaTel.SIMSecurityEventOccurred += new StateChangedDelegate(onStateChanged);
			objNovaTel.NetworkSwitched += new StateChangedDelegate(onStateChanged);
			objNovaTel.NetworkSelected += new StateChangedDelegate(onStateChanged);
			objNovaTel.ConnectionStateChanged += new StateChangedDelegate(onStateChanged);
			objNovaTel.NetworkStateChanged += new NetworkStateChangedDelegate(onNetworkStateChanged);
			objNovaTel.SignalStrengthChanged += new SignalStrengthDelegate(onSignalStrengthChanged);
			objNovaTel.SMSArrived += new SMSArrivedDelegate(onSMSArrived);
			objNovaTel.TrafficOccurred += new TrafficOccurredDelegate(onTrafficOccurred);

			#endregion

			Console.WriteLine("Opening the modem...");
			objNovaTel.OpenDevice();
			objNovaTel.RefreshDeviceData();
			Console.WriteLine("Manufacturer: " + objModem.Manufacturer + ", driver: " + objModem.Driver +
				", firmware: " + objModem.Firmware + ", IMEI: " + objModem.IMEINo);

			#region SIM

			ISIM objSIM = objNovaTel;
			// Prints every SIMStateType flag, true or false, so the whole SIM state is visible and
			// not only the flags that are set.
			foreach(SIMStateType enState in Enum.GetValues(typeof(SIMStateType)))
				Console.WriteLine("SIM " + enState.ToString() + ": " + objSIM.SIMStatus.getStatus(enState));
			// Credentials are entered only when the SIM asks for a PIN or a PUK. With no argument
			// an empty PIN is passed, and the second argument is empty even in the PUK case.
			if(objSIM.SIMStatus.getStatus(SIMStateType.SIM_NEEDS_PIN) || objSIM.SIMStatus.getStatus(SIMStateType.SIM_NEEDS_PUK))
			{
				string strPin = args.Length > 0 ? args[0] : "";
				Console.WriteLine("PIN accepted: " + objSIM.EnterCredentials(strPin, ""));
			}

			#endregion

			#region SMS

			ISMS objSMS = objNovaTel;
			SMSSettings objSettings = new SMSSettings();
			objSettings.ServiceCentreNo = "+447785016005";
			objSMS.Settings = objSettings;
			Console.WriteLine("Service centre: " + objSMS.Settings.ServiceCentreNo);
			// SendSMS takes a PDU that is already encoded as hex and returns the message
			// reference; the tests expect 0 for a string that is not a PDU.
			Console.WriteLine("Sent, reference " + objSMS.SendSMS("0011000C914477000910320000AA16C8329BFD0699E5EF36888E2E83CAF8701BCE2E03"));
			SMSInfo[] objSent = objSMS.ReadAllSMS(SMSFlag.ALL_SENT);
			// ReadAllSMS can return null when nothing matches, so the null check guards the loop
			// as well as the length.
			for(int i = 0; objSent != null && i < objSent.Length; i++)
				Console.WriteLine("Sent SMS to " + objSent[i].PhoneNumber + ": " + objSent[i].Message);

			#endregion

			#region Phonebook

			IPhonebook objPhonebook = objNovaTel;
			// The memory is chosen first so that the counts, the listing, the save and the delete
			// all act on the same store.
			objPhonebook.SetActiveMemory("SM");
			printEntries(objPhonebook);
			// The new entry is given index 0; it then shows in the listing at whatever index the
			// store assigns.
			objPhonebook.SaveEntry(new PhonebookEntry(0, "+447700900999", 145, "Carol"));
			printEntries(objPhonebook);
			PhonebookCollection objEntries = objPhonebook.GetEntries();
			// Takes the last entry of a fresh listing and deletes it by its stored Index, not by
			// its position in the collection.
			objPhonebook.DeleteEntry(objEntries[objEntries.Count - 1].Index);
			printEntries(objPhonebook);

			#endregion

			#region Network

			// Waits five seconds after opening and unlocking before the network is queried.
			Thread.Sleep(5000);
			INetworkSelection objSelection = objNovaTel;
			Network[] objNetworks = objSelection.ScanForNetworks();
			// The foreach casts each Network to Gen25Network, so any other subtype in the result
			// would throw InvalidCastException.
			foreach(Gen25Network objNetwork in objNetworks)
				Console.WriteLine("Network " + objNetwork.Name + " (" + objNetwork.MCC + " " + objNetwork.MNC + "): " + objNetwork.State.ToString());
			if(objNetworks.Length > 0)
			{
				// Manual mode is set before selecting. The first scanned operator need not be one
				// the SIM may use, and the result is printed either way.
				objSelection.ModeOfSelection = NetworkSelectionMode.Manual;
				Console.WriteLine("Selected " + ((Gen25Network)objNetworks[0]).Name + ": " + objSelection.SelectNetwork(objNetworks[0]));
			}

			#endregion

			#region Connection

			IConnection objConnection = objNovaTel;
			Gen3NetworkProfile objProfile = new Gen3NetworkProfile();
			objProfile.Name = "Example";
			objProfile.NetworkInformation.APN = "internet";
			objProfile.DialupInformation.PhoneNumber = "*99#";
			try
			{
				// If Connect throws, the catch skips the wait and Disconnect. After a successful
				// connect the program waits up to five seconds for traffic, then hangs up whether
				// or not any came.
				objConnection.Connect(objProfile);
				Console.WriteLine("Address: " + objConnection.ConnectInfo.IPAddress);
				m_evtTraffic.WaitOne(5000, false);
				objConnection.Disconnect();
			}
			catch(ZMException exp)
			{
				Console.WriteLine("Connection failed: " + exp.Code + " " + exp.Message);
			}

			#endregion

			// Prints whether closing succeeded; the sleep after it lets the removal event print
			// before Main returns.
			Console.WriteLine("Closed: " + objNovaTel.CloseDevice());
			//The removal event arrives asynchronously.
			Thread.Sleep(500);
			return 0;
		}

		/// <summary>
		/// Prints the memory name with its used and total counts, then each entry. The list is
		/// fetched on every call, so the output shows the store after the previous change.
		/// </summary>
		private static void printEntries(IPhonebook objPhonebook)
		{
			PhonebookMemory objMemory = objPhonebook.GetMemorySettings();
			Console.WriteLine("Phonebook " + objMemory.Memory + ": " + objMemory.UsedLocations + " of " + objMemory.TotalLocations);
			PhonebookCollection objEntries = objPhonebook.GetEntries();
			for(int i = 0; i < objEntries.Count; i++)
				Console.WriteLine("  " + objEntries[i].Index + " " + objEntries[i].Phone + " " + objEntries[i].Identifier);
		}

		#region Event handlers

		private static void onStateChanged(NetworkType curNetType, int code, string message)
		{
			Console.WriteLine("Event " + code + " (" + curNetType.ToString() + "): " + message);
		}

		private static void onNetworkStateChanged(NetworkType curNetType, int code, string message, NetworkStateType newState)
		{
			Console.WriteLine("Event " + code + " (" + curNetType.ToString() + "): " + message + " " + newState.ToString());
		}

		private static void onSignalStrengthChanged(NetworkType curNetType, SignalStrengthType newStrength)
		{
			Console.WriteLine("Signal (" + curNetType.ToString() + "): " + newStrength.ToString());
		}

		private static void onSMSArrived(NetworkType curNetType, SMSInfo[] messages)
		{
			foreach(SMSInfo objMessage in messages)
				Console.WriteLine("SMS from " + objMessage.PhoneNumber + " at " + objMessage.TimeStamp.ToString("yyyy-MM-dd HH:mm") + ": " + objMessage.Message);
		}

		/// <summary>
		/// Sets the shared wait handle on every traffic report; only the first one ends Main's
		/// wait.
		/// </summary>
		private static void onTrafficOccurred(NetworkType curNetType, int sentbytes, int recdbytes)
		{
			Console.WriteLine("Traffic: " + sentbytes + " bytes sent, " + recdbytes + " received");
			m_evtTraffic.Set();
		}

		#endregion
	}
}
