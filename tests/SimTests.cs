/*
 * Tests SIM security. The lock tests each use their own modem built with the SIM in a given state.
 * The PUK test opens a second Modem inside the first and expects it to find the SIM still blocked,
 * so the simulated SIM state carries across modems. The security test on the shared fixture
 * changes and toggles the PIN lock.
 */
namespace CyreZo.Tests
{
	using System.Threading;
	using Xunit;

	public class SimLockTests
	{
		[Fact]
		public void LockedSimWaitsForItsPinThenPolls()
		{
			using(Modem objModem = new Modem("lock on"))
			{
				ISIM objSIM = objModem.NovaTel;
				Assert.True(objModem.IndexOf("SIM 50204") >= 0);
				Assert.True(objSIM.SIMStatus.getStatus(SIMStateType.SIM_NEEDS_PIN));

				// A wrong PIN returns false and the right one true; polling must then report the
				// network within fifteen seconds.
				Assert.False(objSIM.EnterCredentials("0000", ""));
				Assert.True(objSIM.EnterCredentials("1234", ""));
				Assert.True(objModem.IndexOf("SIM 50206") >= 0);
				Assert.True(objModem.WaitFor("NetworkStateChanged Gen3 10602", 15));
			}
		}

		[Fact]
		public void ThreeWrongPinsLeaveThePukWhichSetsANewPin()
		{
			using(Modem objFirst = new Modem("lock on"))
			{
				ISIM objSIM = objFirst.NovaTel;
				// Three wrong PINs use up the tries, after which even the right PIN is refused.
				for(int i = 0; i < 3; i++)
					Assert.False(objSIM.EnterCredentials("0000", ""));
				Assert.False(objSIM.EnterCredentials("1234", ""));

				//The host opens the modem again and finds the SIM waiting for its PUK.
				using(Modem objSecond = new Modem())
				{
					objSIM = objSecond.NovaTel;
					Assert.True(objSIM.SIMStatus.getStatus(SIMStateType.SIM_NEEDS_PUK));
					// The PUK sets a new PIN, and that new PIN must then enable the lock.
					Assert.True(objSIM.EnterCredentials("12345678", "4321"));
					Assert.True(objSIM.EnableCredentials(true, "4321"));
				}
			}
		}

		[Fact]
		public void AbsentSimStartsNoPolling()
		{
			using(Modem objModem = new Modem("sim absent"))
			{
				Assert.True(objModem.NovaTel.SIMStatus.getStatus(SIMStateType.SIM_ABSENT));
				Thread.Sleep(3000);
				// Without a SIM, after three seconds the type must still be Gen25 and the state
				// Disabled, and a scan must return an empty array rather than null.
				Assert.Equal(NetworkType.Gen25, objModem.NovaTel.ActiveType);
				Assert.Equal(NetworkStateType.Disabled, objModem.NovaTel.ActiveState);
				Assert.Empty(((INetworkSelection)objModem.NovaTel).ScanForNetworks());
			}
		}
	}

	[Collection("Ready modem")]
	public class SimSecurityTests
	{
		private ReadyModem m_objModem;

		public SimSecurityTests(ReadyModem objModem)
		{
			m_objModem = objModem;
		}

		[Fact]
		public void PinLockAndPinChangeTakeTheRightPinOnly()
		{
			ISIM objSIM = m_objModem.NovaTel;
			// Each call is tried with a wrong PIN, which must fail, before the right one. After
			// the change, only the new PIN may disable the lock.
			Assert.False(objSIM.EnableCredentials(true, "0000"));
			Assert.True(objSIM.EnableCredentials(true, "1234"));

			Assert.False(objSIM.ChangeCredentials("0000", "4321"));
			Assert.True(objSIM.ChangeCredentials("1234", "4321"));
			Assert.False(objSIM.EnableCredentials(false, "1234"));
			Assert.True(objSIM.EnableCredentials(false, "4321"));
		}
	}
}
