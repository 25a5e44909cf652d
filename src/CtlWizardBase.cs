using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DuplicateRemover
{
	/// <summary>
	/// The wizard frame: a header strip with the Vista back button, the content panel holding the
	/// pages, an etched line and the bottom panel with the buttons (Help, Activate, Debug on the
	/// left; Back, Next, Cancel on the right). Pages are kept by key; the keys of the pages left
	/// by ShowNextPage are kept in m_stkHistory, the top one being where Back goes. Button clicks
	/// and closing are offered to the current page first.
	/// </summary>
	internal class CtlWizardBase : Form, IWizard
	{
		private const string dbgMODULENAME = "CtlWizardBase";

		#region Variables
		/// <summary>The pages, in the order they were added</summary>
		private List<CtlWizardPageBase> m_lstPages = new List<CtlWizardPageBase>();
		/// <summary>Index of the shown page in m_lstPages, -1 when none</summary>
		protected int m_iCurrentPage = -1;
		/// <summary>Keys of the pages left by ShowNextPage; Back goes to the top one</summary>
		protected Stack<string> m_stkHistory = new Stack<string>();

		/// <summary>Vista style: the back button is the arrow in the header strip</summary>
		private bool m_bVistaStyle = true;

		protected Panel panTop;
		protected Panel panContent;
		protected Label ctlBorder;
		protected Panel panBottom;

		private CWizardButton btnBackVista;
		private CWizardButton btnBackClassic;
		private CWizardButton btnNext;
		private CWizardButton btnCancel;
		private CWizardButton btnHelp;
		private CWizardButton btnActivate;
		private CWizardButton btnDebug;

		/// <summary>
		/// A wizard button that remembers its own Visible setting, which Control.Visible does not
		/// report while the form is not shown yet.
		/// </summary>
		private class CWizardButton : Button
		{
			public bool VisibleSet = true;

			protected override void SetVisibleCore(bool value)
			{
				VisibleSet = value;
				base.SetVisibleCore(value);
			}
		}
		#endregion

		#region Constructors
		public CtlWizardBase()
		{
			SuspendLayout();

			Font = SystemFonts.MessageBoxFont;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			AutoScaleMode = AutoScaleMode.None;

			panTop = new Panel() { Name = "panTop", Dock = DockStyle.Top, Height = 32 };
			panContent = new Panel() { Name = "panContent", Dock = DockStyle.Fill, Size = new Size(784, 472) };
			ctlBorder = new Label() { Name = "ctlBorder", Dock = DockStyle.Bottom, AutoSize = false, Height = 2, BorderStyle = BorderStyle.Fixed3D };
			panBottom = new Panel() { Name = "panBottom", Dock = DockStyle.Bottom, Height = 55 };

			btnBackVista = NewButton("btnBackVista", "\u2190", EWizardButton.wbBackVista);
			btnBackVista.FlatStyle = FlatStyle.Flat;
			btnBackVista.FlatAppearance.BorderSize = 0;
			btnBackVista.Size = new Size(30, 28);
			btnBackVista.Location = new Point(2, 2);
			panTop.Controls.Add(btnBackVista);

			btnHelp = NewButton("btnHelp", "Help", EWizardButton.wbHelp);
			btnActivate = NewButton("btnActivate", "Activate", EWizardButton.wbActivate);
			btnDebug = NewButton("btnDebug", "Debug", EWizardButton.wbDebug);
			btnBackClassic = NewButton("btnBackClassic", "< Back", EWizardButton.wbBackClassic);
			btnNext = NewButton("btnNext", "Next >", EWizardButton.wbNext);
			btnCancel = NewButton("btnCancel", "Cancel", EWizardButton.wbCancel);
			panBottom.Controls.AddRange(new Control[] { btnHelp, btnActivate, btnDebug, btnBackClassic, btnNext, btnCancel });
			panBottom.Resize += delegate { UpdateLayout(); };

			// Docking takes the last added first: header, buttons, line, then the content fills
			// the rest (derived designer code keeps this order with SetChildIndex).
			Controls.Add(panContent);
			Controls.Add(ctlBorder);
			Controls.Add(panBottom);
			Controls.Add(panTop);

			ResumeLayout(false);
		}

		private CWizardButton NewButton(string sName, string sText, EWizardButton nBtn)
		{
			var btn = new CWizardButton() { Name = sName, Text = sText, Size = new Size(100, 34), Margin = new Padding(6, 0, 6, 0), UseVisualStyleBackColor = true };
			btn.Click += delegate { OnWizardButtonClick(nBtn); };
			return btn;
		}
		#endregion

		#region IWizard
		/// <summary>The state of the current run</summary>
		public Wizard.TFP fp
		{
			get { return Wizard.fp; }
		}
		#endregion

		#region Pages
		public string FirstPageKey { get; set; }

		/// <summary>Shows the Vista back button even when there is no page to go back to</summary>
		public bool btnBackVista_ForceVisible { get; set; }

		public void AddWizardPage(CtlWizardPageBase page)
		{
			page.Visible = false;
			page.Dock = DockStyle.Fill;
			m_lstPages.Add(page);
			panContent.Controls.Add(page);
		}

		public int PageCount
		{
			get { return m_lstPages.Count; }
		}

		public CtlWizardPageBase this[int i]
		{
			get { return m_lstPages[i]; }
		}

		public CtlWizardPageBase CurrentPage
		{
			get { return m_iCurrentPage >= 0 && m_iCurrentPage < m_lstPages.Count ? m_lstPages[m_iCurrentPage] : null; }
		}

		private int FindPage(string key)
		{
			for (int i = 0; i < m_lstPages.Count; i++)
			{
				if (m_lstPages[i].Key == key)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Leaves the current page (its key goes on the history unless bResetHistory, which
		/// empties the history) and enters the page keyNext. False when there is no such page.
		/// </summary>
		public virtual bool ShowNextPage(string keyNext, bool bResetHistory)
		{
			int iNext = FindPage(keyNext);
			if (iNext < 0)
			{
				Globals.Log.Assert(false, dbgMODULENAME + ".ShowNextPage", "no page \"" + keyNext + "\"");
				return false;
			}

			CtlWizardPageBase pageFrom = CurrentPage;
			if (pageFrom != null)
			{
				pageFrom.OnPageLeave(false);
				if (!bResetHistory)
					m_stkHistory.Push(pageFrom.Key);
			}
			if (bResetHistory)
				m_stkHistory.Clear();

			EnterPage(iNext);
			return true;
		}

		/// <summary>
		/// Leaves the current page and enters the one on top of the history. False when the
		/// history is empty.
		/// </summary>
		public virtual bool ShowBackPage()
		{
			if (m_stkHistory.Count == 0)
				return false;

			int iBack = FindPage(m_stkHistory.Peek());
			if (iBack < 0)
			{
				Globals.Log.Assert(false, dbgMODULENAME + ".ShowBackPage", "no page \"" + m_stkHistory.Peek() + "\"");
				return false;
			}
			m_stkHistory.Pop();

			CtlWizardPageBase pageFrom = CurrentPage;
			if (pageFrom != null)
				pageFrom.OnPageLeave(false);

			EnterPage(iBack);
			return true;
		}

		private void EnterPage(int iPage)
		{
			CtlWizardPageBase pageFrom = CurrentPage;
			CtlWizardPageBase pageTo = m_lstPages[iPage];

			m_iCurrentPage = iPage;
			pageTo.Visible = true;
			if (pageFrom != null && pageFrom != pageTo)
				pageFrom.Visible = false;

			UpdateBackButtons();
			UpdateLayout();
			pageTo.OnPageEnter();
		}

		/// <summary>
		/// Whether the first page is shown in a modal window
		/// </summary>
		public virtual bool IsFirstPageModal()
		{
			return true;
		}
		#endregion

		#region Buttons
		public ButtonBase GetWizardButton(EWizardButton nBtn)
		{
			switch (nBtn)
			{
				case EWizardButton.wbBackVista: return btnBackVista;
				case EWizardButton.wbBackClassic: return btnBackClassic;
				case EWizardButton.wbNext: return btnNext;
				case EWizardButton.wbCancel: return btnCancel;
				case EWizardButton.wbHelp: return btnHelp;
				case EWizardButton.wbActivate: return btnActivate;
				case EWizardButton.wbDebug: return btnDebug;
			}
			Globals.Log.Assert(false, dbgMODULENAME + ".GetWizardButton", nBtn.ToString());
			return null;
		}

		/// <summary>
		/// The button is offered to the current page first; when the page does not handle it:
		/// Back goes back, Cancel closes, Help opens the help, Activate activates the product.
		/// </summary>
		protected virtual void OnWizardButtonClick(EWizardButton nBtn)
		{
			try
			{
				CtlWizardPageBase page = CurrentPage;
				if (page != null && page.OnWizardButtonClick(nBtn))
					return;

				switch (nBtn)
				{
					case EWizardButton.wbBackVista:
					case EWizardButton.wbBackClassic:
						ShowBackPage();
						break;
					case EWizardButton.wbCancel:
						Close();
						break;
					case EWizardButton.wbHelp:
						Globals.Lib.ShowContextHelp("");
						break;
					case EWizardButton.wbActivate:
						Globals.Lib.Activate();
						GetWizardButton(EWizardButton.wbActivate).Visible = Globals.Lib.GetRest(false) != 0;
						if (page != null)
							page.OnActivateProduct();
						UpdateLayout();
						break;
				}
			}
			catch (Exception exc)
			{
				Globals.Log.Error(dbgMODULENAME + ".OnWizardButtonClick", exc, nBtn.ToString());
			}
		}

		private void UpdateBackButtons()
		{
			bool bBack = m_stkHistory.Count > 0;
			btnBackVista.Visible = m_bVistaStyle && (bBack || btnBackVista_ForceVisible);
			btnBackVista.Enabled = bBack;
			btnBackClassic.Visible = !m_bVistaStyle && bBack;
		}
		#endregion

		#region Closing
		public void CloseAsync()
		{
			BeginInvoke(new MethodInvoker(Close));
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			OnWizardClosing(this, e);
			base.OnFormClosing(e);
		}

		/// <summary>
		/// The current page may refuse the close (e.Cancel)
		/// </summary>
		protected virtual void OnWizardClosing(object sender, FormClosingEventArgs e)
		{
			CtlWizardPageBase page = CurrentPage;
			if (page != null)
				page.OnWizardClosing(sender, e);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			CtlWizardPageBase page = CurrentPage;
			if (page != null)
				page.OnPageLeave(true);
			base.OnFormClosed(e);
		}
		#endregion

		#region Layout & theme
		/// <summary>
		/// Sets the colours and the back button style: the header arrow from Vista on, the
		/// "&lt; Back" button in the bottom row before.
		/// </summary>
		public void UpdateTheme()
		{
			m_bVistaStyle = Environment.OSVersion.Version.Major >= 6;
			panTop.Visible = m_bVistaStyle;
			panTop.BackColor = SystemColors.Window;
			panContent.BackColor = SystemColors.Window;
			panBottom.BackColor = SystemColors.Control;
			UpdateBackButtons();
			UpdateLayout();
		}

		/// <summary>
		/// Sizes the window so that the content panel is szPage; bMinimumSize makes that the
		/// smallest size too.
		/// </summary>
		public void ResizeByPageSize(Size szPage, bool bMinimumSize)
		{
			int cyTop = m_bVistaStyle ? panTop.Height : 0;
			ClientSize = new Size(szPage.Width, cyTop + szPage.Height + ctlBorder.Height + panBottom.Height);
			if (bMinimumSize)
				MinimumSize = Size;
		}

		/// <summary>
		/// Scales the window and its controls to the screen's DPI
		/// </summary>
		public void ScaleWizard()
		{
			SizeF f = WinApi.PrimaryDPIScaleFactor;
			if (f.Width != 1f || f.Height != 1f)
				Scale(f);
			UpdateLayout();
		}

		/// <summary>
		/// Places the shown buttons: Help, Activate, Debug from the left, Cancel, Next, Back from
		/// the right, never over the last left control.
		/// </summary>
		public virtual void UpdateLayout()
		{
			if (panBottom == null)
				return;

			int x = 0;
			foreach (CWizardButton btn in new CWizardButton[] { btnHelp, btnActivate, btnDebug })
			{
				if (!btn.VisibleSet)
					continue;
				x += btn.Margin.Left;
				btn.Location = new Point(x, (panBottom.ClientSize.Height - btn.Height) / 2);
				x += btn.Width + btn.Margin.Right;
			}

			Control ctlLastLeft = GetLastLeftControl(true);
			int xMin = ctlLastLeft != null ? ctlLastLeft.Right + ctlLastLeft.Margin.Right : 0;

			x = panBottom.ClientSize.Width;
			foreach (CWizardButton btn in new CWizardButton[] { btnCancel, btnNext, btnBackClassic })
			{
				if (!btn.VisibleSet)
					continue;
				x -= btn.Margin.Right + btn.Width;
				btn.Location = new Point(Math.Max(x, xMin + btn.Margin.Left), (panBottom.ClientSize.Height - btn.Height) / 2);
				x -= btn.Margin.Left;
			}
		}

		/// <summary>
		/// The right-most control of the bottom row's left group (Debug, Activate, Help); with
		/// bVisible only a shown one.
		/// </summary>
		protected virtual Control GetLastLeftControl(bool bVisible)
		{
			return GetFirstControl(bVisible, btnDebug, btnActivate, btnHelp);
		}

		/// <summary>
		/// The first of the controls that exists (and, with bVisible, is shown)
		/// </summary>
		public Control GetFirstControl(bool bVisible, params Control[] controls)
		{
			foreach (Control ctl in controls)
			{
				if (ctl == null)
					continue;
				if (!bVisible)
					return ctl;
				CWizardButton btn = ctl as CWizardButton;
				if (btn != null ? btn.VisibleSet : ctl.Visible)
					return ctl;
			}
			return null;
		}
		#endregion
	}
}
