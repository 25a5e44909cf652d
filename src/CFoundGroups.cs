/*
 * Holds the duplicate groups found by a search: each group has an original item and its duplicate
 * items. Groups are kept in a list, for index order, and in a dictionary, for key lookup, and
 * every add or remove changes both. Groups are built from a CCompareLib (Reload), changed by a
 * list of search-build changes (Update), or made from an array of entry IDs (AddGroupSC). Item
 * properties can be loaded once and shared through a cache that a reload does not clear. Counting,
 * selection and dismissed-state methods go over the groups and hand the work to each CFoundGroup.
 */
using System;
using System.Collections.Generic;
using Redemption;
using System.Security.Cryptography;


namespace DuplicateRemover
{
  internal class CFoundGroups
  {
    // data
    private const string dbgMODULENAME = "CFoundGroupsDR";
    /// <summary>
    /// Ordered group list. Index-based members and GetGroupIndex use it, so its order is the order
    /// the groups were added in.
    /// </summary>
    private List<CFoundGroup>                    m_lstGroups;
    /// <summary>
    /// Same groups as m_lstGroups, looked up by group Key. Lookups build the key with
    /// EntryStoreID.GetKey from an entry ID and a store ID.
    /// </summary>
    private Dictionary<string, CFoundGroup>      m_mapGroups; //key(EntryID+StoreID)=>Group
    /// <summary>
    /// Property cache keyed by item Key. It survives Reload and Update, so an item seen before is
    /// not loaded again, and items with the same key share one props object.
    /// </summary>
    private Dictionary<string, CFoundItemProps>  m_mapCachedProps; //key(EntryID+StoreID)=>Props

    public int Count              {get { return m_lstGroups.Count;}} 
    public CFoundGroup this[int index] {  get{return m_lstGroups[index];}}

    // construction
    public CFoundGroups()
    {
      m_lstGroups = new List<CFoundGroup>();
      m_mapGroups = new Dictionary<string, CFoundGroup>();
      m_mapCachedProps = new Dictionary<string, CFoundItemProps>();
    }

    // properties
    public int DuplicateCount
    {
      // Counts duplicates only, not originals. For example, groups with 2 and 3 duplicates give 5.
      get
      {
        int count =0;
        int i=0;

        for (i=0; i<m_lstGroups.Count; i++)
        {
          count += m_lstGroups[i].Duplicates.Count;
        }
        return count;
      }
    }
    /// <summary>
    /// Sums each group's own count, so the flag's meaning for originals comes from CFoundGroup.
    /// </summary>
    public int Selected4ProcessingCount(bool bCountOriginals)
    {
      int count =0;
      int i=0;

      for (i=0; i<m_lstGroups.Count; i++)
      {
        count += m_lstGroups[i].Selected4ProcessingCount(bCountOriginals);
      }
      return count;
    }
    public int Selectable4ProcessingCount(bool bCountOriginals)
    {
      int count =0;
      int i=0;

      for (i=0; i<m_lstGroups.Count; i++)
      {
        count += m_lstGroups[i].Selectable4ProcessingCount(bCountOriginals);
      }
      return count;
    }
    /// <summary>
    /// Stops at the first group whose duplicates report a conflict. ConflictsCount walks every
    /// group instead.
    /// </summary>
    public bool HasConflicts()
    {
      int i=0;

      for (i=0; i<m_lstGroups.Count; i++)
      {
        if (m_lstGroups[i].Duplicates.HasConflicts())
          return true;
      }
      return false;
    }
    public int ConflictsCount()
    {
      int count =0;
      int i=0;

      for (i=0; i<m_lstGroups.Count; i++)
      {
        count += m_lstGroups[i].Duplicates.ConflictsCount();
      }
      return count;
    }
    
