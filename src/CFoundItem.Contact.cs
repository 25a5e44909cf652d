/*
 * Captures one Outlook contact, read through the Redemption library, as plain fields and turns it
 * into short labelled display lines. Load runs the base loader first, then copies names, phone
 * numbers, three e-mail slots, three addresses, dates and a one-line excerpt of the body out of an
 * RDOContactItem. GetDisplayValue answers a single keyed lookup. GetDisplayProps builds an ordered
 * list of TPropValue entries that is limited by a shared budget, skipping empty values. Both rely
 * on the same helpers: TrimToSingleLine flattens text, and the date helpers map a special date to
 * null and format dates.
 */
using System;
using System.Collections.Generic;
using Redemption;
using System.Drawing;
using System.Drawing.Imaging;

namespace DuplicateRemover
{
    // Base properties of the current Contact item.
    // These properties are collected in CFoundItem.Duplicate class.
    //
    class CFoundItemProps4Contact : CFoundItemProps
    {
        /// <summary>
        /// Prefix for the log source name used when GetDisplayValue meets an unknown key.
        /// </summary>
        private const string MODULENAME = "CFoundItemProps4Contact";

        /// <summary>
        /// Recomputed on every read from the current FirstName, LastName and CompanyName fields, so
        /// it follows any later change to them.
        /// </summary>
        private MergeDR.EContactType ContactType
        {
            get { return MergeDR.GetContactType(FirstName, LastName, CompanyName); }
        }

        /// <summary>
        /// Load fills the public fields below. Before Load runs, the strings are null and the three
        /// addresses are empty TAddress objects.
        /// </summary>
        public string FullName;
        public string Title;
        public string FirstName;
        public string MiddleName;
        public string LastName;
        public string Suffix;
        public string CompanyName;
        public string JobTitle;
        public string Department;
        public string AssistantPhone;
        public string BisinessPhone;
        public string BisinessPhone2;
        public string BusinessFax;
        public string CallbackPhone;
        public string CarPhone;
        public string CompanyPhone;
        public string HomeFax;
        public string HomePhone;
        public string HomePhone2;
        public string ISDN;
        public string MobilePhone;
        public string OtherFax;
        public string OtherPhone;
        public string Pager;
        public string PrimaryPhone;
        public string RadioPhone;
        public string Telex;
        public string TTYTDDPhone;

        public string Email1Address;
        public string Email2Address;
        public string Email3Address;

        /// <summary>
        /// Decides which of the three addresses GetDisplayProps lists first.
        /// </summary>
        public rdoMailingAddress SelectedMailingAddress;

        /// <summary>
        /// Created up front so that GetDisplayProps can read FullAddress without a null check even
        /// before Load. Load replaces all three.
        /// </summary>
        public TAddress BusinessAddress = new TAddress();
        public TAddress HomeAddress = new TAddress();
        public TAddress OtherAddress = new TAddress();

        public string BusinessHomePage;
        public string PersonalHomePage;
        public string IMAddress;
        public string OfficeLocation;
        public string Profession;
        public string NickName;
        public string ManagerName;
        public string AssistantName;
        public string Spouse;
        /// <summary>
        /// Null means no date. Load turns the store's special "no date" value into null.
        /// </summary>
        public DateTime? Birthday = null;
        public DateTime? Anniversary = null;
        public string InternetFreeBusyAddress;
        public string CustomerID;
        public string GovernmentID;
        public rdoGender Gender;
        /// <summary>
        /// The body flattened to one line and cut to at most 256 characters, with the "..." suffix
        /// counted in that length.
        /// </summary>
        public string Notes256;
        public bool HasPicture;
        /// <summary>
        /// Load resets this to null, so a preview held from an earlier load does not survive a
        /// reload.
        /// </summary>
        public Bitmap PhotoPreview;

        /// <summary>
        /// Sets the item type so that an instance reports itself as a contact even before Load
        /// runs.
        /// </summary>
        public CFoundItemProps4Contact()
        {
            ItemType = rdoItemType.olContact;
        }

