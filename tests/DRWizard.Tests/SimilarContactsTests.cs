using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DuplicateRemover;
using Redemption;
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

        #region Store and wizard helpers

        private const string MODIFIED = "2024-01-01 10:00:00";

        private static TestStore MillerStore(params string[] asExtra)
        {
            var store = new TestStore();
            store.Folder("Contacts", "olContactItem", "olFolderContacts");
            // Similar, not strict: other first names, the same phone.
            store.Contact("robert", "Robert", "Miller", "", "555 0101", MODIFIED);
            store.Contact("bob", "Bob", "Miller", "bob@miller.example", "555-0101", MODIFIED);
            foreach (string s in asExtra)
                store.Contact(s.ToLowerInvariant(), s, "Smith", s.ToLowerInvariant() + "@smith.example", "", MODIFIED);
            return store;
        }

        /// <summary>
        /// What a run showed, in order: "welcome", "question", "merge:Name,Name" (original first),
        /// "finish", "skipped-question", "msgbox:caption".
        /// </summary>
        private sealed class Run
        {
            public readonly List<string> Seen = new List<string>();
            public DialogResult StageAnswer = DialogResult.Yes;
            public bool ClickMerge;
            public int Skips;
            public int StoreItemsAtMerge = -1;
        }

        /// <summary>
        /// Shows the wizard through IDRWizard as the host does and plays the user from a timer:
        /// Next on welcome, the given answer to the stage question, Merge, Skip and Close on the
        /// merge form, Close on finish once its questions are answered ("No") and on message boxes.
        /// Returns when no wizard is left.
        /// </summary>
        private static Run Show(IDRWizard w, EWizardMode eMode, string sEntryID, string sStoreID, Run run, Func<int> cStoreItems = null)
        {
            var done = new HashSet<object>();
            var answers = new Dictionary<Form, DialogResult>();
            DateTime dtEnd = DateTime.Now.AddSeconds(30);
            var tmr = new Timer { Interval = 50 };
            tmr.Tick += delegate
            {
                foreach (Form frm in Application.OpenForms.Cast<Form>().ToArray())
                {
                    var wiz = frm as FormWizard;
                    string sKey = wiz != null && wiz.CurrentPage != null ? wiz.CurrentPage.Key : null;
                    if (DateTime.Now > dtEnd)
                        frm.Close();
                    else if (sKey == "welcome")
                    {
                        // Clicked until the page changes: a click before the button shows does nothing.
                        if (done.Add(wiz.GetHashCode() + sKey))
                            run.Seen.Add("welcome");
                        ((Button)wiz.GetWizardButton(EWizardButton.wbNext)).PerformClick();
                    }
                    else if (sKey == "finish")
                    {
                        // Closed on a later tick, after the questions finish asks once it shows.
                        if (done.Add(wiz.GetHashCode() + sKey))
                            run.Seen.Add("finish");
                        else if (!Application.OpenForms.OfType<FormMsgbox>().Any())
                            wiz.Close();
                    }
                    else if (frm.Name == "FormMergeSimilars")
                    {
                        // Disabled while its progress runs, and the list is then being searched.
                        PreviewContactList lst = Wizard.fp.sc.oFoundSimilars;
                        if (!frm.Enabled || lst == null || lst.Count < 2)
                            continue;
                        var names = new List<string> { lst[lst.OriginalIndex].FullName };
                        for (int i = 0; i < lst.Count; i++)
                            if (i != lst.OriginalIndex)
                                names.Add(lst[i].FullName);
                        string sGroup = "merge:" + string.Join(",", names);
                        if (!done.Add(frm.GetHashCode() + sGroup))
                            continue;
                        run.Seen.Add(sGroup);
                        if (run.ClickMerge)
                        {
                            foreach (ListViewItem lvi in ((ListView)frm.Controls.Find("lvContacts", true)[0]).Items)
                                lvi.Checked = true;
                            ((Button)frm.Controls.Find("btnMerge", true)[0]).PerformClick();
                            run.StoreItemsAtMerge = cStoreItems();
                        }
                        // Posted, so the search's own dialogs come up outside this tick.
                        if (run.Skips-- > 0)
                            frm.BeginInvoke(new MethodInvoker(((Button)frm.Controls.Find("btnSkip", true)[0]).PerformClick));
                        else
                            frm.Close();
                    }
                    else if (frm is FormMsgbox)
                    {
                        // The stage question, or after finish its question about skipped groups;
                        // answered on every tick, as an answer before the dialog runs is dropped.
                        if (!answers.ContainsKey(frm))
                        {
                            bool bFollowUp = run.Seen.Contains("finish");
                            run.Seen.Add(bFollowUp ? "skipped-question" : "question");
                            answers[frm] = bFollowUp ? DialogResult.No : run.StageAnswer;
                        }
                        frm.DialogResult = answers[frm];
                    }
                    else if (frm.GetType().Name == "MessageBoxForm" && done.Add(frm))
                    {
                        run.Seen.Add("msgbox:" + frm.Text);
                        frm.Close();
                    }
                }
            };
            tmr.Start();
            try
            {
                w.Show((DRWizardMode)eMode, sEntryID, sStoreID);
                while (w.IsShowing(false) && DateTime.Now < dtEnd.AddSeconds(5))
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
                Assert.False(w.IsShowing(false), "the wizard did not end: " + string.Join("|", run.Seen));
            }
            finally
            {
                tmr.Stop();
                tmr.Dispose();
                foreach (Form frm in Application.OpenForms.Cast<Form>().ToArray())
                    if (frm is FormWizard || frm.Name == "FormMergeSimilars")
                        frm.Close();
            }
            return run;
        }

        #endregion

        /// <summary>
        /// A folder-wide run finds no strict group, so it asks whether to take
        /// the suggested stage; "Yes" finds Robert and Bob (a shared phone) and hands over to the
        /// merge form instead of finish. Merge there is free mode: the limits, no change to the
        /// store. Closing the form goes on to finish, which ends the run.
        /// </summary>
        [Fact]
        public void SimilarContacts_SuggestedStage_OpensMergeForm_ThenFinish()
        {
            using (var store = MillerStore("Alice"))
            {
                IDRWizard w = store.Start();
                try
                {
                    Run run = Show(w, EWizardMode.SimilarContacts, TestStore.Id("Personal/Contacts"), TestStore.Id("Personal"),
                        new Run { StageAnswer = DialogResult.Yes, ClickMerge = true }, () => store.ItemCount("Contacts"));

                    Assert.Equal(new[] { "welcome", "question", "merge:Bob Miller,Robert Miller", "finish", "skipped-question" }, run.Seen);
                    Assert.Equal(3, run.StoreItemsAtMerge);
                    Assert.False(Directory.Exists(Path.Combine(store.StoreDir, "Duplicate Issues")));
                    Assert.Null(Wizard.fp.sc.oFoundSimilars);
                }
                finally
                {
                    w.Done();
                }
            }
        }

        /// <summary>
        /// ToNextStage: when the strict stage saw similar contacts the suggested stage is
        /// offered and "No" ends the run at finish; when it saw none the question is not asked.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SimilarContacts_NoSuggestedStage_EndsAtFinish(bool bSimilarPair)
        {
            using (var store = bSimilarPair ? MillerStore() : MillerStore("Alice"))
            {
                if (!bSimilarPair)
                    File.Delete(Path.Combine(store.StoreDir, "Contacts", "bob.item"));
                IDRWizard w = store.Start();
                try
                {
                    Run run = Show(w, EWizardMode.SimilarContacts, TestStore.Id("Personal/Contacts"), TestStore.Id("Personal"),
                        new Run { StageAnswer = DialogResult.No });

                    Assert.Equal(bSimilarPair ? new[] { "welcome", "question", "finish" } : new[] { "welcome", "finish" }, run.Seen);
                    Assert.Equal(0, Wizard.fp.StatsSC_cFound);
                }
                finally
                {
                    w.Done();
                }
            }
        }

        /// <summary>
        /// SearchNext: Skip on the merge form searches on from the cache. The second
        /// Robert finds the shown group again, which is passed over; the strict stage then ends,
        /// having seen Bob's shared phone, so the suggested stage is offered. "Yes" shows Bob with
        /// Robert, then both Roberts with Bob. Closing leaves skipped groups, which finish asks about.
        /// </summary>
        [Fact]
        public void SimilarContacts_Skip_PassesOverSameGroup_ThenOffersSuggestedStage()
        {
            using (var store = new TestStore())
            {
                store.Folder("Contacts", "olContactItem", "olFolderContacts");
                store.Contact("robert1", "Robert", "Miller", "", "555 0101", MODIFIED);
                store.Contact("robert2", "Robert", "Miller", "", "", MODIFIED);
                store.Contact("bob", "Bob", "Miller", "", "555 0101", MODIFIED);
                IDRWizard w = store.Start();
                try
                {
                    Run run = Show(w, EWizardMode.SimilarContacts, TestStore.Id("Personal/Contacts"), TestStore.Id("Personal"), new Run { Skips = 3 });

                    Assert.Equal(new[] { "welcome", "merge:Robert Miller,Robert Miller", "question", "merge:Bob Miller,Robert Miller",
                        "merge:Robert Miller,Robert Miller,Bob Miller", "finish", "skipped-question" }, run.Seen);
                    Assert.Equal(3, store.ItemCount("Contacts"));
                }
                finally
                {
                    w.Done();
                }
            }
        }

        /// <summary>
        /// The run for one contact starts at progress, finds its similar contact and opens
        /// the merge form with the selected contact as the original, though the other is fuller;
        /// a contact with no similar one gets the message box and the run ends.
        /// </summary>
        [Fact]
        public void SimilarContactsSel_SelectedStaysOriginal_OrNoneFound()
        {
            using (var store = MillerStore("Alice"))
            {
                IDRWizard w = store.Start();
                try
                {
                    Run run = Show(w, EWizardMode.SimilarContactsSel, TestStore.Id("Personal/Contacts/robert.item"), TestStore.Id("Personal"), new Run());
                    Assert.Equal(new[] { "merge:Robert Miller,Bob Miller" }, run.Seen);

                    run = Show(w, EWizardMode.SimilarContactsSel, TestStore.Id("Personal/Contacts/alice.item"), TestStore.Id("Personal"), new Run());
                    Assert.Equal(new[] { "msgbox:" + Globals.Lang["LID_TITLE"] }, run.Seen);
                    Assert.Equal(3, store.ItemCount("Contacts"));
                }
                finally
                {
                    w.Done();
                }
            }
        }

        /// <summary>
        /// Behind SC.Kill's licence check: the merge of a group as SC.Kill does it,
        /// MergeEx per duplicate with one TSimilarContactsMergeOptions. The original's empty
        /// fields are filled; since its first name was empty at the start, the later "Christopher"
        /// replaces the "Chris" the first merge set instead of conflicting. The duplicates and the
        /// original's backup go to \Duplicate Issues\Backup\Contacts.
        /// </summary>
        [Fact]
        public void MergeSimilars_FillsOriginal_MovesDuplicatesToBackupFolder()
        {
            using (var store = new TestStore())
            {
                store.Folder("Contacts", "olContactItem", "olFolderContacts");
                store.Item("Contacts", "miller", "0x001A001F=IPM.Contact", "0x3A11001F=Miller", "0x3001001F=Miller", "0x3A08001F=555 0101");
                store.Contact("chris", "Chris", "Miller", "chris@miller.example", "555 0101", MODIFIED);
                store.Item("Contacts", "christopher", "0x001A001F=IPM.Contact", "0x3A06001F=Christopher", "0x3A11001F=Miller",
                    "0x3001001F=Christopher Miller", "0x3A16001F=Acme");
                IDRWizard w = store.Start();
                RDOSession session = Globals.Sessions.AddinSession;
                try
                {
                    Wizard.fp.RdoSession = session;
                    Wizard.fp.oFolder = session.GetDefaultFolder(rdoDefaultFolders.olFolderContacts);

                    string sStoreID = TestStore.Id("Personal"), sOriginalID = TestStore.Id("Personal/Contacts/miller.item");
                    var di = new Wizard.TDeleteItem();
                    var options = new TSimilarContactsMergeOptions();
                    RDOFolder oBackupFolder = null;
                    RDOMail oBackup = null, oOriginal = session.GetMessageFromID(sOriginalID, sStoreID);
                    bool bInBackupFolder = false;
                    foreach (string sDuplicate in new[] { "chris", "christopher" })
                    {
                        string sDuplicateID = TestStore.Id("Personal/Contacts/" + sDuplicate + ".item");
                        RDOMail oDuplicate = session.GetMessageFromID(sDuplicateID, sStoreID);
                        Wizard.EMergeItemsExDuplicateResult eDuplicate;
                        string sConflicts;
                        Assert.Equal(Wizard.EMergeItemsExResult.OriginalChanged, Wizard.Tools.MergeEx(rdoItemType.olContactItem, true,
                            ref oOriginal, ref oDuplicate, sOriginalID, sStoreID, sDuplicateID, sStoreID, true, di,
                            ref oBackupFolder, ref oBackup, ref bInBackupFolder, out eDuplicate, out sConflicts, options));
                        Assert.Equal(Wizard.EMergeItemsExDuplicateResult.Deleted, eDuplicate);
                    }
                    Wizard.Tools.DeleteBackupedOriginal(ref oBackup, sStoreID, di, true, true, true, bInBackupFolder);

                    string sOriginal = store.Read("Contacts", "miller");
                    Assert.Contains("0x3A06001F=Christopher", sOriginal);
                    Assert.Contains("chris@miller.example", sOriginal);
                    Assert.Contains("0x3A16001F=Acme", sOriginal);
                    Assert.Equal(1, store.ItemCount("Contacts"));
                    Assert.Equal(3, store.ItemCount(Path.Combine("Duplicate Issues", "Backup", "Contacts")));
                    Assert.Equal(0, store.ItemCount("Deleted Items"));
                }
                finally
                {
                    Wizard.fp.oFolder = null;
                    Wizard.fp.RdoSession = null;
                    w.Done();
                }
            }
        }

        /// <summary>
        /// A contact loaded from the store draws as a card (photo frame and text) and has
        /// visible data; an empty one has none. In a short view the render reserves a scroll bar,
        /// its lines outnumbering the visible ones; in a tall one it needs none.
        /// </summary>
        [Fact]
        public void PreviewContactRender_DrawsLoadedContact_WithScrollWhenShort()
        {
            using (var store = MillerStore())
            {
                store.Item("Contacts", "full", "0x001A001F=IPM.Contact", "0x3A06001F=Ann", "0x3A11001F=Lee", "0x3001001F=Ann Lee",
                    "0x3A16001F=Acme", "0x3A17001F=Engineer", "0x3A18001F=Research", "0x3A08001F=555 0101", "0x3A1C001F=555 0102",
                    "0x3A09001F=555 0103", TestStore.GUID_ADDRESS + "/0x8083:001F=ann@lee.example");
                IDRWizard w = store.Start();
                try
                {
                    var c = new PreviewContact("", "", false);
                    Assert.True(c.LoadProps((RDOContactItem)Globals.Sessions.AddinSession.GetMessageFromID(TestStore.Id("Personal/Contacts/full.item"), TestStore.Id("Personal")), TestStore.Id("Personal")));
                    Assert.True(PreviewContactRender.HasVisibleData(c, false));
                    Assert.False(PreviewContactRender.HasVisibleData(new PreviewContact("", "", false), false));

                    var render = new PreviewContactRender();
                    Rectangle rcScroll = new Rectangle();
                    int nAll = 0, nVisible = 0;
                    using (var bmp = new Bitmap(320, 400))
                    using (Graphics g = Graphics.FromImage(bmp))
                    using (var fnt = new Font(FontFamily.GenericSansSerif, 9f))
                    {
                        g.Clear(Color.White);
                        render.Init(g, new Size(320, 400), fnt, Color.Black, Color.Gray, c, true, false, false);
                        Size sz = render.GetVirtualSize();
                        Assert.InRange(sz.Height, 8 * render.TextLineHeight, 400);
                        Assert.False(render.GetVScrollParams(ref rcScroll, ref nAll, ref nVisible));

                        render.Draw(g, 0, true);
                        int cDark = 0;
                        for (int x = 90; x < 300; x++)
                            for (int y = 2; y < sz.Height; y++)
                                if (bmp.GetPixel(x, y).GetBrightness() < 0.5f)
                                    cDark++;
                        Assert.True(cDark > 100, "no text drawn: " + cDark);

                        render.Init(g, new Size(320, 3 * render.TextLineHeight), fnt, Color.Black, Color.Gray, c, true, false, false);
                        Assert.True(render.GetVScrollParams(ref rcScroll, ref nAll, ref nVisible));
                        Assert.True(nAll > nVisible && rcScroll.Width > 0, nAll + " <= " + nVisible);
                    }
                }
                finally
                {
                    w.Done();
                }
            }
        }
    }
}
