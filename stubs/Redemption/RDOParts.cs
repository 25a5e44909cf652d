// Stand-in for the Redemption library (README, "Stand-ins"): the parts of an item (recipients,
// attachments, links, recurrence pattern) and address entries, kept in the item's file
// (format: RDOSession.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Redemption
{
    /// <summary>
    /// Imitates Redemption's parts of an item. Recipients and attachments keep their properties in
    /// property bags keyed by RDOMail tag strings, and their collections index 1-based into the
    /// owning mail's lists. Links are kept as store-relative paths in one multi-valued property of
    /// the mail. The recurrence pattern reads and writes the appointment's named properties on each
    /// access, and its exceptions carry only a count.
    /// </summary>
    public class RDORecipient
    {
        private static readonly string K_NAME = RDOMail.K(0x3001001F), K_ADDRESS = RDOMail.K(0x3003001F), K_TYPE = RDOMail.K(0x0C150003);
        internal PropBag Props = new PropBag();

        internal RDORecipient Clone()
        {
            return new RDORecipient { Props = Props.Clone() };
        }

        public string Name
        {
            get { return (string)Props.Get(K_NAME, RDOMail.T_STR) ?? ""; }
        }

        public string Address
        {
            get { return (string)Props.Get(K_ADDRESS, RDOMail.T_STR) ?? ""; }
        }

        /// <summary>rdoRecipientType (meetings: rdoMeetingRecipientType).</summary>
        public int Type
        {
            get { object o = Props.Get(K_TYPE, RDOMail.T_LONG); return o == null ? (int)rdoRecipientType.rdoTo : (int)o; }
            set { Props.Set(K_TYPE, RDOMail.T_LONG, value); }
        }

        /// <summary>A recipient is resolved when it has an address.</summary>
        public bool Resolved
        {
            // In Redemption, Resolved reflects resolution against the address book (for example
            // through Resolve). This stub never resolves and only checks whether an address is
            // stored, so a recipient added by name alone stays unresolved.
            get { return Address.Length > 0; }
        }

        internal void SetName(string sName)
        {
            Props.Set(K_NAME, RDOMail.T_STR, sName);
        }
    }

    public class RDORecipients
    {
        private readonly RDOMail m_oMail;

        internal RDORecipients(RDOMail oMail)
        {
            m_oMail = oMail;
        }

        public int Count
        {
            get { return m_oMail.m_arRecipients.Count; }
        }

        /// <summary>1-based.</summary>
        public RDORecipient Item(int Index)
        {
            return m_oMail.m_arRecipients[Index - 1];
        }

        /// <summary>1-based.</summary>
        [IndexerName("_Item")]
        public RDORecipient this[int Index]
        {
            get { return Item(Index); }
        }

        /// <summary>Adds a copy of a recipient.</summary>
        public RDORecipient Add(RDORecipient Recipient)
        {
            RDORecipient r = Recipient.Clone();
            m_oMail.m_arRecipients.Add(r);
            return r;
        }

        /// <summary>Adds an unresolved To recipient of that name.</summary>
        public RDORecipient Add(string Name)
        {
            RDORecipient r = new RDORecipient();
            r.SetName(Name);
            r.Type = (int)rdoRecipientType.rdoTo;
            m_oMail.m_arRecipients.Add(r);
            return r;
        }
    }

    public class RDOAttachment
    {
        internal static readonly string K_DISPLAY_NAME = RDOMail.K(0x3001001F), K_FILE_NAME = RDOMail.K(0x3707001F),
            K_PATH_NAME = RDOMail.K(0x3708001F), K_METHOD = RDOMail.K(0x37050003), K_IS_PHOTO = RDOMail.K(0x7FFF000B);
        internal PropBag Props = new PropBag();
        internal readonly int Number;       // 1, 2, ... in the item
        internal string m_sDataFile;        // the content's file, beside the item
        internal string m_sDir;
        internal byte[] m_abData;           // new or changed content, written on Save

        internal RDOAttachment(int nNumber, string sDir)
        {
            Number = nNumber;
            m_sDir = sDir;
        }

        internal RDOAttachment Clone(int nNumber)
        {
            return new RDOAttachment(nNumber, null) { Props = Props.Clone(), m_abData = (byte[])Data.Clone() };
        }

        /// <summary>The content; empty when it has no data file.</summary>
        internal byte[] Data
        {
            get
            {
                if (m_abData != null)
                    return m_abData;
                if (m_sDataFile != null && m_sDir != null && File.Exists(Path.Combine(m_sDir, m_sDataFile)))
                    return File.ReadAllBytes(Path.Combine(m_sDir, m_sDataFile));
                return new byte[0];
            }
        }

        internal int Type
        {
            get { object o = Props.Get(K_METHOD, RDOMail.T_LONG); return o == null ? (int)rdoAttachmentType.olByValue : (int)o; }
        }

        internal string DisplayName
        {
            get { return (string)Props.Get(K_DISPLAY_NAME, RDOMail.T_STR) ?? FileName; }
        }

        internal string PathName
        {
            get { return (string)Props.Get(K_PATH_NAME, RDOMail.T_STR) ?? ""; }
        }

        public string FileName
        {
            get { return (string)Props.Get(K_FILE_NAME, RDOMail.T_STR) ?? ""; }
            set { Props.Set(K_FILE_NAME, RDOMail.T_STR, value); }
        }

        /// <summary>The attachment's property of the tag (standard ids only); null when missing.</summary>
        public object get_Fields(int PropTag)
        {
            return Props.Get(PropBag.StdKey(PropTag), PropTag & 0xFFFF);
        }

        public void SaveAsFile(string Path)
        {
            File.WriteAllBytes(Path, Data);
        }
    }

    public class RDOAttachments
    {
        private readonly RDOMail m_oMail;

        internal RDOAttachments(RDOMail oMail)
        {
            m_oMail = oMail;
        }

        public int Count
        {
            get { return m_oMail.m_arAttachments.Count; }
        }

        /// <summary>1-based.</summary>
        public RDOAttachment get__Item(int Index)
        {
            return m_oMail.m_arAttachments[Index - 1];
        }
    }

    /// <summary>A link from an item to another item of its store (a contact), kept as that item's
    /// path in the store.</summary>
    public class RDOLink
    {
        private readonly RDOMail m_oOwner;
        internal readonly string m_sRelPath;

        internal RDOLink(RDOMail oOwner, string sRelPath)
        {
            m_oOwner = oOwner;
            m_sRelPath = sRelPath;
        }

        /// <summary>The linked item; null when it is gone.</summary>
        public object Item
        {
            get { return m_oOwner.Store.GetMessageFromID(SearchKey); }
        }

        /// <summary>The linked item's name (a contact's full name, else its subject).</summary>
        public string Name
        {
            get
            {
                RDOMail oItem = (RDOMail)Item;
                if (oItem == null)
                    return Path.GetFileNameWithoutExtension(m_sRelPath);
                RDOContactItem oContact = oItem as RDOContactItem;
                return oContact != null ? oContact.FullName : oItem.Subject;
            }
        }

        /// <summary>The linked item's EntryID.</summary>
        public string SearchKey
        {
            get { return m_oOwner.Store.IDOfRelPath(m_sRelPath); }
        }
    }

    public class RDOLinks
    {
        private readonly RDOMail m_oMail;

        internal RDOLinks(RDOMail oMail)
        {
            m_oMail = oMail;
        }

        private List<string> Paths()
        {
            object o = m_oMail.Props.Get(RDOMail.N_LINKS, RDOMail.T_MVSTR);
            return o == null ? new List<string>() : ((string[])o).ToList();
        }

        public int Count
        {
            get { return Paths().Count; }
        }

        /// <summary>1-based.</summary>
        public RDOLink Item(int Index)
        {
            return new RDOLink(m_oMail, Paths()[Index - 1]);
        }

        /// <summary>Links a saved item of the same store.</summary>
        public RDOLink Add(object Item)
        {
            RDOMail oItem = (RDOMail)Item;
            if (oItem.m_sPath == null || oItem.Store.m_sDir != m_oMail.Store.m_sDir)
                throw new ArgumentException("Only a saved item of the same store can be linked");
            string sRel = oItem.Store.RelPath(oItem.m_sPath);
            List<string> ar = Paths();
            ar.Add(sRel);
            m_oMail.Props.Set(RDOMail.N_LINKS, RDOMail.T_MVSTR, ar.ToArray());
            return new RDOLink(m_oMail, sRel);
        }
    }

    /// <summary>The recurrence of an appointment, read from and written to its properties.</summary>
    public class RDORecurrencePattern
    {
        private static readonly string N_TYPE = RDOMail.N(RDOMail.PS_APPOINTMENT, 0x8231);
        private readonly RDOAppointmentItem m_oItem;

        internal RDORecurrencePattern(RDOAppointmentItem oItem)
        {
            m_oItem = oItem;
        }

        private static string Key(string sName)
        {
            return RDOMail.N(RDOMail.PS_APPOINTMENT, sName);
        }

        public rdoRecurrenceType RecurrenceType { get { return (rdoRecurrenceType)m_oItem.I(N_TYPE); } set { m_oItem.I(N_TYPE, (int)value); } }
        public int Interval { get { return m_oItem.I(Key("Interval")); } set { m_oItem.I(Key("Interval"), value); } }
        public int DayOfWeekMask { get { return m_oItem.I(Key("DayOfWeekMask")); } set { m_oItem.I(Key("DayOfWeekMask"), value); } }
        public int DayOfMonth { get { return m_oItem.I(Key("DayOfMonth")); } set { m_oItem.I(Key("DayOfMonth"), value); } }
        public int Instance { get { return m_oItem.I(Key("Instance")); } set { m_oItem.I(Key("Instance"), value); } }
        public int MonthOfYear { get { return m_oItem.I(Key("MonthOfYear")); } set { m_oItem.I(Key("MonthOfYear"), value); } }
        public int Occurrences { get { return m_oItem.I(Key("Occurrences")); } set { m_oItem.I(Key("Occurrences"), value); } }
        public bool NoEndDate { get { return m_oItem.B(Key("NoEndDate")); } }

        public RDOExceptions Exceptions
        {
            get { return new RDOExceptions(m_oItem.I(Key("Exceptions"))); }
        }
    }

    /// <summary>The changed or deleted occurrences of a recurring appointment (their count).</summary>
    public class RDOExceptions
    {
        private readonly int m_nCount;

        internal RDOExceptions(int nCount)
        {
            m_nCount = nCount;
        }

        public int Count
        {
            get { return m_nCount; }
        }
    }

    /// <summary>An address entry: a one-off address ("Name &lt;address&gt;" or the address alone).</summary>
    public class RDOAddressEntry
    {
        private string m_sName;
        private string m_sAddress;

        internal static RDOAddressEntry FromText(string s)
        {
            RDOAddressEntry ae = new RDOAddressEntry();
            int i = s.LastIndexOf('<');
            if (i >= 0 && s.EndsWith(">"))
            {
                ae.m_sName = s.Substring(0, i).Trim();
                ae.m_sAddress = s.Substring(i + 1, s.Length - i - 2).Trim();
            }
            else
                ae.m_sName = ae.m_sAddress = s.Trim();
            return ae;
        }

        public string Address
        {
            get { return m_sAddress; }
        }

        public string SMTPAddress
        {
            get { return m_sAddress; }
        }

        /// <summary>The members of a distribution list entry; null for a one-off address.</summary>
        public RDOAddressEntries Members
        {
            get { return null; }
        }
    }

    public class RDOAddressEntries
    {
    }
}
