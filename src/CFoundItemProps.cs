/*
 * Builds a property snapshot of one mail-store item so duplicates can be compared. CreateAndLoad
 * fetches the item by entry and store ID through Wizard.fp.RdoSession. It takes the item type from
 * the caller or from the item's message class, asks Create for the matching subclass, then runs
 * the virtual Load so the subclass copies its own fields. Only contact items have a subclass here;
 * every other type is logged and yields null. The message-class table is a static dictionary,
 * built on first lookup and shared by all callers.
 */
namespace DuplicateRemover
{
    #region using
    using System;
    using System.Collections.Generic;
    using Redemption;
    using Microsoft.Win32;
    using System.Windows.Forms;
    #endregion


    /// <summary>
    /// Subclasses override Load(RDOMail) and GetDisplayValue to add values that depend on the item
    /// type.
    /// </summary>
    internal abstract class CFoundItemProps
    {   //--------------------------------------------------------------------------
        //                MEMBERS
        private const  string MODULENAME = "CFoundItemProps";       // for Logging

        public rdoItemType ItemType;
        /// <summary>
        /// Stays DateTime.MinValue until a Load call copies the item's last modification time.
        /// </summary>
        public DateTime LMT;
        public string   Subject;
        public string   DisplayTitle;

        //--------------------------------------------------------------------------
        //                METHODS
        public CFoundItemProps()
        {
            ItemType = (rdoItemType)(-1);
            LMT = DateTime.MinValue;
            Subject = null;
            DisplayTitle = null;
        }

        // - - - - - - - - - - - -
        public bool Load(string EntryID, string StoreID)
        {   // returns true on success
            //--------
            RDOMail oRdoItem = null;
            try
            {
                oRdoItem = Wizard.fp.RdoSession.GetMessageFromID(EntryID, StoreID);
                // The call goes to the virtual overload, so a subclass instance fills its own
                // members too. The finally block passes the message to Globals.ReleaseCOM after
                // either return.
                this.Load(oRdoItem);
                return true;
            }
            catch (System.Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".Load", ex);
                return false;
            }
            finally
            {   Globals.ReleaseCOM(oRdoItem); }
        }

        // - - - - - - - - - - - -
        protected virtual void Load(RDOMail oRdoItem)
        {
            //      Override to load ItemClass' specific members

            ItemType = (rdoItemType)(-1);
            // The base version reads only the modification time and subject; DisplayTitle keeps
            // its value, which is null after construction.
            LMT = oRdoItem.LastModificationTime;
            Subject = oRdoItem.Subject;
        }   // Load()


        // - - - - - - - - - - - -
        public static CFoundItemProps Create(rdoItemType eItemType)
        {
            // Only olContactItem is handled. Types the message-class table knows, such as
            // olMailItem, fall through to the log call and return null.
            switch (eItemType)
            {
            case rdoItemType.olContactItem:
                return new CFoundItemProps4Contact();
            }
            Globals.Log.Error(MODULENAME + ".Create", 0, "Not implemented for ItemType = " + eItemType.ToString());
            return null;
        }

        // - - - - - - - - - - - -
        public virtual string GetDisplayValue(string sPropKey)
        {
            // Wraps the key in brackets, so "Subject" gives "[Subject]" and null gives "[]".
            return "[" + (sPropKey ?? string.Empty) + "]";
        }

        // - - - - - - - - - - - -
        public static CFoundItemProps CreateAndLoad(string EntryID, string StoreID, rdoItemType? peForceItemType)
        {
            RDOMail     oRdoItem = null;
            rdoItemType? eItemType = null;
            CFoundItemProps oRes = null;
            try
            {
                oRdoItem = Wizard.fp.RdoSession.GetMessageFromID(EntryID, StoreID);

                // A forced type skips the message-class lookup, so the item is loaded as that type
                // whatever its class says.
                if (peForceItemType.HasValue)
                    eItemType = peForceItemType.Value;
                else
                {
                    eItemType = MessageClass2ItemType(oRdoItem.MessageClass); //ItemType
                    if (!eItemType.HasValue)
                    {
                        Globals.Log.Error(MODULENAME + ".CreateAndLoad", 0, "Unknown MessageClass", oRdoItem.MessageClass ?? string.Empty);
                        return null;
                    }
                }

                oRes = CFoundItemProps.Create(eItemType.Value);
                // Create has already logged an unsupported type, so a null result skips Load and
                // is returned as is.
                if (oRes != null)
                {   oRes.Load(oRdoItem);    // override ItemClass' specific members
                }

                return oRes;
            }
            catch (System.Exception ex)
            {
                // Any exception from fetching or loading is logged and becomes null; finally still
                // runs on the message.
                Globals.Log.Error(MODULENAME + ".CreateAndLoad", ex);
                return null;
            }
            finally
            {   Globals.ReleaseCOM(oRdoItem); }
        }   // CreateAndLoad()


        // - - - - - - - - - - - -
        private static Dictionary<string, rdoItemType> m_mapMessageClass2ItemType;
        //
        static CFoundItemProps()
        {
        }

        // - - - - - - - - - - - -
        private static rdoItemType? MessageClass2ItemType(string sMessageClass)
        {
            // return null if Message Class is unknown
            int i1 = -1;
            string sKey = null;
            rdoItemType eType = rdoItemType.olMailItem;
            // Filled on the first call only. Keys are upper case, so the ToUpper below makes the
            // lookup case-insensitive.
            if (m_mapMessageClass2ItemType == null)
            {
                m_mapMessageClass2ItemType = new Dictionary<string, rdoItemType>();
                m_mapMessageClass2ItemType["IPM.APPOINTMENT"] = rdoItemType.olAppointmentItem;
                m_mapMessageClass2ItemType["IPM.CONTACT"]     = rdoItemType.olContactItem;
                m_mapMessageClass2ItemType["IPM.ACTIVITY"]    = rdoItemType.olJournalItem;
                m_mapMessageClass2ItemType["IPM.NOTE"]        = rdoItemType.olMailItem;
                m_mapMessageClass2ItemType["IPM.STICKYNOTE"]  = rdoItemType.olNoteItem;
                m_mapMessageClass2ItemType["IPM.TASK"]        = rdoItemType.olTaskItem;
                m_mapMessageClass2ItemType["IPM.POST"]        = rdoItemType.olPostItem;
                m_mapMessageClass2ItemType["IPM.DISTLIST"]    = rdoItemType.olDistributionListItem;
            }
            //--------
            if (string.IsNullOrEmpty(sMessageClass))
                return null;
            if (!sMessageClass.StartsWith("IPM.", StringComparison.OrdinalIgnoreCase))
                return null;

            // Only the first segment after "IPM." is looked up. "IPM.Contact.Custom" gives i1 = 11
            // and key "IPM.Contact", which maps to olContactItem. "IPM.Note" has no later dot, so
            // the whole string is the key. "REPORT.IPM.Note" already failed the prefix check.
            i1 = sMessageClass.IndexOf('.', "IPM.".Length);
            sKey = (i1 < 0) ? sMessageClass : sMessageClass.Substring(0, i1);
            if (!m_mapMessageClass2ItemType.TryGetValue(sKey.ToUpper(), out eType))
                return null;

            return eType;
        }   // MessageClass2ItemType()

    }   // CFoundItemProps
}