        /// <summary>
        /// Joins the non-empty parts Title, FirstName, MiddleName, LastName and Suffix with single
        /// spaces; a space is added only once text is already present. For example, Title "Dr", no
        /// first name and LastName "Smith" give "Dr Smith", and all parts empty give "". Parts are
        /// not trimmed, so a part made only of spaces is still included.
        /// </summary>
        public string FullNameFromParts
        {
            get
            {
                string s = string.Empty;
                string t;

                t = Title;
                if (!string.IsNullOrEmpty(t))
                    s += string.Format("{0}{1}", (s.Length == 0 ? "" : " "), t);

                t = FirstName;
                if (!string.IsNullOrEmpty(t))
                    s += string.Format("{0}{1}", (s.Length == 0 ? "" : " "), t);

                t = MiddleName;
                if (!string.IsNullOrEmpty(t))
                    s += string.Format("{0}{1}", (s.Length == 0 ? "" : " "), t);

                t = LastName;
                if (!string.IsNullOrEmpty(t))
                    s += string.Format("{0}{1}", (s.Length == 0 ? "" : " "), t);

                t = Suffix;
                if (!string.IsNullOrEmpty(t))
                    s += string.Format("{0}{1}", (s.Length == 0 ? "" : " "), t);

                return s;
            }
        }

        /// <summary>
        /// Base fields are loaded first, and ItemType is set afterwards so that the contact type
        /// stands whatever the base call leaves there. The item must actually be a contact, because
        /// the cast to RDOContactItem fails with an exception otherwise.
        /// </summary>
        protected override void Load(RDOMail oRdoItem)
        {
            // Typed view of the same item, used for every contact-specific read below.
            RDOContactItem oRdoContactItem = null;

            // Call to the base implementation
            base.Load(oRdoItem);

            // Set explicitly the correct item type for this class
            ItemType = rdoItemType.olContact;

            // Get the RDO contact item.
            oRdoContactItem = (RDOContactItem)oRdoItem;

            // Get name representation of the contact item
            DisplayTitle = PreviewContact.GetDisplayName(oRdoContactItem, true);

            // Make a local copy of definite item parameters
            FullName = oRdoContactItem.FullName;
            // Straight copies of the name and phone properties. Any of them may be empty, and the
            // display code skips empty values rather than showing them.
            Title = oRdoContactItem.Title;
            FirstName = oRdoContactItem.FirstName;
            MiddleName = oRdoContactItem.MiddleName;
            LastName = oRdoContactItem.LastName;
            Suffix = oRdoContactItem.Suffix;
            CompanyName = oRdoContactItem.CompanyName;
            JobTitle = oRdoContactItem.JobTitle;
            Department = oRdoContactItem.Department;
            AssistantPhone = oRdoContactItem.AssistantTelephoneNumber;
            BisinessPhone = oRdoContactItem.BusinessTelephoneNumber;
            BisinessPhone2 = oRdoContactItem.Business2TelephoneNumber;
            BusinessFax = oRdoContactItem.BusinessFaxNumber;
            CallbackPhone = oRdoContactItem.CallbackTelephoneNumber;
            CarPhone = oRdoContactItem.CarTelephoneNumber;
            CompanyPhone = oRdoContactItem.CompanyMainTelephoneNumber;
            HomeFax = oRdoContactItem.HomeFaxNumber;
            HomePhone = oRdoContactItem.HomeTelephoneNumber;
            HomePhone2 = oRdoContactItem.Home2TelephoneNumber;
            ISDN = oRdoContactItem.ISDNNumber;
            MobilePhone = oRdoContactItem.MobileTelephoneNumber;
            OtherFax = oRdoContactItem.OtherFaxNumber;
            OtherPhone = oRdoContactItem.OtherTelephoneNumber;
            Pager = oRdoContactItem.PagerNumber;
            PrimaryPhone = oRdoContactItem.PrimaryTelephoneNumber;
            RadioPhone = oRdoContactItem.RadioTelephoneNumber;
            Telex = oRdoContactItem.TelexNumber;
            TTYTDDPhone = oRdoContactItem.TTYTDDTelephoneNumber;

            // The three e-mail slots are read through the same Globals helper with slot indexes 1,
            // 2 and 3, not from the item's raw properties.
            Email1Address = Globals.GetContactSmtpEmailAddress(oRdoContactItem, 1);
            Email2Address = Globals.GetContactSmtpEmailAddress(oRdoContactItem, 2);
            Email3Address = Globals.GetContactSmtpEmailAddress(oRdoContactItem, 3);

            SelectedMailingAddress = oRdoContactItem.SelectedMailingAddress;

            // A new TAddress for each load keeps this snapshot from sharing address objects with a
            // previous one.
            BusinessAddress = new TAddress();
            BusinessAddress.FullAddress = oRdoContactItem.BusinessAddress;
            BusinessAddress.City = oRdoContactItem.BusinessAddressCity;
            BusinessAddress.Country = oRdoContactItem.BusinessAddressCountry;
            BusinessAddress.PostalCode = oRdoContactItem.BusinessAddressPostalCode;
            BusinessAddress.PostOfficeBox = oRdoContactItem.BusinessAddressPostOfficeBox;
            BusinessAddress.State = oRdoContactItem.BusinessAddressState;
            BusinessAddress.Street = oRdoContactItem.BusinessAddressStreet;

            HomeAddress = new TAddress();
            HomeAddress.FullAddress = oRdoContactItem.HomeAddress;
            HomeAddress.City = oRdoContactItem.HomeAddressCity;
            HomeAddress.Country = oRdoContactItem.HomeAddressCountry;
            HomeAddress.PostalCode = oRdoContactItem.HomeAddressPostalCode;
            HomeAddress.PostOfficeBox = oRdoContactItem.HomeAddressPostOfficeBox;
            HomeAddress.State = oRdoContactItem.HomeAddressState;
            HomeAddress.Street = oRdoContactItem.HomeAddressStreet;

            OtherAddress = new TAddress();
            OtherAddress.FullAddress = oRdoContactItem.OtherAddress;
            OtherAddress.City = oRdoContactItem.OtherAddressCity;
            OtherAddress.Country = oRdoContactItem.OtherAddressCountry;
            OtherAddress.PostalCode = oRdoContactItem.OtherAddressPostalCode;
            OtherAddress.PostOfficeBox = oRdoContactItem.OtherAddressPostOfficeBox;
            OtherAddress.State = oRdoContactItem.OtherAddressState;
            OtherAddress.Street = oRdoContactItem.OtherAddressStreet;

            BusinessHomePage = oRdoContactItem.BusinessHomePage;
            PersonalHomePage = oRdoContactItem.PersonalHomePage;
            IMAddress = oRdoContactItem.IMAddress;
            OfficeLocation = oRdoContactItem.OfficeLocation;
            Profession = oRdoContactItem.Profession;
            NickName = oRdoContactItem.NickName;
            ManagerName = oRdoContactItem.ManagerName;
            AssistantName = oRdoContactItem.AssistantName;
            Spouse = oRdoContactItem.Spouse;
            // Dates go through RdoDate2NDate, so the "no date" value becomes null. The display
            // code then skips null dates or shows them as empty.
            Birthday = RdoDate2NDate(oRdoContactItem.Birthday);
            Anniversary = RdoDate2NDate(oRdoContactItem.Anniversary);
            InternetFreeBusyAddress = oRdoContactItem.InternetFreeBusyAddress;
            CustomerID = oRdoContactItem.CustomerID;
            GovernmentID = oRdoContactItem.GovernmentIDNumber;
            Gender = oRdoContactItem.Gender;
            // A body of 300 characters becomes its first 253 characters plus "...", 256 in all. A
            // null body becomes "".
            Notes256 = TrimToSingleLine(oRdoContactItem.Body, 256, "...");
            HasPicture = oRdoContactItem.HasPicture;
            PhotoPreview = null;
        }

