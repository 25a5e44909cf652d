/*
 * Merges properties of a second item into a first item through Redemption RDO objects, covering
 * attachments, companies, categories, contact links, reminders and recipients. Every MergeProp
 * method reads both items, writes changes only to Item1, records each change through
 * MergeLogAction and returns true when Item1 was changed; no Save call appears here, so these
 * methods leave the changes unsaved. Text lists first pass through EnsureStringListSeparator to
 * unify their separators, then through MergePropStrList, which appends entries missing from Item1.
 * MergePropCompanies, MergePropCategories and MergePropContacts all share that path. Recipients
 * are compared after NormalizeRecipient, and COM objects taken from the items are released in
 * finally blocks.
 */
using System;

using System.Runtime.CompilerServices;

using Redemption;

namespace DuplicateRemover
{
    static partial class MergeDR
    {
        /// <summary>
        /// Copies into Item1 each attachment that the comparison matrix in Globals.CompareLib shows
        /// only Item2 has, and for contacts also the photo attachment when only Item2 has one.
        /// Setup failures (creating the matrix, adding either item, opening an IMessage) are logged
        /// and return false; a failed single copy is logged and the loop goes on. The result is
        /// true only when at least one copy succeeded. The matrix is kept inside
        /// Globals.CompareLib, so the finally block deletes it, and closes any opened messages, on
        /// every exit including the early returns.
        /// </summary>
        static bool MergePropAttachments(RDOMail Item1, RDOMail Item2)
        {
            // Counts successful copies; only whether it ends above zero matters for the result.
            int iReturn = 0;
            bool bIsContact;
            CCompareProperties oCompProps;
            CCompareProperty oCompProp;
            int iAttach;
            TAttachInfo oAttachInfo = null;
            // The raw message pointers are opened lazily the first time something must be copied,
            // so a pair with nothing missing never opens them; a non-zero value is what marks them
            // for CloseItem in the finally block.
            IntPtr iItem1 = IntPtr.Zero;
            IntPtr iItem2 = IntPtr.Zero;
            RDOStore store1 = null;
            RDOStore store2 = null;
            try
            {
                try
                {
                    bIsContact = false;
                    // Contact detection needs the recorded version to be 11 or higher; otherwise
                    // bIsContact stays false and the photo step is skipped. The class matches when
                    // it equals "IPM.Contact" or starts with "IPM.Contact." ignoring case, so
                    // "IPM.Contact.Custom" counts but "IPM.ContactGroup" does not.
                    if (Globals.OutlookVersion >= 11)
                    {
                        string sItemMessageClass = SafeString(Item1.MessageClass);
                        bIsContact = StrComp(sItemMessageClass, "IPM.Contact", true) == 0 ||
                            sItemMessageClass.IndexOf("IPM.Contact.", StringComparison.OrdinalIgnoreCase) == 0;
                    }
                    // The property list given to Matrix_Create holds a single entry, Subject,
                    // bound to PR_SUBJECT through its MAPI tag.
                    oCompProps = new CCompareProperties();
                    oCompProp = oCompProps.Add("Subject", false, "Subject"); // some contacts have extended name(?) in Subject (i.e. //Linguistic(1)// ) => subjects don't matches and attachments aren't merged
                    oCompProp.MAPIPropTag = Props.PR_SUBJECT;

                    // For contacts the matrix is created with ecmIncludeItemPhoto, which the
                    // Matrix_ItemPhotoAttachIndex calls below depend on; all other items use
                    // ecmDefault.
                    if (!Globals.CompareLib.Matrix_Create(Wizard.fp.RdoSession, oCompProps, bIsContact ? ECmpMatrixCreateFlags.ecmIncludeItemPhoto : ECmpMatrixCreateFlags.ecmDefault))
                    {
                        Globals.Log.Error("MergeDR.MergePropAttachments", 0, "Matrix_Create2 failed");
                        return false;
                    }
                    // Item1 is added first and Item2 second, and the later Matrix_AttachValue and
                    // Matrix_ItemPhotoAttachIndex calls read row 1 as Item1 and row 2 as Item2, so
                    // this order must stay. Each item is added by its entry ID together with its
                    // store's entry ID.
                    store1 = Item1.Store;
                    if (!Globals.CompareLib.Matrix_Add(Item1.EntryID, store1.EntryID))
                    {
                        Globals.Log.Error("MergeDR.MergePropAttachments", 0, "Matrix_Add(original) failed");
                        return false;
                    }
                    store2 = Item2.Store;
                    if (!Globals.CompareLib.Matrix_Add(Item2.EntryID, store2.EntryID))
                    {
                        Globals.Log.Error("MergeDR.MergePropAttachments", 0, "Matrix_Add(duplicate) failed");
                        return false;
                    }
                    // Must run after both items are added and before any Matrix_AttachCount or
                    // Matrix_AttachValue call, since those read the built matrix.
                    Globals.CompareLib.Matrix_BuildAttachMatrix();

                    // Attachment columns are numbered from 1 through Matrix_AttachCount inclusive.
                    for (iAttach = 1;iAttach <= Globals.CompareLib.Matrix_AttachCount(); iAttach++)
                    {
                        // The assertion records the expectation that a column missing from row 1
                        // is present in row 2. For example, if Item1 holds a.pdf and Item2 holds
                        // a.pdf and b.jpg, only the b.jpg column qualifies, so only b.jpg is
                        // copied.
                        if (Globals.CompareLib.Matrix_AttachValue(1, iAttach) == 0) // Atachment does not exist in Item 1
                        {
                            Globals.Log.Assert(Globals.CompareLib.Matrix_AttachValue(2, iAttach) != 0, "MergeDR.MergePropAttachments", "MatrixAttachValue(2, iAttach) <> 0");

                            if (iItem1 == IntPtr.Zero)
                            {
                                iItem1 = Globals.CompareLib.GetIMessage(Item1);
                                if (iItem1 == IntPtr.Zero)
                                {
                                    Globals.Log.Error("MergeDR.MergePropAttachments", 0, "cant get IMessage from original");
                                    return false;
                                }
                            }
                            if (iItem2 == IntPtr.Zero)
                            {
                                iItem2 = Globals.CompareLib.GetIMessage(Item2);
                                if (iItem2 == IntPtr.Zero)
                                {
                                    Globals.Log.Error("MergeDR.MergePropAttachments", 0, "cant get IMessage from duplicate");
                                    return false;
                                }
                            }

                            // nNum from the attachment info identifies the attachment handed to
                            // CopyAttachment along with both messages. The action is logged before
                            // the copy is tried, so a failed copy still shows in the merge log
                            // next to its error line.
                            oAttachInfo = Globals.CompareLib.Matrix_AttachInfo(iAttach);
                            MergeLogAction("Attachments", EMergeLogAction.mlaSet, AttachInfo2Str(oAttachInfo));
                            if (!Globals.CompareLib.CopyAttachment(iItem1, iItem2, oAttachInfo.nNum))
                            {
                                Globals.Log.Error("MergeDR.MergePropAttachments", 0, "Copying of //" + oAttachInfo.sDisplayName + "// attachment failed");
                            }
                            else
                            {
                                iReturn++;
                            }
                        }
                    }
                    if (bIsContact)
                    {
                        // The photo is copied only when Item1 has no photo attachment (index 0)
                        // and Item2 has one, so an existing photo in Item1 is never replaced.
                        // iAttach is reused to hold Item2's photo index, which
                        // Matrix_PhotoAttachInfo takes.
                        if (Globals.CompareLib.Matrix_ItemPhotoAttachIndex(1) == 0 && Globals.CompareLib.Matrix_ItemPhotoAttachIndex(2) != 0)
                        {
                            iAttach = Globals.CompareLib.Matrix_ItemPhotoAttachIndex(2);
                            // The messages are still unopened here only when the attachment loop
                            // above found nothing missing from Item1.
                            if (iItem1 == IntPtr.Zero)
                            {
                                iItem1 = Globals.CompareLib.GetIMessage(Item1);
                                if (iItem1 == IntPtr.Zero)
                                {
                                    Globals.Log.Error("MergeDR.MergePropAttachments", 0, "cant get IMessage from original");
                                    return false;
                                }
                            }
                            if (iItem2 == IntPtr.Zero)
                            {
                                iItem2 = Globals.CompareLib.GetIMessage(Item2);
                                if (iItem2 == IntPtr.Zero)
                                {
                                    Globals.Log.Error("MergeDR.MergePropAttachments", 0, "cant get IMessage from duplicate");
                                    return false;
                                }
                            }

                            oAttachInfo = Globals.CompareLib.Matrix_PhotoAttachInfo(iAttach);
                            MergeLogAction("Attachments.ContactPicture", EMergeLogAction.mlaSet, AttachInfo2Str(oAttachInfo));
                            // A successful photo copy counts toward iReturn just like an ordinary
                            // attachment.
                            if (!Globals.CompareLib.SetPhotoAttachment(iItem1, iItem2, oAttachInfo.nNum))
                            {
                                Globals.Log.Error("MergeDR.MergePropAttachments", 0, "Copying of //" + oAttachInfo.sDisplayName + "// photo attachment failed");
                            }
                            else
                            {
                                iReturn++;
                            }
                        }
                    }//if (bIsContact)
                }
                catch (Exception oException)
                {
                    // Exceptions are logged and not rethrown; the method then returns true if any
                    // copy made before the exception succeeded.
                    Globals.Log.Error("MergeDR.MergePropAttachments", oException);
                }
            }
            finally
            {
                // This block also runs after the early returns, so a message opened before a later
                // failure is still closed.
                if (iItem1 != IntPtr.Zero)
                {
                    Globals.CompareLib.CloseItem(iItem1);
                    iItem1 = IntPtr.Zero;
                }
                if (iItem2 != IntPtr.Zero)
                {
                    Globals.CompareLib.CloseItem(iItem2);
                    iItem2 = IntPtr.Zero;
                }
                // Runs on every exit, including the path where Matrix_Create itself failed; store1
                // and store2 are still null when an early return happened before they were
                // fetched.
                Globals.CompareLib.Matrix_Delete();
                Globals.ReleaseCOM(store1);
                Globals.ReleaseCOM(store2);
            }
            return iReturn > 0;
        }
        /// <summary>
        /// Builds a one-line description for the merge log: "Num=0x" plus Globals.Hex of nNum, the
        /// type by name (or its raw number for an unknown type), the size, then the display name,
        /// file name and path name when non-empty. The file name is left out when it equals the
        /// display name ignoring case, so an attachment shown as "a.pdf" with file name "A.PDF"
        /// ends with "DisplayName=a.pdf" and no Filename part. The three name fields are read
        /// through .Length, so none of them may be null.
        /// </summary>
        static string AttachInfo2Str(TAttachInfo v)
        {
            string sReturn = "";
            sReturn = "Num=0x" + Globals.Hex(v.nNum);
            sReturn += "; Type=";
            switch ((rdoAttachmentType)v.nType)
            {
                case rdoAttachmentType.olByReference:
                    sReturn += "ByReference";
                    break;
                case rdoAttachmentType.olByValue:
                    sReturn += "ByValue";
                    break;
                case rdoAttachmentType.olEmbeddeditem:
                    sReturn += "Embeddeditem";
                    break;
                case rdoAttachmentType.olOLE:
                    sReturn += "OLE";
                    break;
                default:
                    sReturn += v.nType.ToString();
                    break;
            }
            sReturn += "; Size=" + v.nSize.ToString();
            if (v.sDisplayName.Length > 0)
            {
                sReturn += "; DisplayName=" + v.sDisplayName.ToString();
            }
            if (v.sFilename.Length > 0 && StrComp(v.sFilename, v.sDisplayName, true) != 0)
            {
                sReturn += "; Filename=" + v.sFilename.ToString();
            }
            if (v.sPathName.Length > 0)
            {
                sReturn += "; PathName=" + v.sPathName.ToString();
            }
            return sReturn;
        }

