// Stand-in for the PickFolder4Team library (managed base class PickFolder4Team.PickFolderLib),
// written from its callers in src/ (Globals.cs, COptions.cs). PickFolder shows a modal Windows
// Forms dialog with the tree Stores -> IPMRootFolder -> Folders read through the Redemption
// objects, filtered by EPickFolderFlags, and returns the chosen RDOFolder (the caller owns it) or
// null when the user cancels. DlgWnds holds the window of each open dialog.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Redemption;

namespace PickFolder4Team
{
	public class PickFolderLib
	{
		const string dbgMODULENAME = "PickFolderLib";

		string m_sProductCode;
		bool m_bUseLog;
		// dialog window -> dialog window, one entry per open picker
		Dictionary<IntPtr, IntPtr> m_mapDlgWnds = new Dictionary<IntPtr, IntPtr>();

		protected PickFolderLib(string sProductCode, string sLangID, string sFileMask, bool bUseLog, string s5)
		{
			m_sProductCode = sProductCode;
			m_bUseLog = bUseLog;
		}

		#region logging (overridden by the host)
		protected virtual void warLogger(string sFrom, string sDesc, int lNum)
		{
		}

		protected virtual void errLogger(string sFrom, int lNum, string sDesc)
		{
		}
		#endregion

		public Dictionary<IntPtr, IntPtr>.ValueCollection DlgWnds
		{
			get { return m_mapDlgWnds.Values; }
		}

		public void DoneLib()
		{
			m_mapDlgWnds.Clear();
		}

		public RDOFolder PickFolder(RDOSession oSession, RDOFolder oFolder, IntPtr hwndParent, EPickFolderFlags nFlags)
		{
			int nAllow = (int)nFlags & 0xFF;
			int nRestrict = ((int)nFlags >> 8) & 0xFF;
			string sInitEntryID = oFolder != null ? oFolder.EntryID : null;
			string sInitStoreID = oFolder != null ? oFolder.StoreID : null;

			using (FormPickFolder dlg = new FormPickFolder())
			{
				dlg.Text = string.IsNullOrEmpty(m_sProductCode) ? "Pick a folder" : m_sProductCode + " - Pick a folder";
				TreeNode oSelected = null;
				RDOStores oStores = oSession.Stores;
				for (int nStore = 1; nStore <= oStores.Count; nStore++)
				{
					try
					{
						RDOStore oStore = oStores.Item(nStore);
						TreeNode oStoreNode = new TreeNode(oStore.Name);
						oStoreNode.ForeColor = SystemColors.GrayText;
						AddSubFolders(oStoreNode.Nodes, oStore.IPMRootFolder, nAllow, nRestrict, sInitEntryID, sInitStoreID, ref oSelected);
						dlg.tv.Nodes.Add(oStoreNode);
						oStoreNode.Expand();
					}
					catch (Exception ex)
					{
						if (m_bUseLog)
							warLogger(dbgMODULENAME + ".PickFolder", ex.Message, nStore);
					}
				}
				if (oSelected != null)
				{
					dlg.tv.SelectedNode = oSelected;
					oSelected.EnsureVisible();
				}
				dlg.UpdateOK();

				Control oParent = hwndParent != IntPtr.Zero ? Control.FromHandle(hwndParent) : null;
				Form oOwner = oParent != null ? oParent.FindForm() : null;
				dlg.StartPosition = oOwner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
				IntPtr hwndDlg = IntPtr.Zero;
				dlg.Load += delegate { hwndDlg = dlg.Handle; m_mapDlgWnds[hwndDlg] = hwndDlg; };
				DialogResult nResult;
				try
				{
					nResult = oOwner != null ? dlg.ShowDialog(oOwner) : dlg.ShowDialog();
				}
				finally
				{
					m_mapDlgWnds.Remove(hwndDlg);
				}
				return nResult == DialogResult.OK ? dlg.Picked : null;
			}
		}

