// Stand-in for the Redemption library (README, "Stand-ins"): its enumerations, with the members
// the component names. Where the component uses two spellings for one value (olContactItem and
// rdoContactItem, olFolderContacts and rdoDefaultFolderContacts, ...) both have the same number;
// item types and default folders carry Outlook's numbers, which the store files use too.
namespace Redemption
{
    public enum rdoItemType
    {
        olMailItem = 0, olMail = 0, rdoMailItem = 0, rdoItemTypeMailItem = 0,
        olAppointmentItem = 1, olAppointment = 1, rdoAppointmentItem = 1, rdoItemTypeMeetingItem = 1,
        olContactItem = 2, olContact = 2, rdoContactItem = 2,
        olTaskItem = 3, olTask = 3, rdoTaskItem = 3,
        olJournalItem = 4, olJournal = 4, rdoJournalItem = 4,
        olNoteItem = 5, olNote = 5, rdoNoteItem = 5,
        olPostItem = 6,
        olDistributionListItem = 7, rdoDistListItem = 7,
        /// <summary>A folder of mixed mail-like items; the component treats it as mail.</summary>
        rdoCommItem = 8,
    }

    public enum rdoDefaultFolders
    {
        olFolderDeletedItems = 3, rdoDefaultFolderDeletedItems = 3,
        olFolderOutbox = 4, rdoDefaultFolderOutbox = 4,
        olFolderSentMail = 5, rdoDefaultFolderSentMail = 5,
        olFolderInbox = 6, rdoDefaultFolderInbox = 6,
        olFolderCalendar = 9, rdoDefaultFolderCalendar = 9,
        olFolderContacts = 10, rdoDefaultFolderContacts = 10,
        olFolderJournal = 11, rdoDefaultFolderJournal = 11,
        olFolderNotes = 12, rdoDefaultFolderNotes = 12,
        olFolderTasks = 13, rdoDefaultFolderTasks = 13,
        olFolderDrafts = 16, rdoDefaultFolderDrafts = 16,
        olPublicFoldersAllPublicFolders = 18,
        olFolderConflicts = 19,
        olFolderSyncIssues = 20,
        olFolderLocalFailures = 21,
        olFolderServerFailures = 22,
        olFolderJunk = 23, rdoDefaultFolderJunk = 23,
        olFolderRssSubscriptions = 25, rdoDefaultFolderRssFeeds = 25,
        olFolderToDo = 28,
        olFolderManagedEmail = 29,
        olFolderSuggestedContacts = 30,
        olPublicFoldersFavorites = 31,
        olFolderAllItemsSearch = 32,
        olFolderArchive = 33,
    }

    /// <summary>The kind of a folder; rdoPST is the root of a store (above its IPM root).</summary>
    public enum rdoFolderKind
    {
        rdoPST = 0,
    }

    public enum rdoGender
    {
        olUnspecified = 0, rdoUnspecified = 0, geUnspecified = 0,
        rdoFemale = 1, geFemale = 1,
        rdoMale = 2, geMale = 2,
    }

    public enum rdoImportance
    {
        ruLow = 0,
        ruNormal = 1,
        ruHigh = 2,
    }

    public enum rdoSensitivity
    {
        rdoNormal = 0,
        rdoPersonal = 1,
        rdoPrivate = 2,
        rdoConfidential = 3,
    }

    public enum rdoMailingAddress
    {
        olAddressOfHome = 1,
        olAddressOfBusiness = 2,
        olAddressOfOther = 3,
    }

    public enum rdoAttachmentType
    {
        olByValue = 1,
        olByReference = 4,
        olEmbeddeditem = 5,
        olOLE = 6,
    }

    public enum rdoRecipientType
    {
        rdoOriginator = 0,
        rdoTo = 1,
        rdoCc = 2,
        rdoBcc = 3,
    }

    public enum rdoMeetingRecipientType
    {
        rdoMeetingOrganizer = 0,
        rdoMeetingRequired = 1,
        rdoMeetingOptional = 2,
        rdoMeetingResource = 3,
    }

    public enum rdoRecurrenceState
    {
        rdoRecurrence_NotRecurring = 0,
        rdoRecurrence_Master = 1,
    }

    public enum rdoRecurrenceType
    {
        rdoRecursDaily = 0,
        rdoRecursWeekly = 1,
        rdoRecursMonthly = 2,
        rdoRecursMonthNth = 3,
        rdoRecursYearly = 5,
        rdoRecursYearNth = 6,
    }

    /// <summary>How RDOMail.Delete deletes.</summary>
    public enum redDeleteFlags
    {
        dfMoveToDeletedItems = 1,
    }

    /// <summary>The kind of a store (store.txt "Kind="); other stores have 0.</summary>
    public enum TxStoreKind
    {
        skEAS = 9,
    }
}
