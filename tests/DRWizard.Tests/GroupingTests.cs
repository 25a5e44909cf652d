/*
 * Checks how CFoundGroups.Update applies batches of build changes to a contacts search's found
 * groups, one rule per test. Change builds each change, Update feeds a batch to the groups, and
 * Duplicates reads back the duplicate entry IDs in order so the tests can check positions. Each
 * test starts from an empty CFoundGroups and may call Update several times on it, so later batches
 * act on the groups that earlier ones left.
 */
using System.Collections.Generic;
using DuplicateRemover;
using Xunit;

namespace DRWizard.Tests
{
    /// <summary>
    /// The rules by which CFoundGroups.Update applies the build changes of the native search
    /// (CCompareLib.SearchBuildEx) to the found groups of a contacts search.
    /// </summary>
    public class GroupingTests
    {
        /// <summary>
        /// Every original and duplicate lives in this one store, so EntryStoreID.GetKey(id, STORE)
        /// finds the group of any original the tests added.
        /// </summary>
        private const string STORE = "GroupingTestsStore";

        /// <summary>
        /// A change without a duplicate (OriginalAdd, OriginalRemove) leaves both duplicate IDs
        /// empty, while a change with one gets STORE as its duplicate store.
        /// </summary>
        private static TSearchBuildChange Change(ESearchBuildChange eType, string sOriginal, string sDuplicate = null, int nIndex = 0)
        {
            return new TSearchBuildChange
            {
                eChangeType = eType,
                sOriginalEntryID = sOriginal,
                sOriginalStoreID = STORE,
                sDuplicateEntryID = sDuplicate ?? "",
                sDuplicateStoreID = sDuplicate == null ? "" : STORE,
                nDuplicateIndex = nIndex,
            };
        }

        private static bool Update(CFoundGroups groups, params TSearchBuildChange[] changes)
        {
            // The params array is wrapped in a list, and Update's own result is passed back for
            // the tests to assert on.
            return groups.Update(new List<TSearchBuildChange>(changes), false, null);
        }

        /// <summary>
        /// Keeps the group's order, so an expected array checks both membership and position.
        /// </summary>
        private static string[] Duplicates(CFoundGroup group)
        {
            var lst = new List<string>();
            for (int i = 0; i < group.Duplicates.Count; i++)
                lst.Add(group.Duplicates[i].EntryID);
            return lst.ToArray();
        }

        [Fact]
        public void DuplicateAdd_InsertsAtItsIndex_InTheGroupOfItsOriginal()
        {
            var groups = new CFoundGroups();

            Assert.True(Update(groups,
                Change(ESearchBuildChange.OriginalAdd, "A1"),
                Change(ESearchBuildChange.DuplicateAdd, "A1", "A2", 0)));
            Assert.True(Update(groups,
                Change(ESearchBuildChange.DuplicateAdd, "A1", "A3", 0)));

            Assert.Equal(1, groups.Count);
            CFoundGroup group = groups.GetGroup(EntryStoreID.GetKey("A1", STORE));
            Assert.Equal("A1", group.Original.EntryID);
            // A3 is added at index 0 in the second batch and pushes A2 from index 0 to index 1.
            Assert.Equal(new[] { "A3", "A2" }, Duplicates(group));
            Assert.Equal(0, group.Duplicates[0].DuplicateIndex);
        }

        [Fact]
        public void OriginalRemove_RemovesTheWholeGroup_BeforeTheAddsOfTheSameBatch()
        {
            var groups = new CFoundGroups();
            Update(groups,
                Change(ESearchBuildChange.OriginalAdd, "B1"),
                Change(ESearchBuildChange.DuplicateAdd, "B1", "B2", 0),
                Change(ESearchBuildChange.DuplicateAdd, "B1", "B3", 1));

            // A new original for the group: the old one comes back as a duplicate, B3 is not resent.
            Assert.True(Update(groups,
                Change(ESearchBuildChange.OriginalAdd, "B2"),
                Change(ESearchBuildChange.DuplicateAdd, "B2", "B1", 0),
                Change(ESearchBuildChange.OriginalRemove, "B1")));

            // B1's group is gone and B3 was not resent, so only B2's new group is left, holding
            // B1.
            Assert.Equal(1, groups.Count);
            Assert.Null(groups.GetGroup(EntryStoreID.GetKey("B1", STORE)));
            Assert.Equal(new[] { "B1" }, Duplicates(groups.GetGroup(EntryStoreID.GetKey("B2", STORE))));
        }

        [Fact]
        public void DuplicateRemove_RemovesOnlyThatDuplicate()
        {
            var groups = new CFoundGroups();
            Update(groups,
                Change(ESearchBuildChange.OriginalAdd, "C1"),
                Change(ESearchBuildChange.DuplicateAdd, "C1", "C2", 0),
                Change(ESearchBuildChange.DuplicateAdd, "C1", "C3", 1));

            Assert.True(Update(groups, Change(ESearchBuildChange.DuplicateRemove, "C1", "C2")));

            // After the removal only one group exists, so index 0 is C1's group.
            Assert.Equal(new[] { "C3" }, Duplicates(groups[0]));
        }

        [Fact]
        public void DuplicateAdd_WithoutItsGroup_FailsTheUpdate()
        {
            var groups = new CFoundGroups();

            // The duplicate's original D1 has no group here, so Update returns false.
            Assert.False(Update(groups, Change(ESearchBuildChange.DuplicateAdd, "D1", "D2", 0)));
            // The failed update creates no group for D1 either.
            Assert.Equal(0, groups.Count);
        }
    }
}
