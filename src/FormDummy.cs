/*
 * Hidden helper form that opens other windows from a timer tick rather than inside the caller's
 * own call. ShowFormWizard stores its arguments in m_fpWizard, sets FormToShow and starts a 1 ms
 * timer. The tick reads and clears that request, builds a FormWizard and shows it modeless or as a
 * dialog, depending on whether its start page is modal. ShowFormMergeSimilars shows its form at
 * once instead. Errors in the tick, including an unexpected request kind, are logged rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace DuplicateRemover
{
    internal class FormDummy : Form
    {
        private const string dbgMODULENAME = "FormDummy";    // class name

        public enum EShowForm
        {
            None,
            Wizard
        }

        /// <summary>
        /// Pending request read by timerShowForm_Tick; None means nothing is pending, and each tick
        /// resets it.
        /// </summary>
        public EShowForm FormToShow { get; private set; }

        // show form wizard
        struct TFormWizard
        {
            public string keyStartPage;
            public Stack<string> stkHistory;
            public Rectangle? prcWizard;
            public Rectangle? prcParent;
            public bool btnBackVista_ForceVisible;
        };
        /// <summary>
        /// Arguments of the latest ShowFormWizard call; a second call before the tick overwrites
        /// the first, so only one wizard opens.
        /// </summary>
        private TFormWizard m_fpWizard;

        public FormDummy()
        {
            FormToShow = EShowForm.None;

            InitializeComponent();
        }

        private void FormDummy_Load(object sender, EventArgs e)
        {
        }

        private void FormDummy_FormClosed(object sender, FormClosedEventArgs e)
        {
            tmrExecRibbonControl.Enabled = false;
            tmrLib4Team_InitCompleteDelayed.Enabled = false;
            tmrQuickStart.Enabled = false;
        }

        public void ShowFormWizard(EWizard eWizard, string keyStartPage, Stack<string> stkHistory, 
            Rectangle? prcWizard, Rectangle? prcParent, bool btnBackVista_ForceVisible)
        {
            FormToShow = EShowForm.Wizard;
            m_fpWizard.keyStartPage = keyStartPage;
            m_fpWizard.stkHistory = stkHistory;
            m_fpWizard.prcWizard = prcWizard;
            m_fpWizard.prcParent = prcParent;
            m_fpWizard.btnBackVista_ForceVisible = btnBackVista_ForceVisible;
            // The wizard opens on the next tick, after control has returned to the message loop.
            timerShowForm.Enabled = true;
        }
        public void ShowFormMergeSimilars(Rectangle rcWizard)
        {
            new FormMergeSimilars(rcWizard).Show();
        }

        private void timerShowForm_Tick(object sender, EventArgs ea)
        {
            try
            {
                // The request is copied and cleared, and the timer stopped, before any form is
                // shown, so messages pumped by ShowDialog cannot repeat it.
                var eFormToShow = FormToShow;
                timerShowForm.Enabled = false;
                FormToShow = EShowForm.None;
                switch (eFormToShow)
                {
                    case EShowForm.Wizard:
                        // IsPageModal on the start page picks the mode; only a modal wizard gets
                        // the active window as its dialog owner.
                        bool bModaless_ = !FormWizard.IsPageModal(m_fpWizard.keyStartPage);
                        var owner_ = WinApi.GetActiveWin32Window(true);
                        var frm = new FormWizard(m_fpWizard.keyStartPage, m_fpWizard.stkHistory, bModaless_,
                            m_fpWizard.prcWizard, m_fpWizard.prcParent);
                        frm.btnBackVista_ForceVisible = m_fpWizard.btnBackVista_ForceVisible;
                        if (bModaless_)
                        {
                            frm.Show();
                        }
                        else
                        {
                            frm.ShowDialog(owner_);
                        }
                        break;
                    default:
                        // Reached if the timer ticks with no wizard request, such as None; the
                        // catch below only logs it.
                        throw new Exception("Unknown nFormToShow(" + eFormToShow.ToString() + ")");
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error("FormDummy.timerShowForm_Tick", ex);
            }
        }
        private void ExecRibbonControl_OnTimer(object sender, EventArgs e)
        {
        }

        private void Lib4Team_InitCompleteDelayed_Tick(object sender, EventArgs ea)
        {
        }
        private void tmrQuickStart_Tick(object sender, EventArgs e)
        {
        }
        #region Windows-Designer
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Interval of 1 ms; ShowFormWizard enables it and its tick turns it off again.
        /// </summary>
        private System.Windows.Forms.Timer timerShowForm;
        private System.Windows.Forms.Timer tmrExecRibbonControl;
        private System.Windows.Forms.Timer tmrLib4Team_InitCompleteDelayed;
        private System.Windows.Forms.Timer tmrQuickStart;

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
            this.timerShowForm = new System.Windows.Forms.Timer(this.components);
            this.tmrExecRibbonControl = new System.Windows.Forms.Timer(this.components);
            this.tmrLib4Team_InitCompleteDelayed = new System.Windows.Forms.Timer(this.components);
            this.tmrQuickStart = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timerShowForm
            // 
            this.timerShowForm.Interval = 1;
            this.timerShowForm.Tick += new System.EventHandler(this.timerShowForm_Tick);
            // 
            // tmrExecRibbonControl
            // 
            this.tmrExecRibbonControl.Tick += new System.EventHandler(this.ExecRibbonControl_OnTimer);
            // 
            // tmrLib4Team_InitCompleteDelayed
            // 
            this.tmrLib4Team_InitCompleteDelayed.Interval = 250;
            this.tmrLib4Team_InitCompleteDelayed.Tick += new System.EventHandler(this.Lib4Team_InitCompleteDelayed_Tick);
            // 
            // tmrQuickStart
            // 
            this.tmrQuickStart.Interval = 250;
            this.tmrQuickStart.Tick += new System.EventHandler(this.tmrQuickStart_Tick);
            // 
            // FormDummy
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(386, 141);
            this.Name = "FormDummy";
            this.Text = "FormDummy";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormDummy_FormClosed);
            this.Load += new System.EventHandler(this.FormDummy_Load);
            this.ResumeLayout(false);

        }

        #endregion
        #endregion
    }
}
