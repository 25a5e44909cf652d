/*
 * Shows a modal, localized message box with either an OK button or a Yes/No pair, a question or
 * info icon, and an optional "don't ask again" checkbox. Each static Show method builds the form
 * through the private constructor and shows it modally over the active window. Most of them first
 * check an options flag, and after a real answer they write the checkbox state back into that
 * flag. The constructor chooses visible controls and captions from a flag set. The Load handler
 * then grows the dialog by however much the auto-sized label outgrew its designed size, and moves
 * the buttons and checkbox by the same amount before centering the dialog.
 */
using System;
using System.Windows.Forms;

namespace DuplicateRemover
{
    internal partial class FormMsgbox : Form
    {
        #region Private consts

        private const string dbgMODULENAME = "FormMsgbox";

        #endregion

        #region Private areas

        /// <summary>
        /// Checkbox combines with exactly one button choice; the two button bits are tested
        /// together through _ButtonMask.
        /// </summary>
        [Flags]
        private enum EFormMsgboxControls
        {
            Checkbox = 1 << 0,
            YesNo = 1 << 1,
            OK = 1 << 2,
            _ButtonMask = YesNo | OK
        }

        private enum EFormMsgboxIcon
        {
            Question = 1 << 0,
            Info = 1 << 1
        }

        /// <summary>
        /// Designed label width, rescaled to DPI at the end of the constructor; Load treats it as
        /// the width the layout already fits.
        /// </summary>
        private int m_nLblMinWidth;
        /// <summary>
        /// Set when any custom button caption is given, because auto-sized buttons no longer match
        /// their designed positions and Load must recenter them.
        /// </summary>
        private bool m_bCenterButtons;
        /// <summary>
        /// Empty unless ShowSuggestedStageQuestion supplies a rectangle; Load centers on it when it
        /// is non-empty, otherwise on the parent.
        /// </summary>
        private System.Drawing.Rectangle m_rcParent { get; set; }
        private EFormMsgboxControls m_eControls;

        #endregion

        #region Public prperties

        /// <summary>
        /// Mirrors the checkbox; stays false when the checkbox is not part of this dialog.
        /// </summary>
        public bool DontAsk { get; private set; }

        #endregion

        #region Private Construction

        private bool chkDontAsk_Available { get { return ((this.m_eControls & EFormMsgboxControls.Checkbox) == EFormMsgboxControls.Checkbox); } }

        /// <summary>
        /// True only when the button bits equal YesNo exactly, so YesNo|OK makes both this and
        /// btnOK_Available false, and the constructor reaches its assert branch.
        /// </summary>
        private bool btnYesNo_Available { get { return ((this.m_eControls & EFormMsgboxControls._ButtonMask) == EFormMsgboxControls.YesNo); } }

        private bool btnOK_Available { get { return ((this.m_eControls & EFormMsgboxControls._ButtonMask) == EFormMsgboxControls.OK); } }

