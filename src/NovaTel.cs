/*
 * Drives a PC-card modem through a native library: each operation writes an AT command with
 * WriteToPort and picks its answer out of the reply text with IndexOf and Substring. OpenDevice
 * initializes the modem, reads the SIM state, selects the radio mode and starts a background
 * thread. While continueThread is set and no PIN is pending, that thread polls radio type and
 * state, operator name, signal strength and new SMS, and raises events for changes and for
 * arriving messages. Most interface methods (SIM, SMS, phonebook, network selection and switching,
 * dial-up) set the shared isCriticalActRunning flag under a Monitor lock on this object and clear
 * it in finally, and the poll thread skips its modem steps while the flag is set. CloseDevice
 * hangs up, stops and aborts the poll thread, disposes the dial-up connection and retries native
 * deinitialization, and a later OpenDevice builds a new thread and connection.
 */
namespace CyreZo
{
	using System;
	using System.Runtime.InteropServices;
	using System.Threading;
	using ZMUtilities;

	/// <summary>
	/// This class is the implementation for the UMTS Modem having Novatel chipset made by Novatel Wireless Solutions.
	/// </summary>
	public class NovaTel : DevicePlugin
		, ISIM			//For SIM Operation
		, ISMS			//For SMS Send/Recv
		, IPhonebook	//For Phonebook
		, IWirelessNetworkState	//For Signal strength and Network type
		, INetworkState
		, ISwitchableNetwork	//For Switching the modes - Gsm,Gprs,Umts.
		, INetworkSelection		//For network selection Auto-Manual
		, IConnection			//For connection to the internet - Gsm,Gprs and Umts.
	{
		#region Constants

		private const int MAX_RES_LEN = 16384;
		/// <summary>
		/// Reply timeout handed to WriteToPort for most commands; the code comment on the SMS send
		/// ties 20000 to 20 seconds, so the unit is milliseconds. Slower commands pass their own
		/// values: 10000 for listing SMS, 20000 for the SMS body, 50000 for network selection and
		/// 100000 for the network scan.
		/// </summary>
		private const int TIMEOUT_VALUE = 5000;
		private const bool IS_HUTCH3G_FIX = false;

		#endregion

		#region DLL Import Section

		/// <summary>
		/// OpenDevice returns the result of InitializeModem as its own return value, even when
		/// later steps of the open fail.
		/// </summary>
		[DllImport("NovaImport.dll" , EntryPoint = "InitializeModem")]
		static extern private bool InitializeModem();	//Status code
		[DllImport("NovaImport.dll" , EntryPoint = "ResetModem")]
		static extern private int ResetModem();	//Status code
		/// <summary>
		/// CloseDevice calls this up to ten times, stopping at the first call that returns true.
		/// </summary>
		[DllImport("NovaImport.dll" , EntryPoint = "DeInitializeModem")]
		static extern private bool DeInitializeModem();	//Status code
		[DllImport("NovaImport.dll" , EntryPoint = "GetRssi")]
		static extern private int GetRssi();	//Signal Strength (0-5); -1 , no exception code;
		/// <summary>
		/// Called once, straight after InitializeModem; its status code is not checked.
		/// </summary>
		[DllImport("NovaImport.dll" , EntryPoint = "HandlePorts")]
		static extern private int HandlePorts();	//Status code
		/// <summary>
		/// The single path to the modem for AT commands. Every caller starts with an empty reply
		/// string and then searches it, so a call that produces no text just fails each caller's OK
		/// test.
		/// </summary>
		[DllImport("NovaImport.dll" , EntryPoint = "WriteToPort")]
		static extern private void WriteToPort(string strText , int intTimeout ,  ref string strResponse);		//Completion code

		#endregion

		//Initialisation of the variables.
		#region Variable Declarations

		private BugsHandler objHandler;	//For Logging
		/// <summary>
		/// SIM flag set written by GetSimStatus and EnterCredentials and read by OpenDevice and
		/// EnterCredentials to choose their path; callers can swap it out through SIMStatus.
		/// </summary>
		private SIMStateTypes objSIMState;
		private SMSSettings m_objSMSSettings;		//Stores the current SMS Configuration
		/// <summary>
		/// Cache for the service centre number; an empty string makes the Settings getter query the
		/// modem again.
		/// </summary>
		private string m_strServiceNo = "";	//Stores the Service Center number
		/// <summary>
		/// Set once store and PDU mode have both been configured; SendSMS and the poll thread try
		/// to configure when it is false.
		/// </summary>
		private bool blnSMSConfigured;	//For testing whether SMS is configured or not. 
		private bool blnAutomaticMode = false;
		/// <summary>
		/// The one network object handed out by Selected; the poll thread writes its name, state
		/// and signal strength into it.
		/// </summary>
		private Gen3Network objLocalDetailsofNetwork;
		/// <summary>
		/// Last reported network state; GetNetworkTypeAndState raises a state event only when its
		/// reading differs from this value.
		/// </summary>
		private NetworkStateType m_netState;
		/// <summary>
		/// Current radio type. It chooses the profile cast in Connect and SetProfile and the 60000
		/// or 70000 base of connection error codes, and it is the type attached to most events.
		/// </summary>
		private NetworkType m_NetworkType = NetworkType.Automatic;
		private NetworkSelectionMode m_LocalNetworkSelectionMode;
		/// <summary>
		/// Replaced by a new instance when a closed device is opened again, because CloseDevice
		/// disposes this one.
		/// </summary>
		private RASConnection refToRASCon;
		/// <summary>
		/// The inner poll loop runs only while this is true; PauseProcess and ResumeProcess flip it
		/// through stopThread and startThread.
		/// </summary>
		private bool continueThread;	//Flag for testing whether to stop thread or not
		private Thread thrdNovaTel;		//Thread instance for running a background thread which will run 
		//all process.
		private bool closingDevice;
		/// <summary>
		/// The four identity strings are cached here; an empty or null value means the modem has
		/// not been asked yet.
		/// </summary>
		private string strManufacturer;
		private string strModelId;
		private string strRevId;
		private string strSerialNo;
		/// <summary>
		/// Makes a second OpenDevice return at once; CloseDevice clears it.
		/// </summary>
		private bool openCalled;
		/// <summary>
		/// Holds the dial-up IP address; it is filled after a successful connect or on traffic and
		/// cleared on any other connection state code.
		/// </summary>
		private CurrentConnectionInfo curConInfo;
		/// <summary>
		/// Set after a successful dial and cleared by InternalDisconnect; CloseDevice hangs up only
		/// while it is true.
		/// </summary>
		private bool isConnected;
		private bool isSimReady;
		/// <summary>
		/// While false, the poll thread leaves its inner loop before touching the modem; OpenDevice
		/// clears it when the SIM asks for a PIN or PUK, and a successful EnterCredentials sets it.
		/// </summary>
		private bool isPinorPukSet;

		private System.Threading.Timer tmrHutchFix;

		#endregion

		/// <summary>
		/// Builds the poll thread without starting it; OpenDevice starts it once a SIM is found.
		/// The traffic handler is attached here and removed again by CloseDevice.
		/// </summary>
		public NovaTel()
		{
			objHandler = BugsHandler.Instance;
			objSIMState = new SIMStateTypes();
			objLocalDetailsofNetwork = new Gen3Network();
			refToRASCon = new RASConnection("NovaTel Dialup");
			refToRASCon.TrafficOccurred += new TrafficOccurredDelegate(refToRASCon_TrafficOccurred);
			thrdNovaTel = new Thread(new ThreadStart(runNovaTelProcess));
			thrdNovaTel.Name = "NovaTel Thread";
			closingDevice = false;
			openCalled = false;
			curConInfo = new CurrentConnectionInfo();
			curConInfo.IPAddress = "";
		}

		/// <summary>
		/// Timer callback: it turns the timer off first, then falls back to automatic radio
		/// selection when the currently selected network is not Connected, and otherwise only logs.
		/// </summary>
		private void onHutch3GTimer(object state)
		{
			//first disable timer.
			//if called twice then, don't do anything...
			tmrHutchFix.Change(-1, -1);
			objHandler.Log(LogInfoLevel.DEBUG, "H3G timer expired. Checking network availability...", "CyreZo");
			if(Selected.State != NetworkStateType.Connected)
				InternalSwitchNetwork(NetworkType.Automatic);
		}

		#region Methods

		//Reading Product Indentification Information
		private string GetManufacturer()
		{
			// Parses the reply as echo line, value line, OK. With a reply of
			// "AT+GMI\r\r\nX\r\n\r\nOK\r\n" the value starts after the first '\n' and ends one
			// character before the next '\n', which drops the '\r' and yields "X". OK must appear
			// after position 0. A reply without a second '\n' makes Substring throw, and this
			// method does not catch that.
			strManufacturer = "";
			int indexload;
			int index1;
			string s;
			string strBuffer  = "";

			s = "AT+GMI\r\n";
			WriteToPort(s , TIMEOUT_VALUE , ref strBuffer);
			if(strBuffer.IndexOf("OK") > 0)
			{
				indexload = strBuffer.IndexOf("\n",0);
				indexload++;
				index1 = strBuffer.IndexOf("\n",indexload);
				strManufacturer = strBuffer.Substring(indexload,index1 - indexload - 1);
			}
			return strManufacturer;
		}
		
		/// <summary>
		/// Same echo-then-value parsing as the manufacturer read, applied to the model reply;
		/// OpenDevice also uses the result as the device driver name.
		/// </summary>
		private string GetModelID()
		{
			strModelId = "";
			int indexload;
			int index1;
			string s;
			string strBuffer  = "";

			s = "AT+GMM\r\n";
			WriteToPort(s , TIMEOUT_VALUE , ref strBuffer);
			if(strBuffer.IndexOf("OK") > 0)
			{
				indexload = strBuffer.IndexOf("\n",0);
				indexload++;
				index1 = strBuffer.IndexOf("\n",indexload);
				strModelId = strBuffer.Substring(indexload,index1 - indexload - 1);
			}
			return strModelId;
		}
		
		/// <summary>
		/// Same parsing as the manufacturer read, for the firmware revision.
		/// </summary>
		private string GetRevId()
		{
			strRevId = "";
			int indexload;
			int index1;
			string s;
			string strBuffer  = "";

			s = "AT+GMR\r\n";
			WriteToPort(s , TIMEOUT_VALUE , ref strBuffer);
			if(strBuffer.IndexOf("OK") > 0)
			{
				indexload = strBuffer.IndexOf("\n",0);
				indexload++;
				index1 = strBuffer.IndexOf("\n",indexload);
				strRevId = strBuffer.Substring(indexload,index1 - indexload - 1);
			}
			return strRevId;
		}

		/// <summary>
		/// Same parsing as the manufacturer read; RefreshDeviceData stores the result as the
		/// modem's IMEI.
		/// </summary>
		private string GetSerialNo()
		{
			strSerialNo="";
			int indexload;
			int index1;
			string s;
			string strBuffer  = "";

			s = "AT+GSN\r\n";
			WriteToPort(s , TIMEOUT_VALUE , ref strBuffer);
			if(strBuffer.IndexOf("OK") > 0)
			{
				indexload = strBuffer.IndexOf("\n",0);
				indexload++;
				index1 = strBuffer.IndexOf("\n",indexload);
				strSerialNo = strBuffer.Substring(indexload,index1 - indexload - 1);
			}
			return strSerialNo;
		}

		#endregion

		#region Events

		//Event for informing the opening of device.
		public override event StateChangedDelegate DeviceInitialized;
		/// <summary>
		/// Calls each handler in turn on the caller's thread. Because the loop sits inside the try,
		/// the first handler that throws is logged and the handlers after it are not called.
		/// </summary>
		private void onDeviceInitialized(NetworkType curNetType, int code, string message)
		{
			try
			{
				if(DeviceInitialized != null)
				{
					foreach(StateChangedDelegate target in DeviceInitialized.GetInvocationList())
						target(curNetType, code, message);
				}
			}
			catch(Exception ex)
			{
				objHandler.Log(ex, "CyreZo");
			}
		}

		//Raises the device event with the current network type.
		private void onDeviceInitialized(int code, string message)
		{
			// Uses the current radio type and invokes the multicast delegate directly without a
			// try, so a handler exception reaches the caller; in OpenDevice that lands in the
			// catch that reports 10002.
			if(DeviceInitialized != null)
				DeviceInitialized(m_NetworkType, code, message);
		}

		/*****************INetworkState Event**************/

		//Event for INetworkSwitched
		public event StateChangedDelegate NetworkSwitched;
		/// <summary>
		/// Starts each handler separately with BeginInvoke, so handlers run on pool threads and the
		/// caller does not wait; only failures while listing or starting handlers reach the catch.
		/// </summary>
		private void onNetworkSwitched(NetworkType curNetType, int code, string message)
		{
			try
			{
				if(NetworkSwitched != null)
				{
					foreach(StateChangedDelegate target in NetworkSwitched.GetInvocationList())
						target.BeginInvoke(curNetType, code, message, null, null);
				}
			}
			catch(Exception ex)
			{
				objHandler.Log(ex, "CyreZo");
			}
		}

		//Event for networkstatechanged
		public event NetworkStateChangedDelegate NetworkStateChanged;
		/// <summary>
		/// Asynchronous per-handler raise, the same pattern as the network-switched event, with the
		/// new state added.
		/// </summary>
		private void onNetworkStateChanged(NetworkType curNetType, int code, string message, NetworkStateType newState) 
		{
			try
			{
				if(NetworkStateChanged != null)
				{
					foreach(NetworkStateChangedDelegate target in NetworkStateChanged.GetInvocationList())
						target.BeginInvoke(curNetType, code, message, newState, null, null);
				}
			}
			catch(Exception ex)
			{
				objHandler.Log(ex, "CyreZo");
			}
		}

		//Event for SignalStrengthchanged
		public event SignalStrengthDelegate SignalStrengthChanged;
		/// <summary>
		/// Asynchronous per-handler raise; GetSignalStrength calls it only when the mapped level
		/// changes.
		/// </summary>
		private void onSignalStrengthChanged(NetworkType curNetType, SignalStrengthType enNewRssi) 
		{
			try
			{
				if(SignalStrengthChanged != null)
				{
					foreach(SignalStrengthDelegate target in SignalStrengthChanged.GetInvocationList())
						target.BeginInvoke(curNetType, enNewRssi, null, null);
				}
			}
			catch(Exception ex)
			{
				objHandler.Log(ex, "CyreZo");
			}
		}

		/****************SMS Events*********************/

		//Event for new sms arrived. 
		public event SMSArrivedDelegate SMSArrived;
		/// <summary>
		/// Asynchronous per-handler raise, handing each handler the same message array.
		/// </summary>
		private void onSMSArrived(NetworkType curNetType, SMSInfo[] messages)
		{
			try
			{
				if(SMSArrived != null)
				{
					foreach(SMSArrivedDelegate target in SMSArrived.GetInvocationList())
						target.BeginInvoke(curNetType,messages,null,null);
				}
			}
			catch(Exception ex)
			{
				objHandler.Log(ex, "CyreZo");
			}
		}

		#region Connection-event
		/****************Connection end Events*********************/

		public event StateChangedDelegate ConnectionStateChanged;
		/// <summary>
		/// Code 10202 (connected) refreshes the IP address from the dial-up connection, and every
		/// other code clears it. Connect first raises 10207, which clears the IP but keeps the
		/// profile, and then 10202 after dialling.
		/// </summary>
		private void onConnectionStateChanged(NetworkType curNetType, int code, string message)
		{
			try
			{
				switch(code)
				{
					case 10202:
					{
						if (refToRASCon != null)
							refToRASCon.GetConnectionInfo(ref curConInfo.IPAddress);
						break;
					}
					default:
					{
						curConInfo.IPAddress = "";
						break;
					}
				}
				// Codes other than 10202 and 10207, such as 10204 from a hang-up, also drop the
				// stored profile and its name before handlers run. Handlers then run
				// synchronously.
				switch(code)
				{
					case 10202:
					{
						//Do Nothing
						break;
					}
					case 10207:
					{
						//Do Nothing
						break;
					}
					default:
					{
						//Clean up work
						this.profileName = "";
						this.zmProfile = null;
						break;
					}
				}
				
				if(ConnectionStateChanged != null)
				{
					foreach(StateChangedDelegate target in ConnectionStateChanged.GetInvocationList())
						target(curNetType,code, message);
				}
			}
			catch(Exception ex)
			{
				objHandler.Log(ex, "CyreZo");
			}
		}

		#endregion

		#endregion

		//Background process for NovaTel 3G Module
		private void runNovaTelProcess()
		{
			// Poll loop. The outer loop returns once closingDevice is set; the inner loop runs
			// while continueThread is true. blnIsShortSleep removes the pauses at first, and
			// counter turns them on after three inner passes, so the first three passes run back
			// to back and later ones wait one second before each modem step.
			int counter = 0;
			bool blnIsShortSleep = true;
			while (true)
			{
				if(closingDevice)
				{
					return;
				}

				// continueThread is read without the lock, so a pause or close takes effect at the
				// next check between steps, not in the middle of a command.
				while(continueThread == true)
				{
					if(!continueThread)
					{
						break;
					}

					// Modem steps run only on an open, enabled device. With a PIN or PUK pending,
					// the inner loop is left at once and the outer loop waits two seconds once
					// long pauses are on. Each step is also skipped while another operation holds
					// isCriticalActRunning.
					if(isReady && enabled)
					{
						//Loading every 1 seconds	
						if(!isPinorPukSet)
							break;

						if(!blnIsShortSleep)
							Thread.Sleep(1000);

						//NetworkType and State
						if(!isCriticalActRunning)
						{
							GetNetworkTypeAndState();
						
							if(!continueThread)
							{
								break;
							}
						}

						if(!blnIsShortSleep)
							Thread.Sleep(1000);
					
						if(!isCriticalActRunning)
						{
							GetNetworkDetails();

							if(!continueThread)
							{
								break;
							}

							//Signal Strength
							//if not disconnected/No service/Not registered, 
							//Get signal strength
							if(m_NetworkType != NetworkType.NoService && m_NetworkType != NetworkType.Automatic)
							{	
								// Signal strength is read only when the radio type is neither
								// NoService nor Automatic.
								if(!blnIsShortSleep)
									Thread.Sleep(1000);
								
								GetSignalStrength();
							}
						}

						if(!continueThread)
						{
							break;
						}

						if(!blnIsShortSleep)
							Thread.Sleep(1000);
						
						//SMS
						if(!isCriticalActRunning)
						{
							if(isReady && enabled) GetNewMessages();
										
							if(!continueThread)
							{
								break;
							}
						}
					}

					// Counts passes, including passes made while the device is not ready; the
					// third pass switches to long pauses for good.
					counter++;
					if(counter >= 3)
						blnIsShortSleep = false;
				}

				if(closingDevice)
				{
					return;
				}
				
				// Pause between rounds of the outer loop once long pauses are on, for example
				// while a PIN is pending or the thread is paused.
				if(!blnIsShortSleep)
					Thread.Sleep(2000);

				if(closingDevice)
				{
					return;
				}

			}
		}
		/// <summary>
		/// Both stopThread and startThread only change continueThread under the lock; the thread
		/// object itself is started by OpenDevice and aborted by CloseDevice.
		/// </summary>
		private void stopThread()
		{
			try
			{
				System.Threading.Monitor.Enter(this);
				continueThread = false;
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		private void startThread()
		{
			try
			{
				System.Threading.Monitor.Enter(this);
				continueThread = true;
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		//Closing thread as well as the device
		public override bool CloseDevice()
		{
			// Close sequence: block the poll thread, hang up, stop and abort the thread, release
			// the dial-up connection, then deinitialize. The result is the last DeInitializeModem
			// value, false if all ten attempts fail.
			bool retVal = false;
			try
			{
				try{
					// Setting isCriticalActRunning here keeps the poll thread off the modem while
					// the close runs; the finally block clears it.
					System.Threading.Monitor.Enter(this);
					closingDevice = true;
					isCriticalActRunning = true;
				}
				finally{
					System.Threading.Monitor.Exit(this);
				}
				//Disconnect if connected.
				try
				{
					// A failed hang-up is only logged, so the close goes on; isConnected then
					// stays true and the finally block reports 10204.
					if(isConnected)
						InternalDisconnect();
				}
				catch(Exception ex)
				{
					objHandler.Log(ex, "CyreZo");
				}

				//Terminating thread process.
				if(thrdNovaTel != null)
				{
					BugsHandler.Instance.Log(LogInfoLevel.FLOW, "Closing Novatel device...", "CyreZo");
					stopThread();

					// An unstarted thread, for example when no SIM was found at open, is left
					// alone. A started one is aborted and waited on for up to four seconds.
					if(thrdNovaTel.ThreadState != ThreadState.Unstarted)
					{
						BugsHandler.Instance.Log(LogInfoLevel.FLOW, "Aborting thread...", "CyreZo");
						thrdNovaTel.Abort();
						thrdNovaTel.Join(4000);	//4 secs wait...
						BugsHandler.Instance.Log(LogInfoLevel.FLOW, "Thread terminated normally", "CyreZo");
					}
				}

				//Uninitializing the modem	
				refToRASCon.TrafficOccurred -= new TrafficOccurredDelegate(refToRASCon_TrafficOccurred);
				refToRASCon.Dispose();
				//Call DeInitializeModem up to ten times until it returns true
				int i = 0;
				// The one-second sleep sits in finally, so even a first-try success waits one
				// second; ten failures take about ten seconds.
				while(i < 10 && retVal == false)
				{
					try
					{
						retVal = DeInitializeModem();
					}
					catch(Exception ex)
					{
						BugsHandler.Instance.Log(ex, "CyreZo");
					}
					finally
					{
						i++;
						Thread.Sleep(1000);
					}
				}
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
				// Any failure outside the guarded steps, such as an exception while disposing the
				// connection, is logged and raised again as ZMException 10003 after the finally
				// block has run.
				throw new ZMException(10003,"De-Initialization Error Occured", exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
					openCalled = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
				// isConnected is still true only when the earlier hang-up did not complete.
				if(isConnected)
					onConnectionStateChanged(m_NetworkType,10204,"Network disconnected.");
				// The removal event 10603 with state Disabled is raised on every close, successful
				// or not. The state is kept as Disabled, so the poll thread of a later open reports
				// the network again.
				m_netState = NetworkStateType.Disabled;
				onNetworkStateChanged(m_NetworkType, 10603, "Device Removed", NetworkStateType.Disabled);
			}

			return retVal;
		}


		#region implementing IDevice

		public override void RefreshDeviceData()
		{
			bool blnIsBusySet = false;
			try
			{
				try
				{
					// Identification is read only when no other operation holds the modem.
					// Otherwise the call does nothing, and the finally block leaves the flag to
					// the operation that set it.
					if(!isCriticalActRunning && isReady)
					{
						try
						{
							System.Threading.Monitor.Enter(this);
							isCriticalActRunning = true;
							blnIsBusySet = true;
						}
						finally
						{
							System.Threading.Monitor.Exit(this);
						}

						// The serial number is stored as IMEINo through a PCCardModem cast, so
						// device must be that type or the cast throws; the exception is logged and
						// the flag is still released.
						if(device != null)
						{
							if(strManufacturer == null || strManufacturer == string.Empty)
								strManufacturer = GetManufacturer();
							if(strModelId == null || strModelId == string.Empty)
								strModelId = GetModelID();
							if(strRevId == null || strRevId == string.Empty)
								strRevId = GetRevId();
							if(strSerialNo == null || strSerialNo == string.Empty)
								strSerialNo = GetSerialNo();
							((PCCardModem)device).IMEINo = strSerialNo;
							device.Driver = strModelId;
							device.Manufacturer = strManufacturer;
							device.Firmware = strRevId;
						}
					}
				}
				catch(Exception exp)
				{
					objHandler.Log(exp, "CyreZo");
				}
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					if(blnIsBusySet)
						isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
		}

		public override bool OpenDevice()
		{
			bool retVal = false;
			bool blnIsReady = false;
			try
			{
				//To protect from multiple opening of the device
				if(openCalled)
				{
					// A repeat call returns true without touching the modem, but the finally block
					// still runs and clears isCriticalActRunning, even though this call never set
					// it.
					blnIsReady = true;
					isReady = true;
					return true;
				}

				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
					openCalled = true;
					isSimReady = true;
					// CloseDevice aborts the poll thread and disposes the dial-up connection, so
					// a device opened again after a close gets new ones.
					if(closingDevice)
					{
						closingDevice = false;
						refToRASCon = new RASConnection("NovaTel Dialup");
						refToRASCon.TrafficOccurred += new TrafficOccurredDelegate(refToRASCon_TrafficOccurred);
						thrdNovaTel = new Thread(new ThreadStart(runNovaTelProcess));
						thrdNovaTel.Name = "NovaTel Thread";
					}
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}

				//Initializing modem.
				retVal = InitializeModem();
				HandlePorts();
				//Wait for 10 seconds so that acquired resources by the driver will flush. 
				//before reading any information or kicking the modem. Or initializing the device
				Thread.Sleep(10000);

				// GetSimStatus throws SIMException when the port write fails; that lands in the
				// catch below, reports 10002 and leaves isReady false.
				GetSimStatus();

				//Check SIM Status
				if(objSIMState.getStatus(SIMStateType.SIM_NEEDS_PIN))
				{
					// The PIN case and the PUK case raise the same code and message; both clear
					// isPinorPukSet, so polling waits for EnterCredentials.
					onSIMSecurityEventOccurred(m_NetworkType,50204,"SIM Locked : Pin Required");
					isPinorPukSet = false;
				}
				else if(objSIMState.getStatus(SIMStateType.SIM_NEEDS_PUK))
				{
					onSIMSecurityEventOccurred(m_NetworkType,50204,"SIM Locked : Pin Required");
					isPinorPukSet = false;
				}

				//Configuring device...

				onDeviceInitialized(10006,"Configuring Device.");
				// GetSimStatus never sets SIM_READY, so that flag here holds only what
				// EnterCredentials or the SIMStatus setter stored. The second half matches the
				// state a successful PIN entry leaves, with NEEDS_PIN and READY both true. A
				// matching state enables polling and asks the modem for 3G mode.
				if((!objSIMState.getStatus(SIMStateType.SIM_NEEDS_PIN) && !objSIMState.getStatus(SIMStateType.SIM_READY))
					|| (objSIMState.getStatus(SIMStateType.SIM_NEEDS_PIN) && objSIMState.getStatus(SIMStateType.SIM_READY)))
				{
					isPinorPukSet = true;
					InternalSwitchNetwork(NetworkType.Gen3);
				}
				
				m_LocalNetworkSelectionMode = NetworkSelectionMode.Automatic;
				if(strModelId == null || strModelId == string.Empty)
					strModelId = GetModelID();
				device.Driver = strModelId;

				// Without an inserted SIM the thread is never started, so CloseDevice later finds
				// it unstarted and skips the abort.
				if(objSIMState.getStatus(SIMStateType.SIM_INSERTED))
				{
					this.startThread();
					if(thrdNovaTel.ThreadState == ThreadState.Unstarted)
						thrdNovaTel.Start();
				}
				else
				{
					//If SIM is not inserted, then make network as GPRS & no service.
					m_NetworkType = NetworkType.Gen25;
					m_netState = NetworkStateType.Disabled;
				}

				// Reached only when no step above threw; the finally block copies blnIsReady into
				// isReady, so a failed open leaves the device not ready.
				enabled = blnIsReady = isReady = true;
				onDeviceInitialized(10004, "Device successfully opened.");
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
				onDeviceInitialized(10002,"Unable to open device.");
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isReady = blnIsReady;
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Pausing only clears continueThread; the thread keeps running its outer loop and returns
		/// to polling once ResumeProcess sets the flag again.
		/// </summary>
		public override bool PauseProcess()
		{
			stopThread();
			return true;
		}

		public override bool ResumeProcess()
		{
			startThread();
			return true;
		}

		#region SMS

		#region ISIM

		#region events

		/// <summary>
		/// This event is raised when sim changes its state.
		/// </summary>
		public event StateChangedDelegate SIMSecurityEventOccurred;
		/// <summary>
		/// Synchronous raise on the caller's thread; the first handler that throws stops the rest
		/// and is logged.
		/// </summary>
		private void onSIMSecurityEventOccurred(NetworkType curNetType, int code, string message)
		{
			try
			{
				if(SIMSecurityEventOccurred != null)
				{
					foreach(StateChangedDelegate target in SIMSecurityEventOccurred.GetInvocationList())
						target(curNetType, code, message);
				}
			}
			catch(Exception ex)
			{
				objHandler.Log(ex, "CyreZo");
			}
		}

		#endregion

		//Property for getting SIM Status.
		public SIMStateTypes SIMStatus
		{
			get
			{
				return objSIMState;
			}
			set
			{
				objSIMState = value;
			}
		}

		/// <summary>
		/// Sends the SIM lock facility command "SC" with mode 1 to require the PIN at power-up or
		/// mode 0 to drop it, followed by the PIN in quotes. OK anywhere in the reply gives true; a
		/// null PIN throws and is reported as SIMException 50205.
		/// </summary>
		bool ISIM.EnableCredentials(bool blnEnabled, string strPinValue)
		{
			bool blnIsPerformed = false;		//Returning variable. true, if success

			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
				string strCommandToSend;
				string strResponse="";

				//Sending command
				if(blnEnabled)
					strCommandToSend = "AT+CLCK=\"SC\",1,\"";
				else
					strCommandToSend = "AT+CLCK=\"SC\",0,\"";

				strCommandToSend += strPinValue.ToString();
				strCommandToSend += "\"\r\n";
				
				WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strResponse);
				if(strResponse.IndexOf("OK",0)>=0)
				{
					blnIsPerformed = true;
				}
			}
			catch (Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
				
				//ERROR:
				throw new SIMException(50205,"Enable Credentials Error Occured", exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}

			return blnIsPerformed;
		}

		/// <summary>
		/// Sends AT+CPWD for facility "SC" with the old and new PIN; true when the reply contains
		/// OK.
		/// </summary>
		bool ISIM.ChangeCredentials(string strCurrentPin, string strNewPin)
		{
			bool blnIsPerformed = false;		//Returning variable; true, if success

			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}

				string strCommandToSend;
				string strResponse="";

				strCommandToSend = "AT+CPWD=\"SC\",\"";
				strCommandToSend += strCurrentPin.ToString();
				strCommandToSend += "\",\"";
				strCommandToSend += strNewPin.ToString();
				strCommandToSend += "\"\r\n";

				WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strResponse);
				if(strResponse.IndexOf("OK",0)>=0)
				{
					blnIsPerformed = true;
				}
			}
			catch (Exception exp)
			{
				objHandler.Log(exp, "CyreZo");

				//ERROR:
				throw new SIMException(50205,"Change Credentials Error Occured", exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			return blnIsPerformed;
		}

		/// <summary>
		/// Builds AT+CPIN from the cached SIM flags, so GetSimStatus must have run first. With
		/// neither PIN nor PUK flagged, the command carries an empty quoted value.
		/// </summary>
		bool ISIM.EnterCredentials(string strCurrentPINPUK, string strNewPin)
		{
			bool blnIsPerformed = false;		//Returning variable; true, if credentials succeeded
			bool blnPINRequired = false;

			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}

				string strResponse="";
			
				//PUK Specified
				string strCommandToSend = "AT+CPIN=\"";
				// In the PUK state the command is AT+CPIN="<puk>" or, with a new PIN,
				// AT+CPIN="<puk>","<newpin>".
				if(objSIMState.getStatus(SIMStateType.SIM_NEEDS_PUK))
				{
					// For a PUK-locked SIM as GetSimStatus reports it, with both flags set, the
					// command becomes AT+CPIN="<puk>","<newpin>". blnPINRequired is then reset in
					// the PIN block, so after OK the first branch below runs.
					strCommandToSend += strCurrentPINPUK.ToString();
					if(strNewPin.Trim().Length > 0)
						strCommandToSend += "\",\"" + strNewPin;
					blnPINRequired = true;
				}

				//PIN Specified
				if(objSIMState.getStatus(SIMStateType.SIM_NEEDS_PIN))
				{
					// A PUK-locked SIM shows a PIN need too; its code is already in the command.
					if(!blnPINRequired)
						strCommandToSend += strCurrentPINPUK.ToString();
					blnPINRequired = false;
				}
				// Closes the last quoted value and ends the command line.
				strCommandToSend += "\"\r\n";

				WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strResponse);
				if(strResponse.IndexOf("OK",0)>=0)
				{
					blnIsPerformed = true;

					// The second branch runs only when PUK is flagged without PIN, which
					// GetSimStatus never produces by itself.
					if(!blnPINRequired)
					{
						objSIMState.setStatus(SIMStateType.SIM_NEEDS_PIN,true);
						objSIMState.setStatus(SIMStateType.SIM_READY,true);
						objSIMState.setStatus(SIMStateType.SIM_NEEDS_PUK,false);
						objSIMState.setStatus(SIMStateType.SIM_BLOCKED,false);
					}
					else
					{
						objSIMState.setStatus(SIMStateType.SIM_NEEDS_PIN,true);
						objSIMState.setStatus(SIMStateType.SIM_READY,true);
						objSIMState.setStatus(SIMStateType.SIM_NEEDS_PUK,true);
						objSIMState.setStatus(SIMStateType.SIM_BLOCKED,true);
					}
				}
			}
			catch (Exception exp)
			{
				objHandler.Log(exp, "CyreZo");

				//ERROR:
				throw new ZMException(50205,"Enter Credentials Error Occured", exp);	
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}

			}
			//Calling the function after exiting the function. For proper locking operation.
			if(blnIsPerformed)
			{
				objHandler.Log(LogInfoLevel.DEBUG, "Switching to Non-H3G...", "CyreZo");
				// These steps run after the lock has been released and the flag cleared; setting
				// isPinorPukSet lets the poll thread pass its gate on its next round.
				InternalSwitchNetwork(NetworkType.Automatic);

				isReady = true;
				onSIMSecurityEventOccurred(m_NetworkType,50206,"Credentials Matched");
				isPinorPukSet = true;
			}
			return blnIsPerformed;
		}

		#endregion

		#region ISMS

		/// <summary>
		/// Property for getting and setting the settings of the SMS
		/// </summary>
		public SMSSettings Settings
		{
			// The number is fetched once and cached; an empty answer leaves the cache empty, so
			// the next get asks the modem again. A reply without quotes throws SMSException 50402
			// from here.
			get
			{
				if(m_strServiceNo.Length == 0)
					m_strServiceNo = GetServiceCenterNumber();

				m_objSMSSettings.ServiceCentreNo = m_strServiceNo;
				return m_objSMSSettings; 
			}
			set
			{
				// Stores the settings before writing them to the modem; the boolean from
				// SetSMSSettings is not used, while its SMSException does reach the caller.
				m_objSMSSettings = value;
				SetSMSSettings(m_objSMSSettings);
			}
		}

		/// <summary>
		/// Store selection and PDU mode run with the poll thread held off; an exception skips the
		/// final assignment, so blnSMSConfigured keeps its earlier value.
		/// </summary>
		bool ISMS.ConfigureSMS()
		{
			bool blnIsPerformed = false;
			
			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}

				blnIsPerformed = InternalConfigureSMS();
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");

				throw new SMSException(50402,"SMS Configuring Error Occured",exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			// A false result here clears blnSMSConfigured, which InternalConfigureSMS alone never
			// does.
			blnSMSConfigured = blnIsPerformed;
			return blnIsPerformed;
		}

		bool ISMS.DeleteAllSMS(int intSMSNumber, SMSFlag intFlagType)
		{
			bool blnIsPerformed = false;
			string strBuffer = "";
			string strCommandToSend;
			string strFlag = "";

			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
				// The AT+CMGD arguments are intSMSNumber and the flag digit 0-4. An SMSFlag outside
				// these cases sends the index with an empty flag.
				switch(intFlagType)
				{	
					case SMSFlag.ALL:
					{
						strFlag = "0";
						break;
					}
					
					case SMSFlag.ALL_UNREAD:
					{
						strFlag = "1";
						break;
					}

					case SMSFlag.ALL_READ:
					{
						strFlag = "2";
						break;
					}

					case SMSFlag.ALL_UNSENT:
					{
						strFlag = "3";
						break;
					}

					case SMSFlag.ALL_SENT:
					{
						strFlag = "4";
						break;
					}
				}
				//Sending command
				strCommandToSend = "AT+CMGD=";
				// Example: index 1 with ALL_READ sends "AT+CMGD=1,2\r\n"; the call returns true
				// when OK appears anywhere in the reply.
				strCommandToSend += intSMSNumber.ToString() + "," + strFlag;
				strCommandToSend += "\r\n";

				WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strBuffer);
				
				//Checking for the response 
				if(strBuffer.IndexOf("OK")>=0)
				{
					blnIsPerformed = true;
				}
			}
			catch (Exception exp)
			{
				objHandler.Log(exp, "CyreZo");

				//ERROR:
				throw new ZMException(50403,"Delete ALL SMS Error", exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			return blnIsPerformed;
		}

		/// <summary>
		/// Sends AT+CMGD with the index alone; as the comment below notes, any reply that does not
		/// throw counts as success.
		/// </summary>
		bool ISMS.DeleteSMS(int intSMSNumber)
		{
			bool blnIsPerformed = false;
			string strCommandToSend;
			string strBuffer = "";
			
			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
				//Sending command
				strCommandToSend = "AT+CMGD=";
				strCommandToSend += intSMSNumber.ToString();
				strCommandToSend += "\r\n";
			
				WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strBuffer);

				//Checking for the response
				//records are not get deleted hence need to forcefully say that delete message was success
				//i.e it will not return OK. which is giving falsepositive result
				if(strBuffer.IndexOf("OK")>=0)
				{
					blnIsPerformed = true;
				}
				else
					blnIsPerformed = true;
			}
			catch (Exception exp)
			{
				objHandler.Log(exp,"CyreZo");

				//ERROR:
				throw new ZMException(50403,"Delete SMS Error Occured", exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			return blnIsPerformed;
		}
		
		/// <summary>
		/// Needs both OK and a comma in the reply; otherwise the empty SMSInfo created above is
		/// returned.
		/// </summary>
		SMSInfo ISMS.ReadSMS(int intSMSNumber)
		{
			SMSInfo objSms = new SMSInfo();
			string strCommandToSend;
			string strBuffer = "";

			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
				
				//Sending command				
				strCommandToSend = "AT+CMGR=";
				strCommandToSend += intSMSNumber.ToString();
				strCommandToSend += "\r\n";

				WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strBuffer);
				
				//Checking for the response
				if(strBuffer.IndexOf("OK")>=0 && strBuffer.IndexOf(",") >= 0)
				{
					// The PDU line is taken from the first '\n' found at or after offset 14 up to
					// the next '\n', with one character dropped for the trailing '\r', and then
					// decoded from PDU form.
					int intStartIndex=strBuffer.IndexOf("\n",14)+1;
					int intEndIndex=strBuffer.IndexOf("\n",intStartIndex)-1;
					strBuffer = strBuffer.Substring(intStartIndex,intEndIndex-intStartIndex);

					objSms = SMSInfo.ConvertFromPDU(strBuffer);
				}
			}
			catch (Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
			
				//ERROR:
				throw new SMSException(50406,"SMS Reading Error Occured",exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			return objSms;
		}

		/// <summary>
		/// A flag not supported by InternalReadAllSMS makes it throw SMSException 50406, which is
		/// wrapped again under the same code.
		/// </summary>
		SMSInfo[] ISMS.ReadAllSMS(SMSFlag intFlagType)
		{
			SMSInfo[] returnVal;

			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
				returnVal = InternalReadAllSMS(intFlagType);
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");

				//ERROR:
				throw new SMSException(50406,"SMS Reading Error Occured",exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			return returnVal;
		}

		/// <summary>
		/// Property indicating the device capabilities. PDU Mode supported or not. 
		/// </summary>
		bool ISMS.SupportsPDU
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// This method is not implemented for this device.
		/// </summary>
		/// <param name="newMessage"></param>
		/// <returns></returns>
		int ISMS.SendSMS(SMSInfo newMessage)
		{
			// Only the raw-string overload sends; this one always throws ZMException 50401.
			throw new ZMException(50401, "Not implemented.");
		}

		/// <summary>
		/// This function SendsSMS
		/// </summary>
		/// <param name="strMessage">Message to be sent</param>
		/// <returns>
		/// Reference Number
		/// </returns>
		int ISMS.SendSMS(string strMessage)
		{
			//Make sure SMS is configured.
			if(!blnSMSConfigured)
			{
				objHandler.Log(LogInfoLevel.DEBUG,"Checking for SMS Configuration...", "CyreZo");
				// Configuration runs before the lock is taken; if it fails the method returns 0
				// without sending.
				if(!InternalConfigureSMS())	//try only once! Don't try for more than once.
				{
					objHandler.Log(LogInfoLevel.DEBUG,"Unable to configure SMS, skipping sending sms...", "CyreZo");
					return 0;
				}
			}

			int returnVal = 0;			//returns reference number
			string strBuffer = "";
			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
				objHandler.Log(LogInfoLevel.DEBUG,"Sending SMS: "+strMessage, "CyreZo");
				// The message is a hex PDU string, two characters per octet, so a 40-character
				// string announces a length of 20.
				SendAddress ((strMessage.Length/2).ToString ());
				strMessage += "\n";
				// Character 26 (Ctrl-Z) ends PDU input; a write failure is only logged, leaving
				// the reply empty and the result 0.
				strMessage += (char)26;

				//Send time out is 20 secs.
				int i;

				try
				{
					WriteToPort(strMessage, 20000, ref strBuffer);
					//LOG:
					objHandler.Log(LogInfoLevel.FLOW,"Send SMS Response : "+strBuffer, "CyreZo");
				}
				catch(Exception ex)
				{
					objHandler.Log(ex, "CyreZo");
				}

				if(strBuffer.IndexOf("OK") >= 0 )
				{
					// The reference is the text between "+CMGS:" and the next '\n', trimmed;
					// "+CMGS: 12\r\n" yields 12. A non-numeric value makes int.Parse throw,
					// reported as SMSException 50404.
					i = strBuffer.IndexOf("+CMGS:",1);
					int endindex = strBuffer.IndexOf("\n",i+2);
					strBuffer = strBuffer.Substring(i+6,endindex-i-6).Trim();
					returnVal = int.Parse(strBuffer);
				}
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");

				//ERROR:
				throw new SMSException(50404,"SMS Sending Error Occured",exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			return returnVal;
		}

		#endregion

		#region IPhonebook

		/// <summary>
		/// Selects the phonebook memory named by the caller, which is inserted between quotes
		/// unchanged; true when the reply contains OK.
		/// </summary>
		bool IPhonebook.SetActiveMemory(string strMemorySettings)
		{
			bool blnIsPerformed = false;	//Returning variable
			string strValue;				//Command selecting the type of memory

			strValue = "AT+CPBS=\"";
			strValue += strMemorySettings;
			strValue += "\"\r\n";

			string strBuffer="";

			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}

				WriteToPort(strValue, TIMEOUT_VALUE,ref strBuffer);

				//Evaluating response
				if(strBuffer.IndexOf("OK") >= 0)
				{
					blnIsPerformed = true;
				}
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");

				//ERROR:
				throw new PhonebookException(50601,"Setting PhoneBook Memory Error Occured" ,exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			return blnIsPerformed;
		}
		
		/// <summary>
		/// Without OK after position 0 the result is an empty name with zero counts.
		/// </summary>
		PhonebookMemory IPhonebook.GetMemorySettings()
		{
			PhonebookMemory retVal = new PhonebookMemory("",0,0);
			string keyval,strCommandToSend,strResponse;
			int indexload,endindex;
			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}

				strResponse="";
				strCommandToSend = "AT+CPBS?\r\n";
								
				WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strResponse);
				
				if(strResponse.IndexOf("OK")>0)
				{
					// Example reply line +CPBS: "SM",12,250\r\n: the name is read between the
					// first pair of quotes, used slots between the next two commas, and total
					// slots from the last comma to '\n'. "250\r" still parses because int.Parse
					// accepts trailing whitespace.
					indexload=strResponse.IndexOf("\"",0)+1;
					endindex=strResponse.IndexOf("\"",indexload);
					keyval=strResponse.Substring(indexload,endindex-indexload);
					retVal.Memory =  keyval;
					
					indexload=strResponse.IndexOf(",",endindex)+1;
					endindex=strResponse.IndexOf(",",indexload);
					keyval=strResponse.Substring(indexload,endindex-indexload);
					retVal.UsedLocations =  int.Parse(keyval);

					indexload=strResponse.IndexOf(",",endindex)+1;
					endindex=strResponse.IndexOf("\n",indexload);
					keyval=strResponse.Substring(indexload,endindex-indexload);
					retVal.TotalLocations =  int.Parse(keyval);
				}
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");

				throw new PhonebookException(50602,"Getting PhoneBook Memory Error Occured",exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			return retVal;
		}

		/// <summary>
		/// With OK anywhere in the reply the result is true, otherwise false; a port failure
		/// becomes PhonebookException 50603.
		/// </summary>
		bool IPhonebook.DeleteEntry(int intEntryNumber)
		{
			bool blnIsPerformed = false;
			string strCommandToSend,strResponse="";

			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}

				// AT+CPBW with the index alone deletes the entry at that index.
				strCommandToSend = "AT+CPBW=";
				strCommandToSend += intEntryNumber.ToString();
				strCommandToSend += "\r\n";

				WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strResponse);

				if(strResponse.IndexOf("OK")>=0)
					blnIsPerformed = true;
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");

				throw new PhonebookException(50603,"Deleting PhoneBook Entry Error Occured",exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			return blnIsPerformed;
		}

		PhonebookCollection IPhonebook.GetEntries()
		{
			PhonebookEntry objEntry;
			PhonebookCollection retVal = new PhonebookCollection();
			string strCommandToSend,strResponse,keyval;
			string[] strLines, strFields;
			char[]  keychar;
			int indexload;
			int endindex;
			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
				keyval = "\n";
				keychar = keyval.ToCharArray();

				strResponse="";

				// Reads slots 1 to 250 of the active memory in one command.
				strCommandToSend = "AT+CPBR=1,250\r\n";
				WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strResponse);
				strLines = strResponse.Split(keychar);
				keyval=",";
				
				// The first line is the echo and the last three are the blank line, OK and the
				// empty tail. Example: two entries split into six lines, so i runs over 1 and 2.
				for(int i = 1; i < strLines.Length-3; i++)
				{
					objEntry = new PhonebookEntry(0,"",0,"");
					strResponse = strLines[i];
					strFields = strResponse.Split(keyval.ToCharArray());

					//Index follows the ": " of the response prefix
					indexload = strFields[0].IndexOf(":",0) + 2;
					endindex = strFields[0].Length - indexload;
					objEntry.Index = Int32.Parse(strFields[0].Substring(indexload,endindex));

					endindex = strFields[1].Length;
					// Each line is split on commas. The phone field "\"123\"" loses its two quotes
					// to give "123"; the name field "\"abc\"\r" loses its quotes and the '\r' to
					// give "abc"; the index is whatever follows ": ".
					objEntry.Phone = strFields[1].Substring(1,endindex-2);

					objEntry.TypeOfPhoneNumber = int.Parse(strFields[2]);

					endindex = strFields[3].Length;
					objEntry.Identifier = strFields[3].Substring(1,endindex-3);
					retVal.Add(objEntry);
				}
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
				throw new PhonebookException(50602,"Getting Phonebook Enteries Error Occured",exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Unlike the other phonebook calls this one takes no lock and catches nothing, so port
		/// errors reach the caller directly; success needs OK after position 0.
		/// </summary>
		bool IPhonebook.SaveEntry(PhonebookEntry objEntryDetails)
		{
			bool blnIsPerformed=false;
			string strCommandToSend,strResponse="";
		
			//Commandstring...
			strCommandToSend =  "AT+CPBW=";
			// The index is left empty, which asks the modem to use the first free slot. The number
			// type is left empty and the last field is an empty quoted value.
			strCommandToSend += ",\"";
			strCommandToSend += objEntryDetails.Phone.ToString();
			strCommandToSend += "\",,\"";
			strCommandToSend += objEntryDetails.Identifier.ToString();
			strCommandToSend += "\",,\"";
			strCommandToSend += "\"\r\n";

			WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strResponse);
			
			if(strResponse.IndexOf("OK")>0)
				blnIsPerformed = true;
			
			return blnIsPerformed;
		}

		#endregion

		#endregion
	
		#endregion

		#region IWirelessNetworkState

		//Return the current network state
		public NetworkStateType ActiveState
		{
			get
			{
				return m_netState;
			}
			set{m_netState = value;}
		}

		//Raising event by server...
		public event TrafficOccurredDelegate TrafficOccurred;
	
		#endregion

		#region INetworkSelection

		Network[] INetworkSelection.ScanForNetworks()
		{
			// This array is replaced once the reply has been split. A reply that cannot be read
			// throws ZMException 10403.
			Gen25Network[] retVal = new Gen25Network[20];
			string strCommandToSend;
			string strLine;
			string[] strLines;
			char[] keychar;
			int indexLoad, endIndex; 
			string strValue, strBuffer = "";

			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
				strValue = "\n";
				keychar = strValue.ToCharArray();

				strBuffer="";
				strCommandToSend = "AT+COPS=?\r\n";
				// The operator scan uses a 100-second timeout and keeps the poll thread off the
				// modem the whole time.
				WriteToPort(strCommandToSend, 100000 ,ref strBuffer);

				strLines = strBuffer.Split(keychar);
				strValue = ",";

				if(strLines.Length > 0)
				{
					retVal = new Gen25Network[Math.Max(strLines.Length - 4, 0)];
					// Lines are framed as in the phonebook read: the echo first and three trailing
					// lines dropped, so an eight-line reply gives four networks.
					for(int i = 1 ; i < strLines.Length -3; i++)
					{
						retVal[i-1] = new Gen3Network();
						strLine = strLines[i];
						
						string[] strFields = strLine.Split(strValue.ToCharArray());
					
						indexLoad = strFields[0].IndexOf(":",0)+2;
						endIndex = strFields[0].Length-indexLoad;

						// The status number after ": " selects the state: 1 Connected, 2 Roaming,
						// 3 Connecting, anything else Unknown.
						switch(int.Parse(strFields[0].Substring(indexLoad,endIndex)))
						{
							case 1:
								retVal[i-1].State=NetworkStateType.Connected;
								break;
							case 2:
								retVal[i-1].State=NetworkStateType.Roaming;
								break;
							case 3:
								retVal[i-1].State=NetworkStateType.Connecting;
								break;
							default:
								retVal[i-1].State=NetworkStateType.Unknown;
								break;
						}
						//Get Network Name
						endIndex=strFields[1].Length;
						retVal[i-1].Name = strFields[1].Substring(1,endIndex-2);

						//Get Mobile Country Name
						endIndex=strFields[3].Length;
						// The fourth field keeps its quotes: for an 8-character field, MCC is
						// characters 1 to 3 and MNC characters 4 and 5, counting from 0.
						retVal[i-1].MCC = strFields[3].Substring(1,endIndex-5);
						retVal[i-1].MNC = strFields[3].Substring(4,2);
					}
				}
			}
			catch (Exception exp)
			{
				objHandler.Log(exp, "CyreZo");

				throw new ZMException(10403,"Scanning Networks Error Occured",exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Errors are logged and give false instead of an exception; the lock flag is released
		/// either way.
		/// </summary>
		bool INetworkSelection.SelectNetwork(Network objSelectNetwork)
		{
			Gen25Network objNetworkInfo;
			bool blnIsPerformed = false;
			string strCommandToSend,strResponse;

			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
				strCommandToSend = strResponse = "";

				// With a mode that is neither Automatic nor Manual the command stays empty and is
				// still written.
				if(m_LocalNetworkSelectionMode == NetworkSelectionMode.Automatic)
					strCommandToSend = "at+cops=0\r\n";
				if(m_LocalNetworkSelectionMode == NetworkSelectionMode.Manual)
				{
					objNetworkInfo = (Gen25Network)objSelectNetwork;
					strCommandToSend = "at+cops=1,1,\"";
					strCommandToSend += objNetworkInfo.Name;
					strCommandToSend += "\"\r\n";
				}

				WriteToPort(strCommandToSend,50000,ref strResponse);
				if(strResponse.IndexOf("OK") > 0)
				{
					strResponse = "";
					// After the operator is accepted, the radio access is set with the same
					// argument InternalSwitchNetwork uses for Automatic; m_NetworkType is left
					// unchanged.
					strCommandToSend = "at$nwrat=0,2\r\n";
					WriteToPort(strCommandToSend, 50000, ref strResponse);
					if(strResponse.IndexOf("OK") > 0)
					{
						blnIsPerformed = true; 
						GetNetworkDetails();
					}
				}
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			return blnIsPerformed;
		}

		/// <summary>
		/// Property that holds the selection mode either the network selection mode is manual or automatic.
		/// </summary>
		public NetworkSelectionMode ModeOfSelection
		{
			get
			{
				return m_LocalNetworkSelectionMode;
			}
			set
			{
				m_LocalNetworkSelectionMode = value;
			}
		}

		/// <summary>
		/// Property to get the current/ selected network.
		/// </summary>
		public Network Selected
		{
			// Both branches return the same shared object, so callers see whatever the poll thread
			// last wrote into it.
			get
			{
				if(m_NetworkType == NetworkType.Gen25)
					return objLocalDetailsofNetwork;
				return objLocalDetailsofNetwork;
			}
		}

		/// <summary>
		/// This event is raised when the network is selected.
		/// </summary>
		public event StateChangedDelegate NetworkSelected;
	
		/// <summary>
		/// Returns the current active type of network.
		/// </summary>
		public NetworkType ActiveType
		{
			get
			{
				return m_NetworkType;
			}
		}

		#endregion

		#region ISwitchableNetwork

		/// <summary>
		/// Runs InternalSwitchNetwork with the poll thread held off; any exception becomes
		/// SwitchNetworkException 10802.
		/// </summary>
		bool ISwitchableNetwork.SwitchNetwork(NetworkType intNetworkType)
		{
			bool blnIsPerformed= false;			
			
			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
				blnIsPerformed = InternalSwitchNetwork(intNetworkType);
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");

				throw new SwitchNetworkException(10802,"Switching Network Error Occured",exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}

			return blnIsPerformed;
		}

		#endregion

		# region IConnection

		/// <summary>
		/// Method to connect to internet.
		/// </summary>
		/// <param name="profile">Profile holding the information to be connected with.</param>
		/// <returns>True if connection is successful</returns>
		bool IConnection.Connect(Profile profile)
		{
			// Order: write the packet context from the profile, check the profile type, report
			// authenticating, dial synchronously, fetch the IP and report connected. All of it
			// runs with the poll thread held off.
			bool blnIsPerformed;
			bool blnPathSuccess = true;
			bool blnIsGen3 = false;

			objHandler.Log(LogInfoLevel.FLOW ,"Network Name : "+objLocalDetailsofNetwork.Name +
				"Network Type : " + m_NetworkType.ToString(),"CyreZo");
			Gen25NetworkProfile objProfile = new Gen25NetworkProfile();
			Gen3NetworkProfile objProfileGen3 = new Gen3NetworkProfile();
			blnIsPerformed = false;

			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}

				// The return value is not checked; SetProfile logs its own failures, so a bad APN
				// write does not stop the dial.
				SetProfile(profile);

				try
				{
					// In Automatic mode a 3G profile is tried first; a failed cast falls back to
					// the 2.5G profile type. In the fixed modes a profile of the other type makes
					// the cast throw, which surfaces as the 10206 error.
					if(m_NetworkType == NetworkType.Automatic)
					{
						objProfileGen3 = (Gen3NetworkProfile)profile;
						blnIsGen3 = true;
					}
				}
				catch(Exception)
				{
					objProfile = (Gen25NetworkProfile)profile;
				}
				if(m_NetworkType == NetworkType.Gen3)
					objProfileGen3 = (Gen3NetworkProfile)profile;
				else if(m_NetworkType == NetworkType.Gen25)
					objProfile = (Gen25NetworkProfile)profile;
				
				//Networkstate changes
				onConnectionStateChanged (m_NetworkType,10207, "Authenticating...");

				if(blnPathSuccess)
				{
					try
					{
						this.zmProfile = profile;
						
						this.profileName = profile.Name;

						// The credentials and dial-up entry are always read through a
						// Gen25NetworkProfile cast, whatever the radio type.
						refToRASCon.ConnectSync("Novatel Wireless UMTS Modem Primary Port", ((Gen25NetworkProfile)profile).DialupInformation, ((Gen25NetworkProfile)profile).UserCredentials);
						blnIsPerformed = true;

						//Get RAS IP
						if(curConInfo.IPAddress.Length == 0)
							refToRASCon.GetConnectionInfo(ref curConInfo.IPAddress);

						//Network state changes
						onConnectionStateChanged (m_NetworkType,10202, "Network isConnected.");
						isConnected = true;
					}
					catch(ZMException zmE)
					{
						// This exception is itself caught by the outer catch and wrapped as the
						// 10206 error, so a 2.5G dial failure reaches the caller as 70206 with the
						// 70203 exception inside it.
						throw new ConnectionException((m_NetworkType==NetworkType.Gen25 ? 60000 : 70000)+10203, "Cannot make connection.", zmE);
					}
				}
			}
			catch(Exception exp)
			{
				// Error codes add 10206 to a base of 60000 for 2.5G and 70000 otherwise: 70206 or
				// 80206.
				blnPathSuccess = false;

				//Error:
				throw new ConnectionException((m_NetworkType == NetworkType.Gen25 ? 60000 : 70000)+10206,"Invalid type of profile.", exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			return blnIsPerformed;
		}

		/// <summary>
		/// Property for current connection info
		/// </summary>
		public CurrentConnectionInfo ConnectInfo
		{
			get{return curConInfo;}
		}

		/// <summary>
		/// Method to disconnect from internet.
		/// </summary>
		/// <returns>True if disconnection is successful</returns>
		bool IConnection.Disconnect()
		{
			bool blnIsPerformed = false;
			
			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}

				objHandler.Log(LogInfoLevel.FLOW ,"Disconnecting " + m_NetworkType.ToString() +"network .", "CyreZo");
				blnIsPerformed = this.InternalDisconnect();
				// InternalDisconnect's 10204 event has already cleared these, so this repeats the
				// reset.
				profileName = "";
				zmProfile = null;
			}
			catch(Exception exp)
			{
				//ERROR:
				throw new ConnectionException(
					(m_NetworkType==NetworkType.Gen25 ? 60000 : 70000)+10205, "Cannot disconnect.", exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			return blnIsPerformed;
		}

		/// <summary>
		/// Method to Abort Connection from internet.
		/// </summary>
		/// <returns>True if disconnection is successful</returns>
		bool IConnection.AbortConnection()
		{
			// Same hang-up as Disconnect; the stored profile is cleared only by the 10204 event
			// that InternalDisconnect raises.
			bool blnIsPerformed;
			
			try
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = true;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}

				blnIsPerformed = this.InternalDisconnect();
			}
			catch(Exception exp)
			{
				//ERROR:
				throw new ConnectionException(
					(m_NetworkType==NetworkType.Gen25 ? 60000 : 70000)+10205, "Cannot disconnect.", exp);
			}
			finally
			{
				try
				{
					System.Threading.Monitor.Enter(this);
					isCriticalActRunning = false;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			
			return blnIsPerformed;
		}

		#endregion

		#region Tasks from IDevice

		//Method to get SIM Status.
		private bool GetSimStatus()
		{
			// The tests run in order and the first match wins. Error text or an empty reply means
			// absent; "SIM PIN", which also matches PIN2 prompts, sets PIN; "PUK" sets PIN and
			// PUK; "READY" clears both; any other reply means absent. SIM_READY is never touched
			// here.
			bool blnIsPerformed = false;
			try
			{
				//Commands
				string strCommandToSend = "AT+CPIN?\r\n";
				string strResponse="";
				WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strResponse);
				
				//LOG:
				objHandler.Log(LogInfoLevel.FLOW,"SIM Status : "+strResponse,"CyreZo");

				if(strResponse.ToLower().IndexOf("sim failure") >= 0 || strResponse.Trim() == "" || strResponse.ToLower().IndexOf("error") >= 0)
				{
					objSIMState.setStatus(SIMStateType.SIM_ABSENT,true);
					objSIMState.setStatus(SIMStateType.SIM_INSERTED, false);
					objSIMState.setStatus(SIMStateType.SIM_NEEDS_PIN, false);
					objSIMState.setStatus(SIMStateType.SIM_NEEDS_PUK, false);
				}
				else if(strResponse.IndexOf("SIM PIN") >= 0)
				{
					// An error reply that also mentions PIN is already handled as absent by the
					// case-insensitive error test above.
					objSIMState.setStatus(SIMStateType.SIM_INSERTED, true);
					objSIMState.setStatus(SIMStateType.SIM_NEEDS_PIN, true);
					objSIMState.setStatus(SIMStateType.SIM_NEEDS_PUK, false);
					objSIMState.setStatus(SIMStateType.SIM_ABSENT, false);
				}
				else if(strResponse.IndexOf("PUK") >= 0)
				{
					objSIMState.setStatus(SIMStateType.SIM_INSERTED, true);
					objSIMState.setStatus(SIMStateType.SIM_NEEDS_PIN, true);
					objSIMState.setStatus(SIMStateType.SIM_NEEDS_PUK, true);
					objSIMState.setStatus(SIMStateType.SIM_ABSENT, false);
				}
				else if(strResponse.IndexOf("READY") >= 0)
				{
					objSIMState.setStatus(SIMStateType.SIM_INSERTED, true);
					objSIMState.setStatus(SIMStateType.SIM_NEEDS_PIN, false);
					objSIMState.setStatus(SIMStateType.SIM_NEEDS_PUK, false);
					objSIMState.setStatus(SIMStateType.SIM_ABSENT, false);

					// AT+CMEE=1 turns on numeric +CME ERROR results; its reply is not checked.
					strResponse = "";
					//Enabling CMEE
					WriteToPort("AT+CMEE=1\r\n", TIMEOUT_VALUE,ref strResponse);
				}
				else
				{
					objSIMState.setStatus(SIMStateType.SIM_ABSENT,true);
					objSIMState.setStatus(SIMStateType.SIM_INSERTED, false);
					objSIMState.setStatus(SIMStateType.SIM_NEEDS_PIN, false);
					objSIMState.setStatus(SIMStateType.SIM_NEEDS_PUK, false);
				}

				blnIsPerformed = true;
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");

				objSIMState.setStatus(SIMStateType.SIM_INSERTED,false);
				objSIMState.setStatus(SIMStateType.SIM_ABSENT,true);
				
				//ERROR:
				throw new SIMException(50202,"Sim Initialization Error Occured", exp);
			}
			return blnIsPerformed;
		}
		#endregion

		#region SMS
		#region tasksofISMS
		//Method to Set the SMS Mode to PDU.
		private bool SetSMSMode()
		{
			// AT+CMGF=0 puts the message interface into PDU mode, which ReadSMS,
			// InternalReadAllSMS and SendSMS depend on.
			bool blnIsPerformed = false;
			string strResponse = "";
			try
			{
				//Sending command
				WriteToPort("AT+CMGF=0\r\n", TIMEOUT_VALUE,ref strResponse);
			
				//Checking the response
				if(strResponse.IndexOf("OK") >= 0)
					blnIsPerformed = true;
				else
					blnIsPerformed = false;

			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
				throw new SMSException(50402,"Setting SMS Mode Error Occured",exp);
			}
			return blnIsPerformed;
		}

		//Method to Set the SMS location to SM
		private bool SetMsgStore()
		{ 
			bool blnIsPerformed = false;
			string strCommandToSend;
			string strResponse = "";
			try
			{
				// Selects SIM storage for the list, read and delete commands; true when OK
				// appears.
				strCommandToSend = "AT+CPMS=\"SM\"\r\n";
			
				WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strResponse);
			
				//Checking response
				if(strResponse.IndexOf("OK") >= 0)
					blnIsPerformed = true;
				else
					blnIsPerformed = false;
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
				throw new SMSException(50402,"Set MSG STORE ERROR OCCURRED",exp);
			}
			return blnIsPerformed;
		}

		//Method to get New messages
		private void GetNewMessages()
		{
			// Called by the poll thread; SMS is configured on first use, and a failure ends the
			// step quietly until the next round.
			try
			{
				//If sms is not configured, then quit
				if(!blnSMSConfigured)
					if(!InternalConfigureSMS())
						return;
				
				//Otherwise, retreive info.
				SMSInfo[] objNewMessages = InternalReadAllSMS(SMSFlag.NEW_MESSAGES);
				// The event fires only for 1 to 999 messages; a null result, meaning no messages
				// or no OK, raises nothing.
				if(objNewMessages != null && objNewMessages.Length > 0 && objNewMessages.Length < 1000)
					onSMSArrived(m_NetworkType, objNewMessages);
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
			}
		}

		//Method to get the service center number
		private string GetServiceCenterNumber()
		{
			// The number is the text between the first two quotes of the reply: +CSCA: "+123",145
			// gives "+123". A reply without quotes makes Substring throw, reported as SMSException
			// 50402.
			string retVal="";
			string strResponse="";

			try
			{
				WriteToPort("AT+CSCA?\r\n", TIMEOUT_VALUE,ref strResponse);
				int indexload=strResponse.IndexOf("\"",0);
				int endindex=strResponse.IndexOf("\"",indexload+1);
				retVal = strResponse.Substring(indexload+1,endindex-indexload-1);
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
				throw new SMSException(50402,"Getting Service Center Number Error Occured",exp);
			}

			return retVal;
		}

		//Method to Send the Sms Address
		private void SendAddress(string strLength)
		{
			// Announces the PDU length for SMS sending. SendSMS writes the PDU next without
			// waiting for anything else from this step.
			string strCommandToSend;
			string strBuffer = "";
			
			//commandstring
			strCommandToSend = "AT+CMGS=";
			strCommandToSend += strLength;
			strCommandToSend += "\r\n";

			//LOG:
			objHandler.Log(LogInfoLevel.FLOW,"SMS length in PDU mode : "+strLength, "CyreZo");


			// The reply is logged and not otherwise inspected.
			WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strBuffer);
			//LOG:
			objHandler.Log(LogInfoLevel.FLOW,"Response of SMS(pdu mode) after sending : "+strBuffer, "CyreZo");

		}
		
		//Method to Configure SMS
		private bool InternalConfigureSMS()
		{
			// Store first, then PDU mode; the first failure returns false and leaves
			// blnSMSConfigured as it was.
			bool blnIsPerformed = false;
			
			blnIsPerformed = SetMsgStore();
			if(!blnIsPerformed)
				return blnIsPerformed;

			blnIsPerformed = SetSMSMode();
			if(!blnIsPerformed)
				return blnIsPerformed;

			blnSMSConfigured = blnIsPerformed;
			return blnIsPerformed;
		}
		
		//Method to Read sms - Internal Function
		private SMSInfo[] InternalReadAllSMS(SMSFlag intFlagType)
		{
			// Returns null for no messages or a reply without OK after position 0; every failure,
			// including an unsupported flag, is logged and raised as SMSException 50406.
			SMSInfo[] retVal;
			
			try
			{
				retVal = new SMSInfo[255];
				string strBuffer = "";
				string strCommandToSend;
				int intPDULength;
				string[] objsAllSms;
				string strValue = "\n";
				
				// Flags map to list status values: ALL_SENT to 4, ALL_UNREAD to 1 and NEW_MESSAGES
				// to 0; any other flag throws.
				switch(intFlagType)
				{
					case SMSFlag.ALL_SENT:
					{
						strCommandToSend = "AT+CMGL=4\r\n";
						break;
					}

					case SMSFlag.ALL_UNREAD:
					{
						strCommandToSend = "AT+CMGL=1\r\n";
						break;
					}

					case SMSFlag.NEW_MESSAGES:
					{
						strCommandToSend = "AT+CMGL=0\r\n";
						break;
					}

					default:
					{
						retVal = null;
						throw new SMSException(50406,"Not Supported", null);
					}
				}

				WriteToPort(strCommandToSend, 10000,ref strBuffer);
				
				if(strBuffer.IndexOf("OK") > 0)
				{
					objsAllSms = strBuffer.Split(strValue.ToCharArray());

					if(objsAllSms.Length > 3)
					{
						// Each message takes a header line and a PDU line between the echo line
						// and the three trailing lines. Example: two messages give eight lines, an
						// array of (8 - 4) / 2 = 2, and PDU lines at positions 2 and 4.
						retVal = new SMSInfo[((objsAllSms.Length - 4) / 2)];
						int c = 0;
						
						//Every second line after the header holds a PDU
						for(int i = 2; i < objsAllSms.Length - 3; i+=2)
						{
							intPDULength = objsAllSms[i].Length - 1;
							strBuffer = objsAllSms[i].Substring(0, intPDULength);
							// Since i equals 2 + 2c, the slot i-2-c is simply c, so messages fill
							// the array in order; each PDU line loses its trailing '\r' before
							// decoding.
							retVal[i-2-c] = SMSInfo.ConvertFromPDU(strBuffer);
							c++;
						}
						if(c == 0)
							retVal = null;
					}
					else
						retVal = null;
				}
				else
				{
					retVal = null;
				}
			}
			catch(Exception exp)
			{
				retVal = null;
				objHandler.Log(exp, "CyreZo");
				throw new SMSException(50406,"SMS Reading Error Occured",exp);
			}
			return retVal;
		}

		//Method to Set SMS Settings
		private bool SetSMSSettings(SMSSettings objSettings)
		{
			// Example: no delivery report, validity 167 and message class 1 build
			// "AT+CSMP=17,167,0,241\r\n".
			bool blnIsPerformed = false;
			string strCommandToSend;
			string strResponse = "";
			
			try
			{
				//Commandstring
				if(objSettings.RequestSMSDelivery)//set the Report Phone to PC or Module 
					strCommandToSend = "AT+CSMP=49,"; //PC
				else
					strCommandToSend = "AT+CSMP=17,"; //Module
				strCommandToSend += objSettings.ValidityPeriod.ToString();

				// A message class outside 0 to 3 appends nothing, leaving the command with only
				// the first two values.
				switch(objSettings.MessageClass)
				{
					case 0:
						strCommandToSend += ",0,240";
						break;

					case 1:
						strCommandToSend += ",0,241";
						break;
					case 2:
						strCommandToSend += ",0,242";
						break;
					case 3:
						strCommandToSend += ",0,243";
						break;
				}

				strCommandToSend += "\r\n";

				WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strResponse);
			
				if(strResponse.IndexOf("OK") > 0)
				{
					// Reached only when the parameter command got OK after position 0. The service
					// centre write is sent, but its reply does not change the result.
					strCommandToSend = "AT+CSCA=\"";
					strCommandToSend += objSettings.ServiceCentreNo;
					strCommandToSend += "\"\r\n";
					strResponse="";
					WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strResponse);

					blnIsPerformed = true;
				}
				else
					blnIsPerformed = false;
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
				
				//ERROR:
				throw new SMSException(50000, "Setting SMS Settings Error Occured" , exp);
			}

