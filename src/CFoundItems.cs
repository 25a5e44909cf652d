using System;
using System.Collections.Generic;

namespace DuplicateRemover
{
	/// <summary>
	/// The duplicates of a found group, in their order (0-based).
	/// </summary>
	class CFoundItems
	{
		const string MODULENAME = "CFoundItems";

		private List<CFoundItem> m_lstItems;

		public CFoundItems()
		{
			m_lstItems = new List<CFoundItem>();
		}

		public int Count { get { return m_lstItems.Count; } }

		public CFoundItem this[int i] { get { return m_lstItems[i]; } }

		public void Add(CFoundItem oItem)
		{
			m_lstItems.Add(oItem);
		}

		/// <summary>
		/// where is the 0-based position; Count appends.
		/// </summary>
		public void Insert(CFoundItem oItem, int where)
		{
			m_lstItems.Insert(where, oItem);
		}

		public void Remove(int index)
		{
			m_lstItems.RemoveAt(index);
		}

		/// <summary>Index of the item, -1 when it is not here.</summary>
		public int FindItemIndex(string DuplicateEntryID, string DuplicateStoreID)
		{
			string sKey = EntryStoreID.GetKey(DuplicateEntryID, DuplicateStoreID);
			for (int i = 0; i < m_lstItems.Count; i++)
			{
				if (m_lstItems[i].Key == sKey)
					return i;
			}
			return -1;
		}

		public CFoundItem FindItem(string EntryID, string StoreID)
		{
			return FindItemByKey(EntryStoreID.GetKey(EntryID, StoreID));
		}

		/// <summary>The item with this key (EntryStoreID.GetKey), or null.</summary>
		public CFoundItem FindItemByKey(string Key)
		{
			foreach (CFoundItem oItem in m_lstItems)
			{
				if (oItem.Key == Key)
					return oItem;
			}
			return null;
		}

		public bool HasConflicts()
		{
			foreach (CFoundItem oItem in m_lstItems)
			{
				if (oItem.Result == EFoundItemResult.Conflict)
					return true;
			}
			return false;
		}

		public int ConflictsCount()
		{
			int count = 0;
			foreach (CFoundItem oItem in m_lstItems)
			{
				if (oItem.Result == EFoundItemResult.Conflict)
					count++;
			}
			return count;
		}

		public bool IsAnySelected4Processing
		{
			get { return Selected4ProcessingCount(0) > 0; }
		}

		public bool IsAnySelectable4Processing
		{
			get { return Selectable4ProcessingCount(0) > 0; }
		}

		/// <summary>Selected items that may be processed, counted from index iFrom on.</summary>
		public int Selected4ProcessingCount(int iFrom)
		{
			int count = 0;
			for (int i = iFrom; i < m_lstItems.Count; i++)
			{
				if (m_lstItems[i].IsSelected4Processing)
					count++;
			}
			return count;
		}

		/// <summary>Items that may still be processed, counted from index iFrom on.</summary>
		public int Selectable4ProcessingCount(int iFrom)
		{
			int count = 0;
			for (int i = iFrom; i < m_lstItems.Count; i++)
			{
				if (m_lstItems[i].IsSelectable4Processing)
					count++;
			}
			return count;
		}
	}
}
