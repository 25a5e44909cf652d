/*
 * Asks whether to mark a contact for removal and returns Yes or No. When it closes, it saves the
 * opposite of the "do not show again" box into the global options. Before that, the constructor
 * localizes the form, puts the product name into the caption and scales by the primary DPI factor.
 */
using System;
using System.Windows.Forms;

namespace DuplicateRemover
{
	internal partial class FormDeleteJunkWarning : Form
	{
		public FormDeleteJunkWarning()
		{
			InitializeComponent();
			Globals.Lang.LocalizeForm(this);
			Text = (Text ?? String.Empty).Replace("{PN}", Globals.Lang["LID_PRODUCT_NAME"]);

			Scale(WinApi.PrimaryDPIScaleFactor);
		}

		private void FormDeleteJunkWarning_Load(object sender, EventArgs e)
		{
			const int OFFSET = 18;
			int iOffsetMin = (int)(OFFSET * WinApi.PrimaryDPIScaleFactor.Width);

			// The label must end at least 18 DPI-scaled pixels inside the client area, so the
			// window widens by exactly the shortfall.
			if (label1.Right + iOffsetMin > ClientSize.Width)
				Width += label1.Right + iOffsetMin - ClientSize.Width;
		}

		private void btnYes_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Yes;
		}

		private void btnNo_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.No;
		}

		// If no dialog result code, set Yes
		private void FormDeleteJunkWarning_FormClosing(object sender, FormClosingEventArgs e)
		{
			Globals.Options.ShowDeleteJunkWarning = !chkDontShowAgain.Checked;

			if (DialogResult != DialogResult.Yes &&
				DialogResult != DialogResult.No)
				DialogResult = DialogResult.Yes;
		}
	}
}
