using System;
using System.Windows.Forms;
using Redemption;
using DuplicateRemover;

namespace DuplicateRemover
{
    internal static partial class MergeDR
    {
        /// <summary>How Merge treats the two items.</summary>
        public enum EMergeItemsMode
        {
            DetectOnly,                 // only detect: nothing is written
            Merge,                      // merge; a conflict turns the rest of the merge into detecting
            MergeProtected = Merge,     // after a clean DetectOnly run, handled as Merge
            MergeSkipConflicts,         // merge and leave the conflicting values as they are
            mimDelete,                  // only restores Item1's codepage afterwards
        }

        /// <summary>
        /// Result of Merge and of the merge of a property. The numbers are fixed by
        /// MergeContacts, which adds to mirDetect (conflict = mirDetect - 1, merged = mirDetect + 1);
        /// the other names are the results callers handle: unchanged = mirNone, changed = mirOK,
        /// a skipped conflict with others placed = mirOK, with none placed = mirConflict.
        /// </summary>
        public enum EMergeItemsResult
        {
            mirError = 0,
            mirConflict = 1,
            mirSkipConflict = mirConflict,
            mirDetect = 2,
            mirNone = mirDetect,
            mirUnchanged = mirNone,
            mirOK = 3,
            mirMarge = mirOK,
            mirUpdated = mirOK,
            mirSomeSkipped = mirOK,
            mirPulsConflict = mirOK,
        }

        private static bool m_bMergeLogBody = false;      // 1='with body'  0='w/o body'
        public static string g_sLastMergeLog;

        /// <summary>
        /// Dispatches on nItemType, not on the runtime type of the items, so the casts below throw
        /// if the two disagree; that exception is caught and logged and the result stays mirError.
        /// </summary>
        public static EMergeItemsResult Merge(RDOMail Item1, RDOMail Item2, EMergeItemsMode nMode, rdoItemType nItemType, out string sConflictingPropKeys)
        {
            // Stays mirError for an unsupported type or any exception, so callers only see success
            // when a type-specific merge ran.
            EMergeItemsResult nResult = EMergeItemsResult.mirError;

            g_sLastMergeLog = "";
            m_nMergeLogLevel = JaldaRel.IO.Log.ELevel.Min;

            // Only the contact merge sets this; every other path returns null.
            sConflictingPropKeys = null;

            try
            {
                int nSettingCodepage1 = Item1.InternetCodepage;
                int nSettingCodepage2 = Item2.InternetCodepage;
                Item1.InternetCodepage = 0; // clear the codepage so both items compare properly
                Item2.InternetCodepage = 0;

                switch (nItemType)
                {
                    case rdoItemType.olAppointment:
                        nResult = MergeAppointments((RDOAppointmentItem)Item1, (RDOAppointmentItem)Item2, nMode);
                        break;

                    case rdoItemType.olContact:
                        nResult = MergeContacts((RDOContactItem)Item1, (RDOContactItem)Item2, nMode, null, out sConflictingPropKeys);
                        break;

                    case rdoItemType.olJournal:
                        nResult = MergeJournals((RDOJournalItem)Item1, (RDOJournalItem)Item2, nMode);
                        break;

                    case rdoItemType.olMail:
                        nResult = MergeMails(Item1, Item2, nMode);
                        break;

                    case rdoItemType.olNote:
                        nResult = MergeNotes((RDONoteItem)Item1, (RDONoteItem)Item2, nMode);
                        break;

                    case rdoItemType.olTask:
                        nResult = MergeTasks((RDOTaskItem)Item1, (RDOTaskItem)Item2, nMode);
                        break;

                    default:
                        Globals.Log.Error("MergeDR.Merge", 0, string.Format("Unsupported ItemType({0})", nItemType));
                        break;
                }
                // Item1's codepage is put back only in delete mode; in other modes it keeps the
                // cleared value of 0.
                if (nMode == EMergeItemsMode.mimDelete)
                {
                    Item1.InternetCodepage = nSettingCodepage1; // restore the original codepage
                }
                // If a merge throws, control jumps to the catch and neither codepage is restored.
                Item2.InternetCodepage = nSettingCodepage2; // restore the original codepage

            }
            catch (Exception Ex)
            {
                Globals.Log.Error("MergeDR.Merge", Ex);
            }

            return nResult;
        }
    }
}
