// Stand-in for the Redemption library (README, "Stand-ins"): the object behind MAPIOBJECT of the
// session and of an item, through which the native CompareLib stand-in opens and reads items
// (the interface and its rules: IMapiObject.cs). An item's object wraps that very RDOMail.
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Redemption
{
    /// <summary>
    /// Redemption's MAPIOBJECT is the Extended MAPI object itself: IMAPISession for a session,
    /// IMessage for an item, used through raw MAPI calls. This class offers only the eight calls of
    /// IMapiObject over the session or RDOMail it was made with.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    internal class MapiObject : IMapiObject
    {
        private readonly RDOSession m_oSession;
        private readonly RDOMail m_oMail;

        internal MapiObject(RDOSession oSession, RDOMail oMail)
        {
            m_oSession = oSession;
            m_oMail = oMail;
        }

        private RDOSession Session
        {
            get { return m_oSession ?? (RDOSession)m_oMail.Session; }
        }

        public IMapiObject OpenItem(string entryID, string storeID)
        {
            try
            {
                return (IMapiObject)Session.GetMessageFromID(entryID, storeID).MAPIOBJECT;
            }
            catch
            {
                return null;
            }
        }

        public string GetEntryID()
        {
            return m_oMail == null ? null : m_oMail.EntryID;
        }

        public string GetStoreID()
        {
            return m_oMail == null ? null : m_oMail.Store.EntryID;
        }

        /// <summary>As RDOMail.GetIDsFromNames: the tag with the type part 0 (id &lt;&lt; 16);
        /// the session's object uses the default store.</summary>
        public int GetIDFromName(string guid, int id, string name)
        {
            try
            {
                RDOStore oStore = m_oMail != null ? m_oMail.Store : Session.Stores.DefaultStore;
                return oStore.IdOfName(PropBag.NamedKey(guid, id != 0 ? (object)id : name));
            }
            catch
            {
                return 0;
            }
        }

        public string GetPropText(int tag)
        {
            if (m_oMail == null)
                return null;
            try
            {
                string s = PropBag.Format(m_oMail.get_Fields(tag));
                return string.IsNullOrEmpty(s) ? null : s;
            }
            catch
            {
                return null;
            }
        }

        public int GetAttachmentCount()
        {
            return m_oMail == null ? 0 : m_oMail.m_arAttachments.Count;
        }

        public string GetAttachmentInfo(int index)
        {
            if (m_oMail == null || index < 1 || index > m_oMail.m_arAttachments.Count)
                return null;
            RDOAttachment a = m_oMail.m_arAttachments[index - 1];
            byte[] abData = a.Data;
            object oPhoto = a.get_Fields(0x7FFF000B);
            byte[] abDigest;
            using (MD5 md5 = MD5.Create())
                abDigest = md5.ComputeHash(a.Type == (int)rdoAttachmentType.olEmbeddeditem ? Encoding.UTF8.GetBytes(a.DisplayName) : abData);
            return string.Join("\t", new[] {
                a.Number.ToString(CultureInfo.InvariantCulture),
                a.Type.ToString(CultureInfo.InvariantCulture),
                abData.Length.ToString(CultureInfo.InvariantCulture),
                oPhoto != null && (bool)oPhoto ? "1" : "0",
                Clean(a.DisplayName), Clean(a.FileName), Clean(a.PathName), Ids.Hex(abDigest) });
        }

        private static string Clean(string s)
        {
            return (s ?? "").Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');
        }

        public int CopyAttachment(IMapiObject src, int srcNum, int asPhoto)
        {
            MapiObject oSrc = src as MapiObject;
            if (m_oMail == null || oSrc == null || oSrc.m_oMail == null)
                return 0;
            RDOAttachment a = oSrc.m_oMail.m_arAttachments.FirstOrDefault(x => x.Number == srcNum);
            if (a == null)
                return 0;
            int nNumber = m_oMail.m_arAttachments.Count == 0 ? 1 : m_oMail.m_arAttachments.Max(x => x.Number) + 1;
            RDOAttachment oCopy = a.Clone(nNumber);
            if (asPhoto != 0)
            {
                oCopy.Props.Set(RDOAttachment.K_IS_PHOTO, PropBag.PT_BOOLEAN, true);
                m_oMail.B(RDOMail.N(RDOMail.PS_ADDRESS, 0x8015), true);
            }
            m_oMail.m_arAttachments.Add(oCopy);
            return nNumber;
        }
    }
}
