/*
 * Test form for MergeDR.Merge. The user enters two entry IDs, one store ID and an item type.
 * btnDetect_Click opens both items through an RDO session, runs the merge in DetectOnly mode, and
 * writes the result, the conflicting keys and MergeDR.g_sLastMergeLog into txtResult. When no
 * wizard run holds a session, the add-in session is lent to fp for the call and removed
 * afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Redemption;

namespace DuplicateRemover
{
    /// <summary>
    /// Debug dry run of a merge (CForms.ShowDebugMerge): opens two items by entry ID and store ID
    /// and shows what MergeDR.Merge in DetectOnly mode reports and logs. Nothing is saved.
    /// </summary>
    internal class FormDebugManualMerge : Form
    {
        private const string dbgMODULENAME = "FormDebugManualMerge";

        /// <summary>
        /// Item types offered in the combo box. The chosen one is passed to Merge as the type of
        /// both items.
        /// </summary>
        private static readonly rdoItemType[] s_aItemTypes = new rdoItemType[]
        {
            rdoItemType.olContactItem, rdoItemType.olAppointmentItem, rdoItemType.olMailItem,
            rdoItemType.olTaskItem, rdoItemType.olNoteItem, rdoItemType.olJournalItem
        };

        private TableLayoutPanel tblIDs;
        private TextBox txtOriginalEntryID;
        private TextBox txtDuplicateEntryID;
        private TextBox txtStoreID;
        private ComboBox cboItemType;
        private Button btnDetect;
        private TextBox txtResult;

        public FormDebugManualMerge()
        {
            tblIDs = new TableLayoutPanel();
            txtOriginalEntryID = new TextBox();
            txtDuplicateEntryID = new TextBox();
            txtStoreID = new TextBox();
            cboItemType = new ComboBox();
            btnDetect = new Button();
            txtResult = new TextBox();
            SuspendLayout();

            tblIDs.Name = "tblIDs";
            tblIDs.Dock = DockStyle.Top;
            tblIDs.AutoSize = true;
            tblIDs.ColumnCount = 2;
            tblIDs.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tblIDs.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            AddRow("Original EntryID", txtOriginalEntryID);
            AddRow("Duplicate EntryID", txtDuplicateEntryID);
            AddRow("StoreID", txtStoreID);
            cboItemType.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (rdoItemType eType in s_aItemTypes)
                cboItemType.Items.Add(eType);
            cboItemType.SelectedIndex = 0;
            AddRow("Item type", cboItemType);
            btnDetect.Name = "btnDetect";
            btnDetect.Text = "Detect";
            btnDetect.AutoSize = true;
            btnDetect.Click += btnDetect_Click;
            // Placed in column 1 of the row after the last AddRow, under the inputs.
            tblIDs.Controls.Add(btnDetect, 1, tblIDs.RowCount);

            txtResult.Name = "txtResult";
            txtResult.Dock = DockStyle.Fill;
            txtResult.Multiline = true;
            txtResult.ReadOnly = true;
            txtResult.WordWrap = false;
            txtResult.ScrollBars = ScrollBars.Both;
            txtResult.Font = new Font(FontFamily.GenericMonospace, 9F);

            // txtResult is added before tblIDs so that it fills the space left below the
            // top-docked table.
            Controls.Add(txtResult);
            Controls.Add(tblIDs);

            Name = "FormDebugManualMerge";
            Text = "Manual merge (debug, detect only)";
            AcceptButton = btnDetect;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Size = WinApi.Scale(new Size(800, 560));
            ResumeLayout(false);
            PerformLayout();
        }

        private void AddRow(string sLabel, Control ctl)
        {
            // The post-increment returns the old count as the new row's index. The first call gets
            // row 0 and leaves RowCount at 1.
            int iRow = tblIDs.RowCount++;
            tblIDs.Controls.Add(new Label { Text = sLabel, AutoSize = true, Anchor = AnchorStyles.Left }, 0, iRow);
            ctl.Dock = DockStyle.Fill;
            tblIDs.Controls.Add(ctl, 1, iRow);
        }

        private void btnDetect_Click(object sender, EventArgs e)
        {
            // The running wizard's session is used if there is one, otherwise the add-in session.
            RDOSession oSession = Wizard.fp.RdoSession ?? Globals.Sessions.AddinSession;
            // Remembers whether the session is borrowed, so the finally block clears only what
            // this method set.
            bool bSetSession = Wizard.fp.RdoSession == null;
            RDOMail oOriginal = null, oDuplicate = null;
            try
            {
                // MergeDR reads the session of the run for its attachment matrix.
                if (bSetSession)
                    Wizard.fp.RdoSession = oSession;
                // A single store ID serves both lookups, so both items must be in the same store.
                string sStoreID = txtStoreID.Text.Trim();
                oOriginal = oSession.GetMessageFromID(txtOriginalEntryID.Text.Trim(), sStoreID, System.Reflection.Missing.Value);
                oDuplicate = oSession.GetMessageFromID(txtDuplicateEntryID.Text.Trim(), sStoreID, System.Reflection.Missing.Value);

                string sConflictingPropKeys;
                var eResult = MergeDR.Merge(oOriginal, oDuplicate, MergeDR.EMergeItemsMode.DetectOnly, (rdoItemType)cboItemType.SelectedItem, out sConflictingPropKeys);
                // A null key list shows as empty. The merge log's line breaks are normalized to
                // CRLF so it wraps correctly in the multiline box.
                txtResult.Text = "Result: " + eResult.ToString() + "\r\nConflicting: " + (sConflictingPropKeys ?? "")
                    + "\r\n\r\n" + (MergeDR.g_sLastMergeLog ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");
            }
            catch (Exception ex)
            {
                Globals.Log.Error(dbgMODULENAME + ".btnDetect_Click", ex);
                // On failure the exception text replaces the result.
                txtResult.Text = ex.ToString();
            }
            finally
            {
                // Reset only when set here, so a running wizard's session stays in place.
                if (bSetSession)
                    Wizard.fp.RdoSession = null;
                // Both items are released in finally, whether or not the merge succeeded.
                Globals.ReleaseCOM(oOriginal, true);
                Globals.ReleaseCOM(oDuplicate, true);
            }
        }
    }
}
