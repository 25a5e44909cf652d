using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DuplicateRemover;
using Microsoft.Win32;
using Redemption;
using Xunit;

namespace DRWizard.Tests
{
    /// <summary>
    /// The duplicate search through CCompareLib and the CompareLib stand-in, the similar-contact
    /// check, and the actions the licence check guards, on a store the test made.
    /// </summary>
    public class DuplicateTests
    {
        private const string EMAIL = TestStore.GUID_ADDRESS + "/0x8083:001F=";
        private const string DL_MEMBER = TestStore.GUID_ADDRESS + "/0x8055:101F=";

        private static void Contact(TestStore store, string sFile, string sFirst, string sLast, string sEmail, string sCreated, params string[] extra)
        {
            var lines = new System.Collections.Generic.List<string> { "0x001A001F=IPM.Contact", "0x3A06001F=" + sFirst, "0x3A11001F=" + sLast,
                "0x3001001F=" + sFirst + " " + sLast, EMAIL + sEmail, "0x3A08001F=555-1000", "0x30070040=" + sCreated, "0x30080040=" + sCreated };
            lines.AddRange(extra);
            store.Item("Contacts", sFile, lines.ToArray());
        }

        private static EWizardMode s_nOldMode;

        /// <summary>Starts the component and sets Wizard.fp on the store's Contacts as RunWizardEx does.</summary>
        private static IDRWizard Start(TestStore store, EWizardMode nMode)
        {
            IDRWizard w = store.Start();
            s_nOldMode = Wizard.fp.nMode;
            RDOSession session = Globals.Sessions.AddinSession;
            Wizard.fp.RdoSession = session;
            Wizard.fp.Bases = Globals.Sessions.GetBases(session.ProfileName, true);
            Wizard.fp.nMode = nMode;
            Wizard.fp.oFolder = session.GetDefaultFolder(rdoDefaultFolders.olFolderContacts);
            Wizard.fp.Progress_iSearch = 1;
            Wizard.fp.Progress_bCancelling = false;
            Wizard.fp.Debug_bLeaveDuplicates = false;
            Wizard.fp.Debug_bDontSkipDimissed = false;
            return w;
        }

        private static void Stop(IDRWizard w)
        {
            Wizard._RunWizard_Done();
            Wizard.fp.nMode = s_nOldMode;
            w.Done();
        }

        /// <summary>As the welcome page and the progress page: the folder's profile, DR.Init, DR.Search.</summary>
        private static void Search(EProfileOriginalDefinition? eOriginal = null)
        {
            CProfile oProfile = Globals.ProfileTemplates.CreateFolderProfile(Wizard.fp.oFolder);
            if (eOriginal.HasValue)
                oProfile.OriginalDefinition = eOriginal.Value;
            Assert.True(Wizard.DR.Init(oProfile));
            Assert.True(Wizard.DR.Search(new TestStore.Progress()));
        }

        private static RDOMail Open(string sFile, string sFolder = "Contacts", string sStore = "Personal")
        {
            return Wizard.fp.RdoSession.GetMessageFromID(TestStore.Id(sStore + "/" + sFolder + "/" + sFile + ".item"), TestStore.Id(sStore), Missing.Value);
        }

        /// <summary>
        /// Through the compare library: two identical contacts and one other give one group
        /// of two. With Oldest the search adds the newest first (sorted by CreationTime
        /// descending), so the library itself must make the older one the original.
        /// </summary>
        [Fact]
        public void Search_IdenticalPair_OneGroup_OriginalByDefinition()
        {
            using (var store = new TestStore())
            {
                store.Folder("Contacts", "olContactItem", "olFolderContacts");
                Contact(store, "ann-old", "Ann", "Lee", "ann@example.org", "2020-01-01 10:00:00");
                Contact(store, "ann-new", "Ann", "Lee", "ann@example.org", "2023-05-01 10:00:00");
                Contact(store, "bob", "Bob", "Stone", "bob@example.org", "2021-01-01 10:00:00");
                IDRWizard w = Start(store, EWizardMode.Normal);
                try
                {
                    Search(EProfileOriginalDefinition.Oldest);

                    Assert.Equal(1, Wizard.fp.oFoundGroups.Count);
                    CFoundGroup group = Wizard.fp.oFoundGroups[0];
                    Assert.Equal(TestStore.Id("Personal/Contacts/ann-old.item"), group.Original.EntryID);
                    Assert.Equal(1, group.Duplicates.Count);
                    Assert.Equal(TestStore.Id("Personal/Contacts/ann-new.item"), group.Duplicates[0].EntryID);
                    Assert.Equal(1, Wizard.fp.Stats.Originals);
                    Assert.Equal(1, Wizard.fp.Stats.Duplicates);

                    // LastModified picks the newer one.
                    Search(EProfileOriginalDefinition.LastModified);
                    Assert.Equal(TestStore.Id("Personal/Contacts/ann-new.item"), Wizard.fp.oFoundGroups[0].Original.EntryID);
                }
                finally
                {
                    Stop(w);
                }
            }
        }

