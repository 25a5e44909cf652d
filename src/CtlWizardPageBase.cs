using System;
using System.Windows.Forms;

namespace DuplicateRemover
{
	/// <summary>
	/// A page of the wizard frame, known there by its key. The frame calls the virtuals: texts
	/// localized, page entered and left, a button clicked, the wizard closing, the product
	/// activated.
	/// </summary>
	internal class CtlWizardPageBase : UserControl
	{
		protected CtlWizardBase m_wizard;
		private string m_sKey;

		/// <summary>
		/// For the designer only
		/// </summary>
		public CtlWizardPageBase()
		{
		}

		public CtlWizardPageBase(CtlWizardBase wizard, string key)
		{
			m_wizard = wizard;
			m_sKey = key;
		}

		public string Key
		{
			get { return m_sKey; }
		}

		/// <summary>
		/// The wizard frame as IWizard: the state of the current run
		/// </summary>
		protected CtlWizardBase Wizard
		{
			get { return m_wizard; }
		}

		/// <summary>Called once the frame's texts are localized</summary>
		public virtual void OnPageLocalized()
		{
		}

		/// <summary>Called when the page is shown</summary>
		public virtual void OnPageEnter()
		{
		}

		/// <summary>Called when another page is shown or the wizard closes</summary>
		public virtual void OnPageLeave(bool bWizardClosing)
		{
		}

		/// <summary>
		/// A wizard button was clicked; true when the page handled it, false lets the frame do its
		/// default (Back, Cancel, Help, Activate).
		/// </summary>
		public virtual bool OnWizardButtonClick(EWizardButton nBtn)
		{
			return false;
		}

		/// <summary>The wizard is closing; the page may refuse (e.Cancel)</summary>
		public virtual void OnWizardClosing(object sender, FormClosingEventArgs e)
		{
		}

		/// <summary>The product was activated from the wizard</summary>
		public virtual void OnActivateProduct()
		{
		}
	}
}
