using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DuplicateRemover;
using Redemption;
using Xunit;
using Mode = DuplicateRemover.MergeDR.EMergeItemsMode;
using Result = DuplicateRemover.MergeDR.EMergeItemsResult;

namespace DRWizard.Tests
{
    /// <summary>
    /// MergeDR.Merge per item type, called as Wizard.Tools.MergeEx calls it behind its licence
    /// check, on an original and a duplicate of a store the test makes; the original is saved and
    /// read back from the store.
    /// </summary>
    public class MergeTests
    {
        private const string APPT = "{00062002-0000-0000-C000-000000000046}/";
        private const string TASK = "{00062003-0000-0000-C000-000000000046}/";
        private const string ADDR = TestStore.GUID_ADDRESS + "/";
        private const string LOG = "{0006200A-0000-0000-C000-000000000046}/";
        private const string COMMON = "{00062008-0000-0000-C000-000000000046}/";
        private const string CATEGORY = "{00020329-0000-0000-C000-000000000046}/Keywords:101F=";

        // folder, its item type, its default-folder kind, the message class
        private static readonly Dictionary<rdoItemType, string[]> s_Folders = new Dictionary<rdoItemType, string[]>
        {
            { rdoItemType.olAppointment, new[] { "Calendar", "olAppointmentItem", "olFolderCalendar", "IPM.Appointment" } },
            { rdoItemType.olContact, new[] { "Contacts", "olContactItem", "olFolderContacts", "IPM.Contact" } },
            { rdoItemType.olMail, new[] { "Inbox", "olMailItem", "olFolderInbox", "IPM.Note" } },
            { rdoItemType.olJournal, new[] { "Journal", "olJournalItem", "olFolderJournal", "IPM.Activity" } },
            { rdoItemType.olTask, new[] { "Tasks", "olTaskItem", "olFolderTasks", "IPM.Task" } },
            { rdoItemType.olNote, new[] { "Notes", "olNoteItem", "olFolderNotes", "IPM.StickyNote" } },
        };

        // EntryID and StoreID as the Redemption stand-in makes them (stubs/Redemption/RDOSession.cs)
        private static RDOMail Open(string sFolder, string sFile)
        {
            return Globals.Sessions.AddinSession.GetMessageFromID(TestStore.Id("Personal/" + sFolder + "/" + sFile + ".item"), TestStore.Id("Personal"));
        }

        /// <summary>
        /// Makes the store with items "orig" and "dup" in the type's folder, starts the component,
        /// merges dup into orig with fp.RdoSession set as in a wizard run, checks the result and the
        /// conflict keys, saves orig and hands it, read back from the store, to check.
        /// </summary>
        private static void Merge(rdoItemType eType, Mode eMode, string[] asOrig, string[] asDup, Result eExpected, string sExpectedKeys,
            Action<RDOMail> check, Action<TestStore> prepare = null)
        {
            string[] f = s_Folders[eType];
            using (var store = new TestStore())
            {
                store.Folder(f[0], f[1], f[2]);
                store.Item(f[0], "orig", new[] { "0x001A001F=" + f[3] }.Concat(asOrig).ToArray());
                store.Item(f[0], "dup", new[] { "0x001A001F=" + f[3] }.Concat(asDup).ToArray());
                if (prepare != null)
                    prepare(store);
                IDRWizard w = store.Start();
                try
                {
                    RDOMail oOrig = Open(f[0], "orig");
                    string sKeys;
                    Wizard.fp.RdoSession = Globals.Sessions.AddinSession;
                    try
                    {
                        Assert.Equal(eExpected, MergeDR.Merge(oOrig, Open(f[0], "dup"), eMode, eType, out sKeys));
                    }
                    finally
                    {
                        Wizard.fp.RdoSession = null;
                    }
                    Assert.Equal(sExpectedKeys, sKeys);
                    oOrig.Save();
                    check(Open(f[0], "orig"));
                }
                finally
                {
                    w.Done();
                }
            }
        }

        #region one merge per item type

