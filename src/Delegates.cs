namespace CyreZo
{
	/// <summary>
	/// Raised when a device, SIM, connection or network changes its state.
	/// </summary>
	public delegate void StateChangedDelegate(NetworkType curNetType, int code, string message);

	/// <summary>
	/// Raised when the state of the network changes.
	/// </summary>
	public delegate void NetworkStateChangedDelegate(NetworkType curNetType, int code, string message, NetworkStateType newState);

	/// <summary>
	/// Raised when the level of the signal changes.
	/// </summary>
	public delegate void SignalStrengthDelegate(NetworkType curNetType, SignalStrengthType newStrength);

	/// <summary>
	/// Raised when new short messages have arrived.
	/// </summary>
	public delegate void SMSArrivedDelegate(NetworkType curNetType, SMSInfo[] messages);

	/// <summary>
	/// Raised while connected with the bytes sent and received.
	/// </summary>
	public delegate void TrafficOccurredDelegate(NetworkType curNetType, int sentbytes, int recdbytes);
}
