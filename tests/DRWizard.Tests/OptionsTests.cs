using System;
using DuplicateRemover;
using JaldaRel.IO;
using Microsoft.Win32;
using Xunit;

namespace DRWizard.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void LogLevel_Written_IsReadBackFromRegistry()
        {
            // A key of its own under HKCU (Mono's file registry keeps HKCU in ~/.mono/registry;
            // MONO_REGISTRY_PATH moves only the machine hive), removed afterwards.
            string sRegPath = @"Software\DRWizard.Tests\" + Guid.NewGuid().ToString("N");
            try
            {
                new COptions(null, null, sRegPath, null).LogLevel = Log.ELevel.Full;

                // A second instance has no cached value, so it reads the registry.
                Assert.Equal(Log.ELevel.Full, new COptions(null, null, sRegPath, null).LogLevel);
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(sRegPath))
                    Assert.Equal((int)Log.ELevel.Full, rk.GetValue("LogLevel"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(sRegPath, false);
            }
        }
    }
}
