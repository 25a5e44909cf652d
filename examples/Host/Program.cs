// The host example: does what the host (the mail client's add-in) does and no more (README,
// "The host example"). Usage: Host.exe [mode [folder]]
//   mode    DRWizardMode number (0 Normal, 1 MergeConflicts, 2 JunkContacts, 3 SimilarContacts,
//           4 SimilarContactsSel, -999 the debug form); 0 when not given
//   folder  the folder's path in the profile, "<store name>/<folder>/<subfolder>...", e.g.
//           "Personal/Contacts"; not given: the folder picker opens. Mode 4: the last part
//           is the selected contact's full name, e.g. "Personal/Contacts/Robert Miller"
// RDO_PROFILE names the profile the Redemption stand-in opens; when not set, the sample profile
// beside the program.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using DRWizard;
using Redemption;

namespace Host
{
	static class Program
	{
		const string sProductName = "DuplicateRemover";
		const string sRegPath = @"Software\DRWizardHost";

		[STAThread]
		static int Main(string[] args)
		{
			string sHostDir = AppDomain.CurrentDomain.BaseDirectory;
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RDO_PROFILE")))
				Environment.SetEnvironmentVariable("RDO_PROFILE", Path.Combine(sHostDir, "Profile"));

			int nMode = args.Length > 0 ? int.Parse(args[0]) : 0;
			string sEntryID = "", sStoreID = "";
			bool bContact = nMode == (int)DRWizardMode.SimilarContactsSel;
			if (args.Length > 1 && !FindFolder(args[1], bContact, out sEntryID, out sStoreID))
			{
				Console.Error.WriteLine("There is no " + (bContact ? "contact" : "folder") + " \"" + args[1] + "\" in the profile " + Environment.GetEnvironmentVariable("RDO_PROFILE"));
				return 2;
			}

			// The setup's part: the mail client's version, which the component reads from here.
			using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"Outlook.Application\CurVer"))
			{
				if (key.GetValue(null) == null)
					key.SetValue(null, "Outlook.Application.16");
			}

			string sDllDir = Path.GetDirectoryName(typeof(DRWizard.DRWizard).Assembly.Location);
			IDRWizard w = new DRWizard.DRWizard();
			if (!w.Init(IntPtr.Zero, sProductName, sRegPath,
				Path.Combine(sDllDir, "DRWizard.EN.lng"), "DuplicateRemover",
				Path.Combine(sHostDir, "DuplicateRemover.ico"),
				new Microsoft.Office.Interop.Outlook.Application()))
			{
				Console.Error.WriteLine("Init failed (see the log)");
				return 1;
			}
			w.Show((DRWizardMode)nMode, sEntryID, sStoreID);
			while (w.IsShowing(false))
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			w.Done();
			return 0;
		}

		// The EntryID and StoreID of the folder at sPath ("<store name>/<folder>/..."), read through
		// the Redemption stand-in, as the mail client would give them; bContact: of the contact whose
		// full name is the last part, in the folder before it.
		static bool FindFolder(string sPath, bool bContact, out string sEntryID, out string sStoreID)
		{
			sEntryID = sStoreID = "";
			string[] arParts = sPath.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
			if (arParts.Length < (bContact ? 3 : 2))
				return false;

			RDOSession oSession = new RDOSession();
			object m = Missing.Value;
			oSession.Logon(m, m, m, m, m, m);
			RDOStores oStores = oSession.Stores;
			for (int nStore = 1; nStore <= oStores.Count; nStore++)
			{
				RDOStore oStore = oStores.Item(nStore);
				if (string.Compare(oStore.Name, arParts[0], true) != 0)
					continue;
				RDOFolder oFolder = oStore.IPMRootFolder;
				for (int i = 1; i < arParts.Length - (bContact ? 1 : 0) && oFolder != null; i++)
					oFolder = oFolder.Folders.Item(arParts[i]);
				if (oFolder == null)
					return false;
				if (bContact)
				{
					RDOItems oItems = oFolder.Items.Restrict("[FullName] = '" + arParts[arParts.Length - 1].Replace("'", "''") + "'");
					if (oItems.Count == 0)
						return false;
					sEntryID = ((RDOMail)oItems[1]).EntryID;
				}
				else
					sEntryID = oFolder.EntryID;
				sStoreID = oFolder.StoreID;
				return true;
			}
			return false;
		}
	}
}
