/*
 * Implements a wizard page that offers three follow-up actions: merging conflicting items,
 * cleaning up junk contacts and merging similar contacts. Entering the page sets the caption,
 * hides the Next and Debug buttons, and disables the junk button when the currently selected
 * folder is the one recorded as blocked. Leaving the page shows those buttons again unless the
 * wizard is closing. Each action resets the duplicate-removal statistics, sets the wizard mode and
 * returns to the "welcome" page.
 */
using System;
using System.Windows.Forms;

namespace DuplicateRemover
{
	internal partial class CtlWizardPageActions : CtlWizardPageBase
	{
		const string dbgMODULENAME = "CtlWizardPageActions";

		public CtlWizardPageActions(CtlWizardBase wizard, string key)
			: base(wizard, key)
		{
			InitializeComponent();

			// Adjust widgets positions so that they are vertically centered

			int cyAction1 = btnMergeConflicts.Bottom - lblConflicts.Top;
			int cyAction2 = btnProcessJunkContacts.Bottom - lblJunkContacts.Top;
			int cyAction3 = btnSimilarContacts.Bottom - lblSimilarContacts.Top;

			// The height left after the three label-and-button blocks is split into four equal
			// gaps: above, between and below the blocks. For example, a client height of 472 with
			// three 75-pixel blocks gives gaps of (472 - 225) / 4 = 61.
			int cy = (ClientSize.Height - cyAction1 - cyAction2 - cyAction3) / 4;
			int y = cy;
			lblConflicts.Top = y;
			// The button is placed so that its bottom lines up with the bottom of the block that
			// starts at the label's top.
			btnMergeConflicts.Top = y + cyAction1 - btnMergeConflicts.Height;

			y += cyAction1 + cy;
			lblJunkContacts.Top = y;
			btnProcessJunkContacts.Top = y + cyAction1 - btnProcessJunkContacts.Height;

			y += cyAction1 + cy;
			lblSimilarContacts.Top = y;
			btnSimilarContacts.Top = y + cyAction1 - btnSimilarContacts.Height;

			y += cyAction1 + cy;			
		}

		public override void OnPageLocalized()
		{
		}

		public override void OnPageEnter()
		{
			try
			{
				m_wizard.Text = lang["FormCaption"].Replace("{PN}", Globals.Lang["LID_PRODUCT_NAME"]);

				m_wizard.GetWizardButton(EWizardButton.wbNext).Visible = false;
				m_wizard.GetWizardButton(EWizardButton.wbDebug).Visible = false;

				bool bDisableJunkButton = false;
				// The junk button is disabled only when a blocked folder is recorded and the
				// current folder matches both its entry ID and its store ID.
				if (!string.IsNullOrEmpty(Wizard.fp.Actions_BlockJunkFolder_EntryID) && Wizard.fp.oFolder != null)
				{
					bDisableJunkButton = Wizard.fp.oFolder.EntryID == Wizard.fp.Actions_BlockJunkFolder_EntryID
						&& Wizard.fp.oFolder.StoreID == Wizard.fp.Actions_BlockJunkFolder_StoreID;
				}

				btnProcessJunkContacts.Enabled = !bDisableJunkButton;
			}
			catch (Exception e)
			{
				Globals.Log.Error(dbgMODULENAME + ".OnPageEnter", e);
			}
		}

		public override void OnPageLeave(bool bWizardClosing)
		{
			if (!bWizardClosing)
			{
				m_wizard.GetWizardButton(EWizardButton.wbNext).Visible = true;
				m_wizard.GetWizardButton(EWizardButton.wbDebug).Visible = Globals.Options.DebugButton;
			}
		}

		public override void OnActivateProduct()
		{
			// Reruns the page-entry logic so that the caption and button states are refreshed.
			OnPageEnter();
		}


		public override bool OnWizardButtonClick(EWizardButton nBtn)
		{
			return false;
		}

		public override void OnWizardClosing(object sender, FormClosingEventArgs e)
		{
		}

		private void btnMergeConflicts_Click(object sender, EventArgs e)
		{
			// The dialog blocks until it closes, and the merge starts only when it reports true.
			var bVersionGood = CForms.ShowBuyFullVersion(false); // blocking

			if (bVersionGood)
			{
				DuplicateRemover.Wizard.DR.ResetStats();

				Wizard.fp.nMode = EWizardMode.MergeConflicts;
				m_wizard.ShowNextPage("welcome", false);
			}
		}

		private void btnProcessJunkContacts_Click(object sender, EventArgs e)
		{
			DuplicateRemover.Wizard.DR.ResetStats();

			Wizard.fp.nMode = EWizardMode.JunkContacts;
			// Clearing the recorded blocked folder means the junk button is enabled the next time
			// this page is entered.
			Wizard.fp.Actions_BlockJunkFolder_EntryID = null;
			Wizard.fp.Actions_BlockJunkFolder_StoreID = null;
			m_wizard.ShowNextPage("welcome", false);
		}

		private void btnSimilarContacts_Click(object sender, EventArgs e)
		{
			DuplicateRemover.Wizard.DR.ResetStats();

			Wizard.fp.nMode = EWizardMode.SimilarContacts;
			m_wizard.ShowNextPage("welcome", false);
		}
	}
}
