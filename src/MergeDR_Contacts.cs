/*
 * Compares two Redemption contact items property by property to decide whether they are duplicates
 * and, when the mode allows, copies or combines Item2's values into Item1. MergeContacts walks a
 * fixed sequence of properties. Each step may write Item1, set the merged flag, or record a
 * conflict by bumping a counter and appending a name such as Contact.FirstName to the
 * semicolon-separated sConflicts. In Merge mode the first conflict turns the mode into DetectOnly,
 * so later steps stop writing while earlier writes stay on Item1. A non-null similar-contacts
 * options object turns on looser name and company rules; it is filled from Item1 by the first call
 * that finds it uninitialized, so it carries state from call to call.
 */
using System;
using System.Windows.Forms;
using Redemption;

namespace DuplicateRemover
{
internal static partial class MergeDR
{
    ////////////////////////////////
    // contacts merging/detecting
    private static EMergeItemsResult MergeContacts(Redemption.RDOContactItem Item1, Redemption.RDOContactItem Item2, EMergeItemsMode eMode, TSimilarContactsMergeOptions oSO, out string sConflicts) // throw()
    {
        // ret stays mirError only when an exception is caught or the closing switch meets a mode
        // it does not know. Every other path runs that switch and assigns ret there.
        EMergeItemsResult ret = EMergeItemsResult.mirError;
        // Keeps the mode the caller asked for. eMode can drop from Merge to DetectOnly partway
        // through, and the closing switch compares the two to tell a requested DetectOnly from one
        // reached because of a conflict.
        EMergeItemsMode eStartMode = eMode;
        // Conflict counter. Each recorded conflict adds one here and one name to sConflicts. In
        // DetectOnly a positive count picks the lower result value. In Merge a positive count
        // should already have changed the mode.
        int n_CC = 0;
        // Names the step in progress. It is set before each property so the catch block can log
        // which property was being handled when something threw. The Company, Department and
        // OfficeLocation labels also carry the rule in force.
        string sCurrProp = "";
        // A non-null options object means the similar-contacts rules apply. The assert below ties
        // this to MergeSkipConflicts mode.
        bool bSimilarMode = (null != oSO);
        // Becomes true only on an actual write to Item1 or on a merging helper reporting success.
        // Every such place first checks that eMode is not DetectOnly, so in a requested DetectOnly
        // run it stays false.
        bool bIsMerged = false;
        CCompareProperties Compares;
        CCompareProperty Compare;
        EContactType eContactType1;
        EContactType eContactType2;
        bool bCompanyContactsMode;
        string sNewStr;
        string sFirst1, sLast1;
        bool bSwap, bIsEmpty1, bIsEmpty2;
        DateTime dt;
        string sLast2;
        // The wrappers start as null so the cleanup after the catch block can tell whether each
        // one was built before any exception.
        RdoContactProps contact1Props = null;
        RdoContactProps contact2Props = null;

        // Similar options are only valid with MergeSkipConflicts. That mode never switches to
        // DetectOnly, so the similar rules can both settle a difference and write the longer value
        // in the same pass.
        Globals.Log.Assert(null == oSO || EMergeItemsMode.MergeSkipConflicts == eMode, "MergeDR.MergeItems_Contacts", "SimilarContacts merge mode");
        // Stays null when nothing conflicts. Each conflict appends its name after a semicolon. For
        // example, conflicts on the first name and then the birthday leave
        // "Contact.FirstName;Contact.Birthday".
        sConflicts = null;
        try
        {
        // Opens the log block that MergeLogEnd closes near the end. MergeLogEnd runs after the
        // try/catch, so the block is closed even when a step throws.
        MergeLogStart((RDOMail)Item1, (RDOMail)Item2, eMode);
        // Property descriptors for contact items. They are looked up by key for Birthday,
        // Anniversary and Gender so that emptiness is tested through the stored MAPI property.
        Compares = Props.GetProperties(rdoItemType.olContactItem, false);

        // Both wrappers are shared by the Title, Addresses, Emails and Phones helpers and must be
        // released with Done once the walk ends.
        contact1Props = new RdoContactProps(Item1);
        contact2Props = new RdoContactProps(Item2);

        // Runs once per options object. The flags record whether the first Item1 this object saw
        // lacked a first name, last name or company. Later calls reuse those flags, so the
        // StartsWith and OneMissChar rules apply to a field only when that first contact's field
        // was empty.
        if (bSimilarMode && !oSO.bInitialized)
        {
            sCurrProp = "InitializingSimilarOptions";
            oSO.bOriginalFirstIsEmpty = IsEmptyString(Item1.FirstName);
            oSO.bOriginalLastIsEmpty = IsEmptyString(Item1.LastName);
            oSO.bOriginalCompanyIsEmpty = IsEmptyString(Item1.CompanyName);
            oSO.bInitialized = true;
        }

        sCurrProp = "ContactType";
        // Both types are read before any write, so the company or personal rule chosen below does
        // not depend on values copied later in this call.
        eContactType1 = GetContactType(Item1);
        eContactType2 = GetContactType(Item2);
        // Types conflict only when both are known and differ. For example, company against
        // personal is a conflict, while company against an empty contact is not.
        if (eContactType1 != eContactType2 && EContactType.ctEmptyContact != eContactType1 && EContactType.ctEmptyContact != eContactType2)
        {
            MergeLogAction(sCurrProp, EMergeLogAction.mlaConflict, ContactType2Str(eContactType1), ContactType2Str(eContactType2));
            n_CC++;
            sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.Type");
            // In Merge mode any conflict stops further writes by downgrading to detection.
            // MergeSkipConflicts keeps its mode and keeps writing.
            if (EMergeItemsMode.Merge == eMode) // RuleMode
            {
                eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
            }
        }
        // Personal takes priority. A personal contact paired with a company contact uses the
        // personal rules, even though that pair was just recorded as a type conflict.
        if (EContactType.ctPersonalContact == eContactType1 || EContactType.ctPersonalContact == eContactType2)
        {
            bCompanyContactsMode = false;
        }
        else if (EContactType.ctCompanyContact == eContactType1 || EContactType.ctCompanyContact == eContactType2)
        {
            bCompanyContactsMode = true;
        }
        else
        {
            // Reached when neither type is personal or company. The assert expects both to be
            // empty, and the personal rules are used.
            Globals.Log.Assert(EContactType.ctEmptyContact == eContactType1 && EContactType.ctEmptyContact == eContactType2, "MergeDR.MergeItems_Contacts", "1480");
            bCompanyContactsMode = false;
        }

        // first&last need compare w/ both orders of 1&2
        sCurrProp = "FirstName+LastName";
        // From here on sNewStr and sLast2 hold Item2's first and last name, not merge results.
        // sFirst1 and sLast1 hold Item1's names as read now, before any write below.
        sFirst1 = Item1.FirstName; sLast1 = Item1.LastName;
        sNewStr = Item2.FirstName;
        sLast2 = Item2.LastName;
        // The tests below run in order and stop at the first match. A same-position match on the
        // last name or the first name wins before any cross match, so a swap is chosen only when
        // neither same-position pair matches.
        bSwap = false;
        // For example, with Item1 John/Smith and Item2 Smith/John, the last names differ and the
        // first names differ. The third test then finds Item1's last name "Smith" equal to Item2's
        // first name and sets bSwap.
        if (!IsEmptyString(sLast1) && !IsEmptyString(sLast2) && 0 == StrComp(sLast1, sLast2, true))
        {
            bSwap = false;
        }
        else if (!IsEmptyString(sFirst1) && !IsEmptyString(sNewStr) && 0 == StrComp(sFirst1, sNewStr, true))  // first is not empty, the same as first2 in DB
        {
            bSwap = false;
        }
        else if (!IsEmptyString(sLast1) && !IsEmptyString(sNewStr) && 0 == StrComp(sLast1, sNewStr, true))  // last is the same as first in DB
        {
            bSwap = true;
        }
        else if (!IsEmptyString(sFirst1) && !IsEmptyString(sLast2) && 0 == StrComp(sFirst1, sLast2, true))  // first is the same as last2 in DB
        {
            bSwap = true;
        } 
        else
        {
            bSwap = false;
        }

        if (bSwap)
        {
            // The swap exchanges only the local copies of Item2's names. Item2 itself is not
            // written. After the example above, sNewStr is "John" and sLast2 is "Smith", so
            // neither name conflicts.
            MergeLogComments("Duplicate has reversed first&last names");
            string sTmp = sNewStr; sNewStr = sLast2; sLast2 = sTmp;
        }

        sCurrProp = "FirstName";
        // Tests the first name captured before any write. An earlier set of Item1.FirstName
        // therefore cannot change the outcome of this comparison.
        bIsEmpty1 = IsEmptyString(sFirst1);
        bIsEmpty2 = IsEmptyString(sNewStr);
        // A value is copied only into an empty Item1 field and only while writes are
        // allowed. An empty Item2 value never clears Item1.
        if (bIsEmpty1 && !bIsEmpty2 && EMergeItemsMode.DetectOnly != eMode)
        {
            MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, sNewStr);
            Item1.FirstName = sNewStr;
            bIsMerged = true;
        }
        else if (!bIsEmpty1 && !bIsEmpty2 && 0 != StrComp(sFirst1, sNewStr, true))
        {
            // Only two differing non-empty values reach this branch. An empty side never counts as
            // a conflict. In DetectOnly an empty Item1 with a non-empty Item2 is neither written
            // nor counted. A difference counts as a conflict unless a similar rule below settles
            // it.
            bool bConflict = true;
            // The similar rules apply only in similar mode and only when the group's first contact
            // had no first name, per the flag stored at initialization.
            if (bSimilarMode && oSO.bOriginalFirstIsEmpty)
            {
                // The comparison ignores case. With Item1 "Alexander" and Item2 "Alex", Item1
                // already holds the longer value and is left alone. With the values reversed, the
                // next branch replaces "Alex" with "Alexander".
                if (sFirst1.StartsWith(sNewStr, StringComparison.OrdinalIgnoreCase))
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaLeave, sFirst1, sNewStr, null, "similar rule \"StartWith\": leave prev longest duplicate value");
                    bConflict = false;
                }
                else if (sNewStr.StartsWith(sFirst1, StringComparison.OrdinalIgnoreCase))
                {
                    // In similar mode the asserted MergeSkipConflicts mode passes this check. Even
                    // without a write, bConflict is cleared because the two values count as the
                    // same name.
                    if (EMergeItemsMode.DetectOnly != eMode)
                    {
                        MergeLogAction(sCurrProp, EMergeLogAction.mlaReplace, sFirst1, sNewStr, null, "similar rule \"StartWith\": replace prev duplicate value with longest");
                        Item1.FirstName = sNewStr;
                        bIsMerged = true;
                    }
                    bConflict = false;
                }
                else if (StrOneMissChar(sFirst1, sNewStr))
                {
                    // When StrOneMissChar accepts the pair, the longer value is kept and equal
                    // lengths take Item2's value. With Item1 "Jon" and Item2 "John", lengths 3 and
                    // 4 lead to the else branch, and Item1 becomes "John" when writes are allowed.
                    if (sFirst1.Length > sNewStr.Length)
                    {
                        MergeLogAction(sCurrProp, EMergeLogAction.mlaLeave, sFirst1, sNewStr, null, "similar rule \"OneMissChar\": leave prev longest duplicate value");
                        bConflict = false;
                    }
                    else
                    {
                        if (EMergeItemsMode.DetectOnly != eMode)
                        {
                            MergeLogAction(sCurrProp, EMergeLogAction.mlaReplace, sFirst1, sNewStr, null, "similar rule \"OneMissChar\": replace prev duplicate value with longest");
                            Item1.FirstName = sNewStr;
                            bIsMerged = true;
                        }
                        bConflict = false;
                    }
                }
            }
            // Reached when similar mode is off, the stored first-name flag is false, or none of
            // the three rules matched.
            if (bConflict)
            {
                MergeLogAction(sCurrProp, EMergeLogAction.mlaConflict, sFirst1, sNewStr);
                n_CC++;
                sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.FirstName");
                if (EMergeItemsMode.Merge == eMode)
                {
                    eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                }
            }
        }

