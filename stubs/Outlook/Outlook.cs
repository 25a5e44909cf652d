// Stand-in for Microsoft.Office.Interop.Outlook: the Explorer type (src/Globals.cs only names it)
// and the application object a host hands to IDRWizard.Init. There is no mail client and so no
// explorer window here: ActiveExplorer() gives null (src/OutlookWrapper.cs calls it late-bound),
// and the folder comes from Show's arguments or from the folder picker.
namespace Microsoft.Office.Interop.Outlook
{
	public interface Explorer
	{
	}

	public class Application
	{
		public object ActiveExplorer()
		{
			return null;
		}
	}
}
