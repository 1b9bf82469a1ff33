/*
 * Tests network state polling, switching between generations, scanning and selection on the shared
 * fixture. A separate modem is built whose scan reply cannot be parsed. Scanned rescans every time
 * it is called, so it always reflects the current scan.
 */
namespace CyreZo.Tests
{
	using System.Threading;
	using Xunit;

	[Collection("Ready modem")]
	public class NetworkTests
	{
		private ReadyModem m_objModem;
		private INetworkSelection m_objSelection;

		public NetworkTests(ReadyModem objModem)
		{
			m_objModem = objModem;
			m_objSelection = objModem.NovaTel;
			objModem.Events.Clear();
		}

		/// <summary>
		/// Returns the first operator with the given name, or null when none has it; SelectNetwork
		/// then receives the null as it is.
		/// </summary>
		private Gen25Network Scanned(string strName)
		{
			foreach(Gen25Network objNetwork in m_objSelection.ScanForNetworks())
			{
				if(objNetwork.Name == strName)
					return objNetwork;
			}
			return null;
		}

		[Fact]
		public void PollThreadReportsStateOperatorAndSignal()
		{
			Assert.Contains("NetworkStateChanged Gen3 10602 Connected", m_objModem.InitialEvents);
			Assert.Contains("NetworkSelected Gen3 10402 Network name:Home Net", m_objModem.InitialEvents);
			Assert.Contains("Signal High", m_objModem.InitialEvents);
			Assert.Equal(NetworkStateType.Connected, m_objModem.NovaTel.ActiveState);
		}

		[Fact]
		public void SwitchNetworkChangesTheActiveType()
		{
			ISwitchableNetwork objSwitch = m_objModem.NovaTel;
			Assert.True(objSwitch.SwitchNetwork(NetworkType.Gen25));
			Assert.Equal(NetworkType.Gen25, m_objSelection.ActiveType);
			// The switch event arrives asynchronously, so it is waited for instead of checked at
			// once. The switch back to Gen3 afterwards restores the type the fixture started with.
			Assert.True(m_objModem.WaitFor("NetworkSwitched Gen25 10803", 5));

			Assert.True(objSwitch.SwitchNetwork(NetworkType.Gen3));
			Assert.Equal(NetworkType.Gen3, m_objSelection.ActiveType);
		}

		[Fact]
		public void ScanForNetworksGivesEachOperator()
		{
			Network[] objNetworks = m_objSelection.ScanForNetworks();

			Assert.Equal(3, objNetworks.Length);
			// The third operator must come back with its code split into MCC and MNC and with the
			// state Connecting.
			Gen25Network objBarred = (Gen25Network)objNetworks[2];
			Assert.Equal("Barred Net", objBarred.Name);
			Assert.Equal("234", objBarred.MCC);
			Assert.Equal("33", objBarred.MNC);
			Assert.Equal(NetworkStateType.Connecting, objBarred.State);
		}

		[Fact]
		public void SelectNetworkTakesAnAllowedOperatorOnly()
		{
			m_objSelection.ModeOfSelection = NetworkSelectionMode.Manual;
			Assert.True(m_objSelection.SelectNetwork(Scanned("Other Net")));
			// Manual selection accepts one operator and refuses the other; in automatic mode a
			// null network is accepted.
			Assert.False(m_objSelection.SelectNetwork(Scanned("Barred Net")));

			m_objSelection.ModeOfSelection = NetworkSelectionMode.Automatic;
			Assert.True(m_objSelection.SelectNetwork(null));
		}

		[Fact]
		public void PauseStopsThePollingAndResumeRestartsIt()
		{
			// Picks whichever of the two operators is not selected now, so the selection really
			// changes and polling would report it.
			string strOther = ((Gen25Network)m_objSelection.Selected).Name == "Home Net" ? "Other Net" : "Home Net";
			Assert.True(m_objModem.NovaTel.PauseProcess());
			m_objSelection.ModeOfSelection = NetworkSelectionMode.Manual;
			Assert.True(m_objSelection.SelectNetwork(Scanned(strOther)));
			Thread.Sleep(3000);
			// After three seconds of being paused, no NetworkSelected event may have been
			// recorded.
			Assert.Equal(-1, m_objModem.IndexOf("NetworkSelected"));

			Assert.True(m_objModem.NovaTel.ResumeProcess());
			Assert.True(m_objModem.WaitFor("NetworkSelected Gen3 10402 Network name:" + strOther, 10));
			m_objModem.NovaTel.PauseProcess();
			Thread.Sleep(1500);
		}
	}

	public class NetworkScanTests
	{
		[Fact]
		public void ScanForNetworksThrowsOnAReplyItCannotRead()
		{
			//The comma in the name shifts the fields of its +COPS line.
			using(Modem objModem = new Modem("operator 1 23420 Net, Two"))
			{
				// ScanForNetworks must throw ZMException rather than return the misread fields.
				Assert.Throws<ZMException>(delegate { ((INetworkSelection)objModem.NovaTel).ScanForNetworks(); });
			}
		}
	}
}
