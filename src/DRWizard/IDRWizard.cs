using System;

namespace DRWizard
{
	/// <summary>
	/// Wizard mode passed by the host to Show. The values are those of
	/// DuplicateRemover.EWizardMode, since Show casts one straight to the other; -999 is not a
	/// member and opens the debug form.
	/// </summary>
	public enum DRWizardMode
	{
		Normal = 0,
		MergeConflicts = 1,
		JunkContacts = 2,
		SimilarContacts = 3,
		SimilarContactsSel = 4
	}

	/// <summary>
	/// The interface the host (the mail client's add-in) drives the component through.
	/// </summary>
	public interface IDRWizard
	{
		bool Init(IntPtr hModule, string sProductName, string sRegPath, string sLangFilename, string sLangSection, string sIcoFilename, Object oOutlook);
		void Done();
		void Show(DRWizardMode nMode, string sFolderEntryID, string sFolderStoreID);
		bool IsShowing(bool bActivateIfShowing);
		bool BtnDKWizardClicked(ref string sFolderEntryID, ref string sFolderStoreID);
	}
}
