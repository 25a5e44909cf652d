using System;

namespace DuplicateRemover
{
    #region Aux (Class CCompareProperty)

    /// <summary>
    /// One property of an item type: how it is found in MAPI (a tag, or a named property given by
    /// its set GUID and a numeric or string id), how CompareLib compares it and how MergeDR merges it.
    /// </summary>
    class CCompareProperty
    {
        public CCompareProperty()
        {
            Key = "";
            Name = "";
            MAPINamedPropGUID = "";
            m_nNamedPropIDn = 0;
            m_sNamedPropIDs = "";
        }

        /// <summary>Copies every field of other.</summary>
        public void CopyFrom(CCompareProperty other)
        {
            #region
            Key = other.Key;
            Name = other.Name;
            Default = other.Default;
            Selected = other.Selected;
            CmpGroup = other.CmpGroup;
            CmpMethod = other.CmpMethod;
            MAPIPropTag = other.MAPIPropTag;
            MAPINamedPropGUID = other.MAPINamedPropGUID;
            m_nNamedPropIDn = other.m_nNamedPropIDn;
            m_sNamedPropIDs = other.m_sNamedPropIDs;
            MAPINamedPropType = other.MAPINamedPropType;
            MAPIInterface = other.MAPIInterface;
            MapiSubType = other.MapiSubType;
            MergeMode = other.MergeMode;
            MergeFlags = other.MergeFlags;
            OOMType = other.OOMType;
            OrderInMergeForm = other.OrderInMergeForm;
            #endregion //
        }

        #region Identity

        /// <summary>Item type key, a dot and the property, e.g. "Mail.Subject".</summary>
        public string Key { get; set; }

        /// <summary>The key without its item type prefix, e.g. "Subject" for "Mail.Subject".</summary>
        public string KeyNoPrefix
        {
            get
            {
                int iDot = Key.IndexOf('.');
                return (iDot < 0) ? Key : Key.Substring(iDot + 1);
            }
        }

        /// <summary>Localised display name.</summary>
        public string Name { get; set; }

        /// <summary>Compared by default.</summary>
        public bool Default { get; set; }

        #endregion //Identity

        #region Compare

        public bool Selected { get; set; }

        /// <summary>Compare group: the groups of a search are matched one after the other.</summary>
        public int CmpGroup { get; set; }

        public ECompareMethod CmpMethod { get; set; }

        #endregion //Compare

        #region MAPI

        /// <summary>Property tag; 0 for a named property.</summary>
        public int MAPIPropTag { get; set; }

        /// <summary>Property set GUID of a named property, "{...}".</summary>
        public string MAPINamedPropGUID { get; set; }

        /// <summary>
        /// Id of a named property: an int (LID) or a string (name). Reads back what was set.
        /// </summary>
        public object MAPINamedPropID
        {
            get
            {
                if (m_sNamedPropIDs.Length > 0)
                    return m_sNamedPropIDs;
                return m_nNamedPropIDn;
            }
            set
            {
                string sID = value as string;
                if (sID != null)
                {
                    m_sNamedPropIDs = sID;
                    m_nNamedPropIDn = 0;
                }
                else
                {
                    m_sNamedPropIDs = "";
                    m_nNamedPropIDn = Convert.ToInt32(value);
                }
            }
        }

        /// <summary>Numeric id of a named property, 0 when it has a string id.</summary>
        public int MAPINamedPropIDn
        {
            get { return m_nNamedPropIDn; }
            set { m_nNamedPropIDn = value; }
        }

        /// <summary>String id of a named property, "" when it has a numeric id.</summary>
        public string MAPINamedPropIDs
        {
            get { return m_sNamedPropIDs; }
        }

        /// <summary>PT_* type of a named property.</summary>
        public int MAPINamedPropType { get; set; }

        /// <summary>PT_* type of the property: from the tag, or the named property's type.</summary>
        public int MAPIType
        {
            get { return (MAPIPropTag != 0) ? (MAPIPropTag & 0xFFFF) : MAPINamedPropType; }
        }

        /// <summary>Interface the value is read through (1 = IStream), 0 for a plain value.</summary>
        public int MAPIInterface { get; set; }

        /// <summary>
        /// Names the MAPI property itself, so two keys that read the same property have the same
        /// MAPIPropKey: the tag, or the set GUID and the id.
        /// </summary>
        public string MAPIPropKey
        {
            get
            {
                if (MAPIPropTag != 0)
                    return "0x" + MAPIPropTag.ToString("X8");
                return MAPINamedPropGUID.ToUpper() + ":" + (m_sNamedPropIDs.Length > 0 ? m_sNamedPropIDs : "0x" + m_nNamedPropIDn.ToString("X4"));
            }
        }

        public EMapiSubType MapiSubType { get; set; }

        #endregion //MAPI

        #region Merge

        public EMergeMode MergeMode { get; set; }
        public EMergeFlags MergeFlags { get; set; }
        public EOomType OOMType { get; set; }
        public int OrderInMergeForm { get; set; }

        #endregion //Merge

        private int m_nNamedPropIDn;
        private string m_sNamedPropIDs;
    }
    #endregion //Aux (Class CCompareProperty)
}
