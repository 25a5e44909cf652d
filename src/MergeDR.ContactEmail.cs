namespace DuplicateRemover {
using Redemption;

internal static partial class MergeDR {
    /// <summary>
    /// One of the contact's three e-mail slots; all strings start as "" so a blank slot reads as
    /// empty, never null.
    /// </summary>
    private class TContactEmail {
        // Merging Flag: Is set iff making a new merged item repository:
        // Repository has 3 empty items.
        // The flag is used to detect, when User selected an item for an empty slot:
        // if yes -> we need a new blank item, if no -> we need a new repository with an extra blank item.
        public bool _bMerged = false;
        public string sEmailAddress = "";
        public string sEmailAddressType = "";
        public string sEmailDisplayName = "";
        public string sEmailEntryID = "";
    }
}
}