        [Fact]
        public void Appointment_FillsLocation_AndUnitesRecipientsAndCategories()
        {
            string[] asSame = { "0x0037001F=Team meeting", APPT + "0x820D:0040=2026-03-02 10:00:00", APPT + "0x8213:0003=60" };
            Merge(rdoItemType.olAppointment, Mode.Merge,
                asSame.Concat(new[] { CATEGORY + "Red", "[Recipient]", "0x3001001F=Ann", "0x3003001F=ann@example.com", "0x0C150003=1" }).ToArray(),
                asSame.Concat(new[] { APPT + "0x8208:001F=Room 1", CATEGORY + "Blue", CATEGORY + "Red",
                    "[Recipient]", "0x3001001F=Bob", "0x3003001F=bob@example.com", "0x0C150003=2" }).ToArray(),
                Result.mirOK, null, o =>
                {
                    var a = (RDOAppointmentItem)o;
                    Assert.Equal("Room 1", a.Location);
                    Assert.Equal("Blue, Red", a.Categories);
                    Assert.Equal(2, a.Recipients.Count);
                    Assert.Equal("Bob", a.Recipients.Item(2).Name);
                    Assert.Equal(2, a.Recipients.Item(2).Type);
                    Assert.Equal(60, a.Duration);
                });
        }

        [Fact]
        public void Contact_FillsCompany_AndUnitesCategories()
        {
            string[] asSame = { "0x3A06001F=Anna", "0x3A11001F=Smith", ADDR + "0x8083:001F=anna@example.com" };
            Merge(rdoItemType.olContact, Mode.Merge,
                asSame.Concat(new[] { CATEGORY + "Friends" }).ToArray(),
                asSame.Concat(new[] { "0x3A16001F=Acme", CATEGORY + "Clients" }).ToArray(),
                Result.mirOK, null, o =>
                {
                    Assert.Equal("Acme", ((RDOContactItem)o).CompanyName);
                    Assert.Equal("Clients, Friends", o.Categories);
                });
        }

        [Fact]
        public void Mail_FillsSubject_AndUnitesCategories()
        {
            string[] asSame = { "0x0C1A001F=Acme Ltd", "0x0065001F=billing@acme.example.org", "0x1000001F=Invoice attached." };
            string[] asTo = { "[Recipient]", "0x3001001F=Me", "0x3003001F=me@example.com", "0x0C150003=1" };
            Merge(rdoItemType.olMail, Mode.Merge,
                asSame.Concat(new[] { CATEGORY + "Bills" }).Concat(asTo).ToArray(),
                asSame.Concat(new[] { "0x0037001F=Invoice 1042", CATEGORY + "Acme" }).Concat(asTo).ToArray(),
                Result.mirOK, null, o =>
                {
                    Assert.Equal("Invoice 1042", o.Subject);
                    Assert.Equal("Acme, Bills", o.Categories);
                });
        }

        [Fact]
        public void Journal_FillsType_AndUnitesCompanies()
        {
            string[] asSame = { "0x0037001F=Call with Anna", LOG + "0x8706:0040=2026-03-02 09:30:00", LOG + "0x8707:0003=15" };
            Merge(rdoItemType.olJournal, Mode.Merge,
                asSame.Concat(new[] { COMMON + "0x8539:101F=Beta" }).ToArray(),
                asSame.Concat(new[] { LOG + "0x8712:001F=Phone call", COMMON + "0x8539:101F=Acme" }).ToArray(),
                Result.mirOK, null, o =>
                {
                    Assert.Equal("Phone call", ((RDOJournalItem)o).Type);
                    Assert.Equal("Beta, Acme", o.Companies);
                });
        }

        [Fact]
        public void Task_FillsDueDate_AndJoinsBillingInformation()
        {
            string[] asSame = { "0x0037001F=Write report", TASK + "0x8101:0003=0" };
            Merge(rdoItemType.olTask, Mode.Merge,
                asSame.Concat(new[] { COMMON + "0x8535:001F=Client A" }).ToArray(),
                asSame.Concat(new[] { TASK + "0x8105:0040=2026-03-15 00:00:00", COMMON + "0x8535:001F=Client B" }).ToArray(),
                Result.mirOK, null, o =>
                {
                    Assert.Equal(new DateTime(2026, 3, 15), ((RDOTaskItem)o).DueDate);
                    Assert.Equal("Client A/Client B", ((RDOTaskItem)o).BillingInformation);
                });
        }

