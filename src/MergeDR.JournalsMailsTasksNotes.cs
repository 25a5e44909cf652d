/*
 * Compares a pair of duplicate Outlook items, read through Redemption RDO objects, and merges the
 * second item into the first, or only checks whether they could be merged. There are four methods:
 * one each for journal entries, mail messages, tasks and notes. Each method walks a fixed sequence
 * of properties. Some are conflict checks, where a mismatch returns mirConflict unless the mode is
 * MergeSkipConflicts, which logs it and continues. Others are merges that copy, raise or combine
 * values into Item1, and DetectOnly skips them all. Each method calls MergeLogStart first inside
 * its try block and MergeLogEnd in its finally block, and it keeps sProp set to the current
 * property so an exception is logged against it.
 */
using System;
using Redemption;
using System.Windows.Forms;

namespace DuplicateRemover {
internal static partial class MergeDR {
    #region Journal

    // {======================================== MergeDR::MergeJournals

    private static EMergeItemsResult MergeJournals(RDOJournalItem Item1, RDOJournalItem Item2, EMergeItemsMode nMode) {
        // Journal merge: Subject, Type and Start are filled in Item1 when only Item2 has them and
        // conflict when both differ. Duration must match exactly. Attachments, body, categories,
        // companies, contacts and sensitivity only merge.
        var result = EMergeItemsResult.mirError;
        bool bDetectOnly;
        string sProp = "";
        bool bDirty = false;

        // In DetectOnly every write branch below is skipped but every conflict test still runs, so
        // a detect pass ends with mirConflict, mirOK or mirError.
        bDetectOnly = nMode == EMergeItemsMode.DetectOnly;
        try {
            MergeLogStart((RDOMail)Item1, (RDOMail)Item2, nMode);
            // Props maps keys to MAPI property descriptors for IsEmptyMapiProp; this method reads
            // only "Journal.Start".
            var Props = DuplicateRemover.Props.GetProperties(rdoItemType.olJournalItem, false);

            // Subject
            sProp = "Subject";
            bool is1Empty; bool is2Empty;
            // Null becomes empty and surrounding whitespace is trimmed before the emptiness test
            // and comparison, so subjects differing only by trailing spaces never conflict.
            string sSubject1 = (Item1.Subject ?? string.Empty).Trim();
            string sSubject2 = (Item2.Subject ?? string.Empty).Trim();
            is1Empty = IsEmptyString(sSubject1);
            is2Empty = IsEmptyString(sSubject2);
            // Gap fill happens only when Item1's subject is empty and Item2's is not, and it
            // copies the untrimmed Item2 value. Example: Item1 "" and Item2 " Call " sets Item1 to
            // " Call ". An empty subject on either side is never a conflict, because the else-if
            // requires both to be set.
            if (is1Empty && is2Empty == false && !bDetectOnly) {
                MergeLogAction(sProp, EMergeLogAction.mlaSet, Item2.Subject);
                Item1.Subject = Item2.Subject;
                bDirty = true;
            } else if (is1Empty == false && !is2Empty && StrComp(sSubject1, sSubject2, true) != 0) {
                MergeLogAction(sProp, EMergeLogAction.mlaConflict, Item1.Subject, Item2.Subject);
                // MergeSkipConflicts logs the difference, keeps Item1's value and goes on. Any
                // other mode returns at once. Writes already made to Item1 earlier in this method
                // stay in place.
                if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                    result = EMergeItemsResult.mirConflict;
                    return result;
                }
            }

            // Type
            sProp = "Type";
            // Type uses the same fill-or-conflict rule as Subject, but on the raw values without
            // trimming.
            is1Empty = IsEmptyString(Item1.Type);
            is2Empty = IsEmptyString(Item2.Type);
            if (is1Empty && !is2Empty && !bDetectOnly) {
                MergeLogAction(sProp, EMergeLogAction.mlaSet, Item2.Type);
                Item1.Type = Item2.Type;
                bDirty = true;
            } else if (!is1Empty && !is2Empty && StrComp(Item1.Type, Item2.Type, true) != 0) {
                MergeLogAction(sProp, EMergeLogAction.mlaConflict, Item1.Type, Item2.Type);
                if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                    result = EMergeItemsResult.mirConflict;
                    return result;
                }
            }

