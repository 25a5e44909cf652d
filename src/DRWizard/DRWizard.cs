/*
 * Exposes the duplicate wizard to its host through IDRWizard, forwarding setup and teardown to
 * DuplicateRemover.Globals and display to DuplicateRemover.Wizard. The static fields carry the
 * wizard's folder IDs and a clicked flag back to the host, which reads them through
 * BtnDKWizardClicked.
 */
using System;
using System.Windows.Forms;
using DialogResult = System.Windows.Forms.DialogResult;

namespace DRWizard
{
	public sealed class DRWizard : IDRWizard, IDisposable
	{
		internal static String m_WizardFolderEntryID;
		internal static String m_WizardFolderStoreID;
		internal static Boolean m_BtnDKWizardClicked = false;

		bool IDRWizard.Init(IntPtr hModule, string sProductName,
			string sRegPath, string sLangFilename, string sLangSection, string sIcoFilename, Object oOutlook)
		{
			m_BtnDKWizardClicked = false;
			return DuplicateRemover.Globals.Init(hModule, sProductName,
				sRegPath, sLangFilename, sLangSection, sIcoFilename, oOutlook);
		}

		void IDRWizard.Done()
		{
			DuplicateRemover.Globals.Done();
		}

		void IDisposable.Dispose()
		{
			// This method does the actual UNADVISE and releasing of the Outlook objects
			// This is exactly what the Done method is doing and therefore we route it to that
			// method.
			DuplicateRemover.Globals.Done();
		}

		void IDRWizard.Show(DRWizardMode nMode, string sFolderEntryID, string sFolderStoreID)
		{
			// This reserved mode value opens the debug form for the add-in session instead of
			// running the wizard.
			if (nMode == (DRWizardMode)(-999))
			{
				DuplicateRemover.Globals.ShowDebugForm(DuplicateRemover.Globals.Sessions.AddinSession);
				return;
			}
			m_BtnDKWizardClicked = false;
			DuplicateRemover.Wizard.RunWizard(
				(DuplicateRemover.EWizardMode)nMode,
				DuplicateRemover.EWizard.FormWizard,
				sFolderEntryID,
				sFolderStoreID, null);
		}

		bool IDRWizard.IsShowing(bool bActivateIfShowing)
		{
			return DuplicateRemover.Wizard.IsWizardRunning(bActivateIfShowing);
		}

		/// <summary>
		/// Returns false until the flag is set; when it is set, null folder IDs are returned as
		/// empty strings.
		/// </summary>
		bool IDRWizard.BtnDKWizardClicked(ref string sFolderEntryID, ref string sFolderStoreID)
		{
			if (!m_BtnDKWizardClicked)
				return false;
			sFolderEntryID = m_WizardFolderEntryID == null ? "" : m_WizardFolderEntryID;
			sFolderStoreID = m_WizardFolderStoreID == null ? "" : m_WizardFolderStoreID;
			return true;
		}
	}
}
