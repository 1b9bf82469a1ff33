namespace CyreZo
{
	using System.Collections;

	/// <summary>
	/// A phonebook memory and how full it is.
	/// </summary>
	public class PhonebookMemory
	{
		private string m_strMemory;
		private int m_intUsedLocations;
		private int m_intTotalLocations;

		public PhonebookMemory(string memory, int used, int total)
		{
			m_strMemory = memory;
			m_intUsedLocations = used;
			m_intTotalLocations = total;
		}

		public string Memory
		{
			get
			{
				return m_strMemory;
			}
			set
			{
				m_strMemory = value;
			}
		}

		public int UsedLocations
		{
			get
			{
				return m_intUsedLocations;
			}
			set
			{
				m_intUsedLocations = value;
			}
		}

		public int TotalLocations
		{
			get
			{
				return m_intTotalLocations;
			}
			set
			{
				m_intTotalLocations = value;
			}
		}
	}

	/// <summary>
	/// One entry of a phonebook.
	/// </summary>
	public class PhonebookEntry
	{
		private int m_intIndex;
		private string m_strPhone;
		private int m_intTypeOfPhoneNumber;
		private string m_strIdentifier;

		public PhonebookEntry(int index, string phone, int type, string identifier)
		{
			m_intIndex = index;
			m_strPhone = phone;
			m_intTypeOfPhoneNumber = type;
			m_strIdentifier = identifier;
		}

		public int Index
		{
			get
			{
				return m_intIndex;
			}
			set
			{
				m_intIndex = value;
			}
		}

		public string Phone
		{
			get
			{
				return m_strPhone;
			}
			set
			{
				m_strPhone = value;
			}
		}

		/// <summary>
		/// Type of number as the modem gives it: 145 international, 129 otherwise.
		/// </summary>
		public int TypeOfPhoneNumber
		{
			get
			{
				return m_intTypeOfPhoneNumber;
			}
			set
			{
				m_intTypeOfPhoneNumber = value;
			}
		}

		/// <summary>
		/// The name of the entry.
		/// </summary>
		public string Identifier
		{
			get
			{
				return m_strIdentifier;
			}
			set
			{
				m_strIdentifier = value;
			}
		}
	}

	/// <summary>
	/// The entries of a phonebook.
	/// </summary>
	public class PhonebookCollection : CollectionBase
	{
		public int Add(PhonebookEntry objEntry)
		{
			return List.Add(objEntry);
		}

		public PhonebookEntry this[int index]
		{
			get
			{
				return (PhonebookEntry)List[index];
			}
		}
	}
}
