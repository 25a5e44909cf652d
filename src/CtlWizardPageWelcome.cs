/*
 * Welcome page that readies a wizard run before the progress page. OnPageEnter sets the wizard
 * caption, picks the intro text for fp.nMode and shows fp.oFolder through ctlFolder_Refresh.
 * Change Folder swaps fp.oFolder for a newly picked folder and releases the old COM object, so fp
 * owns exactly one folder at a time. Next calls PrepareRun and opens "progress" only when it
 * returns true. The Debug button edits two fp debug flags through a context menu, and only when
 * fp.Welcome_bShowDebugMenu is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Redemption;

namespace DuplicateRemover
{
	/// <summary>
	/// The first page of a run (every mode but SimilarContactsSel): shows the folder, lets the
	/// user pick another one, and on Next prepares the run for fp.nMode (the folder's profile for
	/// the duplicate modes, the junk or similar state otherwise) and goes on to progress.
	/// </summary>
	internal class CtlWizardPageWelcome : CtlWizardPageBase
	{
		/// <summary>
		/// Prefix for log sources in this class; each method appends its own name to it.
		/// </summary>
		private const string dbgMODULENAME = "CtlWizardPageWelcome";

		#region Variables
		private CLangControl lang;
		private Label lblIntro;
		private CtlFolder ctlFolder;
		private Button btnChangeFolder;
		private Label lblNext;
		private ContextMenuStrip mnuDebug;
		private ToolStripMenuItem mnuDebugLeaveDuplicates;
		private ToolStripMenuItem mnuDebugDontSkipDismissed;
		#endregion

		#region Constructors
		public CtlWizardPageWelcome(CtlWizardBase wizard, string key)
			: base(wizard, key)
		{
			InitializeComponent();
		}
		#endregion

		#region CtlWizardPageBase Members
		public override void OnPageEnter()
		{
			try
			{
				// The {PN} placeholder in the localized caption is replaced with the product name.
				m_wizard.Text = lang["FormCaption"].Replace("{PN}", Globals.Lang["LID_PRODUCT_NAME"]);

				// SimilarContacts, SimilarContactsSel and any other mode fall to default and share
				// IntroSC.
				switch (Wizard.fp.nMode)
				{
					case EWizardMode.Normal: lblIntro.Text = lang["IntroDR"]; break;
					case EWizardMode.MergeConflicts: lblIntro.Text = lang["IntroMC"]; break;
					case EWizardMode.JunkContacts: lblIntro.Text = lang["IntroJC"]; break;
					default: lblIntro.Text = lang["IntroSC"]; break;
				}

				// The folder display is read from fp.oFolder again on every entry.
				ctlFolder_Refresh();
			}
			catch (Exception exc)
			{
				Globals.Log.Error(dbgMODULENAME + ".OnPageEnter", exc);
			}
		}

		/// <summary>
		/// Next prepares the run and shows progress; Debug opens the debug menu.
		/// </summary>
		public override bool OnWizardButtonClick(EWizardButton nBtn)
		{
			switch (nBtn)
			{
				case EWizardButton.wbNext:
					// When PrepareRun returns false the user stays on this page. In both cases the
					// click is reported as handled.
					if (PrepareRun())
						m_wizard.ShowNextPage("progress", true);
					return true;
				case EWizardButton.wbDebug:
					// With the flag off, Debug does nothing but is still reported as handled.
					if (Wizard.fp.Welcome_bShowDebugMenu)
					{
						// The check marks are reloaded from fp each time, because the menu click
						// handlers toggle fp and never read Checked.
						mnuDebugLeaveDuplicates.Checked = Wizard.fp.Debug_bLeaveDuplicates;
						mnuDebugDontSkipDismissed.Checked = Wizard.fp.Debug_bDontSkipDimissed;
						mnuDebug.Show(Cursor.Position);
					}
					return true;
			}
			// Any other button is left unhandled by this page.
			return false;
		}
		#endregion

		#region Helpers
		/// <summary>
		/// The state the progress page needs for fp.nMode: the folder's profile for the duplicate
		/// modes (DR.Init), fresh junk or similar state otherwise. False when the folder has no
		/// profile.
		/// </summary>
		private bool PrepareRun()
		{
			try
			{
				switch (Wizard.fp.nMode)
				{
					case EWizardMode.Normal:
					case EWizardMode.MergeConflicts:
						CProfile oProfile = Globals.ProfileTemplates.CreateFolderProfile(Wizard.fp.oFolder);
						// A null profile means the folder is not supported, so the run is refused
						// with a message.
						if (oProfile == null)
						{
							MessageBox.Show(Globals.Lang["LID_UNSUPPORTED_FOLDER"], Globals.Lang["LID_TITLE"]);
							return false;
						}
						return DuplicateRemover.Wizard.DR.Init(oProfile);
					case EWizardMode.JunkContacts:
						return DuplicateRemover.Wizard.JC.Init();
					case EWizardMode.SimilarContacts:
						return DuplicateRemover.Wizard.SC.Init();
				}
				// Reached only for a mode without a case, such as SimilarContactsSel. The mode
				// name is logged and the method returns false.
				Globals.Log.Assert(false, dbgMODULENAME + ".PrepareRun", Wizard.fp.nMode.ToString());
			}
			catch (Exception exc)
			{
				Globals.Log.Error(dbgMODULENAME + ".PrepareRun", exc);
			}
			return false;
		}

		private void ctlFolder_Refresh()
		{
			try
			{
				// With no folder, the control gets an empty path and item type -1.
				ctlFolder.FolderPath = Wizard.fp.oFolder == null ? "" : Globals.GetFolderPath(Wizard.fp.oFolder, true);
				ctlFolder.ItemType = Wizard.fp.oFolder == null ? -1 : (int)Globals.GetDefaultItemType(Wizard.fp.oFolder);
			}
			catch (Exception exc)
			{
				Globals.Log.Error(dbgMODULENAME + ".ctlFolder_Refresh", exc);
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Picks another folder with the checks of Wizard.RunWizardEx: a supported folder (the
		/// picker repeats until one is chosen), a contacts folder for the contact modes.
		/// </summary>
		private void btnChangeFolder_Click(object sender, EventArgs e)
		{
			RDOFolder oFolder = null;
			try
			{
				// Junk and similar runs need a contact folder, so the picker gets the contact
				// filter instead of ObeyForms255.
				bool bContactFolder = Wizard.fp.nMode == EWizardMode.JunkContacts || Wizard.fp.nMode == EWizardMode.SimilarContacts;
				oFolder = Globals.PickFolder(Wizard.fp.RdoSession, Wizard.fp.oFolder, m_wizard.Handle
					, !bContactFolder ? PickFolder4Team.EPickFolderFlags.ObeyForms255 : PickFolder4Team.EPickFolderFlags.ObeyFormsContact
					);
				if (oFolder == null)
					return;

				if (bContactFolder && !Globals.IsContactFolder(oFolder))
				{
					MessageBox.Show(Globals.Lang["LID_NEED_CONTACT_FOLDER"], Globals.Lang["LID_TITLE"]);
					// A rejected folder is never stored, so it is released here.
					Globals.ReleaseCOM(oFolder, true);
					return;
				}

				// The old folder is released before fp takes ownership of the new one.
				if (Wizard.fp.oFolder != null)
					Globals.ReleaseCOM(Wizard.fp.oFolder, true);
				Wizard.fp.oFolder = oFolder;
				// Cleared so the catch block cannot release a folder that fp now owns.
				oFolder = null;

				ctlFolder_Refresh();
			}
			catch (Exception exc)
			{
				Globals.Log.Error(dbgMODULENAME + ".btnChangeFolder_Click", exc);
				// Only a folder not yet handed to fp is released.
				if (oFolder != null)
					Globals.ReleaseCOM(oFolder, true);
			}
		}

		private void mnuDebugLeaveDuplicates_Click(object sender, EventArgs e)
		{
			// The flag is toggled directly in fp; the check mark follows the next time the menu
			// opens.
			Wizard.fp.Debug_bLeaveDuplicates = !Wizard.fp.Debug_bLeaveDuplicates;
		}

		private void mnuDebugDontSkipDismissed_Click(object sender, EventArgs e)
		{
			Wizard.fp.Debug_bDontSkipDimissed = !Wizard.fp.Debug_bDontSkipDimissed;
		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.lang = new CLangControl();
			this.lblIntro = new System.Windows.Forms.Label();
			this.ctlFolder = new CtlFolder();
			this.btnChangeFolder = new System.Windows.Forms.Button();
			this.lblNext = new System.Windows.Forms.Label();
			this.mnuDebug = new System.Windows.Forms.ContextMenuStrip();
			this.mnuDebugLeaveDuplicates = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuDebugDontSkipDismissed = new System.Windows.Forms.ToolStripMenuItem();
			this.SuspendLayout();
			// 
			// lang
			// 
			this.lang.Name = "lang";
			this.lang.Visible = false;
			// 
			// lblIntro
			// 
			this.lblIntro.AutoSize = true;
			this.lblIntro.Location = new System.Drawing.Point(26, 36);
			this.lblIntro.Name = "lblIntro";
			this.lblIntro.Size = new System.Drawing.Size(315, 21);
			this.lblIntro.TabIndex = 0;
			this.lblIntro.Text = "Search for duplicates in the following folder:";
			// 
			// ctlFolder
			// 
			this.ctlFolder.BackColor = System.Drawing.SystemColors.Window;
			this.ctlFolder.FolderFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.ctlFolder.Location = new System.Drawing.Point(30, 69);
			this.ctlFolder.Name = "ctlFolder";
			this.ctlFolder.Size = new System.Drawing.Size(728, 54);
			this.ctlFolder.TabIndex = 1;
			this.ctlFolder.TabStop = false;
			// 
			// btnChangeFolder
			// 
			this.btnChangeFolder.BackColor = System.Drawing.SystemColors.Control;
			this.btnChangeFolder.Location = new System.Drawing.Point(30, 140);
			this.btnChangeFolder.Name = "btnChangeFolder";
			this.btnChangeFolder.Size = new System.Drawing.Size(237, 37);
			this.btnChangeFolder.TabIndex = 2;
			this.btnChangeFolder.Text = "Change Folder...";
			this.btnChangeFolder.UseVisualStyleBackColor = false;
			this.btnChangeFolder.Click += new System.EventHandler(this.btnChangeFolder_Click);
			// 
			// lblNext
			// 
			this.lblNext.Location = new System.Drawing.Point(26, 215);
			this.lblNext.Name = "lblNext";
			this.lblNext.Size = new System.Drawing.Size(732, 53);
			this.lblNext.TabIndex = 3;
			this.lblNext.Text = "Click Next to start.";
			// 
			// mnuDebug
			// 
			this.mnuDebug.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mnuDebugLeaveDuplicates, this.mnuDebugDontSkipDismissed });
			this.mnuDebug.Name = "mnuDebug";
			this.mnuDebugLeaveDuplicates.Name = "mnuDebugLeaveDuplicates";
			this.mnuDebugLeaveDuplicates.Text = "Leave duplicates (do not delete)";
			this.mnuDebugLeaveDuplicates.Click += new System.EventHandler(this.mnuDebugLeaveDuplicates_Click);
			this.mnuDebugDontSkipDismissed.Name = "mnuDebugDontSkipDismissed";
			this.mnuDebugDontSkipDismissed.Text = "Do not skip dismissed groups";
			this.mnuDebugDontSkipDismissed.Click += new System.EventHandler(this.mnuDebugDontSkipDismissed_Click);
			// 
			// CtlWizardPageWelcome
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.lang);
			this.Controls.Add(this.lblIntro);
			this.Controls.Add(this.ctlFolder);
			this.Controls.Add(this.btnChangeFolder);
			this.Controls.Add(this.lblNext);
			this.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Name = "CtlWizardPageWelcome";
			this.Size = new System.Drawing.Size(784, 472);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
