/*
 * Runs the duplicate-removal wizard against one mail folder and keeps all of its working state in
 * the static fp object. RunWizard gathers the active folder or the selected contact, and
 * RunWizardEx resolves the target folder. It tries an explicit ID, then a default folder, then the
 * active folder, then a folder picker, then resets fp and shows the first FormWizard page.
 * _RunWizard_Done turns the final state into a result, posts it through OnWizardAsyncResult and
 * clears fp. The nested classes do the work the wizard pages call: DR searches by profile and
 * merges or deletes duplicate groups and distribution-list members, SC walks contacts one at a
 * time to collect similar ones and merges a chosen group, and JC finds junk contacts and deletes
 * or edits them. Tools holds the backup, move, delete and merge steps they share, with TDeleteItem
 * caching the Deleted Items folder per store.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using Redemption;
using RDO = Redemption;
using static DuplicateRemover.MergeDR;

namespace DuplicateRemover
{
    /// <summary>
    /// Only one wizard run is meant to be live at a time, because every step reads and writes the
    /// single static fp instance; IsWizardRunning together with RunWizardEx_Locked enforces this at
    /// entry.
    /// </summary>
    static class Wizard
    {
        private const string dbgMODULENAME = "Wizard";
        /// <summary>
        /// Passed to Progress_DoEvents after every contact in the SC search loops except the last
        /// one of a pass, which passes 0 instead.
        /// </summary>
        private const int DO_EVENTS_INTERVAL = 33;

        #region public void RunWizard()

        /// <summary>
        /// erorexc: no
        /// </summary>
        public static void RunWizard(EWizardMode eMode = EWizardMode.Normal, EWizard? peWizard = null, string sEntryID = null, string sStoreID = null, RDO.rdoDefaultFolders? peFolder = null)
        {
            string sActiveEntryID, sActiveStoreID;
            // The selected-contact mode needs a contact rather than a folder. RunWizardEx later
            // derives the folder from that contact's parent, so the folder arguments are passed as
            // null here.
            if (eMode == EWizardMode.SimilarContactsSel)
            {
                sActiveEntryID = null;
                sActiveStoreID = null;
                // An explicit entry ID from the caller wins; otherwise the single contact selected
                // in the active explorer is used. With nothing selected the method returns without
                // running anything.
                if (string.IsNullOrEmpty(sEntryID))
                    Globals.GetActiveExplorerSingleSelectedContactID(out sActiveEntryID, out sActiveStoreID);
                else
                {
                    sActiveEntryID = sEntryID;
                    sActiveStoreID = sStoreID;
                }
                if (string.IsNullOrEmpty(sActiveEntryID))
                    return;

                // The EWizardResult is discarded here; callers that need the outcome call
                // RunWizardEx directly or subscribe to OnWizardAsyncResult.
                RunWizardEx(Globals.Sessions.AddinSession, eMode, peWizard, null, null, null, null, null, sActiveEntryID, sActiveStoreID);
            }
            else
            {
                // The active folder is passed on only as a fallback candidate, after any explicit
                // folder the caller gave. Any failure reading it just leaves both IDs null, so
                // RunWizardEx falls through to the folder picker.
                string sActiveFolderEntryID = null, sActiveFolderStoreID = null;
                RDOFolder oActiveFoler = null;
                try
                {
                    oActiveFoler = Globals.GetActiveExplorerFolder();
                    if (oActiveFoler != null)
                    {
                        sActiveFolderEntryID = oActiveFoler.EntryID;
                        sActiveFolderStoreID = oActiveFoler.StoreID;
                    }
                }
                catch (Exception exc)
                {
                    Globals.Log.Error("Wizard.ShowWizard", exc);
                    sActiveFolderEntryID = null;
                    sActiveFolderStoreID = null;
                }
                finally
                {
                    // Only the two ID strings outlive this block, so the folder COM object is
                    // released in finally on both the success and exception paths.
                    Globals.ReleaseCOM(oActiveFoler, true);
                    oActiveFoler = null;
                }
                RunWizardEx(Globals.Sessions.AddinSession, eMode, peWizard, sEntryID, sStoreID, peFolder, sActiveFolderEntryID, sActiveFolderStoreID, null, null);
            }
        }

        #endregion public void RunWizard()

        #region public static EWizard? Str2EWizard

        /// <summary>
        /// Only FormWizard has a fixed name; any other value is logged and written using its enum
        /// ToString text.
        /// </summary>
        public static string EWizard2Str(EWizard eWizard)
        {
            switch (eWizard)
            {
                case EWizard.FormWizard: return "FormWizard";
            }
            Globals.Log.Error("Wizard.EWizard2Str", 0, "invalid eWizard: " + eWizard.ToString());
            return eWizard.ToString();
        }

        /// <summary>
        /// Matching is case-insensitive, so "formwizard" and "FormWizard" both map to
        /// EWizard.FormWizard. Null or empty input returns null without logging, and unknown text
        /// logs an error and returns null.
        /// </summary>
        public static EWizard? Str2EWizard(string s)
        {
            if (string.IsNullOrEmpty(s))
                return null;

            if (0 == string.Compare(s, "FormWizard", true)) return EWizard.FormWizard;

            Globals.Log.Error("Wizard.Str2EWizard", 0, "invalid value:" + s);
            return null;
        }

        #endregion public static EWizard? Str2EWizard

        #region EWizardMode2Str/Str2EWizardMode

        /// <summary>
        /// The strings produced here are the same ones Str2EWizardMode accepts, so a mode can be
        /// stored as text and read back.
        /// </summary>
        public static string EWizardMode2Str(EWizardMode eMode)
        {
            switch (eMode)
            {
                case EWizardMode.Normal: return "Normal";
                case EWizardMode.MergeConflicts: return "MergeConflicts";
                case EWizardMode.JunkContacts: return "JunkContacts";
                case EWizardMode.SimilarContacts: return "SimilarContacts";
                case EWizardMode.SimilarContactsSel: return "SimilarContactsSel";
                default:
                    Globals.Log.Error("Wizard.EWizard2Str", 0, "invalid value:" + eMode.ToString());
                    return eMode.ToString();
            }
        }

        /// <summary>
        /// Case-insensitive inverse of EWizardMode2Str. Null or empty gives null silently; an
        /// unrecognised name is logged and also gives null.
        /// </summary>
        public static EWizardMode? Str2EWizardMode(string sMode)
        {
            if (string.IsNullOrEmpty(sMode))
                return null;

            if (0 == string.Compare(sMode, "Normal", true)) return EWizardMode.Normal;
            if (0 == string.Compare(sMode, "MergeConflicts", true)) return EWizardMode.MergeConflicts;
            if (0 == string.Compare(sMode, "JunkContacts", true)) return EWizardMode.JunkContacts;
            if (0 == string.Compare(sMode, "SimilarContacts", true)) return EWizardMode.SimilarContacts;
            if (0 == string.Compare(sMode, "SimilarContactsSel", true)) return EWizardMode.SimilarContactsSel;

            Globals.Log.Error("Wizard.Str2EWizard", 0, "invalid value:" + sMode);
            return null;
        }

        #endregion EWizardMode2Str/Str2EWizardMode

        #region ERdoDefaultFolder2Str/Str2ERdoDefaultFolder

        /// <summary>
        /// Names each known default-folder value; a value without a case is logged and written with
        /// ToString, which for an enum value that has no defined name yields its number.
        /// </summary>
        public static string ERdoDefaultFolder2Str(rdoDefaultFolders eFolder)
        {
            switch (eFolder)
            {
                case RDO.rdoDefaultFolders.olFolderOutbox: return "olFolderOutbox";
                case RDO.rdoDefaultFolders.olFolderSentMail: return "olFolderSentMail";
                case RDO.rdoDefaultFolders.olFolderInbox: return "olFolderInbox";
                case RDO.rdoDefaultFolders.olFolderCalendar: return "olFolderCalendar";
                case RDO.rdoDefaultFolders.olFolderContacts: return "olFolderContacts";
                case RDO.rdoDefaultFolders.olFolderJournal: return "olFolderJournal";
                case RDO.rdoDefaultFolders.olFolderNotes: return "olFolderNotes";
                case RDO.rdoDefaultFolders.olFolderTasks: return "olFolderTasks";
                case RDO.rdoDefaultFolders.olFolderDrafts: return "olFolderDrafts";

                case RDO.rdoDefaultFolders.olPublicFoldersAllPublicFolders: return "olPublicFoldersAllPublicFolders";
                case RDO.rdoDefaultFolders.olFolderJunk: return "olFolderJunk";
                case RDO.rdoDefaultFolders.olFolderRssSubscriptions: return "olFolderRssSubscriptions";
                case RDO.rdoDefaultFolders.olPublicFoldersFavorites: return "olPublicFoldersFavorites";
                case RDO.rdoDefaultFolders.olFolderArchive: return "olFolderArchive";

                case RDO.rdoDefaultFolders.olFolderDeletedItems: return "olFolderDeletedItems";

                case RDO.rdoDefaultFolders.olFolderConflicts: return "olFolderConflicts";
                case RDO.rdoDefaultFolders.olFolderSyncIssues: return "olFolderSyncIssues";
                case RDO.rdoDefaultFolders.olFolderLocalFailures: return "olFolderLocalFailures";
                case RDO.rdoDefaultFolders.olFolderServerFailures: return "olFolderServerFailures";
                case RDO.rdoDefaultFolders.olFolderToDo: return "olFolderToDo";
                case RDO.rdoDefaultFolders.olFolderManagedEmail: return "olFolderManagedEmail";
                case RDO.rdoDefaultFolders.olFolderSuggestedContacts: return "olFolderSuggestedContacts";
                case RDO.rdoDefaultFolders.olFolderAllItemsSearch: return "olFolderAllItemsSearch";
            }
            Globals.Log.Error("Wizard.ERdoDefaultFolder2Str", 0, "invalid value:" + eFolder.ToString());
            return eFolder.ToString();
        }

        /// <summary>
        /// Accepts the names written by ERdoDefaultFolder2Str case-insensitively. It also accepts a
        /// bare integer, so a value that ERdoDefaultFolder2Str wrote as digits (for example "25")
        /// is cast back to the enum with only a warning.
        /// </summary>
        public static RDO.rdoDefaultFolders? Str2ERdoDefaultFolder(string sFolder)
        {
            // Folding null into an empty string lets the single IsNullOrEmpty check below handle
            // both inputs.
            string s = sFolder ?? string.Empty;
            int u;

            if (string.IsNullOrEmpty(s))
                return null;

            if (0 == string.Compare(s, "olFolderOutbox", true)) return RDO.rdoDefaultFolders.olFolderOutbox;
            if (0 == string.Compare(s, "olFolderSentMail", true)) return RDO.rdoDefaultFolders.olFolderSentMail;
            if (0 == string.Compare(s, "olFolderInbox", true)) return RDO.rdoDefaultFolders.olFolderInbox;
            if (0 == string.Compare(s, "olFolderCalendar", true)) return RDO.rdoDefaultFolders.olFolderCalendar;
            if (0 == string.Compare(s, "olFolderContacts", true)) return RDO.rdoDefaultFolders.olFolderContacts;
            if (0 == string.Compare(s, "olFolderJournal", true)) return RDO.rdoDefaultFolders.olFolderJournal;
            if (0 == string.Compare(s, "olFolderNotes", true)) return RDO.rdoDefaultFolders.olFolderNotes;
            if (0 == string.Compare(s, "olFolderTasks", true)) return RDO.rdoDefaultFolders.olFolderTasks;
            if (0 == string.Compare(s, "olFolderDrafts", true)) return RDO.rdoDefaultFolders.olFolderDrafts;

            if (0 == string.Compare(s, "olPublicFoldersAllPublicFolders", true)) return RDO.rdoDefaultFolders.olPublicFoldersAllPublicFolders;
            if (0 == string.Compare(s, "olFolderJunk", true)) return RDO.rdoDefaultFolders.olFolderJunk;
            if (0 == string.Compare(s, "olFolderRssSubscriptions", true)) return RDO.rdoDefaultFolders.olFolderRssSubscriptions;
            if (0 == string.Compare(s, "olPublicFoldersFavorites", true)) return RDO.rdoDefaultFolders.olPublicFoldersFavorites;
            if (0 == string.Compare(s, "olFolderArchive", true)) return RDO.rdoDefaultFolders.olFolderArchive;

            if (0 == string.Compare(s, "olFolderDeletedItems", true)) return RDO.rdoDefaultFolders.olFolderDeletedItems;

            if (0 == string.Compare(s, "olFolderConflicts", true)) return RDO.rdoDefaultFolders.olFolderConflicts;
            if (0 == string.Compare(s, "olFolderSyncIssues", true)) return RDO.rdoDefaultFolders.olFolderSyncIssues;
            if (0 == string.Compare(s, "olFolderLocalFailures", true)) return RDO.rdoDefaultFolders.olFolderLocalFailures;
            if (0 == string.Compare(s, "olFolderServerFailures", true)) return RDO.rdoDefaultFolders.olFolderServerFailures;
            if (0 == string.Compare(s, "olFolderToDo", true)) return RDO.rdoDefaultFolders.olFolderToDo;
            if (0 == string.Compare(s, "olFolderManagedEmail", true)) return RDO.rdoDefaultFolders.olFolderManagedEmail;
            if (0 == string.Compare(s, "olFolderSuggestedContacts", true)) return RDO.rdoDefaultFolders.olFolderSuggestedContacts;
            if (0 == string.Compare(s, "olFolderAllItemsSearch", true)) return RDO.rdoDefaultFolders.olFolderAllItemsSearch;

            // This numeric fallback is reached only after every named comparison has failed.
            if (int.TryParse(s, out u))
            {
                Globals.Log.Warning("Wizard.Str2EWizard", "possible invalid value: " + s);
                return (RDO.rdoDefaultFolders)u;
            }

            Globals.Log.Error("Wizard.Str2EWizard", 0, "invalid value:" + s);
            return null;
        }

        #endregion ERdoDefaultFolder2Str/Str2ERdoDefaultFolder

        #region public static event OnWizardAsyncResultHandler OnWizardAsyncResult;

        /// <summary>
        /// Backing delegate for the event below. _RunWizard_Done reads it directly to decide
        /// whether anyone is subscribed before posting a result.
        /// </summary>
        private static OnWizardAsyncResultHandler m_OnWizardAsyncResult;

        public static event OnWizardAsyncResultHandler OnWizardAsyncResult
        {
            // Lock-free subscribe. It reads the current delegate, builds a new combined delegate,
            // and stores it only if the field still holds what was read. If another thread changed
            // the field in between, CompareExchange returns that newer value and the loop retries
            // with it, so no subscription is lost.
            add
            {
                OnWizardAsyncResultHandler oCurrent = m_OnWizardAsyncResult, oPrev;
                do
                {
                    oPrev = oCurrent;
                    oCurrent = System.Threading.Interlocked.CompareExchange(ref m_OnWizardAsyncResult, (OnWizardAsyncResultHandler)Delegate.Combine(oPrev, value), oPrev);
                } while ((object)oCurrent != (object)oPrev);
            }
            // Same compare-and-swap retry loop as add, using Delegate.Remove; removing a handler
            // that is not subscribed leaves the delegate unchanged.
            remove
            {
                OnWizardAsyncResultHandler oCurrent = m_OnWizardAsyncResult, oPrev;
                do
                {
                    oPrev = oCurrent;
                    oCurrent = System.Threading.Interlocked.CompareExchange(ref m_OnWizardAsyncResult, (OnWizardAsyncResultHandler)Delegate.Remove(oPrev, value), oPrev);
                } while ((object)oCurrent != (object)oPrev);
            }
        }

        #endregion public static event OnWizardAsyncResultHandler OnWizardAsyncResult;

        #region public static bool IsWizardRunning

        /// <summary>
        /// Reports a wizard as running in three cases: a wizard or merge-similars form is open, the
        /// dummy form is queued to show the wizard, or RunWizardEx is still in its setup phase.
        /// When bActivateIfShowing is set, the existing instance is brought forward and silent mode
        /// is switched off so the user actually sees it.
        /// </summary>
        public static bool IsWizardRunning(bool bActivateIfShowing)
        {
            foreach (Form frm in Application.OpenForms)
            {
                // The StartsWith test matches both FormWizard and FormWizard2 by their Name
                // property, not by their type.
                if (false
                    || frm.Name.StartsWith("FormWizard") //FormWizard & FormWizard2
                    || frm.Name == "FormMergeSimilars"
                    )
                {
                    if (bActivateIfShowing)
                    {
                        // A silently running wizard is made interactive from here on once the user
                        // asks for it again.
                        if (fp.bSilentMode) fp.bSilentMode = false;
                        if (!frm.Visible) frm.Show();
                        if (frm.WindowState == FormWindowState.Minimized) frm.WindowState = FormWindowState.Normal;
                        frm.Activate();
                    }
                    return true;
                }
            }

            // The dummy form is a queued request that has not become a wizard form yet. The assert
            // records that this state is not expected while silent mode is on.
            if (Globals.frmDummy != null && Globals.frmDummy.FormToShow == FormDummy.EShowForm.Wizard)
            {
                Globals.Log.Assert(!fp.bSilentMode, dbgMODULENAME + ".IsWizardRunning", "281");
                return true;
            }

            // RunWizardEx_Locked covers the window before any wizard form exists, for example
            // while the folder picker dialog is open. Activation then targets the picker window.
            if (RunWizardEx_Locked)
            {
                if (bActivateIfShowing)
                {
                    if (fp.bSilentMode) fp.bSilentMode = false;
                    IntPtr hwndPickFolderWnd = Globals.GetPickFolderWnd();
                    if (hwndPickFolderWnd != IntPtr.Zero)
                        WinApi.SetActiveWindow(hwndPickFolderWnd);
                }
                return true;
            }

            return false;
        }

        #endregion public static bool IsWizardRunning

        #region public static Form GetActiveWizardForm()

        /// <summary>
        /// The form name is chosen from fp.eWizard, which RunWizardEx sets to FormWizard. The first
        /// open form with that exact name is returned, or null if none is open.
        /// </summary>
        public static Form GetActiveWizardForm()
        {
            string sWizardFormName = fp.eWizard == EWizard.FormWizard ? "FormWizard" : "FormWizard2";
            foreach (Form frm in Application.OpenForms)
            {
                if (frm.Name == sWizardFormName)
                {
                    return frm;
                }
            }
            return null;
        }

        #endregion public static Form GetActiveWizardForm()

        #region public static bool CanBeFullySilent(EWizardMode eMode, out EWizard eWizard)

        /// <summary>
        /// Decides whether a mode can run with no UI at all. eWizard is set to FormWizard in every
        /// case. Any nonzero Globals.Lib.GetRest(false), which RunWizardEx treats as not full mode,
        /// rules out silence. Normal and MergeConflicts may be silent; the contact modes need user
        /// interaction and return false.
        /// </summary>
        public static bool CanBeFullySilent(EWizardMode eMode, out EWizard eWizard)
        {
            eWizard = EWizard.FormWizard;

            if (Globals.Lib.GetRest(false) != 0)
                return false;

            switch (eMode)
            {
                case EWizardMode.Normal:
                case EWizardMode.MergeConflicts:
                    return true;

                case EWizardMode.JunkContacts:
                    return false;
            }

            // Second switch: modes not handled above that are known to need interaction return
            // false. Any other value trips the assert and also returns false.
            switch (eMode)
            {
                case EWizardMode.SimilarContacts:
                case EWizardMode.SimilarContactsSel:
                    return false;

                default:
                    Globals.Log.Assert(false, "Wizard.CanBeFullySilent", "eMode");
                    break;
            }
            return false;
        }

        #endregion public static bool CanBeFullySilent(EWizardMode eMode, out EWizard eWizard)

        #region public static RunWizardExResult RunWizardEx

        /// <summary>
        /// True from the start of RunWizardEx setup until its finally block. For a modeless first
        /// page that is right after Show returns; for a modal page it lasts until the dialog
        /// closes. While it is true, IsWizardRunning reports a run and _RunWizard_Done does not
        /// post OnWizardAsyncResult.
        /// </summary>
        private static bool RunWizardEx_Locked = false;
        /// <summary>
        /// Entry point for a wizard run. It refuses a second run, resolves the target folder in a
        /// fixed order and resets every fp field. It then shows the first page modeless or modal.
        /// The return value is Running for a modeless start, and otherwise whatever
        /// fp.eWizardResult holds when the method returns. Early failures return errArgs or
        /// FullVersionRequired.
        /// </summary>
        public static EWizardResult RunWizardEx(RDO.RDOSession rdoSession, EWizardMode nMode, EWizard? peWizard, string sFolderEntryID, string sFolderStoreID, RDO.rdoDefaultFolders? peFolder, string sActiveFolderEntryID, string sActiveFolderStoreID, string sSelContactEntryID, string sSelContactStoreID, bool bSilent = false, object tagWizard = null)
        {
            RDOContactItem oSelectedContact = null;

            bool bFolderIsContactFolder = false;

            RDOFolder oFolder = null;

            // Passing true also brings the already running instance to the front before
            // AlreadyRunning is returned.
            if (IsWizardRunning(true))
                return EWizardResult.AlreadyRunning;

            try
            {
                #region Init vars...

                // The lock is set before anything that can show UI (the buy dialog, the folder
                // picker), so re-entry during those dialogs is refused.
                RunWizardEx_Locked = true;
                fp.eWizardResult = EWizardResult.errUnknown;
                fp.tagWizard = tagWizard;

                EWizard eWizardSilent;
                // A silent request is quietly downgraded to interactive when CanBeFullySilent
                // rejects the mode, rather than failing the run.
                if (bSilent)
                {
                    if (!CanBeFullySilent(nMode, out eWizardSilent))
                        bSilent = false;
                    else
                        peWizard = eWizardSilent;
                }

                #endregion Init vars...

                // Only these two modes need a contacts folder. SimilarContactsSel takes its folder
                // from the selected contact, and the other modes accept any supported folder.
                bFolderIsContactFolder = nMode == EWizardMode.JunkContacts || nMode == EWizardMode.SimilarContacts;

                #region Check FullVersion

                // MergeConflicts needs full mode. When GetRest reports otherwise, an interactive
                // run gets the chance to upgrade through ShowBuyFullVersion, whose return value is
                // cast to bool. A silent run cannot show that dialog and ends with
                // FullVersionRequired.
                if (nMode == EWizardMode.MergeConflicts)
                {
                    bool bFullMode = Globals.Lib.GetRest(false) == 0 || (!bSilent && (bool)CForms.ShowBuyFullVersion(false));
                    if (!bFullMode)
                    {
                        if (!bSilent)
                        {
                            Globals.Log.Warning("Wizard.RunWizardEx", "Wizard(MergeConflicts) cant be silent in trial version");
                        }
                        fp.eWizardResult = EWizardResult.FullVersionRequired;
                        return fp.eWizardResult;
                    }
                }

                #endregion Check FullVersion

                #region Get folder...

                // In selected-contact mode the contact is opened first and its parent becomes the
                // folder; that also sets sFolderEntryID/sFolderStoreID. The explicit-folder branch
                // below is skipped because oFolder is already set.
                if (nMode == EWizardMode.SimilarContactsSel)
                {
                    if (string.IsNullOrEmpty(sSelContactEntryID))
                    {
                        Globals.Log.Assert(false, "Wizard.RunWizardEx", "!string.IsNullOrEmpty( sSelContactEntryID )");
                        fp.eWizardResult = EWizardResult.errArgs;
                        return fp.eWizardResult;
                    }
                    try
                    {
                        oSelectedContact = (RDOContactItem)rdoSession.GetMessageFromID(sSelContactEntryID, sSelContactStoreID, System.Reflection.Missing.Value);
                    }
                    catch (Exception exc)
                    {
                        Globals.Log.Error("Wizard.RunWizardEx", exc, "193");
                    }
                    // An unopenable contact ends the run with errArgs. The diagnostic message box
                    // appears only in debug builds and only when not silent.
                    if (oSelectedContact == null)
                    {
                        if (Globals.IsDebug)
                        {
                            Globals.Log.Warning("Wizard.RunWizardEx", "Cant open contact");
                            if (!bSilent)
                                MessageBox.Show("Cant open contact");
                        }
                        fp.eWizardResult = EWizardResult.errArgs;
                        return fp.eWizardResult;
                    }
                    oFolder = (RDOFolder)oSelectedContact.Parent;
                    sFolderEntryID = oFolder.EntryID;
                    sFolderStoreID = oFolder.StoreID;
                }

                // Explicit folder: a non-empty entry ID takes priority over the default-folder
                // enum. A folder that is not supported, or is not a contacts folder in a contact
                // mode, is released and dropped so the next fallback is tried.
                if (oFolder == null)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(sFolderEntryID))
                            oFolder = rdoSession.GetFolderFromID(sFolderEntryID, sFolderStoreID, System.Reflection.Missing.Value);
                        else
                        {
                            if (peFolder.HasValue)
                                oFolder = rdoSession.GetDefaultFolder(peFolder.Value);
                        }
                    }
                    catch (Exception exc)
                    {
                        Globals.Log.Error("Wizard.RunWizardEx", exc, "Folder not exists?");
                    }

                    if (oFolder != null)
                    {
                        bool bSupported = Globals.SupportedFolder(oFolder);
                        if (bSupported)
                        {
                            if (bFolderIsContactFolder)
                                bSupported = Globals.IsContactFolder(oFolder);
                        }
                        if (!bSupported)
                        {
                            Globals.ReleaseCOM(oFolder, true);
                            oFolder = null;
                        }
                    }
                }

                // Second fallback: the folder active in the explorer when RunWizard was called,
                // passed through the same support and contact-folder checks.
                if (oFolder == null && !string.IsNullOrEmpty(sActiveFolderEntryID))
                {
                    try
                    {
                        oFolder = rdoSession.GetFolderFromID(sActiveFolderEntryID, sActiveFolderStoreID, System.Reflection.Missing.Value);
                    }
                    catch (Exception exc)
                    {
                        Globals.Log.Error("Wizard.RunWizardEx", exc, "ActiveFolder not exists?");
                    }

                    if (oFolder != null)
                    {
                        bool bSupported = Globals.SupportedFolder(oFolder);
                        if (bSupported)
                        {
                            if (bFolderIsContactFolder)
                                bSupported = Globals.IsContactFolder(oFolder);
                        }
                        if (!bSupported)
                        {
                            Globals.ReleaseCOM(oFolder, true);
                            oFolder = null;
                        }
                    }
                }

                // Last fallback: ask the user. A silent run cannot show the picker and returns
                // errArgs. Cancelling the picker also returns errArgs.
                if (oFolder == null)
                {
                    if (bSilent)
                    {
                        Globals.Log.Warning("Wizard.RunWizardEx", "Cant show PickFolder in silent mode");
                        fp.eWizardResult = EWizardResult.errArgs;
                        return fp.eWizardResult;
                    }
                    RDOFolder oDefaultFolder = null;
                    // For contact modes the picker starts at the default Contacts folder; that
                    // helper folder is released right after the picker returns.
                    if (bFolderIsContactFolder)
                    {
                        try
                        {
                            oDefaultFolder = rdoSession.GetDefaultFolder(RDO.rdoDefaultFolders.olFolderContacts);
                        }
                        catch { }
                    }
                    oFolder = Globals.PickFolder(rdoSession, oDefaultFolder, IntPtr.Zero
                        , !bFolderIsContactFolder ? PickFolder4Team.EPickFolderFlags.ObeyForms255 : PickFolder4Team.EPickFolderFlags.ObeyFormsContact
                        );
                    if (oDefaultFolder != null)
                        Globals.ReleaseCOM(oDefaultFolder, true);

                    if (oFolder == null)
                    {
                        fp.eWizardResult = EWizardResult.errArgs;
                        return fp.eWizardResult;
                    }

                    // The picker can still return a non-contacts folder, so contact modes check
                    // again and stop with a message.
                    if (bFolderIsContactFolder && !Globals.IsContactFolder(oFolder))
                    {
                        MessageBox.Show(Globals.Lang["LID_NEED_CONTACT_FOLDER"], Globals.Lang["LID_TITLE"]);
                        Globals.ReleaseCOM(oFolder, true);
                        fp.eWizardResult = EWizardResult.errArgs;
                        return fp.eWizardResult;
                    }
                }

                #endregion Get folder...

                #region Init fp vars

                // Every fp field is reset here because fp is static and keeps values from the
                // previous run until _RunWizard_Done clears part of them.
                fp.eWizard = EWizard.FormWizard;
                fp.RdoSession = rdoSession;
                fp.Bases = Globals.Sessions.GetBases(rdoSession.ProfileName, true);
                fp.nMode = nMode;
                // Silent runs are always modeless; interactive runs use the configured modal mode.
                fp.nModalMode = bSilent ? EWizardModalMode.wmmModeless : Globals.Options.WizardModalMode;
                fp.bSilentMode = bSilent;
                fp.eWizardResult = EWizardResult.errUnknown;
                fp.oFolder = oFolder;
                fp.oProfile = null;
                fp.colAllProps = null;
                fp.oFoundGroups = null;
                fp.oFoundDLs = null;
                fp.oFoundJunks = null;

                // SimilarContactsSel searches in one StrictWhenSimilar stage, while other modes
                // start with StrictWhenSuggested, which has two stages (see TSC.cModeStages). A
                // stage of -1 means no search has started, and SearchAtEnd treats that as
                // finished.
                fp.sc.eMode = nMode == EWizardMode.SimilarContactsSel ? EWizardSimilarSearchMode.StrictWhenSimilar : EWizardSimilarSearchMode.StrictWhenSuggested;
                fp.sc.iModeStage = -1;
                fp.sc.bAnySimilarsFound = false;
                fp.sc.oSearchByContact = oSelectedContact;
                fp.sc.oFoundSimilars = null;
                fp.sc.bWasEmptyContacts = false;
                fp.sc.bSkippedSimilars = false;

                fp.sc.iSearchByContact = -1;
                fp.sc.iSearchByContact_FirstNonEmpty = -1;
                fp.sc.iSearchByContact_bNextStage = false;
                fp.sc.arSearchEntries = null;
                fp.sc.arSearchEntriesStats = null;
                fp.sc.mapSearchEntries = null;

                fp.Progress_nMode = EProgressMode.epmNone;
                fp.Progress_iSearch = 1;
                fp.Progress_SearchCur = 0;
                fp.Progress_SearchMax = 0;
                fp.Progress_ProcessCur = 0;
                fp.Progress_ProcessMax = 0;
                fp.Progress_bCancelling = false;

                fp.Stats = new TFPStats();

                fp.StatsDL_cItemsFound = 0;
                fp.StatsDL_cItemsProcessed = 0;
                fp.StatsDL_cMembersDeleted = 0;
                fp.StatsDL_cMembersDuplicates = 0;

                fp.StatsJC_Found = 0;
                fp.StatsJC_Edited = 0;
                fp.StatsJC_Deleted = 0;

                fp.StatsSC_cFound = 0;
                fp.StatsSC_cMerged = 0;
                fp.StatsSC_cDeleted = 0;
                fp.StatsSC_cConflicts = 0;

                fp.Debug_bLeaveDuplicates = false;
                fp.Debug_bDontSkipDimissed = false;

                fp.Welcome_bShowDebugMenu = Globals.Options.DebugButton;

                fp.ActiveExplorer_FolderEntryID = sActiveFolderEntryID;
                fp.ActiveExplorer_FolderStoreID = sActiveFolderStoreID;
                fp.ActiveExplorer_bCheckFolderOnWelcome = false;

                fp.Actions_BlockJunkFolder_EntryID = null;
                fp.Actions_BlockJunkFolder_StoreID = null;

                #endregion Init fp vars

                CtlWizardBase ctlFirstPage = null;

                // The owner window is captured before any wizard form opens, so the modal page is
                // parented to whatever was active when the run began.
                fp.wndOwner = WinApi.GetActiveWin32Window(true);

                // Selected-contact mode skips the welcome page and opens directly on the progress
                // page, so SC.Init must reset the search state first.
                if (nMode == EWizardMode.SimilarContactsSel)
                {
                    SC.Init();
                    ctlFirstPage = new FormWizard("progress");
                }
                else
                {
                    ctlFirstPage = new FormWizard("welcome");
                }

                // Running is what _RunWizard_Done later turns into OK or Cancelled.
                fp.eWizardResult = EWizardResult.Running;
                // A modeless first page returns immediately and the run continues through the
                // form's own events. A modal page blocks here until the dialog is closed.
                if (!ctlFirstPage.IsFirstPageModal()) //FormWizard & progress(sc.SearchByContact only)
                {
                    ctlFirstPage.Show();
                }
                else
                {
                    // If the captured owner is gone or hidden, the dialog is centred on screen
                    // without an owner instead.
                    if (fp.wndOwner_IsValid())
                        ctlFirstPage.ShowDialog(fp.wndOwner);
                    else
                    {
                        ctlFirstPage.StartPosition = FormStartPosition.CenterScreen;
                        ctlFirstPage.ShowDialog();
                    }
                }
            }
            catch (Exception exc)
            {
                // The lock is still set here, so _RunWizard_Done releases fp state but does not
                // post OnWizardAsyncResult; the caller gets errUnknown as the return value.
                Globals.Log.Error("Wizard.RunWizardEx", exc); //[this is only thread that uses log. Should be no issues with log.close here
                fp.eWizardResult = EWizardResult.errUnknown;
                _RunWizard_Done();
            }
            finally
            {
                // Clearing the lock in finally covers every exit, including the early returns
                // inside the try block.
                RunWizardEx_Locked = false;
            }
            return fp.eWizardResult;
        }

        /// <summary>
        /// Ends a run. Running becomes Cancelled if the user cancelled and OK otherwise. The result
        /// is posted to subscribers, and then the per-run state in fp is cleared and its COM
        /// objects released.
        /// </summary>
        public static void _RunWizard_Done()
        {
            if (fp.eWizardResult == EWizardResult.Running)
            {
                if (fp.Progress_bCancelling)
                    fp.eWizardResult = EWizardResult.Cancelled;
                else
                    fp.eWizardResult = EWizardResult.OK;
            }

            // The result is posted only when the run is not inside RunWizardEx setup, someone
            // subscribed, and the control used for marshalling exists. BeginInvoke queues the call
            // instead of running it here.
            if (!RunWizardEx_Locked && m_OnWizardAsyncResult != null && Globals.ctlSTA != null)
            {
                // The result and tag are copied into locals because the queued delegate runs after
                // the lines below have reset fp.eWizardResult and fp.tagWizard.
                EWizardResult eResult = fp.eWizardResult;
                object tag = fp.tagWizard;
                Globals.ctlSTA.BeginInvoke(new Globals.SimpleDelegate(delegate { m_OnWizardAsyncResult(eResult, tag); }));
            }

            fp.eWizardResult = EWizardResult.None;
            fp.tagWizard = null;

            fp.bSilentMode = false;
            fp.RdoSession = null;
            fp.Bases = null;
            fp.wndOwner = null;

            if (fp.oFolder != null)
                Globals.ReleaseCOM(fp.oFolder, true);

            fp.oFolder = null;

            fp.oProfile = null;
            fp.colAllProps = null;

            fp.oFoundGroups = null;
            fp.oFoundDLs = null;
            fp.oFoundJunks = null;

            fp.sc.oFoundSimilars = null;
            fp.sc.bWasEmptyContacts = false;
            fp.sc.bSkippedSimilars = false;
            // SearchDone drops the similar-contact search and its open contact. KillDone then
            // recalculates the similar-contact counters one last time and drops the per-entry
            // arrays.
            Wizard.SC.SearchDone();
            SC.KillDone();

            JunkContact.g_sLog = null;
        }

        #endregion public static RunWizardExResult RunWizardEx

        #region public static TFP fp

        /// <summary>
        /// Single shared state for the current wizard run. Pages, search and process methods all
        /// read and write it, so only one run can safely exist at a time.
        /// </summary>
        public static TFP fp = new TFP();

        public class TFP
        {
            public RDO.RDOSession RdoSession;
            public ContactBases Bases;
            public EWizard eWizard;
            public EWizardMode nMode;
            public EWizardModalMode nModalMode;
            public bool bSilentMode;
            public EWizardResult eWizardResult;
            public object tagWizard;
            public IWin32Window wndOwner;
            public RDOFolder oFolder;
            public CProfile oProfile;
            public CCompareProperties colAllProps;
            public CFoundGroups oFoundGroups;
            public CFoundDLs oFoundDLs;
            public JunkContacts oFoundJunks;

            /// <summary>
            /// Progress values for the search phase are doubles because the similar-contact search
            /// can set a maximum of the item count squared, which an int cannot hold for large
            /// folders.
            /// </summary>
            public EProgressMode Progress_nMode;
            /// <summary>
            /// 1-based index into oProfile.Searches of the profile search currently running;
            /// oProfileSearch and DR.IncSearch rely on this base.
            /// </summary>
            public int Progress_iSearch;
            public double Progress_SearchCur;
            public double Progress_SearchMax;
            public int Progress_ProcessCur;
            public int Progress_ProcessMax;
            public bool Progress_bCancelling;

            public int StatsDL_cItemsFound;
            public int StatsDL_cItemsProcessed;
            public int StatsDL_cMembersDeleted;
            public int StatsDL_cMembersDuplicates;

            public int StatsJC_Found;
            public int StatsJC_Edited;
            public int StatsJC_Deleted;

            public int StatsSC_cFound;
            public int StatsSC_cMerged;
            public int StatsSC_cDeleted;
            public int StatsSC_cConflicts;

            public bool Debug_bLeaveDuplicates;
            public bool Debug_bDontSkipDimissed;

            public bool Welcome_bShowDebugMenu;

            public string ActiveExplorer_FolderEntryID;
            public string ActiveExplorer_FolderStoreID;
            public bool ActiveExplorer_bCheckFolderOnWelcome;

            public string Actions_BlockJunkFolder_EntryID;
            public string Actions_BlockJunkFolder_StoreID;

            /// <summary>
            /// The owner is usable only if it exists, has a real handle, and that handle is still a
            /// window that is visible. Otherwise RunWizardEx shows the modal page centred and
            /// without an owner.
            /// </summary>
            public bool wndOwner_IsValid()
            {
                return wndOwner != null
                    && wndOwner.Handle != IntPtr.Zero
                    && WinApi.IsWindow(wndOwner.Handle)
                    && WinApi.IsWindowVisible(wndOwner.Handle);
            }

            /// <summary>
            /// Maps the 1-based Progress_iSearch onto the 0-based Searches list. For example, with
            /// 3 searches and Progress_iSearch 2 it returns Searches[1]. It gives null with no
            /// profile or an index outside 1..Count.
            /// </summary>
            public CProfileSearch oProfileSearch
            {
                get
                {
                    if (oProfile != null && Progress_iSearch >= 1 && Progress_iSearch <= oProfile.Searches.Count)
                        return oProfile.Searches[Progress_iSearch - 1];
                    return null;
                }
            }

            public TSC sc = new TSC();
            public TFPStats Stats = new TFPStats();

            /// <summary>
            /// Cursor and results of the similar-contact search. The search visits each contact in
            /// arSearchEntries as a search-by contact, and the array indices are shared with
            /// arSearchEntriesStats and mapSearchEntries.
            /// </summary>
            public class TSC
            {
                /// <summary>
                /// Chooses the stage plan that IsStrictModeStage and cModeStages derive from.
                /// </summary>
                public EWizardSimilarSearchMode eMode;
                /// <summary>
                /// Current stage, 0-based; -1 until SearchFirst_ starts a search and again after
                /// ResetStats.
                /// </summary>
                public int iModeStage;
                /// <summary>
                /// Set when any comparison returned Strict or Similar, even a Similar match not
                /// added during a strict stage. ToNextStage asks the user about the next stage only
                /// when this is set.
                /// </summary>
                public bool bAnySimilarsFound;

                /// <summary>
                /// During a strict stage only Strict matches are added to the group. Strict mode is
                /// always strict, StrictWhenSuggested is strict only in stage 0, and
                /// StrictWhenSimilar never is.
                /// </summary>
                public bool IsStrictModeStage
                {
                    get
                    {
                        return eMode == EWizardSimilarSearchMode.Strict
                            || (eMode == EWizardSimilarSearchMode.StrictWhenSuggested && iModeStage == 0);
                    }
                }

                /// <summary>
                /// StrictWhenSuggested runs two passes: a strict one, then one that also adds
                /// Similar matches. Every other mode has a single pass.
                /// </summary>
                public int cModeStages
                {
                    get
                    {
                        if (eMode == EWizardSimilarSearchMode.StrictWhenSuggested)
                            return 2;
                        return 1;
                    }
                }

                /// <summary>
                /// The open contact everything is currently compared against. It is released after
                /// each search, and SearchNext_ reopens the next one by entry ID.
                /// </summary>
                public RDOContactItem oSearchByContact;
                /// <summary>
                /// Index in arSearchEntries of the current search-by contact; -1 when no search is
                /// active.
                /// </summary>
                public int iSearchByContact;
                /// <summary>
                /// Set by ToNextStage so that the next SearchNext_ call undoes its own increment
                /// and searches index 0 again in the new stage.
                /// </summary>
                public bool iSearchByContact_bNextStage;
                /// <summary>
                /// Index of the first contact whose full name or company is non-empty, or the item
                /// count if there is none. Search-by contacts before it are only compared with
                /// contacts before it.
                /// </summary>
                public int iSearchByContact_FirstNonEmpty;
                public EStatSC[] arSearchEntriesStats;
                /// <summary>
                /// Entry IDs in the sorted folder order; an empty string marks an entry removed
                /// from the search, while indices stay fixed.
                /// </summary>
                public string[] arSearchEntries;
                /// <summary>
                /// Reverse lookup from entry ID to its index in arSearchEntries; RemoveFromSearch
                /// drops keys as entries are removed.
                /// </summary>
                public Dictionary<string, int> mapSearchEntries;
                public PreviewContactList oFoundSimilars;
                /// <summary>
                /// Set when SearchFirst_ met a contact with empty full name and company before the
                /// first non-empty one.
                /// </summary>
                public bool bWasEmptyContacts;
                public bool bSkippedSimilars;
            }

            /// <summary>
            /// Per-entry flags, so one contact can be both Merged and Deleted. FoundInLastSearch
            /// marks membership in the group currently shown, and Stats_ApplyPrevSearch turns it
            /// into Found or drops it.
            /// </summary>
            [Flags]
            public enum EStatSC
            {
                None = 0,
                Found = 1,
                FoundInLastSearch = 2,
                Merged = 0x4,
                Deleted = 0x8,
                Conflict = 0x10
            }
        }

        /// <summary>
        /// Two-level counters. Each counter has a committed part and a pending part with an
        /// underscore name. The public getter returns their sum, and only the pending part can be
        /// written. For example, Originals_ = 3, then Commit, then Originals_ += 2 gives Originals
        /// 5 and Originals_ 2.
        /// </summary>
        public class TFPStats
        {
            private int m_cOriginals, m_cOriginals_;
            public int Originals { get { return m_cOriginals + m_cOriginals_; } }
            public int Originals_ { get { return m_cOriginals_; } set { m_cOriginals_ = value; } }
            private int m_cOriginalsDismissed, m_cOriginalsDismissed_;
            public int OriginalsDismissed { get { return m_cOriginalsDismissed + m_cOriginalsDismissed_; } }
            public int OriginalsDismissed_ { get { return m_cOriginalsDismissed_; } set { m_cOriginalsDismissed_ = value; } }

            private int m_cDuplicates, m_cDuplicates_;
            public int Duplicates { get { return m_cDuplicates + m_cDuplicates_; } }
            public int Duplicates_ { get { return m_cDuplicates_; } set { m_cDuplicates_ = value; } }
            private int m_cDuplicatesDismissed, m_cDuplicatesDismissed_;
            public int DuplicatesDismissed { get { return m_cDuplicatesDismissed + m_cDuplicatesDismissed_; } }
            public int DuplicatesDismissed_ { get { return m_cDuplicatesDismissed_; } set { m_cDuplicatesDismissed_ = value; } }

            private int m_cMerged, m_cMerged_;
            public int Merged { get { return m_cMerged + m_cMerged_; } }
            public int Merged_ { get { return m_cMerged_; } set { m_cMerged_ = value; } }
            private int m_cDeleted, m_cDeleted_;
            public int Deleted { get { return m_cDeleted + m_cDeleted_; } }
            public int Deleted_ { get { return m_cDeleted_; } set { m_cDeleted_ = value; } }
            private int m_cConflicts, m_cConflicts_;
            public int Conflicts { get { return m_cConflicts + m_cConflicts_; } }
            public int Conflicts_ { get { return m_cConflicts_; } set { m_cConflicts_ = value; } }

            /// <summary>
            /// Folds every pending count into its committed count and zeroes the pending side;
            /// totals read through the getters do not change.
            /// </summary>
            public void Commit()
            {
                m_cOriginals += m_cOriginals_;
                m_cOriginals_ = 0;
                m_cOriginalsDismissed += m_cOriginalsDismissed_;
                m_cOriginalsDismissed_ = 0;
                m_cDuplicates += m_cDuplicates_;
                m_cDuplicates_ = 0;
                m_cDuplicatesDismissed += m_cDuplicatesDismissed_;
                m_cDuplicatesDismissed_ = 0;
                m_cMerged += m_cMerged_;
                m_cMerged_ = 0;
                m_cDeleted += m_cDeleted_;
                m_cDeleted_ = 0;
                m_cConflicts += m_cConflicts_;
                m_cConflicts_ = 0;
            }
        }
        #endregion public static TFP fp

        /// <summary>
        /// Similar-contact search and merge. SearchFirst builds the entry list and finds the first
        /// group, and SearchNext moves the search-by cursor to find later groups. Kill merges the
        /// group the user chose, and SearchDone and KillDone release the search and drop the
        /// per-entry data.
        /// </summary>
        public static class SC
        {
            private const string dbgMODULENAME = "Wizard.SC";

            #region public static bool Init()

            /// <summary>
            /// Similar-contact runs use no duplicate-search profile, so profile and property list
            /// are cleared before the shared reset in DR.ResetStats.
            /// </summary>
            public static bool Init()
            {
                fp.oProfile = null;
                fp.colAllProps = null;
                return DR.ResetStats();
            }

            #endregion public static bool Init()

            #region private static bool ApplyGroup(bool bSkipSameGroup = true)

            /// <summary>
            /// Registers the current found list as a group unless an identical set of entry IDs was
            /// already registered. That repeat happens when B turns up A after A turned up B. A
            /// repeat empties the list and clears the FoundInLastSearch flags, and because the list
            /// is then empty the calling loops keep searching.
            /// </summary>
            private static bool ApplyGroup(bool bSkipSameGroup = true)
            {
                // Fewer than two entries is just the search-by contact or nothing, which is not a
                // group.
                if (fp.sc.oFoundSimilars.Count < 2)
                {
                    return false;
                }
                // An empty string is passed as the group name to both the lookup and the add.
                string sActiveGroup = "";

                string[] aEntryIDs = fp.sc.oFoundSimilars.GetEntries();

                bool bGroupExists = bSkipSameGroup ? fp.oFoundGroups.GroupExistsSC(aEntryIDs, sActiveGroup) : false;
                if (!bGroupExists)
                {
                    fp.oFoundGroups.AddGroupSC(aEntryIDs, sActiveGroup);
                }
                else
                {
                    Globals.Log.Info(dbgMODULENAME + ".ApplyGroup", "Skipping same group(count = " + fp.sc.oFoundSimilars.Count.ToString() + ")");
                    // At full log level the skipped group's members are written sorted for display
                    // before the list is cleared.
                    if (Globals.Options.LogLevel >= JaldaRel.IO.Log.ELevel.Full)
                    {
                        fp.sc.oFoundSimilars.Sort(PreviewContactList.ESortOrder.Display);
                        for (int i = 0; i < fp.sc.oFoundSimilars.Count; i++)
                        {
                            Globals.Log.Info3(dbgMODULENAME + ".ApplyGroup", "\t\t" + fp.sc.oFoundSimilars[i].DisplayName);
                        }
                    }
                    fp.sc.oFoundSimilars.Clear();
                    Stats_ApplyPrevSearch(false);
                }

                return !bGroupExists;
            }

            #endregion private static bool ApplyGroup(bool bSkipSameGroup = true)

            #region public static bool SearchFirst(IWizardProgress frmProgress)

            /// <summary>
            /// Runs the first similar-contact search. In SimilarContacts mode it keeps advancing
            /// search-by contacts until a group of at least two is found or every stage is
            /// exhausted. It then orders the group for merging and releases the search if nothing
            /// is left to search.
            /// </summary>
            public static bool SearchFirst(IWizardProgress frmProgress)
            {
                bool bResOverall = false;
                int i = 0;
                try
                {
                    #region Search initial

                    Globals.Log.TimingStart();
                    i++;
                    bResOverall = SearchFirst_(frmProgress);
                    if (bResOverall)
                    {
                        ApplyGroup();
                    }
                    Globals.Log.TimingEnd(dbgMODULENAME + ".SearchFirst", "SearchFirst");

                    #endregion Search initial

                    #region Search loop

                    // Only the whole-folder mode steps through search-by contacts;
                    // selected-contact mode has one search-by contact and a single pass.
                    if (bResOverall && fp.nMode == EWizardMode.SimilarContacts && fp.sc.arSearchEntries != null)
                    {
                        bool bNoNextStage;
                        do
                        {
                            // Keeps going while the current search-by contact matched nothing,
                            // meaning the list holds at most itself, and contacts remain in this
                            // stage.
                            while (bResOverall && fp.sc.oFoundSimilars.Count <= 1
                                && fp.sc.iSearchByContact < fp.sc.arSearchEntries.Length)
                            {
                                Globals.Log.TimingStart();
                                i++;
                                bResOverall = SearchNext_(frmProgress, true);
                                if (bResOverall)
                                    ApplyGroup();
                                Globals.Log.TimingEnd(dbgMODULENAME + ".SearchFirst", "SearchNext");
                            }
                            // A stage change is offered only when the search succeeded, found no
                            // group, and another stage exists. On yes ToNextStage restarts at
                            // index 0 and the outer loop runs again.
                            if (!bResOverall)
                                bNoNextStage = true;
                            else if (fp.sc.oFoundSimilars.Count > 0)
                                bNoNextStage = true;
                            else if (!HasMoreStages())
                                bNoNextStage = true;
                            else
                                bNoNextStage = !ToNextStage(frmProgress);
                        } while (!bNoNextStage);
                    }

                    #endregion Search loop

                    #region Sort initial

                    if (bResOverall && fp.sc.oFoundSimilars.Count > 0)
                    {
                        // In selected-contact mode the selected contact is made the original
                        // before sorting. In whole-folder mode the list is sorted first and
                        // whatever sorts first becomes the original.
                        if (fp.nMode == EWizardMode.SimilarContactsSel)
                        {
                            fp.sc.oFoundSimilars.OriginalIndex = fp.sc.oFoundSimilars.SearchByIndex;
                            fp.sc.oFoundSimilars.Sort(PreviewContactList.ESortOrder.MergeFilled);
                        }
                        else
                        {
                            fp.sc.oFoundSimilars.Sort(PreviewContactList.ESortOrder.MergeFilled);
                            fp.sc.oFoundSimilars.OriginalIndex = 0;
                        }
                    }

                    #endregion Sort initial
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".SearchFirst", exc);
                    bResOverall = false;
                }
                // The search-by contact is released whatever happened; the next SearchNext_
                // reopens it by entry ID.
                if (fp.sc.oSearchByContact != null)
                {
                    Globals.ReleaseCOM(fp.sc.oSearchByContact, true);
                    fp.sc.oSearchByContact = null;
                }

                // Recount from the per-entry flags, then drop the search when it failed or reached
                // the end with no stage left.
                Stats_Recalc();
                bool bHasMoreStages = false;
                if (!bResOverall || (SearchAtEnd(ref bHasMoreStages) && !bHasMoreStages))
                    SearchDone();

                return bResOverall;
            }

            #endregion public static bool SearchFirst(IWizardProgress frmProgress)

            #region static bool SearchFirst_(IWizardProgress frmProgress)

            /// <summary>
            /// Builds the search from the folder's contacts. It sorts them by FullName then
            /// CompanyName and records every entry ID, and in SimilarContacts mode it picks index 0
            /// as the search-by contact. It then checks or caches each contact against that
            /// contact. Empty folders, a missing search-by contact and single-contact folders all
            /// return true with no group.
            /// </summary>
            static bool SearchFirst_(IWizardProgress frmProgress)
            {
                bool bResOverall = false;

                RDOItems oItems = null;
                RDOItems oItemsRestricted = null;

                RDOContactItem oContact = null;
                int cItems = 0;
                string sFirstLastCompanyName;

                ESimilarSearchFlags eSimilarSearchFlags;
                ESimilarType eSimilarType;

                PreviewContact oPreviewContact = null;
                string sEntryID = null;
                string sEntryIDSearchedByContact = null, sStoreID = null, sSimilarReasonLog, sSimilarReasonFields;
                int cFilledProps = 0;

                try
                {
                    // create SearchFor item
                    // enumerate all contacts

                    Globals.CompareLib.SimilarSearch_Delete();

                    string sFolderEntryID = fp.oFolder.EntryID;
                    sStoreID = fp.oFolder.StoreID;

                    fp.sc.iModeStage = 0;
                    fp.sc.bAnySimilarsFound = false;
                    fp.sc.oFoundSimilars = new PreviewContactList();
                    // A fresh group registry per run means ApplyGroup compares only against groups
                    // found in this search.
                    fp.oFoundGroups = new CFoundGroups();

                    fp.sc.iSearchByContact = -1;
                    fp.sc.iSearchByContact_FirstNonEmpty = -1;
                    fp.sc.iSearchByContact_bNextStage = false;
                    fp.sc.arSearchEntries = null;
                    fp.sc.arSearchEntriesStats = null;
                    fp.sc.mapSearchEntries = null;

                    oItems = fp.oFolder.Items;
                    // The range test catches every message class that starts with "IPM.Contact."
                    // because '/' is the character right after '.'. For example,
                    // 'IPM.Contact.Custom' is at least 'IPM.Contact.' and below 'IPM.Contact/'.
                    oItemsRestricted =
                        oItems.Restrict("[MessageClass] = 'IPM.Contact' "
                            + "Or ([MessageClass] >= 'IPM.Contact.' And [MessageClass] < 'IPM.Contact/')"
                            );
                    oItemsRestricted.Sort("FullName,CompanyName", false);

                    cItems = oItemsRestricted.Count;
                    // With no contacts the arrays stay null, so SearchFirst skips its loop and
                    // SearchAtEnd reports the end at once.
                    if (cItems <= 0)
                    {
                        bResOverall = true;
                        goto end;
                    }

                    fp.sc.arSearchEntries = new string[cItems];
                    fp.sc.mapSearchEntries = new Dictionary<string, int>(cItems);
                    fp.sc.arSearchEntriesStats = new TFP.EStatSC[cItems];
                    for (int i = 0; i < cItems; i++)
                        fp.sc.arSearchEntriesStats[i] = TFP.EStatSC.None;

                    #region Check: at least one contact is not empty?

                    // Finds the first non-empty contact while keeping the contact at index 0 open
                    // as the first search-by contact. For example, with index 0 and 1 empty and
                    // index 2 named, bWasEmptyContacts is set, FirstNonEmpty becomes 2, index 1 is
                    // released, and the loop stops after index 2.
                    if (fp.nMode == EWizardMode.SimilarContacts)
                    {
                        if (fp.sc.oSearchByContact != null)
                            Globals.ReleaseCOM(fp.sc.oSearchByContact, true);
                        fp.sc.oSearchByContact = null;
                        fp.sc.iSearchByContact = cItems;
                        fp.sc.iSearchByContact_FirstNonEmpty = cItems;

                        // The loop stops as soon as iSearchByContact_FirstNonEmpty leaves its
                        // initial value of cItems.
                        for (int i = 0; i < cItems && fp.sc.iSearchByContact_FirstNonEmpty == cItems; i++)
                        {
                            oContact = (RDOContactItem)oItemsRestricted[i + 1];
                            sFirstLastCompanyName = (oContact.FullName ?? string.Empty).Trim();

                            if (sFirstLastCompanyName.Length == 0)
                            {
                                // Company is consulted only when the full name is blank, so a
                                // contact with either one counts as non-empty.
                                sFirstLastCompanyName += (oContact.CompanyName ?? string.Empty).Trim();
                            }
                            if (sFirstLastCompanyName.Length == 0)
                            {
                                fp.sc.bWasEmptyContacts = true;
                            }
                            else
                            {
                                fp.sc.iSearchByContact_FirstNonEmpty = i;
                            }

                            if (i == 0)
                            {
                                fp.sc.iSearchByContact = 0;
                                fp.sc.oSearchByContact = oContact;
                            }
                            else
                            {
                                Globals.ReleaseCOM(oContact, true);
                                oContact = null;
                            }
                        }

                        if (fp.sc.oSearchByContact == null)
                        {
                            bResOverall = true;
                            goto end;
                        }
                    }

                    #endregion Check: at least one contact is not empty?

                    // A single contact has nothing to compare with; in SimilarContacts mode it is
                    // still left open as the search-by contact.
                    if (cItems == 1)
                    {
                        bResOverall = true;
                        goto end;
                    }

                    // Each mode uses its own flag for counting filled properties. Any other mode
                    // is not expected here, so it asserts and falls back to
                    // ssfCountCmpFilledProps.
                    if (fp.nMode == EWizardMode.SimilarContacts)
                        eSimilarSearchFlags = ESimilarSearchFlags.ssfCountAllFilledPropsIfStrict;
                    else if (fp.nMode == EWizardMode.SimilarContactsSel)
                        eSimilarSearchFlags = ESimilarSearchFlags.ssfCountAllFilledPropsIfSimilar;
                    else
                    {
                        eSimilarSearchFlags = ESimilarSearchFlags.ssfCountCmpFilledProps;
                        Globals.Log.Assert(false, dbgMODULENAME + ".SearchFirst_", "2003");
                    }
                    if (!Globals.CompareLib.SimilarSearch_Create(fp.RdoSession, sStoreID, eSimilarSearchFlags))
                    {
                        Globals.Log.Error(dbgMODULENAME + ".SearchFirst_", 0, "SimilarSearch_Create");
                        goto end;
                    }

                    // The search-by entry ID is kept so the search-by contact is recognised and
                    // skipped when the loop meets it in the folder order.
                    sEntryIDSearchedByContact = fp.sc.oSearchByContact.EntryID;
                    if (!Globals.CompareLib.SimilarSearch_SetSearchByItem(fp.sc.oSearchByContact, out cFilledProps))
                    {
                        Globals.Log.Error(dbgMODULENAME + ".SearchFirst_", "SimilarSearch_AddSearchByItem");
                        goto end;
                    }

                    // The search-by contact always enters the list first, preselected as Strict,
                    // so any match found below forms a group with it.
                    oPreviewContact = new PreviewContact("", "", false);
                    if (!oPreviewContact.LoadProps(fp.sc.oSearchByContact, sStoreID))
                    {
                        Globals.Log.Info(dbgMODULENAME + ".SearchFirst_", "PreviewContact.LoadProps failed, aborting...");
                        goto end;
                    }
                    oPreviewContact.SimilarType = ESimilarType.Strict;
                    oPreviewContact.Selected = true;
                    oPreviewContact.FilledProps = cFilledProps;
                    fp.sc.oFoundSimilars.AddSearchByItem(oPreviewContact);

                    fp.Progress_SearchCur = 0;
                    // Selected-contact mode makes one pass, so the maximum is the item count.
                    // Whole-folder mode may use every contact as search-by against every contact,
                    // so it uses the square. For 50,000 contacts that is 2.5 billion, beyond int
                    // range, hence the double arithmetic.
                    if (fp.nMode != EWizardMode.SimilarContacts)
                        fp.Progress_SearchMax = cItems;
                    else
                        fp.Progress_SearchMax = (double)cItems * (double)cItems;
                    frmProgress.Progress_OnChange();
                    frmProgress.Progress_DoEvents(0);
                    if (fp.Progress_bCancelling)
                        goto end;

                    // With the search-by contact at index 0 and empty while the first named
                    // contact is later, only the contacts before that one are compared. The rest
                    // are just cached. In selected-contact mode both indices are -1, so every
                    // contact is compared.
                    int iCheckUntil = cItems;
                    if (fp.sc.iSearchByContact < fp.sc.iSearchByContact_FirstNonEmpty)
                        iCheckUntil = fp.sc.iSearchByContact_FirstNonEmpty;

                    for (int i = 0; i < cItems; i++)
                    {
                        oContact = (RDOContactItem)oItemsRestricted[i + 1];
                        sEntryID = oContact.EntryID;

                        // Every contact is recorded, including ones that are only cached, so later
                        // SearchNext_ calls can walk the same order by entry ID.
                        fp.sc.arSearchEntries[i] = sEntryID;
                        fp.sc.mapSearchEntries.Add(sEntryID, i); //may be duplicates!

                        if (sEntryID == sEntryIDSearchedByContact)
                        {
                            Globals.CompareLib.SimilarSearch_LogSearchByPos();
                        }
                        else if (i >= iCheckUntil) //see above
                        {
                            if (!Globals.CompareLib.SimilarSearch_AddToCache(oContact))
                            {
                                Globals.Log.Info(dbgMODULENAME + ".SearchFirst_", "SimilarSearch_AddToCache failed");
                            }
                        }
                        else
                        {
                            if (!Globals.CompareLib.SimilarSearch_CheckItem(oContact, out eSimilarType, out cFilledProps, out sSimilarReasonLog, out sSimilarReasonFields))
                            {
                                Globals.Log.Info(dbgMODULENAME + ".SearchFirst_", "SimilarSearch_CheckItem failed, skipping contact");
                                //Contact is still cached
                                goto NextContact;
                            }
                            // Any Strict or Similar result counts for the next-stage question,
                            // whether or not it is added below.
                            if (eSimilarType != ESimilarType.None && !fp.sc.bAnySimilarsFound)
                                fp.sc.bAnySimilarsFound = true;

                            // Similar matches join only outside a strict stage, and only Strict
                            // matches start out selected.
                            bool bAddContact = eSimilarType == ESimilarType.Strict
                                || (eSimilarType == ESimilarType.Similar && !fp.sc.IsStrictModeStage);
                            if (bAddContact)
                            {
                                oPreviewContact = new PreviewContact("", "", false);
                                if (!oPreviewContact.LoadProps(oContact, sStoreID))
                                {
                                    Globals.Log.Info(dbgMODULENAME + ".SearchFirst_", "PreviewContact.LoadProps failed, skipping contact");
                                    //Contact is still cached
                                    goto NextContact;
                                }

                                oPreviewContact.SimilarType = eSimilarType;
                                oPreviewContact.Selected = eSimilarType == ESimilarType.Strict;
                                oPreviewContact.FilledProps = cFilledProps;
                                oPreviewContact.SimilarReasonLog = sSimilarReasonLog;
                                oPreviewContact.SimilarReasonFields = sSimilarReasonFields;
                                fp.sc.oFoundSimilars.AddItem(oPreviewContact);

                                // This running count is overwritten by Stats_Recalc when the
                                // search ends, which recounts from the flags.
                                fp.StatsSC_cFound++;
                                fp.sc.arSearchEntriesStats[i] |= TFP.EStatSC.FoundInLastSearch;
                            }
                        }
                    // Each contact is released and counted here whether it matched, was cached or
                    // failed, so progress advances by exactly one per contact.
                    NextContact:
                        Globals.ReleaseCOM(oContact, true);
                        oContact = null;
                        fp.Progress_SearchCur++;
                        frmProgress.Progress_OnChange();
                        frmProgress.Progress_DoEvents(i != cItems - 1 ? DO_EVENTS_INTERVAL : 0);
                        if (fp.Progress_bCancelling)
                            goto end;
                    }
                    bResOverall = true;
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".SearchFirst_", exc);
                }

            // Reached by normal completion, the early gotos and cancellation, releasing whichever
            // of the three objects are still held.
            end:
                Globals.ReleaseCOM(oContact, true);
                Globals.ReleaseCOM(oItemsRestricted, true);
                Globals.ReleaseCOM(oItems, true);

                return bResOverall;
            }

            #endregion static bool SearchFirst_(IWizardProgress frmProgress)

            #region static bool SearchAtEnd( ref bool bHasMoreStages )

            /// <summary>
            /// True when the current stage has no search-by contact left to try, and then
            /// bHasMoreStages tells whether another stage could follow. Selected-contact mode, null
            /// arrays, or an index or stage of -1 all count as ended. For example, with 5 entries,
            /// index 4 is the end, while index 3 lets SearchNext advance to 4.
            /// </summary>
            private static bool SearchAtEnd(ref bool bHasMoreStages)
            {
                bHasMoreStages = false;

                if (fp.nMode == EWizardMode.SimilarContactsSel)
                {
                    //Stages are unsupported in this mode
                    return true;
                }

                if (fp.sc.arSearchEntries == null)
                    return true;
                if (fp.sc.iSearchByContact == -1)
                    return true;
                if (fp.sc.iModeStage == -1)
                    return true;

                if (fp.sc.iSearchByContact >= fp.sc.arSearchEntries.Length - 1)
                {
                    bHasMoreStages = HasMoreStages();
                    return true;
                }

                return false;
            }

            #endregion static bool SearchAtEnd( ref bool bHasMoreStages )

            #region static bool HasMoreStages()

            /// <summary>
            /// True only when a stage is active and another follows it. For StrictWhenSuggested at
            /// stage 0 it is 0+1 &lt; 2, true, and at stage 1 it is false; the single-stage modes
            /// always give false.
            /// </summary>
            private static bool HasMoreStages()
            {
                return fp.sc.iModeStage >= 0 && fp.sc.iModeStage + 1 < fp.sc.cModeStages;
            }

            #endregion static bool HasMoreStages()

            #region private static bool ToNextStage(IWizardProgress frmProgress)

            /// <summary>
            /// Decides whether to run the next stage. With no similar contacts seen at all, the
            /// answer is taken as no without asking. Otherwise progress is paused and the user is
            /// asked in a dialog placed over the wizard window.
            /// </summary>
            private static bool ToNextStage(IWizardProgress frmProgress)
            {
                bool bAnswerYes = false;
                if (fp.sc.iModeStage < 0)
                {
                    Globals.Log.Assert(false, dbgMODULENAME, "432");
                    return false;
                }
                else if (fp.sc.iModeStage >= fp.sc.cModeStages - 1)
                {
                    return false;
                }
                else if (!fp.sc.bAnySimilarsFound)
                {
                    bAnswerYes = false;
                }
                else
                {
                    System.Drawing.Rectangle? oNextStageQuestionRect = null;
                    if (frmProgress != null)
                    {
                        frmProgress.Progress_Pause();
                        try
                        {
                            Form oWnd = frmProgress.Progress_GetWizard();
                            if (oWnd != null)
                                oNextStageQuestionRect = new System.Drawing.Rectangle(oWnd.Location, oWnd.Size);
                        }
                        catch { }
                    }
                    bAnswerYes = FormMsgbox.ShowSuggestedStageQuestion(oNextStageQuestionRect, false) == DialogResult.Yes;
                    if (frmProgress != null)
                        frmProgress.Progress_Resume();
                }

                if (!bAnswerYes)
                {
                    // On no, the cursor and the stage both jump to their last values, so
                    // SearchAtEnd reports the end with no more stages.
                    fp.sc.iSearchByContact = fp.sc.arSearchEntries.Length - 1;
                    fp.sc.iModeStage = fp.sc.cModeStages - 1;
                }
                else
                {
                    // On yes, the next stage restarts at index 0; the flag makes SearchNext_
                    // cancel its own increment so index 0 is searched again rather than skipped.
                    // Another n-squared of work is added to the progress maximum.
                    fp.sc.iModeStage++;
                    fp.sc.iSearchByContact = 0;
                    fp.sc.iSearchByContact_bNextStage = true;

                    fp.Progress_SearchMax += fp.sc.arSearchEntries == null ? 0 : fp.sc.arSearchEntries.Length * fp.sc.arSearchEntries.Length;
                }

                return bAnswerYes;
            }

            #endregion private static bool ToNextStage(IWizardProgress frmProgress)

            #region public static bool SearchNext(IWizardProgress frmProgress, bool bSkipSameGroups)

            /// <summary>
            /// Moves on to the next group after the user has dealt with the current one. At the end
            /// of a stage it may offer the next stage, or it finishes and returns true. Otherwise
            /// it promotes the previous group's flags and steps search-by contacts until a group of
            /// two or more appears.
            /// </summary>
            public static bool SearchNext(IWizardProgress frmProgress, bool bSkipSameGroups)
            {
                bool bResOverall = false;
                bool bFastMode = false, bHasMoreStages = false;

                // Reaching the end is still a success: SearchDone releases the search and the
                // method returns true without a new group.
                if (SearchAtEnd(ref bHasMoreStages))
                {
                    if (!bHasMoreStages)
                    {
                        SearchDone();
                        return true;
                    }
                    else if (!ToNextStage(frmProgress))
                    {
                        SearchDone();
                        return true;
                    }
                }
                //else group must be applied at once so user cant change the search mode.

                Stats_ApplyPrevSearch(true);

                try
                {
                    bool bNoNextStage;
                    do
                    {
                        // Every call in this loop uses the fast, cache-based check.
                        bFastMode = true;
                        do
                        {
                            Globals.Log.TimingStart();
                            bResOverall = SearchNext_(frmProgress, bFastMode);
                            if (bResOverall)
                            {
                                ApplyGroup(bSkipSameGroups);
                            }
                            Globals.Log.TimingEnd(dbgMODULENAME + ".SearchNext", "SearchNext" + (bFastMode ? "" : "(SlowMode)"));
                            bFastMode = true;
                        } while (bResOverall && fp.sc.oFoundSimilars.Count <= 1
                            && fp.sc.iSearchByContact < fp.sc.arSearchEntries.Length);

                        if (!bResOverall)
                            bNoNextStage = true;
                        else if (fp.sc.oFoundSimilars.Count > 0)
                            bNoNextStage = true;
                        else if (!HasMoreStages())
                            bNoNextStage = true;
                        else
                            bNoNextStage = !ToNextStage(frmProgress);
                    } while (!bNoNextStage);

                    // As in SearchFirst for whole-folder mode, the list is sorted for merging and
                    // its first entry becomes the original.
                    if (bResOverall && fp.sc.oFoundSimilars.Count > 0)
                    {
                        fp.sc.oFoundSimilars.Sort(PreviewContactList.ESortOrder.MergeFilled);
                        fp.sc.oFoundSimilars.OriginalIndex = 0;
                    }
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".SearchNext", exc);
                    bResOverall = false;
                }
                if (fp.sc.oSearchByContact != null)
                {
                    Globals.ReleaseCOM(fp.sc.oSearchByContact, true);
                    fp.sc.oSearchByContact = null;
                }

                Stats_Recalc();
                if (!bResOverall || (SearchAtEnd(ref bHasMoreStages) && !bHasMoreStages))
                    SearchDone();

                return bResOverall;
            }

            /// <summary>
            /// Advances to the next usable search-by contact and compares it with the other
            /// recorded contacts. In fast mode the comparison uses cached data by entry ID, and
            /// contacts are opened only when they join the group. Only whole-folder mode may call
            /// it.
            /// </summary>
            private static bool SearchNext_(IWizardProgress frmProgress, bool bFastMode)
            {
                bool bResOverall = false;

                RDOContactItem oContact = null;
                int cItems = 0;

                string sStoreID;
                string sEntryIDSearchedByContact = null;

                ESimilarType eSimilarType = ESimilarType.None;

                string sSimilarReasonLog, sSimilarReasonFields;
                int cFilledProps = 0;
                int cSearchByFilledProps = 0;

                PreviewContact oPreviewContact = null;

                if (fp.nMode != EWizardMode.SimilarContacts)
                {
                    Globals.Log.Assert(false, dbgMODULENAME + ".SearchNext_", "2043");
                    return false;
                }

                try
                {
                    // create SearchFor item
                    // enumerate all contacts
                    fp.sc.oFoundSimilars.Clear();
                    cItems = fp.sc.arSearchEntries.Length;
                    // Normal step to the next index. After a stage change the flag cancels the
                    // step, so for example index 0 with the flag set stays 0 and the flag is
                    // cleared.
                    fp.sc.iSearchByContact++;
                    if (fp.sc.iSearchByContact_bNextStage)
                    {
                        fp.sc.iSearchByContact--;
                        fp.sc.iSearchByContact_bNextStage = false;
                    }
                    if (fp.sc.iSearchByContact >= cItems)
                    {
                        bResOverall = true;
                        goto end;
                    }

                    string sFolderEntryID = fp.oFolder.EntryID;
                    sStoreID = fp.oFolder.StoreID;

                    if (fp.sc.oSearchByContact != null)
                    {
                        Globals.ReleaseCOM(fp.sc.oSearchByContact, true);
                        fp.sc.oSearchByContact = null;
                    }
                    // Skips entries until one can serve as search-by contact. Removed entries are
                    // skipped, as are contacts that will not open, contacts now in another folder
                    // (slow mode only), and contacts the search rejects. Each skipped entry is
                    // removed from the search and its whole row of comparisons is counted as done
                    // in the progress.
                    do
                    {
                        sEntryIDSearchedByContact = fp.sc.arSearchEntries[fp.sc.iSearchByContact];
                        // Removed entries hold an empty string and are never reopened.
                        if (sEntryIDSearchedByContact.Length > 0)
                        {
                            try
                            {
                                fp.sc.oSearchByContact = (RDOContactItem)fp.RdoSession.GetMessageFromID(sEntryIDSearchedByContact, sStoreID, System.Reflection.Missing.Value);
                                // The folder check runs only in slow mode; fast mode trusts the
                                // recorded entry IDs.
                                if (!bFastMode && !Wizard.Tools.IsItemInFolder(fp.sc.oSearchByContact, sFolderEntryID))
                                {
                                    Globals.Log.Info3(dbgMODULENAME + ".SearchNext_", "Contact in other folder, skipping...");
                                    Globals.ReleaseCOM(fp.sc.oSearchByContact, true);
                                    fp.sc.oSearchByContact = null;
                                }
                            }
                            catch (Exception exc)
                            {
                                Globals.Log.Info3(dbgMODULENAME + ".SearchNext_", "Cant open contact, skipping...\nError=" + exc.ToString());
                            }
                            if (fp.sc.oSearchByContact != null
                                && !Globals.CompareLib.SimilarSearch_SetSearchByItem(fp.sc.oSearchByContact, out cSearchByFilledProps))
                            {
                                Globals.Log.Error(dbgMODULENAME + ".SearchNext_", "SimilarSearch_AddSearchByItem failed, skipping item");
                                Globals.ReleaseCOM(fp.sc.oSearchByContact, true);
                                fp.sc.oSearchByContact = null;
                            }
                        }

                        if (fp.sc.oSearchByContact == null)
                        {
                            RemoveFromSearch(fp.sc.iSearchByContact);
                            fp.Progress_SearchCur += fp.sc.arSearchEntries.Length;
                            frmProgress.Progress_OnChange();
                            frmProgress.Progress_DoEvents(0);
                            if (fp.Progress_bCancelling)
                                goto end;
                            fp.sc.iSearchByContact++;
                            if (fp.sc.iSearchByContact >= cItems)
                            {
                                bResOverall = true;
                                goto end;
                            }
                        }
                    } while (fp.sc.oSearchByContact == null);

                    // Once the search-by index reaches the first named contact, everything is
                    // compared. Before that, the empty search-by contact is compared only with the
                    // contacts before the first named one. For example, with FirstNonEmpty 3 and
                    // search-by index 1, indices 0 to 2 are checked.
                    int iCheckUntil = fp.sc.iSearchByContact >= fp.sc.iSearchByContact_FirstNonEmpty ? cItems : fp.sc.iSearchByContact_FirstNonEmpty;

                    for (int i = 0; i < iCheckUntil; i++)
                    {
                        string sEntryID = fp.sc.arSearchEntries[i];
                        // Removed entries and the search-by contact itself are not compared but
                        // still count toward progress at NextContact.
                        if (sEntryID == null || sEntryID.Length == 0)
                            goto NextContact;
                        else if (sEntryID == sEntryIDSearchedByContact)
                        {
                            Globals.CompareLib.SimilarSearch_LogSearchByPos();
                            goto NextContact;
                        }

                        // Slow mode opens every contact and drops any that will not open or have
                        // moved to another folder before comparing it.
                        if (!bFastMode)
                        {
                            try
                            {
                                oContact = (RDOContactItem)fp.RdoSession.GetMessageFromID(sEntryID, sStoreID, System.Reflection.Missing.Value);
                            }
                            catch (Exception exc)
                            {
                                Globals.Log.Info3(dbgMODULENAME + ".SearchNext_", "Cant open contact, skipping...\nError=" + exc.ToString());
                            }
                            if (oContact == null)
                            {
                                RemoveFromSearch(i);
                                goto NextContact;
                            }
                            if (!Wizard.Tools.IsItemInFolder(oContact, sFolderEntryID))
                            {
                                Globals.Log.Info3(dbgMODULENAME + ".SearchNext_", "Contact in other folder, skipping...");
                                RemoveFromSearch(i);
                                goto NextContact;
                            }
                        }

                        // Fast mode compares by entry ID against the cache and needs no open
                        // contact.
                        bool bSimilarCheckSucceded = false;
                        if (!bFastMode)
                            bSimilarCheckSucceded = Globals.CompareLib.SimilarSearch_CheckItem(oContact, out eSimilarType, out cFilledProps, out sSimilarReasonLog, out sSimilarReasonFields);
                        else
                            bSimilarCheckSucceded = Globals.CompareLib.SimilarSearch_CheckItemFast(sEntryID, out eSimilarType, out cFilledProps, out sSimilarReasonLog, out sSimilarReasonFields);
                        if (!bSimilarCheckSucceded)
                        {
                            Globals.Log.Info(dbgMODULENAME + ".SearchNext_", "SimilarSearch_CheckItem" + (bFastMode ? "Fast" : "") + " failed, skipping contact");
                            //contact is still cached
                            goto NextContact;
                        }
                        if (eSimilarType != ESimilarType.None && !fp.sc.bAnySimilarsFound)
                            fp.sc.bAnySimilarsFound = true;

                        bool bAddContact = eSimilarType == ESimilarType.Strict
                            || (eSimilarType == ESimilarType.Similar && !fp.sc.IsStrictModeStage);
                        if (bAddContact)
                        {
                            // In fast mode a matching contact is opened only now, because its
                            // properties are needed for the preview.
                            if (bFastMode)
                            {
                                //Invalid EntryID errors appear after this
                                try
                                {
                                    oContact = (RDOContactItem)fp.RdoSession.GetMessageFromID(sEntryID, sStoreID, System.Reflection.Missing.Value);
                                }
                                catch (Exception exc)
                                {
                                    Globals.Log.Info3(dbgMODULENAME + ".SearchNext_", "Cant open contact, skipping...\nError=" + exc.ToString());
                                }
                                if (oContact == null)
                                {
                                    RemoveFromSearch(i);
                                    goto NextContact;
                                }
                            }
                            // The search-by contact enters the list only with the first match, so
                            // a search-by contact without matches never appears. If it cannot be
                            // loaded, the exception aborts this search and the call returns false.
                            if (fp.sc.oFoundSimilars.Count == 0)
                            {
                                oPreviewContact = new PreviewContact("", "", false);
                                if (!oPreviewContact.LoadProps(fp.sc.oSearchByContact, sStoreID))
                                {
                                    throw new Exception("oSearchByContact.LoadProps failed");
                                }
                                oPreviewContact.SimilarType = ESimilarType.Strict;
                                oPreviewContact.Selected = true;
                                oPreviewContact.FilledProps = cSearchByFilledProps;
                                fp.sc.oFoundSimilars.AddSearchByItem(oPreviewContact);
                            }

                            oPreviewContact = new PreviewContact("", "", false);
                            if (!oPreviewContact.LoadProps(oContact, sStoreID))
                            {
                                Globals.Log.Info(dbgMODULENAME + ".SearchNext_", "PreviewContact.LoadProps failed, skipping contact");
                                //contact is still cached
                                goto NextContact;
                            }
                            oPreviewContact.SimilarType = eSimilarType;
                            oPreviewContact.Selected = eSimilarType == ESimilarType.Strict;
                            oPreviewContact.FilledProps = cFilledProps;
                            oPreviewContact.SimilarReasonLog = sSimilarReasonLog;
                            oPreviewContact.SimilarReasonFields = sSimilarReasonFields;
                            fp.sc.oFoundSimilars.AddItem(oPreviewContact);

                            fp.StatsSC_cFound++;
                            fp.sc.arSearchEntriesStats[i] |= TFP.EStatSC.FoundInLastSearch;
                        }
                    // Each compared index adds one. On the last compared index the unchecked
                    // remainder is added too, so every search-by contact moves progress by exactly
                    // the item count. For example, with 10 items and iCheckUntil 4, 4 + 6 gives
                    // 10.
                    NextContact:
                        Globals.ReleaseCOM(oContact, true);
                        oContact = null;
                        fp.Progress_SearchCur++;
                        if (i == iCheckUntil - 1 && cItems - iCheckUntil != 0)
                            fp.Progress_SearchCur += (cItems - iCheckUntil); //will fix progress bar only
                        frmProgress.Progress_OnChange();
                        frmProgress.Progress_DoEvents(i != iCheckUntil - 1 ? DO_EVENTS_INTERVAL : 0);
                        if (fp.Progress_bCancelling)
                            goto end;
                    }
                    bResOverall = true;
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".SearchNext_", exc);
                }
            end:
                Globals.ReleaseCOM(oContact, true);

                return bResOverall;
            }

            #endregion public static bool SearchNext(IWizardProgress frmProgress, bool bSkipSameGroups)

            #region public static void Kill(IWizardProgress frmProgress)

            /// <summary>
            /// Merges the user's chosen group into its first entry. It requires full mode, at least
            /// two items, and the original at index 0. The original is backed up once and each
            /// duplicate is merged with MergeEx in merge-conflicts mode using the similar-contact
            /// options. Each duplicate's outcome is recorded in the per-entry flags and in the
            /// search, and the backup is kept or removed at the end.
            /// </summary>
            public static void Kill(IWizardProgress frmProgress)
            {
                RDOMail oOriginal = null;
                RDOMail oDuplicate = null;

                PreviewContactList oChosenItems;
                string sOriginalEntryID = null, sOriginalStoreID = null;
                string sDuplicateEntryID = null, sDuplicateStoreID = null;

                TDeleteItem di = new TDeleteItem();

                RDOFolder oBackupFolder = null;
                RDOMail oBackupedOriginal = null;
                bool bOriginalModified = false;

                int cDeleted = 0;

                EMergeItemsExResult eMerge;
                EMergeItemsExDuplicateResult eDuplicateResult;
                bool bOriginalInBackupFolder = false;

                TSimilarContactsMergeOptions oSimilarContactsMergeOptions = new TSimilarContactsMergeOptions();

                try
                {
                    // Without full mode nothing is merged; control goes to the cleanup at end.
                    if (Globals.Lib.GetRest(false) != 0)
                        goto end;

                    oChosenItems = fp.sc.oFoundSimilars.GetMergeOrderList();
                    if (oChosenItems.Count < 2)
                    {
                        Globals.Log.Assert(false, dbgMODULENAME + ".Kill", "2407");
                        goto end;
                    }
                    if (oChosenItems.OriginalIndex != 0)
                    {
                        Globals.Log.Assert(false, dbgMODULENAME + ".Kill", "2412");
                        goto end;
                    }

                    if (oChosenItems.SearchByIndex < 0)
                    {
                        Globals.Log.Assert(false, dbgMODULENAME + ".Kill", "2415");
                    }
                    else if (oChosenItems.SearchByIndex != oChosenItems.OriginalIndex)
                    {
                        Stats_OriginalChanged(oChosenItems[oChosenItems.SearchByIndex].EntryID, oChosenItems[oChosenItems.OriginalIndex].EntryID);
                    }

                    fp.Progress_ProcessCur = 0;
                    // One progress step per duplicate, so the count excludes the original.
                    fp.Progress_ProcessMax = oChosenItems.Count - 1;
                    frmProgress.Progress_OnChange();
                    frmProgress.Progress_DoEvents(0);
                    if (fp.Progress_bCancelling) goto end;

                    // The held search-by contact is released before merging; SearchNext_ reopens
                    // search-by contacts by entry ID anyway.
                    if (fp.sc.oSearchByContact != null)
                    {
                        Globals.ReleaseCOM(fp.sc.oSearchByContact, true);
                        fp.sc.oSearchByContact = null;
                    }

                    sOriginalEntryID = oChosenItems[0].EntryID;
                    sOriginalStoreID = oChosenItems[0].StoreID;
                    try
                    {
                        oOriginal = fp.RdoSession.GetMessageFromID(sOriginalEntryID, sOriginalStoreID, System.Reflection.Missing.Value);
                    }
                    catch (Exception exc)
                    {
                        Globals.Log.Error(dbgMODULENAME + ".Kill", exc, "Cant open Original(" + oChosenItems[0].EntryID + "), skipping merge...");
                        goto end;
                    }

                    int iDuplicateIndex = oChosenItems.Count;
                    for (int i = 1; i < oChosenItems.Count; i++)
                    {
                        sDuplicateEntryID = oChosenItems[i].EntryID;
                        sDuplicateStoreID = oChosenItems[i].StoreID;

                        try
                        {
                            oDuplicate = fp.RdoSession.GetMessageFromID(sDuplicateEntryID, sDuplicateStoreID, System.Reflection.Missing.Value);
                        }
                        catch (Exception exc)
                        {
                            Globals.Log.Error(dbgMODULENAME + ".Kill", exc, "Cant open Duplicate(" + oChosenItems[i].EntryID + "), skipping item...");
                            // An unopenable duplicate is skipped without a progress step and
                            // without touching its flags.
                            continue;
                        }

                        string sConflictingPropKeys = null;
                        // oBackupedOriginal and oBackupFolder are shared across iterations by ref,
                        // so only the first duplicate creates the backup. bOneFolder is true, so
                        // the wizard folder is used as the source folder for the backup location.
                        eMerge = Tools.MergeEx(RDO.rdoItemType.olContactItem, true,
                            ref oOriginal,
                            ref oDuplicate,
                            sOriginalEntryID,
                            sOriginalStoreID,
                            sDuplicateEntryID,
                            sDuplicateStoreID,
                            true, di, ref oBackupFolder, ref oBackupedOriginal, ref bOriginalInBackupFolder, out eDuplicateResult, out sConflictingPropKeys, oSimilarContactsMergeOptions);
                        switch (eMerge)
                        {
                            case EMergeItemsExResult.CriticalBackupError:
                            case EMergeItemsExResult.CriticalError:
                            case EMergeItemsExResult.Error:
                                //Cant continue with this original anymore
                                goto end;

                            #region EMergeItemsExResult.Conflict

                            // A similar-contact merge is not expected to report a conflict, hence
                            // the assert, but the duplicate is still flagged so the statistics
                            // show it.
                            case EMergeItemsExResult.Conflict:
                                Globals.Log.Assert(false, dbgMODULENAME + ".Kill", "2700");
                                Stats_Set(sDuplicateEntryID, TFP.EStatSC.Conflict);
                                break;

                            #endregion EMergeItemsExResult.Conflict

                            #region EMergeItemsExResult.OriginalUnchanged, OriginalChanged

                            case EMergeItemsExResult.OriginalUnchanged:
                            case EMergeItemsExResult.OriginalChanged:
                                if (eMerge == EMergeItemsExResult.OriginalChanged)
                                {
                                    // Only the first change to the original removes its cache
                                    // entries, so later merges into the same original do not
                                    // repeat the removal.
                                    bool bInvalidateCache = !bOriginalModified;
                                    bOriginalModified = true;
                                    Stats_Set(sDuplicateEntryID, TFP.EStatSC.Merged); //item still in cache
                                    if (bInvalidateCache && !Globals.CompareLib.SimilarSearch_IsNull)
                                    {
                                        //remove original and it's duplicates from cache
                                        //(after merge cache shouldnt work with these entryids
                                        Globals.CompareLib.SimilarSearch_RemoveFromCache(sOriginalEntryID, true);
                                    }
                                }
                                // A duplicate left in place is expected only when its delete
                                // failed, which the assert checks.
                                if (eDuplicateResult != EMergeItemsExDuplicateResult.Deleted)
                                {
                                    Globals.Log.Assert(eDuplicateResult == EMergeItemsExDuplicateResult.Error, dbgMODULENAME + ".Kill", "602");
                                }
                                else
                                {
                                    cDeleted++;
                                    // A merged duplicate already carries Merged, and Stats_Recalc
                                    // counts Merged ahead of Deleted, so only a duplicate deleted
                                    // without changing the original gets the Deleted flag.
                                    if (eMerge != EMergeItemsExResult.OriginalChanged)
                                        Stats_Set(sDuplicateEntryID, TFP.EStatSC.Deleted); //otherwise not deleted yet
                                    // Removal blanks the entry so later SearchNext_ calls never
                                    // use the deleted contact as search-by contact or compare
                                    // against it.
                                    RemoveFromSearch(sDuplicateEntryID); //item already deleted.
                                    if (!Globals.CompareLib.SimilarSearch_IsNull)
                                    {
                                        //item deleted but still in cache
                                        Globals.CompareLib.SimilarSearch_RemoveFromCache(sDuplicateEntryID, true);
                                    }
                                }
                                break;

                            #endregion EMergeItemsExResult.OriginalUnchanged, OriginalChanged

                            default:
                                Globals.Log.Assert(false, dbgMODULENAME + ".Kill", "635");
                                goto end;
                        }

                        // On cancel the loop breaks with the current duplicate still held; the end
                        // block releases it.
                        fp.Progress_ProcessCur++;
                        frmProgress.Progress_OnChange();
                        frmProgress.Progress_DoEvents(0);
                        if (fp.Progress_bCancelling)
                            break;

                        // The field is cleared before release so the end block cannot release the
                        // same object a second time.
                        RDOMail oDuplicateSaved = oDuplicate;
                        oDuplicate = null;
                        Globals.ReleaseCOM(oDuplicateSaved, true);
                        oDuplicateSaved = null;
                    }
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".Kill", exc);
                }
            // Every exit path arrives here. The backup is handled first, while the original's
            // state flags are known, and then each held COM object is released once.
            end:
                if (oBackupedOriginal != null)
                {
                    // Called with merge-conflicts mode on, so the backup is kept when the original
                    // changed or a duplicate was deleted, and otherwise removed.
                    Tools.DeleteBackupedOriginal(ref oBackupedOriginal, sOriginalStoreID, di, true, bOriginalModified, cDeleted > 0, bOriginalInBackupFolder);
                }

                if (oOriginal != null)
                {
                    RDOMail oOriginalSaved = oOriginal;
                    oOriginal = null;
                    Globals.ReleaseCOM(oOriginalSaved, true);
                    oOriginalSaved = null;
                }
                if (oDuplicate != null)
                {
                    RDOMail oDuplicateSaved = oDuplicate;
                    oDuplicate = null;
                    Globals.ReleaseCOM(oDuplicateSaved, true);
                    oDuplicateSaved = null;
                }
                if (oBackupedOriginal != null)
                {
                    RDOMail oBackupedOriginalSaved = oBackupedOriginal;
                    oBackupedOriginal = null;
                    Globals.ReleaseCOM(oBackupedOriginalSaved, true);
                    oBackupedOriginalSaved = null;
                }
                if (oBackupFolder != null)
                {
                    RDOFolder oBackupFolderSaved = oBackupFolder;
                    oBackupFolder = null;
                    Globals.ReleaseCOM(oBackupFolderSaved, true);
                    oBackupFolderSaved = null;
                }
                // di caches the Deleted Items folder for the whole merge and is released only
                // here.
                if (di.oDeletedItems != null)
                {
                    RDOFolder oDeletedItemsSaved = di.oDeletedItems;
                    di.oDeletedItems = null;
                    Globals.ReleaseCOM(oDeletedItemsSaved, true);
                    oDeletedItemsSaved = null;
                }
            }

            #endregion public static void Kill(IWizardProgress frmProgress)

            #region static stats helper methods

            /// <summary>
            /// Blanks the slot instead of shrinking the array, so indices in arSearchEntriesStats
            /// and in the map stay valid.
            /// </summary>
            private static void RemoveFromSearch(int i)
            {
                string sOriginalEntryID = fp.sc.arSearchEntries[i];
                fp.sc.arSearchEntries[i] = "";
                if (!string.IsNullOrEmpty(sOriginalEntryID))
                    fp.sc.mapSearchEntries.Remove(sOriginalEntryID);
            }

            /// <summary>
            /// Looks the entry up through mapSearchEntries; in debug builds a hit is checked
            /// against arSearchEntries.
            /// </summary>
            private static int GetIndex(string sEntryID)
            {
                int i = -1;
                if (fp.sc.mapSearchEntries.TryGetValue(sEntryID, out i)
                    && Globals.IsDebug)
                {
                    Globals.Log.Assert(sEntryID == fp.sc.arSearchEntries[i], dbgMODULENAME, "2978");
                }
                return i;
            }

            /// <summary>
            /// Same blanking as the index overload, but it first looks the position up by entry ID.
            /// </summary>
            private static void RemoveFromSearch(string sEntryID)
            {
                int i = GetIndex(sEntryID);
                if (i >= 0)
                {
                    fp.sc.arSearchEntries[i] = "";
                    fp.sc.mapSearchEntries.Remove(sEntryID);
                }
            }

            /// <summary>
            /// Adds the flag to whatever the entry already has.
            /// </summary>
            private static void Stats_Set(string sEntryID, TFP.EStatSC nStat)
            {
                int i = GetIndex(sEntryID);
                if (i >= 0)
                {
                    fp.sc.arSearchEntriesStats[i] |= nStat;
                }
            }

            /// <summary>
            /// Moves FoundInLastSearch from the new original to the old search-by contact, which
            /// never had it because AddSearchByItem does not set it. For example, with search-by A
            /// and flagged B and C, making B the original leaves A and C flagged.
            /// </summary>
            private static void Stats_OriginalChanged(string sOldEntryID, string sNewEntryID)
            {
                int iOld = GetIndex(sOldEntryID), iNew = GetIndex(sNewEntryID);
                if (iOld >= 0 && iNew >= 0)
                {
                    TFP.EStatSC nStat = fp.sc.arSearchEntriesStats[iOld];
                    if ((nStat & TFP.EStatSC.FoundInLastSearch) != 0)
                    {
                        Globals.Log.Assert(false, dbgMODULENAME, "stats2999a");
                    }
                    else
                    {
                        nStat |= TFP.EStatSC.FoundInLastSearch;
                    }
                    fp.sc.arSearchEntriesStats[iOld] = nStat;

                    nStat = fp.sc.arSearchEntriesStats[iNew];
                    if ((nStat & TFP.EStatSC.FoundInLastSearch) == 0)
                    {
                        Globals.Log.Assert(false, dbgMODULENAME, "stats2999b");
                    }
                    else
                    {
                        // Subtracting is safe only because the branch has just seen that the bit
                        // is set.
                        nStat -= TFP.EStatSC.FoundInLastSearch;
                    }
                    fp.sc.arSearchEntriesStats[iNew] = nStat;
                }
            }

            /// <summary>
            /// True when any entry has any flag; comparing the enum with 0 tests the whole value.
            /// </summary>
            private static bool Stats_IsAnyFound()
            {
                bool bAnyFound = false;
                for (int iLen = fp.sc.arSearchEntriesStats == null ? 0 : fp.sc.arSearchEntriesStats.Length, i = 0; i < iLen; i++)
                {
                    if (fp.sc.arSearchEntriesStats[i] > 0)
                    {
                        bAnyFound = true;
                        break;
                    }
                }
                return bAnyFound;
            }

            /// <summary>
            /// Rebuilds the four similar-contact counters from the flags. Found counts every entry
            /// with any flag. Each entry then adds to at most one of Merged, Deleted and Conflicts
            /// in that order, so an entry with Merged and Deleted counts as merged only.
            /// </summary>
            private static void Stats_Recalc()
            {
                if (fp.sc.arSearchEntriesStats == null)
                    return;
                fp.StatsSC_cFound =
                fp.StatsSC_cMerged =
                fp.StatsSC_cDeleted =
                fp.StatsSC_cConflicts = 0;
                for (int i = fp.sc.arSearchEntriesStats.Length - 1; i >= 0; i--)
                {
                    TFP.EStatSC nStat = fp.sc.arSearchEntriesStats[i];
                    fp.StatsSC_cFound +=
                        nStat > 0 ? 1 : 0;
                    if ((nStat & TFP.EStatSC.Merged) > 0)
                        fp.StatsSC_cMerged++;
                    else if ((nStat & TFP.EStatSC.Deleted) > 0)
                        fp.StatsSC_cDeleted++;
                    else if ((nStat & TFP.EStatSC.Conflict) > 0)
                        fp.StatsSC_cConflicts++;
                }
            }

            /// <summary>
            /// Ends the previous group. FoundInLastSearch is cleared, and with bOK those entries
            /// become Found for good. SearchNext passes true, while ApplyGroup passes false when
            /// discarding a repeated group.
            /// </summary>
            private static void Stats_ApplyPrevSearch(bool bOK)
            {
                if (fp.sc.arSearchEntriesStats == null)
                    return;
                for (int i = fp.sc.arSearchEntriesStats.Length - 1; i >= 0; i--)
                {
                    TFP.EStatSC nStat = fp.sc.arSearchEntriesStats[i];
                    if ((nStat & TFP.EStatSC.FoundInLastSearch) > 0)
                    {
                        nStat -= TFP.EStatSC.FoundInLastSearch;
                        if (bOK)
                            nStat |= TFP.EStatSC.Found;
                        fp.sc.arSearchEntriesStats[i] = nStat;
                    }
                }
            }

            #endregion static stats helper methods

            #region public static void SearchDone()

            /// <summary>
            /// Removes an entry from the similar-search cache, but only while a search object
            /// exists.
            /// </summary>
            public static void RemoveFromCache(string sEntryID)
            {
                if (!Globals.CompareLib.SimilarSearch_IsNull)
                {
                    Globals.CompareLib.SimilarSearch_RemoveFromCache(sEntryID, true);
                }
            }

            /// <summary>
            /// Ends the search but keeps the per-entry arrays, so statistics can still be
            /// recounted. Resetting both indices to -1 makes SearchAtEnd report the end.
            /// </summary>
            public static void SearchDone()
            {
                Globals.CompareLib.SimilarSearch_Delete();

                if (fp.sc.oSearchByContact != null)
                {
                    Globals.ReleaseCOM(fp.sc.oSearchByContact, true);
                    fp.sc.oSearchByContact = null;
                }
                fp.sc.iSearchByContact = -1;
                fp.sc.iSearchByContact_FirstNonEmpty = -1;
            }

            /// <summary>
            /// Final recount before the arrays it reads are dropped.
            /// </summary>
            public static void KillDone()
            {
                Stats_Recalc();
                fp.sc.arSearchEntries = null;
                fp.sc.arSearchEntriesStats = null;
                fp.sc.mapSearchEntries = null;
            }

            #endregion public static void SearchDone()
        }

        /// <summary>
        /// Profile-driven duplicate removal. Init loads the profile and its property list, and
        /// Search finds duplicate groups (and for contacts also junk contacts and distribution-list
        /// duplicates) for the current profile search. Process or ProcessGroup deletes or merges
        /// them, and IncSearch moves to the next search in the profile.
        /// </summary>
        public static class DR
        {
            private const string dbgMODULENAME = "Wizard.DR";

            #region public static bool Init( CProfile profile )

            /// <summary>
            /// Returns false instead of throwing when the profile has no current search, since
            /// fp_colAllProps_Init throws in that case.
            /// </summary>
            public static bool Init(CProfile profile)
            {
                try
                {
                    fp.oProfile = profile;
                    fp_colAllProps_Init();
                    ResetStats();
                    return true;
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + "._RunProfile_Init", exc);
                    return false;
                }
            }

            #endregion public static bool Init( CProfile profile )

            #region public static bool ResetStats()

            /// <summary>
            /// Gives every search a clean slate. It creates new found collections for all three
            /// wizards, clears the similar-contact cursor, and zeroes progress and counters.
            /// </summary>
            public static bool ResetStats()
            {
                try
                {
                    fp.oFoundGroups = new CFoundGroups();
                    fp.oFoundDLs = new CFoundDLs();
                    fp.oFoundJunks = new JunkContacts();

                    fp.sc.iModeStage = -1;
                    fp.sc.bAnySimilarsFound = false;
                    fp.sc.oFoundSimilars = new PreviewContactList();
                    fp.sc.iSearchByContact = -1;
                    fp.sc.iSearchByContact_FirstNonEmpty = -1;
                    fp.sc.iSearchByContact_bNextStage = false;
                    fp.sc.arSearchEntries = null;
                    fp.sc.arSearchEntriesStats = null;
                    fp.sc.mapSearchEntries = null;
                    fp.sc.bWasEmptyContacts = false;
                    fp.sc.bSkippedSimilars = false;

                    // The junk-contact log buffer exists only when the debug button option is on.
                    JunkContact.g_sLog = Globals.Options.DebugButton ? new StringBuilder() : null;

                    fp.Progress_nMode = EProgressMode.epmNone;
                    fp.Progress_iSearch = 1;
                    fp.Progress_SearchCur = 0;
                    fp.Progress_SearchMax = 0;
                    fp.Progress_ProcessCur = 0;
                    fp.Progress_ProcessMax = 0;
                    fp.Progress_bCancelling = false;

                    fp.Stats = new TFPStats();

                    fp.StatsDL_cItemsFound = 0;
                    fp.StatsDL_cItemsProcessed = 0;
                    fp.StatsDL_cMembersDeleted = 0;
                    fp.StatsDL_cMembersDuplicates = 0;

                    fp.StatsJC_Found = 0;
                    fp.StatsJC_Edited = 0;
                    fp.StatsJC_Deleted = 0;

                    fp.StatsSC_cFound = 0;
                    fp.StatsSC_cMerged = 0;
                    fp.StatsSC_cDeleted = 0;
                    fp.StatsSC_cConflicts = 0;
                    return true;
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + "._RunProfile_ResetStats", exc);
                    return false;
                }
            }

            #endregion public static bool ResetStats()

            #region public static bool Search(IWizardProgress frmProgress)

            public static bool Search(IWizardProgress frmProgress)
            {
                bool bResOverall = false;

                RDOItems oItems = null;
                RDOItems oItemsRestricted = null;
                RDOItems oItemsDLRestricted = null;

                RDOMail oItem = null;
                RDODistListItem oDLItem = null;

                TDeleteItem di = new TDeleteItem();

                string sFolderEntryID, sStoreID;
                string sFilter;

                DateTime dt;
                string sFilterDT;

                List<TSearchBuildChange> alstFinalChanges;

                EItemsFilter eItemsFilter;

                try
                {
                    // Restrict filter for the profile's message classes. For MessageClass
                    // "IPM.Note" it becomes "([MessageClass] = 'IPM.Note' Or ([MessageClass] >=
                    // 'IPM.Note.' And [MessageClass] < 'IPM.Note/'))". A second class adds the
                    // same pair, and mail profiles also admit the bare 'IPM.' class.
                    if (fp.oProfile.MessageClass2.Length == 0)
                        sFilter = "("
                            + "[MessageClass] = '%s' Or ([MessageClass] >= '%s.' And [MessageClass] < '%s/')"
                            .Replace("%s", fp.oProfile.MessageClass)
                            + ")";
                    else
                        sFilter = "("
                                + "[MessageClass] = '%s' Or ([MessageClass] >= '%s.' And [MessageClass] < '%s/')"
                                .Replace("%s", fp.oProfile.MessageClass)
                            + " Or "
                                + "[MessageClass] = '%s' Or ([MessageClass] >= '%s.' And [MessageClass] < '%s/')"
                                .Replace("%s", fp.oProfile.MessageClass2)
                            + (fp.oProfile.ItemType == RDO.rdoItemType.olMailItem ? " Or [MessageClass] = 'IPM.'" : "")
                            + ")";

                    // DateTime.Today is midnight, so a DayRange of 7 keeps items modified at or
                    // after midnight seven days before today.
                    if (fp.oProfile.DayRange.HasValue)
                    {
                        dt = DateTime.Today.AddDays(-(double)fp.oProfile.DayRange.Value);
                        sFilterDT = string.Format("[LastModificationTime] >= '{0}'", dt.ToString("yyyy-MM-dd HH:mm:ss"));
                        sFilter += " And " + sFilterDT;
                        Globals.Log.Info2(dbgMODULENAME + ".Search", "RestrictMinLMT: " + sFilterDT);
                    }
                    // Earlier searches' counts are committed, so this search adds into empty
                    // pending counters.
                    fp.Stats.Commit();

                    eItemsFilter = fp.oProfileSearch.ItemsFilter;

                    // create SearchFor item
                    // enumerate all items
                    if (!Globals.CompareLib.CreateSearch(fp.RdoSession, fp.colAllProps, fp.oProfile.OriginalDefinition, fp.oProfile.CompareAlgorithm, fp.colAllProps.IsCmpGroups(true), fp.oProfile.Exceptions))
                    {
                        Globals.Log.Error(dbgMODULENAME + ".Search", 0, "g_comparelib.CreateSearch");
                        return false;
                    }

                    sFolderEntryID = fp.oFolder.EntryID;
                    sStoreID = fp.oFolder.StoreID;
                    oItems = fp.oFolder.Items;
                    Globals.Log.TimingStart();
                    oItemsRestricted = oItems.Restrict(sFilter);
                    Globals.Log.TimingEnd(dbgMODULENAME + ".Search", "Items.Restrict");

                    // OriginalDefinition chooses the sort column, and the descending flag is
                    // passed. Other definitions keep the order Restrict returned.
                    switch (fp.oProfile.OriginalDefinition)
                    {
                        case EProfileOriginalDefinition.LastModified:
                            Globals.Log.TimingStart();
                            oItemsRestricted.Sort("LastModificationTime", true);
                            Globals.Log.TimingEnd(dbgMODULENAME + ".Search", "Items.Sort(LastModificationTime)");
                            break;
                        case EProfileOriginalDefinition.Oldest:
                            Globals.Log.TimingStart();
                            oItemsRestricted.Sort("CreationTime", true);
                            Globals.Log.TimingEnd(dbgMODULENAME + ".Search", "Items.Sort(CreationTime)");
                            break;
                    }

                    #region Search for DL-duplicates

                    // Distribution lists are restricted separately from the same item set and
                    // handled after the main pass.
                    if (fp.oProfile.SearchDL && fp.oProfile.ItemType == RDO.rdoItemType.olContactItem)
                    {
                        sFilter = "[MessageClass] = '%s' Or ([MessageClass] >= '%s.' And [MessageClass] < '%s/')"
                            .Replace("%s", "IPM.DistList");
                        Globals.Log.TimingStart();
                        oItemsDLRestricted = oItems.Restrict(sFilter);
                        Globals.Log.TimingEnd(dbgMODULENAME + ".Search", "ItemsDL.Restrict");
                    }

                    #endregion Search for DL-duplicates

                    fp.Progress_SearchCur = 0;
                    // The maximum covers both passes, the main items and then the distribution
                    // lists.
                    fp.Progress_SearchMax = oItemsRestricted.Count;
                    if (fp.oProfile.SearchDL && fp.oProfile.ItemType == RDO.rdoItemType.olContactItem)
                    {
                        fp.Progress_SearchMax += oItemsDLRestricted.Count;
                    }
                    frmProgress.Progress_OnChange();
                    frmProgress.Progress_DoEvents(0);

                    // The restricted collection is 1-based.
                    for (int i = 1; i <= oItemsRestricted.Count; i++)
                    {
                        string sEntryID = "";
                        string sStoreIDForDebug = sStoreID;
                        oItem = (RDOMail)oItemsRestricted[i];
                        try
                        {
                            sEntryID = oItem.EntryID;
                        }
                        catch { }

                        // An item whose entry ID cannot be read cannot be reopened later, so it is
                        // skipped with a log entry.
                        if (sEntryID == null || sEntryID.Length == 0)
                        {
                            Globals.Log.Error(dbgMODULENAME + ".Search", 0, "Skipping bad item in folder=" + fp.oFolder.Name);
                            goto NextItem;
                        }

                        // Appointment searches can take only all-day-like items or only the
                        // others; the item type filter is checked per item.
                        switch (eItemsFilter)
                        {
                            case EItemsFilter.Appointments_NonAlldaylike:
                                if (Globals.CompareLib.Item_AllDayEventLike(oItem))
                                    goto NextItem;
                                break;

                            case EItemsFilter.Appointments_Alldaylike:
                                if (!Globals.CompareLib.Item_AllDayEventLike(oItem))
                                    goto NextItem;
                                break;

                            default:
                                Globals.Log.Assert(eItemsFilter == EItemsFilter.All, dbgMODULENAME + ".Search", "eItemsFilter");
                                break;
                        }

                        bool bItemFailed = false;
                        if (!Globals.CompareLib.Add2Search(sEntryID, sStoreIDForDebug, out bItemFailed, 0))
                        {
                            Globals.Log.Error(dbgMODULENAME + ".Search", 0, "Add2Search(EntryID=" + sEntryID + ") failed");
                            goto NextItem;
                        }

                        // For contacts, a failed add triggers an immediate SearchBuildEx, and its
                        // changes are applied to the groups. If Update fails, the groups are
                        // reloaded whole.
                        if (bItemFailed && fp.oProfile.ItemType == RDO.rdoItemType.olContactItem)
                        {
                            alstFinalChanges = Globals.CompareLib.SearchBuildEx();
                            if (alstFinalChanges != null)
                                if (!fp.oFoundGroups.Update(alstFinalChanges, true, fp.oProfile.ItemType))
                                    fp.oFoundGroups.Reload(Globals.CompareLib, true, fp.oProfile.ItemType);
                        }

                        // Junk detection runs in the same pass, so contacts are opened only once.
                        if (fp.oProfile.ItemType == RDO.rdoItemType.olContactItem)
                        {
                            JunkContact oFoundJunk = JunkContact.Create((RDOContactItem)oItem, sStoreID);
                            if (oFoundJunk != null)
                            {
                                fp.oFoundJunks.Items.Add(oFoundJunk);
                                fp.StatsJC_Found++;
                            }
                        }

                    // Reached for skipped and processed items alike; release, one progress step,
                    // and a cancel check.
                    NextItem:
                        Globals.ReleaseCOM(oItem, true);
                        oItem = null;

                        fp.Progress_SearchCur++;
                        frmProgress.Progress_OnChange();
                        frmProgress.Progress_DoEvents(0);
                        if (fp.Progress_bCancelling)
                            break;
                    }
                    // The main item set is released before the distribution-list pass.
                    Globals.ReleaseCOM(oItemsRestricted, true);
                    oItemsRestricted = null;

                    int iOriginalsDismissed = 0, iDuplicatesDismissed = 0;
                    // Non-contact items build the groups once at the end. Contacts expect no
                    // pending changes at this point (see the assert), reload with verification,
                    // and subtract previously dismissed groups unless the debug flag says not to.
                    if (fp.oProfile.ItemType != RDO.rdoItemType.olContactItem)
                    {
                        Globals.CompareLib.SearchBuild();
                        fp.oFoundGroups.Reload(Globals.CompareLib, false, null);
                    }
                    else
                    {
                        alstFinalChanges = Globals.CompareLib.SearchBuildEx();
                        if (alstFinalChanges != null && alstFinalChanges.Count > 0)
                        {
                            Globals.Log.Assert(false, dbgMODULENAME + ".Search", "FinalChanges4Contacts == 0");
                        }
                        fp.oFoundGroups.ReloadAndVerify(Globals.CompareLib, true, fp.oProfile.ItemType);

                        if (!fp.Debug_bDontSkipDimissed)
                            fp.oFoundGroups.RegLoadDismissedState(out iOriginalsDismissed, out iDuplicatesDismissed);
                    }

                    // Dismissed items count apart from active ones. For example, 10 originals with
                    // 2 dismissed add 8 to Originals_ and 2 to OriginalsDismissed_.
                    fp.Stats.Originals_ += Globals.CompareLib.OriginalCount() - iOriginalsDismissed;
                    fp.Stats.OriginalsDismissed_ += iOriginalsDismissed;

                    fp.Stats.Duplicates_ += Globals.CompareLib.OverallDuplicateCount() - iDuplicatesDismissed;
                    fp.Stats.DuplicatesDismissed_ += iDuplicatesDismissed;

                    #region Search for DL-duplicates

                    // Skipped entirely after a cancel in the main pass.
                    if (!fp.Progress_bCancelling && fp.oProfile.SearchDL && fp.oProfile.ItemType == RDO.rdoItemType.olContactItem)
                    {
                        for (int i = 1; i <= oItemsDLRestricted.Count; i++)
                        {
                            CFoundDL oFLDL = null;
                            string sStoreIDForDebug2 = sStoreID;

                            oDLItem = (RDODistListItem)oItemsDLRestricted[i];
                            oFLDL = DL_FindDuplicates(frmProgress, oDLItem, sStoreIDForDebug2, true);
                            if (oFLDL != null)
                            {
                                fp.oFoundDLs.Add(oFLDL);
                            }

                            Globals.ReleaseCOM(oDLItem, true);
                            oDLItem = null;

                            fp.Progress_SearchCur++;
                            frmProgress.Progress_OnChange();
                            frmProgress.Progress_DoEvents(0);
                            if (fp.Progress_bCancelling)
                                break;
                        }
                    }

                    #endregion Search for DL-duplicates

                    // A cancelled search reports false even though partial results stay in fp.
                    bResOverall = !fp.Progress_bCancelling;
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".Search", exc);
                }

                Globals.ReleaseCOM(oItem, true);
                Globals.ReleaseCOM(oDLItem, true);
                Globals.ReleaseCOM(oItemsRestricted, true);
                Globals.ReleaseCOM(oItemsDLRestricted, true);
                Globals.ReleaseCOM(oItems, true);

                Globals.ReleaseCOM(di.oDeletedItems, true);
                // The compare search is deleted on every exit after the try block, including after
                // exceptions.
                Globals.CompareLib.DeleteSearch();
                return bResOverall;
            }

            #endregion public static bool Search(IWizardProgress frmProgress)

            #region public static void Process(IWizardProgress frmProgress)

            /// <summary>
            /// Processes every unprocessed distribution list and then every selected group.
            /// </summary>
            public static void Process(IWizardProgress frmProgress)
            {
                Process_(frmProgress, true, -1);
            }

            /// <summary>
            /// Processes one group by key and leaves distribution lists alone; an unknown key only
            /// asserts.
            /// </summary>
            public static void ProcessGroup(IWizardProgress frmProgress, string sGroupKey)
            {
                int index = fp.oFoundGroups.GetGroupIndex(sGroupKey);
                if (index < 0 || index >= fp.oFoundGroups.Count)
                {
                    Globals.Log.Assert(false, dbgMODULENAME + ".ProcessGroup", "GetGroupIndex");
                    return;
                }
                Process_(frmProgress, false, index);
            }

            /// <summary>
            /// Each selected group is handled in two passes. The first deletes duplicates identical
            /// to the original, and the second merges the remaining selected duplicates into the
            /// original through MergeEx. A single backup of the original is shared by both passes
            /// and is kept or removed afterwards.
            /// </summary>
            static void Process_(IWizardProgress frmProgress, bool bProcessDLs, int iGroup2Process)
            {
                int cTotalFoundDLs = 0;
                RDOMail oOriginal = null;
                RDOMail oDuplicate = null;
                TDeleteItem di = new TDeleteItem();
                RDOFolder oBackupFolder = null;
                RDOMail oBackupedOriginal = null;
                bool bRemoveDuplicatedJunks = false;

                try
                {
                    if (fp.oProfile.ItemType == RDO.rdoItemType.olContactItem)
                    {
                        if (fp.oProfile.SearchDL)
                        {
                            cTotalFoundDLs = fp.oFoundDLs == null ? 0 : fp.oFoundDLs.UnProcessedCount;
                        }
                        bRemoveDuplicatedJunks = !fp.Debug_bLeaveDuplicates;
                    }

                    fp.Progress_ProcessCur = 0;
                    // One step per distribution list plus two per duplicate, one for each pass.
                    // For example, 3 lists and 5 duplicates give 13; for a single group only its
                    // own duplicates count.
                    fp.Progress_ProcessMax =
                        (bProcessDLs ? cTotalFoundDLs : 0) +
                        2 * (iGroup2Process >= 0 ? fp.oFoundGroups[iGroup2Process].Duplicates.Count : fp.oFoundGroups.DuplicateCount);
                    frmProgress.Progress_OnChange();
                    frmProgress.Progress_DoEvents(0);
                    if (fp.Progress_bCancelling)
                        goto end;

                    // Without full mode nothing is changed; the end label still fills the progress
                    // bar.
                    if (Globals.Lib.GetRest(false) != 0)
                        goto end;

                    if (bProcessDLs && cTotalFoundDLs > 0)
                    {
                        // Lists already marked processed are skipped without a progress step.
                        for (int t = 0; t < fp.oFoundDLs.Count; t++)
                        {
                            CFoundDL oFoundDL = fp.oFoundDLs.Item(t);
                            if (!oFoundDL.Processed)
                            {
                                DL_KillDuplicates(frmProgress, oFoundDL, di);
                                fp.Progress_ProcessCur++;
                                frmProgress.Progress_OnChange();
                                frmProgress.Progress_DoEvents(0);
                                if (fp.Progress_bCancelling)
                                    goto end;
                            }
                        }
                    }

                    // For one group the loop runs just that index; otherwise it runs from 0 to
                    // Count - 1.
                    int iGroupStart = iGroup2Process >= 0 ? iGroup2Process : 0;
                    for (int i = iGroup2Process >= 0 ? iGroup2Process : fp.oFoundGroups.Count - 1, j = iGroupStart; j <= i; j++)
                    {
                        CFoundGroup oFoundGroup = fp.oFoundGroups[j];
                        CFoundItem oFoundOriginal = oFoundGroup.Original;
                        CFoundItems oFoundDuplicates = oFoundGroup.Duplicates;
                        // The progress target after this group is fixed up front, so groups that
                        // are skipped or aborted still move progress by two per duplicate. For
                        // example, at step 4 with 3 duplicates the target is 10.
                        int iProcessEnd = fp.Progress_ProcessCur + oFoundDuplicates.Count * 2;
                        bool[] bDupIsIded = null;

                        // Unselected groups reach NextGroup with nothing opened.
                        if (oFoundGroup.IsSelected4Processing)
                        {
                            try
                            {
                                oOriginal = fp.RdoSession.GetMessageFromID(oFoundOriginal.EntryID, oFoundOriginal.StoreID, System.Reflection.Missing.Value);
                            }
                            catch (Exception exc)
                            {
                                Globals.Log.Error(dbgMODULENAME + ".Process_", exc, "Cant open Original(" + oFoundOriginal.EntryID + "), skipping group...");
                                oFoundOriginal.Result = EFoundItemResult.ErrorOpen;
                                goto NextGroup;
                            }

                            // One flag per duplicate tells the merge pass which duplicates were
                            // already handled as identical.
                            bDupIsIded = new bool[oFoundDuplicates.Count + 1];

                            #region Detect Identical Duplicates

                            int k;
                            CFoundItem oFoundDuplicate;
                            string sReason;
                            bool bDeleteDupsIded;
                            for (k = 0; k < oFoundDuplicates.Count; k++)
                            {
                                oFoundDuplicate = oFoundDuplicates[k];

                                sReason = "";
                                bDeleteDupsIded = false;
                                if (oFoundDuplicate.IsSelected4Processing)
                                {
                                    try
                                    {
                                        oDuplicate = fp.RdoSession.GetMessageFromID(oFoundDuplicate.EntryID, oFoundDuplicate.StoreID, System.Reflection.Missing.Value);
                                    }
                                    catch (Exception exc)
                                    {
                                        Globals.Log.Error(dbgMODULENAME + ".Process_", exc, "Cant open Duplicate(" + oFoundDuplicate.EntryID + "), skipping...");
                                        oFoundDuplicate.Result = EFoundItemResult.ErrorOpen;
                                        goto NextDuplicate;
                                    }

                                    bDupIsIded[k] = IdenticalDR.IsIdenticalItems(oOriginal, oDuplicate, fp.oProfile.ItemType, ref sReason);
                                    Globals.Log.Info3(dbgMODULENAME + ".Process_", string.Format(bDupIsIded[k] ? "Duplicate is identical. EntryID = {0}" : "Duplicate is not indetical by {1}. EntryID = {0}", oFoundDuplicate.EntryID, sReason));
                                    // Identical duplicates are removed without merging.
                                    // MergeConflicts mode moves them into the backup folder, other
                                    // modes delete them into Deleted Items, and the debug flag
                                    // skips removal but still records the result.
                                    if (bDupIsIded[k])
                                    {
                                        if (fp.Debug_bLeaveDuplicates)
                                        {
                                            bDeleteDupsIded = true; //ignored now, but we need to set oFoundDuplicate.Result and RemoveFoundJunk
                                            Globals.Log.Info(dbgMODULENAME + ".Process_", "DebugMode: oDuplicate.Delete skipped");
                                        }
                                        else if (fp.nMode != EWizardMode.MergeConflicts)
                                            bDeleteDupsIded = Tools.DeleteItem(oDuplicate, oFoundDuplicate.StoreID, di);
                                        else
                                        {
                                            bDeleteDupsIded = Tools.DeleteItem2BackupFolderOrDI(oDuplicate, ref oBackupFolder, oFoundDuplicate.StoreID, di);
                                        }

                                        if (!bDeleteDupsIded)
                                        {
                                            oFoundDuplicate.Result = EFoundItemResult.ErrorDelete;
                                        }
                                        else
                                        {
                                            oFoundDuplicate.Result = EFoundItemResult.Deleted;
                                            fp.Stats.Deleted_++;
                                            // A deleted duplicate can no longer be a junk contact,
                                            // so its junk entry is dropped when the profile is for
                                            // contacts.
                                            if (bRemoveDuplicatedJunks)
                                                fp_RemoveFoundJunk(oFoundDuplicate.EntryID, oFoundDuplicate.StoreID);
                                        }
                                    }
                                }
                            NextDuplicate:
                                Globals.ReleaseCOM(oDuplicate, true);
                                oDuplicate = null;

                                fp.Progress_ProcessCur++;
                                frmProgress.Progress_OnChange();
                                frmProgress.Progress_DoEvents(0);
                                if (fp.Progress_bCancelling)
                                    goto end;
                            }

                            #endregion Detect Identical Duplicates

                            #region Processing

                            int mergeCount = 0;
                            int delCount = 0;

                            bool bOriginalInBackupFolder = false;

                            string sConflictingPropKeys = null;
                            EMergeItemsExResult eMerge;
                            EMergeItemsExDuplicateResult eDuplicateResult;
                            // Second pass: only selected duplicates that were not identical are
                            // merged.
                            for (k = 0; k < oFoundDuplicates.Count; k++)
                            {
                                oFoundDuplicate = oFoundDuplicates[k];
                                sConflictingPropKeys = null;

                                if (!bDupIsIded[k] && oFoundDuplicate.IsSelected4Processing)
                                {
                                    try
                                    {
                                        oDuplicate = fp.RdoSession.GetMessageFromID(oFoundDuplicate.EntryID, oFoundDuplicate.StoreID, System.Reflection.Missing.Value);
                                    }
                                    catch (Exception exc)
                                    {
                                        Globals.Log.Error(dbgMODULENAME + ".Process_", exc, "Cant open Duplicate(" + oFoundDuplicate.EntryID + "), skipping...");
                                        oFoundDuplicate.Result = EFoundItemResult.ErrorOpen;
                                        goto NextDuplicate2;
                                    }

                                    // MergeConflicts mode merges even conflicting values, while
                                    // other modes refuse and report Conflict. The backup of the
                                    // original is made once per group, on the first merge.
                                    eMerge = Tools.MergeEx(fp.oProfile.ItemType, fp.nMode == EWizardMode.MergeConflicts,
                                        ref oOriginal,
                                        ref oDuplicate,
                                        oFoundOriginal.EntryID,
                                        oFoundOriginal.StoreID,
                                        oFoundDuplicate.EntryID,
                                        oFoundDuplicate.StoreID,
                                        true, di, ref oBackupFolder, ref oBackupedOriginal, ref bOriginalInBackupFolder, out eDuplicateResult, out sConflictingPropKeys);

                                    switch (eMerge)
                                    {
                                        // A failed backup or critical error stops the group but
                                        // still goes to NextOriginal so the backup is dealt with.
                                        case EMergeItemsExResult.CriticalBackupError:
                                            oFoundOriginal.Result = EFoundItemResult.ErrorBackup;
                                            goto NextOriginal;

                                        case EMergeItemsExResult.CriticalError:
                                            oFoundOriginal.Result = EFoundItemResult.ErrorMerge;
                                            goto NextOriginal; //[big problem: original may be damaged. yet processed, show error in prev page]

                                        // A plain merge error affects only this duplicate; the
                                        // loop continues with the next.
                                        case EMergeItemsExResult.Error:
                                            //[big problem: can be opened, not enough disk space, read-only file?, format error, dupl may be left(???)]
                                            oFoundDuplicate.Result = EFoundItemResult.ErrorMerge;
                                            break;

                                        #region EMergeItemsExResult.Conflict

                                        case EMergeItemsExResult.Conflict:
                                            oFoundDuplicate.Result = EFoundItemResult.Conflict;
                                            oFoundDuplicate.Conflicts.Init(sConflictingPropKeys);
                                            fp.Stats.Conflicts_++;
                                            break;

                                        #endregion EMergeItemsExResult.Conflict

                                        #region EMergeItemsExResult.OriginalUnchanged, OriginalChanged

                                        case EMergeItemsExResult.OriginalUnchanged:
                                        case EMergeItemsExResult.OriginalChanged:
                                            // A duplicate merged into the original counts as
                                            // merged only. Deleted_ grows only when the original
                                            // stayed unchanged, so each duplicate adds to exactly
                                            // one of the two counters.
                                            if (eMerge == EMergeItemsExResult.OriginalChanged)
                                            {
                                                oFoundOriginal.Result = EFoundItemResult.Modified;
                                                fp.Stats.Merged_++;
                                                mergeCount++;
                                            }
                                            if (eDuplicateResult != EMergeItemsExDuplicateResult.Deleted)
                                            {
                                                oFoundDuplicate.Result = EFoundItemResult.ErrorDelete;
                                                Globals.Log.Assert(eDuplicateResult == EMergeItemsExDuplicateResult.Error, dbgMODULENAME + ".Process_", "602");
                                            }
                                            else
                                            {
                                                oFoundDuplicate.Result = EFoundItemResult.Deleted;
                                                delCount++;
                                                if (eMerge != EMergeItemsExResult.OriginalChanged)
                                                    fp.Stats.Deleted_++;
                                                if (bRemoveDuplicatedJunks)
                                                    fp_RemoveFoundJunk(oFoundDuplicate.EntryID, oFoundDuplicate.StoreID);
                                            }
                                            break;

                                        #endregion EMergeItemsExResult.OriginalUnchanged, OriginalChanged

                                        default:
                                            Globals.Log.Assert(false, dbgMODULENAME + ".Process_", "635");
                                            goto NextOriginal;
                                    }
                                }

                            NextDuplicate2:
                                Globals.ReleaseCOM(oDuplicate, true);
                                oDuplicate = null;

                                fp.Progress_ProcessCur++;
                                frmProgress.Progress_OnChange();
                                frmProgress.Progress_DoEvents(0);
                                if (fp.Progress_bCancelling)
                                    goto end;
                            }
                            #endregion Processing

                        // After any merge the original's junk entry is re-evaluated against its
                        // new content. The backup is then kept only if the original changed, or,
                        // in merge-conflicts mode, if a duplicate was moved beside it.
                        NextOriginal:
                            if (bRemoveDuplicatedJunks && mergeCount > 0)
                                fp_UpdateFoundJunk(oFoundOriginal.EntryID, oFoundOriginal.StoreID, (RDOContactItem)oOriginal);
                            Tools.DeleteBackupedOriginal(ref oBackupedOriginal, oFoundOriginal.StoreID, di, fp.nMode == EWizardMode.MergeConflicts, mergeCount > 0, delCount > 0, bOriginalInBackupFolder);
                        }

                    // Reached from the open failure as well, so the original and its backup are
                    // released per group.
                    NextGroup:
                        Globals.ReleaseCOM(oOriginal, true);
                        oOriginal = null;
                        Globals.ReleaseCOM(oBackupedOriginal, true);
                        oBackupedOriginal = null;

                        fp.Progress_ProcessCur = iProcessEnd;
                        frmProgress.Progress_OnChange();
                        frmProgress.Progress_DoEvents(0);
                        if (fp.Progress_bCancelling)
                            goto end;
                    }
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".Process_", exc);
                }
            // The bar is filled on every exit, including cancellation and the full-mode check.
            end:
                fp.Progress_ProcessCur = fp.Progress_ProcessMax;
                frmProgress.Progress_OnChange();

                Globals.ReleaseCOM(oDuplicate, true);
                oDuplicate = null;
                Globals.ReleaseCOM(oOriginal, true);
                oOriginal = null;
                Globals.ReleaseCOM(oBackupedOriginal, true);
                oBackupedOriginal = null;
                Globals.ReleaseCOM(oBackupFolder, true);
                oBackupFolder = null;

                Globals.ReleaseCOM(di.oDeletedItems, true);
                di.oDeletedItems = null;
            }

            #endregion public static void Process(IWizardProgress frmProgress)

            #region public static bool IsLastSearch()

            /// <summary>
            /// True when the current 1-based search index is the last one in the profile.
            /// </summary>
            public static bool IsLastSearch()
            {
                return fp.Progress_iSearch >= fp.oProfile.Searches.Count;
            }

            #endregion public static bool IsLastSearch()

            #region public static int SearchCount()

            public static int SearchCount()
            {
                return fp.oProfile.Searches.Count;
            }

            #endregion public static int SearchCount()

            #region public static bool IncSearch(IWizardProgress frmProgress)

            /// <summary>
            /// Moves to the next profile search and rebuilds the property list. From the last
            /// search it wraps to 1 and returns false. For example, with 3 searches: 1 to 2 returns
            /// true, 2 to 3 returns true, and 3 to 1 returns false. A profile with one search
            /// returns false without change.
            /// </summary>
            public static bool IncSearch(IWizardProgress frmProgress)
            {
                try
                {
                    if (fp.oProfile.Searches.Count <= 1)
                    {
                        Globals.Log.Assert(fp.oProfile.Searches.Count == 1, dbgMODULENAME + ".IncSearch", "786");
                        return false;
                    }
                    if (fp.Progress_iSearch >= fp.oProfile.Searches.Count)
                    {
                        fp.Progress_iSearch = 1;
                        fp_colAllProps_Init();
                        return false;
                    }
                    else
                    {
                        fp.Progress_iSearch++;
                        fp_colAllProps_Init();
                        frmProgress.Progress_Init();
                        return true;
                    }
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".IncSearch", exc);
                    return false;
                }
            }
            #endregion public static bool IncSearch( EProgressMode ProgressMode )

            #region static void fp_colAllProps_Init()

            /// <summary>
            /// Builds the compare property list for the current profile search. All properties of
            /// the item type start unselected, and the search's selected properties are copied to
            /// the front, replacing entries with the same key. Entries sharing a MAPI property key
            /// are then thinned, keeping the first and dropping later unselected ones. Throws
            /// without a profile or current search.
            /// </summary>
            static void fp_colAllProps_Init()
            {
                RDO.rdoItemType nItemType;
                CCompareProperties colItemTypeProps = null;
                CCompareProperties colCommonProps = null;

                if (fp.oProfile == null)
                    throw new Exception("profile == null");
                if (fp.oProfileSearch == null)
                    throw new Exception("profile.search == null");

                nItemType = fp.oProfile.ItemType;

                // Both collections are 1-based, as all the loops below assume.
                colItemTypeProps = fp.oProfileSearch.GetSelectedProps(nItemType);
                colCommonProps = Props.GetProperties(nItemType, false);

                for (int i = 1; i <= colCommonProps.Count; i++)
                {
                    colCommonProps[i].Selected = false;
                }

                // Selected properties are copied, so marking them does not change the profile's
                // own objects. Inserting at position i keeps them in the search's order at the
                // head of the list.
                for (int i = 1; i <= colItemTypeProps.Count; i++)
                {
                    CCompareProperty oSelectedProp = colItemTypeProps[i];
                    int iIndex = colCommonProps.FindIndex(oSelectedProp.Key);
                    CCompareProperty oProp = null;
                    if (iIndex > 0)
                    {
                        colCommonProps.Remove(iIndex);
                    }

                    oProp = new CCompareProperty();
                    oProp.CopyFrom(oSelectedProp);
                    oProp.Selected = true;

                    colCommonProps.Insert(oProp, i);
                }

                System.Collections.Generic.Dictionary<string, CCompareProperty> mapProps = new Dictionary<string, CCompareProperty>();
                for (int i = 1; i <= colCommonProps.Count; i++)
                {
                    CCompareProperty oProp = colCommonProps[i];
                    string sPropKey = oProp.MAPIPropKey;
                    CCompareProperty oPropGot = null;

                    // Properties whose named-property GUID equals this fixed value are dropped
                    // unless the search selected them.
                    if (0 == string.Compare(oProp.MAPINamedPropGUID, "{6C707544-6369-7461-654B-696C6C657200}", true)
                       && !oProp.Selected)
                    {
                        colCommonProps.Remove(i);
                        // Stepping back after Remove keeps the element that shifted into slot i
                        // from being skipped.
                        i--;
                    }

                    else if (!mapProps.TryGetValue(sPropKey, out oPropGot))
                        mapProps[sPropKey] = oProp;
                    else if (!oProp.Selected)
                    {
                        colCommonProps.Remove(i);
                        i--;
                    }
                }

                fp.colAllProps = colCommonProps;
            }

            #endregion static void fp_colAllProps_Init()

            #region static void fp_RemoveFoundJunk(string sEntryID, string sStoreID)

            /// <summary>
            /// Called when a duplicate was deleted. The counter is clamped at zero with an assert
            /// if it would go negative.
            /// </summary>
            private static void fp_RemoveFoundJunk(string sEntryID, string sStoreID)
            {
                if (fp.oFoundJunks == null)
                    return;

                int iFound = fp.oFoundJunks.Find(sEntryID, sStoreID);
                if (iFound != -1)
                {
                    fp.oFoundJunks.Items.RemoveAt(iFound);
                    fp.StatsJC_Found--;
                    if (fp.StatsJC_Found < 0)
                    {
                        Globals.Log.Assert(false, "oFoundJunks_OnItemDeleted", "fp.StatsJC_Found >= 0");
                        fp.StatsJC_Found = 0;
                    }
                }
            }

            #endregion static void fp_RemoveFoundJunk(string sEntryID, string sStoreID)

            #region static void fp_UpdateFoundJunk(string sEntryID, string sStoreID, RDOContactItem oItem)

            /// <summary>
            /// Called after a contact original was merged. If it still qualifies as junk, its entry
            /// is replaced by a fresh one at the end of the list; if it no longer qualifies, the
            /// entry is removed and the count lowered.
            /// </summary>
            private static void fp_UpdateFoundJunk(string sEntryID, string sStoreID, RDOContactItem oItem)
            {
                if (fp.oFoundJunks == null)
                    return;

                int iFound = fp.oFoundJunks.Find(sEntryID, sStoreID);
                if (iFound != -1)
                {
                    JunkContact oFoundContact = oItem == null ? null : JunkContact.Create(oItem, sStoreID);
                    if (oFoundContact != null)
                    {
                        fp.oFoundJunks.Items.RemoveAt(iFound);
                        fp.oFoundJunks.Items.Add(oFoundContact);
                    }
                    else
                    {
                        fp.oFoundJunks.Items.RemoveAt(iFound);
                        fp.StatsJC_Found--;
                        if (fp.StatsJC_Found < 0)
                        {
                            Globals.Log.Assert(false, "oFoundJunks_OnItemDeleted", "fp.StatsJC_Found >= 0");
                            fp.StatsJC_Found = 0;
                        }
                    }
                }
            }

            #endregion static void fp_UpdateFoundJunk(string sEntryID, string sStoreID, RDOContactItem oItem)

            #region static CFoundDL DL_FindDuplicates(IWizardProgress frmProgress, RDODistListItem oDL, string sDLStoreID, bool bUpdateStats = true)

            /// <summary>
            /// Finds repeated member addresses in one distribution list. Only members without their
            /// own member list are compared; empty addresses and the text "Unknown" are ignored,
            /// and addresses are lowercased, so two members differing only in case count as a
            /// repeat. Every repeat after the first occurrence is recorded by its 1-based member
            /// index.
            /// </summary>
            private static CFoundDL DL_FindDuplicates(IWizardProgress frmProgress, RDODistListItem oDL, string sDLStoreID, bool bUpdateStats = true)
            {
                RDOAddressEntry oAE = null;
                RDOAddressEntries oRAE = null;

                Dictionary<string, bool> mapEmails = null;

                string sEntryID = null;
                DateTime dtLastModificationTime = DateTime.MinValue;
                int cMembers = 0;
                List<int> alstDups = null;

                try
                {
                    Globals.Log.Info(dbgMODULENAME + ".DL_FindDuplicates", oDL.DLName + " ********************************");

                    sEntryID = oDL.EntryID;
                    // The modification time and member count are stored in the result, so
                    // DL_KillDuplicates can tell whether the list changed before editing it.
                    dtLastModificationTime = oDL.LastModificationTime;
                    cMembers = oDL.MemberCount; //may force an expensive expansion on a remote DL

                    for (int i = 1; i <= cMembers; i++)
                    {
                        string sEmail = null;
                        oAE = oDL.GetMember(i);
                        oRAE = oAE.Members;
                        if (oRAE == null)
                        {
                            sEmail = oAE.Address;
                            if (!string.IsNullOrEmpty(sEmail) && sEmail != "Unknown")
                            {
                                if (mapEmails == null)
                                    mapEmails = new Dictionary<string, bool>();
                                if (!mapEmails.ContainsKey(sEmail.ToLower()))
                                {
                                    mapEmails.Add(sEmail.ToLower(), true);
                                }
                                else //found
                                {
                                    Globals.Log.Info(dbgMODULENAME + ".DL_FindDuplicates", "DL.DUPLICATE " + sEmail);
                                    if (alstDups == null)
                                        alstDups = new List<int>();
                                    alstDups.Add(i);

                                    // update fp.oFoundDLs
                                    if (bUpdateStats)
                                    {
                                        // A list counts as found once, at its first repeat; each
                                        // repeat adds a member duplicate. DL_KillDuplicates passes
                                        // false when rescanning so the counts are not raised
                                        // twice.
                                        if (alstDups.Count == 1)
                                            fp.StatsDL_cItemsFound++;
                                        fp.StatsDL_cMembersDuplicates++;
                                    }
                                }

                            }
                        }

                        // Messages are pumped on every tenth member; a cancel stops the scan with
                        // the repeats found so far.
                        if (i % 10 == 0) // means DoEvents on every 10'th member
                        {
                            frmProgress.Progress_DoEvents(0);
                            if (fp.Progress_bCancelling)
                                break;
                        }

                        Globals.ReleaseCOM(oRAE, true);
                        oRAE = null;
                        Globals.ReleaseCOM(oAE, true);
                        oAE = null;
                    }
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".DL_FindDuplicates", exc);
                }
                finally
                {
                    Globals.ReleaseCOM(oRAE, true);
                    Globals.ReleaseCOM(oAE, true);
                }

                // Lists with no repeats return null and are not added to fp.oFoundDLs.
                if (alstDups != null && alstDups.Count > 0)
                {
                    return new CFoundDL(sEntryID, sDLStoreID, dtLastModificationTime, cMembers, alstDups);
                }
                else
                {
                    return null;
                }
            }

            #endregion static CFoundDL DL_FindDuplicates(IWizardProgress frmProgress, RDODistListItem oDL, string sDLStoreID, bool bUpdateStats = true)

            #region static void DL_KillDuplicates(IWizardProgress frmProgress, CFoundDL oFoundDL, TDeleteItem di)

            /// <summary>
            /// Reopens the list by its stored entry ID. If it cannot be opened, its member repeats
            /// are left untouched.
            /// </summary>
            private static void DL_KillDuplicates(IWizardProgress frmProgress, CFoundDL oFoundDL, TDeleteItem di)
            {
                RDODistListItem oDL = null;
                string sEntryID = String.Empty;

                try
                {
                    sEntryID = oFoundDL.EntryID;
                    oDL = (RDODistListItem)fp.RdoSession.GetMessageFromID(sEntryID, oFoundDL.StoreID, System.Reflection.Missing.Value);
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".DL_KillDuplicates", exc, "Cant reopen DL(" + sEntryID + "), skipping member dups deletion...");
                    return;
                }
                DL_KillDuplicates(frmProgress, oDL, oFoundDL, oFoundDL.StoreID, di);
            }

            /// <summary>
            /// Removes the recorded repeats from one list. A list that changed since the search is
            /// rescanned first, with the counters adjusted. A copy goes to Deleted Items before any
            /// edit, and the copy is kept only when the save succeeds.
            /// </summary>
            private static void DL_KillDuplicates(IWizardProgress frmProgress, RDODistListItem oDL, CFoundDL oFoundDL, string sDLStoreID, TDeleteItem di)
            {
                RDODistListItem oDLCopy = null;
                RDOAddressEntry oAE = null;
                RDOAddressEntries oRAE = null;

                bool bMustDeleteCopyOnFinish = true;
                try
                {
                    if (oFoundDL == null)
                    {
                        Globals.Log.Assert(false, dbgMODULENAME + ".DL_KillDuplicates", "0");
                        return;
                    }


                    if (oFoundDL.MemberDups.Count == 0)
                        return;

                    if (oFoundDL.Processed)
                        return;

                    // check for item changes
                    if (oFoundDL.IsOutdated(oDL.LastModificationTime, oDL.MemberCount)) //may force an expensive expansion on a remote DL
                    {
                        CFoundDL oFoundDLNew;

                        oFoundDLNew = DL_FindDuplicates(frmProgress, oDL, sDLStoreID, false);
                        frmProgress.Progress_DoEvents(0);
                        if (fp.Progress_bCancelling)
                            return;

                        fp.StatsDL_cItemsFound--;
                        fp.StatsDL_cMembersDuplicates -= oFoundDL.MemberDups.Count;

                        if (oFoundDLNew == null || oFoundDLNew.MemberDups.Count == 0)
                        {
                            oFoundDL.ResetDups();
                            return;
                        }
                        else
                        {
                            fp.StatsDL_cItemsFound++;
                            fp.StatsDL_cMembersDuplicates += oFoundDLNew.MemberDups.Count;

                            oFoundDL.CopyFrom(oFoundDLNew);
                        }
                    }

                    // -------------------------- backup mode ------------------------

                    oDLCopy = (RDODistListItem)Wizard.Tools.Backup2DI((RDOMail)oDL, sDLStoreID, di);
                    if (oDLCopy == null)
                    {
                        Globals.Log.Error(dbgMODULENAME + ".DL_KillDuplicates", 0, "Cant backup DL, skipping member deletion");
                        return; //back-up must be
                    }

                    #region delete marked DL members

                    if (fp.Debug_bLeaveDuplicates)
                    {
                        Globals.Log.Info(dbgMODULENAME + ".DL_KillDuplicates", "DebugMode: oDL.RemoveMembers is skipped");
                    }
                    else
                    {
                        // Indices were recorded in ascending order, so removing from the last one
                        // down keeps the earlier indices valid. For repeats at 3 and 7, 7 goes
                        // first; removing 3 first would move 7 to 6.
                        for (int i = oFoundDL.MemberDups.Count - 1; i >= 0; i--)
                        {
                            CFoundDL.CMemberDup oMemberDup = oFoundDL.MemberDups.Item(i);
                            oDL.RemoveMember(oMemberDup.Index);
                            frmProgress.Progress_DoEvents(0);
                            if (fp.Progress_bCancelling)
                                return;
                        }
                    }

                    if (fp.Debug_bLeaveDuplicates)
                    {
                        Globals.Log.Info(dbgMODULENAME + ".DL_KillDuplicates", "oDL.Save skipped");
                    }
                    else
                    {
                        // Only a successful save marks the list processed and keeps the copy;
                        // every other path deletes the copy in finally.
                        oDL.Save();
                        oFoundDL.Processed = true;
                        bMustDeleteCopyOnFinish = false;
                    }

                    fp.StatsDL_cItemsProcessed++;
                    fp.StatsDL_cMembersDeleted += oFoundDL.MemberDups.Count;

                    #endregion delete marked DL members
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".DL_KillDuplicates", exc);
                }
                finally
                {
                    if (bMustDeleteCopyOnFinish && oDLCopy != null)
                    {
                        try
                        {
                            oDLCopy.Delete();
                        }
                        catch (Exception exc)
                        {
                            Globals.Log.Error(dbgMODULENAME + ".DL_KillDuplicates", exc, "oDLCopy.Delete");
                        }
                    }
                    Globals.ReleaseCOM(oRAE, true);
                    Globals.ReleaseCOM(oAE, true);
                    Globals.ReleaseCOM(oDLCopy, true);
                }
            }
            #endregion static void DL_KillDuplicates(IWizardProgress frmProgress, CFoundDL oFoundDL, TDeleteItem di)
        }

        /// <summary>
        /// Junk-contact handling. Search collects the contacts JunkContact.Create returns an entry
        /// for. Kill deletes the marked ones and saves the edited ones, and SaveDirty saves edits
        /// only.
        /// </summary>
        public static class JC
        {
            private const string dbgMODULENAME = "Wizard.JC";

            public static bool Init()
            {
                fp.oProfile = null;
                fp.colAllProps = null;
                return DR.ResetStats();
            }

            #region public static bool Search(IWizardProgress frmProgress)

            /// <summary>
            /// One pass over the folder's contacts, with the same message-class filter as
            /// SearchFirst_; every non-null JunkContact.Create result is added.
            /// </summary>
            public static bool Search(IWizardProgress frmProgress)
            {
                bool bResOverall = false;

                RDOItems oItems = null;
                RDOItems oItemsRestricted = null;

                RDOMail oItem = null;

                try
                {
                    string sFolderEntryID = fp.oFolder.EntryID;
                    string sStoreID = fp.oFolder.StoreID;
                    oItems = fp.oFolder.Items;
                    oItemsRestricted =
                        oItems.Restrict("[MessageClass] = 'IPM.Contact' "
                            + "Or ([MessageClass] >= 'IPM.Contact.' And [MessageClass] < 'IPM.Contact/')"
                            );

                    fp.Progress_SearchCur = 0;
                    fp.Progress_SearchMax = oItemsRestricted.Count;
                    frmProgress.Progress_OnChange();
                    frmProgress.Progress_DoEvents(0);

                    for (int i = 1; i <= oItemsRestricted.Count; i++)
                    {
                        JunkContact oFoundJunk;
                        oItem = (RDOMail)oItemsRestricted[i];

                        oFoundJunk = JunkContact.Create((RDOContactItem)oItem, sStoreID);
                        if (oFoundJunk != null)
                        {
                            fp.oFoundJunks.Items.Add(oFoundJunk);
                            fp.StatsJC_Found++;
                        }

                        Globals.ReleaseCOM(oItem, true);
                        oItem = null;

                        fp.Progress_SearchCur++;
                        frmProgress.Progress_OnChange();
                        frmProgress.Progress_DoEvents(0);
                        if (fp.Progress_bCancelling)
                            goto end;
                    }

                    // The running count and the list size are expected to agree, and the assert
                    // records any difference.
                    if (fp.StatsJC_Found != fp.oFoundJunks.Items.Count)
                    {
                        Globals.Log.Assert(fp.StatsJC_Found == fp.oFoundJunks.Items.Count, dbgMODULENAME + ".Search", "1491");
                    }

                    bResOverall = true;
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".Search", exc);
                }
            end:
                Globals.ReleaseCOM(oItem, true);
                Globals.ReleaseCOM(oItemsRestricted, true);
                Globals.ReleaseCOM(oItems, true);

                return bResOverall;
            }

            #endregion public static bool Search(IWizardProgress frmProgress)

            #region public static void Kill(IWizardProgress frmProgress)

            /// <summary>
            /// Applies the user's choices to every unprocessed junk contact. Edited, unmarked ones
            /// are saved with a backup, and marked ones are deleted. The debug flag counts
            /// deletions without doing them.
            /// </summary>
            public static void Kill(IWizardProgress frmProgress)
            {
                RDOContactItem oItem = null;

                TDeleteItem di = new TDeleteItem();
                try
                {
                    List<JunkContact> alstUnprocessed;
                    string sFolderStoreID;

                    alstUnprocessed = fp.oFoundJunks.RestrictUprocessed();

                    fp.Progress_ProcessCur = 0;
                    fp.Progress_ProcessMax = alstUnprocessed.Count;
                    frmProgress.Progress_OnChange();
                    frmProgress.Progress_DoEvents(0);
                    if (fp.Progress_bCancelling)
                        goto end;
                    // Nothing to do, or no full mode; the end label still fills the progress bar.
                    if (alstUnprocessed.Count <= 0)
                        goto end;

                    if (Globals.Lib.GetRest(false) != 0)
                        goto end;

                    sFolderStoreID = fp.oFolder.StoreID;

                    //enumerate marked
                    foreach (JunkContact oJunk in alstUnprocessed)
                    {
                        if (!oJunk.Marked4Delete)
                        {
                            oJunk.IsDirty();
                        }
                        // Marked entries are deleted even if also edited; the edits are not saved
                        // first.
                        if (!oJunk.Marked4Delete && oJunk.IsDirty())
                        {
                            Kill_SaveDirty(oJunk, sFolderStoreID, di);
                        }
                        else if (oJunk.Marked4Delete)
                        {
                            try
                            {
                                oItem = (RDOContactItem)fp.RdoSession.GetMessageFromID(oJunk.EntryID, sFolderStoreID, System.Reflection.Missing.Value);
                                if (!fp.Debug_bLeaveDuplicates)
                                {
                                    if (Tools.DeleteItem((RDOMail)oItem, sFolderStoreID, di))
                                    {
                                        oJunk.Processed = true;
                                        fp.StatsJC_Deleted++;
                                    }
                                }
                                else
                                {
                                    oJunk.Processed = true;
                                    fp.StatsJC_Deleted++;
                                    Globals.Log.Info(dbgMODULENAME + ".Kill", "DebugMode: JunkContact.Delete skipped");
                                }
                            }
                            catch (Exception exc)
                            {
                                Globals.Log.Error(dbgMODULENAME + ".Kill", exc, "error deleting contact(" + oJunk.EntryID + ")");
                            }
                        }

                        fp.Progress_ProcessCur++;
                        frmProgress.Progress_OnChange();
                        frmProgress.Progress_DoEvents(0);
                        if (fp.Progress_bCancelling)
                            goto end;

                        Globals.ReleaseCOM(oItem, true);
                        oItem = null;
                    }
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".Kill", exc);
                }
            end:
                fp.Progress_ProcessCur = fp.Progress_ProcessMax;
                frmProgress.Progress_OnChange();

                Globals.ReleaseCOM(oItem, true);
                Globals.ReleaseCOM(di.oDeletedItems, true);
            }

            /// <summary>
            /// Saves one edited junk contact. It refuses marked, clean or already processed
            /// entries. A backup copy goes to Deleted Items first, and only the dirty fields are
            /// written back. If anything after the backup throws, the backup copy is deleted again.
            /// </summary>
            static bool Kill_SaveDirty(JunkContact oJunk, string sStoreID, TDeleteItem di)
            {
                bool bResOverall = false;

                RDOContactItem oItem = null;
                RDOContactItem oBackupedContact = null;

                if (oJunk.Marked4Delete || !oJunk.IsDirty() || oJunk.Processed)
                {
                    Globals.Log.Assert(false, dbgMODULENAME + ".Kill_SaveDirty", "0");
                    return false;
                }

                Globals.Log.Assert(oJunk.IsEditable(), dbgMODULENAME + ".Kill_SaveDirty", "EditableJunk");

                try
                {
                    oItem = (RDOContactItem)fp.RdoSession.GetMessageFromID(oJunk.EntryID, sStoreID, System.Reflection.Missing.Value);

                    oBackupedContact = (RDOContactItem)Wizard.Tools.Backup2DI((RDOMail)oItem, sStoreID, di);
                    // Without a backup the contact is left unchanged and false is returned.
                    if (oBackupedContact == null)
                    {
                        Globals.Log.Error(dbgMODULENAME + ".Kill_SaveDirty", 0, "Cant backup contact, skipping changes...");
                    }
                    else
                    {
                        oItem.InternetCodepage = 0; //unicode: not converted to ANSI.
                        if (oJunk.IsFirstNameDirty())
                            oItem.FirstName = oJunk.FirstName;
                        if (oJunk.IsLastNameDirty())
                            oItem.LastName = oJunk.LastName;
                        if (oJunk.IsEmailDirty())
                        {
                            // Only email slots 1 to 3 exist; any other index asserts and writes
                            // nothing.
                            int iEmail = oJunk.EmailIndex;
                            if (iEmail == 1)
                                oItem.Email1Address = oJunk.Email;
                            else if (iEmail == 2)
                                oItem.Email2Address = oJunk.Email;
                            else if (iEmail == 3)
                                oItem.Email3Address = oJunk.Email;
                            else
                                Globals.Log.Assert(false, dbgMODULENAME + ".Kill_SaveDirty", "1575");
                        }
                        if (oJunk.IsCompanyDirty())
                            oItem.CompanyName = oJunk.Company;
                        if (oJunk.IsPhoneDirty())
                        {
                            // The phone field is chosen by the resource key of its label; an
                            // unknown key asserts and leaves phones unchanged.
                            switch (oJunk.PhoneLID)
                            {
                                case "LID_PROPC_ASSISTANTTELEPHONENUMBER": oItem.AssistantTelephoneNumber = oJunk.Phone; break;
                                case "LID_PROPC_BUSINESSFAXNUMBER": oItem.BusinessFaxNumber = oJunk.Phone; break;
                                case "LID_PROPC_BUSINESSTELEPHONENUMBER": oItem.BusinessTelephoneNumber = oJunk.Phone; break;
                                case "LID_PROPC_BUSINESS2TELEPHONENUMBER": oItem.Business2TelephoneNumber = oJunk.Phone; break;
                                case "LID_PROPC_CALLBACKTELEPHONENUMBER": oItem.CallbackTelephoneNumber = oJunk.Phone; break;
                                case "LID_PROPC_CARTELEPHONENUMBER": oItem.CarTelephoneNumber = oJunk.Phone; break;
                                case "LID_PROPC_COMPANYMAINTELEPHONENUMBER": oItem.CompanyMainTelephoneNumber = oJunk.Phone; break;
                                case "LID_PROPC_HOMEFAXNUMBER": oItem.HomeFaxNumber = oJunk.Phone; break;
                                case "LID_PROPC_HOMETELEPHONENUMBER": oItem.HomeTelephoneNumber = oJunk.Phone; break;
                                case "LID_PROPC_HOME2TELEPHONENUMBER": oItem.Home2TelephoneNumber = oJunk.Phone; break;
                                case "LID_PROPC_ISDNNUMBER": oItem.ISDNNumber = oJunk.Phone; break;
                                case "LID_PROPC_MOBILETELEPHONENUMBER": oItem.MobileTelephoneNumber = oJunk.Phone; break;
                                case "LID_PROPC_OTHERFAXNUMBER": oItem.OtherFaxNumber = oJunk.Phone; break;
                                case "LID_PROPC_OTHERTELEPHONENUMBER": oItem.OtherTelephoneNumber = oJunk.Phone; break;
                                case "LID_PROPC_PAGERNUMBER": oItem.PagerNumber = oJunk.Phone; break;
                                case "LID_PROPC_PRIMARYTELEPHONENUMBER": oItem.PrimaryTelephoneNumber = oJunk.Phone; break;
                                case "LID_PROPC_RADIOTELEPHONENUMBER": oItem.RadioTelephoneNumber = oJunk.Phone; break;
                                case "LID_PROPC_TELEXNUMBER": oItem.TelexNumber = oJunk.Phone; break;
                                case "LID_PROPC_TTYTDDTELEPHONENUMBER": oItem.TTYTDDTelephoneNumber = oJunk.Phone; break;
                                default:
                                    Globals.Log.Assert(false, dbgMODULENAME + ".Kill_SaveDirty", "1717");
                                    break;
                            }
                        }
                        if (fp.Debug_bLeaveDuplicates)
                        {
                            Globals.Log.Info(dbgMODULENAME + ".Kill_SaveDirty", "DebugMode: JunkContact.Save skipped");
                        }
                        else
                        {
                            oItem.Save();
                        }
                        bResOverall = true;
                        oJunk.Processed = true; //save has been done.
                        fp.StatsJC_Edited++;
                    }
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".Kill_SaveDirty", exc, "error saving contact(" + oJunk.EntryID + ")");
                    if (oBackupedContact != null)
                    {
                        try
                        {
                            oBackupedContact.Delete();
                        }
                        catch (Exception exc2)
                        {
                            Globals.Log.Error(dbgMODULENAME + ".Kill_SaveDirty", exc2, "oBackupedContact.Delete failed");
                        }
                    }
                }

                Globals.ReleaseCOM(oItem, true);
                oItem = null;

                Globals.ReleaseCOM(oBackupedContact, true);
                oBackupedContact = null;

                return bResOverall;
            }

            /// <summary>
            /// Saves edits for entries not marked for delete and not yet processed, without
            /// deleting anything. Progress is refreshed per save but its counter is not advanced.
            /// </summary>
            public static void SaveDirty(IWizardProgress frmProgress, List<JunkContact> lstJunks)
            {
                TDeleteItem di = new TDeleteItem();

                string sFolderStoreID;
                try
                {
                    // Without a readable folder store ID nothing can be reopened, so the whole
                    // call is skipped.
                    sFolderStoreID = fp.oFolder.StoreID;
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".SaveDirty", exc);
                    return;
                }

                foreach (JunkContact oJunk in lstJunks)
                {
                    if (!oJunk.Marked4Delete && oJunk.IsDirty() && !oJunk.Processed)
                    {
                        Kill_SaveDirty(oJunk, sFolderStoreID, di);

                        if (frmProgress != null)
                        {
                            frmProgress.Progress_OnChange();
                            frmProgress.Progress_DoEvents(0);
                            if (fp.Progress_bCancelling)
                                return;
                        }
                    }
                }

                Globals.ReleaseCOM(di.oDeletedItems, true);
                di.oDeletedItems = null;
            }

            #endregion public static void Kill(IWizardProgress frmProgress)
        }

        #region public enum .../public class TDeleteItem

        /// <summary>
        /// dimDefault deletes through the item's own store into its Deleted Items. dimMove moves
        /// the item into the session's default Deleted Items when the item's store has none.
        /// dimUninitialized means not yet resolved for the current store.
        /// </summary>
        public enum EDeleteItemMethod
        {
            dimUninitialized = 0,
            dimDefault = 1,
            dimMove = 2,
        }

        /// <summary>
        /// Outcome for the duplicate in MergeEx: None when no delete was attempted, Deleted when it
        /// was removed or moved to the backup folder.
        /// </summary>
        public enum EMergeItemsExDuplicateResult
        {
            Error = -1,
            None = 0,
            Deleted = 1,
        }

        /// <summary>
        /// Negative values are failures, and the two critical ones stop processing the current
        /// original.
        /// </summary>
        public enum EMergeItemsExResult
        {
            CriticalBackupError = -3,
            CriticalError = -2,
            Error = -1,
            OriginalUnchanged = 0,
            OriginalChanged = 1,
            Conflict = 2,
        }

        /// <summary>
        /// Caches how to delete and where Deleted Items is for the last store used. DeleteItemInit
        /// resets it when the store changes, and each caller releases oDeletedItems when done.
        /// </summary>
        public class TDeleteItem
        {
            public EDeleteItemMethod nMethod;
            public string sStoreID = "";
            public RDOFolder oDeletedItems = null;
        }

        #endregion public enum .../public class TDeleteItem

        #region public static class Helpers

        public static class Tools
        {
            private const string dbgMODULENAME = "Wizard.Tools";

            #region public static bool IsItemInFolder(RDOContactItem oItem, string sFolderEntryID)

            /// <summary>
            /// Compares only the parent's entry ID, not the store; any exception yields false.
            /// </summary>
            public static bool IsItemInFolder(RDOContactItem oItem, string sFolderEntryID)
            {
                bool bRes = false;
                RDOFolder oFolder = null;

                try
                {
                    oFolder = (RDOFolder)oItem.Parent;
                    bRes = sFolderEntryID == oFolder.EntryID;
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".IsItemInFolder", exc);
                }

                Globals.ReleaseCOM(oFolder, true);
                return bRes;
            }
            #endregion public static bool IsItemInFolder(RDOContactItem oItem, string sFolderEntryID)

            #region IsSameFolder

            public static bool IsSameFolder(RDOFolder oFolder1, RDOFolder oFolder2)
            {
                return oFolder1.EntryID == oFolder2.EntryID && oFolder1.StoreID == oFolder2.StoreID; //Changing EntryID is possible on some folders (esp. in OST and in PST without EntryIDs) after moving. This is not a bug
            }
            #endregion IsSameFolder

            #region static RDOMail MoveItem(RDOMail oItem, RDOFolder oDstFolder)

            /// <summary>
            /// Returns the moved item as a new object, or null on failure; the caller still owns
            /// and releases the object passed in.
            /// </summary>
            public static RDOMail MoveItem(RDOMail oItem, RDOFolder oDstFolder)
            {
                try
                {
                    return oItem.Move(oDstFolder);
                }
                catch (Exception exc)
                {
                    Globals.Log.Error("Wizard.Tools.MoveItem", exc);
                    return null;
                }
            }

            #endregion static RDOMail MoveItem(RDOMail oItem, RDOFolder oDstFolder)

            #region public static EMergeItemsExResult MergeEx(...)

            /// <summary>
            /// Merges one duplicate into the original. Outside merge-conflicts mode it first runs a
            /// detection-only merge and returns Conflict without touching anything. It then backs
            /// up the original once, merges, saves, and maps the merge result to
            /// EMergeItemsExResult. When the merge went through, it deletes or relocates the
            /// duplicate. oOriginal and oDuplicate may be replaced, so callers pass them by ref.
            /// </summary>
            public static EMergeItemsExResult MergeEx(RDO.rdoItemType nItemType, bool bMergeConflicts, ref RDOMail oOriginal, ref RDOMail oDuplicate, string sOriginalEntryID, string sOriginalStoreID, string sDuplicateEntryID, string sDuplicateStoreID, bool bOneFolder, TDeleteItem di, ref RDOFolder oBackupFolder, ref RDOMail oBackupedOriginal, ref bool bOriginalInBackupFolder, out EMergeItemsExDuplicateResult eDuplicateResult, out string sConflictingPropKeys, TSimilarContactsMergeOptions oSimilarContactsOptions = null)
            {
                EMergeItemsExResult eMergeItemsExResult = EMergeItemsExResult.Error;
                bool bInvalidateOriginal = false;

                RDOFolder oFolder = null;

                RDOFolder oDstFolder = null;

                eDuplicateResult = EMergeItemsExDuplicateResult.None;
                sConflictingPropKeys = null;

                if (oSimilarContactsOptions != null)
                {
                    Globals.Log.Assert(nItemType == RDO.rdoItemType.olContactItem && bMergeConflicts, dbgMODULENAME + ".MergeItemsEx", "SimilarContactsMerge");
                }

                EMergeItemsResult eMergeItemsResult;

                RDOMail oBackupedOriginalSaved = null;

                RDOMail oDuplicateSaved2 = null;

                // Dry run: a conflict or error here returns before any backup or change is made.
                if (!bMergeConflicts)
                {
                    eMergeItemsResult = MergeDR.Merge(oOriginal, oDuplicate, EMergeItemsMode.DetectOnly, nItemType, out sConflictingPropKeys);
                    switch (eMergeItemsResult)
                    {
                        case EMergeItemsResult.mirOK:
                            break;

                        case EMergeItemsResult.mirConflict:
                            eMergeItemsExResult = EMergeItemsExResult.Conflict;
                            goto end;

                        case EMergeItemsResult.mirNone:
                        default: //cant occur
                            Globals.Log.Assert(eMergeItemsResult == EMergeItemsResult.mirError, dbgMODULENAME + ".MergeItemsEx", "571");
                            eMergeItemsExResult = EMergeItemsExResult.Error;
                            goto end;
                    }
                }

                // The backup is made only while oBackupedOriginal is null, so the caller's group
                // loop backs up each original once. In debug mode no backup is made.
                if (oBackupedOriginal == null)
                {
                    if (fp.Debug_bLeaveDuplicates)
                    {
                        Globals.Log.Info(dbgMODULENAME + ".MergeItemsEx", "DebugMode: oOriginal.Backup skipped");
                    }
                    else
                    {
                        oBackupedOriginal = Wizard.Tools.Backup2DI(oOriginal, sOriginalStoreID, di);
                        if (oBackupedOriginal == null)
                        {
                            Globals.Log.Error(dbgMODULENAME + ".MergeItemsEx", 0, "Cant backup original, skipping group...");
                            eMergeItemsExResult = EMergeItemsExResult.CriticalBackupError;
                            goto end;
                        }

                        // In merge-conflicts mode the backup copy is moved out of Deleted Items
                        // into the backup folder for the source folder. With bOneFolder the wizard
                        // folder is used, and otherwise the original's parent, which also drops a
                        // cached backup folder that may belong elsewhere.
                        if (bMergeConflicts)
                        {
                            if (bOneFolder)
                                oFolder = fp.oFolder;
                            else
                            {
                                oFolder = (RDOFolder)oOriginal.Parent;
                                if (oBackupFolder != null)
                                {
                                    Globals.ReleaseCOM(oBackupFolder, true);
                                    oBackupFolder = null;
                                }
                            }
                            if (oBackupFolder == null)
                            {
                                oBackupFolder = Wizard.Tools.GetBackupFolder(oFolder);
                                if (oBackupFolder == null)
                                {
                                    Globals.Log.Error(dbgMODULENAME + ".MergeItemsEx", 0, "Cant get/create backup folder, skipping group...");
                                    eMergeItemsExResult = EMergeItemsExResult.CriticalBackupError;
                                    goto end;
                                }
                            }

                            // If the source folder is itself the backup folder, the copy stays in
                            // Deleted Items and bOriginalInBackupFolder records it for
                            // DeleteBackupedOriginal.
                            if (Wizard.Tools.IsSameFolder(oBackupFolder, oFolder))
                                bOriginalInBackupFolder = true;
                            else //move it
                            {
                                oBackupedOriginalSaved = oBackupedOriginal;
                                // Move hands back a new object, so the old reference is released
                                // and replaced.
                                oBackupedOriginal = MoveItem(oBackupedOriginal, oBackupFolder);
                                Globals.ReleaseCOM(oBackupedOriginalSaved, true);
                                oBackupedOriginalSaved = null;
                            }
                        }
                    }
                }

                #region do merge/merge conflicts/merge similars

                if (oSimilarContactsOptions != null)
                {
                    eMergeItemsResult = MergeDR.MergeSimilars((RDOContactItem)oOriginal, (RDOContactItem)oDuplicate, oSimilarContactsOptions);
                }
                else
                {
                    // Merge-conflicts mode uses the plain Merge mode, and other modes use
                    // MergeProtected after their clean dry run.
                    eMergeItemsResult = MergeDR.Merge(oOriginal, oDuplicate, bMergeConflicts ? EMergeItemsMode.Merge : EMergeItemsMode.MergeProtected, nItemType, out sConflictingPropKeys);
                }

                if (eMergeItemsResult == EMergeItemsResult.mirOK)
                {
                    if (fp.Debug_bLeaveDuplicates)
                    {
                        Globals.Log.Info(dbgMODULENAME + ".MergeItemsEx", "DebugMode: oOriginal.Save skipped");
                    }
                    else
                    {
                        try
                        {
                            oOriginal.Save();
                        }
                        catch (Exception exc)
                        {
                            // A failed save leaves the in-memory original unreliable, so it is
                            // reopened below and the duplicate is kept.
                            Globals.Log.Error(dbgMODULENAME + ".MergeItemsEx", exc, "oOriginal.Save failed; oDuplicate will not be deleted");
                            bInvalidateOriginal = true;
                        }
                    }
                }
                if (bInvalidateOriginal || eMergeItemsResult == EMergeItemsResult.mirNone)
                {
                    //get clean original (it is used to fill di::PropJournal)
                    Globals.ReleaseCOM(oOriginal, true);
                    oOriginal = null;
                    try
                    {
                        oOriginal = fp.RdoSession.GetMessageFromID(sOriginalEntryID, sOriginalStoreID, System.Reflection.Missing.Value);
                    }
                    catch (Exception exc)
                    {
                        Globals.Log.Error(dbgMODULENAME + ".MergeItemsEx", exc, "Cant reopen Original(" + sOriginalEntryID + "), skipping group...");
                        eMergeItemsExResult = EMergeItemsExResult.CriticalError;
                        goto end;
                    }
                }

                #endregion do merge/merge conflicts/merge similars

                if (bInvalidateOriginal)
                {
                    eMergeItemsExResult = EMergeItemsExResult.Error;
                }
                else
                {
                    switch (eMergeItemsResult)
                    {
                        case EMergeItemsResult.mirError:
                            eMergeItemsExResult = EMergeItemsExResult.Error;
                            break;

                        // A conflict here is possible even after a clean dry run.
                        case EMergeItemsResult.mirConflict: //may occur on x500/smtps
                            Globals.Log.Assert(false, dbgMODULENAME + ".MergeItemsEx", "269");
                            eMergeItemsExResult = EMergeItemsExResult.Conflict;
                            break;

                        case EMergeItemsResult.mirNone:
                            eMergeItemsExResult = EMergeItemsExResult.OriginalUnchanged;
                            break;

                        case EMergeItemsResult.mirOK:
                            eMergeItemsExResult = EMergeItemsExResult.OriginalChanged;
                            break;

                        default:
                            Globals.Log.Assert(false, dbgMODULENAME + ".MergeItemsEx", "279");
                            eMergeItemsExResult = EMergeItemsExResult.Error;
                            break;
                    }
                }

                // The duplicate is removed only after a merge that saved or needed no change.
                if (!bInvalidateOriginal
                    && (eMergeItemsResult == EMergeItemsResult.mirNone
                        || eMergeItemsResult == EMergeItemsResult.mirOK)
                    )
                {
                    //Delete duplicate
                    bool bDeleteFailed = false;
                    if (fp.Debug_bLeaveDuplicates)
                    {
                        Globals.Log.Info(dbgMODULENAME + ".MergeItemsEx", "DebugMode: oDuplicate.Delete skipped");
                    }
                    else if (!bMergeConflicts)
                    {
                        bDeleteFailed = !Wizard.Tools.DeleteItem(oDuplicate, sDuplicateStoreID, di);
                    }
                    else
                    {
                        // In merge-conflicts mode the duplicate is moved into the backup folder
                        // beside the original's backup. If it already lives in that folder, it is
                        // deleted into Deleted Items instead.
                        oDstFolder = bOneFolder ? fp.oFolder : (RDOFolder)oDuplicate.Parent;
                        if (Wizard.Tools.IsSameFolder(oBackupFolder, oDstFolder))
                        {
                            bDeleteFailed = !Wizard.Tools.DeleteItem(oDuplicate, sDuplicateStoreID, di);
                        }
                        else
                        {
                            oDuplicateSaved2 = oDuplicate;
                            oDuplicate = Wizard.Tools.MoveItem(oDuplicate, oBackupFolder); //it still contains members
                            Globals.ReleaseCOM(oDuplicateSaved2, true);
                            oDuplicateSaved2 = null;
                            bDeleteFailed = oDuplicate == null;
                        }
                    }
                    eDuplicateResult = bDeleteFailed ? EMergeItemsExDuplicateResult.Error : EMergeItemsExDuplicateResult.Deleted;
                }
            // With bOneFolder, oFolder and oDstFolder are fp.oFolder, which belongs to the run, so
            // they are released only when they were opened here.
            end:
                if (oFolder != null)
                {
                    if (!bOneFolder)
                        Globals.ReleaseCOM(oFolder, true);
                    oFolder = null;
                }
                if (oDstFolder != null)
                {
                    if (!bOneFolder)
                        Globals.ReleaseCOM(oDstFolder, true);
                    oDstFolder = null;
                }
                return eMergeItemsExResult;
            }

            #endregion public static EMergeItemsExResult MergeEx(...)

            #region static bool DeleteItem2BackupFolderOrDI(RDOMail oItem, ref RDOFolder oBackupFolder, string sItemStoreID, TDeleteItem di, bool bOneFolder = true)

            /// <summary>
            /// Moves an item into the backup folder of its source folder, or deletes it into
            /// Deleted Items when it already lives in the backup folder. bOneFolder reuses
            /// fp.oFolder and keeps the cached backup folder; otherwise the parent is used, the
            /// cache is dropped, and the parent is released in finally.
            /// </summary>
            public static bool DeleteItem2BackupFolderOrDI(RDOMail oItem, ref RDOFolder oBackupFolder, string sItemStoreID, TDeleteItem di, bool bOneFolder = true)
            {
                RDOFolder oSrcFolder = null;
                RDOMail oDstItem = null;

                try
                {
                    if (bOneFolder)
                        oSrcFolder = fp.oFolder;
                    else
                    {
                        oSrcFolder = (RDOFolder)oItem.Parent;
                        if (oBackupFolder != null)
                        {
                            Globals.ReleaseCOM(oBackupFolder, true);
                            oBackupFolder = null;
                        }
                    }
                    if (oBackupFolder == null)
                    {
                        oBackupFolder = Wizard.Tools.GetBackupFolder(oSrcFolder);
                        if (oBackupFolder == null)
                        {
                            Globals.Log.Error(dbgMODULENAME + ".DeleteItem2BackupFolderOrDI", 0, "Cant get/create backup folder, skipping group...");
                            return false;
                        }
                    }

                    if (Wizard.Tools.IsSameFolder(oBackupFolder, oSrcFolder))
                        return DeleteItem(oItem, sItemStoreID, di);

                    oDstItem = Wizard.Tools.MoveItem(oItem, oBackupFolder);
                    if (oDstItem == null)
                        return false;
                    Globals.ReleaseCOM(oDstItem, true);

                    return true;
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".DeleteItem2BackupFolderOrDI", exc);
                    return false;
                }
                finally
                {
                    if (!bOneFolder)
                        Globals.ReleaseCOM(oSrcFolder, true);
                }
            }

            #endregion static bool DeleteItem2BackupFolderOrDI(RDOMail oItem, ref RDOFolder oBackupFolder, string sItemStoreID, TDeleteItem di, bool bOneFolder = true)

            #region static bool DeleteItem(RDOMail oItem, string sItemStoreID, TDeleteItem di)

            /// <summary>
            /// Deletes through the method resolved for the item's store. Default uses the
            /// move-to-Deleted-Items flag, and Move relocates into the session's Deleted Items. An
            /// unresolved method asserts and returns false.
            /// </summary>
            public static bool DeleteItem(RDOMail oItem, string sItemStoreID, TDeleteItem di)
            {
                DeleteItemInit(di, oItem, sItemStoreID);
                if (di.nMethod == EDeleteItemMethod.dimDefault)
                {
                    try
                    {
                        oItem.Delete(RDO.redDeleteFlags.dfMoveToDeletedItems);
                    }
                    catch (Exception exc)
                    {
                        Globals.Log.Error(dbgMODULENAME + ".DeleteItem", exc, "oItem.Delete(dfMoveToDeletedItems) failed");
                        return false;
                    }
                    return true;
                }

                if (di.nMethod == EDeleteItemMethod.dimMove)
                {
                    try
                    {
                        oItem.Move(di.oDeletedItems);
                    }
                    catch (Exception exc)
                    {
                        Globals.Log.Error(dbgMODULENAME + ".DeleteItem", exc, "oItem.Move(oDeletedItems) failed");
                        return false;
                    }
                    return true;
                }

                Globals.Log.Assert(false, dbgMODULENAME + ".DeleteItem", "851");
                return false;
            }
            #endregion static bool DeleteItem(RDOMail oItem, string sItemStoreID, TDeleteItem di)

            #region static void DeleteItemInit(TDeleteItem di, RDOMail oItem, string sItemStoreID)

            /// <summary>
            /// Resolves di for the item's store. A different store ID (compared case-insensitively)
            /// clears the cache. The store's own Deleted Items selects dimDefault; without one,
            /// dimMove with the session default folder is used, which may itself be null.
            /// </summary>
            static void DeleteItemInit(TDeleteItem di, RDOMail oItem, string sItemStoreID)
            {
                if (di.nMethod != EDeleteItemMethod.dimUninitialized && string.Compare(di.sStoreID, sItemStoreID, true) != 0)
                {
                    di.nMethod = EDeleteItemMethod.dimUninitialized;
                    di.sStoreID = "";
                    Globals.ReleaseCOM(di.oDeletedItems, true);
                    di.oDeletedItems = null;
                }

                if (di.nMethod == EDeleteItemMethod.dimUninitialized)
                {
                    di.sStoreID = sItemStoreID;

                    RDOStore oStore = oItem.Store;

                    try
                    {
                        di.oDeletedItems = oStore.GetDefaultFolder(RDO.rdoDefaultFolders.olFolderDeletedItems);
                    }
                    catch (Exception exc)
                    {
                        Globals.Log.Error(dbgMODULENAME + ".DeleteItemInit", exc, "oStore.GetDefaultFolder failed");
                        di.oDeletedItems = null;
                    }

                    Globals.ReleaseCOM(oStore, true);
                    oStore = null;

                    if (di.oDeletedItems != null)
                    {
                        di.nMethod = EDeleteItemMethod.dimDefault;
                        return;
                    }

                    di.nMethod = EDeleteItemMethod.dimMove;

                    di.oDeletedItems = fp.RdoSession.GetDefaultFolder(RDO.rdoDefaultFolders.olFolderDeletedItems);
                    if (di.oDeletedItems == null)
                    {
                        Globals.Log.Error(dbgMODULENAME + ".DeleteItemInit", 0, "oItem.Session.GetDefaultFolder(olFolderDeletedItems) failed");
                    }
                }
            }

            #endregion static void DeleteItemInit(TDeleteItem di, RDOMail oItem, string sItemStoreID)

            #region Backup2DI, DeleteBackupedOriginal

            /// <summary>
            /// Makes a full copy of the item inside di's Deleted Items folder by adding an item of
            /// the same message class, copying properties into it and saving. On any failure the
            /// partial copy is deleted and null is returned; a returned copy belongs to the caller.
            /// </summary>
            public static RDOMail Backup2DI(RDOMail oItem, string sItemStoreID, TDeleteItem di)
            {
                RDOMail oBackupped = null;
                RDOItems oBackuppedItems = null;
                string sDebug = "";

                DeleteItemInit(di, oItem, sItemStoreID);

                try
                {
                    sDebug = "create backup";
                    oBackuppedItems = di.oDeletedItems.Items;
                    oBackupped = oBackuppedItems.Add(oItem.MessageClass);

                    sDebug = "copy props";
                    oItem.CopyTo(oBackupped);

                    sDebug = "save";
                    oBackupped.Save();
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".Backup2DI", exc, sDebug);
                    if (oBackupped != null)
                    {
                        try
                        {
                            sDebug = "delete";
                            oBackupped.Delete();
                        }
                        catch (Exception exc2)
                        {
                            Globals.Log.Error(dbgMODULENAME + ".Backup2DI", exc2, sDebug);
                        }
                        Globals.ReleaseCOM(oBackupped, true);
                        oBackupped = null;
                    }
                }

                Globals.ReleaseCOM(oBackuppedItems, true);
                return oBackupped;
            }

            /// <summary>
            /// Decides the fate of the original's backup. It is kept if the original changed.
            /// Otherwise it is deleted outside merge-conflicts mode, and also in that mode when the
            /// original lives in the backup folder. If no duplicate was moved beside it, it is
            /// moved to Deleted Items and deleted there. If a duplicate was moved beside it, it is
            /// kept.
            /// </summary>
            public static void DeleteBackupedOriginal(ref RDOMail oBackupedOriginal, string sBackupedOriginalStoreID, TDeleteItem di, bool bMergeConflictsMode, bool bOriginalModified, bool bAnyDuplicateDeleted, bool bOriginalInBackupFolder)
            {
                int iProcessMode = 0;

                if (oBackupedOriginal == null) //already deleted. means nothing to delete
                    return;

                if (bOriginalModified)
                {
                    iProcessMode = 0; //nothing, must stay
                }
                else if (!bMergeConflictsMode)
                {
                    iProcessMode = 1; //delete to recycle bin
                }
                else if (bOriginalInBackupFolder) //bMergeConflictsMode==true
                {
                    iProcessMode = 1; //delete in place
                }
                else if (!bAnyDuplicateDeleted)
                {
                    iProcessMode = 2; //move outside and delete
                }
                else
                {
                    iProcessMode = 0; //nothing, must stay
                }


                if (iProcessMode > 0)
                {
                    try
                    {
                        if (iProcessMode == 2) //move outside
                        {
                            RDOMail oItemDst = null;
                            // The backup sits in the backup folder, so di is resolved for its
                            // store before moving it out.
                            Wizard.Tools.DeleteItemInit(di, oBackupedOriginal, sBackupedOriginalStoreID);
                            oItemDst = oBackupedOriginal.Move(di.oDeletedItems);

                            Globals.ReleaseCOM(oBackupedOriginal, true);
                            oBackupedOriginal = null;
                            oBackupedOriginal = oItemDst;
                            oItemDst = null;
                        }
                        oBackupedOriginal.Delete();
                    }
                    catch (Exception exc)
                    {
                        Globals.Log.Error(dbgMODULENAME + ".DeleteBackupedOriginal", exc, "oBackupOriginal.Delete failed");
                    }
                }
            }
            #endregion Backup2DI, DeleteBackupedOriginal

            #region static RDOFolder GetBackupFolder(RDOFolder oSrcFolder)

            /// <summary>
            /// Finds or creates the backup folder path: IPM root, then "Duplicate Issues", then
            /// "Backup", then a folder named after the source folder. The last level gets the
            /// default item type matching the source folder, and the levels above use the Drafts
            /// type. Returns null after any error.
            /// </summary>
            public static RDOFolder GetBackupFolder(RDOFolder oSrcFolder)
            {
                RDOStore oStore = null;
                RDOFolder oFolder = null, oSubFolder = null;
                RDOFolders oFolders = null;
                try
                {
                    string sSubFolderName = "Duplicate Issues";
                    oStore = oSrcFolder.Store;

                    oFolder = oStore.IPMRootFolder;
                    oFolders = oFolder.Folders;
                    oSubFolder = oFolders.Item(sSubFolderName);
                    if (oSubFolder == null)
                        oSubFolder = oFolders.Add(sSubFolderName, RDO.rdoDefaultFolders.olFolderDrafts);

                    sSubFolderName = "Backup";

                    Globals.ReleaseCOM(oFolders, true);
                    oFolders = null;
                    Globals.ReleaseCOM(oFolder, true);
                    oFolder = null;

                    oFolder = oSubFolder;
                    oSubFolder = null;
                    oFolders = oFolder.Folders;
                    oSubFolder = oFolders.Item(sSubFolderName);
                    if (oSubFolder == null)
                        oSubFolder = oFolders.Add(sSubFolderName, RDO.rdoDefaultFolders.olFolderDrafts);

                    sSubFolderName = oSrcFolder.Name;
                    // For EAS stores when Globals.OutlookVersion is 15 or higher, the " (This
                    // computer only)" suffix is dropped. For example "Contacts (This computer
                    // only)" becomes "Contacts"; a name that is only the suffix is kept.
                    if (Globals.OutlookVersion >= 15
                       && oStore.StoreKind == RDO.TxStoreKind.skEAS
                       && sSubFolderName.EndsWith(" (This computer only)")
                       && sSubFolderName.Length > " (This computer only)".Length)
                    {
                        sSubFolderName = sSubFolderName.Substring(0, sSubFolderName.Length - " (This computer only)".Length);
                    }

                    Globals.ReleaseCOM(oFolders, true);
                    oFolders = null;
                    Globals.ReleaseCOM(oFolder, true);
                    oFolder = null;

                    oFolder = oSubFolder;
                    oSubFolder = null;
                    oFolders = oFolder.Folders;
                    oSubFolder = oFolders.Item(sSubFolderName);
                    if (oSubFolder == null)
                    {
                        RDO.rdoDefaultFolders iDefaultFolder;
                        // Distribution lists share the contacts type. Mail, post and unknown types
                        // fall back to Drafts, and an unknown type is logged.
                        switch ((RDO.rdoItemType)oSrcFolder.DefaultItemType)
                        {
                            case RDO.rdoItemType.olAppointmentItem: iDefaultFolder = RDO.rdoDefaultFolders.olFolderCalendar; break;
                            case RDO.rdoItemType.olContactItem: iDefaultFolder = RDO.rdoDefaultFolders.olFolderContacts; break;
                            case RDO.rdoItemType.olDistributionListItem: iDefaultFolder = RDO.rdoDefaultFolders.olFolderContacts; break;
                            case RDO.rdoItemType.olJournalItem: iDefaultFolder = RDO.rdoDefaultFolders.olFolderJournal; break;
                            case RDO.rdoItemType.olMailItem: iDefaultFolder = RDO.rdoDefaultFolders.olFolderDrafts; break;
                            case RDO.rdoItemType.olNoteItem: iDefaultFolder = RDO.rdoDefaultFolders.olFolderNotes; break;
                            case RDO.rdoItemType.olPostItem: iDefaultFolder = RDO.rdoDefaultFolders.olFolderDrafts; break;
                            case RDO.rdoItemType.olTaskItem: iDefaultFolder = RDO.rdoDefaultFolders.olFolderTasks; break;
                            default:
                                iDefaultFolder = RDO.rdoDefaultFolders.olFolderDrafts;
                                Globals.Log.Error(dbgMODULENAME + ".GetBackupFolder", oSrcFolder.DefaultItemType, "Unknown default item type");
                                break;
                        }
                        oSubFolder = oFolders.Add(sSubFolderName, iDefaultFolder);
                    }
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(dbgMODULENAME + ".GetBackupFolder", exc);
                    Globals.ReleaseCOM(oSubFolder, true);
                    oSubFolder = null;
                }

                Globals.ReleaseCOM(oFolders, true);
                Globals.ReleaseCOM(oFolder, true);
                Globals.ReleaseCOM(oStore, true);

                return oSubFolder;
            }

            #endregion static RDOFolder GetBackupFolder(RDOFolder oSrcFolder)

            #region public static void SleepWithDoEvents(int ms)

            /// <summary>
            /// Pumps messages for roughly ms milliseconds in 1 ms sleeps. It runs at least once
            /// even for 0, and compares tick counts directly rather than elapsed time.
            /// </summary>
            public static void SleepWithDoEvents(int ms)
            {
                int iStart = Environment.TickCount;
                int iEnd = iStart + ms;
                do
                {
                    System.Threading.Thread.Sleep(1);
                    Application.DoEvents();
                } while (Environment.TickCount < iEnd);
            }

            #endregion public static void SleepWithDoEvents(int ms)
        }

        #endregion public static class Helpers

    }
}
