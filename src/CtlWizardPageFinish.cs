using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DuplicateRemover
{
	/// <summary>
	/// The last page of a run: the statistics in fp for fp.nMode, a note when the free version
	/// changed nothing with the buy call, the follow-up questions of a similar-contacts run; Next
	/// leads to the actions page, Close ends the run.
	/// </summary>
	internal class CtlWizardPageFinish : CtlWizardPageBase
	{
		private const string dbgMODULENAME = "CtlWizardPageFinish";

		#region Variables
		private CLangControl lang;
		private Label lblTitle;
		private Label lblStats;
		private Label lblFree;
		private LinkLabel lnkBuy;
		private Label lblNext;
		private string m_sCancelText;
		#endregion

		#region Constructors
		public CtlWizardPageFinish(CtlWizardBase wizard, string key)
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
				m_wizard.Text = lang["FormCaption"].Replace("{PN}", Globals.Lang["LID_PRODUCT_NAME"]);

				ButtonBase btnCancel = m_wizard.GetWizardButton(EWizardButton.wbCancel);
				m_sCancelText = btnCancel.Text;
				btnCancel.Text = lang["btnClose"];

				// A finished junk cleanup is not offered again for the same folder on the actions
				// page.
				if (Wizard.fp.nMode == EWizardMode.JunkContacts && Wizard.fp.oFolder != null)
				{
					Wizard.fp.Actions_BlockJunkFolder_EntryID = Wizard.fp.oFolder.EntryID;
					Wizard.fp.Actions_BlockJunkFolder_StoreID = Wizard.fp.oFolder.StoreID;
				}

				lblStats.Text = GetStatsText();
				UpdateTrialControls();

				// The questions come once the page is shown.
				if (Wizard.fp.nMode == EWizardMode.SimilarContacts && (Wizard.fp.sc.bSkippedSimilars || Wizard.fp.sc.bWasEmptyContacts))
					m_wizard.BeginInvoke(new MethodInvoker(AskFollowUpQuestions));
			}
			catch (Exception exc)
			{
				Globals.Log.Error(dbgMODULENAME + ".OnPageEnter", exc);
			}
		}

		public override void OnPageLeave(bool bWizardClosing)
		{
			if (m_sCancelText != null)
			{
				m_wizard.GetWizardButton(EWizardButton.wbCancel).Text = m_sCancelText;
				m_sCancelText = null;
			}
		}

		/// <summary>
		/// Next shows the actions page.
		/// </summary>
		public override bool OnWizardButtonClick(EWizardButton nBtn)
		{
			if (nBtn == EWizardButton.wbNext)
			{
				m_wizard.ShowNextPage("actions", false);
				return true;
			}
			return false;
		}

		public override void OnActivateProduct()
		{
			UpdateTrialControls();
		}
		#endregion

		#region Helpers
		/// <summary>
		/// The counts of the run, one line each, for the mode
		/// </summary>
		private string GetStatsText()
		{
			var fp = Wizard.fp;
			var lst = new List<string>();
			switch (fp.nMode)
			{
				case EWizardMode.Normal:
				case EWizardMode.MergeConflicts:
					if (fp.Stats.Duplicates == 0 && fp.Stats.DuplicatesDismissed == 0 && fp.StatsDL_cItemsFound == 0)
					{
						lst.Add(lang["NoDuplicates"]);
						break;
					}
					lst.Add(Fmt("StatsDuplicates", fp.Stats.Duplicates, fp.Stats.Originals));
					if (fp.Stats.DuplicatesDismissed > 0)
						lst.Add(Fmt("StatsDismissed", fp.Stats.DuplicatesDismissed));
					lst.Add(Fmt("StatsDeleted", fp.Stats.Deleted));
					lst.Add(Fmt("StatsMerged", fp.Stats.Merged));
					if (fp.Stats.Conflicts > 0)
						lst.Add(Fmt("StatsConflicts", fp.Stats.Conflicts));
					if (fp.StatsDL_cItemsFound > 0)
						lst.Add(Fmt("StatsDL", fp.StatsDL_cItemsFound, fp.StatsDL_cMembersDuplicates, fp.StatsDL_cMembersDeleted));
					break;
				case EWizardMode.JunkContacts:
					if (fp.StatsJC_Found == 0)
					{
						lst.Add(lang["NoJunks"]);
						break;
					}
					lst.Add(Fmt("StatsJCFound", fp.StatsJC_Found));
					lst.Add(Fmt("StatsJCDeleted", fp.StatsJC_Deleted));
					lst.Add(Fmt("StatsJCEdited", fp.StatsJC_Edited));
					break;
				case EWizardMode.SimilarContacts:
				case EWizardMode.SimilarContactsSel:
					if (fp.StatsSC_cFound == 0)
					{
						lst.Add(lang["NoSimilars"]);
						break;
					}
					lst.Add(Fmt("StatsSCFound", fp.StatsSC_cFound));
					lst.Add(Fmt("StatsSCMerged", fp.StatsSC_cMerged));
					lst.Add(Fmt("StatsSCDeleted", fp.StatsSC_cDeleted));
					if (fp.StatsSC_cConflicts > 0)
						lst.Add(Fmt("StatsSCConflicts", fp.StatsSC_cConflicts));
					break;
			}
			return string.Join("\n", lst.ToArray());
		}

		/// <summary>
		/// The text of the key with {0}, {1}... replaced by the numbers
		/// </summary>
		private string Fmt(string sKey, params int[] an)
		{
			string s = lang[sKey];
			for (int i = 0; i < an.Length; i++)
				s = s.Replace("{" + i + "}", an[i].ToString());
			return s;
		}

		/// <summary>
		/// Whether the run found something the free version left unchanged (it neither deletes,
		/// merges nor saves)
		/// </summary>
		private bool IsAnythingLeft()
		{
			var fp = Wizard.fp;
			switch (fp.nMode)
			{
				case EWizardMode.Normal:
				case EWizardMode.MergeConflicts:
					return fp.Stats.Duplicates > 0 || fp.StatsDL_cItemsFound > 0;
				case EWizardMode.JunkContacts:
					return fp.StatsJC_Found > 0;
				default:
					return fp.StatsSC_cFound > 0;
			}
		}

		private void UpdateTrialControls()
		{
			bool bFree = Globals.Lib.GetRest(false) != 0;
			bool bShowFree = bFree && IsAnythingLeft();
			lblFree.Text = lang["FreeNothingChanged"].Replace("{PN}", Globals.Lang["LID_PRODUCT_NAME"]);
			lblFree.Visible = bShowFree;
			lnkBuy.Visible = bShowFree;
			m_wizard.GetWizardButton(EWizardButton.wbActivate).Visible = bFree;
			m_wizard.UpdateLayout();
		}

		/// <summary>
		/// After a similar-contacts run: skipped groups may be reviewed again (a new similar
		/// search), skipped empty contacts may be cleaned up (a junk run). Each question can be
		/// turned off by the user.
		/// </summary>
		private void AskFollowUpQuestions()
		{
			try
			{
				if (Wizard.fp.sc.bSkippedSimilars && FormMsgbox.ShowSkippedSimilarsQuestion() == DialogResult.Yes)
				{
					RestartWith(EWizardMode.SimilarContacts);
					return;
				}
				if (Wizard.fp.sc.bWasEmptyContacts && FormMsgbox.ShowEmptyContactsQuestion() == DialogResult.Yes)
				{
					RestartWith(EWizardMode.JunkContacts);
					return;
				}
			}
			catch (Exception exc)
			{
				Globals.Log.Error(dbgMODULENAME + ".AskFollowUpQuestions", exc);
			}
		}

		/// <summary>
		/// As the actions page does: fresh counts, the new mode, the welcome page.
		/// </summary>
		private void RestartWith(EWizardMode nMode)
		{
			DuplicateRemover.Wizard.DR.ResetStats();
			Wizard.fp.nMode = nMode;
			m_wizard.ShowNextPage("welcome", false);
		}
		#endregion

		#region Event Handlers
		private void lnkBuy_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			CForms.ShowBuyFullVersion(true);
			UpdateTrialControls();
		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.lang = new CLangControl();
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblStats = new System.Windows.Forms.Label();
			this.lblFree = new System.Windows.Forms.Label();
			this.lnkBuy = new System.Windows.Forms.LinkLabel();
			this.lblNext = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lang
			// 
			this.lang.Name = "lang";
			this.lang.Visible = false;
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.Location = new System.Drawing.Point(26, 36);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(300, 21);
			this.lblTitle.TabIndex = 0;
			this.lblTitle.Text = "The wizard has finished. Results:";
			// 
			// lblStats
			// 
			this.lblStats.Location = new System.Drawing.Point(46, 69);
			this.lblStats.Name = "lblStats";
			this.lblStats.Size = new System.Drawing.Size(712, 170);
			this.lblStats.TabIndex = 1;
			// 
			// lblFree
			// 
			this.lblFree.Location = new System.Drawing.Point(26, 250);
			this.lblFree.Name = "lblFree";
			this.lblFree.Size = new System.Drawing.Size(732, 80);
			this.lblFree.TabIndex = 2;
			this.lblFree.Visible = false;
			// 
			// lnkBuy
			// 
			this.lnkBuy.AutoSize = true;
			this.lnkBuy.Location = new System.Drawing.Point(26, 334);
			this.lnkBuy.Name = "lnkBuy";
			this.lnkBuy.Size = new System.Drawing.Size(200, 21);
			this.lnkBuy.TabIndex = 3;
			this.lnkBuy.TabStop = true;
			this.lnkBuy.Text = "Get the full version...";
			this.lnkBuy.Visible = false;
			this.lnkBuy.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkBuy_LinkClicked);
			// 
			// lblNext
			// 
			this.lblNext.Location = new System.Drawing.Point(26, 380);
			this.lblNext.Name = "lblNext";
			this.lblNext.Size = new System.Drawing.Size(732, 53);
			this.lblNext.TabIndex = 4;
			this.lblNext.Text = "Click Next for more actions, or Close to end the wizard.";
			// 
			// CtlWizardPageFinish
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.lang);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.lblStats);
			this.Controls.Add(this.lblFree);
			this.Controls.Add(this.lnkBuy);
			this.Controls.Add(this.lblNext);
			this.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Name = "CtlWizardPageFinish";
			this.Size = new System.Drawing.Size(784, 472);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