        /// <summary>
        /// The similar-contact check of the compare library. The same name is a strict
        /// pair with its reason, another name with the same phone a similar one, another person
        /// with other e-mail and phone is not similar.
        /// </summary>
        [Fact]
        public void SimilarSearch_SimilarPairHasReason_OtherIsNotSimilar()
        {
            using (var store = new TestStore())
            {
                store.Folder("Contacts", "olContactItem", "olFolderContacts");
                Contact(store, "ann", "Ann", "Lee", "ann@example.org", "2020-01-01 10:00:00");
                Contact(store, "ann2", "Ann", "Lee", "ann@example.org", "2021-01-01 10:00:00", "0x3A1C001F=555-2000");
                Contact(store, "annie", "Annie", "Brook", "annie@example.org", "2021-01-01 10:00:00");
                Contact(store, "bob", "Bob", "Stone", "bob@example.org", "2021-01-01 10:00:00", "0x3A08001F=555-9999");
                IDRWizard w = Start(store, EWizardMode.SimilarContacts);
                try
                {
                    CCompareLib lib = Globals.CompareLib;
                    Assert.True(lib.SimilarSearch_Create(Wizard.fp.RdoSession, Wizard.fp.oFolder.StoreID, ESimilarSearchFlags.ssfCountAllFilledPropsIfStrict));
                    int nFilled;
                    Assert.True(lib.SimilarSearch_SetSearchByItem((RDOContactItem)Open("ann"), out nFilled));
                    Assert.True(nFilled > 0);

                    ESimilarType eType;
                    string sReasonLog, sReasonFields;
                    Assert.True(lib.SimilarSearch_CheckItem((RDOContactItem)Open("ann2"), out eType, out nFilled, out sReasonLog, out sReasonFields));
                    Assert.Equal(ESimilarType.Strict, eType);
                    Assert.False(string.IsNullOrEmpty(sReasonFields));

                    // another name, the same phone
                    Assert.True(lib.SimilarSearch_CheckItem((RDOContactItem)Open("annie"), out eType, out nFilled, out sReasonLog, out sReasonFields));
                    Assert.Equal(ESimilarType.Similar, eType);
                    Assert.Contains("Phone", sReasonFields);

                    Assert.True(lib.SimilarSearch_CheckItem((RDOContactItem)Open("bob"), out eType, out nFilled, out sReasonLog, out sReasonFields));
                    Assert.Equal(ESimilarType.NotSimilar, eType);
                    lib.SimilarSearch_Delete();
                }
                finally
                {
                    Stop(w);
                }
            }
        }

