namespace CyreZo
{
	/// <summary>
	/// Type of the network that the device works on.
	/// </summary>
	public enum NetworkType
	{
		Automatic,
		Gen25,
		Gen3,
		NoService
	}

	/// <summary>
	/// State of a network. Unknown is the default, before anything has been read.
	/// </summary>
	public enum NetworkStateType
	{
		Unknown,
		Connected,
		Roaming,
		Connecting,
		Searching,
		Disabled
	}

	/// <summary>
	/// How the network is selected.
	/// </summary>
	public enum NetworkSelectionMode
	{
		Automatic,
		Manual
	}

	/// <summary>
	/// Level of the signal.
	/// </summary>
	public enum SignalStrengthType
	{
		NoSignal,
		VeryLow,
		Low,
		Medium,
		High,
		Excellent
	}

	/// <summary>
	/// Which short messages an operation takes.
	/// </summary>
	public enum SMSFlag
	{
		ALL,
		ALL_UNREAD,
		ALL_READ,
		ALL_UNSENT,
		ALL_SENT,
		NEW_MESSAGES
	}

	/// <summary>
	/// The states of a SIM, each kept in SIMStateTypes.
	/// </summary>
	public enum SIMStateType
	{
		SIM_INSERTED,
		SIM_ABSENT,
		SIM_READY,
		SIM_NEEDS_PIN,
		SIM_NEEDS_PUK,
		SIM_BLOCKED
	}
}
