/*
 * Builds a fixed-size warning dialog with the system warning icon on the left, the explanation
 * text filling the rest, and OK and Cancel buttons along the bottom. When it is shown with
 * ShowDialog, either button closes it and its DialogResult is the caller's answer. Enter and
 * Escape map to the same two buttons. Sizes pass through WinApi.Scale, and the caption is
 * localized before its {PN} placeholder gets the product name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DuplicateRemover
{
    /// <summary>
    /// Warns that merging changes the original items and removes the duplicates (they are kept
    /// in the backup folder or Deleted Items). OK goes on, Cancel stops; the debug launcher
    /// shows it.
    /// </summary>
    internal class FormMergeWarning : Form
    {
        private const string dbgMODULENAME = "FormMergeWarning";

        private PictureBox picWarning;
        private Label lblText;
        private FlowLayoutPanel pnlButtons;
        private Button btnOK;
        private Button btnCancel;

        public FormMergeWarning()
        {
            picWarning = new PictureBox();
            lblText = new Label();
            pnlButtons = new FlowLayoutPanel();
            btnOK = new Button();
            btnCancel = new Button();
            SuspendLayout();

            picWarning.Name = "picWarning";
            picWarning.Image = SystemIcons.Warning.ToBitmap();
            picWarning.SizeMode = PictureBoxSizeMode.CenterImage;
            picWarning.Dock = DockStyle.Left;
            // Only the width is scaled; docking to the left makes the height follow the form.
            picWarning.Width = WinApi.Scale(new Size(56, 0)).Width;

            lblText.Name = "lblText";
            lblText.Dock = DockStyle.Fill;
            lblText.Padding = new Padding(4, 12, 12, 4);
            lblText.Text = "Merging changes the original items. Merged duplicates are removed; a copy of each changed item is kept in the backup folder or in Deleted Items.";

            btnOK.Name = "btnOK";
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.MinimumSize = WinApi.Scale(new Size(88, 26));
            btnCancel.Name = "btnCancel";
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            // Cancel takes OK's already scaled minimum, so both buttons are the same size.
            btnCancel.MinimumSize = btnOK.MinimumSize;

            pnlButtons.Name = "pnlButtons";
            pnlButtons.Dock = DockStyle.Bottom;
            pnlButtons.AutoSize = true;
            // Right-to-left flow with Cancel added first puts Cancel at the right edge and OK to
            // its left.
            pnlButtons.FlowDirection = FlowDirection.RightToLeft;
            pnlButtons.Padding = new Padding(4, 6, 4, 6);
            pnlButtons.Controls.AddRange(new Control[] { btnCancel, btnOK });

            // Docking is laid out from the last added control backwards: the button panel takes
            // the bottom, the icon the left, and the Fill label gets what remains.
            Controls.Add(lblText);
            Controls.Add(picWarning);
            Controls.Add(pnlButtons);

            Name = "FormMergeWarning";
            Text = "{PN}";
            Font = SystemFonts.MessageBoxFont;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = WinApi.Scale(new Size(420, 150));
            ResumeLayout(false);

            Globals.Lang.LocalizeForm(this);
            // Runs after localization, so a {PN} in a translated caption is replaced too.
            Text = Text.Replace("{PN}", Globals.Lang["LID_PRODUCT_NAME"]);
        }
    }
}