        sCurrProp = "MiddleName";
        // The middle name is read directly from both items and uses the plain rule. It fills an
        // empty Item1 or records a conflict on differing non-empty values, with no swap and no
        // similar rules.
        bIsEmpty1 = IsEmptyString(Item1.MiddleName);
        bIsEmpty2 = IsEmptyString(Item2.MiddleName);
        if (bIsEmpty1 && !bIsEmpty2 && EMergeItemsMode.DetectOnly != eMode)
        {
            MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.MiddleName);
            Item1.MiddleName = Item2.MiddleName;
            bIsMerged = true;
        }
        else if (!bIsEmpty1 && !bIsEmpty2 && 0 != StrComp(Item1.MiddleName, Item2.MiddleName, true))
        {
            MergeLogAction(sCurrProp, EMergeLogAction.mlaConflict, Item1.MiddleName, Item2.MiddleName);
            n_CC++;
            sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.MiddleName");
            if (EMergeItemsMode.Merge == eMode)
            {
                eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
            }
        }

        sCurrProp = "LastName";
        // Uses the captured sLast1 and the possibly swapped sLast2, so a reversed duplicate
        // compares last name with last name. The similar rules mirror the first-name block but
        // depend on the stored last-name flag.
        bIsEmpty1 = IsEmptyString(sLast1);
        bIsEmpty2 = IsEmptyString(sLast2);
        if (bIsEmpty1 && !bIsEmpty2 && EMergeItemsMode.DetectOnly != eMode)
        {
            MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, sLast2);
            Item1.LastName = sLast2;
            bIsMerged = true;
        }
        else if (!bIsEmpty1 && !bIsEmpty2 && 0 != StrComp(sLast1, sLast2, true))
        {
            bool bConflict = true;
            // Same three similar rules as for the first name, in the same order: Item1 starts with
            // Item2, Item2 starts with Item1, then one missing character with the longer value
            // kept.
            if (bSimilarMode && oSO.bOriginalLastIsEmpty)
            {
                if (sLast1.StartsWith(sLast2, StringComparison.OrdinalIgnoreCase))
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaLeave, sLast1, sLast2, null, "similar rule \"StartWith\": leave prev longest duplicate value");
                    bConflict = false;
                }
                else if (sLast2.StartsWith(sLast1, StringComparison.OrdinalIgnoreCase))
                {
                    if (EMergeItemsMode.DetectOnly != eMode)
                    {
                        MergeLogAction(sCurrProp, EMergeLogAction.mlaReplace, sLast1, sLast2, null, "similar rule \"StartWith\": replace prev duplicate value with longest");
                        Item1.LastName = sLast2;
                        bIsMerged = true;
                    }
                    bConflict = false;
                }
                else if (StrOneMissChar(sLast1, sLast2))
                {
                    if (sLast1.Length > sLast2.Length)
                    {
                        MergeLogAction(sCurrProp, EMergeLogAction.mlaLeave, sLast1, sLast2, null, "similar rule \"OneMissChar\": leave prev longest duplicate value");
                        bConflict = false;
                    }
                    else
                    {
                        if (EMergeItemsMode.DetectOnly != eMode)
                        {
                            MergeLogAction(sCurrProp, EMergeLogAction.mlaReplace, sLast1, sLast2, null, "similar rule \"OneMissChar\": replace prev duplicate value with longest");
                            Item1.LastName = sLast2;
                            bIsMerged = true;
                        }
                        bConflict = false;
                    }
                }
            }
            if (bConflict)
            {
                MergeLogAction(sCurrProp, EMergeLogAction.mlaConflict, sLast1, sLast2);
                n_CC++;
                sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.LastName");
                if (EMergeItemsMode.Merge == eMode)
                {
                    eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                }
            }
        }

        sCurrProp = "Birthday";
        // Emptiness is decided from the MAPI property through the descriptor rather than from the
        // DateTime the Birthday getter returns.
        Compare = Compares["Contact.Birthday"];
        bIsEmpty1 = IsEmptyMapiProp((RDOMail)Item1, Compare);
        bIsEmpty2 = IsEmptyMapiProp((RDOMail)Item2, Compare);
        if (bIsEmpty1 && !bIsEmpty2 && EMergeItemsMode.DetectOnly != eMode)
        {
            MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.Birthday);
            Item1.Birthday = Item2.Birthday;
            bIsMerged = true;
        }
        else if (!bIsEmpty1 && !bIsEmpty2)
        {
            // dt starts as Item1's date and is passed by ref. mirOK means the helper produced a
            // merged date in dt to write. mirNone keeps Item1's date, and mirConflict records a
            // conflict. Equal dates skip the helper entirely.
            dt = Item1.Birthday;
            if (dt != Item2.Birthday)
            {
                switch (MergePropBirthdayOrAnniversary(ref dt, Item2.Birthday))
                {
                    case EMergeItemsResult.mirOK:
                        if (EMergeItemsMode.DetectOnly != eMode)
                        {
                            // The log receives Item1's old date before the assignment, so it shows
                            // the old and new values side by side.
                            MergeLogAction(sCurrProp, EMergeLogAction.mlaReplace, Item1.Birthday, dt);
                            Item1.Birthday = dt;
                            bIsMerged = true;
                        }
                        break;
                    case EMergeItemsResult.mirNone:
                        MergeLogAction(sCurrProp, EMergeLogAction.mlaLeave, Item1.Birthday, Item2.Birthday);
                        break;
                    case EMergeItemsResult.mirConflict:
                        MergeLogAction(sCurrProp, EMergeLogAction.mlaConflict, Item1.Birthday, Item2.Birthday);
                        n_CC++;
                        sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.Birthday");
                        if (EMergeItemsMode.Merge == eMode)
                        {
                            eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                        }
                        break;
                    default:
                        // An unexpected result is raised as an exception. The catch below turns it
                        // into mirError with sCurrProp naming this step.
                        throw new Exception("MergePropBirthdayOrAnniversary return unknown value");
                }
            }
        }

        sCurrProp = "Anniversary";
        // The anniversary follows the birthday steps exactly, with its own descriptor and its own
        // conflict name.
        Compare = Compares["Contact.Anniversary"];
        bIsEmpty1 = IsEmptyMapiProp((RDOMail)Item1, Compare);
        bIsEmpty2 = IsEmptyMapiProp((RDOMail)Item2, Compare);
        if (bIsEmpty1 && !bIsEmpty2 && EMergeItemsMode.DetectOnly != eMode)
        {
            MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.Anniversary);
            Item1.Anniversary = Item2.Anniversary;
            bIsMerged = true;
        }
        else if (!bIsEmpty1 && !bIsEmpty2)
        {
            dt = Item1.Anniversary;
            if (dt != Item2.Anniversary)
            {
                switch (MergePropBirthdayOrAnniversary(ref dt, Item2.Anniversary))
                {
                    case EMergeItemsResult.mirOK:
                        if (EMergeItemsMode.DetectOnly != eMode)
                        {
                            MergeLogAction(sCurrProp, EMergeLogAction.mlaReplace, Item1.Anniversary, dt);
                            Item1.Anniversary = dt;
                            bIsMerged = true;
                        }
                        break;
                    case EMergeItemsResult.mirNone:
                        MergeLogAction(sCurrProp, EMergeLogAction.mlaLeave, Item1.Anniversary, Item2.Anniversary);
                        break;
                    case EMergeItemsResult.mirConflict:
                        MergeLogAction(sCurrProp, EMergeLogAction.mlaConflict, Item1.Anniversary, Item2.Anniversary);
                        n_CC++;
                        sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.Anniversary");
                        if (EMergeItemsMode.Merge == eMode)
                        {
                            eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                        }
                        break;
                    default:
                        throw new Exception("MergePropBirthdayOrAnniversary return unknown value");
                }
            }
        }

        sCurrProp = "Title";
        // The helper gets only whether writes are blocked, as a bool computed at this moment, and
        // works on the two wrappers. This method records the outcome. mirOK counts as a merge only
        // outside DetectOnly.
        switch (MergePropContactTitle(contact1Props, contact2Props, EMergeItemsMode.DetectOnly == eMode))
        {
            default:
                throw new Exception("Unknown ret value");
            case EMergeItemsResult.mirOK:
                if (EMergeItemsMode.DetectOnly != eMode)
                {
                    bIsMerged = true;
                }
                // Every non-throwing result falls into mirNone, where the rest of the walk is
                // nested. Addresses, Emails and Phones repeat this pattern, so the remaining steps
                // run exactly once whatever each helper returns.
                goto case EMergeItemsResult.mirNone;
            case EMergeItemsResult.mirConflict:
                n_CC++;
                sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.Title");
                if (EMergeItemsMode.Merge == eMode)
                {
                    eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                }
                goto case EMergeItemsResult.mirNone;
            case EMergeItemsResult.mirNone:
                // Suffix, IMAddress and NickName use the plain rule. They fill an empty Item1 from
                // Item2 and record a conflict on differing non-empty values.
                sCurrProp = "Suffix";
                bIsEmpty1 = IsEmptyString(Item1.Suffix);
                bIsEmpty2 = IsEmptyString(Item2.Suffix);
                if (bIsEmpty1 && !bIsEmpty2 && EMergeItemsMode.DetectOnly != eMode)
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.Suffix);
                    Item1.Suffix = Item2.Suffix;
                    bIsMerged = true;
                }
                else if (!bIsEmpty1 && !bIsEmpty2 && 0 != StrComp(Item1.Suffix, Item2.Suffix, true))
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaConflict, Item1.Suffix, Item2.Suffix);
                    n_CC++;
                    sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.Suffix");
                    if (EMergeItemsMode.Merge == eMode)
                    {
                        eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                    }
                }

                sCurrProp = "IMAddress";
                bIsEmpty1 = IsEmptyString(Item1.IMAddress);
                bIsEmpty2 = IsEmptyString(Item2.IMAddress);
                if (bIsEmpty1 && !bIsEmpty2 && EMergeItemsMode.DetectOnly != eMode)
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.IMAddress);
                    Item1.IMAddress = Item2.IMAddress;
                    bIsMerged = true;
                }
                else if (!bIsEmpty1 && !bIsEmpty2 && 0 != StrComp(Item1.IMAddress, Item2.IMAddress, true))
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaConflict, Item1.IMAddress, Item2.IMAddress);
                    n_CC++;
                    sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.IMAddress");
                    if (EMergeItemsMode.Merge == eMode)
                    {
                        eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                    }
                }

                sCurrProp = "NickName";
                bIsEmpty1 = IsEmptyString(Item1.NickName);
                bIsEmpty2 = IsEmptyString(Item2.NickName);
                if (bIsEmpty1 && !bIsEmpty2 && EMergeItemsMode.DetectOnly != eMode)
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.NickName);
                    Item1.NickName = Item2.NickName;
                    bIsMerged = true;
                }
                else if (!bIsEmpty1 && !bIsEmpty2 && 0 != StrComp(Item1.NickName, Item2.NickName, true))
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaConflict, Item1.NickName, Item2.NickName);
                    n_CC++;
                    sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.NickName");
                    if (EMergeItemsMode.Merge == eMode)
                    {
                        eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                    }
                }

                sCurrProp = "CustomerID";
                // Differing customer IDs count as a conflict, so two contacts with different IDs
                // never come out of DetectOnly with the no-conflict result.
                bIsEmpty1 = IsEmptyString(Item1.CustomerID);
                bIsEmpty2 = IsEmptyString(Item2.CustomerID);
                if (bIsEmpty1 && !bIsEmpty2 && EMergeItemsMode.DetectOnly != eMode)
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.CustomerID);
                    Item1.CustomerID = Item2.CustomerID;
                    bIsMerged = true;
                }
                else if (!bIsEmpty1 && !bIsEmpty2 && 0 != StrComp(Item1.CustomerID, Item2.CustomerID, true))
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaConflict, Item1.CustomerID, Item2.CustomerID);
                    n_CC++;
                    sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.CustomerID");
                    if (EMergeItemsMode.Merge == eMode)
                    {
                        eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                    }
                }

                sCurrProp = "GovernmentIDNumber";
                // A different government ID number is treated the same way: a conflict, never a
                // merge.
                bIsEmpty1 = IsEmptyString(Item1.GovernmentIDNumber);
                bIsEmpty2 = IsEmptyString(Item2.GovernmentIDNumber);
                if (bIsEmpty1 && !bIsEmpty2 && EMergeItemsMode.DetectOnly != eMode)
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.GovernmentIDNumber);
                    Item1.GovernmentIDNumber = Item2.GovernmentIDNumber;
                    bIsMerged = true;
                }
                else if (!bIsEmpty1 && !bIsEmpty2 && 0 != StrComp(Item1.GovernmentIDNumber, Item2.GovernmentIDNumber, true))
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaConflict, Item1.GovernmentIDNumber, Item2.GovernmentIDNumber);
                    n_CC++;
                    sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.GovernmentIDNumber");
                    if (EMergeItemsMode.Merge == eMode)
                    {
                        eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                    }
                }

                sCurrProp = "Gender";
                Compare = Compares["Contact.Gender"];
                // For Gender, olUnspecified plays the role of an empty value. Gender2Str is used
                // only to make the log text readable.
                bIsEmpty1 = (rdoGender.olUnspecified == Item1.Gender);
                bIsEmpty2 = (rdoGender.olUnspecified == Item2.Gender);
                if (bIsEmpty1 && !bIsEmpty2 && EMergeItemsMode.DetectOnly != eMode)
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Gender2Str(Item2.Gender));
                    Item1.Gender = Item2.Gender;
                    bIsMerged = true;
                }
                else if (!bIsEmpty1 && !bIsEmpty2 && Item1.Gender != Item2.Gender)
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaConflict, Gender2Str(Item1.Gender), Gender2Str(Item2.Gender));
                    n_CC++;
                    sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.Gender");
                    if (EMergeItemsMode.Merge == eMode)
                    {
                        eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                    }
                }

                // The label records which rule set applies, so log lines for the same property can
                // be told apart.
                sCurrProp = "CompanyName" + (bCompanyContactsMode ? "(CompanyContactsRule)" : "(PersonalContactsRule)");
                bIsEmpty1 = IsEmptyString(Item1.CompanyName);
                bIsEmpty2 = IsEmptyString(Item2.CompanyName);
                if (bIsEmpty1 && !bIsEmpty2 && EMergeItemsMode.DetectOnly != eMode) // DetectOnly means no dup found
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.CompanyName);
                    Item1.CompanyName = Item2.CompanyName;
                    bIsMerged = true;
                }
                else if (!bIsEmpty1 && !bIsEmpty2 && 0 != StrComp(Item1.CompanyName, Item2.CompanyName, true))
                {
                    // Under the company rules a differing company name is a conflict. The only way
                    // out is the OneMissChar rule; StartsWith is not applied to company names.
                    if (bCompanyContactsMode)
                    {
                        bool bDetectConflict = true;
                        // Company mode is chosen only when neither type is personal, and this
                        // assert checks that.
                        Globals.Log.Assert(EContactType.ctPersonalContact != eContactType1 && EContactType.ctPersonalContact != eContactType2, "MergeDR.MergeItems_Contacts", "Company582");
                        // Needs similar mode, the stored flag that the group's first contact had
                        // no company, and StrOneMissChar accepting the pair. As with names, the
                        // longer value is kept and equal lengths take Item2's.
                        if (bSimilarMode && oSO.bOriginalCompanyIsEmpty && StrOneMissChar(Item1.CompanyName, Item2.CompanyName))
                        {
                            if (Item1.CompanyName.Length > Item2.CompanyName.Length)
                            {
                                MergeLogAction(sCurrProp, EMergeLogAction.mlaLeave, Item1.CompanyName, Item2.CompanyName, null, "similar rule \"OneMissChar\": leave prev longest duplicate value");
                                bDetectConflict = false;
                            }
                            else
                            {
                                if (EMergeItemsMode.DetectOnly != eMode)
                                {
                                    MergeLogAction(sCurrProp, EMergeLogAction.mlaReplace, Item1.CompanyName, Item2.CompanyName, null, "similar rule \"OneMissChar\": replace prev duplicate value with longest");
                                    Item1.CompanyName = Item2.CompanyName;
                                    bIsMerged = true;
                                }
                                bDetectConflict = false;
                            }
                        }
                        if (bDetectConflict)
                        {
                            MergeLogAction(sCurrProp, EMergeLogAction.mlaConflict, Item1.CompanyName, Item2.CompanyName);
                            n_CC++;
                            sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.CompanyName");
                            if (EMergeItemsMode.Merge == eMode)
                            {
                                eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                            }
                        }
                    }
                    else
                    {
                        // Under the personal rules differing company names are never a conflict.
                        // DetectOnly skips ahead to the label without writing. Merge asserts that
                        // no company contact is involved: a company paired with a personal contact
                        // would have recorded a type conflict and left Merge, and personal mode
                        // excludes company with empty. MergeSkipConflicts simply merges.
                        switch (eMode)
                        {
                            default:
                                Globals.Log.Assert(EContactType.ctCompanyContact != eContactType1 && EContactType.ctCompanyContact != eContactType2, "MergeDR.MergeItems_Contacts", "Company589");
                                break;
                            case EMergeItemsMode.DetectOnly:
                                goto CompanyNameEnd;
                            case EMergeItemsMode.MergeSkipConflicts:
                                break;
                        }
                        // Starts from Item1's value and asks MergePropStrList to combine in
                        // Item2's value with "/" as separator. Item1 is written and logged only
                        // when the call returns true.
                        sNewStr = Item1.CompanyName;
                        if (MergePropStrList(ref sNewStr, Item2.CompanyName, "/", EStrCompEx.sceTextCompare, false, false, true))
                        {
                            MergeLogAction(sCurrProp, EMergeLogAction.mlaMerge, Item1.CompanyName, Item2.CompanyName, sNewStr);
                            Item1.CompanyName = sNewStr;
                            bIsMerged = true;
                        }
                    }
                }
                // Jump target for the DetectOnly case above, so no company write happens in that
                // mode.
                CompanyNameEnd:

                sCurrProp = "Department" + (bCompanyContactsMode ? "(CompanyContactsRule)" : "(PersonalContactsRule)");
                // Department uses the same two rule sets as CompanyName. Under the company rules
                // there is no similar-mode exception, so any difference counts as a conflict.
                bIsEmpty1 = IsEmptyString(Item1.Department);
                bIsEmpty2 = IsEmptyString(Item2.Department);
                if (bIsEmpty1 && !bIsEmpty2 && EMergeItemsMode.DetectOnly != eMode) // DetectOnly means no dup found
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.Department);
                    Item1.Department = Item2.Department;
                    bIsMerged = true;
                }
                else if (!bIsEmpty1 && !bIsEmpty2 && 0 != StrComp(Item1.Department, Item2.Department, true))
                {
                    if (bCompanyContactsMode)
                    {
                        Globals.Log.Assert(EContactType.ctPersonalContact != eContactType1 && EContactType.ctPersonalContact != eContactType2, "MergeDR.MergeItems_Contacts", "Department618");
                        MergeLogAction(sCurrProp, EMergeLogAction.mlaConflict, Item1.Department, Item2.Department);
                        n_CC++;
                        sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.Department");
                        if (EMergeItemsMode.Merge == eMode)
                        {
                            eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                        }
                    }
                    else
                    {
                        switch (eMode)
                        {
                            default:
                                Globals.Log.Assert(EContactType.ctCompanyContact != eContactType1 && EContactType.ctCompanyContact != eContactType2, "MergeDR.MergeItems_Contacts", "Department625");
                                break;
                            case EMergeItemsMode.DetectOnly:
                                goto DepartmentEnd;
                            case EMergeItemsMode.MergeSkipConflicts:
                                break;
                        }
                        sNewStr = Item1.Department;
                        if (MergePropStrList(ref sNewStr, Item2.Department, "/", EStrCompEx.sceTextCompare, false, false, true))
                        {
                            MergeLogAction(sCurrProp, EMergeLogAction.mlaMerge, Item1.Department, Item2.Department, sNewStr);
                            Item1.Department = sNewStr;
                            bIsMerged = true;
                        }
                    }
                }
                DepartmentEnd:

                sCurrProp = "OfficeLocation" + (bCompanyContactsMode ? "(CompanyContactsRule)" : "(PersonalContactsRule)");
                // OfficeLocation repeats the Department logic with its own labels and conflict
                // name.
                bIsEmpty1 = IsEmptyString(Item1.OfficeLocation);
                bIsEmpty2 = IsEmptyString(Item2.OfficeLocation);
                if (bIsEmpty1 && !bIsEmpty2 && EMergeItemsMode.DetectOnly != eMode) // DetectOnly means no dup found
                {
                    MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.OfficeLocation);
                    Item1.OfficeLocation = Item2.OfficeLocation;
                    bIsMerged = true;
                }
                else if (!bIsEmpty1 && !bIsEmpty2 && 0 != StrComp(Item1.OfficeLocation, Item2.OfficeLocation, true))
                {
                    if (bCompanyContactsMode)
                    {
                        Globals.Log.Assert(EContactType.ctPersonalContact != eContactType1 && EContactType.ctPersonalContact != eContactType2, "MergeDR.MergeItems_Contacts", "OfficeLocation655");
                        MergeLogAction(sCurrProp, EMergeLogAction.mlaConflict, Item1.OfficeLocation, Item2.OfficeLocation);
                        n_CC++;
                        sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.OfficeLocation");
                        if (EMergeItemsMode.Merge == eMode)
                        {
                            eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                        }
                    }
                    else
                    {
                        switch (eMode)
                        {
                            default:
                                Globals.Log.Assert(EContactType.ctCompanyContact != eContactType1 && EContactType.ctCompanyContact != eContactType2, "MergeDR.MergeItems_Contacts", "OfficeLocation662");
                                break;
                            case EMergeItemsMode.DetectOnly:
                                goto OfficeLocationEnd;
                            case EMergeItemsMode.MergeSkipConflicts:
                                break;
                        }
                        sNewStr = Item1.OfficeLocation;
                        if (MergePropStrList(ref sNewStr, Item2.OfficeLocation, "/", EStrCompEx.sceTextCompare, false, false, true))
                        {
                            MergeLogAction(sCurrProp, EMergeLogAction.mlaMerge, Item1.OfficeLocation, Item2.OfficeLocation, sNewStr);
                            Item1.OfficeLocation = sNewStr;
                            bIsMerged = true;
                        }
                    }
                }
                OfficeLocationEnd:

                sCurrProp = "Addresses";
                // Receives the current eMode, which may already be DetectOnly after an earlier
                // conflict. Every address difference is reported under one name,
                // Contact.AnyAddress.
                switch (MergePropContactAddresses(contact1Props, contact2Props, eMode))
                {
                    default:
                        throw new Exception("MergePropContactAddresses - Unknown ret value");
                    case EMergeItemsResult.mirOK:
                        if (EMergeItemsMode.DetectOnly != eMode)
                            bIsMerged = true;
                        goto case EMergeItemsResult.mirNone;
                    case EMergeItemsResult.mirConflict:
                        n_CC++;
                        sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.AnyAddress");
                        if (EMergeItemsMode.Merge == eMode)
                            eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                        goto case EMergeItemsResult.mirNone;
                    case EMergeItemsResult.mirNone:

                        sCurrProp = "AssistantName";
                        // AssistantName has no conflict test at all. It is skipped entirely in
                        // DetectOnly; otherwise both values go through SafeString and are combined
                        // into a "/" list.
                        if (EMergeItemsMode.DetectOnly != eMode)
                        {
                            sNewStr = SafeString(Item1.AssistantName);
                            if (MergePropStrList(ref sNewStr, SafeString(Item2.AssistantName), "/", EStrCompEx.sceTextCompare, false, false, true))
                            {
                                MergeLogAction(sCurrProp, EMergeLogAction.mlaMerge, SafeString(Item1.AssistantName), SafeString(Item2.AssistantName), sNewStr);
                                Item1.AssistantName = sNewStr;
                                bIsMerged = true;
                            }
                        }

                        sCurrProp = "Attachments";
                        // The mode test comes first, so in DetectOnly the attachment helper is not
                        // called at all. Body, Categories and Contacts follow the same rule, and
                        // none of the four can record a conflict.
                        if (EMergeItemsMode.DetectOnly != eMode && MergePropAttachments((RDOMail)Item1, (RDOMail)Item2))
                        {
                            bIsMerged = true;
                        }

                        sCurrProp = "Body";
                        if (EMergeItemsMode.DetectOnly != eMode && MergePropBody((RDOMail)Item1, (RDOMail)Item2))
                        {
                            bIsMerged = true;
                        }

                        sCurrProp = "Categories";
                        if (EMergeItemsMode.DetectOnly != eMode && MergePropCategories((RDOMail)Item1, (RDOMail)Item2))
                        {
                            bIsMerged = true;
                        }

                        sCurrProp = "Contacts";
                        if (EMergeItemsMode.DetectOnly != eMode && MergePropContacts((RDOMail)Item1, (RDOMail)Item2))
                        {
                            bIsMerged = true;
                        }

                        sCurrProp = "Emails";
                        // Same pattern as the addresses: the helper gets the current mode, and any
                        // e-mail conflict is counted once as Contact.AnyEmailAddress.
                        switch (MergePropContactEmails(contact1Props, contact2Props, eMode))
                        {
                            default:
                                throw new Exception("MergePropContactEmails - Unknown ret value");
                            case EMergeItemsResult.mirOK:
                                if (EMergeItemsMode.DetectOnly != eMode)
                                    bIsMerged = true;
                                goto case EMergeItemsResult.mirNone;
                            case EMergeItemsResult.mirConflict:
                                n_CC++;
                                sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.AnyEmailAddress");
                                if (EMergeItemsMode.Merge == eMode)
                                    eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                                goto case EMergeItemsResult.mirNone;
                            case EMergeItemsResult.mirNone:

                                sCurrProp = "JobTitle";
                                // JobTitle and ManagerName never conflict. Outside DetectOnly they
                                // are combined with "/" the same way as AssistantName.
                                if (EMergeItemsMode.DetectOnly != eMode)
                                {
                                    sNewStr = SafeString(Item1.JobTitle);
                                    if (MergePropStrList(ref sNewStr, SafeString(Item2.JobTitle), "/", EStrCompEx.sceTextCompare, false, false, true))
                                    {
                                        MergeLogAction(sCurrProp, EMergeLogAction.mlaMerge, SafeString(Item1.JobTitle), SafeString(Item2.JobTitle), sNewStr);
                                        Item1.JobTitle = sNewStr;
                                        bIsMerged = true;
                                    }
                                }

                                sCurrProp = "ManagerName";
                                if (EMergeItemsMode.DetectOnly != eMode)
                                {
                                    sNewStr = SafeString(Item1.ManagerName);
                                    if (MergePropStrList(ref sNewStr, SafeString(Item2.ManagerName), "/", EStrCompEx.sceTextCompare, false, false, true))
                                    {
                                        MergeLogAction(sCurrProp, EMergeLogAction.mlaMerge, SafeString(Item1.ManagerName), SafeString(Item2.ManagerName), sNewStr);
                                        Item1.ManagerName = sNewStr;
                                        bIsMerged = true;
                                    }
                                }

                                sCurrProp = "Phones";
                                // Phones follow the same pattern, and all phone conflicts share
                                // the name Contact.AnyPhone.
                                switch (MergePropContactPhones(contact1Props, contact2Props, eMode))
                                {
                                    default:
                                        throw new Exception("MergePropContactPhones - Unknown ret value");
                                    case EMergeItemsResult.mirOK:
                                        if (EMergeItemsMode.DetectOnly != eMode)
                                            bIsMerged = true;
                                        goto case EMergeItemsResult.mirNone;
                                    case EMergeItemsResult.mirConflict:
                                        n_CC++;
                                        sConflicts = String.Format("{0}{1}", String.IsNullOrEmpty(sConflicts) ? String.Empty : sConflicts + ";", "Contact.AnyPhone");
                                        if (EMergeItemsMode.Merge == eMode)
                                            eMode = EMergeItemsMode.DetectOnly; // detecting duplicates
                                        goto case EMergeItemsResult.mirNone;
                                    case EMergeItemsResult.mirNone:

                                        sCurrProp = "Profession";
                                        if (EMergeItemsMode.DetectOnly != eMode)
                                        {
                                            sNewStr = SafeString(Item1.Profession);
                                            if (MergePropStrList(ref sNewStr, SafeString(Item2.Profession), "/", EStrCompEx.sceTextCompare, false, false, true))
                                            {
                                                MergeLogAction(sCurrProp, EMergeLogAction.mlaMerge, SafeString(Item1.Profession), SafeString(Item2.Profession), sNewStr);
                                                Item1.Profession = sNewStr;
                                                bIsMerged = true;
                                            }
                                        }

                                        sCurrProp = "Sensitivity";
                                        // The enum values are compared as numbers. Item1 takes
                                        // Item2's sensitivity only when its own is lower, so the
                                        // merged contact keeps the higher of the two and never
                                        // drops to the lower.
                                        if (EMergeItemsMode.DetectOnly != eMode && Item1.Sensitivity < Item2.Sensitivity)
                                        {
                                            MergeLogAction(sCurrProp, EMergeLogAction.mlaReplace, Sensitivity2Str(Item1.Sensitivity), Sensitivity2Str(Item2.Sensitivity));
                                            Item1.Sensitivity = Item2.Sensitivity;
                                            bIsMerged = true;
                                        }

                                        sCurrProp = "Spouse";
                                        if (EMergeItemsMode.DetectOnly != eMode)
                                        {
                                            sNewStr = SafeString(Item1.Spouse);
                                            if (MergePropStrList(ref sNewStr, SafeString(Item2.Spouse), "/", EStrCompEx.sceTextCompare, false, false, true))
                                            {
                                                MergeLogAction(sCurrProp, EMergeLogAction.mlaMerge, SafeString(Item1.Spouse), SafeString(Item2.Spouse), sNewStr);
                                                Item1.Spouse = sNewStr;
                                                bIsMerged = true;
                                            }
                                        }

                                        sCurrProp = "WebPage:BusinessHomePage";
                                        if (EMergeItemsMode.DetectOnly != eMode)
                                        {
                                            sNewStr = SafeString(Item1.BusinessHomePage);
                                            // Home pages are combined with " / " and the URL
                                            // comparison kind, and the flags differ from the plain
                                            // text lists. The business and personal pages are
                                            // handled separately.
                                            if (MergePropStrList(ref sNewStr, SafeString(Item2.BusinessHomePage), " / ", EStrCompEx.sceHttpUrlCompare, true, false, false))
                                            {
                                                MergeLogAction(sCurrProp, EMergeLogAction.mlaMerge, SafeString(Item1.BusinessHomePage), SafeString(Item2.BusinessHomePage), sNewStr);
                                                Item1.BusinessHomePage = sNewStr;
                                                bIsMerged = true;
                                            }
                                        }

                                        sCurrProp = "WebPage:PersonalHomePage";
                                        if (EMergeItemsMode.DetectOnly != eMode)
                                        {
                                            sNewStr = SafeString(Item1.PersonalHomePage);
                                            if (MergePropStrList(ref sNewStr, SafeString(Item2.PersonalHomePage), " / ", EStrCompEx.sceHttpUrlCompare, true, false, false))
                                            {
                                                MergeLogAction(sCurrProp, EMergeLogAction.mlaMerge, SafeString(Item1.PersonalHomePage), SafeString(Item2.PersonalHomePage), sNewStr);
                                                Item1.PersonalHomePage = sNewStr;
                                                bIsMerged = true;
                                            }
                                        }

                                        sCurrProp = "Account";
                                        if (EMergeItemsMode.DetectOnly != eMode)
                                        {
                                            // The account is read through the raw property tag and
                                            // cast to string. Item2's value is read only when
                                            // Item1's is empty, and it is copied only when
                                            // non-empty.
                                            sNewStr = (string)Item1.Fields[Props.PR_ACCOUNT];
                                            if (IsEmptyString(sNewStr))
                                            {
                                                sNewStr = (string)Item2.Fields[Props.PR_ACCOUNT];
                                                if (!IsEmptyString(sNewStr))
                                                {
                                                    MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, sNewStr);
                                                    Item1.Fields[Props.PR_ACCOUNT] = sNewStr;
                                                    bIsMerged = true;
                                                }
                                            }
                                        }

                                        sCurrProp = "Children";
                                        // From here to Subject the fields are fill-only. A value
                                        // is copied into an empty Item1, differing non-empty
                                        // values leave Item1 as it is, and none of them counts as
                                        // a conflict.
                                        if (EMergeItemsMode.DetectOnly != eMode && IsEmptyString(Item1.Children) && !IsEmptyString(Item2.Children))
                                        {
                                            MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.Children);
                                            Item1.Children = Item2.Children;
                                            bIsMerged = true;
                                        }

                                        sCurrProp = "ComputerNetworkName";
                                        if (EMergeItemsMode.DetectOnly != eMode && IsEmptyString(Item1.ComputerNetworkName) && !IsEmptyString(Item2.ComputerNetworkName))
                                        {
                                            MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.ComputerNetworkName);
                                            Item1.ComputerNetworkName = Item2.ComputerNetworkName;
                                            bIsMerged = true;
                                        }

                                        sCurrProp = "FileAs";
                                        if (EMergeItemsMode.DetectOnly != eMode && IsEmptyString(Item1.FileAs) && !IsEmptyString(Item2.FileAs))
                                        {
                                            MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.FileAs);
                                            Item1.FileAs = Item2.FileAs;
                                            bIsMerged = true;
                                        }

                                        sCurrProp = "FTPSite";
                                        if (EMergeItemsMode.DetectOnly != eMode && IsEmptyString(Item1.FTPSite) && !IsEmptyString(Item2.FTPSite))
                                        {
                                            MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.FTPSite);
                                            Item1.FTPSite = Item2.FTPSite;
                                            bIsMerged = true;
                                        }

                                        sCurrProp = "Hobby";
                                        if (EMergeItemsMode.DetectOnly != eMode && IsEmptyString(Item1.Hobby) && !IsEmptyString(Item2.Hobby))
                                        {
                                            MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.Hobby);
                                            Item1.Hobby = Item2.Hobby;
                                            bIsMerged = true;
                                        }

                                        sCurrProp = "InternetFreeBusyAddress";
                                        if (EMergeItemsMode.DetectOnly != eMode && IsEmptyString(Item1.InternetFreeBusyAddress) && !IsEmptyString(Item2.InternetFreeBusyAddress))
                                        {
                                            MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.InternetFreeBusyAddress);
                                            Item1.InternetFreeBusyAddress = Item2.InternetFreeBusyAddress;
                                            bIsMerged = true;
                                        }

                                        sCurrProp = "Language";
                                        if (EMergeItemsMode.DetectOnly != eMode && IsEmptyString(Item1.Language) && !IsEmptyString(Item2.Language))
                                        {
                                            MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.Language);
                                            Item1.Language = Item2.Language;
                                            bIsMerged = true;
                                        }

                                        sCurrProp = "OrganizationalIDNumber";
                                        if (EMergeItemsMode.DetectOnly != eMode && IsEmptyString(Item1.OrganizationalIDNumber) && !IsEmptyString(Item2.OrganizationalIDNumber))
                                        {
                                            MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.OrganizationalIDNumber);
                                            Item1.OrganizationalIDNumber = Item2.OrganizationalIDNumber;
                                            bIsMerged = true;
                                        }

                                        sCurrProp = "Subject";
                                        if (EMergeItemsMode.DetectOnly != eMode && IsEmptyString(Item1.Subject) && !IsEmptyString(Item2.Subject))
                                        {
                                            MergeLogAction(sCurrProp, EMergeLogAction.mlaSet, Item2.Subject);
                                            Item1.Subject = Item2.Subject;
                                            bIsMerged = true;
                                        }

                                        // User-defined fields are merged only outside DetectOnly.
                                        // As with the other boolean helpers, a true result marks
                                        // the item as merged.
                                        if (EMergeItemsMode.DetectOnly != eMode && MergePropContactUserFields(Item1, Item2))
                                        {
                                            bIsMerged = true;
                                        }

                                        sCurrProp = "";
                                        // The mode at this point, not the one requested, picks the
                                        // result. Only the three known modes are expected;
                                        // anything else asserts and returns mirError.
                                        switch (eMode)
                                        {
                                            default:
                                                Globals.Log.Assert(false, "MergeDR.MergeItems_Contacts", "1384");
                                                ret = EMergeItemsResult.mirError;
                                                break;
                                            case EMergeItemsMode.DetectOnly:
                                                // A run that started in Merge and then met a
                                                // conflict ends here with n_CC of at least 1, so it
                                                // gets the lower value. For example, a FirstName
                                                // conflict gives n_CC = 1, and the result is
                                                // mirDetect - 1.
                                                ret = EMergeItemsResult.mirDetect + (n_CC > 0 ? -1 : 1); // 1 if conflicts found, 3 otherwise
                                                // The no-write assert runs only for a requested
                                                // DetectOnly. After a downgrade from Merge, the
                                                // writes made before the first conflict have already
                                                // set bIsMerged.
                                                if(eStartMode == eMode )
                                                    Globals.Log.Assert(false == bIsMerged, "MergeDR.MergeItems_Contacts", "1369");
                                                break;
                                            case EMergeItemsMode.Merge:
                                                // Ending in Merge means no conflict was recorded,
                                                // because each conflict in Merge switches to
                                                // DetectOnly. Only the merged flag decides between
                                                // the two result values.
                                                ret = EMergeItemsResult.mirDetect + (bIsMerged ? 1 : 0); // 2 for no conflict&merge; 3 for no conflict but merged
                                                if (n_CC > 0)
                                                {
                                                    // Guards that rule; a conflict count here is
                                                    // reported as mirConflict after the assert.
                                                    Globals.Log.Assert(false, "MergeDR.MergeItems_Contacts", "1376");
                                                    ret = EMergeItemsResult.mirConflict; // ERROR in mode
                                                }
                                                break;
                                            case EMergeItemsMode.MergeSkipConflicts:
                                                // In this mode conflicts do not change the result.
                                                // The caller learns about them only through
                                                // sConflicts, since n_CC is not returned.
                                                ret = EMergeItemsResult.mirDetect + (bIsMerged ? 1 : 0); // 2 for no conflict&merge; 3 for no conflict but merged
                                                break;
                                        }
                                        break;
                                }
                                break;
                        }
                        break;
                }
            break;
        }

        }
        catch (Exception e)
        {
            // Any exception, including the unknown-result exceptions thrown above, ends the walk.
            // Writes made before it stay on Item1, and sConflicts keeps the names gathered so far.
            Globals.Log.Error("MergeDR.MergeItems_Contacts", e, sCurrProp);
            ret = EMergeItemsResult.mirError;
        }

        // Runs after the catch block, so each wrapper that was built is released whether or not a
        // step threw. A wrapper stays null if its constructor, or anything before it, threw.
        if (null != contact1Props)
            contact1Props.Done();
        if (null != contact2Props)
            contact2Props.Done();

        // Receives the final mode, which may be DetectOnly after a downgrade, together with the
        // chosen result.
        MergeLogEnd(eMode, ret);
        return ret;
    }
}
}
