/*
 * Merge loop over groups of similar contacts. LoadGroup shows fp.sc.oFoundSimilars. The list's
 * check and selection events write each contact's Selected flag and the group's OriginalIndex back
 * into that shared list. Merge and Skip pass their work to RunProgress, which runs it in a modal
 * progress dialog. AfterSearch then either loads the next group or ends the form through Finish or
 * Close. Every ending passes through FormClosing, which sets the skipped and show-finish flags.
 * FormClosed then reads those flags to choose between the finish page and _RunWizard_Done.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DuplicateRemover
{
    /// <summary>
    /// Shows one group of similar contacts found by Wizard.SC (fp.sc.oFoundSimilars) once the
    /// progress page has closed the wizard. The user ticks the contacts to merge and picks the
    /// original; Merge runs Wizard.SC.Kill, then, in SimilarContacts mode, Wizard.SC.SearchNext
    /// for the next group (Skip runs only the search). When no group is left, or the form is
    /// closed, a SimilarContacts run goes on to the finish page and a SimilarContactsSel run ends
    /// with Wizard._RunWizard_Done. A cancelled progress ends the run at once. Closing while a
    /// group is still shown counts as skipping it (fp.sc.bSkippedSimilars).
    /// </summary>
    internal class FormMergeSimilars : Form
    {
        private const string dbgMODULENAME = "FormMergeSimilars";

        private Label lblInfo;
        private SplitContainer splMain;
        private ListView lvContacts;
        private CtlPreviewContact ctlPreview;
        private FlowLayoutPanel pnlButtons;
        private Button btnClose;
        private Button btnSkip;
        private Button btnMerge;
        private Button btnOriginal;

        /// <summary>
        /// Created on first use by UpdateOriginal and disposed in FormClosed.
        /// </summary>
        private Font m_fntBold;
        /// <summary>
        /// True while LoadGroup fills the list, so check events neither force the original's tick
        /// nor write Selected back.
        /// </summary>
        private bool m_bLoading;
        /// <summary>
        /// Set in FormClosing; FormClosed reads it to choose between the finish page and ending the
        /// run.
        /// </summary>
        private bool m_bShowFinish;
        /// <summary>
        /// Set only by Finish. Any other way of closing marks the group as skipped.
        /// </summary>
        private bool m_bNoMoreGroups;

        public FormMergeSimilars(Rectangle rcWizard)
        {
            InitializeComponent();

            Globals.Lang.LocalizeForm(this);
            Text = Text.Replace("{PN}", Globals.Lang["LID_PRODUCT_NAME"]);
            Icon = Globals.Options.MainIcon(16, 16, true);
            lvContacts.Columns[0].Text = LangText("ColName");
            lvContacts.Columns[1].Text = LangText("ColMatch");
            lvContacts.Columns[2].Text = LangText("ColFilled");

            // The saved size is centred on the wizard the form replaces, else the wizard's own
            // rectangle is taken.
            Size sz = Globals.Options.FormMergeSimilarsSize;
            // A saved size below the minimum in either dimension is dropped. For example, 400x700
            // against a 520x360 minimum falls back to the wizard's size, with each side raised to
            // at least the minimum.
            if (sz.Width < MinimumSize.Width || sz.Height < MinimumSize.Height)
                sz = new Size(Math.Max(rcWizard.Width, MinimumSize.Width), Math.Max(rcWizard.Height, MinimumSize.Height));
            StartPosition = FormStartPosition.Manual;
            // Centres the form on the wizard. A wizard at X=100 and 800 wide, with a form 600
            // wide, gives X = 100 + (800-600)/2 = 200. A larger form gets a negative offset and
            // starts left of the wizard.
            Bounds = new Rectangle(rcWizard.X + (rcWizard.Width - sz.Width) / 2, rcWizard.Y + (rcWizard.Height - sz.Height) / 2, sz.Width, sz.Height);

            // A SimilarContactsSel run never searches for another group, so it has no Skip.
            btnSkip.Visible = Wizard.fp.nMode == EWizardMode.SimilarContacts;
        }

        #region InitializeComponent

        private void InitializeComponent()
        {
            lblInfo = new Label();
            splMain = new SplitContainer();
            lvContacts = new ListView();
            ctlPreview = new CtlPreviewContact();
            pnlButtons = new FlowLayoutPanel();
            btnClose = new Button();
            btnSkip = new Button();
            btnMerge = new Button();
            btnOriginal = new Button();

            SuspendLayout();

            lblInfo.Name = "lblInfo";
            lblInfo.Dock = DockStyle.Top;
            lblInfo.AutoSize = false;
            lblInfo.Height = 44;
            lblInfo.Padding = new Padding(8, 8, 8, 4);
            lblInfo.Text = "Tick the contacts to merge and choose the one the others are merged into.";

            lvContacts.Name = "lvContacts";
            lvContacts.Dock = DockStyle.Fill;
            lvContacts.View = View.Details;
            lvContacts.CheckBoxes = true;
            lvContacts.FullRowSelect = true;
            lvContacts.HideSelection = false;
            lvContacts.MultiSelect = false;
            lvContacts.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            lvContacts.Columns.Add("Contact", 180);
            lvContacts.Columns.Add("Match", 70);
            lvContacts.Columns.Add("Filled", 60, HorizontalAlignment.Right);
            lvContacts.ItemCheck += lvContacts_ItemCheck;
            lvContacts.ItemChecked += lvContacts_ItemChecked;
            lvContacts.SelectedIndexChanged += lvContacts_SelectedIndexChanged;

            ctlPreview.Name = "ctlPreview";
            ctlPreview.Dock = DockStyle.Fill;

            splMain.Name = "splMain";
            splMain.Dock = DockStyle.Fill;
            splMain.Panel1.Padding = new Padding(8, 0, 0, 0);
            splMain.Panel2.Padding = new Padding(0, 0, 8, 0);
            splMain.Panel1.Controls.Add(lvContacts);
            splMain.Panel2.Controls.Add(ctlPreview);

            pnlButtons.Name = "pnlButtons";
            pnlButtons.Dock = DockStyle.Bottom;
            pnlButtons.FlowDirection = FlowDirection.RightToLeft;
            pnlButtons.AutoSize = true;
            pnlButtons.Padding = new Padding(4, 6, 4, 6);

            InitButton(btnClose, "btnClose", "&Close", btnClose_Click);
            InitButton(btnSkip, "btnSkip", "&Skip", btnSkip_Click);
            InitButton(btnMerge, "btnMerge", "&Merge", btnMerge_Click);
            InitButton(btnOriginal, "btnOriginal", "Merge &into this", btnOriginal_Click);
            pnlButtons.Controls.AddRange(new Control[] { btnClose, btnSkip, btnMerge, btnOriginal });

            // Docking is laid out from the last control added, so the filling one comes first.
            Controls.Add(splMain);
            Controls.Add(pnlButtons);
            Controls.Add(lblInfo);

            Name = "FormMergeSimilars";
            Text = "{PN} - Merge Similar Contacts";
            Font = SystemFonts.MessageBoxFont;
            AutoScaleMode = AutoScaleMode.None;
            MinimumSize = WinApi.Scale(new Size(520, 360));
            ShowInTaskbar = true;
            AcceptButton = btnMerge;
            CancelButton = btnClose;
            Load += FormMergeSimilars_Load;
            FormClosing += FormMergeSimilars_FormClosing;
            FormClosed += FormMergeSimilars_FormClosed;

            ResumeLayout(false);
            PerformLayout();
        }

        private void InitButton(Button btn, string sName, string sText, EventHandler onClick)
        {
            btn.Name = sName;
            btn.Text = sText;
            btn.AutoSize = true;
            btn.MinimumSize = WinApi.Scale(new Size(88, 26));
            btn.UseVisualStyleBackColor = true;
            btn.Click += onClick;
        }

        #endregion InitializeComponent

        #region Form events

        private void FormMergeSimilars_Load(object sender, EventArgs e)
        {
            int nSplitter = Globals.Options.FormMergeSimilars_SplitterDistance;
            try
            {
                // The saved splitter is used only if it is positive and leaves room for Panel2's
                // minimum. Otherwise it is two fifths of the width, e.g. 280 for 700. An
                // out-of-range value throws, and the catch still lets the group load.
                splMain.SplitterDistance = nSplitter > 0 && nSplitter < splMain.Width - splMain.Panel2MinSize ? nSplitter : splMain.Width * 2 / 5;
            }
            catch (Exception ex)
            {
                Globals.Log.Error(dbgMODULENAME + ".Load", ex);
            }
            LoadGroup();
        }

        private void FormMergeSimilars_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!m_bNoMoreGroups)
                Wizard.fp.sc.bSkippedSimilars = true;
            // A cancelled progress or a SimilarContactsSel run leaves m_bShowFinish false, so
            // FormClosed ends the run.
            if (!Wizard.fp.Progress_bCancelling && Wizard.fp.nMode == EWizardMode.SimilarContacts)
                m_bShowFinish = true;
            try
            {
                // The size is saved only in the normal window state, so a maximized or minimized
                // size never becomes the stored size.
                if (WindowState == FormWindowState.Normal)
                    Globals.Options.FormMergeSimilarsSize = Size;
                Globals.Options.FormMergeSimilars_SplitterDistance = splMain.SplitterDistance;
            }
            catch (Exception ex)
            {
                Globals.Log.Error(dbgMODULENAME + ".FormClosing", ex);
            }
        }

        /// <summary>
        /// A SimilarContacts run that was not cancelled shows its results on the finish page,
        /// which ends the run when it closes. Any other run ends here.
        /// </summary>
        private void FormMergeSimilars_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (m_bShowFinish)
                {
                    // The search ends and its counts are taken before finish reads them.
                    Wizard.SC.SearchDone();
                    // KillDone runs before epmDone is set. The finish page opens over the form's
                    // bounds with an empty page stack.
                    Wizard.SC.KillDone();
                    Wizard.fp.Progress_nMode = EProgressMode.epmDone;
                    Globals.frmDummy.ShowFormWizard(EWizard.FormWizard, "finish", new Stack<string>(), new Rectangle(Location, Size), null, false);
                }
                else
                    Wizard._RunWizard_Done();
            }
            catch (Exception ex)
            {
                Globals.Log.Error(dbgMODULENAME + ".FormClosed", ex);
                // Even when the finish path throws, the run is still ended.
                Wizard._RunWizard_Done();
            }
            // Disposed after closing, when no row uses the bold font any more.
            if (m_fntBold != null)
                m_fntBold.Dispose();
        }

        #endregion Form events

        #region Group

        /// <summary>
        /// Fills the list from fp.sc.oFoundSimilars in its order; a tick is the contact's
        /// Selected flag, and the original is always ticked and shown in bold.
        /// </summary>
        private void LoadGroup()
        {
            PreviewContactList lst = Wizard.fp.sc.oFoundSimilars;
            m_bLoading = true;
            lvContacts.BeginUpdate();
            try
            {
                lvContacts.Items.Clear();
                for (int i = 0; i < lst.Count; i++)
                {
                    PreviewContact c = lst[i];
                    // The original is forced to Selected, so it always loads ticked.
                    if (i == lst.OriginalIndex)
                        c.Selected = true;
                    ListViewItem lvi = new ListViewItem(c.DisplayName);
                    // The Match text is filled in by UpdateOriginal. The empty subitem keeps
                    // Filled at column index 2.
                    lvi.SubItems.Add("");
                    lvi.SubItems.Add(c.FilledProps.ToString());
                    lvi.Tag = c;
                    lvi.Checked = c.Selected;
                    lvContacts.Items.Add(lvi);
                }
                UpdateOriginal();
                if (lvContacts.Items.Count > 0)
                    lvContacts.Items[0].Selected = true;
            }
            finally
            {
                lvContacts.EndUpdate();
                m_bLoading = false;
            }
            // Buttons are updated after loading, because ItemChecked ignores every tick made while
            // m_bLoading is set.
            UpdateButtons();
        }

        private void UpdateOriginal()
        {
            if (m_fntBold == null)
                m_fntBold = new Font(lvContacts.Font, FontStyle.Bold);
            int iOriginal = Wizard.fp.sc.oFoundSimilars.OriginalIndex;
            foreach (ListViewItem lvi in lvContacts.Items)
            {
                PreviewContact c = (PreviewContact)lvi.Tag;
                // A row's index equals its list index because rows are added in list order.
                bool bOriginal = lvi.Index == iOriginal;
                lvi.Font = bOriginal ? m_fntBold : lvContacts.Font;
                lvi.SubItems[1].Text = bOriginal ? LangText("Original") : LangText(c.SimilarType == ESimilarType.Strict ? "Strict" : "Similar");
            }
        }

        private void UpdateButtons()
        {
            int cChecked = lvContacts.CheckedItems.Count;
            // A merge needs at least two ticked contacts: the original and one more.
            btnMerge.Enabled = cChecked >= 2;
            // Merge into this is offered only for a single selected row that is not already the
            // original.
            btnOriginal.Enabled = lvContacts.SelectedIndices.Count == 1
                && lvContacts.SelectedIndices[0] != Wizard.fp.sc.oFoundSimilars.OriginalIndex;
        }

        private void lvContacts_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // The original is always merged into, so it cannot be unticked.
            if (!m_bLoading && e.Index == Wizard.fp.sc.oFoundSimilars.OriginalIndex)
                e.NewValue = CheckState.Checked;
        }

        private void lvContacts_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // During loading, Selected already comes from the list, so nothing is written back.
            if (m_bLoading)
                return;
            ((PreviewContact)e.Item.Tag).Selected = e.Item.Checked;
            UpdateButtons();
        }

        private void lvContacts_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With no row selected, the preview is cleared by passing null.
            ctlPreview.SetContact(lvContacts.SelectedItems.Count == 1 ? (PreviewContact)lvContacts.SelectedItems[0].Tag : null);
            UpdateButtons();
        }

        private void btnOriginal_Click(object sender, EventArgs e)
        {
            if (lvContacts.SelectedIndices.Count != 1)
                return;
            int i = lvContacts.SelectedIndices[0];
            // OriginalIndex is set before the tick, so the new original is ticked and then locked
            // by ItemCheck. The old original becomes free to untick.
            Wizard.fp.sc.oFoundSimilars.OriginalIndex = i;
            lvContacts.Items[i].Checked = true;
            UpdateOriginal();
            UpdateButtons();
        }

        #endregion Group

        #region Merge, Skip, Close

        private void btnMerge_Click(object sender, EventArgs e)
        {
            // Without the full licence SC.Kill merges nothing, so the limits are shown instead.
            if (!CForms.ShowBuyFullVersion(false))
                return;

            // Read once, before the dialog runs, and used both inside and after the work.
            bool bNext = Wizard.fp.nMode == EWizardMode.SimilarContacts;
            RunProgress(EProgressMode.epmProcessing, delegate (IWizardProgress progress)
            {
                Wizard.SC.Kill(progress);
                // In SimilarContactsSel mode, or after a cancel, the work ends with the merge.
                if (!bNext || Wizard.fp.Progress_bCancelling)
                    return;
                // The same dialog goes on with the search. Progress_Init restarts its progress for
                // the new phase.
                Wizard.fp.Progress_nMode = EProgressMode.epmSearching;
                progress.Progress_Init();
                SearchNext(progress);
            });
            // SimilarContactsSel has a single group, so the form finishes right after one merge.
            if (bNext)
                AfterSearch();
            else
                Finish();
        }

        private void btnSkip_Click(object sender, EventArgs e)
        {
            // The group is flagged as skipped before the search drops it.
            Wizard.fp.sc.bSkippedSimilars = true;
            RunProgress(EProgressMode.epmSearching, SearchNext);
            AfterSearch();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The shown group is dropped first: SearchNext returns early at the end of the search
        /// and would leave it in the list.
        /// </summary>
        private void SearchNext(IWizardProgress progress)
        {
            Wizard.fp.sc.oFoundSimilars.Clear();
            Wizard.SC.SearchNext(progress, true);
        }

        /// <summary>
        /// Shows the next group, or ends: cancelled runs close, an empty result finishes.
        /// </summary>
        private void AfterSearch()
        {
            if (Wizard.fp.Progress_bCancelling)
            {
                Close();
                return;
            }
            // A result with fewer than two contacts has nothing to merge, e.g. an empty list at
            // the end of the search, so the form finishes.
            if (Wizard.fp.sc.oFoundSimilars == null || Wizard.fp.sc.oFoundSimilars.Count < 2)
            {
                Finish();
                return;
            }
            LoadGroup();
        }

        private void Finish()
        {
            // Set before Close so that FormClosing does not mark the group as skipped.
            m_bNoMoreGroups = true;
            Close();
        }

        private delegate void ProgressWork(IWizardProgress progress);

        /// <summary>
        /// Runs the work in the modal progress dialog; the mode is set first because the dialog
        /// reads its caption from it.
        /// </summary>
        private void RunProgress(EProgressMode eMode, ProgressWork work)
        {
            Wizard.fp.Progress_nMode = eMode;
            FormCustomProgress frmProgress = new FormCustomProgress(this, -1);
            frmProgress.Run += delegate (object sender, EventArgs e)
            {
                try
                {
                    // Exceptions from the work are logged inside the dialog, so ShowDialog returns
                    // normally and AfterSearch decides from fp's state.
                    work((IWizardProgress)sender);
                }
                catch (Exception ex)
                {
                    Globals.Log.Error(dbgMODULENAME + ".RunProgress", ex);
                }
            };
            // The form is disabled while the dialog runs; finally re-enables it even if ShowDialog
            // throws.
            Enabled = false;
            try
            {
                frmProgress.ShowDialog(this);
            }
            finally
            {
                Enabled = true;
            }
        }

        #endregion Merge, Skip, Close

        private static string LangText(string sKey)
        {
            // Looks up "lang." plus the key under this form's module name, e.g. "lang.Original".
            return Globals.Lang.GetFormText(dbgMODULENAME, "lang." + sKey);
        }

        #region CtlPreviewContact

        /// <summary>
        /// Draws one contact with PreviewContactRender, with a scroll bar where the render
        /// reserves one and tooltips for cut-off fields.
        /// </summary>
        private class CtlPreviewContact : Control
        {
            private PreviewContactRender m_render = new PreviewContactRender();
            private PreviewContact m_c;
            /// <summary>
            /// The scroll bar's value counts text lines, not pixels.
            /// </summary>
            private VScrollBar m_vsb = new VScrollBar();
            private ToolTip m_tt = new ToolTip();
            /// <summary>
            /// The last tooltip text set, so SetToolTip runs only when the text changes.
            /// </summary>
            private string m_sTT = "";

            public CtlPreviewContact()
            {
                SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
                BackColor = SystemColors.Window;
                m_vsb.Visible = false;
                m_vsb.ValueChanged += delegate { Invalidate(); };
                Controls.Add(m_vsb);
            }

            public void SetContact(PreviewContact c)
            {
                m_c = c;
                // Each new contact starts at the top.
                m_vsb.Value = 0;
                Relayout();
                Invalidate();
            }

            /// <summary>
            /// The pixel offset is value times line height, e.g. 5 lines of 18 pixels give 90. It
            /// is 0 while the bar is hidden.
            /// </summary>
            private int ViewOffsetY { get { return m_vsb.Visible ? m_vsb.Value * m_render.TextLineHeight : 0; } }

            private void Relayout()
            {
                // Skipped while the control has no area; OnResize lays it out again later.
                if (ClientSize.Width <= 0 || ClientSize.Height <= 0)
                    return;
                // The render is measured with a temporary Graphics, which is disposed after Init.
                using (Graphics g = CreateGraphics())
                {
                    m_render.Init(g, ClientSize, Font, ForeColor, SystemColors.GrayText, m_c, true, false, Globals.Options.DebugButton);
                }
                Rectangle rcVScroll = new Rectangle();
                int nAllLines = 0, nVisibleLines = 0;
                if (m_c != null && m_render.GetVScrollParams(ref rcVScroll, ref nAllLines, ref nVisibleLines))
                {
                    m_vsb.Bounds = rcVScroll;
                    m_vsb.LargeChange = Math.Max(1, nVisibleLines);
                    // Maximum is all lines minus one and LargeChange is the visible lines. With 30
                    // lines and 10 visible, the bar reaches at most value 20.
                    m_vsb.Maximum = Math.Max(0, nAllLines - 1);
                    m_vsb.Visible = true;
                }
                else
                    m_vsb.Visible = false;
            }

            protected override void OnResize(EventArgs e)
            {
                base.OnResize(e);
                Relayout();
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                m_render.Draw(e.Graphics, ViewOffsetY, true);
            }

            protected override void OnMouseWheel(MouseEventArgs e)
            {
                base.OnMouseWheel(e);
                if (!m_vsb.Visible)
                    return;
                // Each wheel event moves three lines; a positive delta scrolls up.
                int n = m_vsb.Value - Math.Sign(e.Delta) * 3;
                // Clamped to Maximum - LargeChange + 1, the same top limit the bar itself allows
                // (20 in the 30/10 case).
                m_vsb.Value = Math.Max(m_vsb.Minimum, Math.Min(n, m_vsb.Maximum - m_vsb.LargeChange + 1));
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                string sTT;
                Rectangle rcTT;
                // The hit test uses the same offset as painting, so tooltips match the scrolled
                // view.
                m_render.GetToolTip(e.Location, out sTT, out rcTT, ViewOffsetY);
                if (sTT != m_sTT)
                {
                    m_sTT = sTT;
                    m_tt.SetToolTip(this, sTT);
                }
            }

            protected override void Dispose(bool disposing)
            {
                // The ToolTip is not a child control, so it is disposed here; the scroll bar is
                // disposed with Controls.
                if (disposing)
                    m_tt.Dispose();
                base.Dispose(disposing);
            }
        }

        #endregion CtlPreviewContact
    }
}
