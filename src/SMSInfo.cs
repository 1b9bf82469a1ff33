namespace CyreZo
{
	using System;
	using System.Text;

	/// <summary>
	/// A short message as the modem stores it, decoded from its PDU.
	/// </summary>
	public class SMSInfo
	{
		#region Constants

		//GSM 03.38 default alphabet; 0x1B is the escape to the extension table.
		private const string GSM_ALPHABET =
			"@\u00A3$\u00A5\u00E8\u00E9\u00F9\u00EC\u00F2\u00C7\n\u00D8\u00F8\r\u00C5\u00E5" +
			"\u0394_\u03A6\u0393\u039B\u03A9\u03A0\u03A8\u03A3\u0398\u039E\u001B\u00C6\u00E6\u00DF\u00C9" +
			" !\"#\u00A4%&'()*+,-./0123456789:;<=>?" +
			"\u00A1ABCDEFGHIJKLMNOPQRSTUVWXYZ\u00C4\u00D6\u00D1\u00DC\u00A7" +
			"\u00BFabcdefghijklmnopqrstuvwxyz\u00E4\u00F6\u00F1\u00FC\u00E0";
		//Extension table: the septet that follows the escape, and the character it stands for.
		private const string GSM_EXTENSION_KEYS = "\n\u0014()/<=>@e";
		private const string GSM_EXTENSION_VALUES = "\f^{}\\[~]|\u20AC";

		#endregion

		#region Variable Declarations

		private string m_strPhoneNumber;	//Sender of a received message, recipient of a sent one
		private DateTime m_dtTimeStamp;		//Service centre time stamp of a received message
		private string m_strMessage;

		#endregion

		/// <summary>
		/// Sender of a received message, recipient of a message to send.
		/// </summary>
		public string PhoneNumber
		{
			get
			{
				return m_strPhoneNumber;
			}
		}

		/// <summary>
		/// When the service centre received the message; only received messages have it.
		/// </summary>
		public DateTime TimeStamp
		{
			get
			{
				return m_dtTimeStamp;
			}
		}

		/// <summary>
		/// The text of the message.
		/// </summary>
		public string Message
		{
			get
			{
				return m_strMessage;
			}
		}

		/// <summary>
		/// Decodes a PDU as the modem lists it: the service centre address, then an SMS-DELIVER
		/// or an SMS-SUBMIT, with user data in the GSM 7-bit alphabet, 8-bit or UCS2.
		/// </summary>
		/// <param name="strPDU">The PDU in hex</param>
		/// <returns>The decoded message</returns>
		public static SMSInfo ConvertFromPDU(string strPDU)
		{
			SMSInfo objSms = new SMSInfo();
			int intPos = (Octet(strPDU, 0) + 1) * 2;	//Past the service centre address
			int intFirstOctet = Octet(strPDU, intPos);
			bool blnSubmit = (intFirstOctet & 0x03) == 1;
			intPos += blnSubmit ? 4 : 2;				//A submit has its message reference next

			//Originating or destination address: length in digits, type, digits
			int intDigits = Octet(strPDU, intPos);
			int intAddressLength = (intDigits + 1) / 2 * 2;
			objSms.m_strPhoneNumber = DecodeAddress(Octet(strPDU, intPos + 2), strPDU.Substring(intPos + 4, intAddressLength), intDigits);
			intPos += 4 + intAddressLength;

			int intDCS = Octet(strPDU, intPos + 2);	//After the protocol identifier
			intPos += 4;
			if(blnSubmit)
			{
				//Validity period format: none, relative (one octet), enhanced or absolute (seven)
				int intVPF = (intFirstOctet >> 3) & 0x03;
				if(intVPF == 2)
					intPos += 2;
				else if(intVPF != 0)
					intPos += 14;
			}
			else
			{
				objSms.m_dtTimeStamp = new DateTime(2000 + SemiOctet(strPDU, intPos), SemiOctet(strPDU, intPos + 2),
					SemiOctet(strPDU, intPos + 4), SemiOctet(strPDU, intPos + 6), SemiOctet(strPDU, intPos + 8),
					SemiOctet(strPDU, intPos + 10));
				intPos += 14;
			}

			objSms.m_strMessage = DecodeUserData(strPDU.Substring(intPos + 2), Octet(strPDU, intPos), intDCS);
			return objSms;
		}

		#region Methods

		private static int Octet(string strHex, int intIndex)
		{
			return Convert.ToInt32(strHex.Substring(intIndex, 2), 16);
		}

		//Two decimal digits, the low one first.
		private static int SemiOctet(string strHex, int intIndex)
		{
			return int.Parse(strHex.Substring(intIndex + 1, 1) + strHex.Substring(intIndex, 1));
		}

		private static string DecodeAddress(int intType, string strDigits, int intDigits)
		{
			//Alphanumeric: GSM 7-bit characters in the digit octets
			if((intType & 0x70) == 0x50)
				return Unpack7Bit(strDigits, intDigits * 4 / 7);

			StringBuilder sbNumber = new StringBuilder();
			if((intType & 0x70) == 0x10)
				sbNumber.Append('+');
			for(int i = 0; i < strDigits.Length; i += 2)
			{
				sbNumber.Append(strDigits[i + 1]);
				sbNumber.Append(strDigits[i]);
			}
			return sbNumber.ToString(0, intDigits + ((intType & 0x70) == 0x10 ? 1 : 0));
		}

		private static string DecodeUserData(string strData, int intLength, int intDCS)
		{
			//Alphabet: 0 default 7-bit, 1 8-bit, 2 UCS2
			int intAlphabet = 0;
			if((intDCS & 0xC0) == 0)
				intAlphabet = (intDCS >> 2) & 0x03;
			else if((intDCS & 0xF0) == 0xF0)
				intAlphabet = (intDCS >> 2) & 0x01;
			else if((intDCS & 0xF0) == 0xE0)
				intAlphabet = 2;

			if(intAlphabet == 0)
				return Unpack7Bit(strData, intLength);

			byte[] bytData = new byte[intLength];
			for(int i = 0; i < intLength; i++)
				bytData[i] = (byte)Octet(strData, i * 2);
			if(intAlphabet == 2)
				return Encoding.BigEndianUnicode.GetString(bytData);

			char[] chrData = new char[intLength];
			for(int i = 0; i < intLength; i++)
				chrData[i] = (char)bytData[i];
			return new string(chrData);
		}

		//Septets packed into octets, the first septet in the low bits of the first octet.
		private static string Unpack7Bit(string strData, int intSeptets)
		{
			StringBuilder sbText = new StringBuilder();
			bool blnEscape = false;
			for(int i = 0; i < intSeptets; i++)
			{
				int intOctet = i * 7 / 8;
				int intShift = i * 7 % 8;
				int intValue = Octet(strData, intOctet * 2) >> intShift;
				if(intShift > 1)
					intValue |= Octet(strData, intOctet * 2 + 2) << (8 - intShift);
				intValue &= 0x7F;

				if(blnEscape)
				{
					int intExtension = GSM_EXTENSION_KEYS.IndexOf((char)intValue);
					sbText.Append(intExtension >= 0 ? GSM_EXTENSION_VALUES[intExtension] : GSM_ALPHABET[intValue]);
					blnEscape = false;
				}
				else if(intValue == 0x1B)
					blnEscape = true;
				else
					sbText.Append(GSM_ALPHABET[intValue]);
			}
			return sbText.ToString();
		}

		#endregion
	}
}