        /// <summary>
        /// IdenticalDR tells an identical duplicate from one with another value, and
        /// Tools.DeleteItem moves the identical one to the store's Deleted Items, and an item of a
        /// store without Deleted Items to the session's.
        /// </summary>
        [Fact]
        public void DeleteItem_IdenticalDuplicate_GoesToDeletedItems()
        {
            using (var store = new TestStore())
            {
                store.Folder("Contacts", "olContactItem", "olFolderContacts");
                Contact(store, "ann", "Ann", "Lee", "ann@example.org", "2020-01-01 10:00:00");
                Contact(store, "ann-copy", "Ann", "Lee", "ann@example.org", "2020-01-01 10:00:00");
                Contact(store, "ann-more", "Ann", "Lee", "ann@example.org", "2020-01-01 10:00:00", "0x3A1C001F=555-2000");
                string sArchive = Path.Combine(store.ProfileDir, "Archive");
                Directory.CreateDirectory(Path.Combine(sArchive, "Contacts"));
                File.WriteAllText(Path.Combine(sArchive, "store.txt"), "Name=Archive\n");
                File.WriteAllText(Path.Combine(sArchive, "Contacts", "folder.txt"), "Name=Contacts\nType=olContactItem\n");
                File.WriteAllText(Path.Combine(sArchive, "Contacts", "bob.item"), "0x001A001F=IPM.Contact\n0x3A11001F=Stone\n");
                IDRWizard w = Start(store, EWizardMode.Normal);
                try
                {
                    RDOMail oOriginal = Open("ann"), oDuplicate = Open("ann-copy");
                    string sReason = "";
                    Assert.True(IdenticalDR.IsIdenticalItems(oOriginal, oDuplicate, rdoItemType.olContactItem, ref sReason));
                    Assert.False(IdenticalDR.IsIdenticalItems(oOriginal, Open("ann-more"), rdoItemType.olContactItem, ref sReason));
                    Assert.Contains("Mobile", sReason);

                    var di = new Wizard.TDeleteItem();
                    Assert.True(Wizard.Tools.DeleteItem(oDuplicate, Wizard.fp.oFolder.StoreID, di));
                    Assert.False(File.Exists(Path.Combine(store.StoreDir, "Contacts", "ann-copy.item")));
                    Assert.Contains("0x3A11001F=Lee", store.Read("Deleted Items", "ann-copy"));
                    Assert.Equal(2, store.ItemCount("Contacts"));

                    // An item of a store without Deleted Items (same di): moved to the session's.
                    Assert.True(Wizard.Tools.DeleteItem(Open("bob", "Contacts", "Archive"), TestStore.Id("Archive"), di));
                    Assert.False(File.Exists(Path.Combine(sArchive, "Contacts", "bob.item")));
                    Assert.Contains("0x3A11001F=Stone", store.Read("Deleted Items", "bob"));
                }
                finally
                {
                    Stop(w);
                }
            }
        }

        /// <summary>
        /// MergeEx leaves a conflicting pair untouched and names the conflicting field; a
        /// duplicate with nothing new is removed and the original's backup dropped; a duplicate
        /// with one more field is merged into the original (saved with it), the
        /// duplicate goes to Deleted Items and the original's backup stays there too.
        /// </summary>
        [Fact]
        public void MergeEx_MergesMissingField_OrFlagsConflictWithoutWriting()
        {
            using (var store = new TestStore())
            {
                store.Folder("Contacts", "olContactItem", "olFolderContacts");
                Contact(store, "ann", "Ann", "Lee", "ann@example.org", "2020-01-01 10:00:00", "0x3A420040=1980-03-01 00:00:00");
                Contact(store, "ann-other", "Ann", "Lee", "ann@example.org", "2020-01-01 10:00:00", "0x3A420040=1981-07-02 00:00:00");
                Contact(store, "ann-less", "Ann", "Lee", "ann@example.org", "2020-01-01 10:00:00");
                Contact(store, "ann-more", "Ann", "Lee", "ann@example.org", "2020-01-01 10:00:00", "0x3A1C001F=555-2000");
                IDRWizard w = Start(store, EWizardMode.Normal);
                try
                {
                    string sBefore = store.Read("Contacts", "ann");
                    Wizard.EMergeItemsExDuplicateResult eDup;
                    string sKeys;
                    Wizard.EMergeItemsExResult eRes = Merge(false, "ann", "ann-other", out eDup, out sKeys);
                    Assert.Equal(Wizard.EMergeItemsExResult.Conflict, eRes);
                    Assert.Equal("Contact.Birthday", sKeys);
                    Assert.Equal(sBefore, store.Read("Contacts", "ann"));
                    Assert.Equal(4, store.ItemCount("Contacts"));
                    Assert.Equal(0, store.ItemCount("Deleted Items"));

                    // nothing to merge: the duplicate goes, the original's backup is not kept
                    eRes = Merge(false, "ann", "ann-less", out eDup, out sKeys);
                    Assert.Equal(Wizard.EMergeItemsExResult.OriginalUnchanged, eRes);
                    Assert.Equal(Wizard.EMergeItemsExDuplicateResult.Deleted, eDup);
                    Assert.Equal(sBefore, store.Read("Contacts", "ann"));
                    Assert.Equal(1, store.ItemCount("Deleted Items"));

                    eRes = Merge(false, "ann", "ann-more", out eDup, out sKeys);
                    Assert.Equal(Wizard.EMergeItemsExResult.OriginalChanged, eRes);
                    Assert.Equal(Wizard.EMergeItemsExDuplicateResult.Deleted, eDup);
                    Assert.Contains("0x3A1C001F=555-2000", store.Read("Contacts", "ann"));
                    Assert.Equal(2, store.ItemCount("Contacts"));
                    // the duplicate and the kept backup of the original
                    Assert.Equal(3, store.ItemCount("Deleted Items"));
                }
                finally
                {
                    Stop(w);
                }
            }
        }

