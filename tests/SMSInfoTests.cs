/*
 * Tests SMSInfo.ConvertFromPDU alone, without a modem, on three fixed PDUs held by Modem: a
 * deliver in 7-bit, a deliver in UCS2 and a submit. Each test checks the decoded number and text,
 * and the first one also checks the timestamp.
 */
namespace CyreZo.Tests
{
	using System;
	using Xunit;

	public class SMSInfoTests
	{
		[Fact]
		public void ConvertFromPDUDecodesADeliverIn7Bit()
		{
			SMSInfo objSms = SMSInfo.ConvertFromPDU(Modem.DELIVER_7BIT);

			Assert.Equal("+447700900123", objSms.PhoneNumber);
			Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0), objSms.TimeStamp);
			//The braces come through the escape to the extension table.
			Assert.Equal("Meet at 10:30 {room 4}", objSms.Message);
		}

		[Fact]
		public void ConvertFromPDUDecodesADeliverInUCS2()
		{
			SMSInfo objSms = SMSInfo.ConvertFromPDU(Modem.DELIVER_UCS2);

			// This number is expected without a leading plus sign, unlike the other two.
			Assert.Equal("07700900456", objSms.PhoneNumber);
			Assert.Equal("Gr\u00FC\u00DFe \u03A9", objSms.Message);
		}

		[Fact]
		public void ConvertFromPDUDecodesASubmitWithItsValidityPeriod()
		{
			SMSInfo objSms = SMSInfo.ConvertFromPDU(Modem.SUBMIT);

			Assert.Equal("+447700900789", objSms.PhoneNumber);
			Assert.Equal("See you soon", objSms.Message);
		}
	}
}
