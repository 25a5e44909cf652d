using DuplicateRemover;
using Xunit;

namespace DRWizard.Tests
{
    public class SimilarContactsTests
    {
        private static PreviewContact Contact(string sEntryID, bool bSelected, int cFilled)
        {
            return new PreviewContact(sEntryID, "S", bSelected) { FilledProps = cFilled };
        }

        /// <summary>
        /// Wizard.SC sorts a found group by MergeFilled and makes index 0 the original: the
        /// fullest selected contact, never an unselected one. GetMergeOrderList, which SC.Kill
        /// merges in order, starts with the original, leaves out unticked contacts and keeps the
        /// search-by contact's index.
        /// </summary>
        [Fact]
        public void MergeFilled_FullestSelectedBecomesOriginal_AndMergeOrderSkipsUnselected()
        {
            var lst = new PreviewContactList();
            lst.AddSearchByItem(Contact("searchBy", true, 3));
            lst.AddItem(Contact("similar", false, 12));
            lst.AddItem(Contact("strict", true, 7));

            lst.Sort(PreviewContactList.ESortOrder.MergeFilled);
            lst.OriginalIndex = 0;

            Assert.Equal(new[] { "strict", "searchBy", "similar" }, lst.GetEntries());
            Assert.Equal(1, lst.SearchByIndex);

            PreviewContactList merge = lst.GetMergeOrderList();
            Assert.Equal(new[] { "strict", "searchBy" }, merge.GetEntries());
            Assert.Equal(0, merge.OriginalIndex);
            Assert.Equal(1, merge.SearchByIndex);

            // SimilarContactsSel: the selected contact is made the original before sorting and
            // stays the original, first in the list.
            var lstSel = new PreviewContactList();
            lstSel.AddItem(Contact("strict", true, 7));
            lstSel.AddSearchByItem(Contact("selected", true, 3));
            lstSel.OriginalIndex = lstSel.SearchByIndex;
            lstSel.Sort(PreviewContactList.ESortOrder.MergeFilled);

            Assert.Equal(new[] { "selected", "strict" }, lstSel.GetEntries());
            Assert.Equal(0, lstSel.OriginalIndex);
            Assert.Equal(0, lstSel.SearchByIndex);
        }
    }
}