        /// <summary>
        /// The lid arguments are keys looked up in the form's language control, not display texts.
        /// </summary>
        private FormMsgbox(string lidMsg, string lidTitle, bool? pbDontAsk,
            EFormMsgboxControls eControls, EFormMsgboxIcon eIcon,
            string lidOK = null, string lidYes = null, string lidNo = null)
        {
            this.m_eControls = eControls;
            this.m_bCenterButtons = false;

            this.InitializeComponent();
            // Read before the label text changes and before scaling, so it is the unscaled
            // designer width.
            this.m_nLblMinWidth = this.lbl.Width;
            this.Text = "";
            this.lbl.Text = "";
            Globals.Lang.LocalizeForm(this);
            // Scaling does not touch the stored width, which is why it is multiplied by the same
            // factor at the end.
            this.Scale(WinApi.PrimaryDPIScaleFactor);

            // Without a title key the global title is used; a form-specific title has {PN}
            // replaced by the product name.
            this.Text = (string.IsNullOrEmpty(lidTitle) ? Globals.Lang["LID_TITLE"] : this.lang[lidTitle].Replace("{PN}", Globals.Lang["LID_PRODUCT_NAME"]));
            this.lbl.Text = (this.lang[lidMsg]);
            // With AutoSize, the label grows to fit its text, and Load measures that growth.
            this.lbl.AutoSize = true;

            // The passed value is used only when the checkbox is shown; a null value also yields
            // false.
            this.DontAsk = (this.chkDontAsk_Available && pbDontAsk.HasValue) ? pbDontAsk.Value : default(bool);
            this.chkDontAsk.Checked = this.DontAsk;
            this.chkDontAsk.Visible = this.chkDontAsk_Available;

            if (this.btnOK_Available)
            {
                this.btnOK.Visible = true;
                this.btnYes.Visible = false;
                this.btnNo.Visible = false;
                if (!string.IsNullOrEmpty(lidOK))
                {
                    this.btnOK.AutoSize = true;
                    // Two spaces of padding on each side keep the auto-sized button wider than its
                    // caption.
                    this.btnOK.Text = "  " + this.lang[lidOK] + "  ";
                    this.m_bCenterButtons = true;
                }
                this.chkDontAsk.Text = (this.lang["DontShowAgain"]);
            }
            else if (this.btnYesNo_Available)
            {
                this.btnOK.Visible = false;
                this.btnYes.Visible = true;
                this.btnNo.Visible = true;

                if (!string.IsNullOrEmpty(lidYes))
                {
                    this.btnYes.AutoSize = true;
                    this.btnYes.Text = "  " + this.lang[lidYes] + "  ";
                    this.m_bCenterButtons = true;
                }
                if (!string.IsNullOrEmpty(lidNo))
                {
                    this.btnNo.AutoSize = true;
                    this.btnNo.Text = "  " + this.lang[lidNo] + "  ";
                    this.m_bCenterButtons = true;
                }
            }
            else
                Globals.Log.Assert(false, dbgMODULENAME, "51");

            switch (eIcon)
            {
                case EFormMsgboxIcon.Question: this.picQuestion.Visible = true; break;
                case EFormMsgboxIcon.Info: this.picInfo.Visible = true; break;
                default: Globals.Log.Assert(false, dbgMODULENAME, "77"); break;
            }

            // Keeps the baseline width in the same scaled units as the label's measured width in
            // Load.
            this.m_nLblMinWidth = (int)(this.m_nLblMinWidth * WinApi.PrimaryDPIScaleFactor.Width);
        }

        #endregion

        #region Private Event handlers

        private void FormMsgbox_Load(object sender, EventArgs e)
        {
            // Accumulates how much the dialog must grow: width from the label, height from the
            // label and the checkbox.
            var dSizeDiff = new System.Drawing.Size(0, 0);
            if (this.lbl.Size.Width > this.m_nLblMinWidth)
            {
                dSizeDiff.Width = this.lbl.Size.Width - this.m_nLblMinWidth;
            }
            // A label no taller than the icon is centered beside it; for example, a 20-pixel label
            // next to a 48-pixel icon moves down 14. Both icons share the same size, so
            // picQuestion serves for either.
            if (this.lbl.Size.Height <= this.picQuestion.Height)
            {
                this.lbl.Top += (this.picQuestion.Height - this.lbl.Size.Height) / 2;
            }
            else
            {
                dSizeDiff.Height = this.lbl.Size.Height - this.picQuestion.Height;
            }
            // With no checkbox, its row is removed: with the designed height 25 and margins 5+5,
            // that is 35 pixels before scaling.
            if (!this.chkDontAsk_Available)
            {
                dSizeDiff.Height -= (this.chkDontAsk.Height + this.chkDontAsk.Margin.Vertical);
            }

            // A negative height alone does not resize; it only applies together with a positive
            // width or height.
            if ((dSizeDiff.Width > 0) || (dSizeDiff.Height > 0))
            {
                if (this.chkDontAsk_Available)
                {
                    this.chkDontAsk.Top += dSizeDiff.Height;
                }
                if (this.btnYesNo_Available)
                {
                    this.btnYes.Location += dSizeDiff;
                    this.btnNo.Location += dSizeDiff;
                }
                if (this.btnOK_Available)
                {
                    // Centers the OK button horizontally under the label and moves it down by the
                    // height growth.
                    this.btnOK.Location += new System.Drawing.Size((this.lbl.Left + (this.lbl.Size.Width - this.btnOK.Width) / 2 - this.btnOK.Left), dSizeDiff.Height);
                }
                this.ClientSize += dSizeDiff;
                // Shifts the window by half the growth so it expands around its old center.
                this.Location -= new System.Drawing.Size(dSizeDiff.Width / 2, dSizeDiff.Height / 2);
            }
            if (this.m_bCenterButtons)
            {
                if (this.btnOK_Available)
                {
                    this.btnOK.Left = (this.ClientSize.Width - this.btnOK.Width) / 2;
                }
                if (this.btnYesNo_Available)
                {
                    // The vertical margin sum serves as the horizontal gap. For example, with a
                    // 341-pixel client, 100-pixel buttons and a gap of 10, Yes lands at 65 and No
                    // at 175.
                    int nMargins = this.btnYes.Margin.Vertical;
                    int nNewLeft = (this.ClientSize.Width - ((this.btnYes.Width + nMargins + this.btnNo.Width))) / 2;
                    this.btnYes.Left = nNewLeft;
                    this.btnNo.Left = nNewLeft + this.btnYes.Width + nMargins;
                }
            }
            if (this.m_rcParent.IsEmpty)
            {
                this.CenterToParent();
            }
            else
            {
                WinApi.CenterOn(this.Handle, this.m_rcParent);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btnYes_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Yes;
        }

        private void btnNo_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.No;
        }

