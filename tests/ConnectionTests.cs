/*
 * Tests IConnection on the shared ready modem: connecting with a dial-up profile, the order of
 * connection events, the assigned address, refused profiles, traffic reports and hanging up. The
 * constructor clears the recorded events so each test sees only what it caused itself, and tests
 * that connect also hang up.
 */
namespace CyreZo.Tests
{
	using Xunit;

	[Collection("Ready modem")]
	public class ConnectionTests
	{
		private ReadyModem m_objModem;
		private IConnection m_objConnection;

		public ConnectionTests(ReadyModem objModem)
		{
			m_objModem = objModem;
			m_objConnection = objModem.NovaTel;
			objModem.Events.Clear();
		}

		[Fact]
		public void ConnectAuthenticatesThenConnectsWithTheLinksAddress()
		{
			Assert.True(m_objConnection.Connect(Modem.Profile("*99#")));

			Assert.True(m_objModem.IndexOf("Connection 10207") >= 0);
			// Checks order as well as presence: the 10202 event must be recorded after the first
			// 10207 event.
			Assert.True(m_objModem.IndexOf("Connection 10202") > m_objModem.IndexOf("Connection 10207"));
			Assert.Equal("127.0.0.1", m_objConnection.ConnectInfo.IPAddress);
			m_objConnection.Disconnect();
		}

		[Fact]
		public void ConnectRefusesAWrongProfileAndAFailedDial()
		{
			// A profile of the other generation and a profile with an empty dial number must both
			// throw ConnectionException.
			Assert.Throws<ConnectionException>(delegate { m_objConnection.Connect(new Gen25NetworkProfile()); });
			Assert.Throws<ConnectionException>(delegate { m_objConnection.Connect(Modem.Profile("")); });
		}

		[Fact]
		public void TrafficReachesTheHostWhileConnected()
		{
			m_objConnection.Connect(Modem.Profile("*99#"));

			Assert.True(m_objModem.WaitFor("Traffic", 5));
			m_objConnection.Disconnect();
		}

		[Fact]
		public void DisconnectAndAbortHangUp()
		{
			m_objConnection.Connect(Modem.Profile("*99#"));
			Assert.True(m_objConnection.Disconnect());
			Assert.True(m_objModem.IndexOf("Connection 10204") >= 0);
			Assert.Equal("", m_objConnection.ConnectInfo.IPAddress);

			m_objConnection.Connect(Modem.Profile("*99#"));
			// Events are cleared between the two hang-ups, so the 10204 event found next must come
			// from AbortConnection and not from the earlier Disconnect.
			m_objModem.Events.Clear();
			Assert.True(m_objConnection.AbortConnection());
			Assert.True(m_objModem.IndexOf("Connection 10204") >= 0);
			Assert.Equal("", m_objConnection.ConnectInfo.IPAddress);
		}
	}
}
