/*
 * Lists the junk contacts in fp.oFoundJunks by category, one row per entry of s_aTypes. The arrays
 * m_achk, m_albl and m_abtn share the row index with s_aTypes, so a sender's index in its array
 * selects the category. A check box click or a closed Review dialog changes the contacts'
 * Marked4Delete flags, and then UpdateCounts redraws every row from fresh counts. Next moves on to
 * progress with the history cleared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DuplicateRemover
{
	/// <summary>
	/// Shown between the two junk passes of the progress page: the junk categories with their
	/// counts. A category's check box marks all its contacts for deletion (or none); Review opens
	/// them in FormEditJunks to mark, unmark or edit one by one. Next goes back to progress, which
	/// deletes the marked contacts and saves the edited ones.
	/// </summary>
	internal class CtlWizardPageJunks : CtlWizardPageBase
	{
		private const string dbgMODULENAME = "CtlWizardPageJunks";

		#region Variables
		/// <summary>The categories, in the order of the rows</summary>
		private static readonly EJunkContactType[] s_aTypes = new EJunkContactType[]
		{
			EJunkContactType.EmptyJunk,
			EJunkContactType.NameOnly,
			EJunkContactType.PhoneOnly,
			EJunkContactType.EmailOnly,
			EJunkContactType.OnlyOneOtherField,
			EJunkContactType.OtherPossibleJunk
		};

		private CLangControl lang;
		private Label lblTitle;
		private Label lblTotal;
		private CheckBox[] m_achk;
		private Label[] m_albl;
		private Button[] m_abtn;
		#endregion

		#region Constructors
		public CtlWizardPageJunks(CtlWizardBase wizard, string key)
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
				UpdateCounts();
			}
			catch (Exception exc)
			{
				Globals.Log.Error(dbgMODULENAME + ".OnPageEnter", exc);
			}
		}

		/// <summary>
		/// Next: progress runs its second junk pass (fp.Progress_nMode is still epmProcessing).
		/// </summary>
		public override bool OnWizardButtonClick(EWizardButton nBtn)
		{
			if (nBtn == EWizardButton.wbNext)
			{
				// The history is reset, so Back on the progress page cannot return here.
				m_wizard.ShowNextPage("progress", true);
				return true;
			}
			return false;
		}
		#endregion

		#region Helpers
		/// <summary>
		/// The counts of each category (all and marked for deletion), its check box checked when
		/// all are marked, grey when some are.
		/// </summary>
		private void UpdateCounts()
		{
			int[] acAll = new int[s_aTypes.Length];
			int[] acDel = new int[s_aTypes.Length];
			// GetStats returns the counts in its own fixed order, so each category's row is looked
			// up. Reordering s_aTypes therefore keeps the counts in the right rows.
			int iEmpty = Array.IndexOf(s_aTypes, EJunkContactType.EmptyJunk);
			int iName = Array.IndexOf(s_aTypes, EJunkContactType.NameOnly);
			int iPhone = Array.IndexOf(s_aTypes, EJunkContactType.PhoneOnly);
			int iEmail = Array.IndexOf(s_aTypes, EJunkContactType.EmailOnly);
			int iOne = Array.IndexOf(s_aTypes, EJunkContactType.OnlyOneOtherField);
			int iOther = Array.IndexOf(s_aTypes, EJunkContactType.OtherPossibleJunk);
			Wizard.fp.oFoundJunks.GetStats(out acAll[iName], out acDel[iName],
				out acAll[iPhone], out acDel[iPhone],
				out acAll[iEmail], out acDel[iEmail],
				out acAll[iOne], out acDel[iOne],
				out acAll[iOther], out acDel[iOther],
				out acAll[iEmpty], out acDel[iEmpty],
				true);

			int cAll = 0, cDel = 0;
			for (int i = 0; i < s_aTypes.Length; i++)
			{
				cAll += acAll[i];
				cDel += acDel[i];
				m_albl[i].Text = lang["Count"].Replace("{0}", acAll[i].ToString()).Replace("{1}", acDel[i].ToString());
				// With 5 contacts, 5 marked gives Checked, 2 gives Indeterminate and 0 gives
				// Unchecked. An empty category also shows Unchecked, and its row is disabled
				// below.
				m_achk[i].CheckState = acDel[i] == 0 ? CheckState.Unchecked : (acDel[i] == acAll[i] ? CheckState.Checked : CheckState.Indeterminate);
				m_achk[i].Enabled = acAll[i] > 0;
				m_abtn[i].Enabled = acAll[i] > 0;
			}
			lblTotal.Text = lang["Total"].Replace("{0}", cAll.ToString()).Replace("{1}", cDel.ToString());
		}

		/// <summary>
		/// The contact base of the folder's store, which the editor's auto-complete lists read
		/// </summary>
		private void EnsureContactBase()
		{
			// Both calls read fp.oFolder, so a folder must be set before Review is used.
			Wizard.fp.Bases.SetCurrentDB(Wizard.fp.oFolder.StoreID);
			Wizard.fp.Bases.db.Sync(Wizard.fp.oFolder.EntryID);
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Marks all the category's contacts for deletion, or none when all were marked.
		/// </summary>
		private void chkType_Click(object sender, EventArgs e)
		{
			try
			{
				int i = Array.IndexOf(m_achk, sender);
				// AutoCheck is off, so the click itself does not change the state. An Unchecked or
				// Indeterminate box marks every contact in the category, and a Checked one unmarks
				// them all.
				bool bMark = m_achk[i].CheckState != CheckState.Checked;
				foreach (JunkContact junk in Wizard.fp.oFoundJunks.Restrict(s_aTypes[i]))
					junk.Marked4Delete = bMark;
				UpdateCounts();
			}
			catch (Exception exc)
			{
				Globals.Log.Error(dbgMODULENAME + ".chkType_Click", exc);
			}
		}

		private void btnReview_Click(object sender, EventArgs e)
		{
			try
			{
				int i = Array.IndexOf(m_abtn, sender);
				List<JunkContact> lst = Wizard.fp.oFoundJunks.Restrict(s_aTypes[i]);
				// An empty category has nothing to review, so no dialog is opened.
				if (lst.Count == 0)
					return;

				EnsureContactBase();
				using (FormEditJunks frm = new FormEditJunks(lst, false))
				{
					frm.ShowDialog(m_wizard);
				}
				// The dialog may have marked, unmarked or edited contacts, so the rows are counted
				// again.
				UpdateCounts();
			}
			catch (Exception exc)
			{
				Globals.Log.Error(dbgMODULENAME + ".btnReview_Click", exc);
			}
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Rows start at y 84 and are 48 apart, and each takes three tab indexes. For example, row
		/// 2 sits at y 180 with tab indexes 7, 8 and 9. lblTotal then goes 8 below the sixth row,
		/// at y 380.
		/// </summary>
		private void InitializeComponent()
		{
			string[] asNames = new string[] { "Empty", "NameOnly", "PhoneOnly", "EmailOnly", "OnlyOneOther", "Other" };
			string[] asTexts = new string[]
			{
				"Empty contacts",
				"Contacts with a name only",
				"Contacts with a phone number only",
				"Contacts with an e-mail address only",
				"Contacts with only one other field",
				"Other possible junk contacts"
			};

			this.lang = new CLangControl();
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblTotal = new System.Windows.Forms.Label();
			this.m_achk = new CheckBox[s_aTypes.Length];
			this.m_albl = new Label[s_aTypes.Length];
			this.m_abtn = new Button[s_aTypes.Length];
			this.SuspendLayout();
			// 
			// lang
			// 
			this.lang.Name = "lang";
			this.lang.Visible = false;
			// 
			// lblTitle
			// 
			this.lblTitle.Location = new System.Drawing.Point(26, 20);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(732, 53);
			this.lblTitle.TabIndex = 0;
			this.lblTitle.Text = "Junk contacts were found. Check the kinds of contacts to delete, or click Review to check, uncheck or edit them one by one.";
			this.Controls.Add(this.lang);
			this.Controls.Add(this.lblTitle);
			// 
			// one row per category: chk<Name>, lblCount<Name>, btnReview<Name>
			// 
			for (int i = 0; i < s_aTypes.Length; i++)
			{
				int y = 84 + i * 48;
				this.m_achk[i] = new CheckBox();
				this.m_achk[i].AutoCheck = false;
				this.m_achk[i].Location = new System.Drawing.Point(30, y);
				this.m_achk[i].Name = "chk" + asNames[i];
				this.m_achk[i].Size = new System.Drawing.Size(360, 30);
				this.m_achk[i].TabIndex = 1 + 3 * i;
				this.m_achk[i].Text = asTexts[i];
				this.m_achk[i].Click += new System.EventHandler(this.chkType_Click);

				this.m_albl[i] = new Label();
				this.m_albl[i].Location = new System.Drawing.Point(396, y + 4);
				this.m_albl[i].Name = "lblCount" + asNames[i];
				this.m_albl[i].Size = new System.Drawing.Size(230, 26);
				this.m_albl[i].TabIndex = 2 + 3 * i;

				this.m_abtn[i] = new Button();
				this.m_abtn[i].BackColor = System.Drawing.SystemColors.Control;
				this.m_abtn[i].Location = new System.Drawing.Point(632, y - 2);
				this.m_abtn[i].Name = "btnReview" + asNames[i];
				this.m_abtn[i].Size = new System.Drawing.Size(126, 34);
				this.m_abtn[i].TabIndex = 3 + 3 * i;
				this.m_abtn[i].Text = "Review...";
				this.m_abtn[i].UseVisualStyleBackColor = false;
				this.m_abtn[i].Click += new System.EventHandler(this.btnReview_Click);

				this.Controls.Add(this.m_achk[i]);
				this.Controls.Add(this.m_albl[i]);
				this.Controls.Add(this.m_abtn[i]);
			}
			// 
			// lblTotal
			// 
			this.lblTotal.Location = new System.Drawing.Point(26, 84 + s_aTypes.Length * 48 + 8);
			this.lblTotal.Name = "lblTotal";
			this.lblTotal.Size = new System.Drawing.Size(732, 53);
			this.lblTotal.TabIndex = 1 + 3 * s_aTypes.Length;
			this.Controls.Add(this.lblTotal);
			// 
			// CtlWizardPageJunks
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Name = "CtlWizardPageJunks";
			this.Size = new System.Drawing.Size(784, 472);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
