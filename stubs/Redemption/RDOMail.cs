// Stand-in for the Redemption library (README, "Stand-ins"): RDOMail and the item kinds derived
// from it, each a .item file of a folder (format: RDOSession.cs). Typed members read and write
// the same properties as Fields[tag], with the tags of src/Props.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Redemption
{
    public interface IRDOMail
    {
        object MAPIOBJECT { get; }
    }

    /// <summary>Fields[tag] of an item: a property by its tag, null when missing.</summary>
    public class RDOFields
    {
        private readonly RDOMail m_oMail;

        internal RDOFields(RDOMail oMail)
        {
            m_oMail = oMail;
        }

        public object this[int PropTag]
        {
            get { return m_oMail.get_Fields(PropTag); }
            set { m_oMail.set_Fields(PropTag, value); }
        }
    }

    public class RDOMail : IRDOMail
    {
        #region keys
        internal const string ItemExt = ".item";
        internal const string PS_APPOINTMENT = "{00062002-0000-0000-C000-000000000046}";
        internal const string PS_TASK = "{00062003-0000-0000-C000-000000000046}";
        internal const string PS_ADDRESS = "{00062004-0000-0000-C000-000000000046}";
        internal const string PS_COMMON = "{00062008-0000-0000-C000-000000000046}";
        internal const string PS_LOG = "{0006200A-0000-0000-C000-000000000046}";
        internal const string PS_PUBLIC_STRINGS = "{00020329-0000-0000-C000-000000000046}";
        internal const int T_STR = PropBag.PT_UNICODE, T_LONG = PropBag.PT_LONG, T_BOOL = PropBag.PT_BOOLEAN,
            T_TIME = PropBag.PT_SYSTIME, T_MVSTR = PropBag.MV_FLAG | PropBag.PT_UNICODE;
        /// <summary>The date Outlook gives for "none".</summary>
        internal static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        internal static string K(int nTag) { return PropBag.StdKey(nTag); }
        internal static string N(string sGuid, object id) { return PropBag.NamedKey(sGuid, id); }

        internal static readonly string K_SUBJECT = K(0x0037001F), K_BODY = K(0x1000001F), K_CLASS = K(0x001A001F),
            K_IMPORTANCE = K(0x00170003), K_SENSITIVITY = K(0x00360003), K_CPID = K(0x3FDE0003),
            K_LMT = K(0x30080040), K_CREATED = K(0x30070040), K_HASATTACH = K(0x0E1B000B), K_DISPLAY_NAME = K(0x3001001F),
            K_DISPLAY_TO = K(0x0E04001F), K_DISPLAY_CC = K(0x0E03001F), K_DISPLAY_BCC = K(0x0E02001F),
            K_SENDER_NAME = K(0x0C1A001F), K_SENT_REPR_NAME = K(0x0042001F), K_SENT_REPR_EMAIL = K(0x0065001F),
            K_SUBMIT_TIME = K(0x00390040), K_COMPANY_NAME = K(0x3A16001F),
            N_CATEGORIES = N(PS_PUBLIC_STRINGS, "Keywords"), N_COMPANIES = N(PS_COMMON, 0x8539),
            N_REMINDER_SET = N(PS_COMMON, 0x8503), N_REMINDER_TIME = N(PS_COMMON, 0x8502),
            N_REMINDER_OVERRIDE = N(PS_COMMON, 0x851C), N_REMINDER_SOUND = N(PS_COMMON, 0x851E),
            N_REMINDER_FILE = N(PS_COMMON, 0x851F), N_LINKS = N(PS_COMMON, 0x8585);
        #endregion

        internal RDOFolder m_oFolder;
        internal string m_sPath;                 // the .item file; null until saved
        internal PropBag Props = new PropBag();
        internal List<RDORecipient> m_arRecipients = new List<RDORecipient>();
        internal List<RDOAttachment> m_arAttachments = new List<RDOAttachment>();
        private MapiObject m_oMapiObject;

        #region create / load
        internal static RDOMail Create(string sMessageClass)
        {
            Func<string, bool> isClass = x => string.Equals(sMessageClass, x, StringComparison.OrdinalIgnoreCase)
                || (sMessageClass ?? "").StartsWith(x + ".", StringComparison.OrdinalIgnoreCase);
            if (isClass("IPM.Contact")) return new RDOContactItem();
            if (isClass("IPM.DistList")) return new RDODistListItem();
            if (isClass("IPM.Appointment")) return new RDOAppointmentItem();
            if (isClass("IPM.Task")) return new RDOTaskItem();
            if (isClass("IPM.StickyNote")) return new RDONoteItem();
            if (isClass("IPM.Activity")) return new RDOJournalItem();
            return new RDOMail();
        }

        internal static RDOMail Load(RDOFolder oFolder, string sPath)
        {
            PropBag oItemProps = new PropBag();
            List<RDORecipient> arRecipients = new List<RDORecipient>();
            List<RDOAttachment> arAttachments = new List<RDOAttachment>();
            PropBag oBag = oItemProps;
            RDOAttachment oAttachment = null;
            foreach (string sRawLine in File.ReadAllLines(sPath, Encoding.UTF8))
            {
                string sLine = sRawLine.TrimEnd('\r');
                if (sLine.Trim().Length == 0 || sLine.StartsWith("#"))
                    continue;
                if (sLine.Trim() == "[Recipient]")
                {
                    RDORecipient r = new RDORecipient();
                    arRecipients.Add(r);
                    oBag = r.Props;
                    oAttachment = null;
                    continue;
                }
                if (sLine.Trim() == "[Attachment]")
                {
                    oAttachment = new RDOAttachment(arAttachments.Count + 1, Path.GetDirectoryName(sPath));
                    arAttachments.Add(oAttachment);
                    oBag = oAttachment.Props;
                    continue;
                }
                int i = sLine.IndexOf('=');
                if (i <= 0)
                    continue;
                string sKey = sLine.Substring(0, i).Trim();
                if (oAttachment != null && sKey == "Data")
                    oAttachment.m_sDataFile = sLine.Substring(i + 1).Trim();
                else
                    oBag.AddLine(sKey, sLine.Substring(i + 1));
            }
            RDOMail oMail = Create((string)oItemProps.Get(K_CLASS, T_STR));
            oMail.m_oFolder = oFolder;
            oMail.m_sPath = sPath;
            oMail.Props = oItemProps;
            oMail.m_arRecipients = arRecipients;
            oMail.m_arAttachments = arAttachments;
            // every stored item has these, also one written by hand
            if (!oItemProps.Has(K_LMT))
                oItemProps.Set(K_LMT, T_TIME, Seconds(File.GetLastWriteTime(sPath)));
            if (!oItemProps.Has(K_CREATED))
                oItemProps.Set(K_CREATED, T_TIME, oItemProps.Get(K_LMT, T_TIME));
            oMail.UpdateDerived();
            return oMail;
        }

        private static DateTime Seconds(DateTime dt)
        {
            return new DateTime(dt.Ticks - dt.Ticks % TimeSpan.TicksPerSecond, dt.Kind);
        }

        /// <summary>The properties MAPI derives from the recipients and attachments.</summary>
        private void UpdateDerived()
        {
            Props.Set(K_HASATTACH, T_BOOL, m_arAttachments.Count > 0);
            if (m_arRecipients.Count > 0)
            {
                Props.Set(K_DISPLAY_TO, T_STR, RecipientNames((int)rdoRecipientType.rdoTo));
                Props.Set(K_DISPLAY_CC, T_STR, RecipientNames((int)rdoRecipientType.rdoCc));
                Props.Set(K_DISPLAY_BCC, T_STR, RecipientNames((int)rdoRecipientType.rdoBcc));
            }
        }

        private string RecipientNames(int nType)
        {
            string s = string.Join("; ", m_arRecipients.Where(x => x.Type == nType).Select(x => x.Name));
            return s.Length == 0 ? null : s;
        }
        #endregion

        #region typed access helpers
        internal string S(string sKey) { return (string)Props.Get(sKey, T_STR) ?? ""; }
        internal void S(string sKey, string v) { Props.Set(sKey, T_STR, string.IsNullOrEmpty(v) ? null : v); }
        internal int I(string sKey) { object o = Props.Get(sKey, T_LONG); return o == null ? 0 : (int)o; }
        internal void I(string sKey, int v) { Props.Set(sKey, T_LONG, v); }
        internal bool B(string sKey) { object o = Props.Get(sKey, T_BOOL); return o != null && (bool)o; }
        internal void B(string sKey, bool v) { Props.Set(sKey, T_BOOL, v); }
        internal DateTime D(string sKey) { object o = Props.Get(sKey, T_TIME); return o == null ? NoDate : (DateTime)o; }
        internal void D(string sKey, DateTime v) { Props.Set(sKey, T_TIME, v == NoDate ? null : (object)v); }
        /// <summary>A multi-valued text property as one text, the values joined with ", ".</summary>
        internal string M(string sKey) { object o = Props.Get(sKey, T_MVSTR); return o == null ? "" : string.Join(", ", (string[])o); }
        internal void M(string sKey, string v)
        {
            string[] ar = (v ?? "").Split(',', ';').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
            Props.Set(sKey, T_MVSTR, ar.Length == 0 ? null : ar);
        }
        #endregion

        #region identity and navigation
        public string EntryID
        {
            get { return m_sPath == null ? null : m_oFolder.m_oStore.IDOfRelPath(m_oFolder.m_oStore.RelPath(m_sPath)); }
        }

        public RDOStore Store
        {
            get { return m_oFolder.m_oStore; }
        }

        /// <summary>The folder of the item (an RDOFolder).</summary>
        public object Parent
        {
            get { return m_oFolder; }
        }

        /// <summary>The session (an RDOSession).</summary>
        public object Session
        {
            get { return m_oFolder.m_oStore.m_oSession; }
        }

        public object MAPIOBJECT
        {
            get
            {
                if (m_oMapiObject == null)
                    m_oMapiObject = new MapiObject(null, this);
                return m_oMapiObject;
            }
        }
        #endregion

        #region Fields
        public RDOFields Fields
        {
            get { return new RDOFields(this); }
        }

        /// <summary>The property of the tag, given as the tag's type says (0: as stored); null when missing.</summary>
        public object get_Fields(int PropTag)
        {
            string sKey = Store.KeyOfTag(PropTag);
            return sKey == null ? null : Props.Get(sKey, PropTag & 0xFFFF);
        }

        public void set_Fields(int PropTag, object Value)
        {
            string sKey = Store.KeyOfTag(PropTag);
            if (sKey == null)
                throw new ArgumentException("Unknown named property id 0x" + ((PropTag >> 16) & 0xFFFF).ToString("X4"));
            Props.Set(sKey, PropTag & 0xFFFF, Value);
        }

        /// <summary>The tag (type part 0) of the named property of the set GUID with the id (int) or
        /// name (string) ID; ids are given per store from 0x8000 on and kept.</summary>
        public int GetIDsFromNames(string GUID, object ID)
        {
            return Store.IdOfName(PropBag.NamedKey(GUID, ID)) << 16;
        }
        #endregion

        #region common properties
        public string Subject { get { return S(K_SUBJECT); } set { S(K_SUBJECT, value); } }
        public string Body { get { return S(K_BODY); } set { S(K_BODY, value); } }
        public string MessageClass { get { return S(K_CLASS); } set { S(K_CLASS, value); } }
        public string Categories { get { return M(N_CATEGORIES); } set { M(N_CATEGORIES, value); } }
        public string Companies { get { return M(N_COMPANIES); } set { M(N_COMPANIES, value); } }
        public rdoImportance Importance
        {
            get { object o = Props.Get(K_IMPORTANCE, T_LONG); return o == null ? rdoImportance.ruNormal : (rdoImportance)(int)o; }
            set { I(K_IMPORTANCE, (int)value); }
        }
        public rdoSensitivity Sensitivity { get { return (rdoSensitivity)I(K_SENSITIVITY); } set { I(K_SENSITIVITY, (int)value); } }
        public int InternetCodepage { get { return I(K_CPID); } set { I(K_CPID, value); } }
        public DateTime LastModificationTime { get { return D(K_LMT); } }
        public bool ReminderSet { get { return B(N_REMINDER_SET); } set { B(N_REMINDER_SET, value); } }
        public DateTime ReminderTime { get { return D(N_REMINDER_TIME); } set { D(N_REMINDER_TIME, value); } }
        public bool ReminderOverrideDefault { get { return B(N_REMINDER_OVERRIDE); } set { B(N_REMINDER_OVERRIDE, value); } }
        public bool ReminderPlaySound { get { return B(N_REMINDER_SOUND); } set { B(N_REMINDER_SOUND, value); } }
        public string ReminderSoundFile { get { return S(N_REMINDER_FILE); } set { S(N_REMINDER_FILE, value); } }
        public string SenderName { get { return S(K_SENDER_NAME); } set { S(K_SENDER_NAME, value); } }
        /// <summary>Props.cs reads Mail.SenderEmailAddress from PR_SENT_REPRESENTING_EMAIL_ADDRESS.</summary>
        public string SenderEmailAddress { get { return S(K_SENT_REPR_EMAIL); } set { S(K_SENT_REPR_EMAIL, value); } }
        public string SentOnBehalfOfName { get { return S(K_SENT_REPR_NAME); } set { S(K_SENT_REPR_NAME, value); } }
        /// <summary>
        /// This uses the same key as SenderEmailAddress, so setting either property changes both.
        /// In Redemption, the sender's address and the represented sender's address are separate
        /// properties.
        /// </summary>
        public string SentOnBehalfOfEmailAddress { get { return S(K_SENT_REPR_EMAIL); } set { S(K_SENT_REPR_EMAIL, value); } }
        public DateTime SentOn { get { return D(K_SUBMIT_TIME); } }

        public RDORecipients Recipients
        {
            get { return new RDORecipients(this); }
        }

        public RDOAttachments Attachments
        {
            get { return new RDOAttachments(this); }
        }

        public RDOLinks Links
        {
            get { return new RDOLinks(this); }
        }

        /// <summary>A property by the name Restrict and Sort use; throws for a name it does not know.</summary>
        internal virtual object ValueByName(string sName)
        {
            switch (sName.ToLowerInvariant())
            {
                case "messageclass": return MessageClass;
                case "subject": return Subject;
                case "lastmodificationtime": return Props.Get(K_LMT, T_TIME);
                case "creationtime": return Props.Get(K_CREATED, T_TIME);
                case "fullname": return S(K_DISPLAY_NAME);
                case "companyname": return S(K_COMPANY_NAME);
                default: throw new ArgumentException("Unknown property [" + sName + "]");
            }
        }
        #endregion

        #region save, delete, move, copy
        public void Save()
        {
            Save(true);
        }

        private void Save(bool bTouch)
        {
            if (m_oFolder == null || m_oFolder.m_sRel == null)
                throw new InvalidOperationException("The item has no folder");
            if (m_sPath == null)
                m_sPath = NewPath(m_oFolder.Dir, null);
            DateTime dtNow = Seconds(DateTime.Now);
            if (bTouch || !Props.Has(K_LMT))
                Props.Set(K_LMT, T_TIME, dtNow);
            if (!Props.Has(K_CREATED))
                Props.Set(K_CREATED, T_TIME, dtNow);
            UpdateDerived();
            string sDir = Path.GetDirectoryName(m_sPath);
            string sBase = Path.GetFileNameWithoutExtension(m_sPath);
            StringBuilder sb = new StringBuilder();
            Props.WriteLines(sb);
            foreach (RDORecipient r in m_arRecipients)
            {
                sb.Append("[Recipient]\n");
                r.Props.WriteLines(sb);
            }
            foreach (RDOAttachment a in m_arAttachments)
            {
                if (a.m_abData != null)
                {
                    // new or changed content: a file of its own beside the item
                    a.m_sDataFile = sBase + "." + a.Number.ToString(CultureInfo.InvariantCulture) + Path.GetExtension(a.FileName ?? "");
                    a.m_sDir = sDir;
                    File.WriteAllBytes(Path.Combine(sDir, a.m_sDataFile), a.m_abData);
                    a.m_abData = null;
                }
                sb.Append("[Attachment]\n");
                a.Props.WriteLines(sb);
                if (a.m_sDataFile != null)
                    sb.Append("Data=").Append(a.m_sDataFile).Append('\n');
            }
            File.WriteAllText(m_sPath, sb.ToString(), new UTF8Encoding(false));
        }

        private static string NewPath(string sDir, string sWanted)
        {
            if (sWanted != null && !File.Exists(Path.Combine(sDir, sWanted)))
                return Path.Combine(sDir, sWanted);
            string s;
            do
                s = Path.Combine(sDir, "item-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ItemExt);
            while (File.Exists(s));
            return s;
        }

        /// <summary>Deletes the item's file and its attachments' data files.</summary>
        public void Delete()
        {
            if (m_sPath == null)
                return;
            foreach (RDOAttachment a in m_arAttachments)
            {
                if (a.m_sDataFile != null && File.Exists(Path.Combine(a.m_sDir, a.m_sDataFile)))
                    File.Delete(Path.Combine(a.m_sDir, a.m_sDataFile));
            }
            File.Delete(m_sPath);
            m_sPath = null;
        }

        /// <summary>dfMoveToDeletedItems: moves the item to the store's Deleted Items; an item
        /// already there, or in a store without one, is deleted.</summary>
        public void Delete(redDeleteFlags DeleteFlags)
        {
            RDOFolder oDeleted = (DeleteFlags & redDeleteFlags.dfMoveToDeletedItems) != 0 ? Store.GetDefaultFolder(rdoDefaultFolders.olFolderDeletedItems) : null;
            if (oDeleted != null && !m_oFolder.IsUnder(oDeleted))
                Move(oDeleted);
            else
                Delete();
        }

        /// <summary>Moves the stored item into the folder; returns it there.</summary>
        public RDOMail Move(RDOFolder DestFolder)
        {
            RDOMail oStored = Load(m_oFolder, m_sPath);
            RDOMail oMoved = Create(oStored.MessageClass);
            oMoved.m_oFolder = DestFolder;
            oStored.CopyTo(oMoved);
            oMoved.m_sPath = NewPath(DestFolder.Dir, Path.GetFileName(m_sPath));
            oMoved.Save(false);
            oStored.Delete();
            m_sPath = null;
            return oMoved;
        }

        /// <summary>Copies the properties, recipients and attachments into the other item (not saved).</summary>
        public void CopyTo(RDOMail Item)
        {
            Item.Props = Props.Clone();
            Item.m_arRecipients = m_arRecipients.Select(x => x.Clone()).ToList();
            Item.m_arAttachments = m_arAttachments.Select(x => x.Clone(x.Number)).ToList();
        }
        #endregion
    }

    public class RDOContactItem : RDOMail
    {
        private static readonly string N_EMAIL1 = N(PS_ADDRESS, 0x8083), N_EMAIL1_TYPE = N(PS_ADDRESS, 0x8082), N_EMAIL1_NAME = N(PS_ADDRESS, 0x8080), N_EMAIL1_ID = N(PS_ADDRESS, 0x8085),
            N_EMAIL2 = N(PS_ADDRESS, 0x8093), N_EMAIL2_TYPE = N(PS_ADDRESS, 0x8092), N_EMAIL2_NAME = N(PS_ADDRESS, 0x8090), N_EMAIL2_ID = N(PS_ADDRESS, 0x8095),
            N_EMAIL3 = N(PS_ADDRESS, 0x80A3), N_EMAIL3_TYPE = N(PS_ADDRESS, 0x80A2), N_EMAIL3_NAME = N(PS_ADDRESS, 0x80A0), N_EMAIL3_ID = N(PS_ADDRESS, 0x80A5),
            N_HAS_PICTURE = N(PS_ADDRESS, 0x8015), N_SELECTED_ADDRESS = N(PS_ADDRESS, 0x8022), K_GENDER = K(0x3A4D0002);

        private string Str(int nTag) { return S(K(nTag)); }
        private void Str(int nTag, string v) { S(K(nTag), v); }
        private string StrN(int nId) { return S(N(PS_ADDRESS, nId)); }
        private void StrN(int nId, string v) { S(N(PS_ADDRESS, nId), v); }
        private string EntryIDOf(string sKey) { object o = Props.Get(sKey, PropBag.PT_BINARY); return o == null ? "" : Ids.Hex((byte[])o); }
        private void EntryIDOf(string sKey, string v) { Props.Set(sKey, PropBag.PT_BINARY, string.IsNullOrEmpty(v) ? null : Ids.Unhex(v)); }

        /// <summary>PR_DISPLAY_NAME; when missing, the name parts joined.</summary>
        public string FullName
        {
            // This property has only a getter here, whereas Redemption's FullName can also be set.
            get
            {
                string s = Str(0x3001001F);
                if (s.Length == 0)
                    s = string.Join(" ", new[] { Title, FirstName, MiddleName, LastName, Suffix }.Where(x => x.Length > 0));
                return s;
            }
        }

        internal override object ValueByName(string sName)
        {
            return string.Equals(sName, "FullName", StringComparison.OrdinalIgnoreCase) ? FullName : base.ValueByName(sName);
        }

        public string Title { get { return Str(0x3A45001F); } set { Str(0x3A45001F, value); } }
        public string FirstName { get { return Str(0x3A06001F); } set { Str(0x3A06001F, value); } }
        public string MiddleName { get { return Str(0x3A44001F); } set { Str(0x3A44001F, value); } }
        public string LastName { get { return Str(0x3A11001F); } set { Str(0x3A11001F, value); } }
        public string Suffix { get { return Str(0x3A05001F); } set { Str(0x3A05001F, value); } }
        public string NickName { get { return Str(0x3A4F001F); } set { Str(0x3A4F001F, value); } }
        public string FileAs { get { return StrN(0x8005); } set { StrN(0x8005, value); } }
        public string CompanyName { get { return Str(0x3A16001F); } set { Str(0x3A16001F, value); } }
        public string Department { get { return Str(0x3A18001F); } set { Str(0x3A18001F, value); } }
        public string JobTitle { get { return Str(0x3A17001F); } set { Str(0x3A17001F, value); } }
        public string OfficeLocation { get { return Str(0x3A19001F); } set { Str(0x3A19001F, value); } }
        public string Profession { get { return Str(0x3A46001F); } set { Str(0x3A46001F, value); } }
        public string ManagerName { get { return Str(0x3A4E001F); } set { Str(0x3A4E001F, value); } }
        public string AssistantName { get { return Str(0x3A30001F); } set { Str(0x3A30001F, value); } }
        public string Spouse { get { return Str(0x3A48001F); } set { Str(0x3A48001F, value); } }
        public string Children { get { return M(K(0x3A58101F)); } set { M(K(0x3A58101F), value); } }
        public string Hobby { get { return Str(0x3A43001F); } set { Str(0x3A43001F, value); } }
        public string Language { get { return Str(0x3A0C001F); } set { Str(0x3A0C001F, value); } }
        public string CustomerID { get { return Str(0x3A4A001F); } set { Str(0x3A4A001F, value); } }
        public string GovernmentIDNumber { get { return Str(0x3A07001F); } set { Str(0x3A07001F, value); } }
        public string OrganizationalIDNumber { get { return Str(0x3A10001F); } set { Str(0x3A10001F, value); } }
        public string ComputerNetworkName { get { return Str(0x3A49001F); } set { Str(0x3A49001F, value); } }
        public string FTPSite { get { return Str(0x3A4C001F); } set { Str(0x3A4C001F, value); } }
        public string PersonalHomePage { get { return Str(0x3A50001F); } set { Str(0x3A50001F, value); } }
        public string BusinessHomePage { get { return Str(0x3A51001F); } set { Str(0x3A51001F, value); } }
        public string IMAddress { get { return StrN(0x8062); } set { StrN(0x8062, value); } }
        public string InternetFreeBusyAddress { get { return StrN(0x80D8); } set { StrN(0x80D8, value); } }
        public string User1 { get { return StrN(0x804F); } set { StrN(0x804F, value); } }
        public string User2 { get { return StrN(0x8050); } set { StrN(0x8050, value); } }
        public string User3 { get { return StrN(0x8051); } set { StrN(0x8051, value); } }
        public string User4 { get { return StrN(0x8052); } set { StrN(0x8052, value); } }
        public DateTime Birthday { get { return D(K(0x3A420040)); } set { D(K(0x3A420040), value); } }
        public DateTime Anniversary { get { return D(K(0x3A410040)); } set { D(K(0x3A410040), value); } }
        public rdoGender Gender
        {
            get { object o = Props.Get(K_GENDER, PropBag.PT_SHORT); return o == null ? rdoGender.rdoUnspecified : (rdoGender)(int)o; }
            set { Props.Set(K_GENDER, PropBag.PT_SHORT, (int)value); }
        }
        public bool HasPicture { get { return B(N_HAS_PICTURE); } }
        public rdoMailingAddress SelectedMailingAddress { get { return (rdoMailingAddress)I(N_SELECTED_ADDRESS); } }

        public string Email1Address { get { return S(N_EMAIL1); } set { S(N_EMAIL1, value); } }
        public string Email1AddressType { get { return S(N_EMAIL1_TYPE); } set { S(N_EMAIL1_TYPE, value); } }
        public string Email1DisplayName { get { return S(N_EMAIL1_NAME); } set { S(N_EMAIL1_NAME, value); } }
        public string Email1EntryID { get { return EntryIDOf(N_EMAIL1_ID); } set { EntryIDOf(N_EMAIL1_ID, value); } }
        public string Email2Address { get { return S(N_EMAIL2); } set { S(N_EMAIL2, value); } }
        public string Email2AddressType { get { return S(N_EMAIL2_TYPE); } set { S(N_EMAIL2_TYPE, value); } }
        public string Email2DisplayName { get { return S(N_EMAIL2_NAME); } set { S(N_EMAIL2_NAME, value); } }
        public string Email2EntryID { get { return EntryIDOf(N_EMAIL2_ID); } set { EntryIDOf(N_EMAIL2_ID, value); } }
        public string Email3Address { get { return S(N_EMAIL3); } set { S(N_EMAIL3, value); } }
        public string Email3AddressType { get { return S(N_EMAIL3_TYPE); } set { S(N_EMAIL3_TYPE, value); } }
        public string Email3DisplayName { get { return S(N_EMAIL3_NAME); } set { S(N_EMAIL3_NAME, value); } }
        public string Email3EntryID { get { return EntryIDOf(N_EMAIL3_ID); } set { EntryIDOf(N_EMAIL3_ID, value); } }

        public string AssistantTelephoneNumber { get { return Str(0x3A2E001F); } set { Str(0x3A2E001F, value); } }
        public string BusinessTelephoneNumber { get { return Str(0x3A08001F); } set { Str(0x3A08001F, value); } }
        public string Business2TelephoneNumber { get { return Str(0x3A1B001F); } set { Str(0x3A1B001F, value); } }
        public string BusinessFaxNumber { get { return Str(0x3A24001F); } set { Str(0x3A24001F, value); } }
        public string CallbackTelephoneNumber { get { return Str(0x3A02001F); } set { Str(0x3A02001F, value); } }
        public string CarTelephoneNumber { get { return Str(0x3A1E001F); } set { Str(0x3A1E001F, value); } }
        public string CompanyMainTelephoneNumber { get { return Str(0x3A57001F); } set { Str(0x3A57001F, value); } }
        public string HomeTelephoneNumber { get { return Str(0x3A09001F); } set { Str(0x3A09001F, value); } }
        public string Home2TelephoneNumber { get { return Str(0x3A2F001F); } set { Str(0x3A2F001F, value); } }
        public string HomeFaxNumber { get { return Str(0x3A25001F); } set { Str(0x3A25001F, value); } }
        public string ISDNNumber { get { return Str(0x3A2D001F); } set { Str(0x3A2D001F, value); } }
        public string MobileTelephoneNumber { get { return Str(0x3A1C001F); } set { Str(0x3A1C001F, value); } }
        public string OtherFaxNumber { get { return Str(0x3A23001F); } set { Str(0x3A23001F, value); } }
        public string OtherTelephoneNumber { get { return Str(0x3A1F001F); } set { Str(0x3A1F001F, value); } }
        public string PagerNumber { get { return Str(0x3A21001F); } set { Str(0x3A21001F, value); } }
        public string PrimaryTelephoneNumber { get { return Str(0x3A1A001F); } set { Str(0x3A1A001F, value); } }
        public string RadioTelephoneNumber { get { return Str(0x3A1D001F); } set { Str(0x3A1D001F, value); } }
        public string TelexNumber { get { return Str(0x3A2C001F); } set { Str(0x3A2C001F, value); } }
        public string TTYTDDTelephoneNumber { get { return Str(0x3A4B001F); } set { Str(0x3A4B001F, value); } }

        public string BusinessAddress { get { return StrN(0x801B); } set { StrN(0x801B, value); } }
        public string BusinessAddressStreet { get { return StrN(0x8045); } set { StrN(0x8045, value); } }
        public string BusinessAddressCity { get { return StrN(0x8046); } set { StrN(0x8046, value); } }
        public string BusinessAddressState { get { return StrN(0x8047); } set { StrN(0x8047, value); } }
        public string BusinessAddressPostalCode { get { return StrN(0x8048); } set { StrN(0x8048, value); } }
        public string BusinessAddressCountry { get { return StrN(0x8049); } set { StrN(0x8049, value); } }
        public string BusinessAddressPostOfficeBox { get { return StrN(0x804A); } set { StrN(0x804A, value); } }
        public string HomeAddress { get { return StrN(0x801A); } set { StrN(0x801A, value); } }
        public string HomeAddressStreet { get { return Str(0x3A5D001F); } set { Str(0x3A5D001F, value); } }
        public string HomeAddressCity { get { return Str(0x3A59001F); } set { Str(0x3A59001F, value); } }
        public string HomeAddressState { get { return Str(0x3A5C001F); } set { Str(0x3A5C001F, value); } }
        public string HomeAddressPostalCode { get { return Str(0x3A5B001F); } set { Str(0x3A5B001F, value); } }
        public string HomeAddressCountry { get { return Str(0x3A5A001F); } set { Str(0x3A5A001F, value); } }
        public string HomeAddressPostOfficeBox { get { return Str(0x3A5E001F); } set { Str(0x3A5E001F, value); } }
        public string OtherAddress { get { return StrN(0x801C); } set { StrN(0x801C, value); } }
        public string OtherAddressStreet { get { return Str(0x3A63001F); } set { Str(0x3A63001F, value); } }
        public string OtherAddressCity { get { return Str(0x3A5F001F); } set { Str(0x3A5F001F, value); } }
        public string OtherAddressState { get { return Str(0x3A62001F); } set { Str(0x3A62001F, value); } }
        public string OtherAddressPostalCode { get { return Str(0x3A61001F); } set { Str(0x3A61001F, value); } }
        public string OtherAddressCountry { get { return Str(0x3A60001F); } set { Str(0x3A60001F, value); } }
        public string OtherAddressPostOfficeBox { get { return Str(0x3A64001F); } set { Str(0x3A64001F, value); } }

        /// <summary>Shows the item in the mail client; there is no mail client window here, so nothing opens.</summary>
        public void Display(object Modal, object ParentWnd)
        {
        }
    }

    public class RDODistListItem : RDOMail
    {
        private static readonly string N_DL_NAME = N(PS_ADDRESS, 0x8053), N_MEMBERS = N(PS_ADDRESS, 0x8055);

        private List<string> MemberList()
        {
            object o = Props.Get(N_MEMBERS, T_MVSTR);
            return o == null ? new List<string>() : ((string[])o).ToList();
        }

        /// <summary>{00062004-...}/0x8053, else the subject.</summary>
        public string DLName
        {
            get { string s = S(N_DL_NAME); return s.Length > 0 ? s : Subject; }
        }

        public int MemberCount
        {
            get { return MemberList().Count; }
        }

        /// <summary>1-based.</summary>
        public RDOAddressEntry GetMember(int Index)
        {
            return RDOAddressEntry.FromText(MemberList()[Index - 1]);
        }

        /// <summary>1-based.</summary>
        public void RemoveMember(int Index)
        {
            List<string> ar = MemberList();
            ar.RemoveAt(Index - 1);
            Props.Set(N_MEMBERS, T_MVSTR, ar.Count == 0 ? null : ar.ToArray());
        }
    }

    public class RDOAppointmentItem : RDOMail
    {
        internal static readonly string N_START = N(PS_APPOINTMENT, 0x820D), N_END = N(PS_APPOINTMENT, 0x820E),
            N_DURATION = N(PS_APPOINTMENT, 0x8213), N_ALLDAY = N(PS_APPOINTMENT, 0x8215), N_LOCATION = N(PS_APPOINTMENT, 0x8208),
            N_BUSY = N(PS_APPOINTMENT, 0x8205), N_RECURRING = N(PS_APPOINTMENT, 0x8223), N_REMINDER_MINUTES = N(PS_COMMON, 0x8501);

        /// <summary>Setting it keeps the duration (the end moves).</summary>
        public DateTime Start
        {
            get { return D(N_START); }
            set { D(N_START, value); D(N_END, value.AddMinutes(Duration)); }
        }
        /// <summary>
        /// This returns Start unchanged because the stub keeps no time zone. In Redemption, the
        /// start time is given in the appointment's start time zone.
        /// </summary>
        public DateTime StartInStartTimeZone { get { return Start; } }
        /// <summary>Minutes; setting it moves the end.</summary>
        public int Duration
        {
            get { return I(N_DURATION); }
            set { I(N_DURATION, value); if (Props.Has(N_START)) D(N_END, Start.AddMinutes(value)); }
        }
        public bool AllDayEvent { get { return B(N_ALLDAY); } set { B(N_ALLDAY, value); } }
        public string Location { get { return S(N_LOCATION); } set { S(N_LOCATION, value); } }
        public int BusyStatus { get { return I(N_BUSY); } set { I(N_BUSY, value); } }
        public bool IsRecurring { get { return B(N_RECURRING); } }
        public rdoRecurrenceState RecurrenceState
        {
            get { return IsRecurring ? rdoRecurrenceState.rdoRecurrence_Master : rdoRecurrenceState.rdoRecurrence_NotRecurring; }
        }
        public int ReminderMinutesBeforeStart { get { return I(N_REMINDER_MINUTES); } set { I(N_REMINDER_MINUTES, value); } }

        public RDORecurrencePattern GetRecurrencePattern()
        {
            return new RDORecurrencePattern(this);
        }
    }

    public class RDOJournalItem : RDOMail
    {
        private static readonly string N_START = N(PS_LOG, 0x8706), N_END = N(PS_LOG, 0x8708),
            N_DURATION = N(PS_LOG, 0x8707), N_TYPE = N(PS_LOG, 0x8712);

        public DateTime Start
        {
            get { return D(N_START); }
            set { D(N_START, value); D(N_END, value.AddMinutes(Duration)); }
        }
        public int Duration
        {
            get { return I(N_DURATION); }
            set { I(N_DURATION, value); if (Props.Has(N_START)) D(N_END, Start.AddMinutes(value)); }
        }
        public string Type { get { return S(N_TYPE); } set { S(N_TYPE, value); } }
    }

    public class RDOTaskItem : RDOMail
    {
        private static readonly string N_DUE = N(PS_TASK, 0x8105), N_START = N(PS_TASK, 0x8104), N_OWNER = N(PS_TASK, 0x811F),
            N_TOTAL = N(PS_TASK, 0x8111), N_ACTUAL = N(PS_TASK, 0x8110), N_STATUS = N(PS_TASK, 0x8101),
            N_PERCENT = N(PS_TASK, 0x8102), N_COMPLETED = N(PS_TASK, 0x810F),
            N_BILLING = N(PS_COMMON, 0x8535), N_MILEAGE = N(PS_COMMON, 0x8534);

        public DateTime DueDate { get { return D(N_DUE); } set { D(N_DUE, value); } }
        public DateTime StartDate { get { return D(N_START); } set { D(N_START, value); } }
        public DateTime DateCompleted { get { return D(N_COMPLETED); } set { D(N_COMPLETED, value); } }
        public string Owner { get { return S(N_OWNER); } set { S(N_OWNER, value); } }
        public int TotalWork { get { return I(N_TOTAL); } set { I(N_TOTAL, value); } }
        public int ActualWork { get { return I(N_ACTUAL); } set { I(N_ACTUAL, value); } }
        public int Status { get { return I(N_STATUS); } set { I(N_STATUS, value); } }
        /// <summary>0..100; stored as a fraction 0..1 (PT_DOUBLE), as Props.cs reads it.</summary>
        public int PercentComplete
        {
            get { object o = Props.Get(N_PERCENT, PropBag.PT_DOUBLE); return o == null ? 0 : (int)Math.Round((double)o * 100); }
            set { Props.Set(N_PERCENT, PropBag.PT_DOUBLE, value / 100.0); }
        }
        public string BillingInformation { get { return S(N_BILLING); } set { S(N_BILLING, value); } }
        public string Mileage { get { return S(N_MILEAGE); } set { S(N_MILEAGE, value); } }
    }

    public class RDONoteItem : RDOMail
    {
    }
}