		// Adds the subfolders of oParent that the flags show; a hidden folder with shown subfolders
		// stays in the tree (greyed, not pickable) as their way down.
		void AddSubFolders(TreeNodeCollection nodes, RDOFolder oParent, int nAllow, int nRestrict, string sInitEntryID, string sInitStoreID, ref TreeNode oSelected)
		{
			RDOFolders oFolders = oParent.Folders;
			for (int i = 1; i <= oFolders.Count; i++)
			{
				RDOFolder oSub = oFolders.Item(i);
				int nBit = ItemTypeBit(oSub.DefaultItemType);
				bool bShown = nRestrict == 0 || (nBit & nRestrict) != 0;
				bool bPickable = bShown && (nBit & nAllow) != 0;

				TreeNode node = new TreeNode(oSub.Name);
				AddSubFolders(node.Nodes, oSub, nAllow, nRestrict, sInitEntryID, sInitStoreID, ref oSelected);
				if (!bShown && node.Nodes.Count == 0)
					continue;
				if (bPickable)
				{
					node.Tag = oSub;
					if (sInitEntryID != null
						&& string.Equals(oSub.EntryID, sInitEntryID, StringComparison.OrdinalIgnoreCase)
						&& string.Equals(oSub.StoreID, sInitStoreID, StringComparison.OrdinalIgnoreCase))
						oSelected = node;
				}
				else
					node.ForeColor = SystemColors.GrayText;
				nodes.Add(node);
			}
		}

		// The flag bit of a folder's default item type (Outlook item type n is bit n); comm items
		// count as mails.
		static int ItemTypeBit(int nDefaultItemType)
		{
			rdoItemType e = (rdoItemType)nDefaultItemType;
			if (e == rdoItemType.olMailItem || e == rdoItemType.rdoCommItem) return (int)EPickFolderFlags.pffAllowMails;
			if (e == rdoItemType.olAppointmentItem) return (int)EPickFolderFlags.pffAllowAppointments;
			if (e == rdoItemType.olContactItem) return (int)EPickFolderFlags.pffAllowContacts;
			if (e == rdoItemType.olTaskItem) return (int)EPickFolderFlags.pffAllowTasks;
			if (e == rdoItemType.olJournalItem) return (int)EPickFolderFlags.pffAllowJournals;
			if (e == rdoItemType.olNoteItem) return (int)EPickFolderFlags.pffAllowNotes;
			if (e == rdoItemType.olPostItem) return (int)EPickFolderFlags.pffAllowPosts;
			if (e == rdoItemType.olDistributionListItem) return (int)EPickFolderFlags.pffAllowDistLists;
			return 0;
		}

		#region the dialog
		class FormPickFolder : Form
		{
			public TreeView tv = new TreeView();
			// the folder of the selected node, kept here because the tree may lose its selection
			// when the dialog window closes
			public RDOFolder Picked;
			Button btnOK = new Button();
			Button btnCancel = new Button();

			public FormPickFolder()
			{
				FlowLayoutPanel pnlButtons = new FlowLayoutPanel();
				pnlButtons.Dock = DockStyle.Bottom;
				pnlButtons.FlowDirection = FlowDirection.RightToLeft;
				pnlButtons.AutoSize = true;
				btnCancel.Text = "Cancel";
				btnCancel.DialogResult = DialogResult.Cancel;
				btnOK.Text = "OK";
				btnOK.DialogResult = DialogResult.OK;
				pnlButtons.Controls.Add(btnCancel);
				pnlButtons.Controls.Add(btnOK);

				tv.Dock = DockStyle.Fill;
				tv.HideSelection = false;
				tv.AfterSelect += delegate { UpdateOK(); };
				tv.NodeMouseDoubleClick += delegate(object sender, TreeNodeMouseClickEventArgs e)
				{
					if (e.Node.Tag != null)
					{
						tv.SelectedNode = e.Node;
						DialogResult = DialogResult.OK;
					}
				};

				Controls.Add(tv);
				Controls.Add(pnlButtons);
				AcceptButton = btnOK;
				CancelButton = btnCancel;
				ClientSize = new Size(320, 400);
				MinimizeBox = false;
				MaximizeBox = false;
				ShowInTaskbar = false;
			}

			public void UpdateOK()
			{
				Picked = tv.SelectedNode != null ? tv.SelectedNode.Tag as RDOFolder : null;
				btnOK.Enabled = Picked != null;
			}
		}
		#endregion
	}
}
