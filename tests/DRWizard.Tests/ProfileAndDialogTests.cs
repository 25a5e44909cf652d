/*
 * Each test builds a store with NewStore, starts the wizard through IDRWizard, and calls w.Done in
 * a finally block. Folder and Profile reach the store through Globals.Sessions.AddinSession, so
 * they only work between store.Start() and w.Done(). Tests write to process-wide state
 * (Globals.Options, Wizard.fp, registry values) and put back what they saved in their finally
 * blocks, so one test's settings don't leak into the next. Dialog tests run the dialog inside
 * WhileShown, whose timer plays the user, and assert only after the dialog has returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DuplicateRemover;
using Microsoft.Win32;
using Redemption;
using Xunit;

namespace DRWizard.Tests
{
    /// <summary>
    /// Profiles and templates, the debug and helper dialogs, options fallbacks and the logs.
    /// Dialogs are answered from a timer, as a user would.
    /// </summary>
    public class ProfileAndDialogTests
    {
        /// <summary>
        /// Runs act while a timer offers every newly shown form to onForm once; returns how many
        /// forms it took (onForm true). Nothing is asserted in the timer.
        /// </summary>
        private static int WhileShown(Func<Form, bool> onForm, Action act)
        {
            // A form is added to seen only when onForm accepts it, so a declined form is offered
            // again on every later tick, while an accepted one is never offered again.
            int nTaken = 0;
            var seen = new HashSet<Form>();
            // This is a WinForms timer, so its ticks run on the UI thread and only while a message
            // loop pumps, for example inside a modal dialog that act opens. Disposing it stops it
            // once act returns.
            using (var tmr = new Timer { Interval = 50 })
            {
                tmr.Tick += delegate
                {
                    // The snapshot with ToArray is needed because onForm may close forms, which
                    // changes OpenForms during the loop. Forms not yet visible are skipped until
                    // they show.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                        if (f.Visible && !seen.Contains(f) && onForm(f)) { seen.Add(f); nTaken++; }
                };
                tmr.Start();
                // If act shows nothing modal and pumps no messages, no tick runs and the result is
                // 0, which the "nothing shown" assertions rely on.
                act();
            }
            return nTaken;
        }

        /// <summary>
        /// This searches all nested children. Indexing [0] throws if no control has that name, and
        /// the cast throws if the control is of another type.
        /// </summary>
        private static T Ctl<T>(Control parent, string sName) where T : Control
        {
            return (T)parent.Controls.Find(sName, true)[0];
        }

        /// <summary>
        /// The store is moved to a folder of its own name: Globals caches each store's default
        /// folders by StoreID for the process, and other tests' stores are all "Personal".
        /// </summary>
        private static TestStore NewStore(Action<TestStore> fill = null)
        {
            // Each folder gets a default-folder kind, so GetDefaultFolder can find Contacts, Sent
            // Items and Calendar.
            var store = new TestStore();
            store.Folder("Contacts", "olContactItem", "olFolderContacts");
            store.Folder("Sent Items", "olMailItem", "olFolderSentMail");
            store.Folder("Calendar", "olAppointmentItem", "olFolderCalendar");
            // fill runs before the move, so whatever it adds to the store goes into the renamed
            // folder with the rest.
            if (fill != null) fill(store);
            Directory.Move(store.StoreDir, Path.Combine(store.ProfileDir, "DialogsPersonal"));
            return store;
        }

        private static RDOFolder Folder(rdoDefaultFolders e)
        {
            // This needs the sessions set up by store.Start(). Calling it before Start or after
            // Done has no session to use.
            return Globals.Sessions.AddinSession.GetDefaultFolder(e);
        }

        private static CProfile Profile(rdoDefaultFolders e)
        {
            // The result is null for a folder that no template covers, as the Deleted Items case
            // in CreateFolderProfile_PerFolderKind shows.
            return Globals.ProfileTemplates.CreateFolderProfile(Folder(e));
        }

        [Fact]
        public void DebugForm_ShowMinus999_Opens_AndClosingAppliesTheLogLevel()
        {
            using (var store = NewStore())
            {
                IDRWizard w = store.Start();
                // The log level and fetch limit are read now so the finally block can restore the
                // level and the assertions can compare the limit.
                var oldLevel = Globals.Options.LogLevel;
                int nFetch = Globals.Options.Fetch_MaxSeconds;
                try
                {
                    // The cast mode -999 makes Show open FormDebug modally. The callback declines
                    // any other form, so it waits for FormDebug, edits two fields and closes it.
                    int n = WhileShown(f =>
                    {
                        if (!(f is FormDebug)) return false;
                        // Using the enum value as the index assumes the combo's items follow the
                        // order of Log.ELevel.
                        Ctl<ComboBox>(f, "cboLogLevel").SelectedIndex = (int)JaldaRel.IO.Log.ELevel.Full;
                        Ctl<TextBox>(f, "txtFetchMaxSeconds").Text = "-5"; // ignored
                        f.Close();
                        return true;
                    }, () => w.Show((DRWizardMode)(-999), null, null));

                    // One form taken means FormDebug appeared exactly once during Show.
                    Assert.Equal(1, n);
                    // A fresh COptions on the same RegPath reads the registry, so this shows that
                    // closing the form wrote the level through to the registry.
                    Assert.Equal(JaldaRel.IO.Log.ELevel.Full, new COptions(null, null, Globals.Options.RegPath).LogLevel);
                    // The fetch limit keeps its earlier value even though "-5" was typed into the
                    // form.
                    Assert.Equal(nFetch, Globals.Options.Fetch_MaxSeconds);
                }
                finally
                {
                    Globals.Options.LogLevel = oldLevel;
                    w.Done();
                }
            }
        }

        /// <summary>
        /// Contacts: the contact template (default property set, DL search); Sent Items: the shared
        /// "Out mails" template; Calendar: two searches; a folder under Deleted Items: none.
        /// </summary>
        [Fact]
        public void CreateFolderProfile_PerFolderKind()
        {
            // The extra folder holds contacts but has no default-folder kind, so only its place
            // under Deleted Items sets it apart from Contacts.
            using (var store = NewStore(st => st.Folder("Deleted Items/Old", "olContactItem", "")))
            {
                IDRWizard w = store.Start();
                try
                {
                    CProfile contacts = Profile(rdoDefaultFolders.olFolderContacts);
                    Assert.Equal(rdoItemType.olContactItem, contacts.ItemType);
                    Assert.True(contacts.SearchDL);
                    Assert.Equal(EPropsetDR.Default, contacts.Searches.Single().Propset);
                    // The profile points at the real default Contacts folder, compared by EntryID.
                    Assert.Equal(Folder(rdoDefaultFolders.olFolderContacts).EntryID, contacts.Folder.ID.EntryID);

                    CProfile sent = Profile(rdoDefaultFolders.olFolderSentMail);
                    Assert.Equal("Default profile for Out Mails", sent.Name);
                    Assert.Equal(EPropsetDR.Mails_Out, sent.Searches.Single().Propset);
                    Assert.False(sent.SearchDL);

                    CProfile cal = Profile(rdoDefaultFolders.olFolderCalendar);
                    // The order matters: the non-all-day search comes first and the all-day search
                    // second.
                    Assert.Equal(new[] { EItemsFilter.Appointments_NonAlldaylike, EItemsFilter.Appointments_Alldaylike },
                        cal.Searches.Select(s => s.ItemsFilter).ToArray());
                    Assert.Equal(EProfileOriginalDefinition.AppointmentsDR, cal.OriginalDefinition);

                    RDOFolder old = Folder(rdoDefaultFolders.olFolderDeletedItems).Folders.Item("Old");
                    // The result is null even though "Old" is a contact folder, so its place under
                    // Deleted Items, not its item type, rules out a template.
                    Assert.Null(Globals.ProfileTemplates.CreateFolderProfile(old));
                }
                finally { w.Done(); }
            }
        }

        /// <summary>
        /// DR.Init puts the search's selected properties first, in their order and selected, then
        /// the other properties of the type, unselected, each key once.
        /// </summary>
        [Fact]
        public void DRInit_AllProps_SelectedFirst_EachKeyOnce()
        {
            using (var store = NewStore())
            {
                IDRWizard w = store.Start();
                // Progress_iSearch lives in the shared fp, so it is saved here and restored in
                // finally.
                int iSearch = Wizard.fp.Progress_iSearch;
                try
                {
                    CProfile contacts = Profile(rdoDefaultFolders.olFolderContacts);
                    // The test treats iSearch 1 as Searches[0], the search whose selected
                    // properties it reads below.
                    Wizard.fp.Progress_iSearch = 1;
                    Assert.True(Wizard.DR.Init(contacts));

                    CCompareProperties sel = contacts.Searches[0].GetSelectedProps(rdoItemType.olContactItem);
                    CCompareProperties all = Wizard.fp.colAllProps;
                    var keys = new List<string>();
                    // CCompareProperties is indexed from 1. With 3 selected properties, all[1..3]
                    // must be selected and match sel's keys in order, and all[4..Count] must be
                    // unselected.
                    for (int i = 1; i <= all.Count; i++)
                    {
                        keys.Add(all[i].Key);
                        Assert.Equal(i <= sel.Count, all[i].Selected);
                        if (i <= sel.Count) Assert.Equal(sel[i].Key, all[i].Key);
                    }
                    // Strictly more, so the unselected tail is not empty and the Selected=false
                    // branch is actually checked.
                    Assert.True(all.Count > sel.Count);
                    // Comparing the count with the number of distinct keys catches any property
                    // listed both among the selected ones and again among the rest.
                    Assert.Equal(keys.Count, keys.Distinct().Count());
                }
                finally
                {
                    // These fields are cleared so later tests don't see this test's profile and
                    // property list.
                    Wizard.fp.oProfile = null;
                    Wizard.fp.colAllProps = null;
                    Wizard.fp.Progress_iSearch = iSearch;
                    w.Done();
                }
            }
        }

        [Fact]
        public void Xml_TemplatesAndProfile_RoundTrip_AndBadFilesFail()
        {
            using (var store = NewStore())
            {
                IDRWizard w = store.Start();
                string sFile = Path.Combine(store.ProfileDir, "templates.xml");
                try
                {
                    // Writing a fresh template set to a file and reading it back must give
                    // identical XML.
                    var templates = new CProfileTemplates();
                    Assert.True(templates.ToXmlFile(sFile));
                    var read = new CProfileTemplates();
                    Assert.True(read.FromXmlFile(sFile));
                    Assert.Equal(templates.ToXmlDocument().OuterXml, read.ToXmlDocument().OuterXml);

                    CProfile cal = Profile(rdoDefaultFolders.olFolderCalendar);
                    var cal2 = new CProfile();
                    // A profile also round-trips through its root XmlElement without a file.
                    Assert.True(cal2.FromXmlElement(cal.ToXmlDocument().DocumentElement));
                    Assert.Equal(cal.ToXmlDocument().OuterXml, cal2.ToXmlDocument().OuterXml);

                    string sReason;
                    // This file is well-formed XML but has a different, empty root, and loading it
                    // must fail.
                    File.WriteAllText(sFile, "<Templates/>");
                    Assert.False(read.FromXmlFile(sFile));
                    // Only the contact template: the others are missing, so the set is invalid.
                    var doc = templates.ToXmlDocument();
                    // ToArray is needed because removing children while enumerating ChildNodes
                    // would skip nodes.
                    foreach (var e in doc.DocumentElement.ChildNodes.Cast<System.Xml.XmlNode>().ToArray())
                        if (e["ItemType"].InnerText != "Contact") doc.DocumentElement.RemoveChild(e);
                    // A failed load leaves read invalid rather than keeping the set it held from
                    // the earlier successful load.
                    Assert.False(read.FromXmlDocument(doc));
                    Assert.False(read.IsValid(out sReason));
                    // An unclosed root makes the XML malformed. FromXmlFile reports this as false
                    // instead of throwing.
                    File.WriteAllText(sFile, "<ProfileTemplates>");
                    Assert.False(read.FromXmlFile(sFile));
                }
                finally { w.Done(); }
            }
        }

        [Fact]
        public void DebugConfigProfile_Init_ShowsTheCalendarProfile()
        {
            using (var store = NewStore())
            {
                IDRWizard w = store.Start();
                try
                {
                    CProfile cal = Profile(rdoDefaultFolders.olFolderCalendar);
                    // Init fills the controls without the form being shown, so they can be read
                    // directly.
                    using (var frm = new FormDebugConfigProfile())
                    {
                        Assert.True(frm.Init(cal));
                        Assert.Equal("Appointment", Ctl<TextBox>(frm, "txtItemType").Text);
                        Assert.Equal(CProfile.EOD2Str(EProfileOriginalDefinition.AppointmentsDR), Ctl<ComboBox>(frm, "cboOD").Text);
                        Assert.Equal(cal.Searches[0].GetSelectedProps(cal.ItemType).Count, Ctl<CheckedListBox>(frm, "lstProps").Items.Count);
                        Assert.Equal(cal.Searches[1].GetSelectedProps(cal.ItemType).Count, Ctl<CheckedListBox>(frm, "lstProps2").Items.Count);
                        // The search-distribution-lists box is disabled for an appointment
                        // profile.
                        Assert.False(Ctl<CheckBox>(frm, "chkSearchDL").Enabled);
                        // Every one of the profile's exceptions appears checked in the list.
                        Assert.Equal(cal.Exceptions.Count, Ctl<CheckedListBox>(frm, "lstExceptions").CheckedItems.Count);
                    }
                }
                finally { w.Done(); }
            }
        }

        /// <summary>
        /// The progress form raises Run once shown and closes after it; Cancel asks first: "No"
        /// lets the run go on, "Yes" sets the cancel flag that the run reads.
        /// </summary>
        [Fact]
        public void CustomProgress_RunsAndCloses_CancelAsks()
        {
            using (var store = NewStore())
            {
                IDRWizard w = store.Start();
                // sAnswer is the button text the timer clicks on the confirmation. It starts as
                // "No" and the Run handler switches it to "Yes" before the second Cancel.
                string sAnswer = "No";
                var flags = new List<bool>();
                var oldMode = Wizard.fp.nMode;
                var oldProgressMode = Wizard.fp.Progress_nMode;
                try
                {
                    // The form runs in the SimilarContacts mode and the searching progress mode.
                    // Both shared values are restored in finally.
                    Wizard.fp.nMode = EWizardMode.SimilarContacts;
                    Wizard.fp.Progress_nMode = EProgressMode.epmSearching;
                    var frm = new FormCustomProgress(null, 0);
                    // Run is raised while the form shows, so each PerformClick opens the
                    // confirmation modally inside this handler, and the timer answers it from
                    // there. After "No" the flag is false and the form is still visible. After
                    // "Yes" the flag is true, giving {false, true, true}.
                    frm.Run += delegate
                    {
                        Button btnCancel = Ctl<Button>(frm, "btnCancel");
                        btnCancel.PerformClick();
                        flags.Add(Wizard.fp.Progress_bCancelling);
                        flags.Add(frm.Visible);
                        sAnswer = "Yes";
                        btnCancel.PerformClick();
                        flags.Add(Wizard.fp.Progress_bCancelling);
                    };
                    // Under Mono the Cancel button asks twice (its DialogResult, then its Close).
                    int n = WhileShown(f =>
                    {
                        // The progress form itself is declined, so it is never clicked. Any other
                        // form is a confirmation, and First throws if it has no button with the
                        // current answer's text.
                        if (f == frm) return false;
                        f.Controls.OfType<Button>().First(c => c.Text == sAnswer).PerformClick();
                        return true;
                    }, () => frm.ShowDialog());

                    // n is checked with >= rather than an exact count, because each Cancel may ask
                    // more than once.
                    Assert.True(n >= 2);
                    Assert.Equal(new[] { false, true, true }, flags);
                    Assert.True(Wizard.fp.Progress_bCancelling);
                }
                finally
                {
                    // The cancel flag stays set after the run, so it is cleared here to keep it
                    // from affecting later tests.
                    Wizard.fp.Progress_bCancelling = false;
                    Wizard.fp.nMode = oldMode;
                    Wizard.fp.Progress_nMode = oldProgressMode;
                    w.Done();
                }
            }
        }

        [Fact]
        public void Msgbox_DontAskAgain_IsStored_ThenCancelWithoutShowing()
        {
            using (var store = NewStore())
            {
                IDRWizard w = store.Start();
                bool bOld = Globals.Options.ShowSkippedSimilarsQuestion;
                try
                {
                    // The option is forced on so the first call shows the question whatever the
                    // saved setting was.
                    Globals.Options.ShowSkippedSimilarsQuestion = true;
                    DialogResult ret = DialogResult.None;
                    WhileShown(f =>
                    {
                        if (!(f is FormMsgbox)) return false;
                        Ctl<CheckBox>(f, "chkDontAsk").Checked = true;
                        Ctl<Button>(f, "btnYes").PerformClick();
                        return true;
                    }, () => ret = FormMsgbox.ShowSkippedSimilarsQuestion());
                    // Yes with "don't ask" ticked returns Yes and turns the option off.
                    Assert.Equal(DialogResult.Yes, ret);
                    Assert.False(Globals.Options.ShowSkippedSimilarsQuestion);

                    // Opted out: nothing shown.
                    Assert.Equal(0, WhileShown(f => { f.Close(); return true; },
                        () => ret = FormMsgbox.ShowSkippedSimilarsQuestion()));
                    // When the question is skipped, the result is Cancel, not the stored Yes.
                    Assert.Equal(DialogResult.Cancel, ret);

                    // Forced, then closed without a button: Cancel, the option is kept.
                    Assert.Equal(1, WhileShown(f => { if (f is FormMsgbox) Ctl<CheckBox>(f, "chkDontAsk").Checked = false; f.Close(); return true; },
                        () => ret = FormMsgbox.ShowSkippedSimilarsQuestion(true)));
                    Assert.Equal(DialogResult.Cancel, ret);
                    Assert.False(Globals.Options.ShowSkippedSimilarsQuestion);
                }
                finally
                {
                    Globals.Options.ShowSkippedSimilarsQuestion = bOld;
                    w.Done();
                }
            }
        }

        [Fact]
        public void BuyFullVersion_InFreeMode_IsFalse_WithoutAWindow()
        {
            using (var store = NewStore())
            {
                IDRWizard w = store.Start();
                try
                {
                    // Both flags start true, so the false results prove the calls assigned them.
                    bool b1 = true, b2 = true;
                    // The callback would close any form, and a count of 0 shows neither call
                    // opened a window, not even with the true argument.
                    Assert.Equal(0, WhileShown(f => { f.Close(); return true; }, () =>
                    {
                        b1 = CForms.ShowBuyFullVersion();
                        b2 = CForms.ShowBuyFullVersion(true);
                    }));
                    Assert.False(b1);
                    Assert.False(b2);
                    // The test expects the library's GetRest to return -1 in this state.
                    Assert.Equal(-1, Globals.Lib.GetRest());
                }
                finally { w.Done(); }
            }
        }

        /// <summary>
        /// WizardModalMode and LANG fall back to HKLM when the user has no value; an invalid user
        /// WizardModalMode or WizardsSwitching gives the default, not the machine value.
        /// </summary>
        [Fact]
        public void Options_MachineFallback_AndInvalidValues()
        {
            // A unique key per run keeps tests apart. Both hives are deleted in finally, and false
            // there means a missing key is not an error.
            string sRegPath = @"Software\DRWizard.Tests\" + Guid.NewGuid().ToString("N");
            try
            {
                using (RegistryKey k = Registry.LocalMachine.CreateSubKey(sRegPath))
                {
                    // The machine hive alone supplies the values at first: 2 gives
                    // wmmModalExceptFinish and LANG gives "DE".
                    k.SetValue("WizardModalMode", 2, RegistryValueKind.DWord);
                    k.SetValue("LANG", "DE");
                }
                // o is created before the user key exists, and the later assertions on the same o
                // show that values are read again rather than kept from the first read.
                var o = new COptions(null, null, sRegPath, null);
                Assert.Equal(EWizardModalMode.wmmModalExceptFinish, o.WizardModalMode);
                Assert.Equal("DE", o.LangID);

                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(sRegPath))
                {
                    // 7 is not a valid mode and falls to the default wmmModal, not the machine's
                    // 2. 9 does the same for WizardsSwitching. The empty user LANG still yields
                    // the machine's "DE".
                    k.SetValue("WizardModalMode", 7, RegistryValueKind.DWord);
                    k.SetValue("WizardsSwitching", 9, RegistryValueKind.DWord);
                    k.SetValue("LANG", "");
                }
                Assert.Equal(EWizardModalMode.wmmModal, o.WizardModalMode);
                Assert.Equal(EWizardsSwitching.OnPickFolder, o.WizardsSwitching);
                Assert.Equal("DE", o.LangID);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(sRegPath, false);
                Registry.LocalMachine.DeleteSubKeyTree(sRegPath, false);
            }
        }

        /// <summary>
        /// The icon file the host names (Init's sIcoFilename) gives the main icon.
        /// </summary>
        [Fact]
        public void Options_MainIcon_FromTheHostsIconFile()
        {
            // A 16x16 32-bit red .ico: header, one entry, BITMAPINFOHEADER (double height),
            // the BGRA pixels and an empty AND mask.
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            // The ICONDIR has reserved 0, type 1 for an icon and 1 image. The entry holds width
            // and height 16, no palette, 1 plane and 32 bits per pixel.
            bw.Write((short)0); bw.Write((short)1); bw.Write((short)1);
            bw.Write((byte)16); bw.Write((byte)16); bw.Write((short)0); bw.Write((short)1); bw.Write((short)32);
            // The image size is 40 + 1024 + 64 = 1128 bytes: header, pixels and mask. The data
            // offset 22 is the 6-byte header plus the single 16-byte entry.
            bw.Write(40 + 16 * 16 * 4 + 16 * 4); bw.Write(22);
            bw.Write(40); bw.Write(16); bw.Write(32); bw.Write((short)1); bw.Write((short)32);
            // The 16 header bytes written so far (size, width, height, planes, bit count) plus
            // these 24 zero bytes make up the 40-byte BITMAPINFOHEADER.
            bw.Write(new byte[24]);
            for (int i = 0; i < 16 * 16; i++) bw.Write(new byte[] { 0, 0, 255, 255 });
            // The AND mask has 16 rows of 4 bytes, since each 1-bit row is padded to 32 bits. All
            // zeros leave every pixel showing.
            bw.Write(new byte[16 * 4]);
            string sFile = Path.Combine(Path.GetTempPath(), "drw-" + Guid.NewGuid().ToString("N") + ".ico");
            File.WriteAllBytes(sFile, ms.ToArray());
            try
            {
                // Only the icon file is given. The null registry path does not stop MainIcon from
                // loading it.
                var o = new COptions(null, null, null, sFile);
                // The centre pixel (8,8) must come out as opaque red, matching the BGRA bytes
                // written above.
                using (var bmp = o.MainIcon(16, 16, false).ToBitmap())
                    Assert.Equal(System.Drawing.Color.FromArgb(255, 255, 0, 0), bmp.GetPixel(8, 8));
            }
            finally { File.Delete(sFile); }
        }

        [Fact]
        public void DebugDuplicates_ListsTheFoundGroups()
        {
            using (var store = NewStore(st =>
            {
                // Each pair differs only in its modification day, 1 or 2, which the ids key below
                // uses to tell the twins apart.
                st.Contact("a1", "Ann", "Lee", "ann@example.com", "111", "2024-01-01 10:00:00");
                st.Contact("a2", "Ann", "Lee", "ann@example.com", "111", "2024-01-02 10:00:00");
                st.Contact("b1", "Bob", "Ray", "bob@example.com", "222", "2024-01-01 10:00:00");
                st.Contact("b2", "Bob", "Ray", "bob@example.com", "222", "2024-01-02 10:00:00");
            }))
            {
                IDRWizard w = store.Start();
                const string REG = @"Software\VB and VBA Program Settings\DuplicateRemover\frmDebugDuplicates";
                // The key is deleted in finally only when it did not exist before, so the user's
                // own saved settings survive.
                bool bHadReg = Registry.CurrentUser.OpenSubKey(REG) != null;
                int iSearch = Wizard.fp.Progress_iSearch;
                try
                {
                    RDOFolder folder = Folder(rdoDefaultFolders.olFolderContacts);
                    var ids = new Dictionary<string, string>();
                    for (int i = 1; i <= folder.Items.Count; i++)
                    {
                        var c = (RDOContactItem)folder.Items[i];
                        // The key is first name plus day, for example "Ann1", "Ann2", "Bob2". This
                        // relies on every name and day pair being unique.
                        ids[c.FirstName + c.LastModificationTime.Day] = c.EntryID;
                    }
                    // An OriginalAdd change has no duplicate, so its duplicate IDs are empty
                    // strings.
                    Func<ESearchBuildChange, string, string, TSearchBuildChange> change = (e, o, d) => new TSearchBuildChange
                    {
                        eChangeType = e, sOriginalEntryID = ids[o], sOriginalStoreID = folder.StoreID,
                        sDuplicateEntryID = d == null ? "" : ids[d], sDuplicateStoreID = d == null ? "" : folder.StoreID,
                    };
                    var groups = new CFoundGroups();
                    // Bob's original is the later item, Bob2, while Ann's is the earlier Ann1, yet
                    // the rows below number both groups the same way.
                    Assert.True(groups.Update(new List<TSearchBuildChange> {
                        change(ESearchBuildChange.OriginalAdd, "Ann1", null), change(ESearchBuildChange.DuplicateAdd, "Ann1", "Ann2"),
                        change(ESearchBuildChange.OriginalAdd, "Bob2", null), change(ESearchBuildChange.DuplicateAdd, "Bob2", "Bob1") }, false, null));

                    // These shared fields are what the form reads. All four are reset in finally.
                    Wizard.fp.RdoSession = Globals.Sessions.AddinSession;
                    Wizard.fp.oProfile = Profile(rdoDefaultFolders.olFolderContacts);
                    Wizard.fp.Progress_iSearch = 1;
                    Wizard.fp.oFoundGroups = groups;

                    var rows = new List<string>();
                    WhileShown(f =>
                    {
                        if (!(f is FormDebugDuplicates)) return false;
                        // Xvfb has no window manager to activate the window: raise it as one would.
                        typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { EventArgs.Empty });
                        foreach (ListViewItem it in Ctl<ListView>(f, "lvItems").Items)
                            rows.Add(it.Text + " " + it.SubItems[1].Text + " " + it.SubItems[4].Text);
                        f.Close();
                        return true;
                    }, () => new FormDebugDuplicates().ShowDialog());

                    Assert.Equal(new[] { "1 Ann ann@example.com", "1.1 Ann ann@example.com", "2 Bob bob@example.com", "2.1 Bob bob@example.com" }, rows);
                }
                finally
                {
                    Wizard.fp.RdoSession = null;
                    Wizard.fp.oProfile = null;
                    Wizard.fp.oFoundGroups = null;
                    Wizard.fp.Progress_iSearch = iSearch;
                    if (!bHadReg) Registry.CurrentUser.DeleteSubKeyTree(REG, false);
                    w.Done();
                }
            }
        }

        /// <summary>
        /// The application log goes to %AppData%\&lt;Company&gt;\&lt;Product&gt;\DRWizard.log at
        /// the option's level (reloaded on demand); CompareLib's log is CompareLib.log beside it.
        /// </summary>
        [Fact]
        public void Logs_InTheLogFolder_AtTheOptionsLevel()
        {
            // Pointing the AppData shell folder at a temp directory sends the logs there. The old
            // value is restored in finally, or removed if there was none.
            const string SHELL = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
            string sAppData = Path.Combine(Path.GetTempPath(), "drw-appdata-" + Guid.NewGuid().ToString("N"));
            object oldAppData;
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(SHELL))
            {
                oldAppData = k.GetValue("AppData");
                k.SetValue("AppData", sAppData);
            }
            using (var store = NewStore())
            {
                IDRWizard w = store.Start();
                var oldLevel = Globals.Options.LogLevel;
                // This is the log folder below the redirected AppData, where DRWizard.log and
                // CompareLib.log are expected.
                string sFolder = Path.Combine(sAppData, "braveBex", "DuplicateRemover");
                try
                {
                    Globals.Options.LogLevel = JaldaRel.IO.Log.ELevel.Average;
                    // Level_Reload is called after each change, because setting the option alone
                    // is not what the log reads on its next write.
                    Globals.Log.Level_Reload();
                    Globals.Log.Info2("ProfileAndDialogTests", "written at Average");
                    // At Average, Info2 is written and Info3 is dropped. At None, even Error is
                    // dropped.
                    Globals.Log.Info3("ProfileAndDialogTests", "only at Full");
                    Globals.Options.LogLevel = JaldaRel.IO.Log.ELevel.None;
                    Globals.Log.Level_Reload();
                    Globals.Log.Error("ProfileAndDialogTests", "nothing at None");

                    // ReadShared is used because the log may still hold the file open for writing.
                    string sLog = ReadShared(Path.Combine(sFolder, "DRWizard.log"));
                    Assert.Contains("written at Average", sLog);
                    Assert.DoesNotContain("only at Full", sLog);
                    Assert.DoesNotContain("nothing at None", sLog);

                    var lib = new CCompareLib();
                    Assert.True(lib.Init("CompareLib", true));
                    // CompareLib.log sits beside DRWizard.log in the same folder.
                    Assert.Equal(Path.Combine(sFolder, "CompareLib.log"), lib.GetLogFilename());
                    Assert.Contains("CompareLib configured: LogLevel=0", ReadShared(lib.GetLogFilename()));
                    lib.Done();
                }
                finally
                {
                    Globals.Options.LogLevel = oldLevel;
                    w.Done();
                    using (RegistryKey k = Registry.CurrentUser.CreateSubKey(SHELL))
                    {
                        if (oldAppData == null) k.DeleteValue("AppData", false);
                        else k.SetValue("AppData", oldAppData);
                    }
                    // Deleting the temp folder is best effort, and any error here is ignored so it
                    // does not hide the test's result.
                    try { Directory.Delete(sAppData, true); } catch { }
                }
            }
        }

        private static string ReadShared(string sFile)
        {
            // FileShare.ReadWrite lets the file open while a logger still has it open for writing.
            using (var fs = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fs))
                return sr.ReadToEnd();
        }
    }
}
