namespace CyreZo
{
	/// <summary>
	/// A connection profile, known by its name.
	/// </summary>
	public class Profile
	{
		private string m_strName = "";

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
	}

	/// <summary>
	/// The packet data settings of a profile.
	/// </summary>
	public class NetworkInformation
	{
		public string APN = "";
		public bool DataCompression;
		public bool HeaderCompression;
	}

	/// <summary>
	/// What to dial.
	/// </summary>
	public class DialupInformation
	{
		public string PhoneNumber = "";
	}

	/// <summary>
	/// Who logs on.
	/// </summary>
	public class UserCredentials
	{
		public string UserName = "";
		public string Password = "";
	}

	/// <summary>
	/// A profile for a GSM/GPRS network.
	/// </summary>
	public class Gen25NetworkProfile : Profile
	{
		private NetworkInformation m_objNetworkInformation = new NetworkInformation();
		private DialupInformation m_objDialupInformation = new DialupInformation();
		private UserCredentials m_objUserCredentials = new UserCredentials();

		public NetworkInformation NetworkInformation
		{
			get
			{
				return m_objNetworkInformation;
			}
			set
			{
				m_objNetworkInformation = value;
			}
		}

		public DialupInformation DialupInformation
		{
			get
			{
				return m_objDialupInformation;
			}
			set
			{
				m_objDialupInformation = value;
			}
		}

		public UserCredentials UserCredentials
		{
			get
			{
				return m_objUserCredentials;
			}
			set
			{
				m_objUserCredentials = value;
			}
		}
	}

	/// <summary>
	/// A profile for a UMTS network.
	/// </summary>
	public class Gen3NetworkProfile : Gen25NetworkProfile
	{
	}
}
