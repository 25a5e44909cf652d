// Stand-in for the Redemption library (README, "Stand-ins"): RDOSession, its profiles and stores,
// over a mail store kept as plain text files that a person can write by hand.
//
// FILE FORMAT
// Profile   the folder named by the environment variable RDO_PROFILE; its folder name is the
//           profile name (RDOSession.ProfileName, RDOProfiles.DefaultProfileName).
// Store     each subfolder of the profile that holds a file store.txt:
//               Name=Personal Folders    display name (default: the folder's name)
//               Default=1                the default store (default: the first store by folder name)
//               Kind=skEAS               TxStoreKind (optional)
//           The store folder is the store's IPM root folder (named like the store); its parent
//           is the store's root (FolderKind rdoPST), which has no files of its own.
//           namedprops.txt beside store.txt is kept by the stand-in: the ids (0x8000 and up) given
//           to named properties, one a line: "0x8000={00062004-0000-0000-C000-000000000046}/0x8083".
// Folder    each subfolder, at any depth below the store folder, that holds folder.txt:
//               Name=Contacts
//               Type=2             default item type (Outlook number or name: 2 or olContactItem)
//               Default=10         default-folder kind (10 or olFolderContacts); none: not a default folder
//               MessageClass=IPM.Contact   optional; from Type when missing
//           Default folders (Inbox, Calendar, Contacts, Tasks, Notes, Journal, Deleted Items,
//           Drafts, ...) are found by their Default= kind; the IPM root is the store folder.
// Item      each file *.item in a folder, one "KEY=VALUE" a line; lines starting with '#' and
//           empty lines are skipped. The class of the item follows 0x001A001F (message class).
//           KEY   0x3A06001F                                           MAPI tag (id and type)
//                 {00062004-0000-0000-C000-000000000046}/0x8083:001F   named property by id, type
//                 {00020329-0000-0000-C000-000000000046}/Keywords:101F named property by name, type
//           VALUE by type: 001F/001E text, escapes \\ \n \r; 0002/0003/0014 integer; 000B 1 or 0;
//                 0004/0005 number (invariant culture); 0040 yyyy-MM-dd HH:mm:ss (local time);
//                 0102 hex; multi-valued types (101F, 1003, ...) one line per value, same key.
//           A property is found by its id: the type in a tag that the code asks for only says
//           how to give the value. Typed members (FirstName, Start, ...) use the same keys.
//           After the item's own lines, sections:
//           [Recipient]   0x3001001F=name, 0x3003001F=address, 0x0C150003=type (1 To, 2 Cc, 3 Bcc)
//           [Attachment]  0x3001001F=display name, 0x3707001F=file name, 0x37050003=method
//                         (1 by value), 0x7FFF000B=1 for a contact's photo, and
//                         Data=<file beside the item> holding the content.
//           Stand-in properties: contact links {00062008-0000-0000-C000-000000000046}/0x8585:101F,
//           one value per linked item: its path in the store ("Contacts/ann.item"); members of a
//           distribution list {00062004-0000-0000-C000-000000000046}/0x8055:101F, one value per
//           member: "Name <address>"; its name {00062004-...}/0x8053:001F (else the subject);
//           Email1EntryID..3 {00062004-...}/0x8085, 0x8095, 0x80A5:0102 = hex of the address;
//           recurrence {00062002-0000-0000-C000-000000000046}/0x8231:0003 type, 0x8223:000B
//           recurring, and by name Interval, DayOfWeekMask, DayOfMonth, Instance, MonthOfYear,
//           Occurrences (0003), NoEndDate (000B), Exceptions (0003, a count).
// Ids       EntryID of an item or folder = hex of UTF-8 "<store folder>/<path in the store>"
//           ('/' separated; the IPM root is "<store folder>/", the store root "<store folder>//");
//           StoreID = hex of "<store folder>"; an address-entry id = hex of the address.
// Saving writes the whole .item file again (0x30080040 last modification time = now), with
// attachment data written beside it as <item>.<n><ext>; Move, Delete and Folders.Add move,
// delete and create the files and folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Redemption
{
    public interface IRDOSession
    {
        object MAPIOBJECT { get; }
    }

    public class RDOSession : IRDOSession
    {
        internal const int MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);
        private string m_sProfileDir;
        private string m_sProfileName;
        private List<RDOStore> m_arStores;
        private MapiObject m_oMapiObject;

        internal static string ProfileDir()
        {
            string s = Environment.GetEnvironmentVariable("RDO_PROFILE");
            if (string.IsNullOrEmpty(s) || !Directory.Exists(s))
                throw new COMException("No profile: RDO_PROFILE names no folder", MAPI_E_NOT_FOUND);
            return Path.GetFullPath(s).TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>Opens the profile of RDO_PROFILE; a profile name, when given, must be its name.</summary>
        public void Logon(object ProfileName, object Password, object ShowDialog, object NewSession, object ParentWindowHandle, object NoMailIntegration)
        {
            string sDir = ProfileDir();
            string sName = Path.GetFileName(sDir);
            string sWanted = ProfileName as string;
            if (!string.IsNullOrEmpty(sWanted) && string.Compare(sWanted, sName, StringComparison.OrdinalIgnoreCase) != 0)
                throw new COMException("Profile not found: " + sWanted, MAPI_E_NOT_FOUND);
            m_sProfileDir = sDir;
            m_sProfileName = sName;
            m_arStores = new List<RDOStore>();
            foreach (string sStoreDir in Directory.GetDirectories(sDir).OrderBy(x => x, StringComparer.Ordinal))
            {
                if (File.Exists(Path.Combine(sStoreDir, RDOStore.StoreFile)))
                    m_arStores.Add(new RDOStore(this, sStoreDir));
            }
            if (m_arStores.Count > 0 && !m_arStores.Any(x => x.Default))
                m_arStores[0].m_bDefault = true;
        }

        internal List<RDOStore> StoreList
        {
            get
            {
                if (m_arStores == null)
                    throw new COMException("Not logged on", MAPI_E_NOT_FOUND);
                return m_arStores;
            }
        }

        public string ProfileName
        {
            get { return m_sProfileName ?? Profiles.DefaultProfileName; }
        }

        public RDOProfiles Profiles
        {
            get { return new RDOProfiles(); }
        }

        public RDOStores Stores
        {
            get { return new RDOStores(this); }
        }

        public object MAPIOBJECT
        {
            get
            {
                if (m_oMapiObject == null)
                    m_oMapiObject = new MapiObject(this, null);
                return m_oMapiObject;
            }
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            RDOStore oStore = Stores.DefaultStore;
            return oStore == null ? null : oStore.GetDefaultFolder(FolderType);
        }

        public RDOFolder GetFolderFromID(string EntryID, string StoreID)
        {
            return GetFolderFromID(EntryID, StoreID, Missing.Value);
        }

        public RDOFolder GetFolderFromID(string EntryID, string StoreID, object Flags)
        {
            RDOStore oStore = StoreOfID(EntryID);
            if (oStore == null)
                throw new COMException("Folder not found", MAPI_E_NOT_FOUND);
            return oStore.GetFolderFromID(EntryID);
        }

        public RDOMail GetMessageFromID(string EntryID, string StoreID)
        {
            return GetMessageFromID(EntryID, StoreID, Missing.Value);
        }

        public RDOMail GetMessageFromID(string EntryID, string StoreID, object Flags)
        {
            RDOStore oStore = StoreOfID(EntryID);
            RDOMail oMail = oStore == null ? null : oStore.GetMessageFromID(EntryID);
            if (oMail == null)
                throw new COMException("Message not found", MAPI_E_NOT_FOUND);
            return oMail;
        }

        /// <summary>The address entry of an id made by the stand-in (hex of the address); null when none.</summary>
        public RDOAddressEntry GetAddressEntryFromID(string EntryID)
        {
            string sAddress = Ids.Decode(EntryID);
            return string.IsNullOrEmpty(sAddress) ? null : RDOAddressEntry.FromText(sAddress);
        }

        /// <summary>The store an EntryID points into (its text starts with the store folder name).</summary>
        private RDOStore StoreOfID(string sEntryID)
        {
            string s = Ids.Decode(sEntryID);
            if (s == null || s.IndexOf('/') < 0)
                return null;
            string sStore = s.Substring(0, s.IndexOf('/'));
            return StoreList.FirstOrDefault(x => x.DirName == sStore);
        }
    }

    public class RDOProfiles
    {
        public string DefaultProfileName
        {
            get { return Path.GetFileName(RDOSession.ProfileDir()); }
        }
    }

    public class RDOStores
    {
        private readonly RDOSession m_oSession;

        internal RDOStores(RDOSession oSession)
        {
            m_oSession = oSession;
        }

        public int Count
        {
            get { return m_oSession.StoreList.Count; }
        }

        /// <summary>1-based.</summary>
        public RDOStore Item(int Index)
        {
            return m_oSession.StoreList[Index - 1];
        }

        public RDOStore DefaultStore
        {
            get { return m_oSession.StoreList.FirstOrDefault(x => x.Default); }
        }

        public RDOStore GetStoreFromID(string StoreID)
        {
            RDOStore oStore = m_oSession.StoreList.FirstOrDefault(x => string.Compare(x.EntryID, StoreID, StringComparison.OrdinalIgnoreCase) == 0);
            if (oStore == null)
                throw new COMException("Store not found", RDOSession.MAPI_E_NOT_FOUND);
            return oStore;
        }
    }

    public class RDOStore
    {
        internal const string StoreFile = "store.txt";
        internal const string NamedPropsFile = "namedprops.txt";
        internal readonly RDOSession m_oSession;
        internal readonly string m_sDir;
        internal bool m_bDefault;
        private readonly string m_sName;
        private readonly int m_nKind;
        private Dictionary<string, int> m_mapName2Id;
        private Dictionary<int, string> m_mapId2Name;

        internal RDOStore(RDOSession oSession, string sDir)
        {
            m_oSession = oSession;
            m_sDir = sDir;
            Dictionary<string, string> map = ReadSettings(Path.Combine(sDir, StoreFile));
            string s;
            m_sName = map.TryGetValue("Name", out s) && s.Length > 0 ? s : DirName;
            m_bDefault = map.TryGetValue("Default", out s) && (s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase));
            m_nKind = map.TryGetValue("Kind", out s) ? Convert.ToInt32(Enum.Parse(typeof(TxStoreKind), s, true)) : 0;
        }

        /// <summary>"Key=Value" lines of a small settings file.</summary>
        internal static Dictionary<string, string> ReadSettings(string sFile)
        {
            Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(sFile))
            {
                foreach (string sLine in File.ReadAllLines(sFile))
                {
                    int i = sLine.IndexOf('=');
                    if (i > 0 && !sLine.StartsWith("#"))
                        map[sLine.Substring(0, i).Trim()] = sLine.Substring(i + 1).Trim();
                }
            }
            return map;
        }

        internal string DirName
        {
            get { return Path.GetFileName(m_sDir); }
        }

        public string EntryID
        {
            get { return Ids.Encode(DirName); }
        }

        public string Name
        {
            get { return m_sName; }
        }

        public bool Default
        {
            get { return m_bDefault; }
        }

        public TxStoreKind StoreKind
        {
            get { return (TxStoreKind)m_nKind; }
        }

        public RDOFolder IPMRootFolder
        {
            get { return new RDOFolder(this, ""); }
        }

        /// <summary>The folder whose folder.txt names this default-folder kind; null when there is none.</summary>
        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            return FindFolder(IPMRootFolder, f => f.m_nDefault == (int)FolderType);
        }

        private static RDOFolder FindFolder(RDOFolder oFolder, Func<RDOFolder, bool> match)
        {
            foreach (RDOFolder oSub in oFolder.SubFolders())
            {
                if (match(oSub))
                    return oSub;
                RDOFolder oFound = FindFolder(oSub, match);
                if (oFound != null)
                    return oFound;
            }
            return null;
        }

        public RDOFolder GetFolderFromID(string EntryID)
        {
            string sRel = RelPathOfID(EntryID);
            if (sRel == "/")
                return new RDOFolder(this, null);
            if (sRel != null && (sRel.Length == 0 || File.Exists(Path.Combine(FullPath(sRel), RDOFolder.FolderFile))))
                return new RDOFolder(this, sRel);
            throw new COMException("Folder not found", RDOSession.MAPI_E_NOT_FOUND);
        }

        internal RDOMail GetMessageFromID(string sEntryID)
        {
            string sRel = RelPathOfID(sEntryID);
            if (string.IsNullOrEmpty(sRel) || !File.Exists(FullPath(sRel)))
                return null;
            int i = sRel.LastIndexOf('/');
            RDOFolder oFolder = new RDOFolder(this, i < 0 ? "" : sRel.Substring(0, i));
            return RDOMail.Load(oFolder, FullPath(sRel));
        }

        #region paths and ids
        /// <summary>The path in the store of an EntryID of this store; null when it is not one.</summary>
        internal string RelPathOfID(string sEntryID)
        {
            string s = Ids.Decode(sEntryID);
            if (s == null || !s.StartsWith(DirName + "/"))
                return null;
            return s.Substring(DirName.Length + 1);
        }

        internal string IDOfRelPath(string sRel)
        {
            return Ids.Encode(DirName + "/" + sRel);
        }

        internal string FullPath(string sRel)
        {
            return sRel.Length == 0 ? m_sDir : Path.Combine(m_sDir, sRel.Replace('/', Path.DirectorySeparatorChar));
        }

        internal string RelPath(string sFullPath)
        {
            string s = Path.GetFullPath(sFullPath);
            if (s.Length <= m_sDir.Length)
                return "";
            return s.Substring(m_sDir.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
        }
        #endregion

        #region named properties
        private void LoadNamedProps()
        {
            if (m_mapName2Id != null)
                return;
            m_mapName2Id = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            m_mapId2Name = new Dictionary<int, string>();
            foreach (KeyValuePair<string, string> kv in ReadSettings(Path.Combine(m_sDir, NamedPropsFile)))
            {
                int nId = Convert.ToInt32(kv.Key, 16);
                m_mapName2Id[kv.Value] = nId;
                m_mapId2Name[nId] = kv.Value;
            }
        }

        /// <summary>The id (0x8000 and up) of a named property key, given and saved when new.</summary>
        internal int IdOfName(string sNamedKey)
        {
            LoadNamedProps();
            int nId;
            if (m_mapName2Id.TryGetValue(sNamedKey, out nId))
                return nId;
            nId = m_mapId2Name.Count == 0 ? 0x8000 : m_mapId2Name.Keys.Max() + 1;
            m_mapName2Id[sNamedKey] = nId;
            m_mapId2Name[nId] = sNamedKey;
            File.AppendAllText(Path.Combine(m_sDir, NamedPropsFile), "0x" + nId.ToString("X4") + "=" + sNamedKey + "\n");
            return nId;
        }

        /// <summary>The key of a property tag: its named key for ids 0x8000 and up (null when unknown).</summary>
        internal string KeyOfTag(int nTag)
        {
            int nId = (nTag >> 16) & 0xFFFF;
            if (nId < 0x8000)
                return PropBag.StdKey(nTag);
            LoadNamedProps();
            string sKey;
            return m_mapId2Name.TryGetValue(nId, out sKey) ? sKey : null;
        }
        #endregion
    }
}