			return blnIsPerformed;
		}
		#endregion

		#endregion

		#region tasksofINetworkSwitch

		private bool InternalSwitchNetwork(NetworkType intNetworkType)
		{
			// Takes no lock of its own. OpenDevice and SwitchNetwork call it with the poll thread
			// held off, and the poll thread calls it itself from GetNetworkTypeAndState.
			bool blnIsPerformed = false;
			int code = 0;
			string strCommandToSend;
			string strResponse = "";

			blnAutomaticMode = false;
			strCommandToSend = "at$nwrat=";
				
			// Automatic, Gen25 and Gen3 pick the arguments "0,2", "1,2" and "2,2". Any other type
			// sends the command with no argument and reports 10803 only if the modem still answers
			// OK.
			if(intNetworkType == NetworkType.Automatic)
			{
				strCommandToSend += "0,2\r\n";
				blnAutomaticMode = true;
				code = 10803;
			}

			if(intNetworkType == NetworkType.Gen25)
				{
					strCommandToSend += "1,2\r\n";
					code = 10803;
				}

			if(intNetworkType == NetworkType.Gen3)
				{
					strCommandToSend += "2,2\r\n";
					code = 10803;
				}

			WriteToPort(strCommandToSend, TIMEOUT_VALUE, ref strResponse);
			
			if(strResponse.IndexOf("OK") >= 0)
			{
				blnIsPerformed = true;
				// The type and event change only when the modem accepted the command and the type
				// really differs; a repeat switch to the current type raises nothing.
				if(m_NetworkType != intNetworkType)
				{
					//LOG:
					objHandler.Log(LogInfoLevel.FLOW, "Network type before switching " + m_NetworkType.ToString() +
						" New value = " + intNetworkType.ToString(), "CyreZo");

					m_NetworkType = intNetworkType;
					onNetworkSwitched(m_NetworkType , code,"Network switched.");
				}
				//LOG:
				objHandler.Log(LogInfoLevel.DEBUG ,"Registering GSM...", "CyreZo");
				strResponse = "";
				// Registration reporting is enabled for circuit and packet domains after every
				// accepted switch; both replies are only logged.
				strCommandToSend = "at+creg=1\r\n";
				WriteToPort(strCommandToSend, TIMEOUT_VALUE, ref strResponse);
				objHandler.Log(LogInfoLevel.FLOW ,"GSM Registration response: " + strResponse, "CyreZo");

				//LOG:
				objHandler.Log(LogInfoLevel.DEBUG ,"Registration GPRS/UMTS...", "CyreZo");
				strResponse = "";
				strCommandToSend = "at+cgreg=1\r\n";
				WriteToPort(strCommandToSend, TIMEOUT_VALUE, ref strResponse);
				objHandler.Log(LogInfoLevel.FLOW ,"GPRS/UMTS Registration response: " + strResponse, "CyreZo");
			}
			return blnIsPerformed;
		}
		#endregion

		#region tasksofINetworkState

		//Reads the signal strength from the modem and raises the event on change.
		private void GetSignalStrength()
		{
			// A failed native call leaves -1, which maps to NoSignal; values outside -1 to 5 also
			// stay NoSignal.
			SignalStrengthType enNewRssi = SignalStrengthType.NoSignal;
			int intRssi = -1;

			try
			{
				intRssi = GetRssi();
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
			}

			switch(intRssi)
			{
				case -1:
				case 0:
					enNewRssi = SignalStrengthType.NoSignal;
					break;
				case 1:
					enNewRssi = SignalStrengthType.VeryLow;
					break;
				case 2:
					enNewRssi = SignalStrengthType.Low;
					break;
				case 3:
					enNewRssi = SignalStrengthType.Medium;
					break;
				case 4:
					enNewRssi = SignalStrengthType.High;
					break;
				case 5:
					enNewRssi = SignalStrengthType.Excellent;
					break;
			}

			// GetNetworkDetails resets the level to NoSignal when the operator changes, so the
			// next reading above zero raises the event again.
			if(objLocalDetailsofNetwork.SignalStrength != enNewRssi)
			{
				objLocalDetailsofNetwork.SignalStrength = enNewRssi;
				onSignalStrengthChanged(m_NetworkType, enNewRssi);
			}
		}

		//Reads the current operator and raises NetworkSelected when it changes.
		private void GetNetworkDetails()
		{
			// Returns at once when polling is paused, which also applies when SelectNetwork calls
			// it.
			try
			{
				string strNetworkName;
				string strMCC = "";
				string strMNC = "";
				int indexload, endindex;
				string strCommandToSend;
				string strResponse = "";

				if(!continueThread)
					return;

				strCommandToSend = "at+cops?\r\n";
				WriteToPort(strCommandToSend, TIMEOUT_VALUE, ref strResponse);
				objHandler.Log(LogInfoLevel.FLOW, "Retrieve network list: " + strResponse, "CyreZo");

				if(strResponse.IndexOf("OK") >= 0 && strResponse.IndexOf("\"", 0) > -1)
				{
					// The name is everything between the first and the last quote of the reply:
					// +COPS: 0,0,"Op" gives "Op".
					indexload = strResponse.IndexOf("\"", 0);
					endindex = strResponse.LastIndexOf("\"");
					strNetworkName = strResponse.Substring(indexload + 1, endindex - indexload - 1);

					objHandler.Log(LogInfoLevel.FLOW, "Current network type : " + m_NetworkType.ToString(), "CyreZo");
					objHandler.Log(LogInfoLevel.FLOW, "Current network name : " + strNetworkName, "CyreZo");

					// An empty name is replaced only in 3G mode; in other modes it stays empty,
					// and the test below then skips the update.
					if(strNetworkName.Trim().Length == 0)
					{
						objHandler.Log(LogInfoLevel.FLOW, "Empty UMTS network name, replacing it with 3G...", "CyreZo");
						if(m_NetworkType == NetworkType.Gen3)
							strNetworkName = "3G";
					}

					// The stored network object is updated only when at least one NetworkSelected
					// handler exists, and only for the Gen25 and Gen3 types; MCC and MNC are set
					// to empty strings.
					if(strNetworkName.Trim().Length > 0 && strNetworkName.Trim() != "" 
						&& !strNetworkName.Equals(objLocalDetailsofNetwork.Name) && NetworkSelected != null)
					{
						System.Delegate[] targets;
						if(m_NetworkType == NetworkType.Gen25)
						{
							objHandler.Log(LogInfoLevel.FLOW, "Attached with GPRS network.", "CyreZo");
							objLocalDetailsofNetwork.TypeOfNetwork = NetworkType.Gen25;
							objLocalDetailsofNetwork.MNC = strMNC;
							objLocalDetailsofNetwork.MCC = strMCC;
							objLocalDetailsofNetwork.Name = strNetworkName;
							objLocalDetailsofNetwork.SignalStrength = SignalStrengthType.NoSignal;

							targets = NetworkSelected.GetInvocationList();
							// With one handler the delegate is started directly; with several,
							// only the first in the invocation list is called.
							if(targets.Length == 1)
								NetworkSelected.BeginInvoke(NetworkType.Gen25, 10402, " Network name :" + objLocalDetailsofNetwork.Name, null, null);
							else if(targets.Length > 1)
								((StateChangedDelegate)targets[0]).BeginInvoke(NetworkType.Gen25, 10402, " Network name " + objLocalDetailsofNetwork.Name, null, null);
						}
						else if(m_NetworkType == NetworkType.Gen3)
						{
							objHandler.Log(LogInfoLevel.FLOW, "Attached with UMTS network.", "CyreZo");
							objLocalDetailsofNetwork.TypeOfNetwork = NetworkType.Gen3;
							objLocalDetailsofNetwork.MNC = strMNC;
							objLocalDetailsofNetwork.MCC = strMCC;
							objLocalDetailsofNetwork.Name = strNetworkName;
							objLocalDetailsofNetwork.SignalStrength = SignalStrengthType.NoSignal;

							targets = NetworkSelected.GetInvocationList();
							if(targets.Length == 1)
								NetworkSelected.BeginInvoke(NetworkType.Gen3, 10402, " Network name:" + objLocalDetailsofNetwork.Name, null, null);
							else if(targets.Length > 1)
								((StateChangedDelegate)targets[0]).BeginInvoke(NetworkType.Gen3, 10402, " Network name :" + objLocalDetailsofNetwork.Name, null, null);
						}
					}
				}
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
			}
		}

		//Reads the radio access technology and updates network type and state.
		private void GetNetworkTypeAndState()
		{
			// Reads the radio access state, moves the radio mode after it through
			// InternalSwitchNetwork, and records and reports the network state. Failures, such as
			// an unparsable digit, are logged and leave everything unchanged.
			NetworkStateType newState;
			NetworkType newType;
			string strCommandToSend, strResponse;
			int indexload;

			try
			{
				newType = m_NetworkType;
				strResponse = "";
				strCommandToSend = "at$nwrat?\r\n";
				WriteToPort(strCommandToSend, TIMEOUT_VALUE, ref strResponse);

				if(strResponse.IndexOf("OK") > 0)
				{
					// Only the single character after the last comma is read, so a reply ending
					// ",5" gives 5, which maps to Gen25 and Connected.
					indexload = strResponse.LastIndexOf(",") + 1;
					strResponse = strResponse.Substring(indexload, 1).Trim();

					// 0 means Searching with NoService; 1 to 3 Connected on Gen3; 4 to 6 Connected
					// on Gen25; other digits Connected with the type unchanged.
					switch(int.Parse(strResponse))
					{
						case 0:
							newState = NetworkStateType.Searching;
							newType = NetworkType.NoService;
							break;
						case 1:
						case 2:
						case 3:
							newState = NetworkStateType.Connected;
							newType = NetworkType.Gen3;
							break;
						case 4:
						case 5:
						case 6:
							newState = NetworkStateType.Connected;
							newType = NetworkType.Gen25;
							break;
						default:
							newState = NetworkStateType.Connected;
							break;
					}

					// The mode is changed only while a NetworkSwitched handler exists; NoService
					// is answered with a switch to Automatic.
					if(m_NetworkType != newType && NetworkSwitched != null)
					{
						objHandler.Log(LogInfoLevel.FLOW, "Stwitching... " + m_NetworkType.ToString() + " to " + newType.ToString(), "CyreZo");
						if(newType == NetworkType.Gen25)
							InternalSwitchNetwork(NetworkType.Gen25);
						else if(newType == NetworkType.Gen3)
							InternalSwitchNetwork(NetworkType.Gen3);
						else
						{
							objHandler.Log(LogInfoLevel.FLOW, "Internal Network Switching with AUTO", "CyreZo");
							InternalSwitchNetwork(NetworkType.Automatic);
						}
					}

					// The state is stored only when a NetworkStateChanged handler exists. A
					// Searching state under NoService (digit 0) is stored but raises no event,
					// since only Gen25 and Gen3 are reported.
					if(m_netState != newState && NetworkStateChanged != null)
					{
						objLocalDetailsofNetwork.State = newState;
						m_netState = newState;

						if(newType == NetworkType.Gen25)
						{
							if(newState == NetworkStateType.Connected)
								onNetworkStateChanged(NetworkType.Gen25, 10602, "Network available.", newState);
							else if(newState == NetworkStateType.Disabled || newState == NetworkStateType.Searching)
								onNetworkStateChanged(NetworkType.Gen25, 10603, "Network unavailable.", newState);
						}
						else if(newType == NetworkType.Gen3)
						{
							if(newState == NetworkStateType.Connected || newState == NetworkStateType.Searching)
								onNetworkStateChanged(NetworkType.Gen3, 10602, "Network Available.", newState);
							else if(newState == NetworkStateType.Disabled)
								onNetworkStateChanged(NetworkType.Gen3, 10603, "Network unavailable.", newState);
						}
					}
				}
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
			}
		}

		#endregion

		#region tasksofIConnection

		private bool SetProfile(Profile profile)
		{
			// Writes packet context 1 of type "IP" with the profile's APN and two compression
			// digits. Errors are logged and give false, which Connect does not check.
			bool blnIsPerformed = false;
			
			try
			{
				string strCommandToSend;
				string strResponse = "";

				// The profile is cast by the current radio type; Automatic and NoService use the
				// Gen25 profile type.
				strCommandToSend = "AT+CGDCONT=1,\"IP\",\"";
				if(m_NetworkType == NetworkType.Gen3)
					strCommandToSend += ((Gen3NetworkProfile)profile).NetworkInformation.APN;
				else
					strCommandToSend += ((Gen25NetworkProfile)profile).NetworkInformation.APN;
				
				strCommandToSend += "\",,";

				// A false compression flag writes 1 and a true one writes 0. Example: APN
				// "internet" with both flags false gives AT+CGDCONT=1,"IP","internet",,1,1.
				if(m_NetworkType == NetworkType.Gen3)
					if(!((Gen3NetworkProfile)profile).NetworkInformation.DataCompression)
						strCommandToSend += "1,";
					else
						strCommandToSend += "0,";
				else
					if(!((Gen25NetworkProfile)profile).NetworkInformation.DataCompression)
						strCommandToSend += "1,";
					else
						strCommandToSend += "0,";


				if(m_NetworkType == NetworkType.Gen3)
					if(!((Gen3NetworkProfile)profile).NetworkInformation.HeaderCompression)
						strCommandToSend += "1";
					else
						strCommandToSend += "0";
				else
					if(!((Gen25NetworkProfile)profile).NetworkInformation.HeaderCompression)
						strCommandToSend += "1";
					else
						strCommandToSend += "0";
				
				strCommandToSend += "\r\n";

				WriteToPort(strCommandToSend, TIMEOUT_VALUE,ref strResponse);
			
				//Checking the response
				if(strResponse.IndexOf("OK")>=0)
					blnIsPerformed = true;
				else
					blnIsPerformed = false;
			}
			catch(Exception exp)
			{
				objHandler.Log(exp, "CyreZo");
			}

			return blnIsPerformed;
		}

		private bool InternalDisconnect()
		{
			// The hang-up is requested with false and counted as done; the 10204 event runs before
			// isConnected is cleared, so handlers still see the old value.
			bool blnIsPerformed = false;
			
			if(refToRASCon != null)
			{
				refToRASCon.Disconnect(false);
				//Set the variable and send the result
				blnIsPerformed = true;
				curConInfo.IPAddress = "";

				//Network state changes
				onConnectionStateChanged(m_NetworkType,10204, "Network disconnected.");
				isConnected = false;
			}
			else
			{
				// Without a connection object the code is 60000 or 70000 plus 10203, chosen by the
				// radio type.
				throw new ZMException((m_NetworkType==NetworkType.Gen25 ? 60000 : 
					70000)+10203, "Invalid connection reference.");
			}

			return blnIsPerformed;
		}
		#endregion

		#region Dial And Hang Up
		/// <summary>
		/// Forwards dial-up traffic counts with the current radio type, not the type reported by
		/// the connection.
		/// </summary>
		private void refToRASCon_TrafficOccurred(NetworkType networkType, int sentbytes, int recdbytes)
		{
			if(TrafficOccurred != null)
			{
				if(curConInfo.IPAddress.Length == 0 || curConInfo.IPAddress == "0.0.0.0")
					//Get RAS IP
					refToRASCon.GetConnectionInfo(ref curConInfo.IPAddress);

				System.Delegate[] targets = TrafficOccurred.GetInvocationList();
				// Handlers run asynchronously; with several subscribers only the first in the
				// invocation list receives the counts.
				if(targets.Length == 1)
					TrafficOccurred.BeginInvoke(m_NetworkType, 
												sentbytes, 
												recdbytes,
												null, null);
				else if(targets.Length > 1)
					((TrafficOccurredDelegate)targets[0]).BeginInvoke(m_NetworkType,
													sentbytes, 
													recdbytes,
													null, null);
			}
		}
		#endregion
	}
}
