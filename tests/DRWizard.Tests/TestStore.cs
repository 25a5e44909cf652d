using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

// Globals and Wizard.fp are static, as in the component: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRWizard.Tests
{
    /// <summary>
    /// A mail store the test makes, in the text files the Redemption stand-in reads: one store
    /// ("Personal") in a profile folder of its own.
    /// </summary>
    internal sealed class TestStore : IDisposable
    {
        public const string GUID_ADDRESS = "{00062004-0000-0000-C000-000000000046}";
        public readonly string ProfileDir;
        public readonly string StoreDir;

        /// <summary>A progress for the searches and passes the tests run without a wizard window.</summary>
        public sealed class Progress : DuplicateRemover.IWizardProgress
        {
            public System.Windows.Forms.Form Progress_GetWizard() { return null; }
            public void Progress_Pause() { }
            public void Progress_Resume() { }
            public void Progress_Init() { }
            public void Progress_OnChange() { }
            public bool Progress_NeedsRedraw() { return false; }
            public void Progress_DoEvents(int nMaxInterval) { }
        }

        public TestStore()
        {
            ProfileDir = Path.Combine(Path.GetTempPath(), "drw-" + Guid.NewGuid().ToString("N"));
            StoreDir = Path.Combine(ProfileDir, "Personal");
            Directory.CreateDirectory(StoreDir);
            File.WriteAllText(Path.Combine(StoreDir, "store.txt"), "Name=Personal\nDefault=1\n");
            Folder("Deleted Items", "olMailItem", "olFolderDeletedItems");
        }

        public string Folder(string sName, string sType, string sDefault)
        {
            string sDir = Path.Combine(StoreDir, sName);
            Directory.CreateDirectory(sDir);
            File.WriteAllText(Path.Combine(sDir, "folder.txt"), "Name=" + sName + "\nType=" + sType + "\nDefault=" + sDefault + "\n");
            return sDir;
        }

        public void Item(string sFolder, string sFile, params string[] lines)
        {
            File.WriteAllLines(Path.Combine(StoreDir, sFolder, sFile + ".item"), lines);
        }

        public void Contact(string sFile, string sFirst, string sLast, string sEmail, string sPhone, string sModified)
        {
            Item("Contacts", sFile, "0x001A001F=IPM.Contact", "0x3A06001F=" + sFirst, "0x3A11001F=" + sLast,
                "0x3001001F=" + sFirst + " " + sLast,
                GUID_ADDRESS + "/0x8083:001F=" + sEmail, "0x3A08001F=" + sPhone, "0x30080040=" + sModified);
        }

        /// <summary>
        /// The EntryID or StoreID the Redemption stand-in gives a path of the profile
        /// ("Personal/Contacts/ann.item", "Personal"): the hex of its UTF-8 text.
        /// </summary>
        public static string Id(string sPath)
        {
            return BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(sPath)).Replace("-", "");
        }

        public int ItemCount(string sFolder)
        {
            return Directory.GetFiles(Path.Combine(StoreDir, sFolder), "*.item").Length;
        }

        public string Read(string sFolder, string sFile)
        {
            return File.ReadAllText(Path.Combine(StoreDir, sFolder, sFile + ".item"));
        }

        /// <summary>
        /// Starts the component on this store as the host does: RDO_PROFILE, then IDRWizard.Init
        /// with the language file beside DRWizard.dll and the mail client's stand-in.
        /// </summary>
        public IDRWizard Start()
        {
            Environment.SetEnvironmentVariable("RDO_PROFILE", ProfileDir);
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"Outlook.Application\CurVer"))
                key.SetValue(null, "Outlook.Application.16");
            string sDir = Path.GetDirectoryName(typeof(DRWizard).Assembly.Location);
            IDRWizard w = new DRWizard();
            Assert.True(w.Init(IntPtr.Zero, "DuplicateRemover", @"Software\DRWizard.Tests", Path.Combine(sDir, "DRWizard.EN.lng"),
                "DuplicateRemover", "", new Microsoft.Office.Interop.Outlook.Application()));
            return w;
        }

        public void Dispose()
        {
            try { Directory.Delete(ProfileDir, true); } catch { }
        }
    }
}
