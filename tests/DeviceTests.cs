/*
 * Tests the device lifecycle: the order of events on opening, the identification filled by
 * RefreshDeviceData, and closing and reopening. The shared fixture is used only for checks on a
 * modem that is already open. The lifecycle tests each build their own Modem in a using block,
 * because closing a modem or failing to open one would spoil the shared one.
 */
namespace CyreZo.Tests
{
	using Xunit;

	[Collection("Ready modem")]
	public class DeviceTests
	{
		private ReadyModem m_objModem;

		public DeviceTests(ReadyModem objModem)
		{
			m_objModem = objModem;
		}

		[Fact]
		public void OpenDeviceRaisesConfiguringThenOpened()
		{
			// InitialEvents holds what was recorded when the fixture opened, so this check still
			// works after other tests clear Events; 10004 must come after 10006.
			int intConfiguring = System.Array.IndexOf(m_objModem.InitialEvents, "DeviceInitialized 10006");
			Assert.True(intConfiguring >= 0);
			Assert.True(System.Array.IndexOf(m_objModem.InitialEvents, "DeviceInitialized 10004") > intConfiguring);
		}

		[Fact]
		public void RefreshDeviceDataFillsTheIdentification()
		{
			m_objModem.NovaTel.RefreshDeviceData();

			Assert.Equal("Novatel Wireless Inc.", m_objModem.Device.Manufacturer);
			Assert.Equal("UMTS PC Card", m_objModem.Device.Driver);
			Assert.Equal("1.0.0", m_objModem.Device.Firmware);
			Assert.Equal("351234567890123", m_objModem.Device.IMEINo);
		}
	}

	public class DeviceLifecycleTests
	{
		[Fact]
		public void CloseDeviceHangsUpThenRaisesDisabledAndOpenDeviceStartsAgain()
		{
			using(Modem objModem = new Modem())
			{
				// Waits up to ten seconds for 10602 so that the connection is made only after the
				// network is reported.
				Assert.True(objModem.WaitFor("NetworkStateChanged Gen3 10602", 10));
				((IConnection)objModem.NovaTel).Connect(Modem.Profile("*99#"));

				Assert.True(objModem.NovaTel.CloseDevice());

				Assert.True(objModem.WaitFor("NetworkStateChanged Gen3 10603 Disabled", 5));
				Assert.True(objModem.IndexOf("Connection 10204") >= 0);
				// Closing must hang up first, so the 10204 event has to come before the 10603
				// event.
				Assert.True(objModem.IndexOf("Connection 10204") < objModem.IndexOf("NetworkStateChanged Gen3 10603"));

				//The host opens the modem again once it is back.
				objModem.Events.Clear();
				objModem.NovaTel.OpenDevice();
				Assert.True(objModem.WaitFor("NetworkStateChanged Gen3 10602", 10));
				((IConnection)objModem.NovaTel).Connect(Modem.Profile("*99#"));
				Assert.True(objModem.WaitFor("Traffic", 5));
			}
		}

		[Fact]
		public void OpenDeviceWithoutADeviceRaisesUnableToOpen()
		{
			// Modem(false) opens with no device; the 10002 event must be raised and the 10004
			// event never.
			using(Modem objModem = new Modem(false))
			{
				Assert.True(objModem.IndexOf("DeviceInitialized 10002") >= 0);
				Assert.True(objModem.IndexOf("DeviceInitialized 10004") < 0);
			}
		}
	}
}
