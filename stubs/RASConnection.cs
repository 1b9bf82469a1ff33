// Stand-in for Windows dial-up networking (RAS), which this machine does not have. The link that
// it "dials" is this machine's loopback interface: its address and its byte counters stand for
// those of the dial-up connection.
namespace CyreZo
{
	using System;
	using System.Net.NetworkInformation;
	using System.Net.Sockets;
	using System.Threading;

	/// <summary>
	/// A dial-up connection through a RAS phonebook entry.
	/// </summary>
	public class RASConnection : IDisposable
	{
		#region Variable Declarations

		private string m_strEntryName;
		private NetworkInterface m_objLink;		//Set while the link is up
		private long m_lngSentAtStart;
		private long m_lngReceivedAtStart;
		private Timer m_tmrTraffic;

		#endregion

		/// <summary>
		/// Raised about once a second while the link is up, with the bytes sent and received since
		/// it came up.
		/// </summary>
		public event TrafficOccurredDelegate TrafficOccurred;

		public RASConnection(string strEntryName)
		{
			m_strEntryName = strEntryName;
		}

		/// <summary>
		/// Dials and returns once the link is up; a failed dial throws ZMException.
		/// </summary>
		public void ConnectSync(string strDevice, DialupInformation objDialup, UserCredentials objCredentials)
		{
			if(objDialup == null || objDialup.PhoneNumber == null || objDialup.PhoneNumber.Trim().Length == 0)
				throw new ZMException(10203, "Dialling " + m_strEntryName + " on " + strDevice + " failed: no number to dial.");

			Disconnect(false);
			foreach(NetworkInterface objInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				if(objInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
					m_objLink = objInterface;
			}
			if(m_objLink == null)
				throw new ZMException(10203, "Dialling " + m_strEntryName + " failed: no link.");

			IPv4InterfaceStatistics objStatistics = m_objLink.GetIPv4Statistics();
			m_lngSentAtStart = objStatistics.BytesSent;
			m_lngReceivedAtStart = objStatistics.BytesReceived;
			m_tmrTraffic = new Timer(new TimerCallback(onTrafficTimer), null, 1000, 1000);
		}

		/// <summary>
		/// Hangs up.
		/// </summary>
		public void Disconnect(bool blnAsync)
		{
			if(m_tmrTraffic != null)
				m_tmrTraffic.Dispose();
			m_tmrTraffic = null;
			m_objLink = null;
		}

		/// <summary>
		/// Gives the IPv4 address of the link while it is up.
		/// </summary>
		public void GetConnectionInfo(ref string strIPAddress)
		{
			NetworkInterface objLink = m_objLink;
			if(objLink == null)
				return;
			foreach(UnicastIPAddressInformation objAddress in objLink.GetIPProperties().UnicastAddresses)
			{
				if(objAddress.Address.AddressFamily == AddressFamily.InterNetwork)
					strIPAddress = objAddress.Address.ToString();
			}
		}

		public void Dispose()
		{
			Disconnect(false);
		}

		private void onTrafficTimer(object state)
		{
			NetworkInterface objLink = m_objLink;
			TrafficOccurredDelegate objTarget = TrafficOccurred;
			if(objLink == null || objTarget == null)
				return;
			IPv4InterfaceStatistics objStatistics = objLink.GetIPv4Statistics();
			//The link does not know the type of the radio network under it.
			objTarget(NetworkType.Automatic, (int)(objStatistics.BytesSent - m_lngSentAtStart),
				(int)(objStatistics.BytesReceived - m_lngReceivedAtStart));
		}
	}
}
