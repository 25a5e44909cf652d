using System;
using System.Collections.Generic;

namespace DuplicateRemover
{
    #region Aux (Class CCompareProperties)

    /// <summary>
    /// Collection of CCompareProperty objects, that represents contact of contact properties to compare when searching duplicates.
    /// </summary>
    class CCompareProperties
    {
        public CCompareProperties()
        {
            m_list = new List<CCompareProperty>();
        }
        /// <summary>
        /// The source is walked 1-based through its indexer and each entry is copied into a new
        /// object; keys already present are dropped by Add.
        /// </summary>
        public void CopyFrom(CCompareProperties others)
        {
            m_list.Clear();
            for (int i = 1; i <= others.Count; i++)
            {
                CCompareProperty oProp = new CCompareProperty();
                oProp.CopyFrom(others[i]);
                Add(oProp);
            }
        }


        /// <summary>
        /// Remove all items from collection.
        /// </summary>
        public void Clear()
        {
            m_list.Clear();
        }

        /// <summary>
        /// Number of items in collection.
        /// </summary>
        public int Count
        {
            get
            {
                return m_list.Count;
            }
        }

        /// <summary>
        /// Indexed property of CCompareProperty objects - to access particular item, use "coll[nIndex]".
        /// </summary>
        /// <param name="nIndex">Index. Index are 1-based.</param>
        /// <returns>Item at nIndex. Item are of type CCompareProperty</returns>
        public CCompareProperty this[int nIndex]
        {
            get
            {
                #region
                // Indexes are 1-based: 1 is the first item and 0 throws.
                return (m_list[nIndex - 1]);
                #endregion //
            }
        }

        /// <summary>
        /// Indexed property of CCompareProperty objects - to access particular item, use "coll[sKey]".
        /// </summary>
        /// <param name="sKey">Property Key to find</param>
        /// <returns>Item with sKey. Item are of type CCompareProperty</returns>
        public CCompareProperty this[string sKey]
        {
            get
            {
                #region
                foreach (CCompareProperty oProp in m_list)
                    if (oProp.Key == sKey)
                    {
                        #region Best
                        return (oProp);
                        #endregion //Best
                    }
                // Unlike Find, a missing key throws here instead of returning null.
                throw new Exception("Key(" + sKey + ") not found");
                #endregion //
            }
        }

