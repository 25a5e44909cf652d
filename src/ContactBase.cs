/*
 * Keeps an in-memory index of one store's contacts so a partly typed contact can get autocomplete
 * lists and have its missing fields filled from existing ones, with every match made
 * case-insensitively. Sync_ walks the store's folders through Redemption RDO objects and fills
 * each folder's item map. AddToDictionaries and RemoveFromDictionaries keep five sorted
 * multi-dictionaries (first name, last name, email, company, phone) in step with those maps.
 * Restrict and Find_ start from the shortest candidate list among the given criteria and recheck
 * every candidate, allowing mail-derived items to have first and last names swapped; Find builds
 * on Find_ and CountContacts to decide which completed fields are unambiguous. Save and Load carry
 * the folder and item data through XML, re-indexing only the items that were indexed when saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Redemption;
using Wintellect.PowerCollections;
using JaldaRel.IO;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

namespace DuplicateRemover
{
  partial class ContactBase
  {
    private const string dbgMODULENAME = "ContactBase";
    private const int MAX_PHONES = 19; // OlPhoneNumber holds 19 symbolic names
    private const bool ONE_SYNC_PER_SESSION = true;
    private const int OL_CONTACT_ITEM = 2; // DefaultItemType of contact folders
    //------------------------------------------------------------------------
    // Data
    //------------------------------------------------------------------------
    public string SessionName { get; private set; }
    /// <summary>
    /// Not cached: every access calls Globals.Sessions.GetSession with SessionName, so Sync_,
    /// GetSMTPAddress and the store-name helpers each go through that lookup.
    /// </summary>
    private RDOSession Session { get { return Globals.Sessions.GetSession(SessionName, true); } }
    /// <summary>
    /// The one store this instance indexes; Clear replaces it with a fresh TStore but carries
    /// StoreID over, so the object keeps pointing at the same store after a reset.
    /// </summary>
    private TStore m_store;
    /// <summary>
    /// One instance is shared by all five indexes, by the maps Restrict builds and by every match
    /// in Restrict and Find_, so keys and lookups agree on case-insensitive ordering; it must exist
    /// before Clear builds the dictionaries.
    /// </summary>
    private NoCaseComparer m_oComparer;
    /// <summary>
    /// Each index maps a field value to the items carrying it. AddToDictionaries puts mail-derived
    /// items into both name indexes under both names, so m_First2Item can hold last names too.
    /// </summary>
    private OrderedMultiDictionary<string, TItem> m_First2Item;
    private OrderedMultiDictionary<string, TItem> m_Last2Item;
    private OrderedMultiDictionary<string, TItem> m_Email2Item;
    private OrderedMultiDictionary<string, TItem> m_Company2Item;
    private OrderedMultiDictionary<string, TItem> m_Phone2Item;
    /// <summary>
    /// Progress form consulted by EnsureFolders and by the cancel checks in Sync_; Sync_ sets it on
    /// entry and resets it to null in its finally block, and null means no progress reporting and
    /// no cancelling.
    /// </summary>
    private FormContactBase m_frmProgress;

    //=======================================================================
    // TStore
    //=======================================================================
    private class TStore
    {
      /// <summary>
      /// StoreID feeds GetStoreFromID and IsDefaultStore. TreeSyncronized stays true after the
      /// first folder-tree walk so later Sync_ runs skip it until Clear resets it. Syncronized is
      /// set false at the start of Sync_ and true only when a run ends without cancel or exception.
      /// </summary>
      public string StoreID;
      public List<TFolder> lstFolders;
      public bool TreeSyncronized;
      public bool Syncronized;

      /// <summary>
      /// Linear scan by exact, case-sensitive EntryID match; returns null when no folder has that
      /// ID, and EnsureFolder relies on that null to decide whether to append a new folder.
      /// </summary>
      public TFolder FindFolder(string EntryID)
      {
        foreach (TFolder of in lstFolders)
        {
          if (of.EntryID == EntryID) return of;
        }
        return null;
      }
    }

    //=======================================================================
    // TFolder
    //=======================================================================
    private class TFolder
    {
      /// <summary>
      /// InboxFolder sends SyncFolder down the mail path and makes Save skip the folder.
      /// Syncronized marks folders reached in the current Sync_ run; folders still false at the end
      /// are removed with their indexed items. mapItems is keyed by item EntryID.
      /// </summary>
      public bool InboxFolder;
      public string EntryID;
      /// <summary>
      /// EnsureFolder starts these at DateTime.MinValue and 0; Save and Load carry them through XML
      /// unchanged.
      /// </summary>
      public DateTime dtSyncLMT;
      public int nSyncCount;
      public bool Syncronized;
      public Dictionary<string, TItem> mapItems;
    }

    //=======================================================================
    // TItem
    //=======================================================================
    private class TItem : IComparable<TItem>
    {
      /// <summary>
      /// EntryID is the item's key in its folder's mapItems. FromMail marks items whose first and
      /// last names may come in either order; it changes how Restrict, Find_ and the index methods
      /// treat the names, and Load always sets it false.
      /// </summary>
      public string EntryID;
      public DateTime LMT;
      public bool Syncronized;
      public bool FromMail;
      public bool InDictionary; // if found in First2Item, Last2Item, Email2Item, Company2Item, Phone2Item;

      // fields to search:
      public string FirstName;
      /// <summary>
      /// The text fields must be non-null: IsEmpty, AddToDictionaries, RemoveFromDictionaries,
      /// Restrict's email keys and Find_'s completion steps read their Length directly.
      /// </summary>
      public string LastName;
      public string Email1;
      public string Email2;
      public string Email3;
      public string Company;
      /// <summary>
      /// Null when the item has no phones, never an empty array as Contact_ReadPhones and Load
      /// build it; every phone loop and IsEmpty test for null first.
      /// </summary>
      public string[] arPhones;

      /// <summary>
      /// True only when every text field is the empty string and there are no phones; a null text
      /// field would throw here rather than count as empty.
      /// </summary>
      public bool IsEmpty()
      {
        return FirstName.Length == 0 && LastName.Length == 0 && Email1.Length == 0 && Email2.Length == 0 && Email3.Length == 0 && Company.Length == 0 && arPhones == null;
      }

      /// <summary>
      /// Copies every field except InDictionary, which starts false so the copy can be passed to
      /// AddToDictionaries on its own; the copy shares the arPhones array with the source.
      /// </summary>
      public TItem Clone() // Shallow copy! Strings are readonly, arPhones is IRO
      {
        TItem oClone = new TItem();
        oClone.EntryID = EntryID;
        oClone.LMT = LMT;
        oClone.Syncronized = Syncronized;
        oClone.FromMail = FromMail;
        oClone.InDictionary = false;
        oClone.FirstName = FirstName;
        oClone.LastName = LastName;
        oClone.Email1 = Email1;
        oClone.Email2 = Email2;
        oClone.Email3 = Email3;
        oClone.Company = Company;
        oClone.arPhones = arPhones;
        return oClone;
      }

      /// <summary>
      /// Orders by first name, last name, the three emails and company in that sequence, each with
      /// culture-sensitive, case-sensitive string.Compare, stopping at the first difference.
      /// Phones, EntryID and LMT take no part, so two items differing only there compare equal.
      /// </summary>
      public int CompareTo(TItem other)
      {
        int i = string.Compare(FirstName, other.FirstName);
        if (i != 0) return i;
        i = string.Compare(LastName, other.LastName);
        if (i != 0) return i;
        i = string.Compare(Email1, other.Email1);
        if (i != 0) return i;
        i = string.Compare(Email2, other.Email2);
        if (i != 0) return i;
        i = string.Compare(Email3, other.Email3);
        if (i != 0) return i;
        i = string.Compare(Company, other.Company);
        if (i != 0) return i;
        return 0;
      }
    }

    //=======================================================================
    // NoCaseComparer
    //=======================================================================
    private class NoCaseComparer : IComparer<string>
    {
      /// <summary>
      /// Culture-sensitive, case-insensitive comparison: "Smith" and "SMITH" compare as 0, so they
      /// share one key and match each other wherever this comparer is used.
      /// </summary>
      public int Compare(string x, string y)
      {
        return string.Compare(x , y , true );
      }
    }

    //=======================================================================
    // Construction
    //=======================================================================
    public ContactBase(string SessionName, string StoreID)
    {
      // m_store is nulled and the comparer created before Clear because Clear reads m_store to
      // keep a StoreID and builds the dictionaries with m_oComparer; with m_store null it keeps
      // "", which is overwritten right after.
      this.SessionName = SessionName;
      m_store = null;
      m_oComparer = new NoCaseComparer();
      Clear();
      m_store.StoreID = StoreID;
    }

    /// <summary>
    /// Drops every folder and item and rebuilds the five indexes empty, keeping only StoreID; both
    /// store flags go back to false so the next Sync_ walks the folder tree again. The true
    /// argument lets the same item sit twice under one key, as happens for a mail item whose first
    /// and last names are both "Lee".
    /// </summary>
    public void Clear()
    {
      string oldStoreID = m_store == null ? "" : m_store.StoreID;
      m_store = new TStore();
      m_store.StoreID = oldStoreID;
      m_store.lstFolders = new List<TFolder>();
      m_store.TreeSyncronized = false;
      m_store.Syncronized = false;

      m_First2Item = new OrderedMultiDictionary<string, TItem>(true, m_oComparer);
      m_Last2Item = new OrderedMultiDictionary<string, TItem>(true, m_oComparer);
      m_Email2Item = new OrderedMultiDictionary<string, TItem>(true, m_oComparer);
      m_Company2Item = new OrderedMultiDictionary<string, TItem>(true, m_oComparer);
      m_Phone2Item = new OrderedMultiDictionary<string, TItem>(true, m_oComparer);
    }

    /// <summary>
    /// Tests the indexes, not the folder maps: items loaded with InMap=0 sit in mapItems yet leave
    /// this true. Sync and SyncNoGUI take a false result as data already loaded.
    /// </summary>
    public bool IsEmpty()
    {
      return m_First2Item.Count == 0 && m_Last2Item.Count == 0 && m_Email2Item.Count == 0 && m_Company2Item.Count == 0 && m_Phone2Item.Count == 0;
    }

    //---------------------------------------------------------------------------------------
    // Autocomplete
    //---------------------------------------------------------------------------------------
    public string StoreID { get { return m_store.StoreID; } }

    /// <summary>
    /// The parameterless forms pass four nulls, which takes the full-list branch of the matching
    /// overload.
    /// </summary>
    public AutoCompleteStringCollection FirstNames()
    {
      return FirstNames(null, null, null, null);
    }

    /// <summary>
    /// With no filter, lists every key of m_First2Item, which for mail-derived items includes their
    /// last names. With any filter, Restrict gathers the items matching all given fields and keys
    /// them by first name, one item per name. A null map means some given value is absent from its
    /// index or nothing matched, which yields an empty collection. Keys arrive in the comparer's
    /// sorted order.
    /// </summary>
    public AutoCompleteStringCollection FirstNames(string sLastName, string sEmail, string sCompany, string sPhone)
    {
      AutoCompleteStringCollection acFirstName = new AutoCompleteStringCollection();
      if (string.IsNullOrEmpty(sLastName) && string.IsNullOrEmpty(sEmail) && string.IsNullOrEmpty(sCompany) && string.IsNullOrEmpty(sPhone))
      { // Full list
        foreach (KeyValuePair<string, ICollection<TItem>> kvp in m_First2Item)
          acFirstName.Add(kvp.Key);
      }
      else
      { // Restricted list
        OrderedMultiDictionary<string, TItem> mapFirst2Item = Restrict(null, sLastName, sEmail, sCompany, sPhone, ERestrictSort.ByFirstUnique);
        if (mapFirst2Item != null)
        {
          foreach (KeyValuePair<string, ICollection<TItem>> kvp in mapFirst2Item)
          {
            // The Unique mode keeps empty keys from items lacking the field, so they are dropped
            // here instead.
            if (kvp.Key.Length > 0)
              acFirstName.Add(kvp.Key);
          }
        }
      }
      return acFirstName;
    }

    public AutoCompleteStringCollection LastNames()
    {
      return LastNames(null, null, null, null);
    }

    /// <summary>
    /// Same scheme as FirstNames, keyed by last name; for a mail item whose names matched
    /// crosswise, Restrict keys it by its FirstName instead.
    /// </summary>
    public AutoCompleteStringCollection LastNames(string sFirstName, string sEmail, string sCompany, string sPhone)
    {
      AutoCompleteStringCollection acLastName = new AutoCompleteStringCollection();
      if (string.IsNullOrEmpty(sFirstName) && string.IsNullOrEmpty(sEmail) && string.IsNullOrEmpty(sCompany) && string.IsNullOrEmpty(sPhone))
      { // Full list
        foreach (KeyValuePair<string, ICollection<TItem>> kvp in m_Last2Item)
          acLastName.Add(kvp.Key);
      }
      else
      { // Restricted list
        OrderedMultiDictionary<string, TItem> mapLast2Item = Restrict(sFirstName, null, sEmail, sCompany, sPhone, ERestrictSort.ByLastUnique);
        if (mapLast2Item != null)
        {
          foreach (KeyValuePair<string, ICollection<TItem>> kvp in mapLast2Item)
          {
            if (kvp.Key.Length > 0)
              acLastName.Add(kvp.Key);
          }
        }
      }
      return acLastName;
    }

    public AutoCompleteStringCollection Emails()
    {
      return Emails(null, null, null, null);
    }

    /// <summary>
    /// Same scheme keyed by email: each of an item's nonempty email slots becomes its own key, and
    /// an item with no email contributes an empty key that the Length test drops.
    /// </summary>
    public AutoCompleteStringCollection Emails(string sFirstName, string sLastName, string sCompany, string sPhone)
    {
      AutoCompleteStringCollection acEmail = new AutoCompleteStringCollection();
      if (string.IsNullOrEmpty(sFirstName) && string.IsNullOrEmpty(sLastName) && string.IsNullOrEmpty(sCompany) && string.IsNullOrEmpty(sPhone))
      { // Full list
        foreach (KeyValuePair<string, ICollection<TItem>> kvp in m_Email2Item)
          acEmail.Add(kvp.Key);
      }
      else
      { // Restricted list
        OrderedMultiDictionary<string, TItem> mapEmail2Item = Restrict(sFirstName, sLastName, null, sCompany, sPhone, ERestrictSort.ByEmailUnique);
        if (mapEmail2Item != null)
        {
          foreach (KeyValuePair<string, ICollection<TItem>> kvp in mapEmail2Item)
          {
            if (kvp.Key.Length > 0)
              acEmail.Add(kvp.Key);
          }
        }
      }
      return acEmail;
    }

    public AutoCompleteStringCollection Companies()
    {
      return Companies(null, null, null, null);
    }

    /// <summary>
    /// Same scheme keyed by company; matching items without a company add an empty key, which is
    /// skipped.
    /// </summary>
    public AutoCompleteStringCollection Companies(string sFirstName, string sLastName, string sEmail, string sPhone)
    {
      AutoCompleteStringCollection acCompany = new AutoCompleteStringCollection();
      if (string.IsNullOrEmpty(sFirstName) && string.IsNullOrEmpty(sLastName) && string.IsNullOrEmpty(sEmail) && string.IsNullOrEmpty(sPhone))
      { // Full list
        foreach (KeyValuePair<string, ICollection<TItem>> kvp in m_Company2Item)
          acCompany.Add(kvp.Key);
      }
      else
      { // Restricted list
        OrderedMultiDictionary<string, TItem> mapCompany2Item = Restrict(sFirstName, sLastName, sEmail, null, sPhone, ERestrictSort.ByCompanyUnique);
        if (mapCompany2Item != null)
        {
          foreach (KeyValuePair<string, ICollection<TItem>> kvp in mapCompany2Item)
          {
            if (kvp.Key.Length > 0)
              acCompany.Add(kvp.Key);
          }
        }
      }
      return acCompany;
    }

    public AutoCompleteStringCollection Phones()
    {
      return Phones(null, null, null, null);
    }

    /// <summary>
    /// Same scheme keyed by phone: every phone of a matching item becomes a key, and items without
    /// phones add an empty key that is skipped.
    /// </summary>
    public AutoCompleteStringCollection Phones(string sFirstName, string sLastName, string sEmail, string sCompany)
    {
      AutoCompleteStringCollection acPhone = new AutoCompleteStringCollection();
      if (string.IsNullOrEmpty(sFirstName) && string.IsNullOrEmpty(sLastName) && string.IsNullOrEmpty(sEmail) && string.IsNullOrEmpty(sCompany))
      { // Full list
        foreach (KeyValuePair<string, ICollection<TItem>> kvp in m_Phone2Item)
          acPhone.Add(kvp.Key);
      }
      else
      { // Restricted list
        OrderedMultiDictionary<string, TItem> mapPhone2Item = Restrict(sFirstName, sLastName, sEmail, sCompany, null, ERestrictSort.ByPhoneUnique);
        if (mapPhone2Item != null)
        {
          foreach (KeyValuePair<string, ICollection<TItem>> kvp in mapPhone2Item)
          {
            if (kvp.Key.Length > 0)
              acPhone.Add(kvp.Key);
          }
        }
      }
      return acPhone;
    }

    /// <summary>
    /// Each field has three modes. The plain one sets bUnique false and keeps empty keys; Unique
    /// keeps only the first item per key and keeps empty keys; UniqueNonempties drops empty keys,
    /// and since bUnique is true only for the Unique value, it keeps repeated keys as the plain
    /// mode does.
    /// </summary>
    private enum ERestrictSort
    {
      ByFirst, ByFirstUnique, ByFirstUniqueNonempties, ByLast, ByLastUnique, ByLastUniqueNonempties, ByEmail, ByEmailUnique, ByEmailUniqueNonempties, ByCompany, ByCompanyUnique,
      ByCompanyUniqueNonempties, ByPhone, ByPhoneUnique, ByPhoneUniqueNonempties
    };

    /// <summary>
    /// Returns the items satisfying every nonempty criterion, keyed by the field nSort selects, or
    /// null when no criterion is given, a given value is absent from its index, or nothing survives
    /// filtering. The index lookups only supply candidates; each candidate is rechecked against all
    /// criteria because the chosen list holds items that matched one field only.
    /// </summary>
    private OrderedMultiDictionary<string, TItem> Restrict(string sFirstName, string sLastName, string sEmail, string sCompany, string sPhone, ERestrictSort nSort)
    {
      // Built with the shared comparer, so keys differing only in case merge into one entry.
      OrderedMultiDictionary<string, TItem> mapFirstOrLast2Item = new OrderedMultiDictionary<string, TItem>(true, m_oComparer);
      int nFound = 0;
      ICollection<TItem> lstFirst = null;
      ICollection<TItem> lstLast = null;
      ICollection<TItem> lstEmail = null;
      ICollection<TItem> lstCompany = null;
      ICollection<TItem> lstPhone = null;

      bool bFirst = !string.IsNullOrEmpty(sFirstName);
      bool bLast = !string.IsNullOrEmpty(sLastName);
      bool bEmail = !string.IsNullOrEmpty(sEmail);
      bool bCompany = !string.IsNullOrEmpty(sCompany);
      bool bPhone = !string.IsNullOrEmpty(sPhone);
      if (bFirst)
      {
        // A value missing from its index means no item can meet every criterion, so null is
        // returned before any filtering.
        if (!m_First2Item.ContainsKey(sFirstName)) return null;
        lstFirst = m_First2Item[sFirstName];
        nFound++;
      }
      if (bLast)
      {
        if (!m_Last2Item.ContainsKey(sLastName)) return null;
        lstLast = m_Last2Item[sLastName];
        nFound++;
      }
      if (bEmail)
      {
        if (!m_Email2Item.ContainsKey(sEmail)) return null;
        lstEmail = m_Email2Item[sEmail];
        nFound++;
      }
      if (bCompany)
      {
        if (!m_Company2Item.ContainsKey(sCompany)) return null;
        lstCompany = m_Company2Item[sCompany];
        nFound++;
      }
      if (bPhone)
      {
        if (!m_Phone2Item.ContainsKey(sPhone)) return null;
        lstPhone = m_Phone2Item[sPhone];
        nFound++;
      }
      // Reached only when all five criteria were null or empty.
      if (nFound == 0) return null;

      // First, Find the shortest collection
      ICollection<TItem> lst = null;
      // Walking the smallest list keeps the filter loop short: with 40 items under last name Smith
      // and 2 under a given company, only those 2 are checked. On equal sizes the earlier list in
      // the order first, last, company, email, phone is kept, since the test is strict less-than.
      if (lstFirst != null)
      {
        if (lst == null || lstFirst.Count < lst.Count)
          lst = lstFirst;
      }
      if (lstLast != null)
      {
        if (lst == null || lstLast.Count < lst.Count)
          lst = lstLast;
      }
      if (lstCompany != null)
      {
        if (lst == null || lstCompany.Count < lst.Count)
          lst = lstCompany;
      }
      if (lstEmail != null)
      {
        if (lst == null || lstEmail.Count < lst.Count)
          lst = lstEmail;
      }
      if (lstPhone != null)
      {
        if (lst == null || lstPhone.Count < lst.Count)
          lst = lstPhone;
      }

      // Then, Compare works best for short lists
      lstFirst = null;
      lstLast = null;
      lstCompany = null;
      lstEmail = null;
      lstPhone = null;
      foreach (TItem oi in lst)
      {
        // For a mail item, records how the given names lined up with the stored ones: false when
        // they matched directly, true when crosswise, null when no name criterion was given. It
        // stays null for items not from mail. Once the first-name check sets it, the last-name
        // check must agree with that orientation.
        bool? bByLast = null;
        if (bFirst)
        {
          if (!oi.FromMail)
          {
            if (m_oComparer.Compare(sFirstName, oi.FirstName) != 0) continue;
          }
          else
          { // from mail:
            // this first name matches first name
            if (m_oComparer.Compare(sFirstName, oi.FirstName) == 0)
              bByLast = false; // real first name
            // this first name matches last name (to find duplicates in reversed Name1 Name2)
            else if (m_oComparer.Compare(sFirstName, oi.LastName) == 0)
              bByLast = true; // real last name
            else // not found
              continue ; // next oItem
          }
        }
        if (bLast)
        {
          if (!oi.FromMail)
          {
            if (m_oComparer.Compare(sLastName, oi.LastName) != 0) continue;
          }
          else
          { // from mail:
            // Example: a mail item stored as First=Lee, Last=Ann, searched with first Ann and last
            // Lee, gets bByLast true in the first-name check; the last name Lee is then compared
            // with FirstName and passes.
            if (bByLast == null)
            {
              // this last name matches last name
              if (m_oComparer.Compare(sLastName, oi.LastName) == 0)
                bByLast = false; // real last name
              // this last name matches first name (to find duplicates in reversed Name1 Name2)
              else if (m_oComparer.Compare(sLastName, oi.FirstName) == 0)
                bByLast = true; // real first name
              else // not found
                continue ; // next oItem
            }
            else if (bByLast == false)
            {
              if (m_oComparer.Compare(sLastName, oi.LastName) != 0) continue ; // next oItem
            }
            else // if (bByLast == true)
            {
              if (m_oComparer.Compare(sLastName, oi.FirstName) != 0) continue ; // next oItem
            }
          }
        }
        // Company must match up to case; email passes when any of the three slots matches, so an
        // item with the address only in Email2 qualifies.
        if (bCompany && m_oComparer.Compare(sCompany, oi.Company) != 0) continue;
        if (bEmail && (m_oComparer.Compare(sEmail, oi.Email1) != 0 && m_oComparer.Compare(sEmail, oi.Email2) != 0 && m_oComparer.Compare(sEmail, oi.Email3) != 0))
          continue;
        if (bPhone)
        {
          bool bFound = false;
          // Null arPhones means no phones, so a phone criterion rejects the item.
          if (oi.arPhones != null)
          {
            for (int i = 0; i < oi.arPhones.GetLength(0); i++)
            {
              bFound = m_oComparer.Compare(sPhone, oi.arPhones[i]) == 0;
              if (bFound) break;
            }
          }
          if (!bFound) continue;
        }

        // item found, put into dictionary
        string sMapKey = null;
        // iEnd is the number of keys the item goes under: 1 uses sMapKey alone, more walks
        // arSortBy. A mail item with no name criterion (bByLast null) is keyed under both its
        // names, since either may be the first name.
        int iEnd = 1;
        string[] arSortBy = null;
        bool bUnique = false;
        bool bAllowEmpty = false;
        switch (nSort)
        {
          case ERestrictSort.ByFirst:
          case ERestrictSort.ByFirstUnique:
          case ERestrictSort.ByFirstUniqueNonempties:
            sMapKey = oi.FirstName;
            bUnique = nSort == ERestrictSort.ByFirstUnique;
            // Only the Nonempties mode leaves it false, so that mode drops "" keys.
            bAllowEmpty = nSort != ERestrictSort.ByFirstUniqueNonempties; // sMapKey can be empty
            // bByLast true means the names were stored crosswise, so LastName holds the first name
            // that matched and becomes the key.
            if (oi.FromMail)
            {
              if (bByLast == true)
                sMapKey = oi.LastName;
              else if (bByLast == null)
              {
                arSortBy = new string[2];
                arSortBy[0] = oi.FirstName;
                arSortBy[1] = oi.LastName;
                iEnd = 2;
              }
            } // if (oi.FromMail)
            break;

          case ERestrictSort.ByLast:
          case ERestrictSort.ByLastUnique:
          case ERestrictSort.ByLastUniqueNonempties:
            sMapKey = oi.LastName;
            bUnique = nSort == ERestrictSort.ByLastUnique;
            bAllowEmpty = nSort != ERestrictSort.ByLastUniqueNonempties; // sMapKey can be empty
            if (oi.FromMail)
            {
              // Mirror of the first-name case: crosswise storage makes FirstName the real last
              // name.
              if (bByLast == true)
                sMapKey = oi.FirstName;
              else if (bByLast == null)
              {
                arSortBy = new string[2];
                arSortBy[0] = oi.FirstName;
                arSortBy[1] = oi.LastName;
                iEnd = 2;
              }
            } // if (oi.FromMail)
            break;

          case ERestrictSort.ByEmail:
          case ERestrictSort.ByEmailUnique:
          case ERestrictSort.ByEmailUniqueNonempties:
            // Collects the nonempty emails in slot order, sMapKey ending as the last one found.
            // With Email1=a@x and Email3=b@x, arSortBy holds both and iEnd is 2; with only Email2
            // set, iEnd is 1 and sMapKey alone is used. No email leaves iEnd 0, raised to 1 so the
            // item is keyed under "".
            iEnd = 0;
            sMapKey = "";
            arSortBy = new string[3];
            if (oi.Email1.Length != 0)
            {
              sMapKey = oi.Email1;
              arSortBy[iEnd] = sMapKey;
              iEnd++;
            }
            if (oi.Email2.Length != 0)
            {
              sMapKey = oi.Email2;
              arSortBy[iEnd] = sMapKey;
              iEnd++;
            }
            if (oi.Email3.Length != 0)
            {
              sMapKey = oi.Email3;
              arSortBy[iEnd] = sMapKey;
              iEnd++;
            }
            if (iEnd == 0) // no Email
            {
              iEnd = 1;
            }
            bUnique = nSort == ERestrictSort.ByEmailUnique;
            bAllowEmpty = nSort != ERestrictSort.ByEmailUniqueNonempties; // sMapKey can be empty
            break;

          case ERestrictSort.ByCompany:
          case ERestrictSort.ByCompanyUnique:
          case ERestrictSort.ByCompanyUniqueNonempties:
            sMapKey = oi.Company;
            bUnique = nSort == ERestrictSort.ByCompanyUnique;
            bAllowEmpty = nSort != ERestrictSort.ByCompanyUniqueNonempties; // sMapKey can be empty
            break;

          case ERestrictSort.ByPhone:
          case ERestrictSort.ByPhoneUnique:
          case ERestrictSort.ByPhoneUniqueNonempties:
            // Each phone becomes a key; arSortBy shares the item's array. With one phone iEnd is 1
            // and sMapKey holds that phone; without phones the item is keyed under "".
            iEnd = 1;
            sMapKey = "";
            if (oi.arPhones != null)
            {
              sMapKey = oi.arPhones[0];
              iEnd = oi.arPhones.GetLength(0);
              arSortBy = oi.arPhones;
            }
            bUnique = nSort == ERestrictSort.ByPhoneUnique;
            bAllowEmpty = nSort != ERestrictSort.ByPhoneUniqueNonempties; // sMapKey can be empty
            break;

          default:
            // Every ERestrictSort member is handled above, so this throw is reached only for a
            // value cast from outside the enum.
            throw new Exception("ContactBase.416");
        }
        // Empty keys are added only when bAllowEmpty is set; in unique mode a key already present
        // keeps its first item and later matches are skipped.
        if (iEnd == 1)
        {
          if ((bAllowEmpty || sMapKey.Length > 0) && (!bUnique || !mapFirstOrLast2Item.ContainsKey(sMapKey)))
            mapFirstOrLast2Item.Add(sMapKey, oi);
        }
        else
        {
          // Each key is checked on its own, so in unique mode an item already held out under one
          // key can still be added under another key not yet present.
          for (int i = 0; i < iEnd; i++)
          {
            sMapKey = arSortBy[i];

            if (bAllowEmpty || sMapKey.Length > 0)
            {
              if (!bUnique || !mapFirstOrLast2Item.ContainsKey(sMapKey))
                mapFirstOrLast2Item.Add(arSortBy[i], oi);
            }
          }
        }
      } // foreach
      // An empty result becomes null, which every caller treats as no match.
      if (mapFirstOrLast2Item.Count == 0) return null;
      return mapFirstOrLast2Item;
    }

    /// <summary>
    /// Runs Find_ and returns only its 0/1/2 result; the ref strings are completed as Find_ does,
    /// and the per-field counts are discarded.
    /// </summary>
    public int FindObsolete(ref string sFirstName, ref string sLastName, ref string sEmail, ref string sCompany, ref string sPhone)
    {
      int iFirstName;
      int iLastName;
      int iEmail;
      int iCompany;
      int iPhone;
      return Find_(ref sFirstName, ref sLastName, ref sEmail, ref sCompany, ref sPhone, out iFirstName, out iLastName, out iEmail, out iCompany, out iPhone);
    }

    /// <summary>
    /// Calls Find_ to complete the unspecified fields, then decides per field whether its completed
    /// string may be used: a true out flag means the caller can take it. Fields the caller gave are
    /// never flagged. Result 0 clears every flag, result 1 flags every unspecified field, and for
    /// result 2 the flags come from the counts, refined through CountContacts.
    /// </summary>
    public int Find(ref string sFirstName, ref string sLastName, ref string sEmail, ref string sCompany, ref string sPhone, out bool bFirstName, out bool bLastName, out bool bEmail, out bool bCompany, out bool bPhone)
    {
      // Taken before Find_ runs, because Find_ overwrites the ref strings with completed values
      // and turns unspecified nulls into "".
      bool bSpecifiedFirstName = !string.IsNullOrEmpty(sFirstName);
      bool bSpecifiedLastName = !string.IsNullOrEmpty(sLastName);
      bool bSpecifiedEmail = !string.IsNullOrEmpty(sEmail);
      bool bSpecifiedCompany = !string.IsNullOrEmpty(sCompany);
      bool bSpecifiedPhone = !string.IsNullOrEmpty(sPhone);

      int iFirstName;
      int iLastName;
      int iEmail;
      int iCompany;
      int iPhone;
      int result = Find_(ref sFirstName, ref sLastName, ref sEmail, ref sCompany, ref sPhone, out iFirstName, out iLastName, out iEmail, out iCompany, out iPhone);
      bFirstName = false;
      bLastName = false;
      bEmail = false;
      bCompany = false;
      bPhone = false;
      if (result == 0) return 0;


      if (result == 1)
      {
        // Result 1 means every match agreed on each field it carried, so each unspecified field is
        // flagged, including one no match filled, which Find_ left as "".
        bFirstName = !bSpecifiedFirstName;
        bLastName = !bSpecifiedLastName;
        bEmail = !bSpecifiedEmail;
        bCompany = !bSpecifiedCompany;
        bPhone = !bSpecifiedPhone;
        Globals.Log.Assert(iFirstName <= 1 && iLastName <= 1 && iEmail <= 1 && iCompany <= 1 && iPhone <= 1, "ContactBase.Find", "939");
        return result; // 1 - exact sharpness
      }

      // No unspecified field was completed with a single value
      if ((bSpecifiedFirstName || iFirstName != 1) &&
        (bSpecifiedLastName || iLastName != 1) &&
        (bSpecifiedEmail || iEmail != 1) &&
        (bSpecifiedCompany || iCompany != 1) &&
        (bSpecifiedPhone || iPhone != 1)
        )
      {
        // No unspecified field narrowed to a single value, so only fields nobody filled (count 0,
        // still "") are flagged; fields with conflicting values stay false.
        bFirstName = !bSpecifiedFirstName && iFirstName == 0;
        bLastName = !bSpecifiedLastName && iLastName == 0;
        bEmail = !bSpecifiedEmail && iEmail == 0;
        bCompany = !bSpecifiedCompany && iCompany == 0;
        bPhone = !bSpecifiedPhone && iPhone == 0;
        return result; // 2 - inexact sharpness
      }

      // From here at least one unspecified field has a count of exactly 1.
      Globals.Log.Assert(iFirstName == 1 || iLastName == 1 || iEmail == 1 || iCompany == 1 || iPhone == 1, "ContactBase.Find", "954");
      // Find_ stops a count at 2 and may leave its loop early, so ambiguous fields are recounted
      // over all items matching only the caller's criteria. The assert expects each new count to
      // equal the old one or exceed it only when the old one was already 2.
      if (iFirstName >= 2 || iLastName >= 2 || iEmail >= 2 || iCompany >= 2 || iPhone >= 2)
      {
        // A non-null entry asks CountContacts for that field; null entries are skipped, so only
        // the fields at 2 are recounted.
        int? crFirstName = iFirstName >= 2 ? (int?)iFirstName : null;
        int? crLastName = iLastName >= 2 ? (int?)iLastName : null;
        int? crEmail = iEmail >= 2 ? (int?)iEmail : null;
        int? crCompany = iCompany >= 2 ? (int?)iCompany : null;
        int? crPhone = iPhone >= 2 ? (int?)iPhone : null;
        CountContacts(
          bSpecifiedFirstName ? sFirstName : null, bSpecifiedLastName ? sLastName : null, bSpecifiedEmail ? sEmail : null, bSpecifiedCompany ? sCompany : null, bSpecifiedPhone ? sPhone : null,
          ref crFirstName, ref crLastName, ref crEmail, ref crCompany, ref crPhone);
        Globals.Log.Assert(
          (!crFirstName.HasValue || crFirstName.Value == iFirstName || (crFirstName.Value > iFirstName && iFirstName >= 2)) &&
          (!crLastName.HasValue || crLastName.Value == iLastName || (crLastName.Value > iLastName && iLastName >= 2)) &&
          (!crEmail.HasValue    || crEmail.Value == iEmail       || (crEmail.Value > iEmail && iEmail >= 2)) &&
          (!crCompany.HasValue  || crCompany.Value == iCompany   || (crCompany.Value > iCompany && iCompany >= 2)) &&
          (!crPhone.HasValue    || crPhone.Value == iPhone        || (crPhone.Value > iPhone && iPhone >= 2)),
          "ContactBase.Find", "972");
        if (crFirstName.HasValue) iFirstName = crFirstName.Value;
        if (crLastName.HasValue) iLastName = crLastName.Value;
        if (crEmail.HasValue) iEmail = crEmail.Value;
        if (crCompany.HasValue) iCompany = crCompany.Value;
        if (crPhone.HasValue) iPhone = crPhone.Value;
      }

      // Find out which portion of the new contact goes backwards affecting
      // the target contact to make multiple contacts
      bFirstName = !bSpecifiedFirstName && !(iFirstName > 1);
      bLastName = !bSpecifiedLastName && !(iLastName > 1);
      bEmail = !bSpecifiedEmail && !(iEmail > 1);
      bCompany = !bSpecifiedCompany && !(iCompany > 1);
      bPhone = !bSpecifiedPhone && !(iPhone > 1);
      // Every unspecified field with at most one value starts flagged. Each field whose count is 1
      // is then tested: its completed value is added to the caller's criteria and the other
      // unspecified fields are recounted. If any count drops, the value came from only some
      // matches and the flag is cleared. Example: given last name Smith, items A (a@x, Acme) and B
      // (no email, Beta) give email 1, company 2; adding a@x drops company to 1, so email is
      // cleared.
      for (int i = 1; i <= 5; i++)
      {
        if ((i == 1 && iFirstName == 1) || (i == 2 && iLastName == 1) || (i == 3 && iEmail == 1) || (i == 4 && iCompany == 1) || (i == 5 && iPhone == 1))
        {
          // 0 asks CountContacts for that field; null skips field i itself and every field the
          // caller gave.
          int? crFirstName = i != 1 && !bSpecifiedFirstName ? (int?)0 : null;
          int? crLastName = i != 2 && !bSpecifiedLastName ? (int?)0 : null;
          int? crEmail = i != 3 && !bSpecifiedEmail ? (int?)0 : null;
          int? crCompany = i != 4 && !bSpecifiedCompany ? (int?)0 : null;
          int? crPhone = i != 5 && !bSpecifiedPhone ? (int?)0 : null;
          CountContacts(
            (i == 1 || bSpecifiedFirstName) ? sFirstName : null, (i == 2 || bSpecifiedLastName) ? sLastName : null, (i == 3 || bSpecifiedEmail) ? sEmail : null, (i == 4 || bSpecifiedCompany) ? sCompany : null,
            (i == 5 || bSpecifiedPhone ) ? sPhone : null , ref crFirstName, ref crLastName, ref crEmail, ref crCompany, ref crPhone );
          Globals.Log.Assert(
            (!crFirstName.HasValue || crFirstName.Value <= iFirstName) && (!crLastName.HasValue || crLastName.Value <= iLastName) && (!crEmail.HasValue || crEmail.Value <= iEmail) &&
            (!crCompany.HasValue || crCompany.Value <= iCompany) && (!crPhone.HasValue || crPhone.Value <= iPhone), "ContactBase.Find", "1017");
          if ((crFirstName.HasValue && iFirstName > crFirstName.Value) || (crLastName.HasValue && iLastName > crLastName.Value) || (crEmail.HasValue && iEmail > crEmail.Value) || (crCompany.HasValue && iCompany > crCompany.Value) ||
                (crPhone.HasValue && iPhone > crPhone.Value))
          {
            if (i == 1) bFirstName = false;
            if (i == 2) bLastName = false;
            if (i == 3) bEmail = false;
            if (i == 4) bCompany = false;
            if (i == 5) bPhone = false;
          }
        }
      }
      // Logs each single-valued field with whether its flag survived; it changes no state.
      if (Globals.IsDebug) // The following block contains debug strings only!
      {
        string s = "";
        if (iFirstName == 1) s += "\nFirstName=" + sFirstName + "\t\\\\" + (bFirstName ? "OK" : "Discarded");
        if (iLastName == 1) s += "\nLastName =" + sLastName + "\t\\\\" + (bLastName ? "OK" : "Discarded");
        if (iEmail == 1) s += "\nEmail    =" + sEmail + "\t\\\\" + (bEmail ? "OK" : "Discarded");
        if (iCompany == 1) s += "\nCompany  =" + sCompany + "\t\\\\" + (bCompany ? "OK" : "Discarded");
        if (iPhone == 1) s += "\nPhone    =" + sPhone + "\t\\\\" + (bPhone ? "OK" : "Discarded");
        Globals.Log.Info("ContactBase.Find", s);
      }
      return result;
    }

    /// <summary>
    /// For each non-null count reference, filters by all given criteria through Restrict in that
    /// field's UniqueNonempties mode and writes the size of the resulting map, 0 when Restrict
    /// returns null; null references stay untouched. With no criterion or no requested count it
    /// asserts and returns, leaving every reference as passed.
    /// </summary>
    private void CountContacts(string sFirstName, string sLastName, string sEmail, string sCompany, string sPhone, ref int? cFirstName, ref int? cLastName, ref int? cEmail, ref int? cCompany, ref int? cPhone)
    {
      if (string.IsNullOrEmpty(sFirstName) && string.IsNullOrEmpty(sLastName) && string.IsNullOrEmpty(sEmail) && string.IsNullOrEmpty(sCompany) && string.IsNullOrEmpty(sPhone))
      {
        Globals.Log.Assert(false, "ContactBase.CountContacts", "1049");
        return;
      }
      if (cFirstName == null && cLastName == null && cEmail == null && cCompany == null && cPhone == null)
      {
        Globals.Log.Assert(false, "ContactBase.CountContacts", "1057");
        return;
      }

      OrderedMultiDictionary<string, TItem> map;
      if (cFirstName != null)
      {
        map = Restrict(sFirstName, sLastName, sEmail, sCompany, sPhone, ERestrictSort.ByFirstUniqueNonempties);
        cFirstName = map == null ? 0 : map.Count;
      }
      if (cLastName != null)
      {
        map = Restrict(sFirstName, sLastName, sEmail, sCompany, sPhone, ERestrictSort.ByLastUniqueNonempties);
        cLastName = map == null ? 0 : map.Count;
      }
      if (cEmail != null)
      {
        map = Restrict(sFirstName, sLastName, sEmail, sCompany, sPhone, ERestrictSort.ByEmailUniqueNonempties);
        cEmail = map == null ? 0 : map.Count;
      }
      if (cCompany != null)
      {
        map = Restrict(sFirstName, sLastName, sEmail, sCompany, sPhone, ERestrictSort.ByCompanyUniqueNonempties);
        cCompany = map == null ? 0 : map.Count;
      }
      if (cPhone != null)
      {
        map = Restrict(sFirstName, sLastName, sEmail, sCompany, sPhone, ERestrictSort.ByPhoneUniqueNonempties);
        cPhone = map == null ? 0 : map.Count;
      }
    }

    /// <summary>
    /// Scans the items matching every nonempty criterion and fills each unspecified ref string with
    /// a value seen on the matches, counting distinct values per field in the out counts, capped at
    /// 2. Returns 0 when nothing matches, 2 when a field met two different values or matches
    /// supplied fields in inconsistent sets, else 1. Counts of specified fields stay 0.
    /// </summary>
    private int Find_(ref string sFirstName, ref string sLastName, ref string sEmail, ref string sCompany, ref string sPhone, out int cFirstName, out int cLastName, out int cEmail, out int cCompany, out int cPhone)
    {
      bool bFound = false;

      int nFound = 0;
      ICollection<TItem> lstFirst = null;
      ICollection<TItem> lstLast = null;
      ICollection<TItem> lstEmail = null;
      ICollection<TItem> lstCompany = null;
      ICollection<TItem> lstPhone = null;

      bool bFirst = !string.IsNullOrEmpty(sFirstName);
      bool bLast = !string.IsNullOrEmpty(sLastName);
      bool bEmail = !string.IsNullOrEmpty(sEmail);
      bool bCompany = !string.IsNullOrEmpty(sCompany);
      bool bPhone = !string.IsNullOrEmpty(sPhone);

      // bStrict stays true while each match supplies at least the fields earlier ones did; cGrade
      // accumulates supplied fields as bits: 1 first name, 2 last name, 4 company, 8 email, 16
      // phone.
      bool bStrict = true; // no ambiguity
      int cGrade = 0;
      cFirstName = 0;
      cLastName = 0;
      cEmail = 0;
      cCompany = 0;
      cPhone = 0;

      if (!bFirst)
        sFirstName = "";
      else
      {
        // A given value absent from its index rules out every match; 0 is returned at once, and
        // ref strings of fields not yet reached keep their passed values.
        if (!m_First2Item.ContainsKey(sFirstName)) return 0;
        lstFirst = m_First2Item[sFirstName];
        nFound++;
      }
      if (!bLast)
        sLastName = "";
      else
      {
        if (!m_Last2Item.ContainsKey(sLastName)) return 0;
        lstLast = m_Last2Item[sLastName];
        nFound++;
      }
      if (!bEmail)
        sEmail = "";
      else
      {
        if (!m_Email2Item.ContainsKey(sEmail)) return 0;
        lstEmail = m_Email2Item[sEmail];
        nFound++;
      }
      if (!bCompany)
        sCompany = "";
      else
      {
        if (!m_Company2Item.ContainsKey(sCompany)) return 0;
        lstCompany = m_Company2Item[sCompany];
        nFound++;
      }
      if (!bPhone)
        sPhone = "";
      else
      {
        if (!m_Phone2Item.ContainsKey(sPhone)) return 0;
        lstPhone = m_Phone2Item[sPhone];
        nFound++;
      }
      if (nFound == 0) return 0;

      // First, Find the shortest collection
      ICollection<TItem> lst = null;
      if (lstFirst != null)
      {
        if (lst == null || lstFirst.Count < lst.Count)
          lst = lstFirst;
      }
      if (lstLast != null)
      {
        if (lst == null || lstLast.Count < lst.Count)
          lst = lstLast;
      }
      if (lstCompany != null)
      {
        if (lst == null || lstCompany.Count < lst.Count)
          lst = lstCompany;
      }
      if (lstEmail != null)
      {
        if (lst == null || lstEmail.Count < lst.Count)
          lst = lstEmail;
      }
      if (lstPhone != null)
      {
        if (lst == null || lstPhone.Count < lst.Count)
          lst = lstPhone;
      }

      // Then, Compare works best for short lists
      lstFirst = null;
      lstLast = null;
      lstCompany = null;
      lstEmail = null;
      lstPhone = null;
      // Same candidate choice and per-item checks as Restrict; each empty if-block lets a passing
      // item fall through to the next test.
      foreach (TItem oi in lst)
      {
        bool? bByLast = null;
        if (bFirst)
        {
          if (!oi.FromMail)
          {
            if (m_oComparer.Compare(sFirstName, oi.FirstName) == 0)
            {
            }
            else
              continue;
          }
          else
          { // from mail:
            // this first name matches first name
            if (m_oComparer.Compare(sFirstName, oi.FirstName) == 0)
              bByLast = false; // real first name
            // this first name matches last name (to find duplicates in reversed Name1 Name2)
            else if (m_oComparer.Compare(sFirstName, oi.LastName) == 0)
              bByLast = true; // real last name
            else // not found
              continue;
          }
        }
        if (bLast)
        {
          if (!oi.FromMail)
          {
            if (m_oComparer.Compare(sLastName, oi.LastName) == 0)
            {
            }
            else
              continue;
          }
          else
          { // from mail:
            if (bByLast == null)
            {
              // this last name matches last name
              if (m_oComparer.Compare(sLastName, oi.LastName) == 0)
                bByLast = false; // real last name
              // this last name matches first name (to find duplicates in reversed Name1 Name2)
              else if (m_oComparer.Compare(sLastName, oi.FirstName) == 0)
                bByLast = true; // real first name
              else // not found
                continue;
            }
            else if (bByLast == false)
            {
              if (m_oComparer.Compare(sLastName, oi.LastName) != 0)
                continue; // next oItem
            }
            else // if (bByLast == true)
            {
              if (m_oComparer.Compare(sLastName, oi.FirstName) != 0)
                continue; // next oItem
            }
          }
        }
        if (bCompany)
        {
          if (m_oComparer.Compare(sCompany, oi.Company) == 0)
          {
          }
          else
            continue;
        }
        if (bEmail)
        {
          bool bm = m_oComparer.Compare(sEmail, oi.Email1) == 0 || m_oComparer.Compare(sEmail, oi.Email2) == 0 || m_oComparer.Compare(sEmail, oi.Email3) == 0;
          if (bm)
          {
          }
          else
            continue;
        }
        if (bPhone)
        {
          bool bm = false;
          if (oi.arPhones != null)
          {
            for (int i = 0; i < oi.arPhones.GetLength(0); i++)
            {
              bm = m_oComparer.Compare(sPhone, oi.arPhones[i]) == 0;
              if (bm)
                break;
            }
          }
          if (!bm)
            continue;
        }

        // item found
        if (Globals.IsDebug) // The following block contains debug strings only!
        {
          string s1 = "";
          string s2 = "";
          if (bFirst) s1 += "First=" + sFirstName + "; ";
          if (bLast) s1 += "Last=" + sLastName + "; ";
          if (bCompany) s1 += "Company=" + sCompany + "; ";
          if (bEmail) s1 += "Email=" + sEmail + "; ";
          if (bPhone) s1 += "Phone=" + sPhone + "; ";
          if (oi.FirstName.Length > 0) s2 += "First=" + oi.FirstName + "\n";
          if (oi.LastName.Length > 0) s2 += "Last=" + oi.LastName + "\n";
          if (oi.Company.Length > 0) s2 += "Company=" + oi.Company + "\n";
          if (oi.Email1.Length > 0 || oi.Email2.Length > 0 || oi.Email3.Length > 0)
          {
            s2 += "Email=";
            if (oi.Email1.Length > 0) s2 += oi.Email1 + "; ";
            if (oi.Email2.Length > 0) s2 += oi.Email2 + "; ";
            if (oi.Email3.Length > 0) s2 += oi.Email3 + "; ";
            s2 += "\n";
          }
          if (oi.arPhones != null && oi.arPhones.GetLength(0) > 0)
          {
            s2 += "Phone=";
            for (int i = 0; i < oi.arPhones.GetLength(0); i++)
            {
              s2 = s2 + oi.arPhones[i] + "; ";
            }
            s2 += "\n";
          }
          Globals.Log.Info("ContactBase.Find_", "Found Contact(" + s1 + "):\n" + s2);
        }
        // One match settles that something was found; when all five fields were given there is
        // nothing left to complete, so the first match ends the search.
        bFound = true;
        if (bFirst && bLast && bCompany && bEmail && bPhone) break; // complete strict match

        // Collects, as grade bits, the fields this match supplied a value for in the steps below.
        int cNewGrade = 0;
        // complete missing fields of search
        if (!bFirst && cFirstName < 2)
        {
          // A mail item offers both names as first-name candidates unless bByLast fixed the
          // orientation: true skips FirstName, false skips LastName. Items not from mail offer
          // FirstName only. Example: a mail item Lee/Ann with no name criterion yields Lee then
          // Ann, so this single item drives the count to 2.
          for (int i = 1; i <= 2; i++)
          {
            string s = i == 1 ? oi.FirstName : oi.LastName;
            if (oi.FromMail)
            {
              if (bByLast == true && i == 1 || bByLast == false && i == 2)
                continue; // for(i)
            }

            if (s.Length > 0)
            {
              // The first value seen is stored in the ref string; a later value differing up to
              // case raises the count to 2, after which the field is no longer examined. Equal
              // values leave the count at 1.
              if (cFirstName == 0)
              {
                sFirstName = s;
                cFirstName++;
              }
              else
              {
                if (m_oComparer.Compare(sFirstName, s) != 0)
                {
                  cFirstName++;
                  break; // for(i)
                }
              }
              cNewGrade |= 1;
            }

            if (!oi.FromMail)
              break;  // for(i)
          }
        } // if (!bFirst)

        if (!bLast && cLastName < 2)
        {
          for (int i = 1; i <= 2; i++)
          {
            // Mirror of the first-name step with the two names swapped: LastName is tried first
            // and a mail item's FirstName is the alternative.
            string s = i == 1 ? oi.LastName : oi.FirstName;
            if (oi.FromMail)
            {
              if (bByLast == true && i == 1 || bByLast == false && i == 2)
                continue; // for(i)
            }

            if (s.Length > 0)
            {
              if (cLastName == 0)
              {
                sLastName = s;
                cLastName++;
              }
              else
              {
                if (m_oComparer.Compare(sLastName, s) != 0)
                {
                  cLastName++;
                  break; // for(i)
                }
              }
              cNewGrade |= 2;
            }

            if (!oi.FromMail)
              break;  // for(i)
          }
        } // if (!bLast)

        // Company has a single slot; an empty company contributes nothing and sets no grade bit.
        if (!bCompany && cCompany < 2 && oi.Company.Length > 0)
        {
          if (cCompany == 0)
          {
            sCompany = oi.Company;
            cCompany++;
          }
          else
          {
            if (m_oComparer.Compare(sCompany, oi.Company) != 0)
            {
              cCompany++;
            }
          }
          cNewGrade |= 4;
        } // if (!bCompany)

        if (!bEmail && cEmail < 2)
        {
          // All three slots are scanned, so one item with two different addresses already brings
          // the email count to 2.
          for (int ie = 1; ie <= 3; ie++)
          {
            string s = ie == 1 ? oi.Email1 : (ie == 2 ? oi.Email2 : oi.Email3);
            if (s.Length > 0)
            {
              if (cEmail == 0)
              {
                sEmail = s;
                cEmail++;
              }
              else
              {
                if (m_oComparer.Compare(sEmail, s) != 0)
                {
                  cEmail++;
                  break; // for(ie)
                }
              }
              cNewGrade |= 8;
            }
          }
        } // if (!bEmail)

        if (!bPhone && cPhone < 2)
        {
          int len = oi.arPhones == null ? 0 : oi.arPhones.GetLength(0);
          for (int i = 0; i < len; i++)
          {
            // An empty phone entry is only reported through the assert and skipped; the first
            // nonempty one seen is stored.
            if (oi.arPhones[i].Length == 0)
              Globals.Log.Assert(false, "ContactBase.Find_", "1146");
            else
            {
              if (cPhone == 0)
              {
                sPhone = oi.arPhones[i];
                cPhone++;
              }
              else
              {
                if (m_oComparer.Compare(sPhone, oi.arPhones[i]) != 0)
                {
                  cPhone++;
                  break; // for(i)
                }
              }
              cNewGrade |= 16;
            }
          }
        } // if (!bPhone)

        // enough strictly defined fields
        if ((bFirst || cFirstName >= 2) && (bLast || cLastName >= 2) && (bCompany || cCompany >= 2) && (bEmail || cEmail >= 2) && (bPhone || cPhone >= 2)) break;

        // The line above stops the loop once every field is given or already at 2, since no later
        // match can change the result. Below, any count of 2 clears bStrict. Otherwise a match
        // supplying every field earlier matches supplied sets it true, one lacking an earlier
        // field yet adding a new one clears it, and a pure subset leaves it. Example: email (8)
        // then company only (4) clears it.
        if (cFirstName >= 2 || cLastName >= 2 || cCompany >= 2 || cEmail >= 2 || cPhone >= 2)
          bStrict = false;
        else if (cNewGrade > 0)
        {
          if ((cNewGrade & 1) >= (cGrade & 1) && (cNewGrade & 2) >= (cGrade & 2) && (cNewGrade & 4) >= (cGrade & 4) && (cNewGrade & 8) >= (cGrade & 8) && (cNewGrade & 16) >= (cGrade & 16))
            bStrict = true; // keep bStrict
          else
          {
            // can't, check if pairs of one kind since duplicates can be due to different
            // contacts with exactly equal first names, last names or companies
            if ((cNewGrade & 1) > (cGrade & 1) || (cNewGrade & 2) > (cGrade & 2) || (cNewGrade & 4) > (cGrade & 4) || (cNewGrade & 8) > (cGrade & 8) || (cNewGrade & 16) > (cGrade & 16))
              bStrict = false;
          }
          cGrade |= cNewGrade;
        }
      }
      // Any count of 2 or a cleared bStrict yields 2; only consistent matches give 1.
      if (!bFound) return 0;

      if (cFirstName >= 2 || cLastName >= 2 || cEmail >= 2 || cCompany >= 2 || cPhone >= 2) return 2;

      if (!bStrict) return 2;
      return 1;
    }

    /// <summary>
    /// Returns OK without work when the indexes already hold data and bForce is false. Otherwise
    /// shows FormContactBase modally over the active window, with nMaxSeconds taken from
    /// Globals.Options.Fetch_MaxSeconds when negative, and returns the dialog result; an exception
    /// is logged and Cancel returned.
    /// </summary>
    public DialogResult Sync(string sFirstFolderID = null, bool bForce = false, int nMaxSeconds = -1)
    {
      DialogResult result = DialogResult.Cancel;
      if (!bForce && !IsEmpty())
        return DialogResult.OK;

      try
      {
        if (nMaxSeconds < 0)
          nMaxSeconds = Globals.Options.Fetch_MaxSeconds;
        IWin32Window owner = WinApi.GetActiveWin32Window(true);
        FormContactBase frmProgress = new FormContactBase(this, nMaxSeconds, sFirstFolderID);
        result = frmProgress.ShowDialog(owner);
      }
      catch (Exception ex)
      {
        Globals.Log.Error("ContactBase.Sync", ex);
      }
      return result;
    }

    /// <summary>
    /// Same guard as Sync, then runs Sync_ directly with no progress form, so none of its cancel
    /// checks can stop it.
    /// </summary>
    public void SyncNoGUI(string sFirstFolderID, bool bForce)
    {
      if (!bForce && !IsEmpty())
        return;

      Sync_(null, sFirstFolderID);
    }

    /// <summary>
    /// Reads the store in a fixed order: start folder, default contacts folder, contact folders
    /// found in the tree walk (done once until Clear), every other known folder, then the inbox as
    /// mail. Folders reached are marked Syncronized; unreached ones lose their items from the
    /// indexes and are removed at the end. A cancel returns early, skipping removal and leaving
    /// m_store.Syncronized false.
    /// </summary>
    internal void Sync_(FormContactBase frmProgress, string sStartWithFolderID) // frmProgress can be null
    {
      RDOStores oStores = null;
      RDOStore oStore = null;
      string sDisplayName = "";
      RDOFolder oFolder = null;
      RDOFolders oFolders = null;
      string sDefaultFolderID = "";
      Globals.Log.TimingStart();
      try
      {
        m_frmProgress = frmProgress;
        // Cleared first so it reads true only after a run that reaches the end without cancel or
        // exception.
        m_store.Syncronized = false;

        // Turn initial info
        oStores = Session.Stores;
        try
        {
          // If the store cannot be opened, all cached data is dropped through Clear, which keeps
          // StoreID, and the run ends.
          oStore = oStores.GetStoreFromID(m_store.StoreID); // Throws
        }
        catch (Exception e)
        {
          Globals.Log.Error("ContactBase.Sync_", e);
          Clear();
          return;
        }
        sDisplayName = GetStoreDisplayName(oStore);

        // The start folder is read before anything else, so its items enter the indexes first.
        if (!string.IsNullOrEmpty(sStartWithFolderID))
        { // Put items from this folder first
          try
          {
            oFolder = oStore.GetFolderFromID(sStartWithFolderID);
          }
          catch (Exception e)
          {
            Globals.Log.Error("ContactBase.Sync_", e, "Store[" + sDisplayName + "].GetFolderFromID(StartWithFolderID)");
            oFolder = null;
          }
          if (oFolder != null)
          {
            // readcontacts from sStartWithFolderID
            TFolder of_ = EnsureFolder(sStartWithFolderID);
            SyncFolder(of_, oFolder);
            Globals.ReleaseCOM(oFolder, true);
            oFolder = null;
            // A cancel returns before the folder is flagged; the finally block still releases the
            // COM objects.
            if (m_frmProgress != null && m_frmProgress.IsCancelled()) return;

            of_.Syncronized = true;
          }
        }

        try
        {
          oFolder = oStore.GetDefaultFolder(rdoDefaultFolders.olFolderContacts); // Throws
        }
        catch (Exception e)
        {
          Globals.Log.Error("ContactBase.Sync_", e, "Store[" + sDisplayName + "].GetDefaultFolder(Contacts)");
          oFolder = null;
        }
        if (oFolder != null)
        {
          sDefaultFolderID = oFolder.EntryID;
          // When the default contacts folder is the start folder it was already read, so it is
          // only released here.
          if (sDefaultFolderID == sStartWithFolderID)
          {
            Globals.ReleaseCOM(oFolder, true);
            oFolder = null;
          }
          else
          {
            // Если не существует, то создаем - в конец очереди
            TFolder of_ = EnsureFolder(sDefaultFolderID);

            SyncFolder(of_, oFolder);
            Globals.ReleaseCOM(oFolder, true);
            oFolder = null;
            if (m_frmProgress != null && m_frmProgress.IsCancelled()) return;

            of_.Syncronized = true;
          }
        }

        // Сначала становим деревце
        if (!m_store.TreeSyncronized)
        {
          oFolder = oStore.IPMRootFolder;
          // The root is registered only if it holds contacts; EnsureFolders then walks everything
          // below it.
          if (oFolder.DefaultItemType == OL_CONTACT_ITEM)
            EnsureFolder(oFolder.EntryID);

          oFolders = oFolder.Folders;
          EnsureFolders(oFolders);
          Globals.ReleaseCOM(oFolders, true);
          oFolders = null;
          if (m_frmProgress != null && m_frmProgress.IsCancelled()) return;
          m_store.TreeSyncronized = true;
        }

        foreach (TFolder of in m_store.lstFolders)
        {
          // Пропускаем уже считанные
          if (of.EntryID == sDefaultFolderID || of.EntryID == sStartWithFolderID)
          {
            // Folders handled above only need the flag that keeps them out of the removal pass.
            of.Syncronized = true;
            continue;
          }
          // Cleared before the lookup, so a folder GetFolderFromID cannot open stays false and is
          // removed at the end.
          of.Syncronized = false;
          try
          {
            oFolder = oStore.GetFolderFromID(of.EntryID);
          }
          catch (Exception e)
          {
            Globals.Log.Error("ContactBase.Sync_", e);
            oFolder = null;
          }
          if (oFolder != null)
          {
            SyncFolder(of, oFolder);
            if (m_frmProgress != null && m_frmProgress.IsCancelled()) return;

            of.Syncronized = true;
            Globals.ReleaseCOM(oFolder, true); oFolder = null;
          }
        }

        // Синхронизируем inbox
        try
        {
          oFolder = oStore.GetDefaultFolder(rdoDefaultFolders.olFolderInbox); // Throws
        }
        catch (Exception e)
        {
          Globals.Log.Error("ContactBase.Sync_", e, "Store[" + sDisplayName + "].GetDefaultFolder(Inbox)");
          oFolder = null;
        }
        if (oFolder != null)
        {
          // The inbox gets a TFolder like the others but with InboxFolder set, so SyncFolder reads
          // it as mail and Save leaves it out.
          TFolder of = EnsureFolder(oFolder.EntryID);
          of.InboxFolder = true;
          SyncFolder(of, oFolder);
          Globals.ReleaseCOM(oFolder, true); oFolder = null;
          if (m_frmProgress != null && m_frmProgress.IsCancelled()) return;

          of.Syncronized = true;
        }

        // Remove folders missing on our Store
        for (int i = m_store.lstFolders.Count - 1; i >= 0; i--)
        {
          // Walking backwards keeps RemoveAt from shifting entries not yet visited; each dropped
          // folder's items leave the indexes first so no index keeps pointing at them.
          TFolder of = m_store.lstFolders[i];
          if (!of.Syncronized)
          {
            foreach (KeyValuePair<string, TItem> kvp in of.mapItems)
            {
              RemoveFromDictionaries(kvp.Value);
            }
            m_store.lstFolders.RemoveAt(i);
          }
        }

        if (m_frmProgress != null && m_frmProgress.IsCancelled()) return;
        m_store.Syncronized = true;
      }
      catch (Exception e)
      {
        Globals.Log.Error("ContactBase.Sync_", e, "Store[" + sDisplayName + "]");
      }
      finally
      {
        // Cleared so later EnsureFolders calls outside a sync stop reporting to this form.
        m_frmProgress = null;
        Globals.ReleaseCOM(oFolder, true);
        Globals.ReleaseCOM(oFolders, true);
        Globals.ReleaseCOM(oStore, true);
        Globals.ReleaseCOM(oStores, true);
        // The frmProgress parameter, not the field just cleared, decides whether the timing label
        // ends in .Cancelled.
        Globals.Log.TimingEnd("ContactBase.Sync_", "Sync" + ((frmProgress != null && frmProgress.IsCancelled()) ? ".Cancelled" : ""));
      }
    }

    //------------------------------------------------------------------------
    private void RemoveFolder(TStore os, int iFolder)
    {
      // Takes the folder's items out of the indexes before dropping it from the list, the same two
      // steps as the removal pass in Sync_.
      TFolder of = os.lstFolders[iFolder];
      foreach (KeyValuePair<string, TItem> kvp in of.mapItems)
      {
        RemoveFromDictionaries(kvp.Value);
      }

      os.lstFolders.RemoveAt(iFolder);
    }

    //------------------------------------------------------------------------
    private TFolder EnsureFolder(string FolderEntryID)
    {
      // Returns the folder with this EntryID, appending a new one at the end of the list when none
      // exists, so repeat calls never create duplicates. New folders start unsynchronized with no
      // items, DateTime.MinValue and a count of 0.
      TFolder of = m_store.FindFolder(FolderEntryID);
      if (of == null)
      {
        of = new TFolder();
        of.InboxFolder = false;
        of.EntryID = FolderEntryID;
        of.dtSyncLMT = DateTime.MinValue;
        of.nSyncCount = 0;
        of.Syncronized = false;
        of.mapItems = new Dictionary<string, TItem>();
        m_store.lstFolders.Add(of);
      }
      return of;
    }

    //------------------------------------------------------------------------
    private void EnsureFolders(RDOFolders oFolders)
    {
      // Depth-first walk: each folder whose DefaultItemType is OL_CONTACT_ITEM is registered, then
      // its subfolders are walked recursively. The loop step releases the current folder before
      // fetching the next. A cancel seen inside a nested call also breaks this loop, and an
      // exception ends this level after logging; the releases at the end cover whatever was held
      // when the loop stopped.
      RDOFolder oFolder = null;
      RDOFolders oSubFolders = null;
      try
      {
        for (oFolder = oFolders.GetFirst(); oFolder != null; Globals.ReleaseCOM(oFolder, true), oFolder = null, oFolder = oFolders.GetNext())
        {
          if (oFolder.DefaultItemType == OL_CONTACT_ITEM)
            EnsureFolder(oFolder.EntryID);

          if (m_frmProgress != null)
          {
            m_frmProgress.OnProgress();
            if (m_frmProgress.IsCancelled())
              break;
          }

          oSubFolders = oFolder.Folders;
          EnsureFolders(oSubFolders);
          if (m_frmProgress != null && m_frmProgress.IsCancelled())
            break;
          Globals.ReleaseCOM(oSubFolders, true);
          oSubFolders = null;
        }
      }
      catch (Exception e)
      {
        Globals.Log.Error("ContactBase.EnsureFolders", e);
      }
      Globals.ReleaseCOM(oSubFolders, true);
      Globals.ReleaseCOM(oFolder, true);
    }

    //------------------------------------------------------------------------
    private void SyncFolder(TFolder of, RDOFolder oFolder)
    {
      // Ordinary folders go to SyncContactFolder; a folder flagged as inbox goes to SyncMailFolder
      // with 0 as its third argument.
      if (!of.InboxFolder)
        SyncContactFolder(of, oFolder);
      else
        SyncMailFolder(of, oFolder, 0);
    }

    //------------------------------------------------------------------------
    private string[] Contact_ReadPhones(RDOContactItem oContact)
    {
      // Reads the 19 phone properties in a fixed order and keeps each nonempty number once,
      // compared case-insensitively, in order of first appearance. Returns null when none are set,
      // else an array sized to the count: business 555-1, home 555-1 and mobile 555-2 give [555-1,
      // 555-2]. Only when all 19 are distinct is the working array returned as is.
      string[] arPhones = new string[MAX_PHONES];
      int nPhoneCount = 0;
      string sItem;
      for (int i = 0; i < MAX_PHONES; i++)
      {
        switch (i)
        {
          case 0:
            sItem = oContact.AssistantTelephoneNumber;
            break;
          case 1:
            sItem = oContact.BusinessFaxNumber;
            break;
          case 2:
            sItem = oContact.BusinessTelephoneNumber;
            break;
          case 3:
            sItem = oContact.Business2TelephoneNumber;
            break;
          case 4:
            sItem = oContact.CallbackTelephoneNumber;
            break;
          case 5:
            sItem = oContact.CarTelephoneNumber;
            break;
          case 6:
            sItem = oContact.CompanyMainTelephoneNumber;
            break;
          case 7:
            sItem = oContact.HomeFaxNumber;
            break;
          case 8:
            sItem = oContact.HomeTelephoneNumber;
            break;
          case 9:
            sItem = oContact.Home2TelephoneNumber;
            break;
          case 10:
            sItem = oContact.ISDNNumber;
            break;
          case 11:
            sItem = oContact.MobileTelephoneNumber;
            break;
          case 12:
            sItem = oContact.OtherFaxNumber;
            break;
          case 13:
            sItem = oContact.OtherTelephoneNumber;
            break;
          case 14:
            sItem = oContact.PagerNumber;
            break;
          case 15:
            sItem = oContact.PrimaryTelephoneNumber;
            break;
          case 16:
            sItem = oContact.RadioTelephoneNumber;
            break;
          case 17:
            sItem = oContact.TelexNumber;
            break;
          case 18:
            sItem = oContact.TTYTDDTelephoneNumber;
            break;
          default:
            // The loop bound equals the 19 cases above, so this is reached only if MAX_PHONES
            // grows without a matching case.
            throw new Exception("Contact_ReadPhones.1196");
        }
        if (!string.IsNullOrEmpty(sItem))
        {
          bool bFound = false;
          for (int j = 0; j < nPhoneCount; j++)
          {
            if (string.Compare(sItem, arPhones[j], true) == 0)
            {
              bFound = true; break;
            }
          }
          if (!bFound)
          {
            arPhones[nPhoneCount] = sItem;
            nPhoneCount++;
          }
        }
      }

      if (nPhoneCount == 0) return null;
      if (nPhoneCount == MAX_PHONES)
        return arPhones;

      string[] result = new string[nPhoneCount];
      for (int i = 0; i < nPhoneCount; i++)
      {
        result[i] = arPhones[i];
      }
      return result;
    }

    //------------------------------------------------------------------------
    private void RemoveFromDictionaries(TItem oi)
    {
      // Undoes AddToDictionaries pair by pair, removing the item under the same keys it was added
      // with, so the item's fields must not change while it is indexed. Items not indexed are
      // ignored, so a second call does nothing.
      if (!oi.InDictionary) return;
      if (oi.FirstName.Length > 0) m_First2Item.Remove(oi.FirstName, oi);
      if (oi.LastName.Length > 0) m_Last2Item.Remove(oi.LastName, oi);
      if (oi.Email1.Length > 0) m_Email2Item.Remove(oi.Email1, oi);
      if (oi.Email2.Length > 0) m_Email2Item.Remove(oi.Email2, oi);
      if (oi.Email3.Length > 0) m_Email2Item.Remove(oi.Email3, oi);
      if (oi.Company.Length > 0) m_Company2Item.Remove(oi.Company, oi);
      if (oi.FromMail)
      {
        if (oi.LastName.Length > 0) m_First2Item.Remove(oi.LastName, oi);  // Also on remember name1 name2 name1 name2 sequence
        if (oi.FirstName.Length > 0) m_Last2Item.Remove(oi.FirstName, oi);  // Also on remember name1 name2 name1 name2 sequence
      }
      if (oi.arPhones != null)
      {
        for (int i = 0; i < oi.arPhones.GetLength(0); i++)
        {
          m_Phone2Item.Remove(oi.arPhones[i], oi);
        }
      }
      oi.InDictionary = false;
    }

    //------------------------------------------------------------------------
    private void AddToDictionaries(TItem oi)
    {
      // Indexes the item under every nonempty name, email and company and under each phone. A mail
      // item also goes under its last name in the first-name index and its first name in the
      // last-name index, so a name typed in either field finds it. An item already indexed only
      // triggers the assert and is added again.
      if (oi.InDictionary)
        Globals.Log.Assert(false, "ContactBase.AddToDictionaries", "569");

      if (oi.FirstName.Length > 0) m_First2Item.Add(oi.FirstName, oi);
      if (oi.LastName.Length > 0) m_Last2Item.Add(oi.LastName, oi);
      if (oi.Email1.Length > 0) m_Email2Item.Add(oi.Email1, oi);
      if (oi.Email2.Length > 0) m_Email2Item.Add(oi.Email2, oi);
      if (oi.Email3.Length > 0) m_Email2Item.Add(oi.Email3, oi);
      if (oi.Company.Length > 0) m_Company2Item.Add(oi.Company, oi);
      if (oi.FromMail)
      {
        if (oi.LastName.Length > 0) m_First2Item.Add(oi.LastName, oi);  // Also on remember name1 name2 name1 name2 sequence
        if (oi.FirstName.Length > 0) m_Last2Item.Add(oi.FirstName, oi);  // Also on remember name1 name2 name1 name2 sequence
      }
      if (oi.arPhones != null)
      {
        for (int i = 0; i < oi.arPhones.GetLength(0); i++)
        {
          m_Phone2Item.Add(oi.arPhones[i], oi);
        }
      }
      oi.InDictionary = true;
    }

    //------------------------------------------------------------------------
    private string GetSMTPAddress(string EmailEntryID)
    {
      // Resolves an address-entry ID through the session to its SMTP address; returns null for an
      // empty ID, when no entry comes back, or when the lookup throws, which is logged.
      RDOAddressEntry oEA = null;
      string s = null;
      if (!string.IsNullOrEmpty(EmailEntryID))
      {
        try
        {
          oEA = Session.GetAddressEntryFromID(EmailEntryID);
          if (oEA != null)
            s = oEA.SMTPAddress;
        }
        catch (Exception e)
        {
          Globals.Log.Error("ContactBase.GetSMTPAddress", e);
        }
      }
      return s;
    }

    //==========================================================================
    public void Save(XmlDocument xmlDoc, XmlElement xmlRoot)
    {
      // Writes one Store element with StoreID and a Folder child per non-inbox folder carrying
      // SyncLMT, SyncCount and an Item child per item. Items record their fields, whether they
      // were indexed (InMap 1 or 0) and their phones as Phone1, Phone2 and so on in array order;
      // FromMail and Syncronized are not written. Load reads this layout.
      TStore os = m_store;

      XmlElement xmlStore = xmlDoc.CreateElement("Store");
      XmlAttribute xmlAttribute = xmlDoc.CreateAttribute("StoreID");
      xmlAttribute.Value = os.StoreID;
      xmlStore.Attributes.Append(xmlAttribute);

      for (int i = 0; i < os.lstFolders.Count; i++)
      {
        TFolder of = os.lstFolders[i];
        if (of.InboxFolder) continue;

        XmlElement xmlFolder = xmlDoc.CreateElement("Folder");
        xmlAttribute = xmlDoc.CreateAttribute("EntryID");
        xmlAttribute.Value = of.EntryID;
        xmlFolder.Attributes.Append(xmlAttribute);
        xmlAttribute = xmlDoc.CreateAttribute("SyncLMT");
        // Times are written with ToBinary and read back with DateTime.FromBinary, kind and all.
        xmlAttribute.Value = of.dtSyncLMT.ToBinary().ToString();
        xmlFolder.Attributes.Append(xmlAttribute);
        xmlAttribute = xmlDoc.CreateAttribute("SyncCount");
        xmlAttribute.Value = of.nSyncCount.ToString();
        xmlFolder.Attributes.Append(xmlAttribute);

        foreach (KeyValuePair<string, TItem> kvp in of.mapItems)
        {
          TItem oi = kvp.Value;
          XmlElement xmlItem = xmlDoc.CreateElement("Item");

          xmlAttribute = xmlDoc.CreateAttribute("EntryID");
          xmlAttribute.Value = oi.EntryID;
          xmlItem.Attributes.Append(xmlAttribute);
          xmlAttribute = xmlDoc.CreateAttribute("LMT");
          xmlAttribute.Value = oi.LMT.ToBinary().ToString();
          xmlItem.Attributes.Append(xmlAttribute);
          xmlAttribute = xmlDoc.CreateAttribute("InMap");
          xmlAttribute.Value = oi.InDictionary ? "1" : "0";
          xmlItem.Attributes.Append(xmlAttribute);
          xmlAttribute = xmlDoc.CreateAttribute("First");
          xmlAttribute.Value = oi.FirstName;
          xmlItem.Attributes.Append(xmlAttribute);
          xmlAttribute = xmlDoc.CreateAttribute("Last");
          xmlAttribute.Value = oi.LastName;
          xmlItem.Attributes.Append(xmlAttribute);
          xmlAttribute = xmlDoc.CreateAttribute("Email1");
          xmlAttribute.Value = oi.Email1;
          xmlItem.Attributes.Append(xmlAttribute);
          xmlAttribute = xmlDoc.CreateAttribute("Email2");
          xmlAttribute.Value = oi.Email2;
          xmlItem.Attributes.Append(xmlAttribute);
          xmlAttribute = xmlDoc.CreateAttribute("Email3");
          xmlAttribute.Value = oi.Email3;
          xmlItem.Attributes.Append(xmlAttribute);
          xmlAttribute = xmlDoc.CreateAttribute("Company");
          xmlAttribute.Value = oi.Company;
          xmlItem.Attributes.Append(xmlAttribute);
          if (oi.arPhones != null)
          {
            for (int j = 0; j < oi.arPhones.GetLength(0); j++)
            {
              // Numbering starts at 1 with no gaps, which Load needs because it stops at the first
              // missing PhoneN.
              xmlAttribute = xmlDoc.CreateAttribute("Phone" + (j + 1).ToString());
              xmlAttribute.Value = oi.arPhones[j];
              xmlItem.Attributes.Append(xmlAttribute);
            }
          }

          xmlFolder.AppendChild(xmlItem);
        }

        xmlStore.AppendChild(xmlFolder);
      }

      xmlRoot.AppendChild(xmlStore);
    }

    /// <summary>
    /// Rebuilds state from a Store element written by Save, wiping everything through Clear first.
    /// Any element other than Store, Folder or Item throws, and every Folder and Item must carry
    /// all attributes Save writes, since each is read through GetNamedItem(...).Value. Folders and
    /// items come back unsynchronized and not from mail; only items saved with InMap=1 are indexed
    /// again.
    /// </summary>
    public void Load(XmlNode xmlStore)
    {
      string[] arPhoneXmlValue = new string[MAX_PHONES];

      Clear();
      if (xmlStore.Name != "Store") throw new Exception("Unsupported element:" + xmlStore.Name);
      m_store.StoreID = xmlStore.Attributes.GetNamedItem("StoreID").Value;

      for (int iFolder = 0; iFolder < xmlStore.ChildNodes.Count; iFolder++)
      {
        TFolder of = new TFolder();

        XmlNode xmlFolder = xmlStore.ChildNodes.Item(iFolder);
        long nSyncLMT;
        int nSyncCount;
        if (xmlFolder.Name != "Folder") throw new Exception("Unsupported element:" + xmlFolder.Name);
        of.InboxFolder = false;  // no support yet
        of.EntryID = xmlFolder.Attributes.GetNamedItem("EntryID").Value;
        // An unparsable SyncLMT falls back to DateTime.MinValue; an unparsable SyncCount becomes 0
        // because int.TryParse zeroes its output on failure.
        if (long.TryParse(xmlFolder.Attributes.GetNamedItem("SyncLMT").Value, out nSyncLMT))
          of.dtSyncLMT = DateTime.FromBinary(nSyncLMT);
        else
          of.dtSyncLMT = DateTime.MinValue;
        int.TryParse(xmlFolder.Attributes.GetNamedItem("SyncCount").Value, out nSyncCount);
        of.nSyncCount = nSyncCount;
        of.Syncronized = false;
        of.mapItems = new Dictionary<string, TItem>();

        m_store.lstFolders.Add(of);

        for (int iItem = 0; iItem < xmlFolder.ChildNodes.Count; iItem++)
        {
          TItem oi = new TItem();
          XmlNode xmlItem = xmlFolder.ChildNodes.Item(iItem);
          long n = 0;
          int x;
          bool bInMap;
          int nphonecnt = 0;

          if (xmlItem.Name != "Item") throw new Exception("Unsupported element:" + xmlItem.Name);
          oi.EntryID = xmlItem.Attributes.GetNamedItem("EntryID").Value;
          long.TryParse(xmlItem.Attributes.GetNamedItem("LMT").Value, out n);
          // DateTime.MinValue has a ToBinary value of 0, so 0 maps back to it; an unparsable LMT
          // also leaves n at 0 and gives MinValue.
          oi.LMT = n == 0 ? DateTime.MinValue : DateTime.FromBinary(n);
          oi.Syncronized = false;
          oi.FromMail = false;
          x = 1;
          // int.TryParse writes 0 on failure, so an unreadable InMap keeps the item out of the
          // indexes.
          int.TryParse(xmlItem.Attributes.GetNamedItem("InMap").Value, out x);
          bInMap = x == 0 ? false : true;
          oi.InDictionary = false;
          oi.FirstName = xmlItem.Attributes.GetNamedItem("First").Value;
          oi.LastName = xmlItem.Attributes.GetNamedItem("Last").Value;
          oi.Email1 = xmlItem.Attributes.GetNamedItem("Email1").Value;
          oi.Email2 = xmlItem.Attributes.GetNamedItem("Email2").Value;
          oi.Email3 = xmlItem.Attributes.GetNamedItem("Email3").Value;
          oi.Company = xmlItem.Attributes.GetNamedItem("Company").Value;
          oi.arPhones = null;
          // Phones are read from Phone1 upward until the first missing number, at most 19; the
          // shared buffer is copied into an exact-size array, and an item without phones keeps
          // arPhones null.
          for (int ip = 1; ip <= MAX_PHONES; ip++)
          {
            XmlNode xmlPhone = xmlItem.Attributes.GetNamedItem("Phone" + ip.ToString());
            if (xmlPhone == null)
              break;
            arPhoneXmlValue[nphonecnt] = xmlPhone.Value;
            nphonecnt++;
          }
          if (nphonecnt > 0)
          {
            oi.arPhones = new string[nphonecnt];
            for (int ip = 0; ip < nphonecnt; ip++)
              oi.arPhones[ip] = arPhoneXmlValue[ip];
          }

          // Dictionary.Add throws on a repeated EntryID within one folder; indexing follows only
          // once the item sits in its folder map.
          of.mapItems.Add(oi.EntryID, oi);
          if (bInMap)
            AddToDictionaries(oi);
        }
      }
    }

    //--------------------------------------------------------------------------------------
    public void Test()
    {
      // Logs each key of the name, email and company indexes with the number of items under it;
      // the phone index is not listed.
      Globals.Log.Info("", "FirstNames--------------------------------------");
      foreach (KeyValuePair<string, ICollection<TItem>> kvp in m_First2Item)
        Globals.Log.Info("", kvp.Key + ":" + kvp.Value.Count.ToString());
      Globals.Log.Info("", "LastNames---------------------------------------");
      foreach (KeyValuePair<string, ICollection<TItem>> kvp in m_Last2Item)
        Globals.Log.Info("", kvp.Key + ":" + kvp.Value.Count.ToString());
      Globals.Log.Info("", "Emails------------------------------------------");
      foreach (KeyValuePair<string, ICollection<TItem>> kvp in m_Email2Item)
        Globals.Log.Info("", kvp.Key + ":" + kvp.Value.Count.ToString());
      Globals.Log.Info("", "Companies---------------------------------------");
      foreach (KeyValuePair<string, ICollection<TItem>> kvp in m_Company2Item)
        Globals.Log.Info("", kvp.Key + ":" + kvp.Value.Count.ToString());
    }

    //--------------------------------------------------------------------------------------
    public string GetStoreDisplayName()
    {
      // Opens the store by StoreID and returns its display name, or "" when any step throws; both
      // COM objects are released either way.
      string s = "";
      RDOStores oStores = null;
      RDOStore oStore = null;
      try
      {
        oStores = Session.Stores;
        oStore = oStores.GetStoreFromID(m_store.StoreID);
        s = GetStoreDisplayName(oStore);
      }
      catch
      {
      }
      Globals.ReleaseCOM(oStore, true);
      Globals.ReleaseCOM(oStores, true);
      return s;
    }

    //--------------------------------------------------------------------------------------
    public bool IsDefaultStore()
    {
      // True only when the session's default store has an EntryID equal to StoreID by ordinal
      // string comparison; any failure gives false.
      bool bDefaultStore = false;
      RDOStores oStores = null;
      RDOStore oStore = null;
      try
      {
        oStores = Session.Stores;
        oStore = oStores.DefaultStore;
        bDefaultStore = oStore.EntryID == m_store.StoreID;
      }
      catch
      {
      }
      Globals.ReleaseCOM(oStore, true);
      Globals.ReleaseCOM(oStores, true);
      return bDefaultStore;
    }

    //--------------------------------------------------------------------------------------
    private string GetStoreDisplayName(RDOStore oStore)
    {
      // Tries the store's Name, then the name of its IPM root folder, swallowing errors at each
      // step; the result is never null, "" when both attempts fail.
      string sName = "";
      RDOFolder oFolder = null;
      if (string.IsNullOrEmpty(sName))
      {
        try
        {
          sName = oStore.Name;
        }
        catch
        {
        }
      }

      if (string.IsNullOrEmpty(sName))
      {
        try
        {
          oFolder = oStore.IPMRootFolder;
          sName = oFolder.Name;
        }
        catch
        {
        }
        Globals.ReleaseCOM(oFolder, true);
      }

      return sName == null ? "" : sName;
    }

    //------------------------------------------------------------------------
    public int ContactCount()
    {
      // Sums the item maps of all folders, the inbox included, so indexed and unindexed items both
      // count.
      int i = 0;
      foreach (TFolder of in m_store.lstFolders)
      {
        i += of.mapItems.Count;
      }
      return i;
    }
  }
}