        /// <summary>
        /// Supports only the keys listed. Any other key is logged as an error and yields "". Null
        /// values, including an absent Birthday or Anniversary (NDate2Str returns null), also come
        /// back as "", so callers never get null.
        /// </summary>
        public override string GetDisplayValue(string sPropKey)
        {
            string sValue = null;

            switch (sPropKey)
            {
                case "Contact.MiddleName":
                    sValue = MiddleName;
                    break;
                case "Contact.LastName":
                    sValue = LastName;
                    break;
                case "Contact.Title":
                    sValue = Title;
                    break;
                case "Contact.Suffix":
                    sValue = Suffix;
                    break;
                case "Contact.Birthday":
                    sValue = NDate2Str(Birthday);
                    break;
                case "Contact.Anniversary":
                    sValue = NDate2Str(Anniversary);
                    break;
                case "Contact.IMAddress":
                    sValue = IMAddress;
                    break;
                case "Contact.NickName":
                    sValue = NickName;
                    break;
                case "Contact.CustomerID":
                    sValue = CustomerID;
                    break;
                case "Contact.GovernmentIDNumber":
                    sValue = GovernmentID;
                    break;
                case "Contact.Gender":
                    sValue = Globals.Gender2Str(Gender);
                    break;
                case "Contact.CompanyName":
                    sValue = CompanyName;
                    break;
                case "Contact.Department":
                    sValue = Department;
                    break;
                case "Contact.OfficeLocation":
                    sValue = OfficeLocation;
                    break;
                // Returns the localized contact-type label, worked out from the name and company
                // fields at the time of the call.
                case "Contact.Type":
                    sValue = ContactTypeAsStr;
                    break;
                default:
                    Globals.Log.ErrorFormat(MODULENAME + ".GetDisplayValue", 0, "Unsupported key = \"{0}\"", sPropKey ?? string.Empty);
                    break;
            }

            return sValue ?? string.Empty;
        }

