/*
 * Keeps one found item from a duplicate search, identified by its EntryID and StoreID, together
 * with its selection flag, its processing result and the properties that conflicted when it was
 * compared. Result drives most of the behaviour: the Is* flags classify it, SetResult counts
 * Modified assignments, and every conflict description returns null unless it is Conflict.
 * Conflict keys arrive as one ';'-separated string through CConflicts.Init. They are sorted into a
 * fixed display order, then lazily folded into groups (name parts, multi-value fields, single
 * properties) and a filtered view of at most three groups. Descriptions read values from
 * CachedProps of this item and of the original, so those must be set before the descriptions are
 * requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DuplicateRemover
{
	#region CFoundItem - Final

	/// <summary>
	/// Created with a null CachedProps and an empty CConflicts bound to itself; Result holds the
	/// enum's zero value until first set.
	/// </summary>
	internal class CFoundItem
	{

		#region Public

		private const string MODULENAME = "CFoundItem";
		#region Properties

		#region Data

		#region string EntryID


		public string EntryID
		{
			get;
			private set;
			}
		#endregion //EntryID

		#region string StoreID


		public string StoreID
		{
			get;
			private set;
			}
		#endregion //StoreID

		#region string Key {get;}


		public string Key
		{
			get
			{
				#region 
				// The key depends only on EntryID and StoreID, so two items with the same pair
				// share a key whatever their DuplicateIndex or Result.
				return EntryStoreID.GetKey(this.EntryID, this.StoreID);
				#endregion //
				}//Key.get
			}
		#endregion //Key

		#region int? DuplicateIndex {get;}

		//indexed from 0; null means: not set
		public int? DuplicateIndex
		{
			get;
			private set;
			}
		#region Dbg - int DuplicateIndexValue


		public int DuplicateIndexValue
		{
			get
			{
				#region
				// -1 stands for an unset index, so callers can print or compare it without
				// handling null; a set index is 0 or more.
				return (this.DuplicateIndex != null ? this.DuplicateIndex.Value : -1);
				#endregion //
				}
		}
		#endregion //Dbg
		#endregion //DuplicateIndex

		#region CFoundItemProps CachedProps {get;set;}
		/// <summary>Props snapshot</summary>
		/// <remarks>Data present DURING all internal methods<br/>
		/// At the moment is set only in 
		/// WHOLE BUNCH of cases DE_CompareItems, DE_MergeDuplicates, DE_HandleRemovingDuplicates,  
		/// AND ALSO in __CFoundItemsDisplayer__ <br />
		/// ...В общем не стоит на ней основываться<br/>
		/// Когда они устаревают, то они приводят <b>к росту памяти</b> 
		/// (ибо ссылки на IMessage прибавляются)
		/// </remarks>
		public CFoundItemProps CachedProps
		{
			get;
			set;
			}
		#endregion //CachedProps

		#endregion //Data
		#region Selected
		/// <summary>
		/// Items start selected, but selection alone is not enough for processing; see
		/// IsSelected4Processing.
		/// </summary>
		private bool m_bSelected = true;


		public bool Selected
		{
			get
			{
				#region
				return (this.m_bSelected);
				#endregion //
				}
			set
			{
				#region
				this.SetSelected(value);
				#endregion //
				}
			}

		public bool IsSelected4Processing
		{
			get
			{
				#region
				// Both must hold: a selected item whose Result is Skipped, for example, is not
				// processed.
				return (this.Selected && this.IsSelectable4Processing);
				#endregion //
				}
			}

		public bool IsSelectable4Processing
		{
			get
			{
				#region
				// An item leaves processing once it is deleted or merged, skipped, dismissed, or
				// failed with ErrorDelete; other error results still count as selectable.
				return (!this.IsKilled && !this.IsSkipped && !this.IsUnrecoverableError && !this.IsDismissed);
				#endregion //
				}
			}
		#endregion //Selected


		#region EFoundItemResult Result

		/// <summary>Comparsion/Process result</summary>
		/// <remarks>Example: Already normalized item. Not Duplicate item. Merge conflict :) </remarks>
		public EFoundItemResult Result
		{
			get
			{
				#region
				return (this.m_eResult);
				#endregion //
				}
			set
			{
				#region
				this.SetResult(value);
				#endregion //
				}
			}

		public bool IsKilled
		{
			get
			{
				#region
				// Both Deleted and Merged count as killed.
				return (this.m_eResult == EFoundItemResult.Deleted || this.m_eResult == EFoundItemResult.Merged);
				#endregion //
				}
			}

		public bool IsSkipped
		{
			get
			{
				#region
				return (this.m_eResult == EFoundItemResult.Skipped);
				#endregion //
				}
			}

		public bool IsError
		{
			get
			{
				#region
				// Any result whose enum value is negative counts as an error.
				return (this.m_eResult < 0);
				#endregion //
				}
			}

		public bool IsUnrecoverableError
		{
			get
			{
				#region 
				// Only ErrorDelete is unrecoverable, and among error results only it blocks
				// IsSelectable4Processing.
				return (this.m_eResult == EFoundItemResult.ErrorDelete);
				#endregion //
				}
			}

		public bool IsDismissed
		{
			get
			{
				#region
				return (this.m_eResult == EFoundItemResult.Dismissed);
				#endregion //
				}
			}

		#endregion //Result

		#region CConflicts Conflicts

		#region CC Conflicts


		/// <summary>Merge Properties</summary>
		/// <remarks>DO_NOT_USE_CYCLIC_REFERENCE</remarks>
		public class CConflicts
		{
		private const string MODULENAME = "CFoundItem.CConflicts";

		#region Public
		#region Props

		#region int Count - public

		public int Count
		{
			get
			{
				#region
				// There are no keys until Init is called with a non-blank string, so until then
				// Count is 0 and every indexed accessor returns null.
				if (m_arPropKeys != null)
					return m_arPropKeys.Length;
				return 0;
				#endregion //
				}
			}
		#endregion //Count

		#region string PropKey(int)
		/// <summary>Only Conflicting property keys :</summary>
		/// <param name="i">0-based index</param>
		/// <returns></returns>
		public string PropKey(int i)
		{
			#region
			// Out-of-range indexes return null rather than throwing; the private helpers rely on
			// this to turn a bad index into a null key.
			if ((i >= 0) && (i < this.Count))
				return m_arPropKeys[i];
			return null;
			#endregion //
			}
		#endregion //PropKey

		#region string PropName(int) - GetPropName
		/// <summary>Only Conflicting property TRANSL name</summary>
		/// <param name="i">0-based index</param>
		/// <returns></returns>
		public string PropName(int i)
		{
			#region
			if ((i >= 0) && (i < this.Count))
				return this.GetPropName(i);
			return null;
			#endregion //
			}
		#endregion //PropName

		#region string Desc(int i) - GetDesc
		/// <summary>Non Logged-In Desc</summary>
		/// <param name="i">0-based index</param>
		/// <returns></returns>
		/// <remarks>"Value1"</remarks>
		public string Desc(int i)
		{
			#region
			if ((i >= 0) && (i < this.Count))
				return GetDesc(i);
			return null;
			#endregion //
			}
		#endregion //Desc

		#region string DescFull(int i) - GetDescFull
		/// <summary>Non Logged-IN Long desc</summary>
		/// <param name="i">0-based index</param>
		/// <remarks>"Phone(1): Value1 vs. Value2"</remarks>
		public string DescFull(CFoundItem oOriginal, int i)
		{
			#region
			// oOriginal is the item this one is compared against; its cached values form the
			// second value in the full text.
			if ((i >= 0) && (i < this.Count))
				return GetDescFull(oOriginal, i);
			return null;
			#endregion //
			}
		#endregion //DescFull
		#endregion //Props

		#region Methods

		#region ctor
		public CConflicts(CFoundItem parent)
		{
			#region
			// The back-reference lets every description check the parent's Result and read its
			// CachedProps.
			m_parent = parent;
			#endregion //
			}
		#endregion //ctor

		#region Init
		/// <summary>Sets conflicting property keys</summary>
		/// <param name="sPropKeys">Keys separated by ';'</param>
		public void Init(string sPropKeys)
		{
			#region
			// The keys are reset first, so a blank string leaves the collection empty instead of
			// keeping the previous keys.
			m_arPropKeys = null;
			if (string.IsNullOrWhiteSpace(sPropKeys))
				return;
			// Only the whole string is trimmed before the split on ';'. A key such as ' B' keeps
			// its space, and a trailing ';' yields an empty key, which the name and description
			// helpers report as 'Unknown'.
			m_arPropKeys = sPropKeys.Trim().Split(new char[] { ';' });
			// The keys are sorted in place before the caches are dropped, so groups are later
			// built from keys in display order.
			SoftInDisplayOrder();
			// The filtered grouping cache is cleared too, so it is rebuilt from the new keys.
			m_lstGrouppedProps_ = null;
			m_lstGrouppedPropsF_ = null;
			#endregion //
			}
		#endregion //Init

		#region int FindKey(string)
		/// <returns>0-based index or -1 if not found</returns>
		public int FindKey(string sKey)
		{
			#region
			// Linear search that returns the first exact, case-sensitive match.
			for (int i = 0; i < this.Count; i++)
			{
				if (sKey == PropKey(i))
					return i;
				}
			return -1;
			#endregion //
			}
		#endregion //FindKey
		#endregion //Methods
		#endregion //Public

		#region Group Props
		#region Props
		#region int GrouppedCount {get;}

		public int GrouppedCount
		{
			get
			{
				#region
				// Reading the count builds the group cache on first use.
				return m_lstGrouppedProps.Count;
				#endregion //
				}
			}
		#endregion //GrouppedCount

		#region EGroup GrouppedType(int)

		/// <param name="i">0-based index</param>
		/// <returns></returns>
		public EGroup GrouppedType(int i)
		{
			#region
			// There is no bounds check here, so an out-of-range index throws from the List
			// indexer, unlike GrouppedPropNames and GrouppedDesc, which return 'Unknown'.
			return m_lstGrouppedProps[i].GroupType;
			#endregion //
			}

		#endregion //GrouppedType

		#region string GrouppedPropNames(int)

		/// <param name="i">0-based index</param>
		/// <returns></returns>
		public string GrouppedPropNames(int i)
		{
			#region
			return GetGrouppedPropNames(i);
			#endregion //
			}
		#endregion //GrouppedPropNames

		#region string GrouppedDesc(int) - 

		/// <summary>Non Logged-In Grouped Desc</summary>
		/// <param name="i">0-based index</param>
		/// <returns></returns>
		/// <remarks>"Phone1: 666-666. (Groupped items)."<br />
		/// Result: <seealso href="ConflictDesc.png" /></remarks>
		public string GrouppedDesc(int i)
		{
			#region
			return GetGrouppedDesc(i);
			#endregion //
			}
		#endregion //GrouppedDesc

		#region string GrouppedDescFull - 

		/// <summary>Non Logged-IN Long Desc for a Group of properties</summary>
		/// <param name="i">0-based index</param>
		/// <remarks>"Phone(1): Value1 vs. Value2"</remarks>
		public string GrouppedDescFull(CFoundItem oOriginal, int i)
		{
			#region
			return GetGrouppedDescFull(oOriginal, i);
			#endregion //
			}
		#endregion //GrouppedDescFull

		#region string GrouppedDescFull4All

		/// <summary>Non Logged-IN Long desc all found conflicts</summary>
		/// <remarks>"LongDesc for group 1
		/// 
		/// LongDesc for group 2"<br />
		/// Result: <seealso href="ConflictLongDesc.png" />
		/// </remarks>
		public string GrouppedDescFull4All(CFoundItem oOriginal)
		{
			#region
			return GetGrouppedDescFull4All(oOriginal);
			#endregion //
			}
		#endregion //GrouppedDescFull4All
		#endregion //Props
		#endregion //Group Props
		#region Group Props - Filtered

		#region Props

		#region int GrouppedCountF {get;}

		public int GrouppedCountF
		{
			get
			{
				#region
				return m_lstGrouppedPropsF.Count;
				#endregion //
				}
			}
		#endregion //GrouppedCountF

		#region EGroup GrouppedTypeF(int)
		/// <param name="i">0-based index</param>
		/// <returns></returns>
		public EGroup GrouppedTypeF(int i)
		{
			#region
			return m_lstGrouppedPropsF[i].GroupType;
			#endregion //
			}

		#endregion //GrouppedTypeF

		#region string GrouppedPropNamesF(int)

		/// <param name="i">0-based index</param>
		/// <returns></returns>
		public string GrouppedPropNamesF(int i)
		{
			#region
			// An out-of-range index passes null to the helper, which asserts and returns 'Unknown'
			// when Result is Conflict, and null otherwise.
			return (GetGrouppedPropNames(i >= 0 && i < m_lstGrouppedPropsF.Count ? m_lstGrouppedPropsF[i] : null));
			#endregion //
			}
		#endregion //GrouppedPropNamesF

		#region string GrouppedDescF - public - PropDesc(Filtered)

		/// <summary>Non Logged-In Grouped Desc</summary>
		/// <param name="i">0-based index</param>
		/// <returns></returns>
		/// <remarks>"Phone1: 666-666. (Groupped items)."</remarks>
		public string GrouppedDescF(int i)
		{
			#region
			return (GetGrouppedDesc(i >= 0 && i < m_lstGrouppedPropsF.Count ? m_lstGrouppedPropsF[i] : null));
			#endregion //
			}
		#endregion //GrouppedDesc
		#endregion //Props
		#endregion //Group Props - Filtered

		#region Private

		#region Data
		/// <summary>
		/// Static and shared by all instances; mapDisplayOrder builds it once, on first access.
		/// </summary>
		private static Dictionary<string, int> mapDisplayOrder_;
		private CFoundItem m_parent;
		private string[] m_arPropKeys;
		/// <summary>
		/// Null means not built yet; the getters below rebuild the list lazily after Init clears
		/// it.
		/// </summary>
		private List<CGroup> m_lstGrouppedProps_;
		private List<CGroup> m_lstGrouppedPropsF_;
		#endregion //Data

		#region PP m_lstGrouppedProps - List<CGroup>

		#region --> m_lstGrouppedProps

		private List<CGroup> m_lstGrouppedProps
		{
			get
			{
				#region
				return (m_lstGrouppedProps_get());
				#endregion //
				}
			}
		#endregion //m_lstGrouppedProps

		#region PP m_lstGrouppedPropsF - List<CGroup> - Filtered


		private List<CGroup> m_lstGrouppedPropsF
		{
			get
			{
				#region
				return (m_lstGrouppedPropsF_get());
				#endregion //
				}
		}
		#endregion //m_lstGrouppedPropsF
		#endregion //PP

		#region Display order

		private static Dictionary<string, int> mapDisplayOrder
		{
			get
			{
				#region
				// Ranks run from 0 in listed order: Type 0, Title 1, FirstName 2, MiddleName 3,
				// LastName 4, and so on through AnyPhone 8, AnyEmailAddress 9, AnyAddress 10, up
				// to Gender 18.
				if (mapDisplayOrder_ == null)
				{
					int nOrder = 0;
					mapDisplayOrder_ = new Dictionary<string, int>();
					mapDisplayOrder_["Contact.Type"] = nOrder++;
					mapDisplayOrder_["Contact.Title"] = nOrder++;
					mapDisplayOrder_["Contact.FirstName"] = nOrder++;
					mapDisplayOrder_["Contact.MiddleName"] = nOrder++;
					mapDisplayOrder_["Contact.LastName"] = nOrder++;
					mapDisplayOrder_["Contact.Suffix"] = nOrder++;
					mapDisplayOrder_["Contact.CompanyName"] = nOrder++;
					mapDisplayOrder_["Contact.Department"] = nOrder++;
					mapDisplayOrder_["Contact.AnyPhone"] = nOrder++;
					mapDisplayOrder_["Contact.AnyEmailAddress"] = nOrder++;
					mapDisplayOrder_["Contact.AnyAddress"] = nOrder++;
					mapDisplayOrder_["Contact.IMAddress"] = nOrder++;
					mapDisplayOrder_["Contact.OfficeLocation"] = nOrder++;
					mapDisplayOrder_["Contact.NickName"] = nOrder++;
					mapDisplayOrder_["Contact.Birthday"] = nOrder++;
					mapDisplayOrder_["Contact.Anniversary"] = nOrder++;
					mapDisplayOrder_["Contact.CustomerID"] = nOrder++;
					mapDisplayOrder_["Contact.GovernmentIDNumber"] = nOrder++;
					mapDisplayOrder_["Contact.Gender"] = nOrder++;
					}
				return mapDisplayOrder_;
				#endregion //
				}
			}

		/// <summary>Sorts property keys in display order, if they are not sorted yet</summary>
		private void SoftInDisplayOrder()
		{
			#region
			// Keys missing from the map get int.MaxValue, so they sort after all known keys.
			int cKeys = (m_arPropKeys == null ? 0 : m_arPropKeys.Length);
			bool bUnsorted = false;

			// A first pass checks whether the ranks are already non-decreasing and skips the sort
			// if they are. For example, 'Contact.LastName;Contact.FirstName' has ranks 4 then 2;
			// since 4 > 2, bUnsorted is set and the sort yields FirstName, LastName.
			if (cKeys >= 2)
			{
				int nOrderPrev;
				if (!mapDisplayOrder.TryGetValue(m_arPropKeys[0], out nOrderPrev))
					nOrderPrev = int.MaxValue;
				for (int i = 1; i < cKeys; i++)
				{
					int nOrder;
					if (!mapDisplayOrder.TryGetValue(m_arPropKeys[i], out nOrder))
						nOrder = int.MaxValue;
					if (nOrderPrev > nOrder)
					{
						bUnsorted = true;
						break;
						}
					nOrderPrev = nOrder;
					}
				}

			if (bUnsorted)
			{
				List<KeyValuePair<string, int>> lstKeys = new List<KeyValuePair<string, int>>();
				for (int i = 0; i < cKeys; i++)
				{
					int nOrder;
					if (!mapDisplayOrder.TryGetValue(m_arPropKeys[i], out nOrder))
						nOrder = int.MaxValue;
					lstKeys.Add(new KeyValuePair<string, int>(m_arPropKeys[i], nOrder));
					}
				// List.Sort is not stable, so keys of equal rank, such as several unknown keys,
				// may change their relative order.
				lstKeys.Sort(SoftInDisplayOrder_Cmp);
				for (int i = 0; i < cKeys; i++)
					m_arPropKeys[i] = lstKeys[i].Key;
				}
			#endregion //
			}

		private static int SoftInDisplayOrder_Cmp(KeyValuePair<string, int> x, KeyValuePair<string, int> y)
		{
			#region
			if (x.Value < y.Value)
				return -1;
			if (x.Value > y.Value)
				return 1;
			return 0;
			#endregion //
			}
		#endregion //Display order

		#region GetPropName

		private string GetPropName(int i)
		{
			#region
			return GetPropName(PropKey(i));
			#endregion //
			}

		private string GetPropName(string propKey)
		{
			#region
			// Every description helper returns null unless the parent's Result is Conflict, and
			// checks this before any other input.
			if (m_parent.Result != EFoundItemResult.Conflict)
				return null;
			if (string.IsNullOrEmpty(propKey))
			{
				Globals.Log.Assert(false, "CFoundItem.CConflicts.GetPropName", "142");
				return "Unknown";
				}
			switch (propKey)
			{
				case "Contact.Title":
					// Each known key maps to a translated label from Globals.Lang; unknown keys
					// assert and fall back to 'Unknown'.
					return Globals.Lang["LID_PROPC_TITLE"];
				case "Contact.FirstName":
					return Globals.Lang["LID_PROPC_FIRSTNAME"];
				case "Contact.MiddleName":
					return Globals.Lang["LID_PROPC_MIDDLENAME"];
				case "Contact.LastName":
					return Globals.Lang["LID_PROPC_LASTNAME"];
				case "Contact.Suffix":
					return Globals.Lang["LID_PROPC_SUFFIX"];
				case "Contact.Birthday":
					return Globals.Lang["LID_PROPC_BIRTHDAY"];
				case "Contact.Anniversary":
					return Globals.Lang["LID_PROPC_ANNIVERSARY"];
				case "Contact.IMAddress":
					return Globals.Lang["LID_PROPC_IMADDRESS"];
				case "Contact.NickName":
					return Globals.Lang["LID_PROPC_NICKNAME"];
				case "Contact.CustomerID":
					return Globals.Lang["LID_PROPC_CUSTOMERID"];
				case "Contact.GovernmentIDNumber":
					return Globals.Lang["LID_PROPC_GOVERNMENTIDNUMBER"];
				case "Contact.Gender":
					return Globals.Lang["LID_PROPC_GENDER"];
				case "Contact.CompanyName":
					return Globals.Lang["LID_PROPC_COMPANYNAME"];
				case "Contact.Department":
					return Globals.Lang["LID_PROPC_DEPARTMENT"];
				case "Contact.OfficeLocation":
					return Globals.Lang["LID_PROPC_OFFICELOCATION"];
				case "Contact.Type":
					return Globals.Lang["LID_PROPC_CONTACT_TYPE"];
				case "Contact.AnyAddress":
					return Globals.Lang["LID_PROPC_ADDRESSES"];
				case "Contact.AnyEmailAddress":
					return Globals.Lang["LID_PROPC_EMAILS"];
				case "Contact.AnyPhone":
					return Globals.Lang["LID_PROPC_PHONES"];
				default:
					Globals.Log.Assert(false, "CFoundItem.CConflicts.GetPropName", "177");
					return "Unknown";
				}
			#endregion //
			}
		#endregion //GetPropName

		#region GetDesc

		private string GetDesc(int i)
		{
			#region
			return GetDesc(PropKey(i));
			#endregion //
			}

		private string GetDesc(string propKey)
		{
			#region
			if (m_parent.Result != EFoundItemResult.Conflict)
				return null;
			if (string.IsNullOrEmpty(propKey))
			{
				Globals.Log.Assert(false, "CFoundItem.CConflicts.GetDesc", "142");
				return "Unknown";
				}
			switch (propKey)
			{
				// Contact type and the three multi-value keys get fixed texts; every other key
				// shows this item's display value in the LID_CONFLICT_DESC format.
				case "Contact.Type":
					return Globals.Lang["LID_CONFLICT_DESC_CONTACT_TYPE"];
				case "Contact.AnyAddress":
				case "Contact.AnyEmailAddress":
				case "Contact.AnyPhone":
					return Globals.Lang["LID_CONFLICT_DESC_OVERFLOW2"];
				}
			// Requires the parent's CachedProps, which is null after construction.
			return string.Format(Globals.Lang["LID_CONFLICT_DESC"], m_parent.CachedProps.GetDisplayValue(propKey));
			#endregion //
			}
		#endregion //GetDesc

		#region GetDescFull

		private string GetDescFull(CFoundItem oOriginal, int i)
		{
			#region
			return GetDescFull(oOriginal, PropKey(i), GetPropName(i));
			#endregion //
			}

		private string GetDescFull(CFoundItem oOriginal, string propKey, string propName)
		{
			#region
			if (m_parent.Result != EFoundItemResult.Conflict)
				return null;
			if (string.IsNullOrEmpty(propKey))
			{
				Globals.Log.Assert(false, "CFoundItem.CConflicts.GetDescFull", "142");
				return "Unknown";
				}
			// Without an original there is nothing to compare against, so this asserts and falls
			// back to the short description.
			if (oOriginal == null)
			{
				Globals.Log.Assert(false, "CFoundItem.CConflicts.GetDescFull", "244");
				return GetDesc(propKey);
				}
			if (propKey == "Contact.AnyAddress" || propKey == "Contact.AnyEmailAddress" || propKey == "Contact.AnyPhone")
			{
				// Multi-value keys show only the quoted, translated property name, not their
				// values.
				return string.Format(Globals.Lang["LID_CONFLICT_DESC_OVERFLOW_FULL"],
					string.Format("\"{0}\"", GetPropName(propKey)));
				}
			// Format arguments: {0} is the property name, {1} this item's value and {2} the
			// original's value, so both items' CachedProps must be set.
			return string.Format(Globals.Lang["LID_CONFLICT_DESC_FULL"], propName,
				m_parent.CachedProps.GetDisplayValue(propKey),
				oOriginal.CachedProps.GetDisplayValue(propKey));
			#endregion //
			}
		#endregion //GetDescFull

		#region GetGrouppedPropNames

		private string GetGrouppedPropNames(int i)
		{
			#region
			return GetGrouppedPropNames(i >= 0 && i < m_lstGrouppedProps.Count ? m_lstGrouppedProps[i] : null);
			#endregion //
			}

		private string GetGrouppedPropNames(CGroup oGrp)
		{
			#region
			string strRes = null;

			if (m_parent.Result != EFoundItemResult.Conflict)
				return null;
			if (oGrp == null)
			{
				Globals.Log.Assert(false, "CFoundItem.CConflicts.GetGrouppedPropNames", "142");
				return "Unknown";
				}
			switch (oGrp.GroupType)
			{
				// A single-key group is labelled by its one property name and a full-name group by
				// a fixed label. A multi-value group joins its names with ' & ', so AnyPhone and
				// AnyAddress give their two translated names as 'X & Y'.
				case EGroup.None:
					strRes = GetPropName(oGrp.PropKeys[0]);
					break;
				case EGroup.Fullname:
					strRes = Globals.Lang["LID_PROPC_FULLNAME"];
					break;
				case EGroup.NotEnoughEmpties:
					strRes = string.Empty;
					for (int i = 0; i < oGrp.PropCount; i++)
					{
						strRes += string.Format("{0}{1}", (i == 0 ? "" : " & "), GetPropName(oGrp.PropKeys[i]));
						}
					break;
				default:
					Globals.Log.Assert(false, "CFoundItem.CConflicts.GetGrouppedPropNames", "384");
					break;
				}
			return strRes;
			#endregion //
			}
		#endregion //GetGrouppedPropNames

		#region GetGrouppedDesc

		private string GetGrouppedDesc(int i)
		{
			#region
			return GetGrouppedDesc(i >= 0 && i < m_lstGrouppedProps.Count ? m_lstGrouppedProps[i] : null);
			#endregion //
			}

		private string GetGrouppedDesc(CGroup oGrp)
		{
			#region
			if (m_parent.Result != EFoundItemResult.Conflict)
				return null;
			if (oGrp == null)
			{
				Globals.Log.Assert(false, "CFoundItem.CConflicts.GetGrouppedDesc", "365");
				return "Unknown";
				}
			switch (oGrp.GroupType)
			{
				case EGroup.Fullname:
					// The cast assumes the parent's cached props are contact props; any other
					// runtime type throws InvalidCastException.
					return string.Format(Globals.Lang["LID_CONFLICT_DESC"],
						((CFoundItemProps4Contact)m_parent.CachedProps).FullNameFromParts);
				case EGroup.NotEnoughEmpties:
					return Globals.Lang["LID_CONFLICT_DESC_OVERFLOW2"];
				case EGroup.None:
				default:
					// Unknown group types assert here and are then treated like a single-key
					// group.
					Globals.Log.Assert(oGrp.GroupType == EGroup.None, "CFoundItem.CConflicts.GetGrouppedDesc", "379");
					if (oGrp.PropKeys[0] == "Contact.Type")
						return Globals.Lang["LID_CONFLICT_DESC_CONTACT_TYPE"];
					return string.Format(Globals.Lang["LID_CONFLICT_DESC"],
						m_parent.CachedProps.GetDisplayValue(oGrp.PropKeys[0]));
				}
			#endregion //
			}
		#endregion //GetGrouppedDesc

		#region GetGrouppedDescFull

		private string GetGrouppedDescFull(CFoundItem oOriginal, int i)
		{
			#region
			string strRes = null;
			string sNames = null;
			CGroup oGrp = null;

			if (m_parent.Result != EFoundItemResult.Conflict)
				return null;
			oGrp = (i >= 0 && i < m_lstGrouppedProps.Count ? m_lstGrouppedProps[i] : null);
			if (oGrp == null)
			{
				Globals.Log.Assert(false, "CFoundItem.CConflicts.GetGrouppedDescFull", "142");
				return "Unknown";
				}
			switch (oGrp.GroupType)
			{
				case EGroup.None:
					// Single-key groups reuse the per-key full description, including its
					// multi-value and null-original handling.
					strRes = GetDescFull(oOriginal, oGrp.PropKeys[0], GetPropName(oGrp.PropKeys[0]));
					break;
				case EGroup.Fullname:
					// Full-name groups compare the names assembled from parts on both items, so
					// this branch needs oOriginal with contact CachedProps.
					strRes = string.Format(Globals.Lang["LID_CONFLICT_DESC_FULL"],
						Globals.Lang["LID_PROPC_FULLNAME"],
						((CFoundItemProps4Contact)m_parent.CachedProps).FullNameFromParts,
						((CFoundItemProps4Contact)oOriginal.CachedProps).FullNameFromParts);
					break;
				case EGroup.NotEnoughEmpties:
					sNames = string.Empty;
					for (int iKey = 0; iKey < oGrp.PropCount; iKey++)
					{
						// Names are quoted and joined with ' & ', so two keys give "A" & "B".
						sNames += string.Format("{0}\"{1}\"", (iKey == 0 ? "" : " & "), GetPropName(oGrp.PropKeys[iKey]));
						}
					strRes = string.Format(Globals.Lang["LID_CONFLICT_DESC_OVERFLOW_FULL"], sNames);
					break;
				default:
					Globals.Log.Assert(false, "CFoundItem.CConflicts.GetGrouppedDescFull", "384");
					break;
				}
			//tabs are indents, needed only when there are several groups
			strRes = strRes.Replace("\t", (m_lstGrouppedProps.Count <= 1 ? "" : "    "));
			return strRes;
			#endregion //
			}

		private string GetGrouppedDescFull4All(CFoundItem oOriginal)
		{
			#region
			string strRes = null;

			// With no keys there are no groups, so null is returned instead of an empty string.
			if (this.Count <= 0)
				return null;
			if (m_parent.Result != EFoundItemResult.Conflict)
				return null;
			strRes = string.Empty;
			for (int i = 0; i < m_lstGrouppedProps.Count; i++)
			{
				string sDesc = GetGrouppedDescFull(oOriginal, i);
				if (!string.IsNullOrEmpty(sDesc))
				{
					// Groups are joined with a newline; null or empty descriptions are skipped, so
					// no blank lines appear.
					strRes += string.Format("{0}{1}", (strRes.Length > 0 ? "\n" : ""), sDesc);
					}
				}
			return strRes;
			#endregion //
			}
		#endregion //GetGrouppedDescFull

		#region Groups building

		private List<CGroup> m_lstGrouppedProps_get()
		{
			#region
			// Built once per Init by walking the keys in display order. A group is placed where
			// the first name part or first multi-value key appears, and the rest of that kind are
			// collected into it.
			if (m_lstGrouppedProps_ == null)
			{
				List<string> lstNameKeys = null;
				int iNameGroup = -1;
				List<string> lstOverflowKeys = null;
				int iOverflowGroup = -1;

				m_lstGrouppedProps_ = new List<CGroup>();
				for (int i = 0; i < this.Count; i++)
				{
					string sKey = PropKey(i);
					switch (sKey)
					{
						case "Contact.FirstName":
						case "Contact.MiddleName":
						case "Contact.LastName":
						case "Contact.Title":
						case "Contact.Suffix":
							//all parts of the name go to one place in the list
							if (lstNameKeys == null)
							{
								// This placeholder sits where the first name part appears. It is
								// replaced below by a Fullname group only if more than one name
								// part is present, so a lone FirstName stays a plain single-key
								// group.
								m_lstGrouppedProps_.Add(new CGroup(sKey));
								iNameGroup = m_lstGrouppedProps_.Count - 1;
								lstNameKeys = new List<string>();
								}
							lstNameKeys.Add(sKey);
							break;
						case "Contact.AnyPhone":
						case "Contact.AnyEmailAddress":
						case "Contact.AnyAddress":
							//all multi-value properties go to one place in the list
							if (lstOverflowKeys == null)
							{
								// A lone multi-value key already forms a NotEnoughEmpties group;
								// if there are more, this placeholder is replaced below by one
								// group holding them all.
								m_lstGrouppedProps_.Add(new CGroup(EGroup.NotEnoughEmpties, new string[] { sKey }));
								iOverflowGroup = m_lstGrouppedProps_.Count - 1;
								lstOverflowKeys = new List<string>();
								}
							lstOverflowKeys.Add(sKey);
							break;
						default:
							m_lstGrouppedProps_.Add(new CGroup(sKey));
							break;
						}
					}
				// Example: keys Type, FirstName, LastName, AnyPhone, AnyAddress, NickName give
				// four groups: None[Type], Fullname[FirstName, LastName],
				// NotEnoughEmpties[AnyPhone, AnyAddress], None[NickName].
				if (iNameGroup >= 0 && lstNameKeys.Count > 1)
					m_lstGrouppedProps_[iNameGroup] = new CGroup(EGroup.Fullname, lstNameKeys.ToArray());
				if (iOverflowGroup >= 0 && lstOverflowKeys.Count > 1)
					m_lstGrouppedProps_[iOverflowGroup] = new CGroup(EGroup.NotEnoughEmpties, lstOverflowKeys.ToArray());
				}
			return m_lstGrouppedProps_;
			#endregion //
			}

		/// <summary>At most 3 groups: contact type, full name and multi-value properties first</summary>
		private List<CGroup> m_lstGrouppedPropsF_get()
		{
			#region
			// Three or fewer groups need no filtering, and the unfiltered list itself is returned
			// without being stored in m_lstGrouppedPropsF_.
			if (m_lstGrouppedProps.Count <= 3)
				return m_lstGrouppedProps;
			if (m_lstGrouppedPropsF_ == null)
			{
				List<CGroup> lstRes = new List<CGroup>();
				CGroup oTypeGroup = null;
				CGroup oNameGroup = null;
				CGroup oOverflowGroup = null;

				// Continuing the example above: the Type, Fullname and multi-value groups are held
				// aside and NickName goes to lstRes. After the three inserts at 0 the order is
				// Type, Fullname, multi-value, NickName, and trimming to three drops NickName.
				foreach (CGroup oGrp in m_lstGrouppedProps)
				{
					switch (oGrp.GroupType)
					{
						case EGroup.None:
							if (oGrp.PropKeys[0] == "Contact.Type")
								oTypeGroup = oGrp;
							else
								lstRes.Add(oGrp);
							break;
						case EGroup.Fullname:
							oNameGroup = oGrp;
							break;
						case EGroup.NotEnoughEmpties:
							oOverflowGroup = oGrp;
							break;
						}
					}
				// Inserting at 0 in reverse order puts the type group first, then the full name,
				// then the multi-value group, ahead of the remaining single groups.
				if (oOverflowGroup != null)
					lstRes.Insert(0, oOverflowGroup);
				if (oNameGroup != null)
					lstRes.Insert(0, oNameGroup);
				if (oTypeGroup != null)
					lstRes.Insert(0, oTypeGroup);
				if (lstRes.Count > 3)
					lstRes.RemoveRange(3, lstRes.Count - 3);
				m_lstGrouppedPropsF_ = lstRes;
				}
			return m_lstGrouppedPropsF_;
			#endregion //
			}
		#endregion //Groups building
		#endregion //Private

		#region CGroup

		/// <summary>
		/// A group of one or more property keys; PropKeys[0] is the key used for single-key groups.
		/// </summary>
		public class CGroup
		{
			public EGroup GroupType
			{
				get;
				private set;
				}

			public string[] PropKeys
			{
				get;
				private set;
				}

			public int PropCount
			{
				get
				{
					#region
					if (PropKeys != null)
						return PropKeys.Length;
					return 0;
					#endregion //
					}
				}

			/// <summary>
			/// A single key always forms a None group.
			/// </summary>
			public CGroup(string sKey)
				: this(EGroup.None, new string[] { sKey })
			{
				}

			public CGroup(EGroup eType, string[] arKeys)
			{
				#region
				GroupType = eType;
				PropKeys = arKeys;
				#endregion //
				}
			}
		#endregion //CGroup

		#region EGroup

		/// <summary>
		/// None is one property on its own, Fullname collects several name parts, and
		/// NotEnoughEmpties collects the phone, e-mail and address keys.
		/// </summary>
		public enum EGroup
		{
			None = 0,
			Fullname = 1,
			NotEnoughEmpties = 2,
			}
		#endregion //EGroup
		}
		#endregion //CC Conflicts

		/// <summary>Conflicts data</summary>
		public CConflicts Conflicts
		{
			get;
			private set;
			}
		#endregion //Conflicts
		#region ModificationCount {get;}

		//num of modifications as original / automerged
		private int m_cModifiedAsOriginal = 0;
		/// <summary>
		/// Counts how many times Result was set to Modified, including repeated sets of the same
		/// value; it never decreases.
		/// </summary>
		public int ModificationCount
		{
			get
			{
				#region
				return (m_cModifiedAsOriginal);
				#endregion //
				}
			}
		#endregion //ModificationCount
		#endregion //Properties
		#region Methods

		#region ctor
		/// <summary>
		/// Conflicts is created empty and bound to this item; CachedProps starts null and must be
		/// set before descriptions that read values.
		/// </summary>
		public CFoundItem(string EntryID, string StoreID, int? DuplicateIndex = null)
		{
			#region
			this.EntryID = EntryID;
			this.StoreID = StoreID;
			this.DuplicateIndex = DuplicateIndex;
			this.CachedProps = null;
			this.Conflicts = new CConflicts(this);
			#endregion //
			}
		#endregion //ctor - Create
		#region Private

		private void SetResult(EFoundItemResult eResult)
		{
			#region
			// The counter increments on every assignment of Modified, before the result is stored.
			if (eResult == EFoundItemResult.Modified)
				m_cModifiedAsOriginal++;
			m_eResult = eResult;
			#endregion //
			}

		private void SetSelected(bool bSelected)
		{
			#region
			m_bSelected = bSelected;
			#endregion //
			}
		#endregion //Private
		#endregion //Methods
		#endregion //Public

		#region Private

		#region Data
		/// <summary>
		/// Holds the enum's zero value until Result is first set.
		/// </summary>
		private EFoundItemResult m_eResult;
		#endregion //Data
		#endregion //Private
		}
	#endregion //CFoundItem - Final
	}
