/*
 * Tests the SMS interface on the shared fixture: settings, configuration, sending, reading by
 * index and by kind, deleting, and the one message the poll thread delivers while the fixture
 * opens. The tests expect fixed messages at fixed storage slots, such as the UCS2 message at slot
 * 2 and unsent messages at slots 5 and 6.
 */
namespace CyreZo.Tests
{
	using Xunit;

	[Collection("Ready modem")]
	public class SmsTests
	{
		private ReadyModem m_objModem;
		private ISMS m_objSMS;

		public SmsTests(ReadyModem objModem)
		{
			m_objModem = objModem;
			m_objSMS = objModem.NovaTel;
		}

		[Fact]
		public void SettingsGoToTheModemAndComeBack()
		{
			SMSSettings objSettings = new SMSSettings();
			objSettings.ServiceCentreNo = "+447700900555";
			objSettings.RequestSMSDelivery = true;
			objSettings.MessageClass = 1;
			m_objSMS.Settings = objSettings;

			Assert.Equal("+447700900555", m_objSMS.Settings.ServiceCentreNo);
		}

		[Fact]
		public void ConfigureSMSSetsStoreAndPDUMode()
		{
			Assert.True(m_objSMS.ConfigureSMS());
		}

		[Fact]
		public void SendSMSReturnsTheReferenceAndKeepsTheMessage()
		{
			// A string that is not a PDU gives reference 0 rather than an exception, while a valid
			// PDU gives a positive reference.
			Assert.Equal(0, m_objSMS.SendSMS("not a PDU"));
			Assert.True(m_objSMS.SendSMS("0011000C914477000910320000AA05C8329BFD06") > 0);

			bool blnKept = false;
			// The sent message must turn up in the sent list, matched on both its number and its
			// decoded text.
			foreach(SMSInfo objSms in m_objSMS.ReadAllSMS(SMSFlag.ALL_SENT))
				blnKept |= objSms.PhoneNumber == "+447700900123" && objSms.Message == "Hello";
			Assert.True(blnKept);
		}

		[Fact]
		public void ReadSMSDecodesTheMessageAtAnIndex()
		{
			SMSInfo objSms = m_objSMS.ReadSMS(2);

			Assert.Equal("07700900456", objSms.PhoneNumber);
			Assert.Equal("Gr\u00FC\u00DFe \u03A9", objSms.Message);
		}

		[Fact]
		public void ReadAllSMSListsAKindAndRefusesOthers()
		{
			SMSInfo[] objSent = m_objSMS.ReadAllSMS(SMSFlag.ALL_SENT);
			Assert.Equal("See you soon", objSent[0].Message);
			//The poll thread has read the one unread message.
			Assert.Null(m_objSMS.ReadAllSMS(SMSFlag.ALL_UNREAD));

			// Asking for read messages must throw SMSException with code 50406, unlike the empty
			// unread list, which gives null.
			SMSException objError = Assert.Throws<SMSException>(delegate { m_objSMS.ReadAllSMS(SMSFlag.ALL_READ); });
			Assert.Equal(50406, objError.Code);
		}

		[Fact]
		public void DeleteSMSDeletesOneMessage()
		{
			Assert.True(m_objSMS.DeleteSMS(4));

			// A deleted slot reads back as an SMSInfo with a null Message, not as null or an
			// exception.
			Assert.Null(m_objSMS.ReadSMS(4).Message);
			Assert.NotNull(m_objSMS.ReadSMS(2).Message);
		}

		[Fact]
		public void DeleteAllSMSDeletesEveryMessageOfTheKind()
		{
			// Given 5 and ALL_UNSENT, the call must clear slots 5 and 6 and leave the sent message
			// at slot 3.
			Assert.True(m_objSMS.DeleteAllSMS(5, SMSFlag.ALL_UNSENT));

			Assert.Null(m_objSMS.ReadSMS(5).Message);
			Assert.Null(m_objSMS.ReadSMS(6).Message);
			Assert.Equal("See you soon", m_objSMS.ReadSMS(3).Message);
		}

		[Fact]
		public void NewMessageArrivesOnceFromThePollThread()
		{
			int intArrived = 0;
			// Counts from InitialEvents so the arrival is taken from when the fixture opened;
			// exactly one SMS event must be there, with the decoded text.
			foreach(string strEvent in m_objModem.InitialEvents)
			{
				if(strEvent.StartsWith("SMS "))
				{
					Assert.Equal("SMS +447700900123 Meet at 10:30 {room 4}", strEvent);
					intArrived++;
				}
			}
			Assert.Equal(1, intArrived);
		}
	}
}
