/*
 * Shows a small borderless progress window while ContactBase.Sync_ runs, and turns the result into
 * the form's DialogResult. The constructor records the area to center in. Load then starts a 1 ms
 * timer, whose tick runs the sync on the UI thread, so other ticks and Cancel clicks are handled
 * only while messages are pumped, for example through OnProgress. The window starts off-screen and
 * a 500 ms timer centers it later. A close request during the sync only sets a cancel flag, and a
 * positive time limit makes such a request on its own.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace DuplicateRemover
{
    internal class FormContactBase : Form
    {
        /// <summary>
        /// Kept false, so the constructor parks the window off-screen and the run tick arms
        /// tmrShowDelay instead of centering at once.
        /// </summary>
        private readonly bool NO_SHOW_DELAY = false;
        private ContactBase m_db;
        /// <summary>
        /// Set when a close arrives mid-sync; IsCancelled exposes it and tmrRunSync_Tick maps it to
        /// DialogResult.Cancel.
        /// </summary>
        private bool m_bCancelled;
        /// <summary>
        /// True only for the duration of the Sync_ call; while true, closing the form is refused
        /// and recorded as a cancel.
        /// </summary>
        private bool m_bInProcessing;
        /// <summary>
        /// Rectangle that CenterOnParent centers within, captured once in the constructor.
        /// </summary>
        private Point m_ptParent;
        private Size m_szParent;
        /// <summary>
        /// When set before Load, the form is centered and shown but neither the sync nor the abort
        /// timer is started.
        /// </summary>
        public bool m_bDebugShowForm;
        private int m_nMaxSeconds;
        private string m_sFirstFolderID;

        public FormContactBase(ContactBase db, int nMaxSeconds, string sFirstFolderID)
        {
            m_db = db;
            m_nMaxSeconds = nMaxSeconds;
            m_sFirstFolderID = sFirstFolderID;
            m_bCancelled = false;
            m_bInProcessing = false;

            InitializeComponent();
            Globals.Lang.LocalizeForm(this);
            this.Scale(WinApi.PrimaryDPIScaleFactor);

            // An active form sitting at this off-screen point has no usable position, so the
            // primary screen's working area is used instead.
            Point ptImpossible = new Point(-5000, -5000);
            if( ActiveForm != null && ActiveForm.Location != ptImpossible )
            {
                m_ptParent = ActiveForm.Location;
                m_szParent = ActiveForm.Size;
            }
            else
            {
                m_ptParent = Screen.PrimaryScreen.WorkingArea.Location;
                m_szParent = Screen.PrimaryScreen.WorkingArea.Size;
            }
            if( NO_SHOW_DELAY )
            {
                CenterOnParent();
            }
            else
            {
                Location = ptImpossible;
            }
            
            // A time limit hides Cancel and centers the label vertically on the background button,
            // e.g. unscaled heights 111 and 21 give Top 45.
            if( m_nMaxSeconds > 0 ) 
            {
                btnCancel.Visible = false;
                label1.Top = (btnClientArea.Height - label1.Height) / 2;
            }
        }
        private void FormContactBase_Load(object sender, EventArgs e)
        {
            // center label on form since language can change its size
            label1.Left = (this.Width - label1.Width) / 2;

            if (m_bDebugShowForm)
            {
                // show form if debugging
                CenterOnParent();
            }
            else
            {
                // start delayed sync that is done after form is loaded
                tmrRunSync.Enabled = true;
                if (m_nMaxSeconds > 0)
                {
                    // Seconds become the timer's milliseconds, e.g. 30 gives 30000.
                    tmrAbortSync.Interval = m_nMaxSeconds * 1000;
                    tmrAbortSync.Enabled = true;
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void FormContactBase_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The form stays open here; it closes when tmrRunSync_Tick sets DialogResult after
            // Sync_ returns.
            if (m_bInProcessing)
            {
                // cancel syncing if was running
                m_bCancelled = true;
                btnCancel.Enabled = false;
                e.Cancel = true;
                return;
            }
            tmrRunSync.Enabled = false;
            tmrShowDelay.Enabled = false;
            tmrAbortSync.Enabled = false;
        }

        /// <summary>
        /// Integer halving of the size difference, e.g. parent at (100,100) sized 800x600 and form
        /// 364x111 give (318,344).
        /// </summary>
        private void CenterOnParent()
        {
            Point pt = m_ptParent;
            Size sz = m_szParent;
            pt.X += (sz.Width - this.Width) / 2;
            pt.Y += (sz.Height - this.Height) / 2;
            Location = pt;
        }

        public bool IsCancelled() { return m_bCancelled; }
        /// <summary>
        /// Pumps pending messages so timer ticks and Cancel clicks can run while the sync holds the
        /// UI thread.
        /// </summary>
        public void OnProgress()
        {
            Application.DoEvents();
        }

        private void tmrRunSync_Tick(object sender, EventArgs e)
        {
            // Disabled first so this tick cannot start the sync again while messages are pumped
            // during it.
            tmrRunSync.Enabled = false;
            if (!NO_SHOW_DELAY)
            {
                tmrShowDelay.Enabled = true;
            }
            m_bInProcessing = true;
            try
            {
                m_db.Sync_(this, m_sFirstFolderID);
            }
            catch (Exception ex)
            {
                Globals.Log.Error("FormContactBase.tmrRunSync_Tick", ex);
            }
            m_bInProcessing = false;
            this.DialogResult = m_bCancelled ? DialogResult.Cancel : DialogResult.OK;
        }

        private void tmrShowDelay_Tick(object sender, EventArgs e)
        {
            tmrShowDelay.Enabled = false;
            // Moves the window from off-screen into view once the sync outlasts the delay, and
            // DoEvents lets it paint immediately.
            CenterOnParent();
            Application.DoEvents();
        }

        private void tmrAbortSync_Tick(object sender, EventArgs e)
        {
            // Once the limit expires, Close during the sync goes through FormClosing and becomes a
            // cancel; after the sync it does nothing.
            tmrAbortSync.Enabled = false;
            if (m_bInProcessing)
            {
                Close();
            }
        }
        #region Windows-Designer
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Disabled button covering the whole client area, drawn behind the label and Cancel button
        /// as the window's face.
        /// </summary>
        private Button btnClientArea;
        private System.Windows.Forms.Timer tmrRunSync;
        private System.Windows.Forms.Timer tmrShowDelay;
        private System.Windows.Forms.Timer tmrAbortSync;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.btnClientArea = new System.Windows.Forms.Button();
            this.tmrRunSync = new System.Windows.Forms.Timer(this.components);
            this.tmrShowDelay = new System.Windows.Forms.Timer(this.components);
            this.tmrAbortSync = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(124, 62);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 34);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.label1.Location = new System.Drawing.Point(65, 29);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(223, 21);
            this.label1.TabIndex = 1;
            this.label1.Text = "Fetching contacts. Please wait...";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // btnClientArea
            // 
            this.btnClientArea.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnClientArea.Enabled = false;
            this.btnClientArea.Location = new System.Drawing.Point(0, 0);
            this.btnClientArea.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnClientArea.Name = "btnClientArea";
            this.btnClientArea.Size = new System.Drawing.Size(364, 111);
            this.btnClientArea.TabIndex = 2;
            this.btnClientArea.UseVisualStyleBackColor = false;
            // 
            // tmrRunSync
            // 
            this.tmrRunSync.Interval = 1;
            this.tmrRunSync.Tick += new System.EventHandler(this.tmrRunSync_Tick);
            // 
            // tmrShowDelay
            // 
            this.tmrShowDelay.Interval = 500;
            this.tmrShowDelay.Tick += new System.EventHandler(this.tmrShowDelay_Tick);
            // 
            // tmrAbortSync
            // 
            this.tmrAbortSync.Tick += new System.EventHandler(this.tmrAbortSync_Tick);
            // 
            // FormContactBase
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(364, 111);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnClientArea);
            this.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "FormContactBase";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormContactBase_FormClosing);
            this.Load += new System.EventHandler(this.FormContactBase_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        #endregion
    }
}