    // methods
    public void SelectAll(bool bSelected= true)
    {
      // Groups that are not selectable are left untouched. In a selectable group the original is
      // set with no check of its own flag, while each duplicate is set only if it is selectable
      // itself.
      int idxGroup =0;
      int idxItem =0;

      for (idxGroup =0; idxGroup<m_lstGroups.Count ; idxGroup++)
      {
        CFoundGroup oGroup = m_lstGroups[idxGroup];
        CFoundItem oOriginal = oGroup.Original;
        CFoundItems oDuplicates = oGroup.Duplicates;

        if (oGroup.IsSelectable4Processing)
        {
          oOriginal.Selected = bSelected;

          for( idxItem=0; idxItem<oDuplicates.Count ;  idxItem++)
          {
            CFoundItem cursor = oDuplicates[idxItem];
            if (cursor.IsSelectable4Processing)
              cursor.Selected = bSelected;
          }
        }
      }
    }
    /// <summary>
    /// Only selectable groups are passed on to CFoundGroup.SkipUnselected.
    /// </summary>
    public void SkipUnselected()
    {
      int idxGroup =0;

      for (idxGroup =0; idxGroup<m_lstGroups.Count ; idxGroup++)
      {
        CFoundGroup oGroup = m_lstGroups[idxGroup];
        if (oGroup.IsSelectable4Processing)
        {
          oGroup.SkipUnselected();
        }
      }
    }
    /// <summary>
    /// Returns null, not an exception, for an unknown key.
    /// </summary>
    public CFoundGroup GetGroup(string GroupKey)
    {
      CFoundGroup dr;

      if (!m_mapGroups.TryGetValue(GroupKey, out dr))
        return null;
      else
        return dr;
    }
    /// <summary>
    /// The dictionary check gives a quick -1 for unknown keys. A known key still needs a linear
    /// scan of the list to find its position.
    /// </summary>
    public int GetGroupIndex(string GroupKey)
    {
      int idx=0;
      CFoundGroup dr = GetGroup(GroupKey);

      if (dr == null)
        return -1;

      for (idx=0; idx<m_lstGroups.Count; idx++)
      {
        if (GroupKey == m_lstGroups[idx].Key)
          return idx;
      }
      return -1;
    }
    /// <summary>
    /// Appends the group to the list and stores it in the map under its Key. Props are cached only
    /// for the original here; InsertGroupDuplicate_ caches props for the duplicates.
    /// </summary>
    private CFoundGroup AddGroup_(string OriginalEntryID, string OriginalStoreID, bool bCacheProps, rdoItemType? peForceCachedPropsType)
    {
      CFoundGroup dr = new CFoundGroup(OriginalEntryID, OriginalStoreID);

      m_lstGroups.Add(dr);
      m_mapGroups[dr.Key] = dr;
      if (bCacheProps)
        CacheItemProps(dr.Original, peForceCachedPropsType);

      return dr;
    }
    /// <summary>
    /// An unknown key gives index -1, which the overload below turns into an assert and false.
    /// </summary>
    private bool RemoveGroup_(string GroupKey)
    {
      return RemoveGroup_(GetGroupIndex(GroupKey));
    }
    /// <summary>
    /// Removes the group from both the list and the map so they stay in step. The props cache is
    /// left as it is.
    /// </summary>
    private bool RemoveGroup_(int index) // throw exr, return false
    {
      CFoundGroup g=null;

      if (index<0 || index>=m_lstGroups.Count)
      {
        Globals.Log.Assert(false, "CFoundGroupsDR.RemoveGroup_", "index");
        return false;
      }

      g = m_lstGroups[index];
      m_lstGroups.RemoveAt(index);
      m_mapGroups.Remove(g.Key);

      return true;
    }
    /// <summary>
    /// A null index appends the item. Otherwise the item is inserted at that position in the
    /// duplicates. DuplicateIndex is stored on the item and is separate from the position.
    /// </summary>
    private void InsertGroupDuplicate_(CFoundGroup group, int? index, string DuplicateEntryID, string DuplicateStoreID, 
      int DuplicateIndex, bool bCacheProps, rdoItemType? peForceCachedPropsType)
    {
      CFoundItem oItem = new CFoundItem(DuplicateEntryID, DuplicateStoreID, DuplicateIndex);
      if (!index.HasValue)
      {
        group.Duplicates.Add(oItem);
      }
      else
      {
        group.Duplicates.Insert(oItem, index.Value);
      }

      if (bCacheProps)
        CacheItemProps(oItem, peForceCachedPropsType);
    }
    /// <summary>
    /// Finds the group by the original's IDs and then the duplicate by its own IDs. Either missing
    /// gives an assert and false, with nothing changed.
    /// </summary>
    private bool RemoveGroupDuplicate_(string OriginalEntryID, string OriginalStoreID, string DuplicateEntryID, string DuplicateStoreID)
    {      
      CFoundGroup group = GetGroup(EntryStoreID.GetKey(OriginalEntryID, OriginalStoreID));
      int idx=-1;

      if (group == null)
      {
        Globals.Log.Assert(false, "CFoundGroupsDR.RemoveGroupDuplicate_", "group");
        return false;
      }

      idx = group.Duplicates.FindItemIndex(DuplicateEntryID, DuplicateStoreID);

      if (idx<0)
      {
        Globals.Log.Assert(false, "CFoundGroupsDR.RemoveGroupDuplicate_", "index");
        return false;
      }

      group.Duplicates.Remove(idx);
      return true;
    }
    /// <summary>
    /// Loads props only on a cache miss. On a hit the stored object is reused even if
    /// peForceCachedPropsType differs from the call that first loaded it.
    /// </summary>
    private void CacheItemProps(CFoundItem item, rdoItemType? peForceCachedPropsType)
    {
      CFoundItemProps props = null;
      // 1.try read from cache
      if (!m_mapCachedProps.TryGetValue(item.Key, out props))
      {
        // 2.if not found - load and store in cache
        props = CFoundItemProps.CreateAndLoad(item.EntryID, item.StoreID, peForceCachedPropsType);
        m_mapCachedProps[item.Key] = props;
      }
      item.CachedProps = props;
    }
    /// <summary>
    /// Rebuilds the groups from scratch: the list and map are replaced, but the props cache is
    /// kept. If a CCompareLib call fails, an exception is thrown and the new collections hold only
    /// the groups built so far.
    /// </summary>
    public void Reload(CCompareLib oCompareLib, bool bCacheProps, rdoItemType? peForceCachedPropsType)
    {
      int cOriginals = oCompareLib.OriginalCount();
      string sOriginalEntryID = null;
      string sOriginalStoreID = null;
      int cDuplicates = 0;

      m_lstGroups = new List<CFoundGroup>();
      m_mapGroups = new Dictionary<string, CFoundGroup>();

      // add groups
      for (int idxWasGroup = 0; idxWasGroup < cOriginals; idxWasGroup++)
      {
        CFoundGroup group = null;
        if (! oCompareLib.GetOriginal(idxWasGroup, out sOriginalEntryID, out sOriginalStoreID))
          throw new Exception("oCompareLib.GetOriginal is failed");

        group = AddGroup_(sOriginalEntryID, sOriginalStoreID, bCacheProps, peForceCachedPropsType);

        cDuplicates = oCompareLib.DuplicateCount(idxWasGroup);

        for (int idxWasItem = 0; idxWasItem < cDuplicates; idxWasItem++)
        {
          // The original-ID variables are reused to receive each duplicate's IDs. Each duplicate
          // gets its position in CCompareLib as DuplicateIndex.
          if (!oCompareLib.GetDuplicate(idxWasGroup, idxWasItem, out sOriginalEntryID, out sOriginalStoreID))
            throw new Exception("oCompareLib.GetDuplicate is failed");

          InsertGroupDuplicate_(group, null, sOriginalEntryID, sOriginalStoreID, idxWasItem, 
            bCacheProps, peForceCachedPropsType);
        }
      }
    }
    /// <summary>
    /// The old map must be saved before Reload replaces m_mapGroups. Verify then compares the
    /// rebuilt groups with it. A mismatch only shows up in the log, because its result is not
    /// returned.
    /// </summary>
    public void ReloadAndVerify(CCompareLib oCompareLib, bool bCacheProps, rdoItemType? peForceCachedPropsType)
    {
      Dictionary<string, CFoundGroup> mapOld = m_mapGroups;

      Reload(oCompareLib, bCacheProps, peForceCachedPropsType);
      Verify(mapOld);
    }
    /// <summary>
    /// Returns true when the changes were applied, or when the list is empty or null (with an
    /// assert). Returns false on an exception or when a DuplicateAdd names a missing group. Changes
    /// applied before that point stay in place.
    /// </summary>
    public bool Update(List<TSearchBuildChange> lstChanges, bool bCacheProps, rdoItemType? peForceCachedPropsType)
    {
      CFoundGroup group = null;

      try
      {
        if (lstChanges==null || lstChanges.Count == 0 )
        {
          Globals.Log.Assert(false, "CFoundGroupsDR.Update", "No changes");
          return true;
        }
        // First loop - remove
        for (int i=0; i<lstChanges.Count; i++)
        {
          TSearchBuildChange change = lstChanges[i];
          switch (change.eChangeType)
          {
            case ESearchBuildChange.OriginalAdd:
            case ESearchBuildChange.DuplicateAdd:
              continue;

            case ESearchBuildChange.OriginalRemove:
              Globals.Log.Info2("CFoundGroupsDR.Update", "ChangeType == OriginalRemove");
              RemoveGroup_(EntryStoreID.GetKey(change.sOriginalEntryID, change.sOriginalStoreID));
              break;

            case ESearchBuildChange.DuplicateRemove:
              Globals.Log.Info2("CFoundGroupsDR.Update", "nChangeType == DuplicateRemove");
              RemoveGroupDuplicate_(change.sOriginalEntryID, change.sOriginalStoreID, 
                change.sDuplicateEntryID, change.sDuplicateStoreID); 
              break;

            default:
              Globals.Log.Assert(false, "CFoundGroupsDR.Update", "eChangeType");
              break;
          }
        }
        // Second loop - add
        for (int i=0; i<lstChanges.Count; i++)
        {
          TSearchBuildChange change = lstChanges[i];
          switch (change.eChangeType)
          {
            case ESearchBuildChange.OriginalRemove:
            case ESearchBuildChange.DuplicateRemove:
              continue;

            case ESearchBuildChange.OriginalAdd:
              Globals.Log.Info3("CFoundGroupsDR.Update", "ChangeType == OriginalAdd");
              AddGroup_(change.sOriginalEntryID, change.sOriginalStoreID, bCacheProps, peForceCachedPropsType);
              break;

            case ESearchBuildChange.DuplicateAdd:
              Globals.Log.Info3("CFoundGroupsDR.Update", "ChangeType == DuplicateAdd");
              group = GetGroup(EntryStoreID.GetKey(change.sOriginalEntryID, change.sOriginalStoreID));
              if (group == null)
              {
                Globals.Log.Assert(false, "CFoundGroupsDR.Update", "(DuplicateAdd): FindGroup != null");
                return false;
              }
              // nDuplicateIndex is used both as the insert position and as the item's
              // DuplicateIndex.
              InsertGroupDuplicate_(group, change.nDuplicateIndex, change.sDuplicateEntryID,
                change.sDuplicateStoreID, change.nDuplicateIndex, bCacheProps, peForceCachedPropsType);
              break;

            default:
              Globals.Log.Assert(false, "CFoundGroupsDR.Update", "eChangeType");
              break;
          }
        }
        return true;
      }
      catch (Exception ex)
      {
        Globals.Log.Error("CFoundGroupsDR.Update", ex);
        return false;
      }
    }
    /// <summary>
    /// Compares the current groups with mapOther by membership, not by order. The group key sets
    /// must match, each matching group must have the same original key and duplicate count, and
    /// each duplicate must be found by EntryID and StoreID in both directions. Each numbered
    /// VERIFY_FAILED code in the log marks which check failed.
    /// </summary>
    private bool Verify(Dictionary<string, CFoundGroup> mapOther)
    {
      try
      {
        Dictionary<string, CFoundGroup> mapCurrent = m_mapGroups;

        if (mapCurrent.Count != mapOther.Count)
        {
          Globals.Log.Error("CFoundGroupsDR.Verify", 0, "VERIFY_FAILED(10)"); 
          return false;
        }

        // for each current group
        foreach (KeyValuePair<string, CFoundGroup> kvpCurrent in mapCurrent)
        {
          CFoundGroup oCurrent = kvpCurrent.Value;
          CFoundGroup oOther = null;

          if (!mapOther.TryGetValue(oCurrent.Key, out oOther))
          {
            Globals.Log.Error("CFoundGroupsDR.Verify", 0, "VERIFY_FAILED(20)");
            return false;
          }

          // Groups that share a group key may still be checked for a different original, so the
          // original keys are compared directly.
          if (oCurrent.Original.Key != oOther.Original.Key)
          {
            Globals.Log.Error("CFoundGroupsDR.Verify", 0, "VERIFY_FAILED(30)");
            return false;
          }

          // Equal counts plus the two membership loops below mean the duplicate sets match while
          // their order may differ.
          if (oCurrent.Duplicates.Count != oOther.Duplicates.Count)
          {
            Globals.Log.Error("CFoundGroupsDR.Verify", 0, "VERIFY_FAILED(31)");
            return false;
          }
          // for each current item
          for (int idxC = 0; idxC < oCurrent.Duplicates.Count; idxC++)
          {
            CFoundItem oCurrentItem = oCurrent.Duplicates[idxC];
            CFoundItem oOtherItem = oOther.Duplicates.FindItem(oCurrentItem.EntryID, oCurrentItem.StoreID);

            if (oOtherItem == null)
            {
              Globals.Log.Error("CFoundGroupsDR.Verify", 0, "VERIFY_FAILED(40)");
              return false;
            }
          }
          // for each other item
          for (int idxO = 0; idxO < oOther.Duplicates.Count; idxO++)
          {
            CFoundItem oOtherItem = oOther.Duplicates[idxO];
            CFoundItem oCurrentItem = oCurrent.Duplicates.FindItem(oOtherItem.EntryID, oOtherItem.StoreID);

            if (oCurrentItem == null)
            {
              Globals.Log.Error("CFoundGroupsDR.Verify", 0, "VERIFY_FAILED(50)");
              return false;
            }
          }
        }

        // for each other group
        foreach (KeyValuePair<string, CFoundGroup> kvpOther in mapOther)
        {
          CFoundGroup oOther = kvpOther.Value;
          CFoundGroup oCurrent = null;

          if (!mapCurrent.TryGetValue(oOther.Key, out oCurrent))
          {
            Globals.Log.Error("CFoundGroupsDR.Verify", 0, "VERIFY_FAILED(60)");
            return false;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Globals.Log.Error("CFoundGroupsDR.Verify", ex);
        return false;
      }
    }
    /// <summary>
    /// Counts entries from the array bounds, so arrays that do not start at 0 work too. The first
    /// entry becomes the original and the rest become duplicates numbered from 0. For example,
    /// entries [a,b,c] give original a and duplicates b(0) and c(1). Props are never cached here.
    /// </summary>
    public bool AddGroupSC(string[] arEntries, string StoreID)
    {
      // Fewer than two entries cannot form a group, so the method asserts and returns false.
      int cEntries = arEntries.GetUpperBound(0)-arEntries.GetLowerBound(0)+1;
      CFoundGroup group = null;

      if (cEntries < 2)
      {
        Globals.Log.Assert(false, "CFoundGroupsDR.AddGroupSC", "0");
        return false;
      }

      group = AddGroup_(arEntries[arEntries.GetLowerBound(0)], StoreID, false, null);

      for (int idx = arEntries.GetLowerBound(0) + 1; idx <= arEntries.GetUpperBound(0); idx++)
      {
        InsertGroupDuplicate_(group, null, arEntries[idx], StoreID, 
          idx - (arEntries.GetLowerBound(0) + 1), false, null);
      }

      return true;
    }
    /// <summary>
    /// True if some group has exactly the entries in arEntries, in any order. Only groups whose
    /// original plus duplicates equal the entry count are checked. For example, 3 entries are
    /// checked only against groups with 2 duplicates.
    /// </summary>
    public bool GroupExistsSC(string[] arEntries, string StoreID)
    {
      bool bResult=false;
      int cEntries = arEntries.GetUpperBound(0)-arEntries.GetLowerBound(0)+1;
      Dictionary<string,bool> ldicEntries=null;

      for (int idxGroup=0; idxGroup<m_lstGroups.Count; idxGroup++)
      {
        CFoundGroup group = m_lstGroups[idxGroup];
        int cDuplicates = group.Duplicates.Count;
        if (cDuplicates + 1 == cEntries)
        {
          // The key set is built lazily, only once a group of matching size is found.
          // Dictionary.Add throws if arEntries holds the same entry twice.
          if (ldicEntries==null)
          {
            ldicEntries=new Dictionary<string,bool>(cEntries);
            for (int idx = arEntries.GetLowerBound(0); idx <= arEntries.GetUpperBound(0); idx++)
            {
              ldicEntries.Add(EntryStoreID.GetKey(arEntries[idx], StoreID), true);
            }
          }
          if (ldicEntries.ContainsKey(group.Key))
          {
            bResult= true;
            // The scan stops at the first missing duplicate. The outer loop breaks as soon as a
            // full match is found.
            for (int idxDuplicate=0; idxDuplicate<cDuplicates && bResult!=false; idxDuplicate++)
            {
              bResult=ldicEntries.ContainsKey(group.Duplicates[idxDuplicate].Key);
            }
            if (bResult)
              break;
          }
        }
      }
      return bResult;
    }
    /// <summary>
    /// Walks groups from last to first and lets each group load its own dismissed state, using one
    /// shared MD5 hasher. A group counts as dismissed if at least one of its items was. Exceptions
    /// from the groups are not caught here.
    /// </summary>
    public  void RegLoadDismissedState(out int cDismissedGroups, out int cDismissedDuplicates) //throws --
    {
      string sProfileName = null;
      HashAlgorithm oHashAlgrithm = null;
      int idxGroup;
      CFoundGroup group;

      sProfileName = Wizard.fp.RdoSession.ProfileName;
      oHashAlgrithm = new MD5CryptoServiceProvider();

      cDismissedGroups=0;
      cDismissedDuplicates=0;

      for (idxGroup = Count - 1; idxGroup >= 0; idxGroup--) 
      {
        int cDismissedItems =0;
        group = this[idxGroup];
        group.RegLoadDismissedState(oHashAlgrithm, out cDismissedItems);
        if (cDismissedItems >0)
        {
          cDismissedDuplicates+=cDismissedItems;
          cDismissedGroups++;
        }
      }
    }
  }
}
