using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DuplicateRemover;
using Redemption;
using Xunit;

namespace DRWizard.Tests
{
    /// <summary>
    /// Junk contacts (search, the junk editor, saving edits and deleting) and the contact base
    /// that feeds the editor's auto-complete.
    /// </summary>
    public class JunkContactsTests
    {
        private const string BUSINESS_PHONE = "0x3A08001F", MOBILE_PHONE = "0x3A1C001F", JOB_TITLE = "0x3A17001F", FIRST = "0x3A06001F", LAST = "0x3A11001F";
        private const string EMAIL1 = TestStore.GUID_ADDRESS + "/0x8083:001F", EMAIL2 = TestStore.GUID_ADDRESS + "/0x8093:001F";

        /// <summary>The stand-in's EntryID of an item: hex of "Personal/folder/file.item".</summary>
        private static string Id(string sFolder, string sFile)
        {
            return TestStore.Id("Personal/" + sFolder + "/" + sFile + ".item");
        }

        private static void Contact(TestStore store, string sFile, params string[] props)
        {
            store.Item("Contacts", sFile, new[] { "0x001A001F=IPM.Contact" }.Concat(props).ToArray());
        }

        /// <summary>
        /// Starts the component on a store with one contact of each junk kind and a full contact,
        /// and runs the junk search as the progress page does (JC.Init on welcome, JC.Search).
        /// </summary>
        private static IDRWizard StartAndSearch(TestStore store)
        {
            store.Folder("Contacts", "olContactItem", "olFolderContacts");
            Contact(store, "empty");
            Contact(store, "name", FIRST + "=Ann", LAST + "=Lee");
            Contact(store, "phone", BUSINESS_PHONE + "=555 0100");
            Contact(store, "mail", EMAIL2 + "=info@example.com");
            Contact(store, "title", JOB_TITLE + "=Manager");
            Contact(store, "other", BUSINESS_PHONE + "=555 0101", EMAIL1 + "=sales@example.com");
            Contact(store, "full", FIRST + "=Bob", LAST + "=Stone", BUSINESS_PHONE + "=555 0102", EMAIL1 + "=bob@example.com");
            store.Item("Contacts", "list", "0x001A001F=IPM.DistList", "0x0037001F=Team");
            IDRWizard w = store.Start();

            RDOSession session = Globals.Sessions.AddinSession;
            Wizard.fp.RdoSession = session;
            Wizard.fp.oFolder = session.GetDefaultFolder(rdoDefaultFolders.olFolderContacts);
            Wizard.fp.StatsJC_Found = Wizard.fp.StatsJC_Edited = Wizard.fp.StatsJC_Deleted = 0;
            Wizard.fp.Debug_bLeaveDuplicates = Wizard.fp.Progress_bCancelling = false;
            Assert.True(Wizard.JC.Init());
            Assert.True(Wizard.JC.Search(new TestStore.Progress()));
            return w;
        }

        private static JunkContact Junk(string sFile)
        {
            return Wizard.fp.oFoundJunks.Items.Single(j => j.EntryID == Id("Contacts", sFile));
        }

        private static void Done(IDRWizard w)
        {
            Wizard._RunWizard_Done();
            w.Done();
        }

        /// <summary>
        /// Every contact of the folder is classified; the full contact is no junk. The
        /// phone and e-mail shown are taken from the field that holds them.
        /// </summary>
        [Fact]
        public void JCSearch_ClassifiesEachJunkKind_AndSkipsAFullContact()
        {
            using (var store = new TestStore())
            {
                IDRWizard w = StartAndSearch(store);
                try
                {
                    Assert.Equal(6, Wizard.fp.oFoundJunks.Items.Count);
                    Assert.Equal(6, Wizard.fp.StatsJC_Found);
                    Assert.Equal(EJunkContactType.EmptyJunk, Junk("empty").JunkType);
                    Assert.Equal(EJunkContactType.NameOnly, Junk("name").JunkType);
                    Assert.Equal(EJunkContactType.PhoneOnly, Junk("phone").JunkType);
                    Assert.Equal(EJunkContactType.EmailOnly, Junk("mail").JunkType);
                    Assert.Equal(EJunkContactType.OnlyOneOtherField, Junk("title").JunkType);
                    Assert.Equal(EJunkContactType.OtherPossibleJunk, Junk("other").JunkType);

                    Assert.Equal("555 0100", Junk("phone").Phone);
                    Assert.Equal("LID_PROPC_BUSINESSTELEPHONENUMBER", Junk("phone").PhoneLID);
                    Assert.Equal("info@example.com", Junk("mail").Email);
                    Assert.Equal(2, Junk("mail").EmailIndex);
                    Assert.False(Junk("title").IsEditable());
                }
                finally
                {
                    Done(w);
                }
            }
        }

