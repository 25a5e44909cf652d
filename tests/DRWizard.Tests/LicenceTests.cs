/*
 * A licence wrapper built with a zero pointer and then attached to a handle, as Globals.Init does,
 * reports -1 and refuses SetRest.
 */
using System;
using JaldaRel.Licensing.Wrapper;
using Xunit;

namespace DRWizard.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void LicenceAsGlobalsSetsItUp_IsRefused_AndCannotBeOverridden()
        {
            // As Globals.Init does it: new CLib4TeamExWrp(IntPtr.Zero), then Attach(hModule).
            var lib = new CLib4TeamExWrp(IntPtr.Zero);
            lib.Attach(new IntPtr(0x1000));

            Assert.Equal(-1, lib.GetRest());
            Assert.False(lib.SetRest(0));
            // Reading again after the refused SetRest shows the value stays -1, also with
            // GetRest(true).
            Assert.Equal(-1, lib.GetRest());
            Assert.Equal(-1, lib.GetRest(true));
        }
    }
}