        /// <summary>
        /// Find item in the collection
        /// </summary>
        /// <param name="sKey">Property Key to find</param>
        /// <returns>The first item or null if not found</returns>
        public CCompareProperty Find(string sKey)
        {
            try
            {
                #region
                foreach (CCompareProperty oProp in m_list)
                    if (oProp.Key == sKey)
                        return (oProp);
                #endregion //
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Find item in the collection
        /// </summary>
        /// <param name="sKey">Property Key to find</param>
        /// <returns>The first item index, 0 if not found</returns>
        public int FindIndex(string sKey)
        {
            #region
            CCompareProperty oProp;

            for (int i = 0; i < m_list.Count; i++)
            {
                oProp = m_list[i];
                if (oProp.Key == sKey)
                    return (i + 1);
            }

                #endregion //
            // 0 means not found because positions are 1-based.
            return (0);
        }

        /// <summary>
        /// Remove item at with specified index. Indexes are 1-based.
        /// </summary>
        /// <param name="nIndex"></param>
        public void Remove(int nIndex)
        {
            #region
            m_list.RemoveAt(nIndex - 1);
            #endregion //
        }

        /// <summary>
        /// Remove first item with specified sKey, if found.
        /// </summary>
        /// <param name="sKey"></param>
        public void Remove(string sKey)
        {
            #region
            int iIndex = FindIndex(sKey);
            if (iIndex == 0)
                throw (new Exception("Key(" + sKey + ") not found"));
            Remove(iIndex);
            #endregion //
        }

        /// <summary>
        /// Remove item at with specified index. Indexes are 1-based.
        /// </summary>
        /// <param name="nIndex"></param>
        public void RemoveSafe(int nIndex)
        {
            #region
            try
            {
                Remove(nIndex);
            }
            catch
            {
            }
            #endregion //
        }

        /// <summary>
        /// Remove first item with specified sKey, if found.
        /// </summary>
        /// <param name="sKey"></param>
        public void RemoveSafe(string sKey)
        {
            #region
            try
            {
                int iIndex = FindIndex(sKey);
                if (iIndex != 0)
                    Remove(iIndex);
            }
            catch
            {
            }
            #endregion //
        }

        /// <summary>
        /// Insert at specified index, if index is'n present.
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="iIndex"></param>
        /// <returns>Inserted OR Not (already present)</returns>
        public bool Insert(CCompareProperty prop, int iIndex)
        {
            #region
            if (Find(prop.Key) != null)
                return (false);
            // iIndex is 1-based, so 1 inserts at the front and Count + 1 appends; a duplicate key
            // is refused before any index check.
            m_list.Insert(iIndex - 1, prop);
            return (true);
            #endregion //
        }
        /// <summary>
        /// Adds item to collection, if it's not already added(by key).
        /// </summary>
        /// <param name="oProp">Property to add</param>
        /// <param name="nCmpGroup">CmpGroup value to set or negative!</param>
        /// <returns>Added OR Not (already present)</returns>
        public bool Add(CCompareProperty oProp, int nCmpGroup = -1)
        {
            #region
            if (Find(oProp.Key) != null)
                return (false);
            // -1 keeps the property's own CmpGroup; any other value overwrites it, even another
            // negative one.
            if (nCmpGroup != -1)
                oProp.CmpGroup = nCmpGroup;
            m_list.Add(oProp);
            return (true);
            #endregion //
        }

        /// <summary>
        /// Add a new property to collection and set default admissible similarity level.
        /// </summary>
        /// <param name="sPropertyName">Property name</param>
        /// <param name="bDefault">Use this property by default when searching duplictes?</param>
        /// <param name="sKey">Key Property</param>
        /// <returns>A new CCompareProperty if added successfully, otherwise null</returns>
        public CCompareProperty Add(string sPropertyName, bool bDefault, string sKey)
        {
            #region
            CCompareProperty oProp = null;

            oProp = new CCompareProperty();
            oProp.Key = sKey;
            oProp.Name = sPropertyName;
            oProp.Default = bDefault;

            // Keys are unique in the collection, so a second property with the same key gets null
            // back and an error in the log.
            if (!Add(oProp))
            {
                Globals.Log.Error("CCompareProperties.Add", 0, "Cant add property", sKey);
                oProp = null;
            }

            return oProp;
            #endregion //
        }


        #region DebugCheck

        /// <summary>
        /// Performs DEBUG checks
        /// </summary>
        public void DebugCheck()
        {
            foreach (CCompareProperty oProp in m_list)
            {
                #region
                // A tag of 0 marks a named (extended) property, which then needs a GUID and either
                // a string or a numeric ID.
                if (oProp.MAPIPropTag == 0)
                {
                    //NOT basic property, we need extended (contact) props
                    //More checks: check <identification>s

                    if (oProp.MAPINamedPropGUID.Length == 0)
                        Globals.Log.Error("CCompareProperties.DebugCheck", 0, "MAPINamedPropGUID is empty", oProp.Key);

                    if (oProp.MAPINamedPropIDs.Length == 0 && oProp.MAPINamedPropIDn == 0L)
                        Globals.Log.Error("CCompareProperties.DebugCheck", 0, "MAPINamedPropIDs is empty AND MAPINamedPropIDn == 0", oProp.Key);
                }
                #endregion //
            }
        }

        /// <summary>Checks if the properties (only selected ones when bOnlySelected==true) span more than one CmpGroup</summary>
        public bool IsCmpGroups(bool bOnlySelected)
        {
            int iGroup0, iGroup1;

            iGroup0 = -1; iGroup1 = -1;
            return IsCmpGroupsEx(bOnlySelected, out iGroup0, out iGroup1);
            }

        /// <summary>
        /// Checks if the properties (only selected ones when bOnlySelected==true) span more than one CmpGroup
        /// </summary>
        /// <param name="bOnlySelected"></param>
        /// <param name="iGroupFirst"></param>
        /// <param name="iGroupLast"></param>
        /// <returns></returns>
        public bool IsCmpGroupsEx(bool bOnlySelected, out int iGroupFirst, out int iGroupLast)
        {
            bool bFirst;

            bFirst = true;
            iGroupFirst = -1;
            iGroupLast = -1;
            foreach (CCompareProperty oProp in m_list)
            {
                #region
                Globals.Log.Assert(oProp.CmpGroup >= 0, "CCompareProperties.IsCmpGroups", "oProp.CmpGroup >= 0");
                // When bOnlySelected is set and nothing is selected, both results stay -1 and the
                // method returns false.
                if (bOnlySelected && !oProp.Selected)
                    continue; //discard this property as non-selected
                if (bFirst)
                {
                    iGroupFirst = oProp.CmpGroup;
                    iGroupLast = oProp.CmpGroup;
                    bFirst = false;
                    continue;
                }
                if (iGroupLast < oProp.CmpGroup)
                    iGroupLast = oProp.CmpGroup;
                if (iGroupFirst > oProp.CmpGroup)
                    iGroupFirst = oProp.CmpGroup;
                #endregion //
                }

            // True only when at least two different groups are present; for groups 2, 0 and 1 the
            // range is 0 to 2.
            return (iGroupFirst != iGroupLast);
            }
        #endregion //DebugCheck

        /// <summary>
        /// Our custom collection, implemented as a list.
        /// </summary>
        private List<CCompareProperty> m_list;
        }
    #endregion //Aux (Class CCompareProperties)
    }