        private static CtlEditJunks EditorOf(Form frm)
        {
            return (CtlEditJunks)frm.Controls.Find("lvJunks", true).Single();
        }

        /// <summary>
        /// The read-only editor shows the tick column and a summary of all fields. In the
        /// editable one a cell is edited as the user does (click, type, leave), and undone and
        /// redone; ticking that row asks first, ticking an unedited one does not. Next in free mode keeps the ticks
        /// (marked for deletion) and drops the edit.
        /// </summary>
        [Fact]
        public void FormEditJunks_ReadOnlyShowsFields_FreeModeNextKeepsTicksNotEdits()
        {
            using (var store = new TestStore())
            {
                IDRWizard w = store.Start();
                EWizard oldWizard = Wizard.fp.eWizard;
                try
                {
                    Wizard.fp.eWizard = EWizard.FormWizard;
                    Wizard.fp.Bases = Globals.Sessions.GetBases(Globals.Sessions.AddinSession.ProfileName, true);
                    Wizard.fp.Bases.SetCurrentDB(Globals.Sessions.AddinSession.Stores.DefaultStore.EntryID);

                    List<JunkContact> lstRO = JunkContact.Debug_GetDemoList(true);
                    using (var frm = new FormEditJunks(lstRO, true))
                    {
                        frm.Show();
                        Application.DoEvents();
                        CtlEditJunks lv = EditorOf(frm);
                        Assert.Equal(2, lv.Columns.Count);
                        ListViewItem lvi = lv.Items.Cast<ListViewItem>().Single(x => x.Tag == lstRO[7]);
                        Assert.Equal(lstRO[7].Fields(), lvi.SubItems[1].Text);
                        Assert.Contains("Manager", lvi.SubItems[1].Text);
                        frm.Close();
                    }

                    List<JunkContact> lst = JunkContact.Debug_GetDemoList(false);
                    JunkContact name = lst[0], phone = lst[2];
                    using (var frm = new FormEditJunks(lst, false))
                    {
                        frm.Show();
                        Application.DoEvents();
                        CtlEditJunks lv = EditorOf(frm);
                        ListViewItem lviName = lv.Items.Cast<ListViewItem>().Single(x => x.Tag == name);
                        Action<string> edit = sText =>
                        {
                            Rectangle rc = lviName.SubItems[1].Bounds;
                            typeof(Control).GetMethod("OnMouseUp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                                .Invoke(lv, new object[] { new MouseEventArgs(MouseButtons.Left, 1, rc.X + 4, rc.Y + rc.Height / 2, 0) });
                            Assert.True(lv.IsEditing());
                            lv.Controls.Cast<Control>().Single(c => c.Visible).Text = sText;
                            lv.EndEdit();
                        };
                        edit("Johnny");
                        Assert.Equal("Johnny", lviName.SubItems[1].Text);
                        Assert.True(lv.HasEditedChanges());

                        // A new edit after two undos drops both redo steps: two undos then lead
                        // back to the first name, with nothing older to undo.
                        edit("Jo");
                        edit("J");
                        lv.Undo();
                        lv.Undo();
                        edit("Johnny B");
                        lv.Undo();
                        lv.Undo();
                        Assert.Equal("John", lviName.SubItems[1].Text);
                        Assert.False(lv.CanUndo());
                        lv.Redo();
                        lv.Redo();
                        Assert.Equal("Johnny B", lviName.SubItems[1].Text);
                        Assert.False(lv.CanRedo());

                        // Ticking an edited row asks first (answered Yes here); an unedited row is
                        // ticked without asking.
                        int cAsked = 0;
                        using (var tmr = new Timer { Interval = 100 })
                        {
                            tmr.Tick += (o, e) =>
                            {
                                Form dlg = Application.OpenForms.OfType<FormDeleteJunkWarning>().FirstOrDefault();
                                if (dlg != null) { cAsked++; ((Button)dlg.Controls["btnYes"]).PerformClick(); }
                            };
                            tmr.Start();
                            lv.Items.Cast<ListViewItem>().Single(x => x.Tag == phone).Checked = true;
                            Assert.Equal(0, cAsked);
                            lviName.Checked = true;
                            Assert.Equal(1, cAsked);
                            ((Button)frm.GetWizardButton(EWizardButton.wbNext)).PerformClick();
                        }
                        Assert.False(frm.Visible);
                    }
                    Assert.True(phone.Marked4Delete && phone.Marked4DeleteSaved && name.Marked4Delete);
                    Assert.Equal("John", name.FirstName);
                    Assert.DoesNotContain(lst, j => j.IsDirty());
                }
                finally
                {
                    Wizard.fp.eWizard = oldWizard;
                    Done(w);
                }
            }
        }

        /// <summary>
        /// SaveDirty (the editor's save, without a licence check of its own) backs each
        /// edited contact up into Deleted Items, then writes only the edited fields into the slot
        /// they were read from (a new phone goes to the mobile phone); a contact marked for deletion
        /// is not saved, and without a backup nothing is. JC.Kill refuses in free mode; its delete
        /// path, Tools.DeleteItem, moves the marked contact to Deleted Items.
        /// </summary>
        [Fact]
        public void SaveDirty_BacksUpAndWritesEdits_DeleteItemMovesMarkedToDeletedItems()
        {
            using (var store = new TestStore())
            {
                IDRWizard w = StartAndSearch(store);
                try
                {
                    JunkContact phone = Junk("phone"), mail = Junk("mail"), name = Junk("name"), empty = Junk("empty");
                    phone.Phone = "555 0199";
                    name.Phone = "555 0123";
                    phone.FirstName = "Pat";
                    mail.Email = "office@example.com";
                    empty.Marked4Delete = true;
                    empty.FirstName = "Not saved";

                    // Without a Deleted Items folder there is no backup, so nothing is written.
                    Directory.Delete(Path.Combine(store.StoreDir, "Deleted Items"), true);
                    Wizard.JC.SaveDirty(null, Wizard.fp.oFoundJunks.Items);
                    Assert.Contains(BUSINESS_PHONE + "=555 0100", store.Read("Contacts", "phone"));
                    Assert.False(phone.Processed);
                    Assert.Equal(0, Wizard.fp.StatsJC_Edited);

                    store.Folder("Deleted Items", "olMailItem", "olFolderDeletedItems");
                    Wizard.JC.SaveDirty(null, Wizard.fp.oFoundJunks.Items);

                    string sPhone = store.Read("Contacts", "phone"), sMail = store.Read("Contacts", "mail");
                    Assert.Contains(BUSINESS_PHONE + "=555 0199", sPhone);
                    Assert.Contains(FIRST + "=Pat", sPhone);
                    Assert.DoesNotContain(LAST + "=", sPhone);
                    Assert.Contains(EMAIL2 + "=office@example.com", sMail);
                    Assert.DoesNotContain(EMAIL1, sMail);
                    Assert.Contains(MOBILE_PHONE + "=555 0123", store.Read("Contacts", "name"));
                    Assert.DoesNotContain("Not saved", store.Read("Contacts", "empty"));
                    Assert.True(phone.Processed && mail.Processed && name.Processed && !empty.Processed);
                    Assert.Equal(3, Wizard.fp.StatsJC_Edited);

                    string[] backups = Directory.GetFiles(Path.Combine(store.StoreDir, "Deleted Items"), "*.item").Select(File.ReadAllText).ToArray();
                    Assert.Equal(3, backups.Length);
                    Assert.Contains(backups, s => s.Contains(BUSINESS_PHONE + "=555 0100") && !s.Contains("Pat"));
                    Assert.Contains(backups, s => s.Contains(EMAIL2 + "=info@example.com"));

                    // Free mode: Kill changes nothing.
                    Wizard.JC.Kill(new TestStore.Progress());
                    Assert.True(File.Exists(Path.Combine(store.StoreDir, "Contacts", "empty.item")));
                    Assert.False(empty.Processed);

                    var di = new Wizard.TDeleteItem();
                    string sStoreID = Wizard.fp.oFolder.StoreID;
                    var item = Wizard.fp.RdoSession.GetMessageFromID(empty.EntryID, sStoreID, System.Reflection.Missing.Value);
                    Assert.True(Wizard.Tools.DeleteItem(item, sStoreID, di));
                    Assert.False(File.Exists(Path.Combine(store.StoreDir, "Contacts", "empty.item")));
                    Assert.Equal(4, store.ItemCount("Deleted Items"));
                    Assert.Equal(7, store.ItemCount("Contacts"));
                }
                finally
                {
                    Done(w);
                }
            }
        }

        /// <summary>
        /// Sync (its modal progress form closes itself) reads the contacts of every
        /// contact folder and the Inbox senders (both name orders); a forced sync takes a changed
        /// contact again and drops a deleted one. Save and Load give back the contacts, not the
        /// Inbox senders.
        /// </summary>
        [Fact]
        public void ContactBaseSync_ContactsAndInboxSenders_ThenSaveLoadRoundTrip()
        {
            using (var store = new TestStore())
            {
                store.Folder("Contacts", "olContactItem", "olFolderContacts");
                store.Folder("Friends", "olContactItem", "");
                store.Folder("Inbox", "olMailItem", "olFolderInbox");
                store.Contact("ann", "Ann", "Lee", "ann@example.com", "555 0101", "2024-01-01 10:00:00");
                store.Contact("bob", "Bob", "Stone", "bob@example.com", "555 0102", "2024-01-01 10:00:00");
                store.Item("Friends", "carl", "0x001A001F=IPM.Contact", FIRST + "=Carl", "0x3A16001F=Contoso");
                store.Item("Inbox", "m1", "0x001A001F=IPM.Note", "0x0C1A001F=Dana Fox", "0x0065001F=dana@example.org");
                store.Item("Inbox", "m2", "0x001A001F=IPM.Note", "0x0C1A001F=eve@example.org", "0x0065001F=eve@example.org");
                IDRWizard w = store.Start();
                ContactBases bases = Globals.Sessions.GetBases(Globals.Sessions.AddinSession.ProfileName, true);
                try
                {
                    string sStoreID = Globals.Sessions.AddinSession.Stores.DefaultStore.EntryID;
                    bases.SetCurrentDB(sStoreID);
                    // as the junks page starts it: the folder searched first, not forced
                    string sContactsID = Globals.Sessions.AddinSession.GetDefaultFolder(rdoDefaultFolders.olFolderContacts).EntryID;
                    Assert.Equal(DialogResult.OK, bases.db.Sync(sContactsID, false, 0));
                    Assert.Equal(new[] { "Ann", "Bob", "Carl", "Dana", "Fox" }, bases.db.FirstNames().Cast<string>().OrderBy(x => x));
                    Assert.Equal(new[] { "Dana", "Fox", "Lee", "Stone" }, bases.db.LastNames().Cast<string>().OrderBy(x => x));
                    Assert.Equal(new[] { "ann@example.com", "bob@example.com", "dana@example.org", "eve@example.org" }, bases.db.Emails().Cast<string>().OrderBy(x => x));
                    Assert.Equal(new[] { "Contoso" }, bases.db.Companies().Cast<string>());

                    string sFirst = "", sLast = "", sEmail = "", sCompany = "", sPhone = "555 0102";
                    bool bFirst, bLast, bEmail, bCompany, bPhone;
                    Assert.Equal(1, bases.db.Find(ref sFirst, ref sLast, ref sEmail, ref sCompany, ref sPhone, out bFirst, out bLast, out bEmail, out bCompany, out bPhone));
                    Assert.True(bFirst && bEmail);
                    Assert.Equal("Bob", sFirst);
                    Assert.Equal("bob@example.com", sEmail);

                    store.Contact("bob", "Rob", "Stone", "bob@example.com", "555 0102", "2024-02-01 10:00:00");
                    File.Delete(Path.Combine(store.StoreDir, "Friends", "carl.item"));
                    Assert.Equal(DialogResult.OK, bases.db.Sync(null, false, 0)); // not empty, not forced: kept as it was
                    Assert.Contains("Carl", bases.db.FirstNames().Cast<string>());
                    bases.db.Sync(null, true, 0);
                    Assert.Equal(new[] { "Ann", "Dana", "Fox", "Rob" }, bases.db.FirstNames().Cast<string>().OrderBy(x => x));
                    Assert.Empty(bases.db.Companies());

                    bases.Save();
                    bases.Load();
                    Assert.Equal(1, bases.Count);
                    bases.SetCurrentDB(sStoreID);
                    Assert.Equal(new[] { "Ann", "Rob" }, bases.db.FirstNames().Cast<string>().OrderBy(x => x));
                    Assert.Equal(new[] { "555 0101", "555 0102" }, bases.db.Phones().Cast<string>().OrderBy(x => x));
                    Assert.Equal(2, bases.db.ContactCount());

                    File.WriteAllText(bases.Filename, "<DRContactBase Version=\"2.0\"/>");
                    bases.Load();
                    Assert.Equal(0, bases.Count);
                }
                finally
                {
                    File.Delete(bases.Filename);
                    w.Done();
                }
            }
        }
    }
}