        private void chkDontAsk_CheckedChanged(object sender, EventArgs e)
        {
            this.DontAsk = this.chkDontAsk.Checked;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// When the option is off and the call is not forced, nothing is shown and Cancel is
        /// returned. The option is updated only on Yes or No, so closing the window leaves it
        /// unchanged.
        /// </summary>
        public static System.Windows.Forms.DialogResult ShowSkippedSimilarsQuestion(bool bForce = false)
        {
            if (!bForce && !Globals.Options.ShowSkippedSimilarsQuestion)
            {
                return System.Windows.Forms.DialogResult.Cancel;
            }

            var parent = WinApi.GetActiveWin32Window(true);
            var form = new FormMsgbox("SkippedSimilarsQuestion", null, !Globals.Options.ShowSkippedSimilarsQuestion, EFormMsgboxControls.Checkbox | EFormMsgboxControls.YesNo, EFormMsgboxIcon.Question);
            var ret = form.ShowDialog(parent);
            if ((ret == System.Windows.Forms.DialogResult.Yes) || (ret == System.Windows.Forms.DialogResult.No))
            {
                Globals.Options.ShowSkippedSimilarsQuestion = !form.DontAsk;
            }
            return ret;
        }

        public static System.Windows.Forms.DialogResult ShowEmptyContactsQuestion(bool bForce = false)
        {
            if (!bForce && !Globals.Options.ShowEmptyContactsQuestion)
            {
                return System.Windows.Forms.DialogResult.Cancel;
            }

            var parent = WinApi.GetActiveWin32Window(true);
            var form = new FormMsgbox("SkippedEmptiesQuestion", null, !Globals.Options.ShowEmptyContactsQuestion, EFormMsgboxControls.Checkbox | EFormMsgboxControls.YesNo, EFormMsgboxIcon.Question);
            var ret = form.ShowDialog(parent);
            if ((ret == System.Windows.Forms.DialogResult.Yes) || (ret == System.Windows.Forms.DialogResult.No))
            {
                Globals.Options.ShowEmptyContactsQuestion = !form.DontAsk;
            }
            return ret;
        }

        /// <summary>
        /// Info variant with an OK button; the option is updated only when OK is clicked.
        /// </summary>
        public static System.Windows.Forms.DialogResult ShowEditedJunksNote(bool bForce = false)
        {
            if (!bForce && !Globals.Options.ShowEditedJunksNote)
            {
                return System.Windows.Forms.DialogResult.Cancel;
            }

            var parent = WinApi.GetActiveWin32Window(true);
            var form = new FormMsgbox("EditedJunksNote", null, !Globals.Options.ShowEditedJunksNote, EFormMsgboxControls.Checkbox | EFormMsgboxControls.OK, EFormMsgboxIcon.Info);
            var ret = form.ShowDialog(parent);
            if (ret == System.Windows.Forms.DialogResult.OK)
            {
                Globals.Options.ShowEditedJunksNote = !form.DontAsk;
            }
            return ret;
        }

        /// <summary>
        /// Shows no checkbox and checks no option, and it uses custom title and button captions,
        /// which triggers button centering in Load.
        /// </summary>
        public static System.Windows.Forms.DialogResult ShowSuggestedStageQuestion(System.Drawing.Rectangle? prcParent = null, bool bForce = false)
        {
            var parent = WinApi.GetActiveWin32Window(true);
            var form = new FormMsgbox("SuggestedStageQuestion_label", "SuggestedStageQuestion_title", null, EFormMsgboxControls.YesNo, EFormMsgboxIcon.Question, null, "SuggestedStageQuestion_btnYes", "SuggestedStageQuestion_btnNo");
            if (prcParent.HasValue)
            {
                form.m_rcParent = prcParent.Value;
            }
            return form.ShowDialog(parent);
        }

        #endregion
    }
}