        /// <summary>
        /// Also the attachment copy: CompareLib's matrix finds which of the duplicate's attachments
        /// the original lacks, and only that one is copied through the items' MAPIOBJECT.
        /// </summary>
        [Fact]
        public void Note_FillsBody_AndCopiesTheMissingAttachment()
        {
            string[] asRouter = { "[Attachment]", "0x3707001F=router.txt", "0x37050003=1" };
            Merge(rdoItemType.olNote, Mode.Merge,
                new[] { "0x0037001F=Wifi" }.Concat(asRouter).Concat(new[] { "Data=orig.1.txt" }).ToArray(),
                new[] { "0x0037001F=Wifi", "0x1000001F=Password: swordfish", CATEGORY + "Home" }.Concat(asRouter)
                    .Concat(new[] { "Data=dup.1.txt", "[Attachment]", "0x3707001F=guest.txt", "0x37050003=1", "Data=dup.2.txt" }).ToArray(),
                Result.mirOK, null, o =>
                {
                    Assert.Equal("Password: swordfish", o.Body);
                    Assert.Equal("Home", o.Categories);
                    Assert.Equal(2, o.Attachments.Count);
                    RDOAttachment a = o.Attachments.get__Item(2);
                    Assert.Equal("guest.txt", a.FileName);
                    string sCopy = Path.GetTempFileName();
                    a.SaveAsFile(sCopy);
                    Assert.Equal("guest/guest", File.ReadAllText(sCopy));
                    File.Delete(sCopy);
                },
                store =>
                {
                    foreach (string sFile in new[] { "orig.1.txt", "dup.1.txt" })
                        File.WriteAllText(Path.Combine(store.StoreDir, "Notes", sFile), "admin/admin");
                    File.WriteAllText(Path.Combine(store.StoreDir, "Notes", "dup.2.txt"), "guest/guest");
                });
        }

        #endregion
        #region the rules the merges rest on

        /// <summary>
        /// DetectOnly (MergeEx's dry run) reports the conflict, for contacts with the keys of every
        /// conflicting field, and fills nothing, also where the original is empty.
        /// </summary>
        [Fact]
        public void DetectOnly_ReportsTheConflict_AndWritesNothing()
        {
            Merge(rdoItemType.olContact, Mode.DetectOnly,
                new[] { "0x3A06001F=Anna", "0x3A11001F=Smith", "0x3A420040=1980-05-01 00:00:00" },
                new[] { "0x3A06001F=Hanna", "0x3A11001F=Smith", "0x3A420040=1980-05-02 00:00:00", "0x3A44001F=Maria" },
                Result.mirConflict, "Contact.FirstName;Contact.Birthday", o =>
                {
                    var c = (RDOContactItem)o;
                    Assert.Equal("Anna", c.FirstName);
                    Assert.Equal("", c.MiddleName);
                    Assert.Equal(new DateTime(1980, 5, 1), c.Birthday);
                });
            Merge(rdoItemType.olTask, Mode.DetectOnly,
                new[] { "0x0037001F=Write report", TASK + "0x8101:0003=0" },
                new[] { "0x0037001F=Write report", TASK + "0x8101:0003=2", TASK + "0x8105:0040=2026-03-15 00:00:00" },
                Result.mirConflict, null, o => Assert.Equal(new DateTime(4501, 1, 1), ((RDOTaskItem)o).DueDate));
        }

        /// <summary>
        /// A duplicate that adds nothing leaves the original unchanged (mirNone: MergeEx then
        /// removes the duplicate), not a conflict.
        /// </summary>
        [Fact]
        public void Merge_DuplicateAddingNothing_LeavesTheOriginalUnchanged()
        {
            string[] asSame = { "0x0037001F=Team meeting", APPT + "0x820D:0040=2026-03-02 10:00:00", APPT + "0x8213:0003=60" };
            Merge(rdoItemType.olAppointment, Mode.Merge, asSame.Concat(new[] { APPT + "0x8208:001F=Room 1" }).ToArray(), asSame,
                Result.mirNone, null, o => Assert.Equal("Room 1", ((RDOAppointmentItem)o).Location));
        }

        /// <summary>
        /// Merge mode on contacts: fields before the first conflict are filled, from the conflict
        /// on the merge only detects.
        /// </summary>
        [Fact]
        public void Merge_Contact_AConflictTurnsTheRestIntoDetecting()
        {
            Merge(rdoItemType.olContact, Mode.Merge,
                new[] { "0x3A06001F=Anna", "0x3A11001F=Smith", "0x3A05001F=Jr." },
                new[] { "0x3A06001F=Anna", "0x3A11001F=Smith", "0x3A05001F=Sr.", "0x3A44001F=Maria", "0x3A4F001F=Annie" },
                Result.mirConflict, "Contact.Suffix", o =>
                {
                    var c = (RDOContactItem)o;
                    Assert.Equal("Maria", c.MiddleName);
                    Assert.Equal("Jr.", c.Suffix);
                    Assert.Equal("", c.NickName);
                });
        }

