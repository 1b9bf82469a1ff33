namespace CyreZo
{
	/// <summary>
	/// A network that the device can see.
	/// </summary>
	public class Network
	{
		private NetworkStateType m_enState;

		public NetworkStateType State
		{
			get
			{
				return m_enState;
			}
			set
			{
				m_enState = value;
			}
		}
	}

	/// <summary>
	/// A GSM/GPRS network: its operator and the signal.
	/// </summary>
	public class Gen25Network : Network
	{
		private string m_strName = "";
		private string m_strMCC = "";	//Mobile country code
		private string m_strMNC = "";	//Mobile network code
		private NetworkType m_enTypeOfNetwork = NetworkType.Gen25;
		private SignalStrengthType m_enSignalStrength;

		public string Name
		{
			get
			{
				return m_strName;
			}
			set
			{
				m_strName = value;
			}
		}

		public string MCC
		{
			get
			{
				return m_strMCC;
			}
			set
			{
				m_strMCC = value;
			}
		}

		public string MNC
		{
			get
			{
				return m_strMNC;
			}
			set
			{
				m_strMNC = value;
			}
		}

		public NetworkType TypeOfNetwork
		{
			get
			{
				return m_enTypeOfNetwork;
			}
			set
			{
				m_enTypeOfNetwork = value;
			}
		}

		public SignalStrengthType SignalStrength
		{
			get
			{
				return m_enSignalStrength;
			}
			set
			{
				m_enSignalStrength = value;
			}
		}
	}

	/// <summary>
	/// A UMTS network.
	/// </summary>
	public class Gen3Network : Gen25Network
	{
		public Gen3Network()
		{
			TypeOfNetwork = NetworkType.Gen3;
		}
	}

	/// <summary>
	/// What is known of the live connection.
	/// </summary>
	public class CurrentConnectionInfo
	{
		public string IPAddress = "";
	}
}