        /// <summary>MergeEx on one original and one duplicate, then the group's backup decision, as Process_ does.</summary>
        private static Wizard.EMergeItemsExResult Merge(bool bMergeConflicts, string sOriginal, string sDuplicate, out Wizard.EMergeItemsExDuplicateResult eDup, out string sKeys)
        {
            RDOMail oOriginal = Open(sOriginal), oDuplicate = Open(sDuplicate), oBackup = null;
            RDOFolder oBackupFolder = null;
            bool bInBackupFolder = false;
            var di = new Wizard.TDeleteItem();
            Wizard.EMergeItemsExResult eRes = Wizard.Tools.MergeEx(rdoItemType.olContactItem, bMergeConflicts, ref oOriginal, ref oDuplicate,
                oOriginal.EntryID, Wizard.fp.oFolder.StoreID, oDuplicate.EntryID, Wizard.fp.oFolder.StoreID, true, di,
                ref oBackupFolder, ref oBackup, ref bInBackupFolder, out eDup, out sKeys);
            Wizard.Tools.DeleteBackupedOriginal(ref oBackup, Wizard.fp.oFolder.StoreID, di, bMergeConflicts,
                eRes == Wizard.EMergeItemsExResult.OriginalChanged, eDup == Wizard.EMergeItemsExDuplicateResult.Deleted, bInBackupFolder);
            return eRes;
        }

        /// <summary>
        /// In MergeConflicts mode the merged duplicate and the original's backup go to
        /// \Duplicate Issues\Backup\Contacts (a contacts folder), and an identical duplicate is
        /// moved there by DeleteItem2BackupFolderOrDI; nothing goes to Deleted Items, unless the
        /// run is on the backup folder itself.
        /// </summary>
        [Fact]
        public void MergeConflicts_MovesDuplicatesToBackupFolder()
        {
            using (var store = new TestStore())
            {
                store.Folder("Contacts", "olContactItem", "olFolderContacts");
                const string BORN = "0x3A420040=1980-03-01 00:00:00";
                Contact(store, "ann", "Ann", "Lee", "ann@example.org", "2020-01-01 10:00:00", "0x3A16001F=Alpha", BORN);
                Contact(store, "ann-other", "Ann", "Lee", "ann@example.org", "2020-01-01 10:00:00", "0x3A16001F=Beta");
                Contact(store, "ann-copy", "Ann", "Lee", "ann@example.org", "2020-01-01 10:00:00", "0x3A16001F=Alpha", BORN);
                Contact(store, "ann-born", "Ann", "Lee", "ann@example.org", "2020-01-01 10:00:00", "0x3A420040=1981-07-02 00:00:00");
                IDRWizard w = Start(store, EWizardMode.MergeConflicts);
                try
                {
                    string sBackupDir = Path.Combine(store.StoreDir, "Duplicate Issues", "Backup", "Contacts");
                    Wizard.EMergeItemsExDuplicateResult eDup;
                    string sKeys;
                    // a conflict that is not merged: both stay, the original's backup is not kept
                    Assert.Equal(Wizard.EMergeItemsExResult.Conflict, Merge(true, "ann", "ann-born", out eDup, out sKeys));
                    Assert.Empty(Directory.GetFiles(sBackupDir, "*.item"));
                    Assert.Equal(0, store.ItemCount("Deleted Items"));
                    File.Delete(Path.Combine(store.StoreDir, "Contacts", "ann-born.item"));

                    Assert.Equal(Wizard.EMergeItemsExResult.OriginalChanged, Merge(true, "ann", "ann-other", out eDup, out sKeys));
                    Assert.Equal(Wizard.EMergeItemsExDuplicateResult.Deleted, eDup);
                    Assert.Contains("Type=" + (int)rdoItemType.olContactItem + "\n", File.ReadAllText(Path.Combine(sBackupDir, "folder.txt")));
                    // the moved duplicate and the original's backup
                    Assert.Equal(2, Directory.GetFiles(sBackupDir, "*.item").Length);

                    RDOFolder oBackupFolder = null;
                    Assert.True(Wizard.Tools.DeleteItem2BackupFolderOrDI(Open("ann-copy"), ref oBackupFolder, Wizard.fp.oFolder.StoreID, new Wizard.TDeleteItem()));
                    Assert.Equal(3, Directory.GetFiles(sBackupDir, "*.item").Length);
                    Assert.Equal(1, store.ItemCount("Contacts"));
                    Assert.Equal(0, store.ItemCount("Deleted Items"));

                    // Run on the backup folder itself: a plain delete to Deleted Items.
                    Wizard.fp.oFolder = oBackupFolder;
                    oBackupFolder = null;
                    string sBackupPath = @"Duplicate Issues/Backup/Contacts";
                    Assert.True(Wizard.Tools.DeleteItem2BackupFolderOrDI(Open("ann-copy", sBackupPath), ref oBackupFolder, Wizard.fp.oFolder.StoreID, new Wizard.TDeleteItem()));
                    Assert.Equal(2, Directory.GetFiles(sBackupDir, "*.item").Length);
                    Assert.Equal(1, store.ItemCount("Deleted Items"));
                }
                finally
                {
                    Stop(w);
                }
            }
        }