            // Start
            sProp = "Start";
            // Emptiness is judged on the MAPI property through IsEmptyMapiProp, not on the
            // DateTime that Start returns, because a DateTime has no empty state of its own.
            var Prop = Props["Journal.Start"];
            is1Empty = IsEmptyMapiProp((RDOMail)Item1, Prop);
            is2Empty = IsEmptyMapiProp((RDOMail)Item2, Prop);
            if (is1Empty && !is2Empty && !bDetectOnly) {
                MergeLogAction(sProp, EMergeLogAction.mlaSet, Item2.Start);
                Item1.Start = Item2.Start;
                bDirty = true;
            } else if (!is1Empty && !is2Empty && Item1.Start != Item2.Start) {
                MergeLogAction(sProp, EMergeLogAction.mlaConflict, Item1.Start, Item2.Start);
                if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                    result = EMergeItemsResult.mirConflict;
                    return result;
                }
            }

            // Duration
            sProp = "Duration";
            // Duration has no emptiness test and no gap fill, so any inequality is a conflict.
            // Example: 30 against 0 returns mirConflict outside MergeSkipConflicts.
            if (Item1.Duration != Item2.Duration) {
                MergeLogAction(sProp, EMergeLogAction.mlaConflict, Item1.Duration, Item2.Duration);
                if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                    result = EMergeItemsResult.mirConflict;
                    return result;
                }
            }

            // Attachments
            sProp = "Attachments";
            // From here on the steps can only merge, never conflict. Each helper returns whether
            // it changed Item1, and that result is folded into bDirty. In DetectOnly the
            // short-circuit keeps the helper from being called at all.
            if (!bDetectOnly && MergePropAttachments((RDOMail)Item1, (RDOMail)Item2)) {
                bDirty = true;
            }

            // Body
            sProp = "Body";
            if (!bDetectOnly && MergePropBody((RDOMail)Item1, (RDOMail)Item2)) {
                bDirty = true;
            }

            // Categories
            sProp = "Categories";
            if (!bDetectOnly && MergePropCategories((RDOMail)Item1, (RDOMail)Item2)) {
                bDirty = true;
            }

            // Companies
            sProp = "Companies";
            if (!bDetectOnly && MergePropCompanies((RDOMail)Item1, (RDOMail)Item2)) {
                bDirty = true;
            }

            // Contacts
            sProp = "Contacts";
            if (!bDetectOnly && MergePropContacts((RDOMail)Item1, (RDOMail)Item2)) {
                bDirty = true;
            }

            // Sensitivity
            sProp = "Sensitivity";
            // Sensitivity only rises: Item1 takes Item2's level when its enum value is lower. A
            // higher Item1 level is kept and is not treated as a conflict.
            if (!bDetectOnly && Item1.Sensitivity < Item2.Sensitivity) {
                MergeLogAction(sProp, EMergeLogAction.mlaReplace, Sensitivity2Str(Item1.Sensitivity), Sensitivity2Str(Item2.Sensitivity));
                Item1.Sensitivity = Item2.Sensitivity;
                bDirty = true;
            }
            // Cleared so that an exception in the result step is logged without a stale property
            // name.
            sProp = "";

            // result
            if (!bDetectOnly) {
                // mirUpdated means at least one property of Item1 was changed in memory, and
                // mirUnchanged means none was. This method makes no Save call.
                result = bDirty ? EMergeItemsResult.mirUpdated : EMergeItemsResult.mirUnchanged;
            } else {
                result = EMergeItemsResult.mirOK;
                // Every write is guarded by !bDetectOnly, so bDirty must still be false here, and
                // the assert records any breach of that invariant.
                Globals.Log.Assert(bDirty == false, "MergeDR.MergeJournals", "Not bDirty");
            }
        }
        catch (Exception e) {
            // Any exception, from Redemption property access or from a helper, is logged with the
            // property in progress and turned into mirError instead of propagating.
            Globals.Log.Error("MergeDR.MergeJournals", e, sProp);
            result = EMergeItemsResult.mirError;
        }
        finally {
            // The finally block also runs on the early conflict returns, so each MergeLogStart is
            // paired with a MergeLogEnd that carries the final result.
            MergeLogEnd(nMode, result);
        }
        return result;
    }

    // }================================== MergeDR::MergeJournals

    #endregion
    #region Mail

    // {====================================== MergeDR::MergeMails

    private static EMergeItemsResult MergeMails(RDOMail Item1, RDOMail Item2, EMergeItemsMode nMode) {
        // Mail merge: only Subject can be filled from Item2. Recipients and the four sender fields
        // have no gap filling and must match. No property map is loaded, because no check here
        // uses IsEmptyMapiProp.
        var result = EMergeItemsResult.mirError;
        bool bDetectOnly;
        string sProp = "";
        bool bDirty = false;

        bDetectOnly = nMode == EMergeItemsMode.DetectOnly;
        try {
            MergeLogStart(Item1, Item2, nMode);

            // Subject
            sProp = "Subject";
            bool is1Empty; bool is2Empty;
            string sSubject1 = (Item1.Subject ?? string.Empty).Trim();
            string sSubject2 = (Item2.Subject ?? string.Empty).Trim();
            is1Empty = IsEmptyString(sSubject1);
            is2Empty = IsEmptyString(sSubject2);
            // Same subject rule as the other methods: fill an empty Item1 subject from Item2, and
            // treat two set subjects that differ after trimming as a conflict.
            if (is1Empty && !is2Empty && !bDetectOnly) {
                MergeLogAction(sProp, EMergeLogAction.mlaSet, Item2.Subject);
                Item1.Subject = Item2.Subject;
                bDirty = true;
            } else if (!is1Empty && !is2Empty && StrComp(sSubject1, sSubject2, true) != 0) {
                MergeLogAction(sProp, EMergeLogAction.mlaConflict, Item1.Subject, Item2.Subject);
                if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                    result = EMergeItemsResult.mirConflict;
                    return result;
                }
            }

            // Recipients
            sProp = "Recipients";
            string sMsg;
            sMsg = "";
            // IsRecipientsFullyEquals writes a description of the difference into sMsg, which
            // becomes the only detail in the log entry, so the old and new value slots are passed
            // as null.
            if (!IsRecipientsFullyEquals(Item1.Recipients, Item2.Recipients, ref sMsg, rdoItemType.olMailItem)) {
                MergeLogAction(sProp, EMergeLogAction.mlaConflict, null, null, null, sMsg);
                if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                    result = EMergeItemsResult.mirConflict;
                    return result;
                }
            }

            // SenderName + SenderEmailAddress + SentOnBehalfOfName + SentOnBehalfOfEmailAddress
            sProp = "Sender/SentOnBehalfOf";
            // The four sender checks form an else-if chain, so at most one of them is logged.
            // Example: with MergeSkipConflicts, differing names and differing addresses log only
            // SenderName. No emptiness test comes first, so a value on one side only is compared
            // as it stands.
            if (StrComp(Item1.SenderName, Item2.SenderName, true) != 0) {
                MergeLogAction("SenderName", EMergeLogAction.mlaConflict, SafeString(Item1.SenderName), SafeString(Item2.SenderName));
                if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                    result = EMergeItemsResult.mirConflict;
                    return result;
                }
            } else if (StrComp(Item1.SenderEmailAddress, Item2.SenderEmailAddress, true) != 0) {
                MergeLogAction("SenderEmailAddress", EMergeLogAction.mlaConflict, SafeString(Item1.SenderEmailAddress), SafeString(Item2.SenderEmailAddress));
                if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                    result = EMergeItemsResult.mirConflict;
                    return result;
                }
            } else if (StrComp(Item1.SentOnBehalfOfName, Item2.SentOnBehalfOfName, true) != 0) {
                MergeLogAction("SentOnBehalfOfName", EMergeLogAction.mlaConflict, SafeString(Item1.SentOnBehalfOfName), SafeString(Item2.SentOnBehalfOfName));
                if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                    result = EMergeItemsResult.mirConflict;
                    return result;
                }
            } else if (StrComp(Item1.SentOnBehalfOfEmailAddress, Item2.SentOnBehalfOfEmailAddress, true) != 0) {
                MergeLogAction("SentOnBehalfOfEmailAddress", EMergeLogAction.mlaConflict, SafeString(Item1.SentOnBehalfOfEmailAddress), SafeString(Item2.SentOnBehalfOfEmailAddress));
                if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                    result = EMergeItemsResult.mirConflict;
                    return result;
                }
            }

            // Attachments
            sProp = "Attachments";
            // Attachments, body, categories and contacts merge through the shared helpers.
            // Companies is not merged for mail.
            if (!bDetectOnly && MergePropAttachments(Item1, Item2)) {
                bDirty = true;
            }

            // Body
            sProp = "Body";
            if (!bDetectOnly && MergePropBody(Item1, Item2)) {
                bDirty = true;
            }

            // Categories
            sProp = "Categories";
            if (!bDetectOnly && MergePropCategories(Item1, Item2)) {
                bDirty = true;
            }

            // Contacts
            sProp = "Contacts";
            if (!bDetectOnly && MergePropContacts(Item1, Item2)) {
                bDirty = true;
            }

            // Importance
            sProp = "Importance";
            // Importance only rises, like Sensitivity. A lower Item2 level is ignored rather than
            // treated as a conflict.
            if (!bDetectOnly && Item1.Importance < Item2.Importance) {
                MergeLogAction(sProp, EMergeLogAction.mlaReplace, Importance2Str(Item1.Importance), Importance2Str(Item2.Importance));
                Item1.Importance = Item2.Importance;
                bDirty = true;
            }

            // Sensitivity
            sProp = "Sensitivity";
            if (!bDetectOnly && Item1.Sensitivity < Item2.Sensitivity) {
                MergeLogAction(sProp, EMergeLogAction.mlaReplace, Sensitivity2Str(Item1.Sensitivity), Sensitivity2Str(Item2.Sensitivity));
                Item1.Sensitivity = Item2.Sensitivity;
                bDirty = true;
            }
            sProp = "";

            // result
            if (!bDetectOnly) {
                // The result rule is the same as in the other methods: mirUpdated when anything
                // was written, otherwise mirUnchanged, and mirOK in DetectOnly.
                result = bDirty ? EMergeItemsResult.mirUpdated : EMergeItemsResult.mirUnchanged;
            } else {
                result = EMergeItemsResult.mirOK;
                Globals.Log.Assert(bDirty == false, "MergeDR.MergeMailItems", "Not bDirty");
            }
        }
        catch (Exception e) {
            // The log tag names MergeMailItems, so search the log under that name when tracing
            // this method.
            Globals.Log.Error("MergeDR.MergeMailItems", e, sProp);
            result = EMergeItemsResult.mirError;
        }
        finally {
            MergeLogEnd(nMode, result);
        }
        return result;
    }

    // }================================== MergeDR::MergeMails

    #endregion
    #region Tasks

    // {================================ MergeDR::MergeTasks
    private static EMergeItemsResult MergeTasks(RDOTaskItem Item1, RDOTaskItem Item2, EMergeItemsMode nMode) {
        // Task merge has the most steps. Subject, start/due dates, status and owner can conflict.
        // ActualWork, TotalWork, DateCompleted, PercentComplete, Importance and Sensitivity keep
        // the larger value. BillingInformation and Mileage are merged as "/"-separated lists, and
        // reminders go to MergePropReminder.
        var result = EMergeItemsResult.mirError;
        bool bDetectOnly;
        string sProp = "";
        bool bDirty = false;

        bDetectOnly = nMode == EMergeItemsMode.DetectOnly;
        try {
            MergeLogStart((RDOMail)Item1, (RDOMail)Item2, nMode);
            // Props supplies the descriptors for "Task.StartDate", "Task.DueDate" and
            // "Task.DateCompleted" used by the emptiness tests below.
            var Props = DuplicateRemover.Props.GetProperties(rdoItemType.olTaskItem, false);

            // Subject
            sProp = "Subject";
            bool is1Empty; bool is2Empty;
            string sSubject1 = (Item1.Subject ?? string.Empty).Trim();
            string sSubject2 = (Item2.Subject ?? string.Empty).Trim();
            is1Empty = IsEmptyString(sSubject1);
            is2Empty = IsEmptyString(sSubject2);
            if (is1Empty && is2Empty == false && !bDetectOnly) {
                MergeLogAction(sProp, EMergeLogAction.mlaSet, Item2.Subject);
                Item1.Subject = Item2.Subject;
                bDirty = true;
            } else if (is1Empty == false && !is2Empty && StrComp(sSubject1, sSubject2, true) != 0) {
                MergeLogAction(sProp, EMergeLogAction.mlaConflict, Item1.Subject, Item2.Subject);
                if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                    result = EMergeItemsResult.mirConflict;
                    return result;
                }
            }

            // StartDate/DueDate
            sProp = "StartDate/DueDate";
            // The dates are held as boxed objects so that null can stand for an unset MAPI
            // property, which a DateTime local could not express.
            object oStart1 = null;
            object oDue1 = null;
            object oStart2 = null;
            object oDue2 = null;
            object newStartDate = null;       // 'merged start date
            object newDueDate = null;         // 'merged due date
            var Prop = Props["Task.StartDate"];
            // Each date is read only when its MAPI property is present; otherwise the local stays
            // null.
            if (!IsEmptyMapiProp((RDOMail)Item1, Prop)) {
                oStart1 = Item1.StartDate;
            }
            if (!IsEmptyMapiProp((RDOMail)Item2, Prop)) {
                oStart2 = Item2.StartDate;
            }
            Prop = Props["Task.DueDate"];
            if (!IsEmptyMapiProp((RDOMail)Item1, Prop)) {
                oDue1 = Item1.DueDate;
            }
            if (!IsEmptyMapiProp((RDOMail)Item2, Prop)) {
                oDue2 = Item2.DueDate;
            }

            // merge logic for StartDate
            if (oStart1 == null && (oStart2 != null)) {
                newStartDate = oStart2;  // item 1 is empty
            } else if (oStart1 != null && oStart2 != null && (DateTime)oStart1 != (DateTime)oStart2) {
                MergeLogAction("StartDate", EMergeLogAction.mlaConflict, oStart1, oStart2);
                if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                    result = EMergeItemsResult.mirConflict;
                    return result;
                }
            }
            // merge logic for DueDate
            if (oDue1 == null && (oDue2 != null)) {
                newDueDate = oDue2;  // item 1 is empty
            } else if (oDue1 != null && oDue2 != null && (DateTime)oDue1 != (DateTime)oDue2) {
                MergeLogAction("DueDate", EMergeLogAction.mlaConflict, oDue1, oDue2);
                if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                    result = EMergeItemsResult.mirConflict;
                    return result;
                }
            }

            // check for acceptable dates
            if (newStartDate != null || newDueDate != null) {
                if (newStartDate == null) {
                    newStartDate = oStart1; // replace with item 1 date
                }
                if (newDueDate == null) {
                    newDueDate = oDue1; // replace with item 1 date
                }
                // If either half is still null, no order check is possible and the fill goes
                // ahead.
                if (newStartDate != null && newDueDate != null && (DateTime)newStartDate > (DateTime)newDueDate) {
                    // The dates are concatenated into the message text, so they appear in
                    // DateTime's default string form.
                    MergeLogAction(sProp, EMergeLogAction.mlaConflict, null, null, null, "StartDate(" + newStartDate + ") > DueDate(" + newDueDate + ")");
                    if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                        result = EMergeItemsResult.mirConflict;
                        return result;
                    }
                }

                // warning: items1 logic implies relative start/due dates to be assigned simultaneously
                if (!bDetectOnly) {
                    // update StartDate
                    if (newStartDate != null) {
                        // Skips the write when the value equals Item1's own date, as it does for
                        // the half copied from oStart1 above.
                        if (oStart1 == null || (DateTime)oStart1 != (DateTime)newStartDate) {
                            // The log records Item1's old value (empty string when unset), Item2's
                            // value and the value written.
                            MergeLogAction("StartDate", EMergeLogAction.mlaMerge, (oStart1 == null ? "" : oStart1), oStart2, newStartDate);
                            Item1.StartDate = (DateTime)newStartDate;
                            bDirty = true;
                        }
                    }
                    // update DueDate
                    if (newDueDate != null) {
                        // When newDueDate was copied from oDue1, this test finds them equal and
                        // skips the write, as for the start date.
                        if (oDue1 == null || (DateTime)oDue1 != (DateTime)newDueDate) {
                            MergeLogAction("DueDate", EMergeLogAction.mlaMerge, (oDue1 == null ? "" : oDue1), oDue2, newDueDate);
                            Item1.DueDate = (DateTime)newDueDate;
                            bDirty = true;
                        }
                    }
                }
            }

            // Status
            sProp = "Status";
            // Status has no emptiness test, so any difference is a conflict. In merge mode, dates
            // filled above are already on Item1 when this returns.
            if (Item1.Status != Item2.Status) {
                MergeLogAction(sProp, EMergeLogAction.mlaConflict, Item1.Status, Item2.Status);
                if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                    result = EMergeItemsResult.mirConflict;
                    return result;
                }
            }

            // Owner
            sProp = "Owner";
            // Owner conflicts only when both are set and differ. An owner on one side only is
            // neither copied nor reported.
            is1Empty = IsEmptyString(Item1.Owner);
            is2Empty = IsEmptyString(Item2.Owner);
            if (!is1Empty && !is2Empty) {
                if (StrComp(Item1.Owner, Item2.Owner, true) != 0) {
                    MergeLogAction(sProp, EMergeLogAction.mlaConflict, Item1.Owner, Item2.Owner);
                    if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                        result = EMergeItemsResult.mirConflict;
                        return result;
                    }
                }
            }

            // ActualWork
            sProp = "ActualWork";
            if (!bDetectOnly) {
                // The work fields treat the constant 1525252320 as empty instead of using a MAPI
                // test, and they sit inside !bDetectOnly, so they never conflict. Example: 120
                // against 90 keeps 120, and the marker against 90 sets 90. The marker in Item2
                // changes nothing.
                is1Empty = Item1.ActualWork == 1525252320;
                is2Empty = Item2.ActualWork == 1525252320;   // 'minutes
                if (is1Empty && !is2Empty) {
                    MergeLogAction(sProp, EMergeLogAction.mlaSet, Item2.ActualWork);
                    Item1.ActualWork = Item2.ActualWork;
                    bDirty = true;
                } else if (!is1Empty && !is2Empty && Item1.ActualWork < Item2.ActualWork) {
                    MergeLogAction(sProp, EMergeLogAction.mlaReplace, Item1.ActualWork, Item2.ActualWork);
                    Item1.ActualWork = Item2.ActualWork;
                    bDirty = true;
                }
            }

            // Attachments
            sProp = "Attachments";
            if (!bDetectOnly && MergePropAttachments((RDOMail)Item1, (RDOMail)Item2)) {
                bDirty = true;
            }

            // BillingInformation
            sProp = "BillingInformation";
            if (!bDetectOnly) {
                string sBill;
                // MergePropStrList combines the two "/"-separated strings into sBill through ref.
                // Its true result is the only signal that triggers the write and the dirty flag.
                sBill = SafeString(Item1.BillingInformation);
                if (MergePropStrList(ref sBill, SafeString(Item2.BillingInformation), "/", EStrCompEx.sceTextCompare, false, false, true)) {
                    MergeLogAction(sProp, EMergeLogAction.mlaMerge, SafeString(Item1.BillingInformation), SafeString(Item2.BillingInformation), sBill);
                    Item1.BillingInformation = sBill;
                    bDirty = true;
                }
            }

            // Body
            sProp = "Body";
            if (!bDetectOnly && MergePropBody((RDOMail)Item1, (RDOMail)Item2)) {
                bDirty = true;
            }

            // Categories
            sProp = "Categories";
            if (!bDetectOnly && MergePropCategories((RDOMail)Item1, (RDOMail)Item2)) {
                bDirty = true;
            }

            // Companies
            sProp = "Companies";
            if (!bDetectOnly && MergePropCompanies((RDOMail)Item1, (RDOMail)Item2)) {
                bDirty = true;
            }

            // Contacts
            sProp = "Contacts";
            if (!bDetectOnly && MergePropContacts((RDOMail)Item1, (RDOMail)Item2)) {
                bDirty = true;
            }

            // DateCompleted
            sProp = "DateCompleted";
            if (!bDetectOnly) {
                // DateCompleted is filled from Item2 when only Item2 has one. When both exist, the
                // later date wins. Example: day 3 against day 7 becomes day 7.
                Prop = Props["Task.DateCompleted"];
                is1Empty = IsEmptyMapiProp((RDOMail)Item1, Prop);
                is2Empty = IsEmptyMapiProp((RDOMail)Item2, Prop);
                if (is1Empty && !is2Empty) {
                    MergeLogAction(sProp, EMergeLogAction.mlaSet, Item2.DateCompleted);
                    Item1.DateCompleted = Item2.DateCompleted;
                    bDirty = true;
                } else if (!is1Empty && !is2Empty && Item1.DateCompleted < Item2.DateCompleted) {
                    MergeLogAction(sProp, EMergeLogAction.mlaReplace, Item1.DateCompleted, Item2.DateCompleted);
                    Item1.DateCompleted = Item2.DateCompleted;
                    bDirty = true;
                }
            }

            // Importance
            sProp = "Importance";
            if (!bDetectOnly && Item1.Importance < Item2.Importance) {
                MergeLogAction(sProp, EMergeLogAction.mlaReplace, Importance2Str(Item1.Importance), Importance2Str(Item2.Importance));
                Item1.Importance = Item2.Importance;
                bDirty = true;
            }

            // Mileage
            sProp = "Mileage";
            if (!bDetectOnly) {
                string sMileage;
                // Mileage uses the same "/" list merge and flags as BillingInformation.
                sMileage = SafeString(Item1.Mileage);
                if (MergePropStrList(ref sMileage, SafeString(Item2.Mileage), "/", EStrCompEx.sceTextCompare, false, false, true)) {
                    MergeLogAction(sProp, EMergeLogAction.mlaMerge, SafeString(Item1.Mileage), SafeString(Item2.Mileage), sMileage);
                    Item1.Mileage = sMileage;
                    bDirty = true;
                }
            }

            // PercentComplete
            sProp = "PercentComplete";
            // PercentComplete keeps the larger value. Example: 40 against 75 becomes 75, and 75
            // against 40 stays 75.
            if (!bDetectOnly && Item1.PercentComplete < Item2.PercentComplete) {
                MergeLogAction(sProp, EMergeLogAction.mlaReplace, Item1.PercentComplete, Item2.PercentComplete);
                Item1.PercentComplete = Item2.PercentComplete;
                bDirty = true;
            }

            // Reminder
            sProp = "Reminder";
            // The reminder merge is left entirely to the helper, which only feeds bDirty here.
            if (!bDetectOnly && MergePropReminder((RDOMail)Item1, (RDOMail)Item2)) {
                bDirty = true;
            }

            // Sensitivity
            sProp = "Sensitivity";
            if (!bDetectOnly && Item1.Sensitivity < Item2.Sensitivity) {
                MergeLogAction(sProp, EMergeLogAction.mlaReplace, Sensitivity2Str(Item1.Sensitivity), Sensitivity2Str(Item2.Sensitivity));
                Item1.Sensitivity = Item2.Sensitivity;
                bDirty = true;
            }

            // TotalWork
            sProp = "TotalWork";
            if (!bDetectOnly) {
                // TotalWork follows the same empty-marker and larger-value rule as ActualWork.
                is1Empty = Item1.TotalWork == 1525252320;
                is2Empty = Item2.TotalWork == 1525252320;  // 'minutes
                if (is1Empty && !is2Empty) {
                    MergeLogAction(sProp, EMergeLogAction.mlaSet, Item2.TotalWork);
                    Item1.TotalWork = Item2.TotalWork;
                    bDirty = true;
                } else if (!is1Empty && !is2Empty && Item1.TotalWork < Item2.TotalWork) {
                    MergeLogAction(sProp, EMergeLogAction.mlaReplace, Item1.TotalWork, Item2.TotalWork);
                    Item1.TotalWork = Item2.TotalWork;
                    bDirty = true;
                }
            }
            sProp = "";

            // result
            if (!bDetectOnly) {
                result = bDirty ? EMergeItemsResult.mirUpdated : EMergeItemsResult.mirUnchanged;
            } else {
                result = EMergeItemsResult.mirOK;
                // The DetectOnly invariant holds here too, because every task write above is
                // guarded by !bDetectOnly.
                Globals.Log.Assert(bDirty == false, "MergeDR.MergeTaskItems", "Not bDirty");
            }
        }
        catch (Exception e) {
            // The property recorded in sProp pinpoints which task step threw; "StartDate/DueDate"
            // covers both date fields and the order check.
            Globals.Log.Error("MergeDR.MergeTaskItems", e, sProp);
            result = EMergeItemsResult.mirError;
        }
        finally {
            MergeLogEnd(nMode, result);
        }
        return result;
    }
    // }============================== MergeDR::MergeTasks

    #endregion
    #region Note

    // {======================================== MergeDR::MergeNotes
    private static EMergeItemsResult MergeNotes(RDONoteItem Item1, RDONoteItem Item2, EMergeItemsMode nMode) {
        // Note merge: only Subject can conflict, and unlike the other three methods, an empty
        // Item1 subject is not filled from Item2. Attachments, body, categories, contacts and
        // sensitivity merge as in the other methods.
        var result = EMergeItemsResult.mirError;
        bool bDetectOnly;
        string sProp = "";
        bool bDirty = false;

        bDetectOnly = nMode == EMergeItemsMode.DetectOnly;
        try {
            MergeLogStart((RDOMail)Item1, (RDOMail)Item2, nMode);

            // Subject
            sProp = "Subject";
            bool is1Empty; bool is2Empty;
            string sSubject1 = (Item1.Subject ?? string.Empty).Trim();
            string sSubject2 = (Item2.Subject ?? string.Empty).Trim();
            is1Empty = IsEmptyString(sSubject1);
            is2Empty = IsEmptyString(sSubject2);
            // Only the case where both subjects are set and differ is handled. With one side
            // empty, nothing is logged or changed.
            if (!is1Empty && !is2Empty && StrComp(sSubject1, sSubject2, true) != 0) {
                MergeLogAction(sProp, EMergeLogAction.mlaConflict, Item1.Subject, Item2.Subject);
                if (nMode != EMergeItemsMode.MergeSkipConflicts) {
                    result = EMergeItemsResult.mirConflict;
                    return result;
                }
            }

            // Attachments
            sProp = "Attachments";
            if (!bDetectOnly && MergePropAttachments((RDOMail)Item1, (RDOMail)Item2)) {
                bDirty = true;
            }

            // Body
            sProp = "Body";
            if (!bDetectOnly && MergePropBody((RDOMail)Item1, (RDOMail)Item2)) {
                bDirty = true;
            }

            // Categories
            sProp = "Categories";
            if (!bDetectOnly && MergePropCategories((RDOMail)Item1, (RDOMail)Item2)) {
                bDirty = true;
            }

            // Contacts
            sProp = "Contacts";
            if (!bDetectOnly && MergePropContacts((RDOMail)Item1, (RDOMail)Item2)) {
                bDirty = true;
            }

            // Sensitivity
            sProp = "Sensitivity";
            // Sensitivity only rises, so a note's stricter level in Item1 is never lowered by the
            // merge.
            if (!bDetectOnly && Item1.Sensitivity < Item2.Sensitivity) {
                MergeLogAction(sProp, EMergeLogAction.mlaReplace, Sensitivity2Str(Item1.Sensitivity), Sensitivity2Str(Item2.Sensitivity));
                Item1.Sensitivity = Item2.Sensitivity;
                bDirty = true;
            }
            sProp = "";

            // result
            if (!bDetectOnly) {
                // Notes can still end as mirUpdated even though no text property is copied, since
                // the helpers and Sensitivity may change Item1.
                result = bDirty ? EMergeItemsResult.mirUpdated : EMergeItemsResult.mirUnchanged;
            } else {
                result = EMergeItemsResult.mirOK;
                Globals.Log.Assert(bDirty == false, "MergeDR.MergeNoteItems", "Not bDirty");
            }
        }
        catch (Exception e) {
            Globals.Log.Error("MergeDR.MergeNoteItems", e, sProp);
            result = EMergeItemsResult.mirError;
        }
        finally {
            // MergeLogEnd receives mirError, mirConflict, mirOK, mirUpdated or mirUnchanged,
            // whichever path set result last.
            MergeLogEnd(nMode, result);
        }
        return result;
    }
    // }==================================== MergeDR::MergeNotes

    #endregion
}
}