        /// <summary>
        /// Builds the display list in a fixed order: company, job and department, phones, e-mails,
        /// addresses, home pages, other fields and notes. cProps is the budget for entries across
        /// the whole list, and cPhoneProps caps the phones (default 5). Empty values take no
        /// budget. Most steps return at once when a helper reports the budget used up. The phone
        /// chain only stops nesting when a helper returns false, so with the default of 5, the
        /// fifth non-empty phone ends the phones and processing goes on to the e-mails.
        /// </summary>
        public List<TPropValue> GetDisplayProps(int cProps, int cPhoneProps = 5, bool bNotes = true)
        {
            var lst = new List<TPropValue>();

            if (!GetDisplayProps_Add(lst, "Contact.CompanyName", CompanyName, string.Empty, ref cProps)) return lst;
            if (!GetDisplayProps_Add(lst, "Contact.JobTitle", JobTitle, string.Empty, ref cProps)) return lst;
            if (!GetDisplayProps_Add(lst, "Contact.Department", Department, string.Empty, ref cProps)) return lst;

            // Phones
            if (GetDisplayProps_AddPhone(lst, "Contact.BusinessTelephoneNumber", BisinessPhone, Globals.Lang["LID_LABELC_BUSINESSTELEPHONENUMBER"], ref cProps, ref cPhoneProps))
                if (GetDisplayProps_AddPhone(lst, "Contact.Business2TelephoneNumber", BisinessPhone2, Globals.Lang["LID_LABELC_BUSINESS2TELEPHONENUMBER"], ref cProps, ref cPhoneProps))
                    if (GetDisplayProps_AddPhone(lst, "Contact.PrimaryTelephoneNumber", PrimaryPhone, Globals.Lang["LID_LABELC_PRIMARYTELEPHONENUMBER"], ref cProps, ref cPhoneProps))
                        if (GetDisplayProps_AddPhone(lst, "Contact.MobileTelephoneNumber", MobilePhone, Globals.Lang["LID_LABELC_MOBILETELEPHONENUMBER"], ref cProps, ref cPhoneProps))
                            if (GetDisplayProps_AddPhone(lst, "Contact.HomeTelephoneNumber", HomePhone, Globals.Lang["LID_LABELC_HOMETELEPHONENUMBER"], ref cProps, ref cPhoneProps))
                                if (GetDisplayProps_AddPhone(lst, "Contact.CompanyMainTelephoneNumber", CompanyPhone, Globals.Lang["LID_LABELC_COMPANYMAINTELEPHONENUMBER"], ref cProps, ref cPhoneProps))
                                    if (GetDisplayProps_AddPhone(lst, "Contact.OtherTelephoneNumber", OtherPhone, Globals.Lang["LID_LABELC_OTHERTELEPHONENUMBER"], ref cProps, ref cPhoneProps))
                                        if (GetDisplayProps_AddPhone(lst, "Contact.Home2TelephoneNumber", HomePhone2, Globals.Lang["LID_LABELC_HOME2TELEPHONENUMBER"], ref cProps, ref cPhoneProps))
                                            if (GetDisplayProps_AddPhone(lst, "Contact.AssistantTelephoneNumber", AssistantPhone, Globals.Lang["LID_LABELC_ASSISTANTTELEPHONENUMBER"], ref cProps, ref cPhoneProps))
                                                if (GetDisplayProps_AddPhone(lst, "Contact.BusinessFaxNumber", BusinessFax, Globals.Lang["LID_LABELC_BUSINESSFAXNUMBER"], ref cProps, ref cPhoneProps))
                                                    if (GetDisplayProps_AddPhone(lst, "Contact.CallbackTelephoneNumber", CallbackPhone, Globals.Lang["LID_LABELC_CALLBACKTELEPHONENUMBER"], ref cProps, ref cPhoneProps))
                                                        if (GetDisplayProps_AddPhone(lst, "Contact.HomeFaxNumber", HomeFax, Globals.Lang["LID_LABELC_HOMEFAXNUMBER"], ref cProps, ref cPhoneProps))
                                                            if (GetDisplayProps_AddPhone(lst, "Contact.ISDNNumber", ISDN, Globals.Lang["LID_LABELC_ISDNNUMBER"], ref cProps, ref cPhoneProps))
                                                                if (GetDisplayProps_AddPhone(lst, "Contact.OtherFaxNumber", OtherFax, Globals.Lang["LID_LABELC_OTHERFAXNUMBER"], ref cProps, ref cPhoneProps))
                                                                    if (GetDisplayProps_AddPhone(lst, "Contact.PagerNumber", Pager, Globals.Lang["LID_LABELC_PAGERNUMBER"], ref cProps, ref cPhoneProps))
                                                                        if (GetDisplayProps_AddPhone(lst, "Contact.RadioTelephoneNumber", RadioPhone, Globals.Lang["LID_LABELC_RADIOTELEPHONENUMBER"], ref cProps, ref cPhoneProps))
                                                                            if (GetDisplayProps_AddPhone(lst, "Contact.TelexNumber", Telex, Globals.Lang["LID_LABELC_TELEXNUMBER"], ref cProps, ref cPhoneProps))
                                                                                if (GetDisplayProps_AddPhone(lst, "Contact.TTYTDDTelephoneNumber", TTYTDDPhone, Globals.Lang["LID_LABELC_TTYTDDTELEPHONENUMBER"], ref cProps, ref cPhoneProps))
                                                                                    GetDisplayProps_AddPhone(lst, "Contact.CarTelephoneNumber", CarPhone, Globals.Lang["LID_LABELC_CARTELEPHONENUMBER"], ref cProps, ref cPhoneProps);

            // E-mails
            if (!GetDisplayProps_Add(lst, "Contact.Email1Address", Email1Address, string.Empty, ref cProps)) return lst;
            // The e-mails are reached whatever the phone chain returned. Slots that Load left
            // empty are skipped without taking budget.
            if (!GetDisplayProps_Add(lst, "Contact.Email2Address", Email2Address, string.Empty, ref cProps)) return lst;
            if (!GetDisplayProps_Add(lst, "Contact.Email3Address", Email3Address, string.Empty, ref cProps)) return lst;

            // Addresses. Note:
            //  the MAPI address order for contacts may be very unobvious
            //  current address order is the item order in the contacts.subitem file, exported by standalone Outlook Import uility
            //

            string[] aKeys = new string[3];
            // Fixed three-slot arrays that receive the addresses in display order, with iNext as
            // the fill index.
            string[] aValues = new string[3];
            int iNext = 0;

            // The selected mailing address comes first. Home gives Home, Business, Other; Other
            // gives Other, Business, Home; Business and any other value give Business, Home,
            // Other.
            switch (SelectedMailingAddress)
            {
                case rdoMailingAddress.olAddressOfHome:
                    // Home, Business, Other
                    aKeys[iNext] = "Contact.HomeAddress"; aValues[iNext] = HomeAddress.FullAddress; iNext++;
                    aKeys[iNext] = "Contact.BusinessAddress"; aValues[iNext] = BusinessAddress.FullAddress; iNext++;
                    aKeys[iNext] = "Contact.OtherAddress"; aValues[iNext] = OtherAddress.FullAddress; iNext++;
                    break;
                case rdoMailingAddress.olAddressOfOther:
                    // Other, Business, Home
                    aKeys[iNext] = "Contact.OtherAddress"; aValues[iNext] = OtherAddress.FullAddress; iNext++;
                    aKeys[iNext] = "Contact.BusinessAddress"; aValues[iNext] = BusinessAddress.FullAddress; iNext++;
                    aKeys[iNext] = "Contact.HomeAddress"; aValues[iNext] = HomeAddress.FullAddress; iNext++;
                    break;
                case rdoMailingAddress.olAddressOfBusiness: // = default
                default:
                    // Business, Home, Other
                    aKeys[iNext] = "Contact.BusinessAddress"; aValues[iNext] = BusinessAddress.FullAddress; iNext++;
                    aKeys[iNext] = "Contact.HomeAddress"; aValues[iNext] = HomeAddress.FullAddress; iNext++;
                    aKeys[iNext] = "Contact.OtherAddress"; aValues[iNext] = OtherAddress.FullAddress; iNext++;
                    break;
            }

            // Only FullAddress is shown here. The separate city, street and other parts are
            // carried along but not listed.
            if (!GetDisplayProps_Add(lst, aKeys[0], aValues[0], string.Empty, ref cProps)) return lst;
            if (!GetDisplayProps_Add(lst, aKeys[1], aValues[1], string.Empty, ref cProps)) return lst;
            if (!GetDisplayProps_Add(lst, aKeys[2], aValues[2], string.Empty, ref cProps)) return lst;

            // URLs
            if (!GetDisplayProps_Add(lst, "Contact.BusinessHomePage", BusinessHomePage, string.Empty, ref cProps)) return lst;
            // The result is ignored on purpose so that the duplicate check below always gets a
            // chance to run.
            GetDisplayProps_Add(lst, "Contact.PersonalHomePage", PersonalHomePage, string.Empty, ref cProps);
            // Remove a personal home page if it is identical with the business one
            if (lst.Count >= 2
                && lst[lst.Count - 1].Key == "Contact.PersonalHomePage" && lst[lst.Count - 2].Key == "Contact.BusinessHomePage"
                && string.Compare(lst[lst.Count - 1].Value, lst[lst.Count - 2].Value, true) == 0)
            {
                lst.RemoveAt(lst.Count - 1);
                cProps++;
            }
            else
                // End processing
                if (cProps <= 0) return lst;

            // Some others
            if (!GetDisplayProps_Add(lst, "Contact.IMAddress", IMAddress, Globals.Lang["LID_LABELC_IMADDRESS"], ref cProps)) return lst;
            // From here most entries carry a localized label in ValueNote, taken from
            // Globals.Lang. A few, such as the free/busy address and the gender, pass an empty
            // note instead.
            if (!GetDisplayProps_Add(lst, "Contact.OfficeLocation", OfficeLocation, Globals.Lang["LID_LABELC_OFFICELOCATION"], ref cProps)) return lst;
            if (!GetDisplayProps_Add(lst, "Contact.Profession", Profession, Globals.Lang["LID_LABELC_PROFESSION"], ref cProps)) return lst;
            if (!GetDisplayProps_Add(lst, "Contact.NickName", NickName, Globals.Lang["LID_LABELC_NICKNAME"], ref cProps)) return lst;
            if (!GetDisplayProps_Add(lst, "Contact.ManagerName", ManagerName, Globals.Lang["LID_LABELC_MANAGERNAME"], ref cProps)) return lst;
            if (!GetDisplayProps_Add(lst, "Contact.AssistantName", AssistantName, Globals.Lang["LID_LABELC_ASSISTANTNAME"], ref cProps)) return lst;
            if (!GetDisplayProps_Add(lst, "Contact.Spouse", Spouse, Globals.Lang["LID_LABELC_SPOUSE"], ref cProps)) return lst;
            // Dates are offered only when present, so NDate2Str is never asked to format null in
            // this method.
            if (Birthday.HasValue)
                if (!GetDisplayProps_Add(lst, "Contact.Birthday", NDate2Str(Birthday), Globals.Lang["LID_LABELC_BIRTHDAY"], ref cProps)) return lst;
            if (Anniversary.HasValue)
                if (!GetDisplayProps_Add(lst, "Contact.Anniversary", NDate2Str(Anniversary), Globals.Lang["LID_LABELC_ANNIVERSARY"], ref cProps)) return lst;
            if (!GetDisplayProps_Add(lst, "Contact.InternetFreeBusyAddress", InternetFreeBusyAddress, string.Empty, ref cProps)) return lst;
            if (!GetDisplayProps_Add(lst, "Contact.CustomerID", CustomerID, Globals.Lang["LID_LABELC_CUSTOMERID"], ref cProps)) return lst;
            if (!GetDisplayProps_Add(lst, "Contact.GovernmentIDNumber", GovernmentID, Globals.Lang["LID_LABELC_GOVERNMENTIDNUMBER"], ref cProps)) return lst;
            // The gender goes through Globals.Gender2Str first. If that gives empty text, the
            // entry is skipped like any other empty value.
            if (!GetDisplayProps_Add(lst, "Contact.Gender", Globals.Gender2Str(Gender), string.Empty, ref cProps)) return lst;
            // When bNotes is false, the notes entry is left out and the list ends after the
            // gender.
            if (bNotes)
                if (!GetDisplayProps_Add(lst, "Contact.Body", Notes256, Globals.Lang["LID_LABELC_BODY"], ref cProps)) return lst;

            return lst;
        }