        /// <summary>
        /// The search finds the repeated members of a distribution list (case-insensitive
        /// addresses), and DL_KillDuplicates removes them, keeps the first ones, and leaves a
        /// backup of the list in Deleted Items.
        /// </summary>
        [Fact]
        public void DistList_RepeatedMembersFound_AndRemoved()
        {
            using (var store = new TestStore())
            {
                store.Folder("Contacts", "olContactItem", "olFolderContacts");
                store.Item("Contacts", "team", "0x001A001F=IPM.DistList", "0x0037001F=Team", TestStore.GUID_ADDRESS + "/0x8053:001F=Team",
                    DL_MEMBER + "Ann <ann@example.org>", DL_MEMBER + "Bob <bob@example.org>", DL_MEMBER + "Ann L <ANN@example.org>",
                    DL_MEMBER + "Bob <bob@example.org>");
                IDRWizard w = Start(store, EWizardMode.Normal);
                try
                {
                    Search();
                    Assert.Equal(1, Wizard.fp.oFoundDLs.Count);
                    CFoundDL oFoundDL = Wizard.fp.oFoundDLs.Item(0);
                    Assert.Equal(new[] { 3, 4 }, new[] { oFoundDL.MemberDups.Item(0).Index, oFoundDL.MemberDups.Item(1).Index });
                    Assert.Equal(2, Wizard.fp.StatsDL_cMembersDuplicates);

                    KillDLDuplicates(oFoundDL);

                    Assert.True(oFoundDL.Processed);
                    string sList = store.Read("Contacts", "team");
                    Assert.Contains("Ann <ann@example.org>", sList);
                    Assert.Contains("Bob <bob@example.org>", sList);
                    Assert.DoesNotContain("ANN@", sList);
                    Assert.Equal(2, sList.Split(new[] { "0x8055" }, StringSplitOptions.None).Length - 1);
                    Assert.Equal(1, store.ItemCount("Deleted Items"));
                }
                finally
                {
                    Stop(w);
                }
            }
        }

