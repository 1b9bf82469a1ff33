namespace CyreZo
{
	/// <summary>
	/// How short messages are sent.
	/// </summary>
	public class SMSSettings
	{
		private string m_strServiceCentreNo = "";
		private bool m_blnRequestSMSDelivery;
		private int m_intValidityPeriod = 167;
		private int m_intMessageClass = -1;

		/// <summary>
		/// Number of the service centre.
		/// </summary>
		public string ServiceCentreNo
		{
			get
			{
				return m_strServiceCentreNo;
			}
			set
			{
				m_strServiceCentreNo = value;
			}
		}

		/// <summary>
		/// Whether a delivery report is asked for.
		/// </summary>
		public bool RequestSMSDelivery
		{
			get
			{
				return m_blnRequestSMSDelivery;
			}
			set
			{
				m_blnRequestSMSDelivery = value;
			}
		}

		/// <summary>
		/// Relative validity period as the modem takes it (167: one day).
		/// </summary>
		public int ValidityPeriod
		{
			get
			{
				return m_intValidityPeriod;
			}
			set
			{
				m_intValidityPeriod = value;
			}
		}

		/// <summary>
		/// Message class 0 to 3; any other value sends none.
		/// </summary>
		public int MessageClass
		{
			get
			{
				return m_intMessageClass;
			}
			set
			{
				m_intMessageClass = value;
			}
		}
	}
}