        /// <summary>
        /// Returns false at once when the budget is already negative. The value is flattened to one
        /// line with no length limit (nMaxLen 0). An empty result returns true without using
        /// budget. Otherwise the entry is added, cProps goes down by one, and true is returned only
        /// while budget is left. For example, with cProps 1 the entry is added, cProps becomes 0
        /// and the result is false.
        /// </summary>
        private bool GetDisplayProps_Add(List<TPropValue> lst, string sKey, string sValue, string sValueNote, ref int cProps)
        {
            if (cProps < 0) return false;

            // Prepare information phrase, trim empty strings
            sValue = TrimToSingleLine(sValue, 0, "...");
            // An empty value counts as success so that the calling chain carries on to the next
            // field.
            if (string.IsNullOrEmpty(sValue)) return true;

            // Add value
            lst.Add(new TPropValue(sKey, sValue, sValueNote));
            // The budget is spent only for entries actually added.
            cProps--;
            return cProps > 0;
        }

        /// <summary>
        /// Works like GetDisplayProps_Add but keeps two counters. Each added phone takes one from
        /// both cProps and cPhoneProps, and the chain continues only while both stay above zero.
        /// For example, cProps 10 and cPhoneProps 1 become 9 and 0 after one phone, so the result
        /// is false.
        /// </summary>
        private bool GetDisplayProps_AddPhone(List<TPropValue> lst, string sKey, string sValue, string sValueNote, ref int cProps, ref int cPhoneProps)
        {
            if (cProps < 0 || cPhoneProps < 0) return false;

            // Prepare information phrase, trim empty strings
            sValue = TrimToSingleLine(sValue, 0, "...");
            // An empty phone uses neither budget.
            if (string.IsNullOrEmpty(sValue)) return true;

            // Add value
            lst.Add(new TPropValue(sKey, sValue, sValueNote));
            cProps--;
            cPhoneProps--;
            return cProps > 0 && cPhoneProps > 0;
        }

