using System;
using System.Windows.Forms;

namespace DuplicateRemover
{
	/// <summary>
	/// The wizard frame as its pages see it: the state of the current run.
	/// </summary>
	internal interface IWizard
	{
		Wizard.TFP fp { get; }
	}

	/// <summary>
	/// A window that shows the progress of a search or of processing (the progress page,
	/// FormCustomProgress). The work calls it while it runs.
	/// </summary>
	internal interface IWizardProgress
	{
		/// <summary>The window the progress is shown in (owner of the dialogs the work opens)</summary>
		Form Progress_GetWizard();
		void Progress_Pause();
		void Progress_Resume();
		void Progress_Init();
		/// <summary>Called when Wizard.fp.Progress_* changed</summary>
		void Progress_OnChange();
		bool Progress_NeedsRedraw();
		/// <summary>Pumps the messages, at most every nMaxInterval ms (0: now)</summary>
		void Progress_DoEvents(int nMaxInterval);
	}

	/// <summary>
	/// The result of a modeless or silent run (Wizard.OnWizardAsyncResult).
	/// </summary>
	internal delegate void OnWizardAsyncResultHandler(EWizardResult eResult, object tag);
}
