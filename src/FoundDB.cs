/*
 * CFoundDL records one found item by EntryID, StoreID, LMT and member count, plus the indexes of
 * its duplicate members. CFoundDLs keeps these records in a list and counts the ones not yet
 * marked Processed. IsOutdated compares the stored LMT and member count against fresh values, so a
 * caller can tell whether a saved record still matches the current item. CopyFrom gives the target
 * its own MemberDups collection rather than sharing the source's.
 */
using System;
using System.Collections.Generic;
using DuplicateRemover;
using Redemption;


namespace DuplicateRemover
{
    class CFoundDL
    {
        public string EntryID { get; private set; } //the same as for key DL, not for duplicated DL!
        public string StoreID { get; private set; } //the same as for key DL, not for duplicated DL!
        public DateTime LMT { get; private set; } //the same as for key DL, not for duplicated DL!
        public int MembersCount { get; private set; }  //the same as for key DL, not for duplicated DL!
        
        /// <summary>
        /// Holds a single member index and nothing else; duplicates are identified only by
        /// position.
        /// </summary>
        public class CMemberDup //not IComparable
        {
            public int Index { get; private set; }
            public CMemberDup(int Index)
            {
                this.Index = Index;
            }
        }
        public class CMemberDups
        {
            private List<CMemberDup> m_lst = new List<CMemberDup>();
            
            public int Count
            {
                get { return m_lst.Count; }
            }
            public CMemberDup Item(int index)
            {
                return m_lst[index];
            }

            /// <summary>
            /// A null list yields an empty collection rather than null, which is what ResetDups
            /// relies on. For example, indexes {2, 5} produce Count 2 with Item(1).Index equal to
            /// 5.
            /// </summary>
            public static CMemberDups Create(List<int> lstIndexes)
            {
                CMemberDups ret = new CMemberDups();
                for (int i = 0, ii = lstIndexes == null ? 0 : lstIndexes.Count; i < ii; i++)
                    ret.m_lst.Add(new CMemberDup(lstIndexes[i]));
                return ret;
            }
            /// <summary>
            /// Builds new CMemberDup objects for each entry, so later changes to either collection
            /// do not affect the other.
            /// </summary>
            public static CMemberDups CreateCopy(CMemberDups oOther)
            {
                CMemberDups ret = new CMemberDups();
                for (int i = 0, ii = oOther.Count; i < ii; i++) {
                    CMemberDup oMemberDup = oOther.Item(i);
                    ret.m_lst.Add(new CMemberDup(oMemberDup.Index));
                }
                return ret;
            }
        }
        public CMemberDups MemberDups { get; private set; }
 
        public bool Processed { get; set; }

        /// <summary>
        /// Init_ leaves MemberDups null here, unlike ResetDups, which sets an empty collection.
        /// </summary>
        public CFoundDL()
        {
            Init_(null, null, DateTime.MinValue, 0);
        }
        public CFoundDL(string EntryID, string StoreID, DateTime LMT, int MembersCount, List<int> MemberDupsIndexes)
        {
            Init_(EntryID, StoreID, LMT, MembersCount);
            MemberDups = CMemberDups.Create(MemberDupsIndexes);
        }

        /// <summary>
        /// Clears MemberDups and Processed on every call, so callers must set both again after it.
        /// </summary>
        private void Init_(string EntryID, string StoreID, DateTime LMT, int MembersCount)
        {
            this.EntryID = EntryID;
            this.StoreID = StoreID;
            this.LMT = LMT;
            this.MembersCount = MembersCount;
            MemberDups = null;
            Processed = false;
        }
        /// <summary>
        /// Init_ resets Processed to false, so it is copied back afterwards to keep the source's
        /// flag.
        /// </summary>
        public void CopyFrom(CFoundDL other)
        {
            Init_(other.EntryID, other.StoreID, other.LMT, other.MembersCount);
            MemberDups = CMemberDups.CreateCopy(other.MemberDups);
            Processed = other.Processed;
        }

        public void ResetDups()
        {
            MemberDups = CMemberDups.Create(null);
        }

        /// <summary>
        /// Either difference counts: a stored LMT that matches but MembersCount 5 against a current
        /// 6 returns true.
        /// </summary>
        public bool IsOutdated(DateTime LMT, int MembersCount)
        {
            return this.LMT != LMT || this.MembersCount != MembersCount;
        }
    }

    class CFoundDLs
    {
        private List<CFoundDL> m_lstItems = new List<CFoundDL>();
        public int Count
        {
            get { return m_lstItems.Count; }
        }
        public CFoundDL Item(int index)
        {
            return m_lstItems[index];
        }
        public void Add(CFoundDL item)
        {
            m_lstItems.Add(item);
        }
        public void Remove(int index)
        {
            m_lstItems.RemoveAt(index);
        }
        /// <summary>
        /// Recounted on each read by scanning every item; three items with one Processed give 2.
        /// </summary>
        public int UnProcessedCount
        {
            get
            {
                int ret = 0;
                foreach (CFoundDL oFoundDL in m_lstItems)
                    ret += oFoundDL.Processed ? 0 : 1;
                return ret;
            }
        }
  }
}