        /// <summary>
        /// Turns null into "" and leaves "" unchanged. Line breaks become spaces, the ends are
        /// trimmed, and then the text is cut to nMaxLen when nMaxLen is positive. The suffix counts
        /// within nMaxLen: nMaxLen 256 with "..." keeps 253 characters plus "...". If the suffix is
        /// empty or not shorter than nMaxLen, the text is cut hard instead; nMaxLen 2 with "..."
        /// keeps 2 characters and no suffix.
        /// </summary>
        private string TrimToSingleLine(string sValue, int nMaxLen = 0, string sMaxLenSuffix = "...")
        {
            if (sValue == null) return string.Empty;
            if (sValue.Length == 0) return sValue;

            // Trim to no more that one string
            if (sValue.IndexOfAny("\r\n".ToCharArray()) >= 0)
            {
                // "\r\n" is replaced first so that each pair becomes one space rather than two.
                // Lone "\r" and "\n" are handled after it.
                sValue = sValue.Replace("\r\n", " ");
                sValue = sValue.Replace("\r", " ");
                sValue = sValue.Replace("\n", " ");
            }
            sValue = sValue.Trim();

            // Trim to maximal length
            if (nMaxLen > 0 && sValue.Length > nMaxLen)
            {
                // Cutting here comes after trimming, so surrounding whitespace never uses up
                // length.
                if (sMaxLenSuffix.Length == 0 || nMaxLen - sMaxLenSuffix.Length <= 0)
                    sValue = sValue.Substring(0, nMaxLen);
                else
                    sValue = sValue.Substring(0, nMaxLen - sMaxLenSuffix.Length) + sMaxLenSuffix;
            }

            return sValue;
        }