        /// <summary>MergeSkipConflicts keeps the original's value and merges the rest.</summary>
        [Fact]
        public void MergeSkipConflicts_KeepsTheOriginalsValue_AndMergesTheRest()
        {
            string[] asWhen = { APPT + "0x820D:0040=2026-03-02 10:00:00", APPT + "0x8213:0003=60" };
            Merge(rdoItemType.olAppointment, Mode.MergeSkipConflicts,
                asWhen.Concat(new[] { "0x0037001F=Team meeting" }).ToArray(),
                asWhen.Concat(new[] { "0x0037001F=Team sync", APPT + "0x8208:001F=Room 1" }).ToArray(),
                Result.mirOK, null, o =>
                {
                    Assert.Equal("Team meeting", o.Subject);
                    Assert.Equal("Room 1", ((RDOAppointmentItem)o).Location);
                });
            Merge(rdoItemType.olContact, Mode.MergeSkipConflicts,
                new[] { "0x3A06001F=Anna", "0x3A11001F=Smith" },
                new[] { "0x3A06001F=Hanna", "0x3A11001F=Smith", "0x3A44001F=Maria" },
                Result.mirOK, "Contact.FirstName", o =>
                {
                    Assert.Equal("Anna", ((RDOContactItem)o).FirstName);
                    Assert.Equal("Maria", ((RDOContactItem)o).MiddleName);
                });
        }

        /// <summary>
        /// First and last name swapped in the duplicate are no conflict: the swapped values fill
        /// the original's empty name.
        /// </summary>
        [Fact]
        public void Contact_SwappedNames_AreNoConflict()
        {
            Merge(rdoItemType.olContact, Mode.Merge,
                new[] { "0x3A06001F=Smith" },
                new[] { "0x3A06001F=John", "0x3A11001F=Smith" },
                Result.mirOK, null, o =>
                {
                    Assert.Equal("Smith", ((RDOContactItem)o).FirstName);
                    Assert.Equal("John", ((RDOContactItem)o).LastName);
                });
        }

        /// <summary>
        /// Birthday and anniversary on the same day and month: a year of the last five years gives
        /// way to one at least ten years back; years at most two apart keep the original's.
        /// </summary>
        [Fact]
        public void Contact_BirthdayYears_RecentGivesWayToOld_CloseKeepsTheOriginals()
        {
            int nYear = DateTime.Today.Year;
            Merge(rdoItemType.olContact, Mode.Merge,
                new[] { "0x3A06001F=Anna", "0x3A420040=" + (nYear - 1) + "-05-01 00:00:00", "0x3A410040=" + (nYear - 20) + "-06-02 00:00:00" },
                new[] { "0x3A06001F=Anna", "0x3A420040=" + (nYear - 40) + "-05-01 00:00:00", "0x3A410040=" + (nYear - 22) + "-06-02 00:00:00" },
                Result.mirOK, null, o =>
                {
                    Assert.Equal(new DateTime(nYear - 40, 5, 1), ((RDOContactItem)o).Birthday);
                    Assert.Equal(new DateTime(nYear - 20, 6, 2), ((RDOContactItem)o).Anniversary);
                });
        }

        /// <summary>
        /// Differing companies of personal contacts are joined; of company contacts (no names)
        /// they conflict.
        /// </summary>
        [Fact]
        public void Contact_Company_JoinedForPersons_ConflictForCompanies()
        {
            Merge(rdoItemType.olContact, Mode.Merge, new[] { "0x3A06001F=Anna", "0x3A16001F=Acme" }, new[] { "0x3A06001F=Anna", "0x3A16001F=Beta" },
                Result.mirOK, null, o => Assert.Equal("Acme/Beta", ((RDOContactItem)o).CompanyName));
            Merge(rdoItemType.olContact, Mode.DetectOnly, new[] { "0x3A16001F=Acme" }, new[] { "0x3A16001F=Beta" },
                Result.mirConflict, "Contact.CompanyName", o => Assert.Equal("Acme", ((RDOContactItem)o).CompanyName));
        }

