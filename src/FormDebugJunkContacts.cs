/*
 * Read-only window over the junk classification log. The constructor copies JunkContact.g_sLog
 * into a monospaced, unwrapped text box once, so the view does not follow later log changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DuplicateRemover
{
    /// <summary>
    /// Debug view of the junk search's classification log (JunkContact.g_sLog), which the
    /// progress page opens after a junk search when the log is kept (Options.DebugButton).
    /// </summary>
    internal class FormDebugJunkContacts : Form
    {
        private const string dbgMODULENAME = "FormDebugJunkContacts";

        private TextBox txtLog;
        private Button btnClose;

        public FormDebugJunkContacts()
        {
            txtLog = new TextBox();
            btnClose = new Button();
            SuspendLayout();

            txtLog.Name = "txtLog";
            txtLog.Dock = DockStyle.Fill;
            txtLog.Multiline = true;
            txtLog.ReadOnly = true;
            txtLog.WordWrap = false;
            txtLog.ScrollBars = ScrollBars.Both;
            txtLog.Font = new Font(FontFamily.GenericMonospace, 9F);
            // Line breaks are normalized. All CRLF pairs become LF, then every LF becomes CRLF, so
            // mixed text like "a\nb\r\nc" shows as three lines. A null log gives an empty box.
            txtLog.Text = JunkContact.g_sLog == null ? "" : JunkContact.g_sLog.ToString().Replace("\r\n", "\n").Replace("\n", "\r\n");

            btnClose.Name = "btnClose";
            btnClose.Text = "Close";
            btnClose.Dock = DockStyle.Bottom;
            // The Close button returns OK and is both AcceptButton and CancelButton, so Enter and
            // Esc also close the dialog.
            btnClose.DialogResult = DialogResult.OK;

            Controls.Add(txtLog);
            Controls.Add(btnClose);

            Name = "FormDebugJunkContacts";
            Text = "Junk contacts (debug)";
            AcceptButton = btnClose;
            CancelButton = btnClose;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Size = WinApi.Scale(new Size(800, 500));
            ResumeLayout(false);
        }
    }
}