        // We will assume that the empty date is equal to the special date 01.01.4501
        private DateTime? RdoDate2NDate(DateTime dt)
        {
            // The match is made on ToBinary, which encodes the DateTime Kind along with the ticks.
            // A value with the same clock reading but a different Kind is therefore kept, not
            // turned into null.
            if (dt.ToBinary() == 1420062624000000000) return null;
            return dt;
        }

        // Convert Nullable<DateTime> to string
        private static string NDate2Str(DateTime? pdt)
        {
            // Null in gives null out, and callers change that into "" or skip the entry. An exact
            // midnight shows as the short date only; any other time of day uses the full
            // current-culture date and time. For example, midnight on 12 May shows the date alone,
            // while 09:30 on that day shows the time as well.
            if (!pdt.HasValue) return null;
            if (0 == pdt.Value.Hour && 0 == pdt.Value.Minute && 0 == pdt.Value.Second && 0 == pdt.Value.Millisecond)
                return pdt.Value.ToShortDateString();
            return pdt.Value.ToString();
        }

        // = "" or "Personal contact" or "Company contact" - used in search results grid
        public string ContactTypeAsStr
        {
            // Unknown enum values come back as "UnknownContact(n)" with the numeric value, not as
            // localized text.
            get
            {
                switch (ContactType)
                {
                    case MergeDR.EContactType.ctEmptyContact: return Globals.Lang["LID_CONTACT_TYPE_EMPTY"];
                    case MergeDR.EContactType.ctPersonalContact: return Globals.Lang["LID_CONTACT_TYPE_PERSONAL"];
                    case MergeDR.EContactType.ctCompanyContact: return Globals.Lang["LID_CONTACT_TYPE_COMPANY"];
                    default: return "UnknownContact(" + ((int)ContactType).ToString() + ")";
                }
            }
        }