        /// <summary>
        /// An address from the duplicate's EmailN goes to the first free slot from N on, never to
        /// a lower one; one the original has in any slot (ignoring case) is not added; one without
        /// a free slot is skipped.
        /// </summary>
        [Fact]
        public void Contact_Emails_GoToAFreeSlotFromTheirOwnOn()
        {
            Merge(rdoItemType.olContact, Mode.MergeSkipConflicts,
                new[] { "0x3A06001F=Anna", ADDR + "0x8093:001F=a@example.com" },
                new[] { "0x3A06001F=Anna", ADDR + "0x8083:001F=A@example.com", ADDR + "0x8093:001F=b@example.com", ADDR + "0x80A3:001F=d@example.com" },
                Result.mirOK, null, o =>
                {
                    var c = (RDOContactItem)o;
                    Assert.Equal(new[] { "", "a@example.com", "b@example.com" }, new[] { c.Email1Address, c.Email2Address, c.Email3Address });
                });
        }

        /// <summary>
        /// A phone number goes to the first free field of its row (Mobile: Mobile, Primary, Other);
        /// one whose last seven digits the original has is not added.
        /// </summary>
        [Fact]
        public void Contact_Phones_GoToTheirRow_AndMatchByLastSevenDigits()
        {
            Merge(rdoItemType.olContact, Mode.Merge,
                new[] { "0x3A06001F=Anna", "0x3A1C001F=+1 555 1234567" },
                new[] { "0x3A06001F=Anna", "0x3A1C001F=555-9876543", "0x3A09001F=(0) 123-4567" },
                Result.mirOK, null, o =>
                {
                    var c = (RDOContactItem)o;
                    Assert.Equal("+1 555 1234567", c.MobileTelephoneNumber);
                    Assert.Equal("555-9876543", c.PrimaryTelephoneNumber);
                    Assert.Equal("", c.HomeTelephoneNumber);
                });
        }

        /// <summary>
        /// An address that holds all of the original's parts replaces it; another one goes to a
        /// free allowed slot (Home: Home, Other).
        /// </summary>
        [Fact]
        public void Contact_Addresses_FullerReplaces_OtherGoesToAFreeSlot()
        {
            Merge(rdoItemType.olContact, Mode.Merge,
                new[] { "0x3A06001F=Anna", ADDR + "0x8046:001F=Berlin", "0x3A5D001F=Main St 1", "0x3A59001F=Bonn" },
                new[] { "0x3A06001F=Anna", ADDR + "0x8046:001F=Berlin", ADDR + "0x8045:001F=Elm St 2", "0x3A5D001F=Oak St 3", "0x3A59001F=Koeln" },
                Result.mirOK, null, o =>
                {
                    var c = (RDOContactItem)o;
                    Assert.Equal("Elm St 2", c.BusinessAddressStreet);
                    Assert.Equal("Berlin", c.BusinessAddressCity);
                    Assert.Equal("Main St 1", c.HomeAddressStreet);
                    Assert.Equal("Oak St 3", c.OtherAddressStreet);
                    Assert.Equal("Koeln", c.OtherAddressCity);
                });
        }

        /// <summary>
        /// Appointment subjects are compared ignoring case (as the search's SubjectDR), birthday
        /// subjects of all-day-like appointments in CompareLib's normal form; on ordinary
        /// appointments the same birthday subjects conflict.
        /// </summary>
        [Fact]
        public void Appointment_Subjects_IgnoreCase_BirthdaysAreComparedNormalised()
        {
            var cases = new[] { (60, "Team meeting", "team Meeting", Result.mirOK), (1440, "john's birthday", "Happy Birthday John", Result.mirOK),
                (60, "john's birthday", "Happy Birthday John", Result.mirConflict) };
            foreach (var (nDuration, sOrig, sDup, eResult) in cases)
            {
                string[] asWhen = { APPT + "0x820D:0040=2026-05-10 00:00:00", APPT + "0x8213:0003=" + nDuration };
                Merge(rdoItemType.olAppointment, Mode.DetectOnly, asWhen.Concat(new[] { "0x0037001F=" + sOrig }).ToArray(),
                    asWhen.Concat(new[] { "0x0037001F=" + sDup }).ToArray(), eResult, null, o => Assert.Equal(sOrig, o.Subject));
            }
        }

        #endregion
    }
}
