// Stand-in for the Redemption library (README, "Stand-ins"): folders, their subfolders and their
// items, over the store's folders of text files (format: RDOSession.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Redemption
{
    public class RDOFolder
    {
        internal const string FolderFile = "folder.txt";
        internal readonly RDOStore m_oStore;
        internal readonly string m_sRel;        // path in the store; "" the IPM root; null the store root
        internal readonly int m_nDefault;       // default-folder kind, 0 none
        private readonly int m_nItemType;
        private readonly string m_sName;
        private readonly string m_sMessageClass;

        internal RDOFolder(RDOStore oStore, string sRel)
        {
            m_oStore = oStore;
            m_sRel = sRel;
            m_sName = oStore.Name;
            if (!string.IsNullOrEmpty(sRel))
            {
                Dictionary<string, string> map = RDOStore.ReadSettings(Path.Combine(Dir, FolderFile));
                string s;
                m_sName = map.TryGetValue("Name", out s) && s.Length > 0 ? s : Path.GetFileName(Dir);
                if (map.TryGetValue("Type", out s))
                    m_nItemType = Convert.ToInt32(Enum.Parse(typeof(rdoItemType), s, true));
                if (map.TryGetValue("Default", out s) && s.Length > 0)
                    m_nDefault = Convert.ToInt32(Enum.Parse(typeof(rdoDefaultFolders), s, true));
                map.TryGetValue("MessageClass", out m_sMessageClass);
            }
            if (string.IsNullOrEmpty(m_sMessageClass))
                m_sMessageClass = MessageClassOfType(m_nItemType);
        }

        internal static string MessageClassOfType(int nItemType)
        {
            switch (nItemType)
            {
                case (int)rdoItemType.olAppointmentItem: return "IPM.Appointment";
                case (int)rdoItemType.olContactItem: return "IPM.Contact";
                case (int)rdoItemType.olTaskItem: return "IPM.Task";
                case (int)rdoItemType.olJournalItem: return "IPM.Activity";
                case (int)rdoItemType.olNoteItem: return "IPM.StickyNote";
                case (int)rdoItemType.olPostItem: return "IPM.Post";
                case (int)rdoItemType.olDistributionListItem: return "IPM.DistList";
                default: return "IPM.Note";
            }
        }

        internal string Dir
        {
            get { return m_oStore.FullPath(m_sRel ?? ""); }
        }

        /// <summary>The folders below this one (folders holding folder.txt), by folder name.</summary>
        internal List<RDOFolder> SubFolders()
        {
            List<RDOFolder> ar = new List<RDOFolder>();
            // The store root lists only the IPM root here; the root folder of a real store also
            // holds folders outside the IPM tree.
            if (m_sRel == null)
            {
                ar.Add(m_oStore.IPMRootFolder);
                return ar;
            }
            foreach (string sDir in Directory.GetDirectories(Dir).OrderBy(x => x, StringComparer.Ordinal))
            {
                if (File.Exists(Path.Combine(sDir, FolderFile)))
                    ar.Add(new RDOFolder(m_oStore, (m_sRel.Length == 0 ? "" : m_sRel + "/") + Path.GetFileName(sDir)));
            }
            return ar;
        }

        public string Name
        {
            get { return m_sName; }
        }

        public string EntryID
        {
            get { return m_oStore.IDOfRelPath(m_sRel ?? "/"); }
        }

        public string StoreID
        {
            get { return m_oStore.EntryID; }
        }

        public int DefaultItemType
        {
            get { return m_nItemType; }
        }

        public string DefaultMessageClass
        {
            get { return m_sMessageClass; }
        }

        /// <summary>rdoPST for the store's root; every other folder is a generic folder (1).</summary>
        public rdoFolderKind FolderKind
        {
            get { return m_sRel == null ? rdoFolderKind.rdoPST : (rdoFolderKind)1; }
        }

        /// <summary>The folder above; the store root's parent is null.</summary>
        public RDOFolder Parent
        {
            get
            {
                if (m_sRel == null)
                    return null;
                if (m_sRel.Length == 0)
                    return new RDOFolder(m_oStore, null);
                int i = m_sRel.LastIndexOf('/');
                return new RDOFolder(m_oStore, i < 0 ? "" : m_sRel.Substring(0, i));
            }
        }

        public RDOStore Store
        {
            get { return m_oStore; }
        }

        public RDOSession Session
        {
            get { return m_oStore.m_oSession; }
        }

        public RDOFolders Folders
        {
            get { return new RDOFolders(this); }
        }

        public RDOItems Items
        {
            get
            {
                List<RDOMail> ar = new List<RDOMail>();
                if (m_sRel != null)
                {
                    foreach (string sFile in Directory.GetFiles(Dir, "*" + RDOMail.ItemExt).OrderBy(x => x, StringComparer.Ordinal))
                        ar.Add(RDOMail.Load(this, sFile));
                }
                return new RDOItems(this, ar);
            }
        }

        /// <summary>True when this folder is oFolder or lies below it.</summary>
        internal bool IsUnder(RDOFolder oFolder)
        {
            if (oFolder == null || oFolder.m_oStore != m_oStore || m_sRel == null || oFolder.m_sRel == null)
                return false;
            return oFolder.m_sRel.Length == 0 || m_sRel == oFolder.m_sRel || m_sRel.StartsWith(oFolder.m_sRel + "/");
        }
    }

    public class RDOFolders
    {
        private readonly RDOFolder m_oParent;
        private readonly List<RDOFolder> m_arFolders;
        private int m_iNext;

        internal RDOFolders(RDOFolder oParent)
        {
            m_oParent = oParent;
            m_arFolders = oParent.SubFolders();
        }

        public int Count
        {
            get { return m_arFolders.Count; }
        }

        /// <summary>1-based.</summary>
        public RDOFolder Item(int Index)
        {
            return m_arFolders[Index - 1];
        }

        /// <summary>The subfolder of that name (case-insensitive); null when there is none.</summary>
        public RDOFolder Item(string Name)
        {
            return m_arFolders.FirstOrDefault(x => string.Compare(x.Name, Name, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>1-based.</summary>
        public RDOFolder get__Item(int Index)
        {
            return Item(Index);
        }

        public RDOFolder GetFirst()
        {
            m_iNext = 0;
            return GetNext();
        }

        public RDOFolder GetNext()
        {
            return m_iNext < m_arFolders.Count ? m_arFolders[m_iNext++] : null;
        }

        /// <summary>Creates a subfolder whose items are of the kind of FolderType's folder
        /// (Calendar: appointments, Contacts: contacts, ...); it is not a default folder itself.</summary>
        public RDOFolder Add(string Name, rdoDefaultFolders FolderType)
        {
            if (m_oParent.m_sRel == null)
                throw new InvalidOperationException("No folder can be added to the root of a store");
            string sBase = new string(Name.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '\\' ? '_' : c).ToArray());
            string sDir = Path.Combine(m_oParent.Dir, sBase);
            for (int n = 2; Directory.Exists(sDir); n++)
                sDir = Path.Combine(m_oParent.Dir, sBase + " " + n.ToString(CultureInfo.InvariantCulture));
            Directory.CreateDirectory(sDir);
            File.WriteAllText(Path.Combine(sDir, RDOFolder.FolderFile),
                "Name=" + Name + "\nType=" + ItemTypeOfFolder(FolderType).ToString(CultureInfo.InvariantCulture) + "\n");
            RDOFolder oFolder = new RDOFolder(m_oParent.m_oStore, m_oParent.m_oStore.RelPath(sDir));
            m_arFolders.Add(oFolder);
            return oFolder;
        }

        private static int ItemTypeOfFolder(rdoDefaultFolders e)
        {
            switch (e)
            {
                case rdoDefaultFolders.olFolderCalendar: return (int)rdoItemType.olAppointmentItem;
                case rdoDefaultFolders.olFolderContacts: return (int)rdoItemType.olContactItem;
                case rdoDefaultFolders.olFolderTasks: return (int)rdoItemType.olTaskItem;
                case rdoDefaultFolders.olFolderJournal: return (int)rdoItemType.olJournalItem;
                case rdoDefaultFolders.olFolderNotes: return (int)rdoItemType.olNoteItem;
                default: return (int)rdoItemType.olMailItem;
            }
        }
    }

    public class RDOItems
    {
        private readonly RDOFolder m_oFolder;
        private List<RDOMail> m_arItems;

        internal RDOItems(RDOFolder oFolder, List<RDOMail> arItems)
        {
            m_oFolder = oFolder;
            m_arItems = arItems;
        }

        public int Count
        {
            get { return m_arItems.Count; }
        }

        /// <summary>1-based.</summary>
        public object this[int Index]
        {
            get { return m_arItems[Index - 1]; }
        }

        /// <summary>A new item of the folder, not saved yet: Type is a message class, an rdoItemType,
        /// or missing for the folder's default.</summary>
        public RDOMail Add(object Type)
        {
            string sClass = Type as string;
            if (sClass == null)
                sClass = (Type is int || Type is Enum) ? RDOFolder.MessageClassOfType(Convert.ToInt32(Type)) : m_oFolder.DefaultMessageClass;
            RDOMail oMail = RDOMail.Create(sClass);
            oMail.m_oFolder = m_oFolder;
            oMail.MessageClass = sClass;
            return oMail;
        }

        /// <summary>The items matching a filter of the form
        /// "[Prop] op 'value'" joined with And / Or and grouped with parentheses;
        /// op is =, &lt;&gt;, &lt;, &lt;=, &gt; or &gt;=; text compares without case, times as times.</summary>
        public RDOItems Restrict(string Filter)
        {
            Restriction r = new Restriction(Filter);
            return new RDOItems(m_oFolder, m_arItems.Where(r.Matches).ToList());
        }

        /// <summary>Sorts by the comma-separated properties ("FullName,CompanyName").</summary>
        public void Sort(string Property, bool Descending)
        {
            string[] arNames = Property.Split(',').Select(x => x.Trim().Trim('[', ']')).ToArray();
            Comparison<RDOMail> cmp = (a, b) =>
            {
                foreach (string sName in arNames)
                {
                    int n = Restriction.CompareValues(a.ValueByName(sName), b.ValueByName(sName));
                    if (n != 0)
                        return n;
                }
                return 0;
            };
            Comparer<RDOMail> comparer = Comparer<RDOMail>.Create(cmp);
            m_arItems = (Descending ? m_arItems.OrderByDescending(x => x, comparer) : m_arItems.OrderBy(x => x, comparer)).ToList();
        }
    }

    /// <summary>A parsed Items.Restrict filter.</summary>
    internal sealed class Restriction
    {
        private readonly List<string> m_arTokens = new List<string>();
        private int m_iPos;
        private readonly Func<RDOMail, bool> m_fn;

        internal Restriction(string sFilter)
        {
            for (int i = 0; i < sFilter.Length;)
            {
                char c = sFilter[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                int j = i + 1;
                if (c == '[') j = sFilter.IndexOf(']', i) + 1;
                else if (c == '\'')
                {
                    while (j < sFilter.Length && !(sFilter[j] == '\'' && (j + 1 >= sFilter.Length || sFilter[j + 1] != '\''))) j += sFilter[j] == '\'' ? 2 : 1;
                    j++;
                }
                else if (c == '<' || c == '>') { if (j < sFilter.Length && (sFilter[j] == '=' || sFilter[j] == '>')) j++; }
                else if (char.IsLetter(c)) { while (j < sFilter.Length && char.IsLetter(sFilter[j])) j++; }
                if (j <= i) throw new ArgumentException("Bad filter: " + sFilter);
                m_arTokens.Add(sFilter.Substring(i, j - i));
                i = j;
            }
            m_fn = ParseOr();
            if (m_iPos != m_arTokens.Count)
                throw new ArgumentException("Bad filter: " + sFilter);
        }

        internal bool Matches(RDOMail oMail)
        {
            return m_fn(oMail);
        }

        private string Peek()
        {
            return m_iPos < m_arTokens.Count ? m_arTokens[m_iPos] : null;
        }

        private Func<RDOMail, bool> ParseOr()
        {
            Func<RDOMail, bool> f = ParseAnd();
            while (string.Equals(Peek(), "Or", StringComparison.OrdinalIgnoreCase))
            {
                m_iPos++;
                Func<RDOMail, bool> a = f, b = ParseAnd();
                f = x => a(x) || b(x);
            }
            return f;
        }

        private Func<RDOMail, bool> ParseAnd()
        {
            Func<RDOMail, bool> f = ParseTerm();
            while (string.Equals(Peek(), "And", StringComparison.OrdinalIgnoreCase))
            {
                m_iPos++;
                Func<RDOMail, bool> a = f, b = ParseTerm();
                f = x => a(x) && b(x);
            }
            return f;
        }

        private Func<RDOMail, bool> ParseTerm()
        {
            string t = Peek();
            if (t == "(")
            {
                m_iPos++;
                Func<RDOMail, bool> f = ParseOr();
                if (Peek() != ")") throw new ArgumentException("Bad filter: ) expected");
                m_iPos++;
                return f;
            }
            if (string.Equals(t, "Not", StringComparison.OrdinalIgnoreCase))
            {
                m_iPos++;
                Func<RDOMail, bool> f = ParseTerm();
                return x => !f(x);
            }
            if (t == null || !t.StartsWith("[") || m_iPos + 2 >= m_arTokens.Count)
                throw new ArgumentException("Bad filter near " + t);
            string sName = t.Trim('[', ']');
            string sOp = m_arTokens[m_iPos + 1];
            string sValue = m_arTokens[m_iPos + 2];
            if (!sValue.StartsWith("'")) throw new ArgumentException("Bad filter: value expected");
            sValue = sValue.Substring(1, sValue.Length - 2).Replace("''", "'");
            m_iPos += 3;
            return x =>
            {
                object v = x.ValueByName(sName);
                object w = sValue;
                if (v is DateTime)
                    w = DateTime.Parse(sValue, CultureInfo.InvariantCulture);
                else if (v != null && !(v is string))
                    v = PropBag.Format(v);
                int n = CompareValues(v ?? "", w);
                switch (sOp)
                {
                    case "=": return n == 0;
                    case "<>": return n != 0;
                    case "<": return n < 0;
                    case "<=": return n <= 0;
                    case ">": return n > 0;
                    case ">=": return n >= 0;
                    default: throw new ArgumentException("Bad filter operator " + sOp);
                }
            };
        }

        /// <summary>Missing values first; text without case; other values by their own order.</summary>
        internal static int CompareValues(object a, object b)
        {
            if (a == null || b == null)
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            if (a is string || b is string)
                return string.Compare(PropBag.Format(a), PropBag.Format(b), StringComparison.OrdinalIgnoreCase);
            if (a is DateTime && b is DateTime)
                return ((DateTime)a).CompareTo((DateTime)b);
            return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
        }
    }
}
