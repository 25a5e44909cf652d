/*
 * Groups one original Outlook item with the items found as its duplicates, keyed by the original's
 * entry/store key. It rolls the per-item selection flags and processing results up into
 * group-level counts and a single group result. SwapOriginal lets any duplicate become the
 * original. DismissGroup stores a record for the group, made of an MD5 hash of the items' binary
 * entry IDs and a hash of their last-modified times, through Globals.Options.
 * RegLoadDismissedState later looks that record up and marks every item Dismissed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace DuplicateRemover
{
	class CFoundGroup
	{
		const string MODULENAME = "CFoundGroup";

		public string Key { get; private set; }
		public CFoundItem Original { get; private set; }
		public CFoundItems Duplicates { get; private set; }


		public CFoundGroup(string OriginalEntryID, string OriginalStoreID)
		{
			Original = new CFoundItem(OriginalEntryID, OriginalStoreID);
			// Key mirrors the original's key, and FindItemByKey compares against Original.Key, so
			// SwapOriginal refreshes both together.
			Key = Original.Key;
			Duplicates = new CFoundItems();
		}

		/// <summary>
		/// True only when the original is selected and at least one duplicate is selected.
		/// </summary>
		public bool IsSelected4Processing
		{
			get
			{
				// if all duplicates are unselected - this group is not selected at all.
				return (Original.IsSelected4Processing &&
					Duplicates.IsAnySelected4Processing);
			}
		}

		/// <summary>
		/// The original counts only when some duplicate counts. For example, with the original and
		/// two duplicates selected, true gives 3 and false gives 2. With no duplicates selected
		/// both give 0, so a lone original is never counted.
		/// </summary>
		public int Selected4ProcessingCount(bool bCountOriginal)
		{
			int cDup;
			if (!Original.IsSelected4Processing)
				return 0;

			cDup = Duplicates.Selected4ProcessingCount(0);
			if (bCountOriginal)
			{
				if (cDup > 0)
					return 1 + cDup;
				return 0;
			}
			return cDup;
		}

		public bool IsSelectable4Processing
		{
			get
			{
				return (Original.IsSelectable4Processing &&
					Duplicates.IsAnySelectable4Processing);
			}
		}

		public int Selectable4ProcessingCount(bool bCountOriginal)
		{
			int cDup;
			if (!Original.IsSelectable4Processing)
				return 0;
			cDup = Duplicates.Selectable4ProcessingCount(0);
			if (bCountOriginal)
			{
				if (cDup > 0)
					return 1 + cDup;
				return 0;
			}
			return cDup;
		}

		/// <summary>
		/// Only selectable duplicates the user left unchecked are marked Skipped, which GetStats
		/// then ignores. The original is left unchanged.
		/// </summary>
		public void SkipUnselected()
		{
			for (int i = 0; i < Duplicates.Count; i++)
			{
				CFoundItem item = Duplicates[i];
				if (item.IsSelectable4Processing && !item.Selected)
				{
					item.Result = EFoundItemResult.Skipped;
				}
			}
		}

		public void GetStats(out int cDismissed, out int cKilled, out int cConflicts, out int cErrors)
		{
			cDismissed = 0;
			cKilled = 0;
			cConflicts = 0;
			cErrors = 0;

			// Starting at -1 folds the original into the same pass as the duplicates.
			for (int i = -1; i < Duplicates.Count; i++)
			{
				CFoundItem item = (i == -1) ? Original : Duplicates[i];
				if (item.Result == EFoundItemResult.None)
					continue; // selectable, not processed
				if (item.Result == EFoundItemResult.Modified)
					continue; // should be skipped
				if (item.Result == EFoundItemResult.Skipped)
					continue; // wasn't selected at all!!!
				if (item.Result == EFoundItemResult.Conflict)
				{
					cConflicts++;
					continue;
				}
				if (item.Result == EFoundItemResult.Deleted ||
					item.Result == EFoundItemResult.Merged)
				{
					cKilled++;
					continue;
				}
				if (item.Result == EFoundItemResult.Dismissed)
				{
					cDismissed++;
					continue;
				}
				// Any result not matched above counts as an error.
				cErrors++;
				Globals.Log.Assert(item.Result < EFoundItemResult.None, "CFoundGroup.GetStats", "item.Result");
			}
		}

		/// <summary>
		/// A group that can still be selected has not been processed. Otherwise the first match
		/// wins in this order: Dismissed, Merged (any Deleted or Merged item), Conflict, Error. One
		/// Deleted item plus one Conflict therefore gives Merged.
		/// </summary>
		public EFoundItemResult GetGroupResult()
		{
			int cDismissed, cKilled, cConflicts, cErrors;
			if (IsSelectable4Processing)
				return EFoundItemResult.None; // selectable, not processed
			GetStats(out cDismissed, out cKilled, out cConflicts, out cErrors);
			if (cDismissed > 0)
				return EFoundItemResult.Dismissed;
			if (cKilled > 0)
				return EFoundItemResult.Merged;
			if (cConflicts > 0)
				return EFoundItemResult.Conflict;

			if (cErrors > 0)
			{
				return EFoundItemResult.Error;
			}
			Globals.Log.Assert(false, "CFoundGroup.GetGroupResult", "59");
			return EFoundItemResult.Error;
		}

		public CFoundItem FindItem(string EntryID, string StoreID, out bool bItemIsOriginal)
		{
			return FindItemByKey(EntryStoreID.GetKey(EntryID, StoreID), out bItemIsOriginal);
		}

		/// <summary>
		/// Duplicates are searched first; the flag is true only when no duplicate matches and the
		/// key equals the original's.
		/// </summary>
		public CFoundItem FindItemByKey(string Key, out bool bItemIsOriginal)
		{
			CFoundItem oRes = Duplicates.FindItemByKey(Key);
			bItemIsOriginal = false;

			if (oRes == null)
			{
				bItemIsOriginal = (Key == Original.Key);
				if (bItemIsOriginal)
					oRes = Original;
			}
			return oRes;
		}

		/// <summary>
		/// bSkipKilled leaves out items whose IsKilled is set, including the original.
		/// </summary>
		public List<CFoundItem> GetAllItems(bool bSortByDupIndex, bool bSkipKilled = false)
		{
			List<CFoundItem> lstRes = new List<CFoundItem>();
			Boolean bSkip;

			bSkip = bSkipKilled ? Original.IsKilled : false;
			if (!bSkip)
				lstRes.Add(Original);

			for (int i = 0; i < Duplicates.Count; i++)
			{
				CFoundItem oDup = Duplicates[i];
				bSkip = bSkipKilled ? oDup.IsKilled : false;
				if (!bSkip)
					lstRes.Add(oDup);
			}
			if (bSortByDupIndex && lstRes.Count > 0)
			{
				lstRes.Sort(GetAllItems_CmpByDupIndex);
			}
			return lstRes;
		}

		/// <summary>
		/// A null DuplicateIndex maps to 0 and index n maps to n+1, so items without an index sort
		/// first. For example, null, 0 and 3 give 0, 1 and 4.
		/// </summary>
		static int GetAllItems_CmpByDupIndex(CFoundItem x, CFoundItem y)
		{
			int xx = 1 + ((x.DuplicateIndex == null) ? -1 : x.DuplicateIndex.Value);
			int yy = 1 + ((y.DuplicateIndex == null) ? -1 : y.DuplicateIndex.Value);
			return xx - yy;
		}

		public void SwapOriginal(int index)
		{
			var oOldOriginal = Original;
			int where = -1;

			Original = Duplicates[index];
			Key = Original.Key;
			Duplicates.Remove(index);

			// An old original with no index goes to the front. Otherwise it goes before the first
			// duplicate with a larger index; a null index counts as -1. For example, old index 2
			// and remaining indices [1,3] give position 1. If no index is larger, it is appended.
			if (oOldOriginal.DuplicateIndex == null)
				where = 0;
			else
			{
				where = Duplicates.Count; 
				for (int i = 0; i < Duplicates.Count; i++)
				{
					if (oOldOriginal.DuplicateIndex.Value <
						(Duplicates[i].DuplicateIndex ?? -1))
					{
						where = i;
						break;
					}
				}
			}
			Duplicates.Insert(oOldOriginal, where);
		}

		public void RegLoadDismissedState(HashAlgorithm hashAlgorithm, out int cDismissedDuplicates)
		{
			cDismissedDuplicates = 0;
			try
			{
				// Sorting by duplicate index keeps the hash inputs in the same order whichever
				// item is currently the original.
				List<CFoundItem> lstItems = GetAllItems(true);
				if (lstItems.Count < 2)
				{
					Globals.Log.Assert(false, "CFoundGroup.DismissGroup", "items.Count");
					return;
				}

				if (Globals.Options.IsGroupDismissed(Wizard.fp.RdoSession.ProfileName,
					ComputeIDsHash(lstItems, hashAlgorithm),
					ComputeLMTsHash(lstItems, hashAlgorithm), true))
				{
					//  All items are "Dismissed" - no actions needed for them later at all!
					for (int i = 0; i < lstItems.Count; i++)
					{
						lstItems[i].Result = EFoundItemResult.Dismissed;
					}
					// One item is not counted, standing for the original.
					cDismissedDuplicates = lstItems.Count - 1;
				}
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("CFoundGroup.DismissGroup", ex);
			}
		}

		public bool DismissGroup()
		{
			try
			{
				List<CFoundItem> lstItems = null;
				HashAlgorithm hashAlgorithm = null;

				lstItems = GetAllItems(true, true);
				if (lstItems.Count < 2)
				{
					Globals.Log.Warning("CFoundGroup.DismissGroup", "Group can be dismissed, coz unkilled count < 2 ");
					return false;
				}

				// Items are marked Dismissed before the record is stored, so an exception while
				// storing still leaves them marked but returns false.
				foreach (CFoundItem item in lstItems)
				{
					item.Result = EFoundItemResult.Dismissed;
				}

				hashAlgorithm = new MD5CryptoServiceProvider();
				Globals.Options.DismissGroup(Wizard.fp.RdoSession.ProfileName,
					ComputeIDsHash(lstItems, hashAlgorithm),
					ComputeLMTsHash(lstItems, hashAlgorithm));
				return true;
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("CFoundGroup.DismissGroup", ex);
				return false;
			}
		}

		/// <summary>
		/// A first pass sums the byte lengths, half the hex length of each ID; two 48-character IDs
		/// give 48 bytes. A second pass converts each ID in list order into one buffer. The digest
		/// is written as two uppercase hex digits per byte.
		/// </summary>
		static string ComputeIDsHash(List<CFoundItem> lstItems, HashAlgorithm hashAlgorithm)
		{
			byte[] arData = null;
			int cbData = 0, posData = 0;
			byte[] arDigest = null;
			StringBuilder oHexDigest = null;

			for (int i = 0; i < lstItems.Count; i++)
			{
				CFoundItem oItem = lstItems[i];
				int cchEntryID = oItem.EntryID.Length;
				cbData += cchEntryID / 2;
				Globals.Log.Assert((cchEntryID & 1) == 0, "CFoundGroup.ComputeIDsHash", "cchEntryID & 1 == 0");
			}
			if (cbData == 0)
				return string.Empty;

			arData = new byte[cbData];
			for (int i = 0; i < lstItems.Count; i++)
			{
				CFoundItem oItem = lstItems[i];
				string sEntryID = oItem.EntryID;
				int iRes = Hex2Binary(sEntryID, arData, ref posData);
				Globals.Log.Assert(iRes == 0, "CFoundGroup.ComputeIDsHash", "167");
			}
			Globals.Log.Assert(posData == cbData, "CFoundGroup.ComputeIDsHash", "posData == cbData");

			arDigest = hashAlgorithm.ComputeHash(arData); //always returns non-null array
			oHexDigest = new StringBuilder(arDigest.Length);
			for (int i = 0; i < arDigest.Length; i++)
			{
				oHexDigest.Append(arDigest[i].ToString("X2"));
			}
			return oHexDigest.ToString();
		}

		static string ComputeLMTsHash(List<CFoundItem> lstItems, HashAlgorithm hashAlgorithm)
		{
			byte[] arData = null;
			int cbData = 0, posData = 0;
			byte[] arDigest = null;
			// Each item contributes its 8-byte UTC FILETIME in machine byte order, so three items
			// give 24 bytes.
			cbData = lstItems.Count * 8;

			if (cbData == 0)
				return string.Empty;
			arData = new byte[cbData];

			for (int i = 0; i < lstItems.Count; i++)
			{
				CFoundItem oItem = lstItems[i];
				if (oItem.CachedProps == null)
				{
					Globals.Log.Assert(false, "CFoundGroup.ComputeLMTsHash", "oItem.CachedProps != null");
					continue;
				}
				long iLMT = oItem.CachedProps.LMT.ToFileTimeUtc();
				byte[] arLMT = BitConverter.GetBytes(iLMT);
				for (int j = 0; j < 8; j++)
				{
					arData[posData++] = arLMT[j];
				}
			}
			Globals.Log.Assert(posData == cbData, "CFoundGroup.ComputeLMTsHash", "posData == cbData");

			arDigest = hashAlgorithm.ComputeHash(arData); //always returns non-null array
			return Binary2Hex(arDigest);
		}

		/// <summary>
		/// Returns null for a null or empty array.
		/// </summary>
		static string Binary2Hex(byte[] arBin)
		{
			int ccbData = arBin == null ? 0 : arBin.Length;
			StringBuilder oSB = null;

			if (ccbData == 0)
				return null;
			oSB = new StringBuilder(ccbData * 2);
			for (int i = 0; i < ccbData; i++)
			{
				oSB.Append(arBin[i].ToString("X2"));
			}
			return oSB.ToString();
		}

		/// <summary>
		/// Writes sSrc.Length/2 bytes into arDst from iDst onward and advances iDst, so the caller
		/// must size the buffer. It returns -1 for null, empty or one-character input, 1 when the
		/// length is odd or a pair has a non-hex digit (that byte is written as 0), and 0
		/// otherwise. Upper-casing first accepts lowercase, so "0aFF" gives 0x0A, 0xFF.
		/// </summary>
		static int Hex2Binary(string sSrc, byte[] arDst, ref int iDst)
		{
			int cErrors = 0;
			int cbData = 0;

			if (string.IsNullOrEmpty(sSrc))
				return -1;
			if ((sSrc.Length & 1) == 1)
			{
				Globals.Log.Assert(false, "CFoundGroupHex2Binary", "sSrc.Length & 1");
				cErrors = 1;
			}
			cbData = sSrc.Length / 2;
			if (cbData == 0)
				return -1;
			sSrc = sSrc.ToUpper();
			for (int i = 0; i < cbData; i++)
			{
				int bHigh = "0123456789ABCDEF".IndexOf(sSrc[2 * i]);
				int bLow = "0123456789ABCDEF".IndexOf(sSrc[2 * i + 1]);
				if (bHigh < 0 || bLow < 0)
				{
					Globals.Log.Assert(false, "CFoundGroupHex2Binary", "sEntryID[*] is hexdigit");
					bHigh = 0;
					bLow = 0;
					cErrors = 1;
				}
				arDst[iDst] = (byte)((bHigh << 4) + bLow);
				iDst++;
			}
			return cErrors;
		}
	}
}
