/*
 * Shows the wizard's progress page and runs the long search and processing work for the current
 * wizard mode. OnPageEnter sets up the labels and the bar through Progress_Init, then starts a
 * one-millisecond timer. Its OnAfterPageEnter handler calls the DR, JC or SC worker and passes
 * this page as IWizardProgress. Progress_OnChange maps the Wizard.fp counters to a bar value from
 * 0 to 1000 and a percent shown in the window title and label. Progress_DoEvents pumps messages
 * only when a redraw is pending or enough time has passed. While work runs, m_bFormClosingMsgbox
 * makes OnWizardClosing ask before setting Progress_bCancelling, which the handler checks after
 * each phase.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using DuplicateRemover.Properties;

namespace DuplicateRemover
{
    /// <summary>
    /// A wizard page that also serves as the progress sink for the workers. Its bar and text are
    /// driven only by the shared Wizard.fp progress fields.
    /// </summary>
    class CtlWizardPageProgress : CtlWizardPageBase, IWizardProgress
    {
        // ============================================================================================
        // Constants
        #region Constants
        private const string dbgMODULENAME = "CtlWizardPageProgress";

        /// <summary>
        /// Used as ctlProgress.Maximum. A fraction of 0.625 becomes value 625, so the bar moves in
        /// 0.1% steps, finer than the whole-percent text.
        /// </summary>
        private const int MAX_VALUE = 1000;
        #endregion

        // ============================================================================================
        // Variables
        #region Variables
        private bool m_bProgressTrial;
        /// <summary>
        /// Window title template. Each time the percent changes, "%d" is replaced with it.
        /// </summary>
        private string m_sProgressTitleFmt;
        /// <summary>
        /// Template for lblProgress. It is filled the same way as the title and is rebuilt whenever
        /// the trial state or the mode changes.
        /// </summary>
        private string m_sProgressFmt;
        /// <summary>
        /// The percent currently shown. Text is rewritten only when a new value differs from this
        /// one.
        /// </summary>
        private int m_nProgressPercent;
        /// <summary>
        /// The bar value last written. An unchanged value skips all control updates in
        /// Progress_OnChange.
        /// </summary>
        private int m_nProgressValue;
        /// <summary>
        /// Selects the lower-then-target double write in Progress_OnChange.
        /// </summary>
        private bool m_bVista;
        /// <summary>
        /// Time of the last message pump.
        /// </summary>
        private DateTime m_dt1; // for Progress_DoEvents()
        /// <summary>
        /// Time of the last Progress_OnChange. Progress_DoEvents compares it with m_dt1.
        /// </summary>
        private DateTime m_dt2; // for Progress_DoEvents()
        /// <summary>
        /// True while a worker runs. It makes OnWizardClosing ask for confirmation and veto the
        /// close. Every exit path of the work clears it before closing the wizard itself.
        /// </summary>
        private bool m_bFormClosingMsgbox;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblFolder;
        private System.Windows.Forms.Label lblNoteFV;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.ProgressBar ctlProgress;
        private CtlFolder ctlFolder;
        private CLangControl lang;
        /// <summary>
        /// Interval 1 ms. OnPageEnter enables it so the blocking work starts from a tick after the
        /// page has been shown, not inside OnPageEnter.
        /// </summary>
        private System.Windows.Forms.Timer tmrOnAfterPageEnter;
        private System.Windows.Forms.Label lblFolderMC;
        private Label lblFolderJC;
        private Label lblNoteFVJC;
        private Label lblFolderSC;
        private Label lblFolderSCSel;
        private Label lblNoteFVFB;
        private PictureBox picBanner;
        /// <summary>
        /// Starts true, so the first Progress_DoEvents pumps no matter which interval is passed.
        /// </summary>
        private bool m_bNeedsRedraw = true;
        #endregion

        // ============================================================================================
        // Constructors
        #region Constructors
        public CtlWizardPageProgress(CtlWizardBase wizard, string key)
            : base(wizard, key)
        {
            // Must run first, because every control touched below is created here.
            InitializeComponent();

            // ctlFolder.FolderPath just forces recount of ItemHeight
            // because of Font="Segoe UI, 12pt"
            ctlFolder.FolderPath = "";

            // Major version 6 or higher turns on the double bar write in Progress_OnChange.
            m_bVista = Environment.OSVersion.Version.Major >= 6;

            // Prevent secondary Application.DoEvents() inside ctlProgress()
            m_dt1 = DateTime.Now;
            // Equal timestamps mean zero elapsed time until the first progress change.
            m_dt2 = m_dt1;

            // The banner opens the online purchase on click, so it gets the hand cursor.
            picBanner.Cursor = WinApi.CursorHand;
        }
        #endregion

        // ============================================================================================
        #region CtlWizardPageBase Members
        /******************
         * Called when page is about to be shown. Normally, language strings should be changed here.
         */
        public override void OnPageLocalized()
        {
            // Nothing to do because this page has no controls for localization
        }
        /******************
         * Called as soon as page is shown. Normally, the job of the page is done here.
         */
        public override void OnPageEnter()
        {
            // Failures are only logged. If the failure comes before the timer is enabled, no work
            // starts from this entry.
            try
            {
                // Next and Debug stay hidden while work runs. OnPageLeave brings them back.
                m_wizard.GetWizardButton(EWizardButton.wbNext).Visible = false;
                m_wizard.GetWizardButton(EWizardButton.wbDebug).Visible = false;

                // The five mode labels share one location, and exactly one of them matches a known
                // mode.
                lblFolder.Visible = Wizard.fp.nMode == EWizardMode.Normal;
                lblFolderMC.Visible = Wizard.fp.nMode == EWizardMode.MergeConflicts;
                lblFolderJC.Visible = Wizard.fp.nMode == EWizardMode.JunkContacts;
                lblFolderSC.Visible = Wizard.fp.nMode == EWizardMode.SimilarContacts;
                lblFolderSCSel.Visible = Wizard.fp.nMode == EWizardMode.SimilarContactsSel;

                // The folder box must show the target before work begins. In SimilarContactsSel
                // mode it also shows the contact.
                ctlFolder_Refresh();

                ((IWizardProgress)this).Progress_Init();

                // Fires OnAfterPageEnter once, and that handler switches the timer off first.
                tmrOnAfterPageEnter.Enabled = true;
            }
            catch (Exception exc)
            {
                Globals.Log.Error(dbgMODULENAME + ".OnPageEnter", exc);
            }
        }
        /// <summary>
        /// Only logs the load event. The page's real setup happens in OnPageEnter.
        /// </summary>
        private void CtlWizardPageProgress_Load(object sender, EventArgs e)
        {
            Globals.Log.Info3(dbgMODULENAME, "Load");
        }

        #endregion

        // ============================================================================================
        #region IProgress Members
        Form IWizardProgress.Progress_GetWizard()
        {
            // Lets workers use the wizard form as the owner window for their own dialogs.
            return m_wizard;
        }

        void IWizardProgress.Progress_Pause()
        {
        }

        void IWizardProgress.Progress_Resume()
        {
        }

        void IWizardProgress.Progress_Init()
        {
            // Resets the percent so the first Progress_OnChange with a non-zero percent rewrites
            // the text.
            m_nProgressPercent = 0;
            m_bNeedsRedraw = true;

            try
            {
                // Labels
                bool bTrial = (Globals.Lib.GetRest(false) == 0);

                // A search index above 1 selects the numbered template. For index 3, "{2}" becomes
                // "3", then "{PN}" becomes the product name.
                if (Wizard.fp.Progress_iSearch <= 1)
                {
                    m_sProgressTitleFmt = this.lang["FormCaption"].Replace("{PN}", Globals.Lang["LID_PRODUCT_NAME"]);
                }
                else
                {
                    m_sProgressTitleFmt = Replace(this.lang["FormCaption2"], "{2}", Wizard.fp.Progress_iSearch.ToString()).Replace("{PN}", Globals.Lang["LID_PRODUCT_NAME"]);
                }

                // The percent is 0 here, so the title starts at 0.
                m_wizard.Text = Replace(m_sProgressTitleFmt, "%d", m_nProgressPercent.ToString());

                // The template set depends on whether Globals.Lib.GetRest(false) returned zero.
                if (!bTrial)
                {
                    if (Wizard.fp.Progress_iSearch <= 1)
                    {
                        m_sProgressFmt = this.lang["ProgressTV"];
                    }
                    else
                    {
                        m_sProgressFmt = Replace(this.lang["ProgressTV2"], "{2}", Wizard.fp.Progress_iSearch.ToString());
                    }
                }
                else
                {
                    if (Wizard.fp.Progress_iSearch <= 1)
                    {
                        m_sProgressFmt = this.lang["ProgressFV"];
                    }
                    else
                    {
                        m_sProgressFmt = Replace(this.lang["ProgressFV2"], "{2}", Wizard.fp.Progress_iSearch.ToString());
                    }
                }
                // Junk and similar modes override the trial-based choice. Junk mode picks between
                // two texts by the current progress mode.
                if (Wizard.fp.nMode == EWizardMode.JunkContacts)
                {
                    if (Wizard.fp.Progress_nMode != EProgressMode.epmProcessing)
                    {
                        m_sProgressFmt = this.lang["ProgressJC1"];
                    }
                    else
                    {
                        m_sProgressFmt = this.lang["ProgressJC2"];
                    }
                }
                if (Wizard.fp.nMode == EWizardMode.SimilarContacts || Wizard.fp.nMode == EWizardMode.SimilarContactsSel)
                {
                    m_sProgressFmt = this.lang["ProgressSC"];
                }
                lblProgress.Text = Replace(m_sProgressFmt, "%d", m_nProgressPercent.ToString());

                // ProgressBar
                ctlProgress.Maximum = MAX_VALUE;
                // The bar and m_nProgressValue are reset together so the change test in
                // Progress_OnChange compares against what is really shown.
                ctlProgress.Value = 0;
                m_nProgressValue = 0;

                UpdateTrialControls();

                // State
                Wizard.fp.Progress_SearchCur = 0;
                // The counters are zeroed before Progress_OnChange runs. In Normal mode with
                // Progress_nMode already epmProcessing, that call still moves the bar to 500
                // (50%), because processing starts at the half-way mark.
                Wizard.fp.Progress_ProcessCur = 0;

                ((IWizardProgress)this).Progress_OnChange();
            }
            catch (Exception exc)
            {
                Globals.Log.Error(dbgMODULENAME + ".Progress_Init", exc);
            }
        }

        /// <summary>
        /// Re-evaluates the GetRest result and refreshes everything that depends on it. It is
        /// called from Progress_Init and again after product activation.
        /// </summary>
        private void UpdateTrialControls()
        {
            m_bNeedsRedraw = true;

            try
            {
                // Labels
                bool bTrial = (Globals.Lib.GetRest(false) == 0);

                // Holds the negation: it is true when GetRest(false) is non-zero. The searching
                // branch of Progress_OnChange reads it.
                m_bProgressTrial = !bTrial;

                // The banner and the Activate button are visible only when GetRest returned
                // non-zero.
                picBanner.Visible = !bTrial;

                if (!bTrial)
                {
                    if (Wizard.fp.Progress_iSearch <= 1)
                    {
                        m_sProgressFmt = this.lang["ProgressTV"];
                    }
                    else
                    {
                        m_sProgressFmt = Replace(this.lang["ProgressTV2"], "{2}", Wizard.fp.Progress_iSearch.ToString());
                    }
                }
                else
                {
                    if (Wizard.fp.Progress_iSearch <= 1)
                    {
                        m_sProgressFmt = this.lang["ProgressFV"];
                    }
                    else
                    {
                        m_sProgressFmt = Replace(this.lang["ProgressFV2"], "{2}", Wizard.fp.Progress_iSearch.ToString());
                    }
                }
                if (Wizard.fp.nMode == EWizardMode.JunkContacts)
                {
                    if (Wizard.fp.Progress_nMode != EProgressMode.epmProcessing)
                    {
                        m_sProgressFmt = this.lang["ProgressJC1"];
                    }
                    else
                    {
                        m_sProgressFmt = this.lang["ProgressJC2"];
                    }
                }
                if (Wizard.fp.nMode == EWizardMode.SimilarContacts || Wizard.fp.nMode == EWizardMode.SimilarContactsSel)
                {
                    m_sProgressFmt = this.lang["ProgressSC"];
                }
                lblProgress.Text = Replace(m_sProgressFmt, "%d", m_nProgressPercent.ToString());

                lblNoteFV_Update();
                m_wizard.GetWizardButton(EWizardButton.wbActivate).Visible = !bTrial;
                // Activate stays disabled while this page is shown. OnPageLeave enables it again.
                m_wizard.GetWizardButton(EWizardButton.wbActivate).Enabled = false;
                // Visibility changes above can alter the button row, so the layout is recomputed.
                m_wizard.UpdateLayout();
            }
            catch (Exception exc)
            {
                Globals.Log.Error(dbgMODULENAME + ".UpdateTrialControls", exc);
            }
        }

        /// <summary>
        /// Derived from Wizard.fp.nMode on every read, so it follows mode changes without any
        /// caching.
        /// </summary>
        private bool IsJunkMode
        {
            get
            {
                return Wizard.fp.nMode == EWizardMode.JunkContacts;
            }
        }
        /// <summary>
        /// Both similar-contact modes count as one here.
        /// </summary>
        private bool IsSimilarMode
        {
            get
            {
                return Wizard.fp.nMode == EWizardMode.SimilarContacts
                    || Wizard.fp.nMode == EWizardMode.SimilarContactsSel;
            }
        }
        /// <summary>
        /// True for Normal, MergeConflicts and any mode that is neither junk nor similar.
        /// </summary>
        private bool IsOtherMode
        {
            get
            {
                return !(IsJunkMode || IsSimilarMode);
            }
        }
        /// <summary>
        /// Shows one backup note only when GetRest returned zero. The general note appears in other
        /// modes and the junk note in junk mode. Neither appears in similar modes.
        /// </summary>
        private void lblNoteFV_Update()
        {
            bool active = Globals.Lib.GetRest(false) == 0;
            bool fb = false;

            // The three note labels share one location, so at most one of them may be visible.
            lblNoteFV.Visible = active && IsOtherMode && !fb;
            lblNoteFVJC.Visible = active && IsJunkMode && !fb;
            lblNoteFVFB.Visible = active && fb;
        }

        /// <summary>
        /// Turns the Wizard.fp counters into a fraction from 0 to 1, scales it to the bar and
        /// percent, and stamps m_dt2.
        /// </summary>
        void IWizardProgress.Progress_OnChange()
        {
            double fProgressBar;

            // True for Normal, MergeConflicts and any mode other than junk and similar. In these
            // modes, searching and processing share one bar.
            bool bTrials = Wizard.fp.nMode != EWizardMode.JunkContacts
                && Wizard.fp.nMode != EWizardMode.SimilarContacts
                && Wizard.fp.nMode != EWizardMode.SimilarContactsSel;

            try
            {
                switch (Wizard.fp.Progress_nMode)
                {
                    case EProgressMode.epmNone:
                        fProgressBar = 0;
                        break;
                    case EProgressMode.epmSearching:
                        fProgressBar = 0;
                        // A zero maximum leaves the bar at 0 instead of dividing by zero.
                        if (Wizard.fp.Progress_SearchMax != 0)
                        {
                            fProgressBar = Wizard.fp.Progress_SearchCur / Wizard.fp.Progress_SearchMax;
                        }
                        // Halving happens only when m_bProgressTrial is false, that is, when
                        // GetRest returned zero.
                        if (!m_bProgressTrial)
                        {
                            if (bTrials)
                            {
                                fProgressBar *= 0.5; // 0%..50%
                            }
                        }
                        break;
                    case EProgressMode.epmProcessing:
                        fProgressBar = 0;
                        if (Wizard.fp.Progress_ProcessMax != 0)
                        {
                            // For example, 30 of 120 gives 0.25.
                            fProgressBar = (double)Wizard.fp.Progress_ProcessCur / (double)Wizard.fp.Progress_ProcessMax;
                        }
                        if (bTrials)
                        {
                            // Continuing the example, 0.25 becomes 0.625, so the bar value is 625
                            // and the percent is 62.
                            fProgressBar = 0.5 + 0.5 * fProgressBar; // 50%..100%
                        }
                        break;
                    // Any other mode, including epmDone, logs an error and drives the bar to 0.
                    default:
                        fProgressBar = 0;
                        Globals.Log.Error(dbgMODULENAME + ".Progress_OnChange", 0, "Unknown Wizard.fp.Progress_nMode", Wizard.fp.Progress_nMode.ToString());
                        break;
                }

                // Casting truncates, so 0.6259 gives 625, not 626.
                int nProgressValue = (int)(fProgressBar * MAX_VALUE);
                if (m_nProgressValue != nProgressValue)
                {
                    m_nProgressValue = nProgressValue;
                    // A value of zero is written directly, because writing zero minus one would
                    // fall below the bar's Minimum of 0 and throw.
                    if (!m_bVista || m_nProgressValue == 0)
                    {
                        ctlProgress.Value = m_nProgressValue;
                    }
                    else
                    {
                        // workaround [VISTA] issue: Progress bar value does not go backwards
                        ctlProgress.Value = m_nProgressValue - 1;
                        ctlProgress.Value = m_nProgressValue;
                    }

                    // The percent is checked only after the bar value changes. Many bar steps
                    // share one percent, so the text changes about every 10 steps.
                    int nProgressPercent = (int)(fProgressBar * 100);
                    if (nProgressPercent != m_nProgressPercent)
                    {
                        m_nProgressPercent = nProgressPercent;

                        // Labels
                        m_wizard.Text = m_sProgressTitleFmt.Replace("%d", m_nProgressPercent.ToString());
                        lblProgress.Text = m_sProgressFmt.Replace("%d", m_nProgressPercent.ToString());

                        // New text forces the next Progress_DoEvents to pump, so the labels
                        // repaint.
                        m_bNeedsRedraw = true;
                    }
                }
            }
            catch (Exception exc)
            {
                Globals.Log.Error(dbgMODULENAME + ".Progress_OnChange", exc);
            }

            // Stamped even when nothing changed or an exception was logged, so any update counts
            // toward the throttling interval.
            m_dt2 = DateTime.Now;
        }

        bool IWizardProgress.Progress_NeedsRedraw()
        {
            return m_bNeedsRedraw;
        }

        /// <summary>
        /// Throttles Application.DoEvents for the workers. A pending redraw or nMaxInterval 0 pumps
        /// at once. Otherwise it pumps only when the last progress change came at least
        /// nMaxInterval ms after the last pump.
        /// </summary>
        void IWizardProgress.Progress_DoEvents(int nMaxInterval)
        {
            bool bDoEvents = false;

            if (m_bNeedsRedraw || nMaxInterval == 0)
            {
                bDoEvents = true;
            }
            else
            {
                // For example, with nMaxInterval 200, a pump at t and a change at t+150 ms give
                // 150, so no pump happens.
                TimeSpan t = m_dt2 - m_dt1;
                double dMS = t.TotalMilliseconds;
                // A negative span, such as after a clock change, also pumps, so it cannot block
                // pumping until the clock catches up.
                bDoEvents = (dMS >= nMaxInterval || dMS < 0);
            }

            if (bDoEvents)
            {
                Application.DoEvents();

                // Both timestamps are reset, so the next interval is measured from this pump.
                m_dt1 = DateTime.Now;
                m_dt2 = m_dt1;
                m_bNeedsRedraw = false;
            }
        }

        #endregion

        // ============================================================================================
        // Event Handlers
        #region Event Handlers
        private void OnAfterPageEnter(object sender, EventArgs e)
        {
            // Disabled first so the timer fires only once, even while the work pumps messages.
            tmrOnAfterPageEnter.Enabled = false;
            // From here on, closing the wizard asks for confirmation instead of closing.
            m_bFormClosingMsgbox = true;

            try
            {
                // Normal and MergeConflicts run search then process for each pass, and repeat
                // while DR.IncSearch returns true.
                if (Wizard.fp.nMode == EWizardMode.Normal || Wizard.fp.nMode == EWizardMode.MergeConflicts)
                {
                    do
                    {
                        Wizard.fp.Progress_nMode = EProgressMode.epmSearching;

                        DuplicateRemover.Wizard.DR.Search(this);

                        // Cancelling is only noticed after a worker returns. The flag is cleared
                        // so that Close is not vetoed by OnWizardClosing.
                        if (Wizard.fp.Progress_bCancelling)
                        {
                            m_bFormClosingMsgbox = false;
                            m_wizard.Close();
                            return;
                        }

                        // Debug results
                        if (!Wizard.fp.bSilentMode)
                        {
                            // The duplicates debug dialog is shown only outside silent mode, when
                            // groups were found and the debug option is set.
                            if (Wizard.fp.oFoundGroups.Count > 0 && Globals.Options.DebugButton)
                            {
                                FormDebugDuplicates d = new FormDebugDuplicates();
                                d.ShowDialog(m_wizard);

                                Application.DoEvents();  // Clear progress bar
                            }
                        }

                        // Switching the mode before Process makes Progress_OnChange map processing
                        // counters onto the upper half of the bar.
                        Wizard.fp.Progress_nMode = EProgressMode.epmProcessing;

                        DuplicateRemover.Wizard.DR.Process(this);

                        if (Wizard.fp.Progress_bCancelling)
                        {
                            m_bFormClosingMsgbox = false;
                            m_wizard.Close();
                            return;
                        }

                        Application.DoEvents();  // Clear progress bar

                    } while (DuplicateRemover.Wizard.DR.IncSearch(this));

                    // Silent mode skips the finish page and closes asynchronously.
                    if (Wizard.fp.bSilentMode)
                    {
                        m_bFormClosingMsgbox = false;
                        m_wizard.CloseAsync();
                        return;
                    }

                    m_bFormClosingMsgbox = false;
                    // epmDone is set before leaving the page, so progress calls now take the
                    // default branch.
                    Wizard.fp.Progress_nMode = EProgressMode.epmDone;
                    m_wizard.ShowNextPage("finish", true);
                }
                else if (Wizard.fp.nMode == EWizardMode.JunkContacts)
                {
                    DuplicateRemover.Globals.Log.Assert(!Wizard.fp.bSilentMode, dbgMODULENAME + ".OnAfterPageEnter", "!bSilentMode");

                    // Junk mode runs in two entries. This first one searches and goes to the
                    // "junks" page with the mode set to epmProcessing. A later entry that sees
                    // epmProcessing runs JC.Kill instead.
                    if (Wizard.fp.Progress_nMode != EProgressMode.epmProcessing)
                    {
                        Wizard.fp.Progress_nMode = EProgressMode.epmSearching;

                        DuplicateRemover.Wizard.JC.Search(this);

                        if (Wizard.fp.Progress_bCancelling)
                        {
                            m_bFormClosingMsgbox = false;
                            m_wizard.Close();
                            return;
                        }

                        // Debug results
                        if ((JunkContact.g_sLog != null) && (JunkContact.g_sLog.Length > 0))
                        {
                            FormDebugJunkContacts d = new FormDebugJunkContacts();
                            d.ShowDialog(m_wizard);

                            Application.DoEvents();  // Clear progress bar
                        }

                        // With no junk found, the page goes straight to the finish page and the
                        // kill pass is skipped.
                        if (Wizard.fp.oFoundJunks.Items.Count > 0)
                        {
                            m_bFormClosingMsgbox = false;
                            Wizard.fp.Progress_nMode = EProgressMode.epmProcessing;
                            m_wizard.ShowNextPage("junks", true);
                        }
                        else
                        {
                            m_bFormClosingMsgbox = false;
                            Wizard.fp.Progress_nMode = EProgressMode.epmDone;
                            m_wizard.ShowNextPage("finish", true);
                        }
                    }
                    else
                    {
                        Wizard.fp.Progress_nMode = EProgressMode.epmProcessing;

                        DuplicateRemover.Wizard.JC.Kill(this);

                        if (Wizard.fp.Progress_bCancelling)
                        {
                            m_bFormClosingMsgbox = false;
                            m_wizard.Close();
                            return;
                        }

                        m_bFormClosingMsgbox = false;
                        Wizard.fp.Progress_nMode = EProgressMode.epmDone;
                        m_wizard.ShowNextPage("finish", true);
                    }
                }
                else if (Wizard.fp.nMode == EWizardMode.SimilarContacts || Wizard.fp.nMode == EWizardMode.SimilarContactsSel)
                {
                    DuplicateRemover.Globals.Log.Assert(!Wizard.fp.bSilentMode, dbgMODULENAME + ".OnAfterPageEnter", "!bSilentMode");

                    Wizard.fp.Progress_nMode = EProgressMode.epmSearching;

                    DuplicateRemover.Wizard.SC.SearchFirst(this);

                    if (Wizard.fp.Progress_bCancelling)
                    {
                        m_bFormClosingMsgbox = false;
                        m_wizard.Close();
                        return;
                    }

                    Application.DoEvents();

                    m_bFormClosingMsgbox = false;
                    // At least two similar contacts hand off to the merge form. The wizard closes
                    // and the form opens at the same screen rectangle.
                    if (Wizard.fp.sc.oFoundSimilars.Count >= 2)
                    {
                        Rectangle rc = new Rectangle(m_wizard.Location, m_wizard.Size);
                        ((FormWizard)m_wizard).CloseWizard(false); // close but do not release Addin.DR object
                        Globals.frmDummy.ShowFormMergeSimilars(rc);
                    }
                    else
                    {
                        Wizard.fp.Progress_nMode = EProgressMode.epmDone;
                        // With fewer than two matches, SimilarContacts shows the finish page,
                        // while SimilarContactsSel shows a message box and closes.
                        if (Wizard.fp.nMode == EWizardMode.SimilarContacts)
                        {
                            m_wizard.ShowNextPage("finish", true);
                        }
                        else
                        {
                            MessageBox.Show(lang["MsgNoSimilar"], Globals.Lang["LID_TITLE"], MessageBoxButtons.OK, MessageBoxIcon.Information);
                            m_wizard.Close();
                        }
                    }
                }
                else
                {
                    // Any unknown mode reaches the catch below, which closes the wizard.
                    throw new Exception("unknown mode");
                }

            }
            catch (Exception exc)
            {
                // Any failure logs the error, clears the confirmation flag and closes the wizard.
                Globals.Log.Error(dbgMODULENAME + ".OnAfterPageEnter", exc);

                m_bFormClosingMsgbox = false;
                m_wizard.Close();
            }
        }

        /// <summary>
        /// When the wizard is not closing, it restores the buttons that OnPageEnter and
        /// UpdateTrialControls changed. The confirmation flag is cleared in both cases.
        /// </summary>
        public override void OnPageLeave(bool bWizardClosing)
        {
            if (!bWizardClosing)
            {
                m_wizard.GetWizardButton(EWizardButton.wbNext).Visible = true;
 		        m_wizard.GetWizardButton(EWizardButton.wbActivate).Enabled = true;
                m_wizard.GetWizardButton(EWizardButton.wbDebug).Visible = Globals.Options.DebugButton;
            }
            
            m_bFormClosingMsgbox = false;
        }

        /// <summary>
        /// Returns true only for Next, and Next is hidden while this page is shown.
        /// </summary>
        public override bool OnWizardButtonClick(EWizardButton nBtn)
        {
            // None of interest. Just accept button click
            return nBtn == EWizardButton.wbNext;
        }

        /// <summary>
        /// While work runs, every close request is vetoed. Answering Yes only sets
        /// Progress_bCancelling and disables Cancel. The handler then closes the wizard itself
        /// after the current worker returns.
        /// </summary>
        public override void OnWizardClosing(object sender, FormClosingEventArgs ea)
        {
            if (m_bFormClosingMsgbox)
            {
                // The question is asked only once. When a cancel is already pending, the close is
                // vetoed without asking. The default button is No.
                if (!Wizard.fp.Progress_bCancelling && MessageBox.Show(Globals.Lang["LID_PROGRESS_CANCELWARNING"], Globals.Lang["LID_TITLE"],
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    Wizard.fp.Progress_bCancelling = true;
                    m_wizard.GetWizardButton(EWizardButton.wbCancel).Enabled = false;
                }

                ea.Cancel = true;
            }
        }

        /// <summary>
        /// After activation, the banner, the note and the Activate button are re-evaluated.
        /// </summary>
        public override void OnActivateProduct()
        {
            UpdateTrialControls();
        }

        #endregion

        // ============================================================================================
        // Helpers
        #region Helpers
        private void ctlFolder_Refresh()
        {
            try
            {
                // A null folder gives an empty path and item type -1.
                string sFolder = Wizard.fp.oFolder == null ? "" : Globals.GetFolderPath(Wizard.fp.oFolder, true);
                int nItemType = Wizard.fp.oFolder == null ? -1 : (int)Globals.GetDefaultItemType(Wizard.fp.oFolder);

                // For a single selected contact, the contact's display name is appended to the
                // folder, as in "Contacts\Name". There is no leading backslash when the folder
                // path is empty. The type is then forced to contact.
                if (Wizard.fp.nMode == EWizardMode.SimilarContactsSel)
                {
                    if (Wizard.fp.sc.oSearchByContact == null)
                    {
                        DuplicateRemover.Globals.Log.Assert(false, dbgMODULENAME + ".ctlFolder_Refresh", "497");
                    }
                    else
                    {
                        sFolder += (sFolder.Length == 0 ? "" : "\\") + PreviewContact.GetDisplayName(Wizard.fp.sc.oSearchByContact, false);
                    }
                    nItemType = (int)Redemption.rdoItemType.olContactItem;
                }

                ctlFolder.FolderPath = sFolder;
                ctlFolder.ItemType = nItemType;
            }
            catch (Exception exc)
            {
                Globals.Log.Error(dbgMODULENAME + ".ctlFolder_Refresh", exc);
            }
        }


        /// <summary>
        /// Treats a null template as empty, so a missing language string shows as blank text
        /// instead of throwing.
        /// </summary>
        private static string Replace(string s, string sOldValue, string sNewValue)
        {
            if (s == null) s = "";
            return s.Replace(sOldValue, sNewValue);
        }

        #endregion

        /// <summary>
        /// Clicking the banner starts the online purchase through Globals.BuyOnline.
        /// </summary>
        private void picBanner_Click(object sender, EventArgs e)
        {
            Globals.BuyOnline();
        }

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the container that owns the timer, then lets the base class dispose the
            // child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CtlWizardPageProgress));
            this.tmrOnAfterPageEnter = new System.Windows.Forms.Timer(this.components);
            this.picBanner = new System.Windows.Forms.PictureBox();
            this.lblFolderSCSel = new System.Windows.Forms.Label();
            this.lblFolderSC = new System.Windows.Forms.Label();
            this.lang = new DuplicateRemover.CLangControl();
            this.ctlFolder = new DuplicateRemover.CtlFolder();
            this.lblProgress = new System.Windows.Forms.Label();
            this.ctlProgress = new System.Windows.Forms.ProgressBar();
            this.lblFolderJC = new System.Windows.Forms.Label();
            this.lblFolderMC = new System.Windows.Forms.Label();
            this.lblFolder = new System.Windows.Forms.Label();
            this.lblNoteFV = new System.Windows.Forms.Label();
            this.lblNoteFVFB = new System.Windows.Forms.Label();
            this.lblNoteFVJC = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picBanner)).BeginInit();
            this.SuspendLayout();
            // 
            // tmrOnAfterPageEnter
            // 
            this.tmrOnAfterPageEnter.Interval = 1;
            this.tmrOnAfterPageEnter.Tick += new System.EventHandler(this.OnAfterPageEnter);
            // 
            // picBanner
            // 
            this.picBanner.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.picBanner.Image = global::DuplicateRemover.Properties.Resources.FreeVersionBanner_784x80;
            this.picBanner.Location = new System.Drawing.Point(0, 392);
            this.picBanner.Name = "picBanner";
            this.picBanner.Size = new System.Drawing.Size(784, 80);
            this.picBanner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picBanner.TabIndex = 37;
            this.picBanner.TabStop = false;
            this.picBanner.Click += new System.EventHandler(this.picBanner_Click);
            // 
            // lblFolderSCSel
            // 
            this.lblFolderSCSel.AutoSize = true;
            this.lblFolderSCSel.Location = new System.Drawing.Point(26, 36);
            this.lblFolderSCSel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblFolderSCSel.Name = "lblFolderSCSel";
            this.lblFolderSCSel.Size = new System.Drawing.Size(303, 21);
            this.lblFolderSCSel.TabIndex = 34;
            this.lblFolderSCSel.Text = "Search for similar contacts for this contact:";
            this.lblFolderSCSel.Visible = false;
            // 
            // lblFolderSC
            // 
            this.lblFolderSC.AutoSize = true;
            this.lblFolderSC.Location = new System.Drawing.Point(26, 36);
            this.lblFolderSC.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblFolderSC.Name = "lblFolderSC";
            this.lblFolderSC.Size = new System.Drawing.Size(353, 21);
            this.lblFolderSC.TabIndex = 33;
            this.lblFolderSC.Text = "Search for similar contacts in the following folder:";
            this.lblFolderSC.Visible = false;
            // 
            // lang
            // 
            this.lang.BackColor = System.Drawing.Color.White;
            this.lang.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lang.Location = new System.Drawing.Point(265, 78);
            this.lang.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.lang.Name = "lang";
            this.lang.Size = new System.Drawing.Size(515, 131);
            this.lang.TabIndex = 27;
            this.lang.TextOffset = new System.Drawing.Point(0, 0);
            this.lang.UnparsedTexts = ((System.Collections.Generic.List<string>)(resources.GetObject("lang.UnparsedTexts")));
            this.lang.Visible = false;
            // 
            // ctlFolder
            // 
            this.ctlFolder.BackColor = System.Drawing.SystemColors.Window;
            this.ctlFolder.FolderFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ctlFolder.FolderPath = "Hello\\World";
            this.ctlFolder.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ctlFolder.ItemType = 2;
            this.ctlFolder.Location = new System.Drawing.Point(30, 69);
            this.ctlFolder.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.ctlFolder.Name = "ctlFolder";
            this.ctlFolder.Size = new System.Drawing.Size(728, 54);
            this.ctlFolder.TabIndex = 26;
            this.ctlFolder.TabStop = false;
            // 
            // lblProgress
            // 
            this.lblProgress.Location = new System.Drawing.Point(26, 184);
            this.lblProgress.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(732, 26);
            this.lblProgress.TabIndex = 17;
            this.lblProgress.Text = "<Progress>";
            // 
            // ctlProgress
            // 
            this.ctlProgress.Location = new System.Drawing.Point(26, 215);
            this.ctlProgress.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.ctlProgress.Name = "ctlProgress";
            this.ctlProgress.Size = new System.Drawing.Size(732, 31);
            this.ctlProgress.TabIndex = 15;
            // 
            // lblFolderJC
            // 
            this.lblFolderJC.AutoSize = true;
            this.lblFolderJC.Location = new System.Drawing.Point(26, 36);
            this.lblFolderJC.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblFolderJC.Name = "lblFolderJC";
            this.lblFolderJC.Size = new System.Drawing.Size(322, 21);
            this.lblFolderJC.TabIndex = 29;
            this.lblFolderJC.Text = "Cleanup junk contacts in the following folder:";
            this.lblFolderJC.Visible = false;
            // 
            // lblFolderMC
            // 
            this.lblFolderMC.AutoSize = true;
            this.lblFolderMC.Location = new System.Drawing.Point(26, 36);
            this.lblFolderMC.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblFolderMC.Name = "lblFolderMC";
            this.lblFolderMC.Size = new System.Drawing.Size(333, 21);
            this.lblFolderMC.TabIndex = 28;
            this.lblFolderMC.Text = "Merge conflicting items in the following folder:";
            this.lblFolderMC.Visible = false;
            // 
            // lblFolder
            // 
            this.lblFolder.AutoSize = true;
            this.lblFolder.Location = new System.Drawing.Point(26, 36);
            this.lblFolder.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblFolder.Name = "lblFolder";
            this.lblFolder.Size = new System.Drawing.Size(315, 21);
            this.lblFolder.TabIndex = 18;
            this.lblFolder.Text = "Search for duplicates in the following folder:";
            // 
            // lblNoteFV
            // 
            this.lblNoteFV.Location = new System.Drawing.Point(26, 271);
            this.lblNoteFV.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblNoteFV.Name = "lblNoteFV";
            this.lblNoteFV.Size = new System.Drawing.Size(732, 53);
            this.lblNoteFV.TabIndex = 19;
            this.lblNoteFV.Text = "All deleted and merged duplicates will be backed up to the Deleted Items folder.";
            // 
            // lblNoteFVFB
            // 
            this.lblNoteFVFB.Location = new System.Drawing.Point(26, 271);
            this.lblNoteFVFB.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblNoteFVFB.Name = "lblNoteFVFB";
            this.lblNoteFVFB.Size = new System.Drawing.Size(732, 53);
            this.lblNoteFVFB.TabIndex = 35;
            this.lblNoteFVFB.Text = "All the content of this folder will be backed up using Folder Backup. To restore " +
    "data just go to Folder Backup tab, click \"Restore\" and select backup copy.";
            this.lblNoteFVFB.Visible = false;
            // 
            // lblNoteFVJC
            // 
            this.lblNoteFVJC.Location = new System.Drawing.Point(26, 271);
            this.lblNoteFVJC.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblNoteFVJC.Name = "lblNoteFVJC";
            this.lblNoteFVJC.Size = new System.Drawing.Size(732, 53);
            this.lblNoteFVJC.TabIndex = 30;
            this.lblNoteFVJC.Text = "All deleted and edited junk contacts will be backed up to the Deleted Items folder" +
    ".";
            this.lblNoteFVJC.Visible = false;
            // 
            // CtlWizardPageProgress
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.picBanner);
            this.Controls.Add(this.lblFolderSCSel);
            this.Controls.Add(this.lblFolderSC);
            this.Controls.Add(this.lang);
            this.Controls.Add(this.ctlFolder);
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.ctlProgress);
            this.Controls.Add(this.lblFolderJC);
            this.Controls.Add(this.lblFolderMC);
            this.Controls.Add(this.lblFolder);
            this.Controls.Add(this.lblNoteFV);
            this.Controls.Add(this.lblNoteFVFB);
            this.Controls.Add(this.lblNoteFVJC);
            this.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "CtlWizardPageProgress";
            this.Size = new System.Drawing.Size(784, 472);
            this.Load += new System.EventHandler(this.CtlWizardPageProgress_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picBanner)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
