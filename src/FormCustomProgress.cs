using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DuplicateRemover
{
	/// <summary>
	/// Wizard Progress custom form
	/// </summary>
	class FormCustomProgress : Form, IWizardProgress
	{
		/// <summary>
		/// Module name
		/// </summary>
		private const string dbgMODULENAME = ".FormCustomProgress";
		/// <summary>
		/// Delay before the progress indicator will be shown (in milliseconds)
		/// </summary>
		private const int PROGRESS_DELAY = 500;
		/// <summary>
		/// Maximum progress value
		/// </summary>
		private const int MAX_VALUE = 1000;
		/// <summary>
		/// Required component designer variable
		/// </summary>
		private IContainer components = null;
		/// <summary>
		/// Value indicator
		/// </summary>
		private ProgressBar ctlProgress;
		/// <summary>
		/// Current action label
		/// </summary>
		private Label lblProgress;
		/// <summary>
		/// OK/Cancel button
		/// </summary>
		private Button btnCancel;
		/// <summary>
		/// Timer for the 'Show' delay
		/// </summary>
		private Timer tmrShow;
		/// <summary>
		/// Timer for the 'Run' delay
		/// </summary>
		private Timer tmrRun;
		/// <summary>
		/// Lang control handling dynamic or private texts
		/// </summary>
		private CLangControl lang;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCustomProgress));
			this.ctlProgress = new System.Windows.Forms.ProgressBar();
			this.lblProgress = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.tmrShow = new System.Windows.Forms.Timer(this.components);
			this.tmrRun = new System.Windows.Forms.Timer(this.components);
			this.lang = new DuplicateRemover.CLangControl();
			this.SuspendLayout();
			// 
			// ctlProgress
			// 
			this.ctlProgress.Location = new System.Drawing.Point(22, 51);
			this.ctlProgress.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.ctlProgress.Name = "ctlProgress";
			this.ctlProgress.Size = new System.Drawing.Size(472, 27);
			this.ctlProgress.TabIndex = 0;
			this.ctlProgress.Value = 50;
			// 
			// lblProgress
			// 
			this.lblProgress.AutoSize = true;
			this.lblProgress.Location = new System.Drawing.Point(18, 21);
			this.lblProgress.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblProgress.Name = "lblProgress";
			this.lblProgress.Size = new System.Drawing.Size(93, 21);
			this.lblProgress.TabIndex = 1;
			this.lblProgress.Text = "<Progress>";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(209, 92);
			this.btnCancel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(100, 34);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// tmrShow
			// 
			this.tmrShow.Tick += new System.EventHandler(this.tmrShow_Tick);
			// 
			// tmrRun
			// 
			this.tmrRun.Tick += new System.EventHandler(this.tmrRun_Tick);
			// 
			// lang
			// 
			this.lang.BackColor = System.Drawing.Color.White;
			this.lang.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lang.Location = new System.Drawing.Point(294, 3);
			this.lang.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.lang.Name = "lang";
			this.lang.Size = new System.Drawing.Size(226, 103);
			this.lang.TabIndex = 5;
			this.lang.TextOffset = new System.Drawing.Point(0, 0);
			this.lang.UnparsedTexts = ((System.Collections.Generic.List<string>)(resources.GetObject("lang.UnparsedTexts")));
			this.lang.Visible = false;
			// 
			// FormCustomProgress
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(518, 141);
			this.Controls.Add(this.lang);
			this.Controls.Add(this.ctlProgress);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lblProgress);
			this.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.Name = "FormCustomProgress";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// The 'Run' event, raised shortly after the form has loaded
		/// </summary>
		public event EventHandler Run;
		/// <summary>
		/// Standard Dispose override
		/// </summary>
		/// <param name="disposing">true iff disposing is needed</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Members
		/// <summary>
		/// Whether Form can be closed
		/// </summary>
		private bool m_bCanClose = true;
		/// <summary>
		/// Whether the message box should be displayed during the next 'close'
		/// </summary>
		private bool m_bShowMsgbox = true;
		/// <summary>
		/// Desired form size (used mostly when showing the progress delayed, to avoid
		/// visible resizing of the control
		/// </summary>
		private Size m_szForm = new Size(0, 0);
		/// <summary>
		/// Delay before displaying the progress indicator (in milliseconds)
		/// </summary>
		private int m_nShowDelay;
		/// <summary>
		/// Current progress value, as can be displayed by the progress bar
		/// </summary>
		private int m_nProgressValue;
		/// <summary>
		/// Current progress percentages
		/// </summary>
		private int m_nProgressPercent;
		/// <summary>
		/// Whether the progress bar' value or label changed (i.e. needs to be redrawn)
		/// </summary>
		private bool m_bProgressNeedsRedraw;
		/// <summary>
		/// Whether running on Vista or later
		/// </summary>
		private bool m_bVista;
		/// <summary>
		/// The main Form
		/// </summary>
		private Form m_frmOwner;

		// ------------------ Timer for DoEvents during lengthy operations ------------------

		/// <summary>
		/// The first timestamps marking when the last DoEvents was initiated
		/// </summary>
		private DateTime m_dt1;
		/// <summary>
		/// The last timestamps marking when the last DoEvents occured
		/// </summary>
		private DateTime m_dt2;
		#endregion


		public FormCustomProgress(Form frmOwner, int nShowDelay = -1)
		{
			InitializeComponent();

			m_frmOwner = frmOwner;

			m_bVista = Environment.OSVersion.Version.Major >= 6;
			
			m_nProgressValue = 0;
			ctlProgress.Maximum = MAX_VALUE;
			ctlProgress.Value = m_nProgressValue;

			m_dt1 = DateTime.Now;
			m_dt2 = m_dt1;

			lblProgress.Text = "";

			m_nShowDelay = (nShowDelay >= 0 ? nShowDelay : PROGRESS_DELAY);

			// The cancel flag is shared through Wizard.fp, so it is reset here before any new run
			// reads it.
			Wizard.fp.Progress_bCancelling = false;

			Globals.Lang.LocalizeForm(this);
			this.Scale(WinApi.PrimaryDPIScaleFactor);

			if (m_nShowDelay > 0)
			{
				// With a delay the form starts as 1x1 pixels far off screen, and its designed size
				// is kept so tmrShow_Tick can restore it without visible resizing.
				m_szForm = this.Size;

				this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
				this.Size = new System.Drawing.Size(1, 1);
				this.Location = new System.Drawing.Point(-5000, -5000);
			}

			((IWizardProgress)this).Progress_Init();
		}

		#region Form Events
		/// <summary>
		/// Form Onload event override, which sets the appropriate visibility delay etc.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			// Set the 'run' timer with minimum delay
			tmrRun.Interval = 1;
			// Run fires from a timer, not from OnLoad, so the form finishes loading and enters its
			// message loop before the work starts.
			tmrRun.Enabled = true;

			// Set the showing timer if needed
			if (m_nShowDelay > 0)
			{
				tmrShow.Interval = m_nShowDelay;
				tmrShow.Enabled = true;

				// The form stays disabled while hidden; Progress_Resume reads Enabled to tell
				// whether it has been shown yet.
				this.Enabled = false;
			}
		}

		/// <summary>
		/// Timer for the 'Show delay' event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tmrShow_Tick(object sender, EventArgs e)
		{
			tmrShow.Enabled = false;
			this.Enabled = true;

			// Resize the window
			WinApi.CenterOnOwner(this.Handle, m_szForm);

			Application.DoEvents();

			this.Invalidate(true);
			this.Update();
			Application.DoEvents();
		}

		/// <summary>
		/// Timer for the Run event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tmrRun_Tick(object sender, EventArgs e)
		{
			// Avoid multiple call attempts
			tmrRun.Enabled = false;

			OnRun();
		}

		/// <summary>
		/// Issue the 'Run' event
		/// </summary>
		protected virtual void OnRun()
		{
			if (Run != null)
			{
				try
				{
					// Any exception from a Run handler is logged and swallowed so that the form
					// still closes below.
					Run(this, new EventArgs());
				}
				catch
				{
					Globals.Log.Info(dbgMODULENAME, "91");
				}
			}

			// Once finished, close the window
			this.Close();
		}


		/// <summary>
		/// Closing the window without any message boxes
		/// </summary>
		public new void Close()
		{
			// Save the cancel state
			bool bCancelling = Wizard.fp.Progress_bCancelling;

			// Override no-close / no-msgboxes policies
			m_bShowMsgbox = false;
			// Lets the close go through with no confirmation box. The cancel flag is saved before
			// closing and restored after, because OnFormClosing always sets it to true.
			m_bCanClose = true;
			// Mono ignores WM_CLOSE for a disabled form, and the form is disabled until it is shown.
			this.Enabled = true;

			// Close (...)
			base.Close();

			// (...) with a restored 'cancel' state
			Wizard.fp.Progress_bCancelling = bCancelling;
		}

		/// <summary>
		/// Cancel button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		/// <summary>
		/// Override for closing the form
		/// </summary>
		/// <param name="e"></param>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Confirm that we are indeed supposed to stop
			if (m_bShowMsgbox)
			{
				// Answering No keeps the form open and leaves the cancel flag unchanged.
				if (MessageBox.Show(this, lang["ProgressCancelText"],
					lang["ProgressCancelTitle"].Replace("{PN}", Globals.Lang["LID_PRODUCT_NAME"]), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
				{
					e.Cancel = true;
					base.OnFormClosing(e);
					return;
				}

				// After one confirmation, later close attempts skip the box and the Cancel button
				// is disabled.
				m_bShowMsgbox = false;
				btnCancel.Enabled = false;
			}

			// Setting the flag tells the running work to stop; m_bCanClose then decides whether
			// the form closes now.
			Wizard.fp.Progress_bCancelling = true;
			e.Cancel = !m_bCanClose;
			base.OnFormClosing(e);

			if (!e.Cancel)
			{
				// Shut down all timers to prevent confusion
				tmrShow.Enabled = false;
				tmrRun.Enabled = false;
			}
		}

		/// <summary>
		/// Standard override
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			ControlPaint.DrawBorder3D(e.Graphics, this.ClientRectangle, Border3DStyle.Raised);
		}

		#endregion

		#region IWizardProgress implementation
		/// <summary>
		/// Get the main wizard window
		/// </summary>
		/// <returns></returns>
		Form IWizardProgress.Progress_GetWizard()
		{
			return m_frmOwner;
		}

		/// <summary>
		/// Pause the progress indication
		/// </summary>
		void IWizardProgress.Progress_Pause()
		{
			// While still waiting to appear, pausing stops the show timer; once visible, the form
			// is moved off screen.
			if(tmrShow.Enabled)
			{
				tmrShow.Enabled = false;
				this.Enabled = false;
			}
			else
			{
				this.Location = new Point(-5000, -5000);
			}
		}

		/// <summary>
		/// Resume the progress indication
		/// </summary>
		void IWizardProgress.Progress_Resume()
		{
			// Disabled means the delayed show never happened, so the timer is restarted; otherwise
			// the form is brought back centred.
			if(!this.Enabled)
			{
				tmrShow.Enabled = true;
			}
			else
			{
				WinApi.CenterOnOwner(this.Handle, m_szForm);
				Application.DoEvents();
			}
		}


		/// <summary>
		/// Initialize the progress state
		/// </summary>
		void IWizardProgress.Progress_Init()
		{
			string sCaption = "";

			m_nProgressPercent = 0;

			switch (Wizard.fp.nMode)
			{
				case EWizardMode.SimilarContacts:
				case EWizardMode.SimilarContactsSel:
					sCaption = lang[(Wizard.fp.Progress_nMode == EProgressMode.epmSearching) ? "lblProgressSearch" : "lblProgressMerge"];
					ctlProgress.Style = ProgressBarStyle.Blocks;
					break;

				case EWizardMode.JunkContacts:
					// Junk, Normal and MergeConflicts modes expect only the processing phase; only
					// the similar-contacts modes have a separate search phase.
					Globals.Log.Assert(Wizard.fp.Progress_nMode == EProgressMode.epmProcessing, ".FormCustomProgress.Progress_Init", "Wizard.fp.Progress_nMode");
					sCaption = Globals.Lang["LID_PROGRESS_SAVING_EDITED_JUNKS"];
					ctlProgress.Style = ProgressBarStyle.Marquee;
					break;

				case EWizardMode.Normal:
				case EWizardMode.MergeConflicts:
					Globals.Log.Assert(Wizard.fp.Progress_nMode == EProgressMode.epmProcessing, ".FormCustomProgress.Progress_Init", "Wizard.fp.Progress_nMode(190)");
					sCaption = Globals.Lang.GetFormText("FormWizard2", "panContent.pageProgress.lang.ProgressRemove");
					// At init the percent is 0, so "%d" becomes "0".
					sCaption = sCaption.Replace("%d", m_nProgressPercent.ToString());
					ctlProgress.Style = ProgressBarStyle.Blocks;
					break;

				default:
					Globals.Log.Assert(false, ".FormCustomProgress.Progress_Init", "Wizard.fp.nMode");
					sCaption = "";
					ctlProgress.Style = ProgressBarStyle.Marquee;
					break;
			}

			lblProgress.Text = sCaption;

			((IWizardProgress)this).Progress_OnChange();
		}

		/// <summary>
		/// Update the progress indicators
		/// </summary>
		void IWizardProgress.Progress_OnChange()
		{
			double dCur = 0;
			double dMax = 100;
			double dPercent = 0;

			int nValue = 0;
			int nPercent = 0;

			EWizardMode nMode = Wizard.fp.nMode;

			switch (nMode)
			{
				case EWizardMode.SimilarContacts:
				case EWizardMode.SimilarContactsSel:
					switch (Wizard.fp.Progress_nMode)
					{
						case EProgressMode.epmSearching:
							dCur = Wizard.fp.Progress_SearchCur;
							dMax = Wizard.fp.Progress_SearchMax;
							break;

						case EProgressMode.epmProcessing:
							dCur = Wizard.fp.Progress_ProcessCur;
							dMax = Wizard.fp.Progress_ProcessMax;
							break;

						default:
							Globals.Log.Error(".FormCustomProgress.Progress_OnChange", 0, "Unknown Wizard.fp.Progress_nMode", Wizard.fp.Progress_nMode.ToString());
							return;
					}
					break;

				// Junk mode leaves the current value at 0 and the maximum at 100, so the value
				// stays 0; its bar is a marquee set in Progress_Init.
				case EWizardMode.JunkContacts:
					Globals.Log.Assert(Wizard.fp.Progress_nMode == EProgressMode.epmProcessing, ".FormCustomProgress.Progress_OnChange", "Wizard.fp.Progress_nMode");
					break;

				case EWizardMode.Normal:
				case EWizardMode.MergeConflicts:
					Globals.Log.Assert(Wizard.fp.Progress_nMode == EProgressMode.epmProcessing, ".FormCustomProgress.Progress_OnChange", "Wizard.fp.Progress_nMode(190)");
					dCur = Wizard.fp.Progress_ProcessCur;
					dMax = Wizard.fp.Progress_ProcessMax;
					break;

				default:
					Globals.Log.Assert(false, ".FormCustomProgress.Progress_OnChange", "Wizard.fp.nMode");
					break;
			}

			// A zero maximum gives 0 rather than dividing by zero. Example: 250 of 1000 gives
			// 0.25, so the bar shows 250 of MAX_VALUE and the percent is 25.
			dPercent = (dMax == 0) ? 0 : (dCur / dMax);
			nValue = (int)(dPercent * MAX_VALUE);
			nPercent = (int)(dPercent * 100);

			if (m_nProgressValue != nValue)
			{
				m_nProgressValue = nValue;

				if (!m_bVista || m_nProgressValue == 0)
				{
					ctlProgress.Value = m_nProgressValue;
				}
				else
				{
					// Stepping back one unit and then forward makes the progress bar jump to the
					// new value, not animate slowly toward it; a value of 0 has no lower step, so
					// it is set directly.
					ctlProgress.Value = m_nProgressValue - 1;
					ctlProgress.Value = m_nProgressValue;
				}
			}

			// Only Normal and MergeConflicts show a percentage in the label, so only they flag a
			// redraw; other modes change the bar alone.
			if (m_nProgressPercent != nPercent)
			{
				m_nProgressPercent = nPercent;
				switch (Wizard.fp.nMode)
				{
					case EWizardMode.Normal:
					case EWizardMode.MergeConflicts:
						Globals.Log.Assert(Wizard.fp.Progress_nMode == EProgressMode.epmProcessing, ".FormCustomProgress.Progress_OnChange", "Wizard.fp.Progress_nMode(190)");
						lblProgress.Text = Globals.Lang.GetFormText("FormWizard2", "panContent.pageProgress.lang.ProgressRemove").Replace("%d", m_nProgressPercent.ToString());
						m_bProgressNeedsRedraw = true;
						break;
				}
			}

			// This marks the latest update; Progress_DoEvents measures the gap from the last
			// DoEvents up to this time, not up to now.
			m_dt2 = DateTime.Now;
		}

		/// <summary>
		/// Determine whether the progress indicator should be redrawn
		/// </summary>
		/// <returns></returns>
		bool IWizardProgress.Progress_NeedsRedraw()
		{
			return m_bProgressNeedsRedraw;
		}

		/// <summary>
		/// Invoke DoEvents only after a given interval
		/// </summary>
		/// <param name="nMaxInterval">Maximum interval to wait</param>
		void IWizardProgress.Progress_DoEvents(int nMaxInterval)
		{
			bool bCallApp = false;

			// A pending label change, or a zero interval, forces DoEvents at once.
			if (((IWizardProgress)this).Progress_NeedsRedraw() || nMaxInterval == 0)
				bCallApp = true;
			else
			{
				TimeSpan timeSpan = m_dt2 - m_dt1;
				double dInterval = timeSpan.TotalMilliseconds;
				// A negative gap means the clock went backwards, so DoEvents runs anyway and the
				// timestamps are reset.
				bCallApp = (dInterval >= nMaxInterval) || (dInterval < 0);            // overflow protection
			}

			if (bCallApp)
			{
				Application.DoEvents();

				m_dt1 = DateTime.Now;
				m_dt2 = m_dt1;

				m_bProgressNeedsRedraw = false;
			}
		}
		#endregion
	}
}
