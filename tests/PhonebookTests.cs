/*
 * Tests the phonebook interface on the shared fixture: memory counts, listing, saving and
 * deleting. Find fetches a fresh listing on every call and returns the first entry whose
 * identifier matches, or null. This way each test checks the store after its own change.
 */
namespace CyreZo.Tests
{
	using Xunit;

	[Collection("Ready modem")]
	public class PhonebookTests
	{
		private IPhonebook m_objPhonebook;

		public PhonebookTests(ReadyModem objModem)
		{
			m_objPhonebook = objModem.NovaTel;
		}

		private PhonebookEntry Find(string strName)
		{
			PhonebookCollection objEntries = m_objPhonebook.GetEntries();
			for(int i = 0; i < objEntries.Count; i++)
			{
				if(objEntries[i].Identifier == strName)
					return objEntries[i];
			}
			return null;
		}

		[Fact]
		public void MemorySettingsGiveUsedAndTotalLocations()
		{
			Assert.True(m_objPhonebook.SetActiveMemory("SM"));
			PhonebookMemory objMemory = m_objPhonebook.GetMemorySettings();

			Assert.Equal("SM", objMemory.Memory);
			// The used count must equal the number of listed entries, and the store is expected to
			// hold 250 locations.
			Assert.Equal(m_objPhonebook.GetEntries().Count, objMemory.UsedLocations);
			Assert.Equal(250, objMemory.TotalLocations);
		}

		[Fact]
		public void GetEntriesListsEachEntry()
		{
			PhonebookEntry objEntry = Find("Alice");

			Assert.Equal(1, objEntry.Index);
			Assert.Equal("+447700900123", objEntry.Phone);
			Assert.Equal(145, objEntry.TypeOfPhoneNumber);
		}

		[Fact]
		public void SaveEntryAddsAnEntry()
		{
			// The entry is saved with index 0 and number type 129, and both the number and the
			// type must read back unchanged.
			Assert.True(m_objPhonebook.SaveEntry(new PhonebookEntry(0, "07700900999", 129, "Carol")));

			PhonebookEntry objEntry = Find("Carol");
			Assert.Equal("07700900999", objEntry.Phone);
			Assert.Equal(129, objEntry.TypeOfPhoneNumber);
		}

		[Fact]
		public void DeleteEntryRemovesTheEntryAtItsIndex()
		{
			// Deletes by the index found in the listing; the other entry must still be there
			// afterwards.
			Assert.True(m_objPhonebook.DeleteEntry(Find("Bob").Index));

			Assert.Null(Find("Bob"));
			Assert.NotNull(Find("Alice"));
		}
	}
}
