using System;
using System.Collections.Generic;
using System.Drawing;
using Redemption;

namespace DuplicateRemover
{
    /// <summary>
    /// The fields of one contact that the similar-contacts search shows (PreviewContactRender)
    /// and merges (Wizard.SC.Kill), read once from the item so the item can be released. Every
    /// text is non-null, because the render measures them directly.
    /// </summary>
    class PreviewContact
    {
        const String dbgMODULENAME = "PreviewContact";

        public PreviewContact(string sEntryID, string sStoreID, bool bSelected)
        {
            EntryID = sEntryID ?? "";
            StoreID = sStoreID ?? "";
            Selected = bSelected;
        }

        #region Search state

        public string EntryID { get; private set; }
        public string StoreID { get; private set; }
        public string DisplayName { get; set; } = "";

        public bool Selected { get; set; }
        public ESimilarType SimilarType { get; set; }
        public int FilledProps { get; set; }
        public string SimilarReasonFields { get; set; } = "";
        public string SimilarReasonLog { get; set; } = "";

        #endregion

        #region Contact data

        public string FullName { get; private set; } = "";
        public string CompanyName { get; private set; } = "";
        public string JobTitle { get; private set; } = "";
        public string Department { get; private set; } = "";

        public string BusinessTelephoneNumber { get; private set; } = "";
        public string Business2TelephoneNumber { get; private set; } = "";
        public string PrimaryTelephoneNumber { get; private set; } = "";
        public string MobileTelephoneNumber { get; private set; } = "";
        public string HomeTelephoneNumber { get; private set; } = "";

        public string Email1Address { get; private set; } = "";
        public string Email2Address { get; private set; } = "";
        public string Email3Address { get; private set; } = "";

        public CFoundItemProps4Contact.TAddress HomeAddress { get; set; } = NewAddress(null);
        public CFoundItemProps4Contact.TAddress BusinessAddress { get; set; } = NewAddress(null);
        public CFoundItemProps4Contact.TAddress OtherAddress { get; set; } = NewAddress(null);

        public string BusinessHomePage { get; private set; } = "";

        /// <summary>
        /// The contact's picture, or null when it has none (the render then draws the default).
        /// </summary>
        public Bitmap Photo { get; private set; }

        #endregion

        /// <summary>
        /// Reads the shown fields of the contact. The entry ID is taken from the item, the store
        /// ID is the one given. Returns false, after logging, when the item cannot be read.
        /// </summary>
        public bool LoadProps(RDOContactItem oContact, string sStoreID)
        {
            try
            {
                EntryID = oContact.EntryID ?? "";
                StoreID = sStoreID ?? "";
                DisplayName = GetDisplayName(oContact, true);

                FullName = Str(oContact.FullName);
                CompanyName = Str(oContact.CompanyName);
                JobTitle = Str(oContact.JobTitle);
                Department = Str(oContact.Department);

                BusinessTelephoneNumber = Str(oContact.BusinessTelephoneNumber);
                Business2TelephoneNumber = Str(oContact.Business2TelephoneNumber);
                PrimaryTelephoneNumber = Str(oContact.PrimaryTelephoneNumber);
                MobileTelephoneNumber = Str(oContact.MobileTelephoneNumber);
                HomeTelephoneNumber = Str(oContact.HomeTelephoneNumber);

                Email1Address = Str(Globals.GetContactSmtpEmailAddress(oContact, 1));
                Email2Address = Str(Globals.GetContactSmtpEmailAddress(oContact, 2));
                Email3Address = Str(Globals.GetContactSmtpEmailAddress(oContact, 3));

                HomeAddress = NewAddress(oContact.HomeAddress);
                BusinessAddress = NewAddress(oContact.BusinessAddress);
                OtherAddress = NewAddress(oContact.OtherAddress);

                BusinessHomePage = Str(oContact.BusinessHomePage);

                Photo = Globals.GetContactPhoto(oContact);
                return true;
            }
            catch (Exception exc)
            {
                Globals.Log.Error(dbgMODULENAME + ".LoadProps", exc);
                return false;
            }
        }

        /// <summary>
        /// The name a contact is listed under: the full name, else the company, else the file-as
        /// name, else the first e-mail address. With bWithCompany a company is added in brackets
        /// after a full name, e.g. "John Smith (Acme)".
        /// </summary>
        public static string GetDisplayName(RDOContactItem oContact, bool bWithCompany)
        {
            string sName = Str(oContact.FullName).Trim();
            string sCompany = Str(oContact.CompanyName).Trim();

            if (sName.Length == 0)
            {
                if (sCompany.Length > 0)
                    return sCompany;
                sName = Str(oContact.FileAs).Trim();
                if (sName.Length == 0)
                    sName = Str(oContact.Email1Address).Trim();
                return sName;
            }
            if (bWithCompany && sCompany.Length > 0)
                return sName + " (" + sCompany + ")";
            return sName;
        }

