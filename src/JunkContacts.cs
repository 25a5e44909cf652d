/*
 * Keeps the contacts flagged as junk and answers queries over them. Find looks up an index by
 * entry and store ID, and Restrict returns copies filtered by junk type and processed state.
 * GetStats counts each type, plus how many of each are marked for deletion, and IsAnyMarked4Delete
 * says whether anything is marked. Items exposes the list itself, while every filter returns a new
 * list, so changing a result leaves m_lst unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DuplicateRemover
{
	internal class JunkContacts
	{
		private const string dbgMODULENAME = "JunkContacts";

		private List<JunkContact> m_lst;

		public JunkContacts()
		{
			m_lst = new List<JunkContact>();
		}

		public List<JunkContact> Items
		{
			get { return m_lst; }
		}

		/// <summary>
		/// Linear scan: returns the first index where both IDs are equal as strings
		/// (case-sensitive), or -1 when none match.
		/// </summary>
		public int Find(String sEntryID, String sStoreID)
		{
			for (int i = 0; (i < m_lst.Count); i++)
			{
				var item = m_lst[i];
				if (sEntryID == item.EntryID && sStoreID == item.StoreID)
					return i;
			}
			
			return -1;
		}

		/// <summary>
		/// Keeps the original order.
		/// </summary>
		public List<JunkContact> RestrictUprocessed()
		{
			var lst = new List<JunkContact>();
			foreach (var item in m_lst)
			{
				if (!item.Processed)
					lst.Add(item);
			}

			return lst;
		}

		/// <summary>
		/// Overloads without the flag skip processed items.
		/// </summary>
		public List<JunkContact> Restrict(EJunkContactType nType)
		{
			return Restrict(nType, true);
		}

		public List<JunkContact> Restrict(EJunkContactType nType1, EJunkContactType nType2)
		{
			return Restrict(nType1, nType2, true);
		}

		public List<JunkContact> Restrict(EJunkContactType nType, bool bSkipProcessed)
		{
			var lst = new List<JunkContact>();
			foreach (var item in m_lst)
			{
				if (nType == item.JunkType)
				{
					// With bSkipProcessed false, every item of the type is kept.
					if (!bSkipProcessed || !item.Processed)
						lst.Add(item);
				}
			}

			return lst;
		}

		public List<JunkContact> Restrict(EJunkContactType nType1, EJunkContactType nType2, bool bSkipProcessed)
		{
			var lst = new List<JunkContact>();
			foreach (var item in m_lst)
			{
				if (nType1 == item.JunkType || nType2 == item.JunkType)
				{
					if (!bSkipProcessed || !item.Processed)
						lst.Add(item);
				}
			}

			return lst;
		}

		/// <summary>
		/// Each Delete count is a subset of its type's count; for example, three NameOnly items,
		/// one processed and marked plus two unprocessed with one marked, give 2 and 1 when
		/// skipping processed items, or 3 and 2 when not.
		/// </summary>
		public void GetStats(out int cNameOnly,		out int cNameOnlyDelete,
							 out int cPhoneOnly,	out int cPhoneOnlyDelete,
							 out int cEmailOnly,	out int cEmailOnlyDelete,
							 out int cOnlyOneOther,	out int cOnlyOneOtherDelete,
							 out int cOther,		out int cOtherDelete,
							 out int cEmpty,		out int cEmptyDelete,
							 bool bSkipProcessed)
		{
			cNameOnly = 0;		cNameOnlyDelete = 0;
			cPhoneOnly = 0;		cPhoneOnlyDelete = 0;
			cEmailOnly = 0;		cEmailOnlyDelete = 0;
			cOnlyOneOther = 0;	cOnlyOneOtherDelete = 0;
			cOther = 0;			cOtherDelete = 0;
			cEmpty = 0;			cEmptyDelete = 0;
			foreach (var item in m_lst)
			{
				if (bSkipProcessed && item.Processed)
					continue;
				switch (item.JunkType)
				{
					// NotJunk items are never counted and only raise an assertion.
					case EJunkContactType.NotJunk:
						Globals.Log.Assert(false, "JunkContacts.GetStats", "123");
						break;
					case EJunkContactType.NameOnly:
						cNameOnly += 1;
						if (item.Marked4Delete)
							cNameOnlyDelete += 1;
						break;
					case EJunkContactType.PhoneOnly:
						cPhoneOnly += 1;
						if (item.Marked4Delete)
							cPhoneOnlyDelete += 1;
						break;
					case EJunkContactType.EmailOnly:
						cEmailOnly += 1;
						if (item.Marked4Delete)
							cEmailOnlyDelete += 1;
						break;
					case EJunkContactType.OnlyOneOtherField:
						cOnlyOneOther += 1;
						if (item.Marked4Delete)
							cOnlyOneOtherDelete += 1;
						break;
					case EJunkContactType.OtherPossibleJunk:
						cOther += 1;
						if (item.Marked4Delete)
							cOtherDelete += 1;
						break;
					case EJunkContactType.EmptyJunk:
						cEmpty += 1;
						if (item.Marked4Delete)
							cEmptyDelete += 1;
						break;
					default:
						Globals.Log.Assert(false, "JunkContacts.GetStats", "129");
						break;
				}
			}
		}

		/// <summary>
		/// Returns on the first match; by default, processed items are ignored.
		/// </summary>
		public bool IsAnyMarked4Delete(bool bSkipProcessed = true)
		{
			foreach (var item in m_lst)
				if (!bSkipProcessed || !item.Processed)
					if (item.Marked4Delete)
						return true;
			return false;
		}
	}
}