        /// <summary>
        /// Both companies lists have their commas and semicolons turned into Globals.ListSeparator.
        /// Item2's entries missing from Item1 are then appended with sceTextCompare, trimming, no
        /// sorting and empty entries dropped. Item1.Companies is written only when MergePropStrList
        /// reports a change, and the log receives both original values and the merged result.
        /// Exceptions thrown by MergePropStrList are not caught here.
        /// </summary>
        static bool MergePropCompanies(RDOMail Item1, RDOMail Item2)
        {
            string sCompanies;
            string sCompanies2;
            string sSeparator = Globals.ListSeparator;
            sCompanies = EnsureStringListSeparator(SafeString(Item1.Companies), sSeparator, ",;");
            sCompanies2 = EnsureStringListSeparator(SafeString(Item2.Companies), sSeparator, ",;");
            if (MergePropStrList(ref sCompanies, sCompanies2, sSeparator, EStrCompEx.sceTextCompare, true, false, false))
            {
                MergeLogAction("Companies", EMergeLogAction.mlaMerge, SafeString(Item1.Companies), SafeString(Item2.Companies), sCompanies);
                Item1.Companies = sCompanies;
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Same flow as MergePropCompanies except that bSortMerged is true. When Item2 contributes
        /// at least one new category, the whole merged list is re-sorted; when nothing new is
        /// added, Item1's order stays as it was.
        /// </summary>
        static bool MergePropCategories(RDOMail Item1, RDOMail Item2)
        {
            string sCategories;
            string sCategories2;
            string sSeparator = Globals.ListSeparator;
            sCategories = EnsureStringListSeparator(SafeString(Item1.Categories), sSeparator, ",;");
            sCategories2 = EnsureStringListSeparator(SafeString(Item2.Categories), sSeparator, ",;");
            if (MergePropStrList(ref sCategories, sCategories2, sSeparator, EStrCompEx.sceTextCompare, true, true, false))
            {
                MergeLogAction("Categories", EMergeLogAction.mlaMerge, SafeString(Item1.Categories), SafeString(Item2.Categories), sCategories);
                Item1.Categories = sCategories;
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Appends to sItems each entry of sItems2 that matches no entry already present under
        /// nCompare, and returns true when sItems was replaced. New entries follow the existing
        /// ones in sItems2's order, unless bSortMerged sorts the whole list. For example, with
        /// separator ";" and trimming, sItems "A; B" and sItems2 "B; C" give "A;B;C": "B" is found,
        /// "C" is appended, and the list is re-joined without spaces. On a false result sItems can
        /// still come back trimmed. Errors are logged with both inputs and rethrown.
        /// </summary>
        static bool MergePropStrList(ref string sItems, string sItems2, string sSeparator, EStrCompEx nCompare,
            bool bCanTrim, bool bSortMerged, bool bCanItemEmpty)
        {
            string[] arrItems = null;
            string[] arrItems2 = null;
            int iItems;
            int iItems2;
            string sItems2Temp;
            int iItems2Temp = 0;
            string[] arrTemp;
            string sTemp;
            int iItemCompare;
            try
            {
                // Whole-string trimming happens before the empty test below, so a list made only
                // of spaces counts as empty.
                if (bCanTrim)
                {
                    sItems = sItems.Trim();
                    sItems2 = sItems2.Trim();
                }
                // When Item1's list is empty, Item2's is taken as it stands: this path does no
                // splitting, de-duplication, sorting or dropping of empty entries. When both lists
                // are empty nothing gets appended and the method returns false.
                if (sItems.Length == 0 && sItems2.Length > 0)
                {
                    sItems = sItems2;
                    return true; // not a merge actually - just a copy, since higher level calls will handle it fine...
                }
                // StringSplitOptions.None keeps empty entries, so "A;;B" splits into "A", "" and
                // "B"; the join step below decides whether empty entries survive.
                arrItems2 = sItems2.Split(new string[] { sSeparator }, StringSplitOptions.None);
                if (bCanTrim)
                {
                    for (iItems2 = arrItems2.GetLowerBound(0); iItems2 <= arrItems2.GetUpperBound(0); iItems2++)
                    {
                        arrItems2[iItems2] = arrItems2[iItems2].Trim();
                    }
                }

                arrItems = sItems.Split(new string[] { sSeparator }, StringSplitOptions.None);
                if (bCanTrim)
                {
                    for (iItems = arrItems.GetLowerBound(0); iItems <= arrItems.GetUpperBound(0); iItems++)
                    {
                        arrItems[iItems] = arrItems[iItems].Trim();
                    }
                }

                // Counts entries appended from sItems2; it stays 0 when each entry was empty or
                // already present, and then the method returns false without rebuilding sItems.
                iItems2Temp = 0;
                for (iItems2 = arrItems2.GetLowerBound(0); iItems2 <= arrItems2.GetUpperBound(0); iItems2++)
                {
                    sItems2Temp = arrItems2[iItems2];
                    // Empty entries of sItems2 are never appended. Because appended entries join
                    // arrItems, a name repeated inside sItems2 is appended only once.
                    if (sItems2Temp.Length > 0)
                    {
                        for (iItems = arrItems.GetLowerBound(0); iItems <= arrItems.GetUpperBound(0); iItems++)
                        {
                            if (StrCompEx(sItems2Temp, arrItems[iItems], nCompare) == 0)
                            {
                                sItems2Temp = "";
                                break;
                            }
                        }
                        if (sItems2Temp.Length > 0)
                        {
                            // The array grows by one per appended entry; after the copy loop
                            // iItems equals the old length, which is the index where the new entry
                            // is stored.
                            arrTemp = new string[arrItems.GetLength(0) + 1];
                            for (iItems = 0; iItems < arrItems.GetLength(0); iItems++)
                            {
                                arrTemp[iItems] = arrItems[iItems];
                            }
                            arrTemp[iItems] = sItems2Temp;
                            arrItems = arrTemp;
                            iItems2Temp++;
                        }
                    }//if (sItems2Temp.Length > 0) {
                }//for (int iItems2 = arrItems2.GetLowerBound(0); iItems2 <= arrItems2.GetUpperBound(0); iItems2++) {

                int iItemMin;
                if (iItems2Temp > 0)
                {
                    // Selection sort under nCompare over the merged array. It runs only when
                    // something was appended and there are at least two entries.
                    if (bSortMerged && arrItems.GetLength(0) > 1)
                    {
                        for (iItems = arrItems.GetLowerBound(0); iItems <= arrItems.GetUpperBound(0) - 1; iItems++)
                        {
                            iItemMin = iItems;
                            for (iItems2 = iItems + 1; iItems2 <= arrItems.GetUpperBound(0); iItems2++)
                            {
                                iItemCompare = StrCompEx(arrItems[iItemMin], arrItems[iItems2], nCompare);
                                // Only a strictly greater result moves the minimum, so among
                                // entries that compare equal the earliest one stays chosen.
                                if (iItemCompare > 0)
                                {
                                    iItemMin = iItems2;
                                }
                            }
                            if (iItemMin != iItems)
                            {
                                sTemp = arrItems[iItemMin];
                                arrItems[iItemMin] = arrItems[iItems];
                                arrItems[iItems] = sTemp;
                            }
                        }
                    }
                    // Rebuilds sItems from the array. With bCanItemEmpty each slot keeps its
                    // place, so "A", "" and "C" join to "A;;C". Otherwise empty slots are dropped,
                    // giving "A;C"; the separator test then uses the length built so far, so no
                    // leading separator appears when the first entries are empty.
                    sItems = "";
                    for (iItems = arrItems.GetLowerBound(0); iItems <= arrItems.GetUpperBound(0); iItems++)
                    {
                        sTemp = arrItems[iItems];
                        if (bCanItemEmpty)
                        {
                            sItems += (iItems > 0 ? sSeparator : "") + sTemp;
                        }
                        else
                        {
                            if (sTemp.Length > 0)
                            {
                                sItems += (sItems.Length > 0 ? sSeparator : "") + sTemp;
                            }
                        }
                    }
                    return true;
                }

            }
            catch (Exception e)
            {
                Globals.Log.Error("MergeDR.MergePropStrList", e, sItems + "\n" + sItems2);
                throw (e);
            }
            return false;
        }
        /// <summary>
        /// Replaces each single character of sOptionalSeparators inside sList with sSeparator,
        /// skipping a character whose one-character string equals sSeparator. With separator ";"
        /// and optional ",;", "A,B;C" becomes "A;B;C". sList must not be null; the callers pass
        /// SafeString output or a value null-checked beforehand.
        /// </summary>
        static string EnsureStringListSeparator(string sList, string sSeparator, string sOptionalSeparators)
        {
            for (int i = 0; i < sOptionalSeparators.Length; i++)
            {
                string sOptionalSeparatorTemp = sOptionalSeparators.Substring(i, 1);
                if (sOptionalSeparatorTemp != sSeparator)
                {
                    sList = sList.Replace(sOptionalSeparatorTemp, sSeparator);
                }
            }
            return sList;
        }

        /// <summary>
        /// Merges contact links in two layers. First, Item1.Links gains each Item2 link whose
        /// search key and name both differ from all Item1 links. Then the separator-joined names
        /// kept in a named string property are merged from both items, minus names already backed
        /// by a link. If any such names remain uncovered by Item1's links, the property is
        /// rewritten as the current link names followed by those names. Errors are logged, not
        /// rethrown, and the result reports whether a link was added or the property rewritten.
        /// </summary>
        static bool MergePropContacts(RDOMail Item1, RDOMail Item2)
        {
            bool bMerged = false;
            string sLinkSearchKey;
            string sLinkName;
            bool bLinkIsNew;
            int iLinkItem1;
            string sLinksResolved1 = "";
            string sLinksResolved2 = "";
            string sLinksResolvedNew = "";
            int IDs;
            string sSeparator;
            string sLinksUnresolved1;
            string sLinksUnresolved2;
            string[] arrLinksUnresolved;
            string sLinksUnresolvedNew = ""; // unresolved links from item2 that are not in Item1
            string sLinksUnresolved;
            RDOLinks oLinks1 = null, oLinks2 = null;
            try
            {
                // The tag comes from GetIDsFromNames for the property-set GUID and id 0x8586, ORed
                // with PT_UNICODE so it addresses a string value; it is used for the write further
                // down.
                IDs = Item1.GetIDsFromNames("{00062008-0000-0000-C000-000000000046}", 0x8586) | Props.PT_UNICODE;
                sSeparator = Globals.ListSeparator;
                // Read before any link is added, so these hold the names that each item's original
                // links did not cover.
                sLinksUnresolved1 = MergePropContactsGetUnresolvedLinks(Item1, sSeparator);
                sLinksUnresolved2 = MergePropContactsGetUnresolvedLinks(Item2, sSeparator);

                // This loop and the next only build log text; search keys are appended in
                // parentheses at the maximum log level.
                oLinks1 = Item1.Links;
                {
                    for (int iLink1 = 1; iLink1 <= oLinks1.Count; iLink1++)
                    {
                        RDOLink oLinkItem1 = oLinks1.Item(iLink1);
                        sLinksResolved1 += (iLink1 == 1 ? "" : ";") + oLinkItem1.Name;
                        if (Globals.Options.LogLevel >= JaldaRel.IO.Log.ELevel.Max)
                        {
                            sLinksResolved1 += "(" + oLinkItem1.SearchKey + ")";
                        }
                        Globals.ReleaseCOM(oLinkItem1);
                    }
                }
                oLinks2 = Item2.Links;
                {
                    for (int iLink2 = 1; iLink2 <= oLinks2.Count; iLink2++)
                    {
                        RDOLink oLinkItem2 = oLinks2.Item(iLink2);
                        sLinksResolved2 += (iLink2 == 1 ? "" : ";") + oLinkItem2.Name;
                        if (Globals.Options.LogLevel >= JaldaRel.IO.Log.ELevel.Max)
                        {
                            sLinksResolved2 += "(" + oLinkItem2.SearchKey + ")";
                        }
                        Globals.ReleaseCOM(oLinkItem2);
                    }
                }

                // oLinks1.Count is re-read for each Item2 link, so links added earlier in this
                // loop are compared too, and a second Item2 link with the same name as one just
                // added is skipped.
                for (int iLink2 = 1; iLink2 <= oLinks2.Count; iLink2++)
                {
                    RDOLink oLinkItem2 = oLinks2.Item(iLink2);
                    sLinkSearchKey = oLinkItem2.SearchKey;
                    sLinkName = oLinkItem2.Name;
                    bLinkIsNew = true;
                    for (iLinkItem1 = 1; iLinkItem1 <= oLinks1.Count; iLinkItem1++)
                    {
                        RDOLink oLinkItem1 = oLinks1.Item(iLinkItem1);
                        // Either a matching search key or a case-insensitively matching name marks
                        // the link as already present.
                        if (sLinkSearchKey == oLinkItem1.SearchKey || StrComp(sLinkName, oLinkItem1.Name, true) == 0)
                        {
                            bLinkIsNew = false;
                            Globals.ReleaseCOM(oLinkItem1);
                            break;
                        }
                        Globals.ReleaseCOM(oLinkItem1);
                    }
                    if (bLinkIsNew)
                    {
                        bool bInsertedOk = true;
                        try {
                            // Adds the object the Item2 link points to; a failure is logged for
                            // this link only and the loop moves on.
                            oLinks1.Add(oLinkItem2.Item);
                    }
                        catch (Exception oExc) 
                        {
                            bInsertedOk = false;
                            Globals.Log.Error("MergeDR.MergePropContacts", oExc, "Cant copy resolved link(Name=" + sLinkName + ")");
                        }
                        if (bInsertedOk)
                        {
                            sLinksResolvedNew += (sLinksResolvedNew.Length > 0 ? ";" : "") + sLinkName;
                            if (Globals.Options.LogLevel >= JaldaRel.IO.Log.ELevel.Max)
                            {
                                sLinksResolvedNew += "(" + sLinkSearchKey + ")";
                            }

                            bMerged = true;
                        }
                    }
                    Globals.ReleaseCOM(oLinkItem2);
                }

                // The resolved-links log entry is written only when at least one link was added;
                // its merged value is Item1's list followed by the new names.
                if (sLinksResolvedNew.Length > 0)
                {
                    MergeLogAction("Contacts(Resolved)  ", EMergeLogAction.mlaMerge, sLinksResolved1, sLinksResolved2, sLinksResolved1 + (sLinksResolved1.Length > 0 ? ";" : "") + sLinksResolvedNew);
                }

                // The branch is entered when Item2 adds unresolved names, or when Item1 has
                // unresolved names of its own and a resolved link was just added; the second case
                // re-checks Item1's names against the grown link list.
                sLinksUnresolved = sLinksUnresolved1;
                if (MergePropStrList(ref sLinksUnresolved, sLinksUnresolved2, sSeparator, EStrCompEx.sceTextCompare, true, false, false) ||
                    (sLinksUnresolved1.Length > 0 && bMerged != false))
                { // Mozilla Lightning Calendar Item may get unresolved contact links ok - if that contact exists, on merging it could get those links - to avoid restoring autodeleted calendar item as new group - do this check also after resolved links merged.
                    // When MergePropStrList returned false, sLinksUnresolved still holds Item1's
                    // own names, so both paths split the same kind of text; each piece is trimmed
                    // because MergePropContactsGetUnresolvedLinks joins with the separator plus a
                    // space.
                    arrLinksUnresolved = sLinksUnresolved.Split(new string[] { sSeparator }, StringSplitOptions.None);
                    for (int iLink = arrLinksUnresolved.GetLowerBound(0); iLink <= arrLinksUnresolved.GetUpperBound(0); iLink++)
                    {
                        sLinkName = arrLinksUnresolved[iLink].Trim();
                        if (sLinkName.Length > 0)
                        {
                            bLinkIsNew = true;
                            // Compared against Item1's links including those added above, so a
                            // name now covered by a resolved link is dropped instead of being kept
                            // as unresolved.
                            for (iLinkItem1 = 1; iLinkItem1 <= oLinks1.Count; iLinkItem1++)
                            {
                                RDOLink oLinkItem1 = oLinks1.Item(iLinkItem1);
                                if (StrComp(sLinkName, oLinkItem1.Name, true) == 0)
                                {
                                    bLinkIsNew = false;
                                    Globals.ReleaseCOM(oLinkItem1);
                                    break;
                                }
                                Globals.ReleaseCOM(oLinkItem1);
                            }
                            if (bLinkIsNew)
                            {
                                sLinksUnresolvedNew += (sLinksUnresolvedNew.Length > 0 ? (sSeparator + " ") : "") + sLinkName;
                            }
                        }//if (sLinkName.Length > 0)
                    }//for (int iLink = arrLinksUnresolved.GetLowerBound(0); iLink <= arrLinksUnresolved.GetUpperBound(0); iLink++)
                    // The property is rebuilt as all of Item1's link names followed by the
                    // remaining names, joined by the separator plus a space. For example, with
                    // separator ";", link "Ann" and remaining name "Bob", the value becomes "Ann;
                    // Bob". Nothing is written when a link covers every name.
                    if (sLinksUnresolvedNew.Length > 0)
                    {
                        sLinkName = "";
                        for (iLinkItem1 = 1; iLinkItem1 <= oLinks1.Count; iLinkItem1++)
                        {
                            RDOLink oLinkItem1 = oLinks1.Item(iLinkItem1);
                            sLinkName += (sLinkName.Length > 0 ? (sSeparator + " ") : "" ) + oLinkItem1.Name;
                            Globals.ReleaseCOM(oLinkItem1);
                        }
                        sLinkName += (sLinkName.Length > 0 ? (sSeparator + " ") : "") + sLinksUnresolvedNew;
                        // This overwrites the whole property value on Item1.
                        Item1.set_Fields(IDs, sLinkName);
                        MergeLogAction("Contacts(Unresolved)", EMergeLogAction.mlaMerge, sLinksUnresolved1, sLinksUnresolved2, sLinksUnresolvedNew, sLinksUnresolved2.Length == 0 ? "Restore autodeleted (in prev step)" : "");
                        bMerged = true;
                    }
                }//if (MergePropStrList(ref sLinksUnresolved, sLinksUnresolved2, sSeparator, EStrCompEx.sceTextCompare, true, false, false)) {
            }
            catch (Exception oException)
            {
                Globals.Log.Error("MergeDR.MergePropContacts", oException);
            }
            finally
            {
                Globals.ReleaseCOM(oLinks1);
                Globals.ReleaseCOM(oLinks2);
            }
            return bMerged;
        }
        /// <summary>
        /// Returns the names in the item's named string property that match no link name of the
        /// same item, joined by the separator plus a space. Commas and semicolons in the stored
        /// text are unified to sSeparator, the text is split, and each trimmed name is compared
        /// case-insensitively with each trimmed link name. For example, with separator ";", value
        /// "Ann, Bob" and one link "Ann", the result is "Bob". Any exception yields "", discarding
        /// names collected so far.
        /// </summary>
        static string MergePropContactsGetUnresolvedLinks(RDOMail oItem, string sSeparator)
        {
            string sReturn = "";
            int IDs;
            string sLinksUnresolved1;
            string[] arrLinksUnresolved1;
            bool bLinkIsNew;
            string sLinkName;
            RDOLinks oLinks1 = null;
            try {
                IDs = oItem.GetIDsFromNames("{00062008-0000-0000-C000-000000000046}", 0x8586) | Props.PT_UNICODE;
                // A missing value reads as null and becomes empty; a non-string value makes the
                // cast throw, and the catch turns that into "".
                sLinksUnresolved1 = (string)oItem.get_Fields(IDs);
                if (sLinksUnresolved1 == null)
                {
                    sLinksUnresolved1 = "";
                }
                sLinksUnresolved1 = EnsureStringListSeparator(sLinksUnresolved1, sSeparator, ",;");
                arrLinksUnresolved1 = sLinksUnresolved1.Split(new string[] { sSeparator }, StringSplitOptions.None);
                oLinks1 = oItem.Links;
                {
                    for (int iLinkUnresolved = arrLinksUnresolved1.GetLowerBound(0); iLinkUnresolved <= arrLinksUnresolved1.GetUpperBound(0); iLinkUnresolved++)
                    {
                        sLinkName = arrLinksUnresolved1[iLinkUnresolved].Trim();
                        if (sLinkName.Length > 0)
                        {
                            bLinkIsNew = true;
                            for (int iLink1 = 1; iLink1 <= oLinks1.Count; iLink1++)
                            {
                                RDOLink oLinkItem1 = oLinks1.Item(iLink1);
                                string sLinkName1 = SafeString(oLinkItem1.Name);
                                Globals.ReleaseCOM(oLinkItem1);
                                // The link is released right after its name is read, so no link
                                // object is held across iterations.
                                if (StrComp(sLinkName, sLinkName1.Trim(), true) == 0)
                                {
                                    bLinkIsNew = false;
                                    break;
                                }
                            }
                            if (bLinkIsNew)
                            {
                                sReturn += (sReturn.Length > 0 ? (sSeparator + " ") : "") + sLinkName;
                            }
                        }//if (sLinkName.Length > 0) {
                    }//for (int iLinkUnresolved = arrLinksUnresolved1.GetLowerBound(0); iLinkUnresolved <= arrLinksUnresolved1.GetUpperBound(0); iLinkUnresolved++)
                }
            }
            catch (Exception oException)
            {
                Globals.Log.Error("MergeDR.MergePropContactsGetUnresolvedLinks", oException);
                sReturn = "";
            }
            finally
            {
                Globals.ReleaseCOM(oLinks1);
            }
            return sReturn;
        }

        // START handling of Reminder Properties
        static bool MergePropReminder(RDOMail Item1, RDOMail Item2) {
            // Merges Item2's reminder into Item1; nothing happens when Item2 has no reminder, not
            // even the override settings below. Whether a reminder time exists is tested by
            // reading a named property as PT_SYSTIME and checking for null. When that ID cannot be
            // resolved, both items are assumed to have a time. Errors are logged and rethrown.
            bool bMerged = false;
            try
            {
                // A single snapshot of the local time is used for all comparisons below.
                DateTime oDateNow = DateTime.Now;

                if (!Item2.ReminderSet) {
                    return false;
                }
                bool bItem1ReminderTime;
                bool bItem2ReminderTime;
                int IDs = Item1.GetIDsFromNames("{00062008-0000-0000-C000-000000000046}", 0x8502);
                // With a zero ID both items count as having a time, so an Item1 without a reminder
                // still takes Item2's time, and otherwise the two times are compared.
                if (IDs == 0)
                {
                    Globals.Log.Error("MergeDR.MergePropReminder", 0, "GetIDsFromNames(ReminderTime) failed");
                    bItem1ReminderTime = true;
                    bItem2ReminderTime = true;
                }
                else
                {
                    IDs |= Props.PT_SYSTIME;
                    object oReminderTimeItem1 = Item1.get_Fields(IDs);
                    object oReminderTimeItem2 = Item2.get_Fields(IDs);
                    bItem1ReminderTime = (oReminderTimeItem1 != null);
                    bItem2ReminderTime = (oReminderTimeItem2 != null);
                }
                // An Item1 without a reminder takes Item2's: the flag is turned on, and the time
                // is copied when Item2 has one.
                if (!Item1.ReminderSet)
                {
                    MergeLogAction("ReminderSet", EMergeLogAction.mlaSet, "true");
                    Item1.ReminderSet = true;
                    if (bItem2ReminderTime)
                    {
                        MergeLogAction("ReminderTime", EMergeLogAction.mlaSet, Item2.ReminderTime);
                        Item1.ReminderTime = Item2.ReminderTime;
                    }
                    bMerged = true;
                }
                else if (!bItem1ReminderTime && bItem2ReminderTime)
                {
                    MergeLogAction("ReminderTime", EMergeLogAction.mlaSet, Item2.ReminderTime);
                    Item1.ReminderTime = Item2.ReminderTime;
                    bMerged = true;
                }
                else if (bItem1ReminderTime)
                {
                    // When both times exist and differ, the earlier one wins if both lie at or
                    // after now; otherwise the later one wins. With now at 10:00: Item1 at 12:00
                    // and Item2 at 11:00 makes Item1 11:00; Item1 at 09:00 and Item2 at 11:00
                    // makes Item1 11:00; Item1 at 09:00 and Item2 at 08:00 keeps Item1.
                    if (bItem2ReminderTime && Item1.ReminderTime != Item2.ReminderTime)
                    {
                        if (Item1.ReminderTime >= oDateNow && Item2.ReminderTime >= oDateNow)
                        {
                            if (Item1.ReminderTime > Item2.ReminderTime)
                            {
                                MergeLogAction("ReminderTime", EMergeLogAction.mlaReplace, Item1.ReminderTime, Item2.ReminderTime, null, "Rule=BothInFuture");
                                Item1.ReminderTime = Item2.ReminderTime;
                                bMerged = true;
                            }
                        }
                        else if (Item1.ReminderTime < Item2.ReminderTime)
                        {
                            MergeLogAction("ReminderTime", EMergeLogAction.mlaReplace, Item1.ReminderTime, Item2.ReminderTime, null, "Rule=OneOrBothInPast");
                            Item1.ReminderTime = Item2.ReminderTime;
                            bMerged = true;
                        }
                    } //if (bItem2ReminderTime && Item1.ReminderTime != Item2.ReminderTime) {
                }
                
                // We use new ReminderOverrideDefault: we take all settings from one Item2 if its ReminderOverrideDefault is true and our ReminderOverrideDefault is false
                if (!Item1.ReminderOverrideDefault && Item2.ReminderOverrideDefault)
                {
                    // This branch sets bMerged even when the copied sound settings already equal
                    // Item1's.
                    MergeLogAction("ReminderOverrideDefault", EMergeLogAction.mlaSet, Item2.ReminderOverrideDefault);
                    Item1.ReminderOverrideDefault = Item2.ReminderOverrideDefault;

                    MergeLogAction("ReminderPlaySound", EMergeLogAction.mlaSet, Item2.ReminderPlaySound);
                    Item1.ReminderPlaySound = Item2.ReminderPlaySound;

                    MergeLogAction("ReminderSoundFile", EMergeLogAction.mlaSet, Item2.ReminderSoundFile);
                    Item1.ReminderSoundFile = Item2.ReminderSoundFile;

                    bMerged = true;
                }

            }
            catch (Exception oException)
            {
                Globals.Log.Error("MergeDR.MergePropReminder", oException);
                throw (oException);
            }
            return bMerged;
        }
        /// <summary>
        /// C# chooses this overload only when both arguments are statically typed
        /// RDOAppointmentItem. It works with minutes before start instead of an absolute reminder
        /// time. As in the general overload, nothing changes when Item2 has no reminder, and errors
        /// are logged and rethrown.
        /// </summary>
        static bool MergePropReminder(RDOAppointmentItem Item1, RDOAppointmentItem Item2)
        {
            bool bMerged = false;
            try
            {
                if (Item2.ReminderSet == false)
                {
                    return false;
                }
          
                // An Item1 without a reminder gets one with Item2's minutes before start.
                if (Item1.ReminderSet == false)
                {
                    MergeLogAction("ReminderSet", EMergeLogAction.mlaSet, "true");
                    Item1.ReminderSet = true;

                    MergeLogAction("ReminderMinutesBeforeStart", EMergeLogAction.mlaSet, Item2.ReminderMinutesBeforeStart);
                    Item1.ReminderMinutesBeforeStart = Item2.ReminderMinutesBeforeStart;
                    bMerged = true;
                }
                else
                {
                    // I don't know which rule should be used - sometimes one of items has value 0 and it is better to merge items as reminder(if not row-for-row duplicity) because user may have meeting in the past but did not dismissed reminder(reminder will be in the past)
                    if (Item1.ReminderMinutesBeforeStart < Item2.ReminderMinutesBeforeStart)
                    {
                        // Between two set reminders the larger lead time wins: 15 minutes in Item1
                        // and 30 in Item2 give Item1 30, while 30 against 15 leaves Item1 alone.
                        // Equal values change nothing.
                        MergeLogAction("ReminderMinutesBeforeStart", EMergeLogAction.mlaReplace, Item1.ReminderMinutesBeforeStart, Item2.ReminderMinutesBeforeStart, null, "Rule=GetBigger");
                        Item1.ReminderMinutesBeforeStart = Item2.ReminderMinutesBeforeStart;
                        bMerged = true;
                    }
                } //if (Item1.ReminderSet == false) {

                // We use new ReminderOverrideDefault: we take all settings from one Item2 if its ReminderOverrideDefault is true and our ReminderOverrideDefault is false
                if (!Item1.ReminderOverrideDefault && Item2.ReminderOverrideDefault)
                {
                    // The same override copy as in the general overload; it marks the item merged
                    // whether or not the values differed.
                    MergeLogAction("ReminderOverrideDefault", EMergeLogAction.mlaSet, Item2.ReminderOverrideDefault);
                    Item1.ReminderOverrideDefault = Item2.ReminderOverrideDefault;

                    MergeLogAction("ReminderPlaySound", EMergeLogAction.mlaSet, Item2.ReminderPlaySound);
                    Item1.ReminderPlaySound = Item2.ReminderPlaySound;

                    MergeLogAction("ReminderSoundFile", EMergeLogAction.mlaSet, Item2.ReminderSoundFile);
                    Item1.ReminderSoundFile = Item2.ReminderSoundFile;

                    bMerged = true;
                }

            }
            catch (Exception oException)
            {
                Globals.Log.Error("MergeDR.MergePropReminderA", oException);
                throw (oException);
            }
            return bMerged;
        }
        // END handling of Reminder Properties

        // START handling of Recipients
        static bool MergePropRecipients(RDOMail Item1, RDOMail Item2, rdoItemType dbgItemType)
        {
            // Adds to Item1 each Item2 recipient with a non-zero Type for which FindRecipient
            // returns 0 when searching Item1. A negative result is logged and that recipient
            // skipped; a positive result means it is already present, so nothing happens. A
            // failure to add one recipient is logged and the loop continues, while other errors
            // are logged and rethrown. dbgItemType only feeds Recipients2Str, which builds the
            // before and after strings for the log.
            bool bMerged = false;
            string sRecipientName;
            bool bRecipientResolved;
            string sRecipientEmail;
            int iRecipientType;
            string sRecipientsItem1;
            string sRecipientsItem2;
            string sRecipientsItem1Merged;
            RDORecipients oRecipients1 = null;
            RDORecipients oRecipients2 = null;
            try
            {
                // Captured before any add so the log shows Item1 as it was; the Item2 and merged
                // strings are built only when something was added.
                sRecipientsItem1 = Recipients2Str(Item1, dbgItemType);
                oRecipients1 = Item1.Recipients;
                oRecipients2 = Item2.Recipients;
                for (int iRecipient2 = 1; iRecipient2 <= oRecipients2.Count; iRecipient2++)
                {
                    RDORecipient oRecipientItem2 = oRecipients2.Item(iRecipient2);
                    sRecipientName = SafeString(oRecipientItem2.Name);
                    bRecipientResolved = oRecipientItem2.Resolved;
                    sRecipientEmail = SafeString(oRecipientItem2.Address);
                    iRecipientType = oRecipientItem2.Type;
                    // FindRecipient then receives the trimmed name without surrounding quotes or a
                    // trailing parenthesized copy of the address.
                    NormalizeRecipient(ref sRecipientName, ref sRecipientEmail);
                    // Recipients of Type 0 are never copied.
                    if (iRecipientType != 0)
                    {
                        int iDuplicatesIndex = FindRecipient(oRecipients1, iRecipientType, sRecipientName, bRecipientResolved, sRecipientEmail);
                        if (iDuplicatesIndex < 0)
                        {
                            Globals.Log.Error("MergeDR.MergePropRecipients", 0, "FindRecipient failed, skipping recipient");
                        }
                        else if (iDuplicatesIndex == 0) // no duplicate found => add new recipient
                        {
                            try
                            {
                                // Internal recipients (Exchange) resolving goes smoothly when: oRecipients1.Add oRecipientItem2
                                // External recipients (SMTP) resolving is ok only when: oRecipients1.Add sRecipientName and then set Type property
                                RDORecipient oRecipient1New = oRecipients1.Add(oRecipientItem2);
                                // When adding the recipient object yields null, the recipient is
                                // added by name and its Type set from Item2's value.
                                if (oRecipient1New == null)
                                {
                                    oRecipient1New = oRecipients1.Add(sRecipientName);
                                    oRecipient1New.Type = iRecipientType;
                                }
                                // Reached only if the name-based add also yielded null; the throw
                                // lands in the catch below, which logs this recipient and lets the
                                // loop go on.
                                if (oRecipient1New == null)
                                {
                                    throw new Exception("oRecipients1.Add failed");
                                }

                                // The new recipient object is released at once; bMerged is set
                                // only after a recipient was actually added.
                                Globals.ReleaseCOM(oRecipient1New);
                                bMerged = true;
                            }
                            catch (Exception oException)
                            {
                                Globals.Log.Error("MergeDR.MergePropRecipients", oException, "Cant copy recipient (Name=" + sRecipientName + ",Resolved=" + (bRecipientResolved ? "true" : "false") + ",Type=" + iRecipientType.ToString() + ")");
                            }
                        }
                    }
                    Globals.ReleaseCOM(oRecipientItem2);
                } //for (int iRecipient2 = 1; iRecipient2 <= oRecipients2.Count; iRecipient2++) {
                if (bMerged)
                {
                    sRecipientsItem2 = Recipients2Str(Item2, dbgItemType);
                    sRecipientsItem1Merged = Recipients2Str(Item1, dbgItemType);
                    MergeLogAction("Recipients", EMergeLogAction.mlaMerge, sRecipientsItem1, sRecipientsItem2, sRecipientsItem1Merged);
                }
            }
            catch (Exception oException)
            {
                Globals.Log.Error("MergeDR.MergePropRecipients", oException);
                throw (oException);
            }
            finally
            {
                Globals.ReleaseCOM(oRecipients1);
                Globals.ReleaseCOM(oRecipients2);
            }
            return bMerged;
        }
        /// <summary>
        /// Cleans a recipient name and address in place before they are compared. Both are trimmed,
        /// and a name wrapped in single quotes loses them, so "'Ann'" becomes "Ann" and "''"
        /// becomes empty. A name equal to the address ignoring case is cleared. A name ending in
        /// the address inside parentheses, with optional spaces around it, is cut to the text
        /// before the parenthesis. Errors are logged and swallowed, so values can come back only
        /// partly normalized.
        /// </summary>
        static void NormalizeRecipient(ref string sName, ref string sEmail)
        {
            try
            {
                sName = sName.Trim();
                sEmail = sEmail.Trim();
                int iNameLen = sName.Length;
                if (iNameLen >= 2 && sName[0] == '\'' && sName[iNameLen - 1] == '\'')
                {
                    iNameLen -= 2;
                    if (iNameLen == 0)
                    {
                        sName = "";
                    }
                    else
                    {
                        sName = sName.Substring(1, iNameLen).Trim();
                    }
                }

                // The name checks against the address apply only when an address is present.
                int iEmailLen = sEmail.Length;
                if (iEmailLen > 0)
                {
                    iNameLen = sName.Length;
                    // At equal lengths only full equality is possible, so this branch never
                    // reaches the parenthesis search.
                    if (iNameLen == iEmailLen)
                    {
                        if (StrComp(sName, sEmail, true) == 0)
                        {
                            sName = "";
                        }
                    }
                    else if (iNameLen >= iEmailLen + 2)
                    {
                        // The name must be at least two characters longer than the address to
                        // leave room for the parentheses. The address is searched ignoring case,
                        // and only its first occurrence is examined.
                        int iEmailFoundPosStart = sName.IndexOf(sEmail, StringComparison.OrdinalIgnoreCase);
                        if (iEmailFoundPosStart != -1)
                        {
                            // Steps back from the character before the address over spaces,
                            // stopping at index 0 without testing it, so it ends on the first
                            // non-space character before the address or on index 0.
                            int iEmailFoundPosStart2 = iEmailFoundPosStart;
                            if (iEmailFoundPosStart2 > 0)
                            {
                                iEmailFoundPosStart2 -= 1;
                                for (; iEmailFoundPosStart2 > 0; iEmailFoundPosStart2--)
                                {
                                    if (sName[iEmailFoundPosStart2] != ' ')
                                    {
                                        break;
                                    }
                                }
                            }

                            // Steps forward from the character after the address over spaces but
                            // never past the last index, iNameLen - 1, so the closing parenthesis
                            // must be the final character of the name.
                            int iEmailFoundPosEnd2 = iEmailFoundPosStart + iEmailLen;
                            if (iEmailFoundPosEnd2 < iNameLen - 1)
                            {
                                iEmailFoundPosEnd2++;
                                for (; iEmailFoundPosEnd2 < iNameLen - 1; iEmailFoundPosEnd2++)
                                {
                                    if (sName[iEmailFoundPosEnd2] != ' ')
                                    {
                                        break;
                                    }
                                }
                            }

                            // For "Ann (X)", where X is a 9-character address, the address starts
                            // at 5, the backward step lands on "(" at 4 and the forward step on
                            // ")" at 14, the last index, so the name becomes "Ann". For "(X)" the
                            // start lands on 0 and the name is cleared.
                            if (sName[iEmailFoundPosStart2] == '(' && iEmailFoundPosEnd2 == iNameLen - 1 && sName[iEmailFoundPosEnd2] == ')') // ignore empty name
                            {
                                if(iEmailFoundPosStart2 == 0)
                                {
                                    sName = "";
                                }
                                else {
                                    sName = sName.Substring(0, iEmailFoundPosStart2).Trim();
                                }
                            }
                        }
                    }
                }
                
            }
            catch (Exception oException)
            {
                // The log message carries both values as they stood when the error occurred.
                Globals.Log.Error("MergeDR.NormalizeRecipient", oException, sName + "\r\n" + sEmail);
            }
        }
        // END handling of Recipients
    }
}