        /// <summary>
        /// A list changed since the search is checked again; when nothing repeats any
        /// more it is left untouched, without a backup.
        /// </summary>
        [Fact]
        public void DistList_ChangedSinceSearch_NoRepeatsLeft_Untouched()
        {
            using (var store = new TestStore())
            {
                store.Folder("Contacts", "olContactItem", "olFolderContacts");
                store.Item("Contacts", "team", "0x001A001F=IPM.DistList", "0x30080040=2020-01-01 10:00:00",
                    DL_MEMBER + "Ann <ann@example.org>", DL_MEMBER + "Ann <ann@example.org>");
                IDRWizard w = Start(store, EWizardMode.Normal);
                try
                {
                    Search();
                    CFoundDL oFoundDL = Wizard.fp.oFoundDLs.Item(0);
                    store.Item("Contacts", "team", "0x001A001F=IPM.DistList", "0x30080040=2021-01-01 10:00:00",
                        DL_MEMBER + "Ann <ann@example.org>", DL_MEMBER + "Bob <bob@example.org>");
                    string sBefore = store.Read("Contacts", "team");

                    KillDLDuplicates(oFoundDL);

                    Assert.Equal(0, oFoundDL.MemberDups.Count);
                    Assert.Equal(0, Wizard.fp.StatsDL_cMembersDuplicates);
                    Assert.Equal(sBefore, store.Read("Contacts", "team"));
                    Assert.Equal(0, store.ItemCount("Deleted Items"));
                }
                finally
                {
                    Stop(w);
                }
            }
        }

        /// <summary>DL_KillDuplicates, which Process_ calls behind the licence check.</summary>
        private static void KillDLDuplicates(CFoundDL oFoundDL)
        {
            typeof(Wizard.DR).GetMethod("DL_KillDuplicates", BindingFlags.NonPublic | BindingFlags.Static, null,
                new[] { typeof(IWizardProgress), typeof(CFoundDL), typeof(Wizard.TDeleteItem) }, null)
                .Invoke(null, new object[] { new TestStore.Progress(), oFoundDL, new Wizard.TDeleteItem() });
        }

        /// <summary>
        /// On an Exchange ActiveSync store (Outlook 16) the backup folder of
        /// "Contacts (This computer only)" is named "Contacts".
        /// </summary>
        [Fact]
        public void GetBackupFolder_EasStore_DropsThisComputerOnly()
        {
            using (var store = new TestStore())
            {
                File.WriteAllText(Path.Combine(store.StoreDir, "store.txt"), "Name=Personal\nDefault=1\nKind=skEAS\n");
                store.Folder("Contacts (This computer only)", "olContactItem", "olFolderContacts");
                IDRWizard w = Start(store, EWizardMode.MergeConflicts);
                try
                {
                    RDOFolder oBackupFolder = Wizard.Tools.GetBackupFolder(Wizard.fp.oFolder);
                    Assert.Equal("Contacts", oBackupFolder.Name);
                    Assert.True(Directory.Exists(Path.Combine(store.StoreDir, "Duplicate Issues", "Backup", "Contacts")));
                }
                finally
                {
                    Stop(w);
                }
            }
        }

        /// <summary>
        /// A group the user dismissed is loaded back as dismissed by the next search
        /// (counted apart from the open ones); once one of its items changes it is open again.
        /// </summary>
        [Fact]
        public void DismissedGroup_SkippedByNextSearch_UntilAnItemChanges()
        {
            using (var store = new TestStore())
            {
                store.Folder("Contacts", "olContactItem", "olFolderContacts");
                Contact(store, "ann", "Ann", "Lee", "ann@example.org", "2020-01-01 10:00:00");
                Contact(store, "ann-copy", "Ann", "Lee", "ann@example.org", "2021-01-01 10:00:00");
                IDRWizard w = Start(store, EWizardMode.Normal);
                try
                {
                    Search();
                    Assert.True(Wizard.fp.oFoundGroups[0].DismissGroup());

                    Search();
                    Assert.True(Wizard.fp.oFoundGroups[0].Original.IsDismissed);
                    Assert.Equal(EFoundItemResult.Dismissed, Wizard.fp.oFoundGroups[0].Duplicates[0].Result);
                    Assert.Equal(0, Wizard.fp.Stats.Originals);
                    Assert.Equal(1, Wizard.fp.Stats.OriginalsDismissed);
                    Assert.Equal(1, Wizard.fp.Stats.DuplicatesDismissed);

                    Contact(store, "ann-copy", "Ann", "Lee", "ann@example.org", "2022-01-01 10:00:00");
                    Search();
                    Assert.False(Wizard.fp.oFoundGroups[0].Original.IsDismissed);
                    Assert.Equal(1, Wizard.fp.Stats.Originals);
                }
                finally
                {
                    Registry.CurrentUser.DeleteSubKeyTree(Globals.Options.RegPath + @"\DismissedGroups\" + Globals.Sessions.AddinSession.ProfileName, false);
                    Stop(w);
                }
            }
        }
    }
}
