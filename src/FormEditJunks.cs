/*
 * Shows a resizable wizard dialog around a grid of junk contacts (lvJunks), where the user can
 * check or edit entries with undo/redo, and saves the changes when Next is pressed or when the
 * user agrees on close. Wizard button clicks go through OnWizardButtonClick, and Next leads to
 * OnOK. OnOK calls ApplyAndSaveDirty and closes only if m_bSaveFailed stays false. Any other close
 * passes through OnWizardClosing into OnCancel, which commits an open cell edit and asks whether
 * to save. Edited entries are saved inside a modal progress dialog whose Run handler reads
 * m_lstJunksToSave and reports failure through the shared m_bSaveFailed flag.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace DuplicateRemover
{
    internal class FormEditJunks : CtlWizardBase
    {
        #region Members

        private const string MODULENAME = "FormEditJunks";
        public Boolean CloseWizard { get; set; }
        /// <summary>
        /// Stays true until OnOK has saved. While it is true, every close is routed through
        /// OnCancel's save prompt. OnOK clears it so the Close it calls skips the prompt.
        /// </summary>
        private Boolean m_bClosingMsgbox = true;
        private readonly ToolTip ttUndo = new ToolTip();
        private readonly ToolTip ttRedo = new ToolTip();
        /// <summary>
        /// Each flag is set on the first MouseMove of a hover and cleared on MouseLeave, so
        /// SetToolTip runs once per hover instead of on every mouse move.
        /// </summary>
        private Boolean ttUndo_enabled = false;
        private Boolean ttRedo_enabled = false;

        /// <summary>
        /// Turning off ControlStyles.Selectable keeps these buttons from taking focus when clicked,
        /// so keyboard focus stays in the grid.
        /// </summary>
        private class ButtonNF : Button
        {
            public ButtonNF()
            {
                SetStyle(ControlStyles.Selectable, false);
            }
        }
        private Boolean m_ctlBackupFolder_Visible = true;
        private Boolean ctlBackupFolder_Visible
        {
            get
            {
                return m_ctlBackupFolder_Visible;
            }
            set
            {
                // When showing, the grid is shrunk first and the checkbox appears afterwards. When
                // hiding, the checkbox goes first and the grid then grows into the freed space.
                // panContent_Resize reads this property to choose the gap below the grid.
                if (m_ctlBackupFolder_Visible==value) return;
                m_ctlBackupFolder_Visible = value;
                if (value)
                {
                    panContent_Resize(this,new EventArgs());
                    ctlBackupFolder.Visible = true;
                }
                else
                {
                    ctlBackupFolder.Visible = false;
                    panContent_Resize(this, new EventArgs());
                }
            }
        }
        #endregion
        public FormEditJunks(List<JunkContact> lstJunks, Boolean bReadOnly)
        {
            CloseWizard = false;
            // This static flag is set before InitializeComponent constructs the grid, so its value
            // is already in place when CtlEditJunks is created.
            CtlEditJunks._bReadOnly_ = bReadOnly;
            InitializeComponent();
            // Hidden here, after InitializeComponent, because the setter calls panContent_Resize,
            // which touches ctlBackupFolder and lvJunks.
            ctlBackupFolder_Visible = false;

            // undo redo
            btnUndo.Visible = !bReadOnly;
            btnUndo.Enabled = false;
            btnRedo.Visible = !bReadOnly;
            btnRedo.Enabled = false;
            if (Globals.IsDebug)
            {
                btnUndo.Enabled = true;
                btnRedo.Enabled = true;
            }
            lblTop.Text = "";
            // The Activate button shows only while Globals.Lib.GetRest(false) returns nonzero. The
            // same test is repeated after Activate is clicked.
            GetWizardButton(EWizardButton.wbActivate).Visible = Globals.Lib.GetRest(false) != 0;
            GetWizardButton(EWizardButton.wbBackClassic).Text = "";
            GetWizardButton(EWizardButton.wbBackClassic).Visible = false;
            GetWizardButton(EWizardButton.wbBackVista).Visible = false;
            GetWizardButton(EWizardButton.wbDebug).Text = "";
            GetWizardButton(EWizardButton.wbDebug).Visible = false;
            GetWizardButton(EWizardButton.wbNext).Text = "";
            Globals.Lang.LocalizeForm(this);

            // The caption key depends on which wizard is running, and {PN} is replaced with the
            // localized product name.
            Text = lang[Wizard.fp.eWizard == EWizard.FormWizard ? "FormCaption1" : "FormCaption2"].Replace("{PN}", Globals.Lang["LID_PRODUCT_NAME"]);
            lblTop.Text = lang[!bReadOnly ? "lblTop" : "lblTopRO"];

            GetWizardButton(EWizardButton.wbNext).Text = lang["btnNext"];
            GetWizardButton(EWizardButton.wbDebug).Text = "Debug1";
            GetWizardButton(EWizardButton.wbDebug).Visible = !bReadOnly && Globals.Options.DebugButton;

            // Runs after button visibility is settled, because UpdateLayout places undo/redo after
            // the last visible left-hand wizard button.
            UpdateLayout();
            UpdateTheme();
            if (Environment.OSVersion.Version.Major >= 6)
            {
                StartPosition = FormStartPosition.CenterScreen;
            }
            ScaleWizard();
 
            // Init runs after layout and scaling. It sets the auto-fill mode to OnChangeCommitted,
            // replacing the OnChange value set by the designer.
            lvJunks.Init(lstJunks, lang, CtlEditJunks.EAutoFillRowMode.OnChangeCommitted);
            lvJunks.Focus();

            #region undo redo

            // Called directly so the undo/redo buttons match the grid's state right after Init.
            lvJunks_UndoRedoUpdated(lvJunks,new EventArgs());

            #endregion

            // The saved size is applied only if both dimensions reach MinimumSize (800x600). For
            // example, a saved 1000x500 is ignored because 500 is below 600.
            if (Globals.Options.FormEditJunksHeight >= this.MinimumSize.Height)
            {
                if (Globals.Options.FormEditJunksWidth >= this.MinimumSize.Width)
                {
                    this.Size = new Size(Globals.Options.FormEditJunksWidth, Globals.Options.FormEditJunksHeight);
                }
            }
        }
        private void FormEditJunks_Load(object sender, EventArgs e)
        {
            UpdateLayout();
        }
        private void FormEditJunks_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The size is stored unless it equals MaximumSize. Column widths are stored on every
            // close.
            if (this.Size != this.MaximumSize)
            {
                Globals.Options.FormEditJunksHeight = this.Height;
                Globals.Options.FormEditJunksWidth = this.Width;
            }
            lvJunks.SaveColumnsWidths();
        }
        protected override Control GetLastLeftControl(Boolean bVisible)
        {
            Control control = base.GetLastLeftControl(bVisible);
            // btnRedo is null until InitializeComponent has run, so before that only the base
            // result is returned.
            if (btnRedo != null)
                return GetFirstControl(bVisible, btnRedo, btnUndo, control);
            return control;
        }

        /// <summary>
        /// Form width at the previous resize, used to tell growing from shrinking.
        /// </summary>
        private int m_nPrevWidth = 0;

        private void panContent_Resize(object sender, EventArgs e)
        {
            // Gap below the grid: 29 px with the backup checkbox, 12 px without. Example:
            // panContent 784x472 with the grid at (13,41) and no checkbox gives a grid of 758 x
            // (472-41-12) = 758x419.
            int heightUnderLv = ctlBackupFolder_Visible ? 29 : 12;
            lblTop.Width = panContent.Width - 2 * lblTop.Left;
            var size = new Size(panContent.Width - 2 * lvJunks.Left, panContent.Height - lvJunks.Top - heightUnderLv);
            // When the form grows or keeps its width, the grid is resized before its columns
            // re-fit. When it shrinks, the columns are fitted to the new width before the grid
            // gets smaller.
            if (m_nPrevWidth <= Width)
            {
                lvJunks.Size = size;
                lvJunks.OnResize();
            }
            else
            {
                lvJunks.OnResize(size.Width);
                lvJunks.Size = size;
            }
            if (ctlBackupFolder_Visible)
            {
                // Centres the checkbox in the gap. Example: a grid height of 402 and a checkbox
                // height of 21 give 41+402+(29-21)/2+1 = 448.
                ctlBackupFolder.Top = lvJunks.Top+size.Height+(heightUnderLv-ctlBackupFolder.Height)/2+1;
            }
            m_nPrevWidth = Width;
        }

        public override void UpdateLayout()
        {
            base.UpdateLayout();
            #region undo redo layout

            if (btnUndo != null && btnRedo != null)
            {
                // Anchors on the rightmost left-side button: Debug if visible, otherwise Activate,
                // otherwise Help.
                ButtonBase btnMaintainLeft = GetWizardButton(EWizardButton.wbDebug);
                if (!btnMaintainLeft.Visible)
                {
                    btnMaintainLeft = GetWizardButton(EWizardButton.wbActivate);
                    if (!btnMaintainLeft.Visible)
                    {
                        btnMaintainLeft = GetWizardButton(EWizardButton.wbHelp);
                    }
                }

                // Example: an anchor at Left 100, Width 80, Margin.Right 3, with undo/redo margins
                // of 3, puts undo at 186 and redo at 186+3+41+3 = 233.
                int nLeft = btnMaintainLeft.Left + btnMaintainLeft.Width + btnMaintainLeft.Margin.Right;
                nLeft += btnUndo.Margin.Left;
                btnUndo.Left = nLeft;
                nLeft = nLeft + btnUndo.Margin.Right + btnUndo.Width;
                nLeft += btnRedo.Margin.Left;
                btnRedo.Left = nLeft;
                nLeft = nLeft + btnRedo.Margin.Right + btnRedo.Width;

            }

            #endregion
        }

        protected override void OnWizardButtonClick(EWizardButton nBtn)
        {
            // Any exception is logged with the button name and swallowed, so the dialog stays
            // open.
            try
            {
                switch (nBtn)
                {
                    case EWizardButton.wbCancel:
                        {
                            Close();
                            break;
                        }
                    case EWizardButton.wbDebug:
                        {
                            // The menu state is refreshed from the grid each time the menu opens.
                            // Auto Fill is disabled while a cell is being edited, and the menu
                            // appears at the cursor.
                            mnuDebugAutoFill.Enabled = !lvJunks.IsEditing();
                            mnuDebugAutoFillRowOnChange.Checked = lvJunks.AutoFillRowMode == CtlEditJunks.EAutoFillRowMode.OnChange;
                            mnuDebugAutoFillRowOnLeave.Checked = lvJunks.AutoFillRowMode == CtlEditJunks.EAutoFillRowMode.OnLeaveCell;
                            mnuDebugAutoFillRowOnChangeCommitted.Checked = lvJunks.AutoFillRowMode == CtlEditJunks.EAutoFillRowMode.OnChangeCommitted;
                            mnuDebugBackupFolder.Visible = false;
                            mnuDebug.Show(WinApi.GetCursorPos());
                            break;
                        }
                    case EWizardButton.wbHelp:
                        {
                            Globals.Lib.ShowContextHelp("Clean_up_Junk_Contacts_with_Duplicate_Remover.htm");
                            break;
                        }
                    case EWizardButton.wbNext:
                        {
                            OnOK();
                            break;
                        }
                    case EWizardButton.wbActivate:
                        {
                            Globals.Lib.Activate();
                            // Visibility is re-checked after activation and the layout is rerun,
                            // since undo/redo follow the last visible left button.
                            GetWizardButton(EWizardButton.wbActivate).Visible = Globals.Lib.GetRest(false) != 0;
                            UpdateLayout();
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error(MODULENAME + ".OnWizardButtonClick", ex, nBtn.ToString());
            }
        }

        protected override void OnWizardClosing(object sender, FormClosingEventArgs e)
        {
            // Used for every close other than a successful OnOK. OnCancel may set e.Cancel to keep
            // the form open.
            if (m_bClosingMsgbox)
            {
                OnCancel(e);
                return;
            }
        }
        #region actions - save...

        #region OnOK/OnCancel/ApplyAndSaveDirty

        private void OnOK()
        {
            ApplyAndSaveDirty();
            // A failed save leaves the form open, with m_bClosingMsgbox still true.
            if (m_bSaveFailed) return;
            m_bClosingMsgbox = false;
            Close();
        }

        private void OnCancel(FormClosingEventArgs e)
        {
            if (lvJunks.IsEditing())
            {
                // Commits the open cell first, so HasAnyChanges below counts that edit.
                lvJunks.EndEdit(); // commit
            }
            if (lvJunks.HasAnyChanges())
            {
                // Yes (default branch) saves and closes, No closes without saving, and Cancel
                // keeps the form open. A failed save also cancels the close.
                switch (MessageBox.Show(Globals.Lang["LID_SAVE_DIRTY_JUNKS"], Globals.Lang["LID_TITLE"],MessageBoxButtons.YesNoCancel))
                {
                    case DialogResult.No:
                        break;
                    case DialogResult.Cancel:
                        e.Cancel = true;
                        break;
                    default:
                        ApplyAndSaveDirty();
                        if (m_bSaveFailed) e.Cancel = true;
                        break;
                }
            }

            if (!e.Cancel)
            {
                // When the close proceeds, the active wizard form is brought back to the front, if
                // there is one.
                Form wizardForm = Wizard.GetActiveWizardForm();
                if (wizardForm != null)
                {
                    WinApi.SetActiveWindow(wizardForm.Handle);
                }
            }
        }

        private void ApplyAndSaveDirty()
        {
            // Next is disabled during the save so it cannot be pressed again. The finally block
            // always turns it back on, even after an exception.
            GetWizardButton(EWizardButton.wbNext).Enabled = false;
            m_bSaveFailed = false;
            try
            {
                // Check-only changes are applied without the progress dialog. Edited changes are
                // written through SaveDirty only when GetRest(false) returns 0. When it is
                // nonzero, ShowBuyFullVersion is shown and ApplyChanges receives false instead.
                Boolean bCheckedContactsOnly = lvJunks.HasCheckedChanges();
                Boolean bEditedContactsOnly = lvJunks.HasEditedChanges();
                List<JunkContact> junksToSave = null;
                if (bEditedContactsOnly && Globals.Lib.GetRest(false) != 0)
                {
                    CForms.ShowBuyFullVersion(false);
                }
                if (bCheckedContactsOnly || bEditedContactsOnly)
                {
                    junksToSave = lvJunks.ApplyChanges(Globals.Lib.GetRest(false) == 0);
                }
                if (bEditedContactsOnly && Globals.Lib.GetRest(false) == 0)
                {
                    Globals.Log.Assert(!lvJunks.ReadOnly && junksToSave != null, "FormEditJunks.ApplyAndSaveDirty", "254");
                    FormMsgbox.ShowEditedJunksNote(false);

                    // These fields pass the list and the dialog to m_frmSaveProgress_OnRun. The
                    // handler is attached before ShowDialog, and the dialog reference is cleared
                    // once it closes.
                    m_lstJunksToSave = junksToSave;
                    m_frmSaveProgress = new FormCustomProgress(this, -1);
                    m_frmSaveProgress.Run += m_frmSaveProgress_OnRun;
                    m_frmSaveProgress.ShowDialog(this);
                    m_frmSaveProgress = null;
                }
            }
            catch (Exception ex)
            {
                //don't close, please
                m_bSaveFailed = true;
                Globals.Log.Error(MODULENAME + ".ApplyAndSaveDirty", ex);
            }
            finally
            {
                GetWizardButton(EWizardButton.wbNext).Enabled = true;
            }
        }

        private List<JunkContact> m_lstJunksToSave;
        private FormCustomProgress m_frmSaveProgress;
        private Boolean m_bSaveFailed = false;

        /// <summary>
        /// Exceptions are caught here and never reach ApplyAndSaveDirty's catch, so failure travels
        /// only through m_bSaveFailed, which OnOK and OnCancel read afterwards.
        /// </summary>
        private void m_frmSaveProgress_OnRun(object sender, EventArgs e)
        {
            try
            {
                Wizard.JC.SaveDirty(m_frmSaveProgress, m_lstJunksToSave);
            }
            catch (Exception ex)
            {
                m_bSaveFailed = true;
                Globals.Log.Error(MODULENAME+"."+System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #endregion actions - save...

        #region menu...
        private void mnuDebugShowFilter_Click(object sender, EventArgs e)
        {
            string sDump = lvJunks.dbgFilter();
            // A null or empty dump is shown as "<empty>".
            MessageBox.Show(String.IsNullOrEmpty(sDump) ? "<empty>" : sDump);
        }

        private void mnuDebugAutoFill_Click(object sender, EventArgs e)
        {
            lvJunks.AutoFill();
        }
        /// <summary>
        /// The checkmarks for the three mode items are not updated here. They are re-read from
        /// lvJunks.AutoFillRowMode each time the Debug menu opens.
        /// </summary>
        private void mnuAutoFillEditInstant_Click(object sender, EventArgs e)
        {
            lvJunks.AutoFillRowMode = CtlEditJunks.EAutoFillRowMode.OnChange;
        }
        private void mnuAutoFillEditOnLeave_Click(object sender, EventArgs e)
        {
            lvJunks.AutoFillRowMode = CtlEditJunks.EAutoFillRowMode.OnLeaveCell;
        }
        private void mnuDebugAutoFillRowOnChangeCommitted_Click(object sender, EventArgs e)
        {
            lvJunks.AutoFillRowMode = CtlEditJunks.EAutoFillRowMode.OnChangeCommitted;
        }
        #endregion

        #region undo redo

        private void btnUndo_Click(object sender, EventArgs e)
        {
            // Select puts focus on the grid before the undo step; the same pattern is used for
            // redo.
            lvJunks.Select();
            lvJunks.Undo();
        }

        private void btnRedo_Click(object sender, EventArgs e)
        {
            lvJunks.Select();
            lvJunks.Redo();
        }

        /// <summary>
        /// Bound to lvJunks.UndoRedoUpdated, so button availability follows the grid's undo and
        /// redo stacks.
        /// </summary>
        private void lvJunks_UndoRedoUpdated(object sender, EventArgs e)
        {
            btnUndo.Enabled = lvJunks.CanUndo();
            btnRedo.Enabled = lvJunks.CanRedo();
        }

        private void btnUndo_MouseMove(object sender, MouseEventArgs e)
        {
            if (ttUndo_enabled) return;
            ttUndo_enabled = true;
            ttUndo.SetToolTip(btnUndo, lang["ttUndo"]);
        }

        /// <summary>
        /// Clearing both the text and the flag lets the next hover set the tooltip again.
        /// </summary>
        private void btnUndo_MouseLeave(object sender, EventArgs e)
        {
            ttUndo_enabled = false;
            ttUndo.SetToolTip(btnUndo, "");
        }

        private void btnRedo_MouseMove(object sender, MouseEventArgs e)
        {
            if (ttRedo_enabled) return;
            ttRedo_enabled = true;
            ttRedo.SetToolTip(btnRedo, lang["ttRedo"]);
        }

        private void btnRedo_MouseLeave(object sender, EventArgs e)
        {
            ttRedo_enabled = false;
            ttRedo.SetToolTip(btnRedo, "");
        }
        /// <summary>
        /// Ctrl+Z and Ctrl+Y are caught at form level and sent to the same handlers as the buttons.
        /// Returning true marks the key as handled, and all other keys go to the base class.
        /// </summary>
        protected override Boolean ProcessDialogKey(Keys key)
        {
            if (key == (Keys.Z | Keys.Control))
            {
                btnUndo_Click(lvJunks, new EventArgs());
                return true;
            }
            if (key == (Keys.Y | Keys.Control))
            {
                btnRedo_Click(lvJunks, new EventArgs());
                return true;
            }
            return base.ProcessDialogKey(key);
        }
        #endregion undo redo

        #region END (*.cs)
        private void mnuDebugBackupFolder_Click(object sender, EventArgs e)
        {
        }
        #endregion

        #region Designer

        private IContainer components;
        /// <summary>
        /// A hidden control, indexed by key, that supplies localized strings such as
        /// lang["btnNext"].
        /// </summary>
        private CLangControl lang;
        private Label lblTop;
        private CtlEditJunks lvJunks;
        private ContextMenuStrip mnuDebug;
        private ToolStripMenuItem mnuDebugShowFilter;
        private ToolStripMenuItem mnuDebugAutoFill;
        private ToolStripMenuItem mnuDebugAutoFillRowMode;
        private ToolStripMenuItem mnuDebugAutoFillRowOnChange;
        private ToolStripMenuItem mnuDebugAutoFillRowOnLeave;
        private ButtonNF btnUndo;
        private ButtonNF btnRedo;
        private ToolStripMenuItem mnuDebugAutoFillRowOnChangeCommitted;
        private CheckBoxFB ctlBackupFolder;
        private ToolStripMenuItem mnuDebugBackupFolder;

        /// <summary>
        /// components owns the Debug context menu, so disposing it also releases mnuDebug.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the child controls into the base class's panContent and panBottom and wires the
        /// resize, undo/redo, menu and closing events. The constructor later replaces the
        /// designer's caption and label texts with localized ones.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(FormEditJunks));
            lang = new CLangControl();
            lblTop = new Label();
            lvJunks = new CtlEditJunks();
            mnuDebug = new ContextMenuStrip(components);
            mnuDebugShowFilter = new ToolStripMenuItem();
            mnuDebugAutoFill = new ToolStripMenuItem();
            mnuDebugAutoFillRowMode = new ToolStripMenuItem();
            mnuDebugAutoFillRowOnChange = new ToolStripMenuItem();
            mnuDebugAutoFillRowOnLeave = new ToolStripMenuItem();
            mnuDebugAutoFillRowOnChangeCommitted = new ToolStripMenuItem();
            mnuDebugBackupFolder = new ToolStripMenuItem();
            btnUndo = new ButtonNF();
            btnRedo = new ButtonNF();
            ctlBackupFolder = new CheckBoxFB();
            panContent.SuspendLayout();
            panBottom.SuspendLayout();
            mnuDebug.SuspendLayout();
            SuspendLayout();
            // 
            // panContent
            // 
            panContent.Controls.Add(ctlBackupFolder);
            panContent.Controls.Add(lang);
            panContent.Controls.Add(lblTop);
            panContent.Controls.Add(lvJunks);
            panContent.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            panContent.Size = new Size(784, 472);
            panContent.Resize += panContent_Resize;
            // 
            // panBottom
            // 
            panBottom.Controls.Add(btnUndo);
            panBottom.Controls.Add(btnRedo);
            panBottom.Location = new Point(0, 506);
            panBottom.Size = new Size(784, 55);
            panBottom.Controls.SetChildIndex(btnRedo, 0);
            panBottom.Controls.SetChildIndex(btnUndo, 0);
            // 
            // ctlBorder
            // 
            ctlBorder.Location = new Point(0, 504);
            ctlBorder.Size = new Size(784, 2);
            // 
            // lang
            // 
            lang.BackColor = Color.White;
            lang.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            lang.Location = new Point(40, 51);
            lang.Name = "lang";
            lang.Size = new Size(518, 278);
            lang.TabIndex = 1;
            lang.TextOffset = new Point(0, 0);
            lang.UnparsedTexts = ((List<string>)(resources.GetObject("lang.UnparsedTexts")));
            lang.Visible = false;
            // 
            // lblTop
            // 
            lblTop.AutoEllipsis = true;
            lblTop.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            lblTop.ForeColor = SystemColors.ControlText;
            lblTop.Location = new Point(13, 10);
            lblTop.Margin = new Padding(3, 0, 3, 7);
            lblTop.Name = "lblTop";
            lblTop.Size = new Size(578, 21);
            lblTop.TabIndex = 0;
            lblTop.Text = "Edit contacts details. Edited contacts will be unchecked and excluded from cleanup.";
            lblTop.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lvJunks
            // 
            lvJunks.AutoFillRowMode = CtlEditJunks.EAutoFillRowMode.OnChange;
            lvJunks.Font = new Font("Segoe UI", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            lvJunks.Location = new Point(13, 41);
            lvJunks.Name = "lvJunks";
            lvJunks.Size = new Size(767, 309);
            lvJunks.TabIndex = 1;
            lvJunks.UseCompatibleStateImageBehavior = false;
            lvJunks.UndoRedoUpdated += lvJunks_UndoRedoUpdated;
            // 
            // mnuDebug
            // 
            mnuDebug.Items.AddRange(new ToolStripItem[]
                                        {
                                            mnuDebugShowFilter,
                                            mnuDebugAutoFill,
                                            mnuDebugAutoFillRowMode,
                                            mnuDebugBackupFolder
                                        });
            mnuDebug.Name = "mnuDebug";
            mnuDebug.Size = new Size(179, 92);
            // 
            // mnuDebugShowFilter
            // 
            mnuDebugShowFilter.Name = "mnuDebugShowFilter";
            mnuDebugShowFilter.Size = new Size(178, 22);
            mnuDebugShowFilter.Text = "Show Filter";
            mnuDebugShowFilter.Click += mnuDebugShowFilter_Click;
            // 
            // mnuDebugAutoFill
            // 
            mnuDebugAutoFill.Name = "mnuDebugAutoFill";
            mnuDebugAutoFill.Size = new Size(178, 22);
            mnuDebugAutoFill.Text = "Auto Fill";
            mnuDebugAutoFill.Click += mnuDebugAutoFill_Click;
            // 
            // mnuDebugAutoFillRowMode
            // 
            mnuDebugAutoFillRowMode.DropDownItems.AddRange(new ToolStripItem[]
                                                               {
                                                                   mnuDebugAutoFillRowOnChange,
                                                                   mnuDebugAutoFillRowOnLeave,
                                                                   mnuDebugAutoFillRowOnChangeCommitted
                                                               });
            mnuDebugAutoFillRowMode.Name = "mnuDebugAutoFillRowMode";
            mnuDebugAutoFillRowMode.Size = new Size(178, 22);
            mnuDebugAutoFillRowMode.Text = "Auto Fill Row Mode";
            // 
            // mnuDebugAutoFillRowOnChange
            // 
            mnuDebugAutoFillRowOnChange.Name = "mnuDebugAutoFillRowOnChange";
            mnuDebugAutoFillRowOnChange.Size = new Size(192, 22);
            mnuDebugAutoFillRowOnChange.Text = "OnChangeCell";
            mnuDebugAutoFillRowOnChange.Click += mnuAutoFillEditInstant_Click;
            // 
            // mnuDebugAutoFillRowOnLeave
            // 
            mnuDebugAutoFillRowOnLeave.Name = "mnuDebugAutoFillRowOnLeave";
            mnuDebugAutoFillRowOnLeave.Size = new Size(192, 22);
            mnuDebugAutoFillRowOnLeave.Text = "OnLeaveCell";
            mnuDebugAutoFillRowOnLeave.Click += mnuAutoFillEditOnLeave_Click;
            // 
            // mnuDebugAutoFillRowOnChangeCommitted
            // 
            mnuDebugAutoFillRowOnChangeCommitted.Name = "mnuDebugAutoFillRowOnChangeCommitted";
            mnuDebugAutoFillRowOnChangeCommitted.Size = new Size(192, 22);
            mnuDebugAutoFillRowOnChangeCommitted.Text = "OnChangeCommitted";
            mnuDebugAutoFillRowOnChangeCommitted.Click += mnuDebugAutoFillRowOnChangeCommitted_Click;
            // 
            // mnuDebugBackupFolder
            // 
            mnuDebugBackupFolder.Name = "mnuDebugBackupFolder";
            mnuDebugBackupFolder.Size = new Size(178, 22);
            mnuDebugBackupFolder.Text = "Backup Folder";
            mnuDebugBackupFolder.Click += mnuDebugBackupFolder_Click;
            // 
            // btnUndo
            // 
            btnUndo.Image = ((Image)(resources.GetObject("btnUndo.Image")));
            btnUndo.Location = new Point(228, 11);
            btnUndo.Name = "btnUndo";
            btnUndo.Size = new Size(41, 34);
            btnUndo.TabIndex = 9;
            btnUndo.TabStop = false;
            btnUndo.UseVisualStyleBackColor = true;
            btnUndo.Click += btnUndo_Click;
            btnUndo.MouseLeave += btnUndo_MouseLeave;
            btnUndo.MouseMove += btnUndo_MouseMove;
            // 
            // btnRedo
            // 
            btnRedo.Image = ((Image)(resources.GetObject("btnRedo.Image")));
            btnRedo.Location = new Point(275, 11);
            btnRedo.Name = "btnRedo";
            btnRedo.Size = new Size(41, 34);
            btnRedo.TabIndex = 10;
            btnRedo.TabStop = false;
            btnRedo.UseVisualStyleBackColor = true;
            btnRedo.Click += btnRedo_Click;
            btnRedo.MouseLeave += btnRedo_MouseLeave;
            btnRedo.MouseMove += btnRedo_MouseMove;
            // 
            // ctlBackupFolder
            // 
            ctlBackupFolder.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            ctlBackupFolder.Location = new Point(13, 356);
            ctlBackupFolder.Margin = new Padding(3, 4, 3, 4);
            ctlBackupFolder.Name = "ctlBackupFolder";
            ctlBackupFolder.Size = new Size(486, 21);
            ctlBackupFolder.TabIndex = 19;
            // 
            // FormEditJunks
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(784, 561);
            FormBorderStyle = FormBorderStyle.Sizable;
            Location = new Point(0, 0);
            MaximizeBox = true;
            MinimumSize = new Size(800, 600);
            Name = "FormEditJunks";
            Text = "braveBex Duplicate Remover - Edit Junks";
            FormClosing += FormEditJunks_FormClosing;
            Load += FormEditJunks_Load;
            Controls.SetChildIndex(panBottom, 0);
            Controls.SetChildIndex(ctlBorder, 0);
            Controls.SetChildIndex(panContent, 0);
            panContent.ResumeLayout(false);
            panBottom.ResumeLayout(false);
            mnuDebug.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

    }
}
