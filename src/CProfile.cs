/*
 * Declares the enums that a duplicate-search profile is built from, and the core of CProfile: its
 * settings, copying, resetting and validation. The constructor creates the owned folder, search
 * list, field value and exception list, then calls Clear, which sets the defaults including one
 * default search. Changing ItemType through its setter resets the searches and exceptions, while
 * Clear and CopyFrom write the item type field directly. IsValidEx checks the settings in a fixed
 * order and reports the first failure as text; FromXmlElement calls it as its last step.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using Redemption;
using System.Resources;
using System.Windows.Forms;

using Winner.CommonUtils.Win32;

namespace DuplicateRemover
{
    /// <summary>
    /// Combinable options for XML export and import. ResolveEnum2CustomProps has the same value as
    /// ResolveSelected2CustomProps, so a test for either matches both.
    /// </summary>
    [Flags]
    internal enum EProfileXmlFlags
    {
        None          = 0,
                        
        NoFolder      = B.V1,       // ignore any folder
        NoName        = B.V2,       // ignore name of profile
        NoItemType    = B.V3,       // ignore item type
	
        ResolveSelected2CustomProps = B.V4,  // export the custom props resolved from the selected ones
        ResolveEnum2CustomProps     = ResolveSelected2CustomProps,
        ProfileElement              = B.V4 << 1, // asked for by CProfileTemplates.ToXmlElement; not read
        AppendComments              = B.V4 << 2, // asked for by CProfileTemplates.ToXmlElement; not read
        IncludeCommentDesc          = B.V4 << 3, // asked for by CProfileTemplates.ToXmlElement; not read

        // combinations
        NoNameNoFolder           = NoName     | NoFolder
    }

    /// <summary>
    /// Starts at 1, so this enum's default value, 0, is none of its members.
    /// </summary>
    internal enum EPropsSelected
    {
        Propset=1,      // see EPropsetDR
        Custom, DefaultDK, AllDK
    }

    /// <summary>
    /// None and OD_DUPLICATE_APPOINTMENT share the values of MostFilled and AppointmentsDR, so the
    /// conversions write and check them under those names.
    /// </summary>
    internal enum EProfileOriginalDefinition
    {
        MostFilled, Oldest, LongerValues, LastModified, Largest,
        FieldValue,
        AppointmentsDR,
        CRM,
        None = MostFilled,
        OD_DUPLICATE_APPOINTMENT = AppointmentsDR
    }

    /// <summary>
    /// Value types an original-definition field can hold; MapiType2EFieldValueType picks one from a
    /// property's MAPI type.
    /// </summary>
    internal enum EProfileFieldValueType
    {
        ptBoolean, ptShort, ptLong, ptDouble, ptDateTime, ptString
    }

    /// <summary>
    /// Starts at 1. Each member is written and read by its exact name, and IsValidEx requires
    /// CCompareLib.CompareLibException2ItemType to map it to the profile's item type.
    /// </summary>
    enum ECompareLibException
    {
        ApntSubject = 1,              // Appointments.Subject vs RecurIndex-vars
        ContCompanyContact,           // Contacts.Company vs Contacts.FirstName,LastName(not empty)
        ContFirstLastOnDiffSides,     // Contacts.FirstName&LastName on one-side vs Contacts.LastName on the other
        ContFirstLast,                // Contacts.FirstName&LastName not on one-side in only one item
        TaskSubjectEmptyOnOneSide,    // Task.Subject==empty vs Task.HtmlBody!=empty or Task.RTFBody!=empty
        TaskStartAndDueOnDiffSides,   // Tasks.StartDate/DueDate(diff. dates) on different sides
        MailSubjectEmptyOnOneSide,    // IPM.Post.Subject==empty vs IPM.Post.HtmlBody!=empty or IPM.Post.RTFBody!=empty
        JrnlSubjectEmptyOnOneSide,    // Journal.Subject(empty) vs Journal.HtmlBody!=empty or Journal.RTFBody!=empty
        JrnlSubjectEmptyOnBothSides,  // Journal.Subject(empty) && (Journal.HtmlBody==empty and Journal.RTFBody==empty)
    }

    enum ECompareAlgorithm
    {
        Similar, Identical
    }

    partial class CProfile
    {
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Backing field for ItemType; Clear and CopyFrom assign it directly, which bypasses the
        /// setter's reset.
        /// </summary>
        private rdoItemType m_eItemType = rdoItemType.olMailItem;
        /// <summary>
        /// Backing field for Exceptions; the setter never stores null.
        /// </summary>
        private List<ECompareLibException> m_lstExceptions;

        public CProfileFolder      Folder      { get; private set; }
        public List<CProfileSearch> Searches   { get; private set; }
        /// <summary>
        /// Null when no day range is set; FromXmlElement leaves it null for a missing or empty
        /// DayRange element.
        /// </summary>
        public uint?               DayRange    { get; set; }
        public EProfileOriginalDefinition OriginalDefinition { get; set; }
        public CProfileFieldValue  FieldValue  { get; private set; }

        public bool                SearchDL    { get; set; }
        public ECompareAlgorithm   CompareAlgorithm { get; set; }
        public List<ECompareLibException> Exceptions
        {
            get {return m_lstExceptions;}
            set {
                    // A null assignment is replaced by a new empty list, so Exceptions can be used
                    // without a null check.
                    m_lstExceptions = value != null ? value : new List<ECompareLibException>();
                }
        }

        /// <summary>
        /// Folder, Exceptions, Searches and FieldValue must exist before Clear runs, because Clear
        /// calls a clearing method on each of them.
        /// </summary>
        public CProfile()
        {
            this.Folder      = new CProfileFolder();
            Exceptions  = new List<ECompareLibException>();
            Searches = new List<CProfileSearch>();
            FieldValue  = new CProfileFieldValue();

            Clear();
        }

        /// <summary>
        /// Gives "NONAME" only for a null name; Clear sets an empty name, which is returned as it
        /// is.
        /// </summary>
        public override string ToString()
        {
            return this.Name == null ? "NONAME" : this.Name;
        }

        /// <summary>
        /// Leaves exactly one search with CProfileSearch's defaults, so a cleared profile, or one
        /// given a new item type, still passes the no-searches check.
        /// </summary>
        public void Searches_Reset2Default()
        {
            Searches.Clear();

            Searches.Add(new CProfileSearch());
        }

        /// <summary>
        /// Copies every setting. Searches are rebuilt as new CProfileSearch objects filled by
        /// CopyFrom, and the folder and field value are copied into this profile's own instances
        /// rather than shared. The item type field is written directly, without the setter's reset.
        /// </summary>
        public void CopyFrom(CProfile other)
        {
            this.Name = other.Name;
            this.m_eItemType = other.m_eItemType;
            
            this.Searches.Clear();
            foreach (CProfileSearch search in other.Searches)
            {
                CProfileSearch search2 = new CProfileSearch();
                search2.CopyFrom(search);
                this.Searches.Add(search2);
            }

            this.Folder.CopyFrom(other.Folder);

            this.DayRange            = other.DayRange;
            this.OriginalDefinition  = other.OriginalDefinition;
            this.FieldValue.CopyFrom(other.FieldValue);

            this.SearchDL            = other.SearchDL;
            this.CompareAlgorithm    = other.CompareAlgorithm;
            this.Exceptions.Clear();
            foreach (ECompareLibException ex in other.Exceptions)
            {
                this.Exceptions.Add(ex);
            }
        }

        /// <summary>
        /// Defaults: empty name, mail item type, one default search, cleared folder and field
        /// value, no day range, MostFilled, SearchDL true, the Similar algorithm and no exceptions.
        /// </summary>
        public void Clear()
        {
            this.Name = string.Empty;
            m_eItemType = rdoItemType.olMailItem;
            this.Searches_Reset2Default();
            this.Folder.Clear();

            this.DayRange           = null;
            this.OriginalDefinition = EProfileOriginalDefinition.MostFilled;
            this.FieldValue.Clear();

            this.SearchDL           = true;
            this.CompareAlgorithm   = ECompareAlgorithm.Similar;
            this.Exceptions.Clear();
        }

        /// <summary>
        /// Validates with no flags and does not require the folder to be resolved.
        /// </summary>
        public bool IsValid()
        {
            string sInvalidReason;
            return IsValidEx(out sInvalidReason, EProfileXmlFlags.None, false);
        }

        /// <summary>
        /// Checks in order: a supported item type unless NoItemType, a non-empty folder unless
        /// NoFolder (and a resolved one if bFailsIfFolderNotResolved), at least one valid search, a
        /// known original definition, a known algorithm, and exceptions that match the item type.
        /// The first failure sets sInvalidReason and returns false; on success the reason stays
        /// empty.
        /// </summary>
        public bool IsValidEx(out string sInvalidReason, EProfileXmlFlags eFlags, bool bFailsIfFolderNotResolved)
        {
            sInvalidReason = string.Empty;

            if ((eFlags & EProfileXmlFlags.NoItemType) != EProfileXmlFlags.NoItemType)
            {
                if (Globals.SupportedItemType(this.ItemType) == false)
                {
                    sInvalidReason = "invalid item type";
                    return false;
                }
            }

            if ((eFlags & EProfileXmlFlags.NoFolder) != EProfileXmlFlags.NoFolder)
            {
                if (this.Folder.IsEmpty)
                {
                    sInvalidReason = "no folder";
                    return false;
                }
                else if (this.Folder.IsUnresolved)
                {
                    if (bFailsIfFolderNotResolved)
                    {
                        sInvalidReason = "folder is not resolved";
                        return false;
                    }
                }
            }

            if (Searches.Count == 0)
            {
                sInvalidReason = "no searches";
                return false;
            }

            for (int s = 0; s < Searches.Count; s++)
            {
                if (!Searches[s].IsValid)
                {
                    // The index in the reason is 1-based, so a bad first search reports "invalid
                    // search[1]".
                    sInvalidReason = string.Format("invalid search[{0}]", s + 1);
                    return false;
                }
            }

            switch (this.OriginalDefinition)
            {
                case EProfileOriginalDefinition.FieldValue:
                    if (!this.FieldValue.IsValid)
                    {
                        sInvalidReason = "invalid od field value";
                        return false;
                    }
                    break;

                case EProfileOriginalDefinition.MostFilled   :
                case EProfileOriginalDefinition.Oldest       :
                case EProfileOriginalDefinition.LongerValues :
                case EProfileOriginalDefinition.LastModified :
                case EProfileOriginalDefinition.Largest:
                case EProfileOriginalDefinition.AppointmentsDR:
                case EProfileOriginalDefinition.CRM:
                    break;

                // Catches values outside the named members, such as an integer cast into the enum.
                default: 
                        sInvalidReason = "invalid original definition";
                        return false;
            }

            if (this.CompareAlgorithm != ECompareAlgorithm.Similar && this.CompareAlgorithm != ECompareAlgorithm.Identical)
            {
                sInvalidReason = "Invalid CompareAlgorithm";
                return false;
            }

            // Skipped with NoItemType. Otherwise an exception whose mapped item type is null, or
            // differs from the profile's, fails.
            if (this.Exceptions.Count > 0 && (eFlags & EProfileXmlFlags.NoItemType) != EProfileXmlFlags.NoItemType)
            {
                foreach (ECompareLibException ex in this.Exceptions)
                {
                    rdoItemType? peItemType = CCompareLib.CompareLibException2ItemType(ex);
                    if (peItemType != this.ItemType)
                    {
                        sInvalidReason = string.Format("exception \"{0}\" not for {1}", ECompareLibException2Str(ex), Props.ItemType2Key(this.ItemType));
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Changing the type replaces the searches with one default search and empties the
        /// exceptions; assigning the current type changes nothing.
        /// </summary>
        public rdoItemType ItemType
        {
            get
            {
                return this.m_eItemType;
            }
            set
            {
                if (m_eItemType != value)
                {
                    m_eItemType = value;
                    this.Searches_Reset2Default();
                    Exceptions.Clear();
                }
            }
        }

        /// <summary>
        /// "IPM.Post" for mail profiles and an empty string for every other item type.
        /// </summary>
        public string MessageClass2
        {
            get
            {
                if (m_eItemType != rdoItemType.olMailItem) return "";

                return "IPM.Post";
            }
        }
        /// <summary>
        /// Message class for the item type; an unlisted type is logged and gives an empty string.
        /// </summary>
        public string MessageClass
        {
            get
            {
                switch (m_eItemType)
                {
                case rdoItemType.olAppointmentItem: return "IPM.Appointment";
                case rdoItemType.olContactItem: return "IPM.Contact";
                case rdoItemType.olJournalItem: return "IPM.Activity";
                case rdoItemType.olMailItem: return "IPM.Note";
                case rdoItemType.olNoteItem: return "IPM.StickyNote";
                case rdoItemType.olTaskItem: return "IPM.Task";
            }

            Globals.Log.Error("CProfile.MessageClass", 0, "Invalid item type - " + m_eItemType.ToString());
            return "";
            }
        }
    }
}
