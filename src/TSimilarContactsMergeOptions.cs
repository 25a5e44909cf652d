using System;

namespace DuplicateRemover
{
    /// <summary>
    /// State kept by MergeDR.MergeContacts across the merges of one similar-contacts group
    /// (SC.Kill creates one per group): whether the first original had an empty first name,
    /// last name or company, recorded once on the first merge.
    /// </summary>
    public class TSimilarContactsMergeOptions
    {
        public bool bInitialized;
        public bool bOriginalFirstIsEmpty;
        public bool bOriginalLastIsEmpty;
        public bool bOriginalCompanyIsEmpty;
    }
}