        // Group 3: Addresses
        public class TAddress
        {
            /// <summary>
            /// The split address parts, filled by Load. GetDisplayProps reads only FullAddress.
            /// </summary>
            public string City;
            public string Country;
            public string PostalCode;
            public string PostOfficeBox;
            public string State;
            public string Street;
            public string FullAddress;
        }

        // Class to describe a single exhibited property
        public class TPropValue
        {
            /// <summary>
            /// Key can be set only in the constructor, which keeps the cached IsPhone result valid.
            /// Value and ValueNote stay writable. ValueNote holds the label to show next to the
            /// value and may be empty.
            /// </summary>
            public string Key { get; private set; }
            public string Value;
            public string ValueNote;
            public TPropValue(string Key, string Value, string ValueNote)
            {
                this.Key = Key;
                this.Value = Value;
                this.ValueNote = ValueNote;
                m_pbIsPhone = null;
            }

            /// <summary>
            /// Null until IsPhone is first read; after that it holds the answer for this Key.
            /// </summary>
            private bool? m_pbIsPhone;
            public bool IsPhone
            {
                get
                {
                    if (!m_pbIsPhone.HasValue)
                    {
                        // These keys are the same set as the phone chain in GetDisplayProps, so a
                        // phone key added to one list must also be added to the other. Any other
                        // key, including e-mails and addresses, is reported as not a phone.
                        switch (Key)
                        {
                            case "Contact.BusinessTelephoneNumber":
                            case "Contact.Business2TelephoneNumber":
                            case "Contact.PrimaryTelephoneNumber":
                            case "Contact.MobileTelephoneNumber":
                            case "Contact.HomeTelephoneNumber":
                            case "Contact.CompanyMainTelephoneNumber":
                            case "Contact.OtherTelephoneNumber":
                            case "Contact.Home2TelephoneNumber":
                            case "Contact.AssistantTelephoneNumber":
                            case "Contact.BusinessFaxNumber":
                            case "Contact.CallbackTelephoneNumber":
                            case "Contact.HomeFaxNumber":
                            case "Contact.ISDNNumber":
                            case "Contact.OtherFaxNumber":
                            case "Contact.PagerNumber":
                            case "Contact.RadioTelephoneNumber":
                            case "Contact.TelexNumber":
                            case "Contact.TTYTDDTelephoneNumber":
                            case "Contact.CarTelephoneNumber":
                                m_pbIsPhone = true;
                                break;
                            default:
                                m_pbIsPhone = false;
                                break;
                        }
                    }

                    return m_pbIsPhone.Value;
                }
            }
        }
    }
}
