using System;
using System.Collections.Generic;
using System.Linq;

namespace DuplicateRemover
{
// Convenience class to store/manipulate EntryID and StoreID in Key form as per specifications below:
//
// Key - A string in the format <EntryID>.<IntStoreID> where IntStoreID is an index into
// a string list containing all Store IDs seen so far. The last element of the key is the store ID as an 
// integer (pointing to the list of store IDs) and the remainder of the Key (which is not parsed) is the Entry ID.
//
    class EntryStoreID
    {
        public string EntryID; // current Entry ID
        public string StoreID; // current Store ID

        public string Key {get {return GetKey(EntryID, StoreID);}}

        public EntryStoreID(string EntryID = null, string StoreID = null)
        {
            Set(EntryID, StoreID);
        }

        public void Set(string EntryID, string StoreID)
        {
            // Nulls become empty strings so that Key never passes a null Store ID to the
            // dictionary, which would throw.
            this.EntryID = EntryID ?? string.Empty;
            this.StoreID = StoreID ?? string.Empty;
        }

        public void Clear()
        {
            EntryID = string.Empty;
            StoreID = string.Empty;
        }

        public static string GetKey(string EntryID, string StoreID)
        {
            return EntryID + "." + GetStoreIndex(StoreID).ToString();
        }

        // returns index to lstStoreID - if the Store ID is new, a new mapping is created for it.
        private static int GetStoreIndex(string StoreID)
        {
            int i = -1;
            if (!m_mapStoreID2Index.TryGetValue(StoreID, out i))
            {
                // The list and the map must stay in step, so a store's index is its position in
                // the list. The first store seen gets 0 and the next new one gets 1.
                m_lstStoreID.Add(StoreID);
                i = m_lstStoreID.Count - 1;
                m_mapStoreID2Index[StoreID] = i;
            }
            return i;
        }

        public static EntryStoreID FromKey(string Key)
        {
            // The last dot is used because the Entry ID part is never parsed and may itself
            // contain dots. For example, "A.B.3" gives Entry ID "A.B" and store index 3.
            int pos = Key.LastIndexOf('.');
            int idx = -1;
            if ((pos < 0) || !int.TryParse(Key.Substring(pos+1), out idx))
                throw new System.Exception("Invalid Key - " + Key);
            // The index is only valid against the list built in this session. An index that is
            // negative or past the end makes the list indexer throw.
            return new EntryStoreID(Key.Substring(0, pos), m_lstStoreID[idx]);
        }

        // list of store IDs and the map from store ID to its index in that list. globally mutable, maintained across all searches
        static private List<string> m_lstStoreID = new List<string>();
        static private Dictionary<string, int> m_mapStoreID2Index = new Dictionary<string, int>();
    }
}
