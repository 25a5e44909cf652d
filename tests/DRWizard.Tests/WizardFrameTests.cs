using System;
using System.IO;
using System.Windows.Forms;
using DuplicateRemover;
using JaldaRel.Licensing.Wrapper;
using Xunit;

namespace DRWizard.Tests
{
	public class WizardFrameTests
	{
		/// <summary>
		/// In one (modal) wizard window, Next on the finish page goes to the actions page and puts
		/// finish on the history, so the back arrow shows; Back returns to finish and empties the
		/// history again.
		/// </summary>
		[Fact]
		public void FinishNextToActions_BackReturnsToFinish()
		{
			var oldLib = Globals.Lib;
			var oldLang = Globals.Lang;
			var oldModalMode = Wizard.fp.nModalMode;
			var oldMode = Wizard.fp.nMode;
			try
			{
				Globals.Lib = new CLib4TeamExWrp(IntPtr.Zero);
				Globals.Lang = new CLang();
				Globals.Lang.Init(Path.Combine(Path.GetDirectoryName(typeof(CLang).Assembly.Location), "DRWizard.EN.lng"), "DuplicateRemover", true);
				Wizard.fp.nModalMode = EWizardModalMode.wmmModal;
				Wizard.fp.nMode = EWizardMode.Normal;

				using (var frm = new FormWizard("finish"))
				{
					frm.Show();
					Application.DoEvents();
					Assert.Equal("finish", frm.CurrentPage.Key);
					Assert.False(frm.GetWizardButton(EWizardButton.wbBackVista).Visible);

					((Button)frm.GetWizardButton(EWizardButton.wbNext)).PerformClick();
					Assert.Equal("actions", frm.CurrentPage.Key);
					Assert.True(frm.GetWizardButton(EWizardButton.wbBackVista).Visible);

					((Button)frm.GetWizardButton(EWizardButton.wbBackVista)).PerformClick();
					Assert.Equal("finish", frm.CurrentPage.Key);
					Assert.False(frm.GetWizardButton(EWizardButton.wbBackVista).Visible);

					frm.CloseWizard(false);
				}
			}
			finally
			{
				Wizard.fp.nModalMode = oldModalMode;
				Wizard.fp.nMode = oldMode;
				Globals.Lib = oldLib;
				Globals.Lang = oldLang;
			}
		}
	}
}
