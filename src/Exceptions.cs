/*
 * Defines the framework's error type, which carries a numeric code along with the message, and one
 * subclass per interface. Callers can catch by area, or catch ZMException to get them all. The
 * subclasses only pass the code, message and inner exception to the base and add nothing.
 */
namespace CyreZo
{
	using System;

	/// <summary>
	/// An error of the framework, with its code.
	/// </summary>
	public class ZMException : ApplicationException
	{
		/// <summary>
		/// Set once by either constructor and read only through Code; the tests compare it with
		/// fixed values such as 50406.
		/// </summary>
		private int m_intCode;

		public ZMException(int code, string message) : base(message)
		{
			m_intCode = code;
		}

		public ZMException(int code, string message, Exception inner) : base(message, inner)
		{
			m_intCode = code;
		}

		/// <summary>
		/// The error code.
		/// </summary>
		public int Code
		{
			get
			{
				return m_intCode;
			}
		}
	}

	public class SIMException : ZMException
	{
		public SIMException(int code, string message, Exception inner) : base(code, message, inner)
		{
		}
	}

	public class SMSException : ZMException
	{
		public SMSException(int code, string message, Exception inner) : base(code, message, inner)
		{
		}
	}

	public class PhonebookException : ZMException
	{
		public PhonebookException(int code, string message, Exception inner) : base(code, message, inner)
		{
		}
	}

	public class SwitchNetworkException : ZMException
	{
		public SwitchNetworkException(int code, string message, Exception inner) : base(code, message, inner)
		{
		}
	}

	public class ConnectionException : ZMException
	{
		public ConnectionException(int code, string message, Exception inner) : base(code, message, inner)
		{
		}
	}
}
