namespace CyreZo
{
	/// <summary>
	/// SIM security: PIN and PUK.
	/// </summary>
	public interface ISIM
	{
		event StateChangedDelegate SIMSecurityEventOccurred;
		SIMStateTypes SIMStatus { get; set; }
		bool EnableCredentials(bool blnEnabled, string strPinValue);
		bool ChangeCredentials(string strCurrentPin, string strNewPin);
		bool EnterCredentials(string strCurrentPINPUK, string strNewPin);
	}

	/// <summary>
	/// Sending, reading and deleting short messages.
	/// </summary>
	public interface ISMS
	{
		event SMSArrivedDelegate SMSArrived;
		SMSSettings Settings { get; set; }
		bool SupportsPDU { get; }
		bool ConfigureSMS();
		bool DeleteAllSMS(int intSMSNumber, SMSFlag intFlagType);
		bool DeleteSMS(int intSMSNumber);
		SMSInfo ReadSMS(int intSMSNumber);
		SMSInfo[] ReadAllSMS(SMSFlag intFlagType);
		int SendSMS(SMSInfo newMessage);
		int SendSMS(string strMessage);
	}

	/// <summary>
	/// The phonebook of the SIM or the device.
	/// </summary>
	public interface IPhonebook
	{
		bool SetActiveMemory(string strMemorySettings);
		PhonebookMemory GetMemorySettings();
		bool DeleteEntry(int intEntryNumber);
		PhonebookCollection GetEntries();
		bool SaveEntry(PhonebookEntry objEntryDetails);
	}

	/// <summary>
	/// State and traffic of a wireless network.
	/// </summary>
	public interface IWirelessNetworkState
	{
		event TrafficOccurredDelegate TrafficOccurred;
		NetworkStateType ActiveState { get; set; }
	}

	/// <summary>
	/// Changes of the network: its type, state and signal.
	/// </summary>
	public interface INetworkState
	{
		event StateChangedDelegate NetworkSwitched;
		event NetworkStateChangedDelegate NetworkStateChanged;
		event SignalStrengthDelegate SignalStrengthChanged;
	}

	/// <summary>
	/// Switching between the types of network.
	/// </summary>
	public interface ISwitchableNetwork
	{
		bool SwitchNetwork(NetworkType intNetworkType);
	}

	/// <summary>
	/// Scanning for networks and selecting one.
	/// </summary>
	public interface INetworkSelection
	{
		event StateChangedDelegate NetworkSelected;
		NetworkSelectionMode ModeOfSelection { get; set; }
		Network Selected { get; }
		NetworkType ActiveType { get; }
		Network[] ScanForNetworks();
		bool SelectNetwork(Network objSelectNetwork);
	}

	/// <summary>
	/// The data connection to the internet.
	/// </summary>
	public interface IConnection
	{
		event StateChangedDelegate ConnectionStateChanged;
		CurrentConnectionInfo ConnectInfo { get; }
		bool Connect(Profile profile);
		bool Disconnect();
		bool AbortConnection();
	}
}
