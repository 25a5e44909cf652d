/*
 * Hosts the wizard pages, registered by key, in one window and shows FirstPageKey on Load. Silent
 * mode keeps the window hidden until its first paint, then centers it. In wmmModalExceptFinish
 * mode, moving to or from "finish" closes this window without the done callback. It then asks
 * Globals.frmDummy for a new wizard, passing the history stack and the current bounds. Any other
 * close runs Wizard._RunWizard_Done.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DuplicateRemover
{
	internal partial class FormWizard: CtlWizardBase
	{
		private const string dbgMODULENAME = "FormWizard";

		private bool m_bSilentMode;

		#region FormWizard cunstructor
		private bool m_bCallWizardDone = true;
		private Rectangle? m_prcWizard = null;
		private Rectangle? m_prcParent = null;
		// pbShowInTaskbar: null - будет определён из pbShowInTaskbar первой страницы мастера, при отображении которой это значение будет считано, и будет определно, должен ли отображаться заголовок 
		public FormWizard(String sPageKey = "welcome", Stack<String> stkSavedHistory = null, bool? pbShowInTaskbar = null, Rectangle? prcWizard = null, Rectangle? prcParent = null)
		{
			// With no explicit choice, only a modeless first page gets a taskbar button and
			// minimize box; for example, "finish" in wmmModalExceptFinish gives true.
			var bShowInTaskBar = pbShowInTaskbar ?? !FormWizard.IsPageModal(sPageKey);

			m_bSilentMode = Wizard.fp.bSilentMode;
			m_prcWizard = prcWizard;
			m_prcParent = prcParent;

			MinimizeBox = bShowInTaskBar;
			ShowInTaskbar = bShowInTaskBar;

			// Major version 6 or higher covers Vista onward; there the caption text and icon are
			// not drawn for taskbar windows.
			if (bShowInTaskBar && !DesignMode && Environment.OSVersion.Version.Major >= 6) // Vista и выше
				WinApi.SetWindowThemeAttribute(Handle, WinApi.WindowThemeNonClientAttributes.NoDrawCaption | WinApi.WindowThemeNonClientAttributes.NoDrawIcon, true);

			InitializeComponent();
			// OnPaint clears this flag on the first paint, and Load hides the window while it is
			// still set.
			if (m_bSilentMode)
			{
				m_bSilentMode = true;
				WindowState = FormWindowState.Minimized;
				Visible = false;
			}

			Icon = Globals.Options.MainIcon(16, 16, true);

			FirstPageKey = sPageKey;
			// The stack is handed from window to window, so Back still works after the window is
			// replaced.
			m_stkHistory = stkSavedHistory ?? new Stack<string>();

			// страницы мастера, регистрация
			AddWizardPage(new CtlWizardPageWelcome(this, "welcome") {Name="pageWelcome", BorderStyle = BorderStyle.None});
			AddWizardPage(new CtlWizardPageProgress(this, "progress") { Name = "pageProgress", BorderStyle = BorderStyle.None });
			AddWizardPage(new CtlWizardPageFinish(this, "finish") { Name = "pageFinish", BorderStyle = BorderStyle.None });
			AddWizardPage(new CtlWizardPageActions(this, "actions") { Name = "pageActions", BorderStyle = BorderStyle.None });
			AddWizardPage(new CtlWizardPageJunks(this, "junks") { Name = "pageJunks", BorderStyle = BorderStyle.None });

			GetWizardButton(EWizardButton.wbDebug).Visible = Globals.Options.DebugButton;
			GetWizardButton(EWizardButton.wbActivate).Visible = (Globals.Lib.GetRest(false) != 0);

			Globals.Lang.LocalizeForm(this);
			// Each page gets OnPageLocalized only after the whole form, pages included, has been
			// localized.
			for (int i = 0; i < PageCount; i++)
				this[i].OnPageLocalized();

			UpdateTheme();

			if (!DesignMode)
				ResizeByPageSize(new Size(784, 472), true);

			ScaleWizard();
		}
		#endregion


		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			if (m_bSilentMode)
			{
				m_bSilentMode = false;
				CenterToScreen();
			}
		}

		#region FormWizard evnent handlers
		private void FormWizard_Load(object sender, EventArgs e)
		{
			if (m_bSilentMode)
				Hide();

			WinApi.SetWindowIcon(Handle, Globals.Options.MainIcon(32, 32, true).Handle, true);
			// Saved wizard bounds take priority, then centering on the given parent rectangle,
			// else CenterToParent.
			if (StartPosition == FormStartPosition.Manual)
			{
				if (m_prcWizard.HasValue)
					Location = m_prcWizard.Value.Location;
				else if (m_prcParent.HasValue)
					WinApi.CenterOn(Handle, m_prcParent.Value);
				else
					CenterToParent();
			}
			// Calls the base directly, so showing the first page never triggers the window
			// replacement done by the override.
			base.ShowNextPage(FirstPageKey, false);
		}

		private void FormWizard_FormClosed(object sender, FormClosedEventArgs e)
		{
			// CloseWizard(false) clears this flag when a window is swapped out, so the done
			// callback runs only when the wizard really ends.
			if (m_bCallWizardDone)
				Wizard._RunWizard_Done();
		}
		#endregion


		public void CloseWizard(bool bCallWizardDone)
		{
			m_bCallWizardDone = bCallWizardDone;
			Close();
		}

		public override void UpdateLayout()
		{
			base.UpdateLayout();
		}

		protected override void OnWizardButtonClick(EWizardButton nBtn)
		{
			base.OnWizardButtonClick(nBtn);
		}

		#region Показывается ли страница в отдельном модальном окне
		public override bool IsFirstPageModal()
		{
			return IsPageModal(FirstPageKey);
		}

		/// <summary>
		/// An unknown mode asserts and is treated as modal.
		/// </summary>
		public static bool IsPageModal(string keyPage)
		{
			switch (Wizard.fp.nModalMode)
			{
				case EWizardModalMode.wmmModal:
					return true;
				case EWizardModalMode.wmmModeless:
					return false;
				case EWizardModalMode.wmmModalExceptFinish:
					return keyPage != "finish";
				default:
					Globals.Log.Assert(false, "FormWizard.IsPageModal", "0");
					return true;
			}
		}
		#endregion

		#region ShowNextPage & ShowBackPage
		public override bool ShowNextPage(String keyNext, bool bResetHistory)
		{
			var keyFrom = CurrentPage != null ? CurrentPage.Key : "";
			// The base page switch is used unless a page is current, the mode is
			// wmmModalExceptFinish and the move enters or leaves "finish"; for example, "actions"
			// to "finish" reopens the window, while "welcome" to "actions" does not.
			if (keyFrom.Length == 0 || Wizard.fp.nModalMode != EWizardModalMode.wmmModalExceptFinish || (keyNext != "finish" && keyFrom != "finish"))
				return base.ShowNextPage(keyNext, bResetHistory);

			if (keyNext.Length == 0)
			{
				Globals.Log.Assert(false, "FormWizard.ShowNextPage", "57");
				return false;
			}

			m_iCurrentPage = -1;
			if (bResetHistory)
				m_stkHistory = new Stack<string>();
			else
				m_stkHistory.Push(keyFrom);

			// The new window receives these bounds as prcWizard, and Load moves it to the same
			// location.
			Rectangle rectWizard = new Rectangle(Location, Size);
			CloseWizard(false);
			Globals.frmDummy.ShowFormWizard(EWizard.FormWizard, keyNext, m_stkHistory, rectWizard, null, btnBackVista_ForceVisible);
			return true;
		}

		public override bool ShowBackPage()
		{
			var keyFrom = CurrentPage != null ? CurrentPage.Key : "";
			String keyBack = m_stkHistory.Count > 0 ? m_stkHistory.Peek() : "";
			// Back reopens the window only when leaving "finish" or returning to it; the target is
			// the top of the history stack.
			if (keyFrom.Length == 0 || Wizard.fp.nModalMode != EWizardModalMode.wmmModalExceptFinish || (keyFrom != "finish" && keyBack != "finish"))
				return base.ShowBackPage();

			if (keyBack.Length == 0)
			{
				Globals.Log.Assert(false, "FormWizard.ShowBackPage", "58");
				return false;
			}

			m_iCurrentPage = -1;
			// The target is popped before the stack is handed over, because the new window shows
			// it as its first page.
			m_stkHistory.Pop();

			Rectangle rectWizard = new Rectangle(Location, Size);
			CloseWizard(false);
			Globals.frmDummy.ShowFormWizard(EWizard.FormWizard, keyBack, m_stkHistory, rectWizard, null, btnBackVista_ForceVisible);
			return true;
		}
		#endregion
	}
}