        private static string Str(string s)
        {
            return s ?? "";
        }

        private static CFoundItemProps4Contact.TAddress NewAddress(string sFullAddress)
        {
            CFoundItemProps4Contact.TAddress address = new CFoundItemProps4Contact.TAddress();
            address.FullAddress = sFullAddress ?? "";
            return address;
        }
    }

    /// <summary>
    /// The contacts of one similar-contacts group. The search-by contact is added first with
    /// AddSearchByItem, its matches with AddItem. OriginalIndex names the contact the others are
    /// merged into; both indexes follow their contacts when the list is sorted.
    /// </summary>
    class PreviewContactList
    {
        public enum ESortOrder
        {
            /// <summary>By display name, as the user reads the list.</summary>
            Display,
            /// <summary>
            /// Merge order: the original first, then the selected contacts before the unselected
            /// ones, each by filled properties, most first. With no original set, the fullest
            /// selected contact comes first, so it can be made the original at index 0.
            /// </summary>
            MergeFilled
        }

        private List<PreviewContact> m_lst = new List<PreviewContact>();
        private int m_iSearchBy = -1;
        private int m_iOriginal = -1;

        public int Count { get { return m_lst.Count; } }

        public PreviewContact this[int i] { get { return m_lst[i]; } }

        /// <summary>
        /// -1 when the list has no search-by contact.
        /// </summary>
        public int SearchByIndex { get { return m_iSearchBy; } }

        /// <summary>
        /// -1 until an original is chosen.
        /// </summary>
        public int OriginalIndex
        {
            get { return m_iOriginal; }
            set { m_iOriginal = value; }
        }

        public void AddSearchByItem(PreviewContact oPreviewContact)
        {
            m_iSearchBy = m_lst.Count;
            m_lst.Add(oPreviewContact);
        }

        public void AddItem(PreviewContact oPreviewContact)
        {
            m_lst.Add(oPreviewContact);
        }

        public void Clear()
        {
            m_lst.Clear();
            m_iSearchBy = -1;
            m_iOriginal = -1;
        }

        /// <summary>
        /// The entry IDs of all contacts, in list order.
        /// </summary>
        public string[] GetEntries()
        {
            string[] aEntries = new string[m_lst.Count];
            for (int i = 0; i < m_lst.Count; i++)
                aEntries[i] = m_lst[i].EntryID;
            return aEntries;
        }

        /// <summary>
        /// Sorts in place. Equal contacts keep their order, and the search-by and original
        /// indexes are moved with their contacts.
        /// </summary>
        public void Sort(ESortOrder eOrder)
        {
            PreviewContact oSearchBy = m_iSearchBy >= 0 ? m_lst[m_iSearchBy] : null;
            PreviewContact oOriginal = m_iOriginal >= 0 && m_iOriginal < m_lst.Count ? m_lst[m_iOriginal] : null;

            List<PreviewContact> lstOld = new List<PreviewContact>(m_lst);
            Comparison<PreviewContact> cmp;
            if (eOrder == ESortOrder.Display)
            {
                cmp = delegate (PreviewContact a, PreviewContact b)
                {
                    return string.Compare(a.DisplayName, b.DisplayName, StringComparison.CurrentCultureIgnoreCase);
                };
            }
            else
            {
                cmp = delegate (PreviewContact a, PreviewContact b)
                {
                    if (a != b && (a == oOriginal || b == oOriginal))
                        return a == oOriginal ? -1 : 1;
                    if (a.Selected != b.Selected)
                        return a.Selected ? -1 : 1;
                    return b.FilledProps.CompareTo(a.FilledProps);
                };
            }
            // List.Sort is not stable, so the old position decides between equal contacts.
            m_lst.Sort(delegate (PreviewContact a, PreviewContact b)
            {
                int n = cmp(a, b);
                return n != 0 ? n : lstOld.IndexOf(a).CompareTo(lstOld.IndexOf(b));
            });

            m_iSearchBy = oSearchBy == null ? -1 : m_lst.IndexOf(oSearchBy);
            m_iOriginal = oOriginal == null ? -1 : m_lst.IndexOf(oOriginal);
        }

        /// <summary>
        /// The contacts to merge, in merge order: the original at index 0, then every other
        /// selected contact, fullest first. The search-by index points into the new list, or is
        /// -1 when the search-by contact is not merged.
        /// </summary>
        public PreviewContactList GetMergeOrderList()
        {
            PreviewContactList oResult = new PreviewContactList();
            for (int i = 0; i < m_lst.Count; i++)
            {
                if (i != m_iOriginal && !m_lst[i].Selected)
                    continue;
                if (i == m_iSearchBy)
                    oResult.AddSearchByItem(m_lst[i]);
                else
                    oResult.AddItem(m_lst[i]);
                if (i == m_iOriginal)
                    oResult.OriginalIndex = oResult.Count - 1;
            }
            oResult.Sort(ESortOrder.MergeFilled);
            return oResult;
        }
    }
}
