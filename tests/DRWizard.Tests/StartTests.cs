using System;
using DuplicateRemover;
using Xunit;

namespace DRWizard.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Init as the host calls it: options, the session on the profile, the refusing licence,
        /// the language file, CompareLib's compatibility code, the templates; then Done releases
        /// the search library and the sessions.
        /// </summary>
        [Fact]
        public void Init_OnTheProfile_ThenDone()
        {
            using (var store = new TestStore())
            {
                store.Folder("Contacts", "olContactItem", "olFolderContacts");
                IDRWizard w = store.Start();

                Assert.Equal("Personal", Globals.Sessions.AddinSession.Stores.DefaultStore.Name);
                Assert.Equal(-1, Globals.Lib.GetRest());
                Assert.Equal("EN", Globals.Lang.LangID);
                Assert.NotNull(Globals.CompareLib);
                Assert.NotNull(Globals.ProfileTemplates);
                Assert.False(w.IsShowing(false));

                w.Done();
                Assert.Null(Globals.CompareLib);
                Assert.Null(Globals.Sessions);
            }
        }
    }
}
