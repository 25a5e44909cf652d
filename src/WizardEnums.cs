using System;

namespace DuplicateRemover
{
	/// <summary>
	/// What a wizard run does. The numbers are those of DRWizard.DRWizardMode, because
	/// IDRWizard.Show casts one straight to the other.
	/// </summary>
	internal enum EWizardMode
	{
		Normal = 0,
		MergeConflicts = 1,
		JunkContacts = 2,
		SimilarContacts = 3,
		SimilarContactsSel = 4
	}

	/// <summary>
	/// The wizard window kind a run is shown in.
	/// </summary>
	internal enum EWizard
	{
		FormWizard = 0
	}

	/// <summary>
	/// The result of Wizard.RunWizardEx, and of a modeless run through OnWizardAsyncResult.
	/// </summary>
	internal enum EWizardResult
	{
		None = 0,
		Running,
		OK,
		Cancelled,
		AlreadyRunning,
		FullVersionRequired,
		errArgs,
		errUnknown
	}

	/// <summary>
	/// The numbers are the registry's (COptions.WizardModalMode) and the debug form's combo
	/// order: Modeless, Modal, ModalExceptFinish.
	/// </summary>
	internal enum EWizardModalMode
	{
		wmmModeless = 0,
		wmmModal = 1,
		wmmModalExceptFinish = 2
	}

	/// <summary>
	/// When a run may switch to another wizard (COptions.WizardsSwitching, registry default 1).
	/// </summary>
	internal enum EWizardsSwitching
	{
		Disabled = 0,
		OnPickFolder = 1,
		OnNext = 2
	}

	/// <summary>
	/// What the progress page is doing in the current run (Wizard.fp.Progress_nMode).
	/// </summary>
	internal enum EProgressMode
	{
		epmNone = 0,
		epmSearching,
		epmProcessing,
		epmDone
	}

	/// <summary>
	/// How the similar-contact search matches: Strict only; strict for the selected contact's
	/// similars; a strict stage followed by a looser "suggested" stage.
	/// </summary>
	internal enum EWizardSimilarSearchMode
	{
		Strict = 0,
		StrictWhenSimilar,
		StrictWhenSuggested
	}

	/// <summary>
	/// The buttons of the wizard frame (CtlWizardBase.GetWizardButton).
	/// </summary>
	internal enum EWizardButton
	{
		wbBackVista = 0,
		wbBackClassic,
		wbNext,
		wbCancel,
		wbHelp,
		wbActivate,
		wbDebug
	}
}
