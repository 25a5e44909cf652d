using System.IO;
using System.Linq;
using System.Windows.Forms;
using DuplicateRemover;
using Xunit;

namespace DRWizard.Tests
{
	public class LangTests
	{
		/// <summary>
		/// The English language file, as the build copies it beside DRWizard.dll, gives a form of
		/// the component its texts through CLang.Init and LocalizeForm.
		/// </summary>
		[Fact]
		public void LocalizeForm_GivesFormTheLanguageFileTexts()
		{
			string sFile = Path.Combine(Path.GetDirectoryName(typeof(CLang).Assembly.Location), "DRWizard.EN.lng");
			string[] lines = File.ReadAllLines(sFile);
			string FileText(string sKey) => lines.Single(l => l.StartsWith(sKey + "=")).Substring(sKey.Length + 1);

			CLang oldLang = Globals.Lang;
			try
			{
				Globals.Lang = new CLang();
				Assert.True(Globals.Lang.Init(sFile, "DuplicateRemover", true));
				Assert.Equal("EN", Globals.Lang.LangID);

				using (var frm = new FormDeleteJunkWarning())
				{
					// the constructor localizes the form and puts the product name into its caption
					Assert.Equal(FileText("LID_PRODUCT_NAME"), frm.Text);

					foreach (Control ctl in frm.Controls)
						ctl.Text = "";
					Globals.Lang.LocalizeForm(frm);

					Assert.Equal(FileText("FormDeleteJunkWarning.Text"), frm.Text);
					foreach (string sName in new[] { "label1", "chkDontShowAgain", "btnYes", "btnNo" })
						Assert.Equal(FileText("FormDeleteJunkWarning." + sName + ".Text"), frm.Controls[sName].Text);
				}
			}
			finally
			{
				Globals.Lang = oldLang;
			}
		}
	}
}
