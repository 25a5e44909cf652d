using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DuplicateRemover;
using Microsoft.Win32;
using Redemption;
using Xunit;

namespace DRWizard.Tests
{
	/// <summary>
	/// Wizard runs as the host starts them (IDRWizard.Show) on a store the test made, driven
	/// in-process: buttons clicked, messages pumped until the page changes. The licence stand-in
	/// refuses, so every run is a free-mode run.
	/// </summary>
	public class WizardRunTests
	{
		/// <summary>
		/// Show(Normal, Contacts) opens the welcome page on that folder;
		/// Next prepares the folder's profile and the progress page runs the search through
		/// CompareLib, showing the free-version banner and text; the finish page gives fp.Stats
		/// and says free mode changed nothing; Close runs _RunWizard_Done. The store is unchanged.
		/// </summary>
		[Fact]
		public void Normal_WelcomeNextSearches_FinishShowsCounts_FreeModeChangesNothing()
		{
			Run((store, w, oContacts) =>
			{
				var before = Snapshot(store);
				Assert.True(ShowModal(w, DRWizardMode.Normal, oContacts, () =>
				{
					WaitPage("welcome");
					Assert.True(w.IsShowing(false));
					Assert.EndsWith("Contacts", ((CtlFolder)Ctl("ctlFolder")).FolderPath);

					Click(EWizardButton.wbNext);
					// the progress page, before its work starts (1 ms timer)
					Assert.Equal("progress", Page());
					Assert.False(Frm().GetWizardButton(EWizardButton.wbNext).Visible);
					Assert.True(Ctl("picBanner").Visible);
					Assert.StartsWith("Searching for duplicates (free version)", Ctl("lblProgress").Text);
					ButtonBase btnActivate = Frm().GetWizardButton(EWizardButton.wbActivate);
					Assert.True(btnActivate.Visible && !btnActivate.Enabled);

					WaitPage("finish");
					Assert.Equal(1, Wizard.fp.Stats.Duplicates);
					Assert.Equal(1, Wizard.fp.Stats.Originals);
					Assert.Equal("Duplicates found: 1 (of 1 original items)\nDuplicates deleted: 0\nDuplicates merged: 0", Ctl("lblStats").Text);
					Assert.True(Ctl("lblFree").Visible);
					Assert.True(Frm().GetWizardButton(EWizardButton.wbActivate).Enabled);
					Assert.Equal("Close", Frm().GetWizardButton(EWizardButton.wbCancel).Text);
					Click(EWizardButton.wbCancel);
				}));
				Assert.False(w.IsShowing(false));
				Assert.Null(Wizard.fp.oFolder);
				Assert.Equal(before, Snapshot(store));
			}, TwoSameOneOther);
		}

		/// <summary>
		/// In free mode MergeConflicts is refused at the start (the limits stand-in shows
		/// nothing): FullVersionRequired, no window.
		/// </summary>
		[Fact]
		public void MergeConflicts_FreeMode_FullVersionRequired_NoWindow()
		{
			Run((store, w, oContacts) =>
			{
				Assert.False(ShowModal(w, DRWizardMode.MergeConflicts, oContacts, () => { }));
				Assert.Equal(EWizardResult.FullVersionRequired, Wizard.fp.eWizardResult);
				Assert.False(w.IsShowing(false));
			}, TwoSameOneOther);
		}

		/// <summary>
		/// A folder the mode can't use (a mail folder for JunkContacts; Deleted Items,
		/// the top folder for Normal) is refused and the picker opens, for contact modes at the
		/// default Contacts folder; cancelling it gives errArgs and no wizard.
		/// </summary>
		[Fact]
		public void UnusableFolder_Refused_PickerCancelled_NoWizard()
		{
			Run((store, w, oContacts) =>
			{
				RDOSession oSession = Globals.Sessions.AddinSession;
				var lstPickerAt = new List<string>();
				foreach (var run in new[] {
					Tuple.Create(DRWizardMode.JunkContacts, oSession.GetDefaultFolder(rdoDefaultFolders.olFolderInbox)),
					Tuple.Create(DRWizardMode.Normal, oSession.GetDefaultFolder(rdoDefaultFolders.olFolderDeletedItems)),
					Tuple.Create(DRWizardMode.Normal, oSession.Stores.DefaultStore.IPMRootFolder) })
				{
					using (AnswerPicker(null, lstPickerAt))
						Assert.False(ShowModal(w, run.Item1, run.Item2, () => { }));
					Assert.Equal(EWizardResult.errArgs, Wizard.fp.eWizardResult);
				}
				Assert.Equal(3, lstPickerAt.Count);
				Assert.Equal("Contacts", lstPickerAt[0]);
				Assert.False(w.IsShowing(false));
			});
		}

		/// <summary>
		/// With no folder the picker opens (any item type) and the wizard starts on
		/// the one picked; the welcome page's Change Folder opens it again at that folder and
		/// takes the new choice.
		/// </summary>
		[Fact]
		public void NoFolder_PickerChooses_WelcomeChangeFolderTakesAnother()
		{
			Run((store, w, oContacts) =>
			{
				var lstPickerAt = new List<string>();
				using (AnswerPicker("Contacts", lstPickerAt))
					Assert.True(ShowModal(w, DRWizardMode.Normal, null, () =>
					{
						WaitPage("welcome");
						Assert.EndsWith("Contacts", ((CtlFolder)Ctl("ctlFolder")).FolderPath);
						using (AnswerPicker("Inbox", lstPickerAt))
							((Button)Ctl("btnChangeFolder")).PerformClick();
						Assert.Equal(2, lstPickerAt.Count);
						Assert.Equal("Contacts", lstPickerAt[1]);
						Assert.EndsWith("Inbox", ((CtlFolder)Ctl("ctlFolder")).FolderPath);
						Assert.Equal("Inbox", Wizard.fp.oFolder.Name);
						Click(EWizardButton.wbCancel);
					}));
				Assert.False(w.IsShowing(false));
			});
		}

		/// <summary>
		/// JunkContacts on Contacts reaches the junks page with the junk found;
		/// Next runs the second pass, which in free mode deletes nothing even when marked; the
		/// finish page then blocks junk cleanup of the same folder on the actions page.
		/// </summary>
		[Fact]
		public void JunkContacts_OnContacts_JunksPage_FreeModeDeletesNothing_JunkActionBlocked()
		{
			Run((store, w, oContacts) =>
			{
				var before = Snapshot(store);
				Assert.True(ShowModal(w, DRWizardMode.JunkContacts, oContacts, () =>
				{
					WaitPage("welcome");
					Assert.Equal(Globals.Lang["CtlWizardPageWelcome.lang.IntroJC"], Ctl("lblIntro").Text);
					Click(EWizardButton.wbNext);

					WaitPage("junks");
					Assert.Equal(1, Wizard.fp.StatsJC_Found);
					Assert.Equal("0 of 1 marked for deletion", Ctl("lblCountNameOnly").Text);
					Assert.False(Ctl("btnReviewEmpty").Enabled);
					foreach (JunkContact junk in Wizard.fp.oFoundJunks.Items)
						junk.Marked4Delete = true;
					Click(EWizardButton.wbNext);

					WaitPage("finish");
					Assert.Equal(0, Wizard.fp.StatsJC_Deleted);
					Assert.True(Ctl("lblFree").Visible);
					Click(EWizardButton.wbNext);
					Assert.Equal("actions", Page());
					Assert.False(Ctl("btnProcessJunkContacts").Enabled);
					Click(EWizardButton.wbCancel);
				}));
				Assert.Equal(before, Snapshot(store));
			}, new[] { "a1", "Ann", "Lee", "ann@example.com", "555 0101" }, new[] { "j1", "Joe", "Doe", "", "" });
		}

		/// <summary>
		/// Cancel while the progress page works asks (LID_PROGRESS_CANCELWARNING); Yes
		/// stops the search part-way and closes the wizard without a further page.
		/// </summary>
		[Fact]
		public void Progress_CancelDuringSearch_AsksThenStopsAndCloses()
		{
			var contacts = new string[150][];
			for (int i = 0; i < contacts.Length; i++)
				contacts[i] = new[] { "j" + i, "Joe" + i, "Doe", "", "" };
			Run((store, w, oContacts) =>
			{
				string sAsked = null;
				Assert.True(ShowModal(w, DRWizardMode.JunkContacts, oContacts, () =>
				{
					WaitPage("welcome");
					using (var tmrAnswer = new System.Windows.Forms.Timer() { Interval = 20 })
					using (var tmrCancel = new System.Windows.Forms.Timer() { Interval = 1 })
					{
						tmrAnswer.Tick += delegate
						{
							foreach (Form frm in Application.OpenForms)
							{
								if (!(frm is FormWizard))
								{
									tmrAnswer.Stop();
									sAsked = frm.Text;
									frm.DialogResult = DialogResult.Yes;
									return;
								}
							}
						};
						tmrCancel.Tick += delegate
						{
							if (Wizard.fp.Progress_nMode != EProgressMode.epmSearching)
								return;
							tmrCancel.Stop();
							tmrAnswer.Start();
							Click(EWizardButton.wbCancel);
						};
						tmrCancel.Start();
						Click(EWizardButton.wbNext);
						Pump(() => Frm() == null || !Frm().Visible || Page() != "progress");
					}
					Assert.True(Frm() == null || Page() == "progress");
					Assert.True(Wizard.fp.Progress_bCancelling);
				}));
				Assert.Equal(Globals.Lang["LID_TITLE"], sAsked);
				Assert.InRange(Wizard.fp.StatsJC_Found, 1, 149);
				Assert.False(w.IsShowing(false));
			}, contacts);
		}

		/// <summary>
		/// A run with nothing found says so without the free note; on the actions
		/// page MergeConflicts in free mode stays put, the junk and similar buttons switch the mode
		/// and go to welcome with the actions page on the history.
		/// </summary>
		[Fact]
		public void ActionsButtons_SwitchModeToWelcome_MergeConflictsNeedsFullVersion()
		{
			Run((store, w, oContacts) =>
			{
				Assert.True(ShowModal(w, DRWizardMode.Normal, oContacts, () =>
				{
					WaitPage("welcome");
					Click(EWizardButton.wbNext);
					WaitPage("finish");
					Assert.Equal("No duplicates were found.", Ctl("lblStats").Text);
					Assert.False(Ctl("lblFree").Visible);
					Click(EWizardButton.wbNext);

					((Button)Ctl("btnMergeConflicts")).PerformClick();
					Assert.Equal("actions", Page());
					Assert.Equal(EWizardMode.Normal, Wizard.fp.nMode);

					((Button)Ctl("btnProcessJunkContacts")).PerformClick();
					Assert.Equal("welcome", Page());
					Assert.Equal(EWizardMode.JunkContacts, Wizard.fp.nMode);
					Assert.Equal(Globals.Lang["CtlWizardPageWelcome.lang.IntroJC"], Ctl("lblIntro").Text);
					Assert.True(Frm().GetWizardButton(EWizardButton.wbNext).Visible);

					Click(EWizardButton.wbBackVista);
					Assert.Equal("actions", Page());
					((Button)Ctl("btnSimilarContacts")).PerformClick();
					Assert.Equal("welcome", Page());
					Assert.Equal(EWizardMode.SimilarContacts, Wizard.fp.nMode);
					Click(EWizardButton.wbCancel);
				}));
				Assert.False(w.IsShowing(false));
			});
		}

		/// <summary>
		/// With the option "modal except finish" the run starts modal; reaching finish
		/// closes that window without ending the run and FormDummy reopens finish modeless; Next
		/// and Back cross the boundary the same way; the run ends only when a window closes.
		/// </summary>
		[Fact]
		public void ModalExceptFinish_FinishReopensModeless_RunEndsWhenItCloses()
		{
			Run((store, w, oContacts) =>
			{
				Globals.Options.WizardModalMode = EWizardModalMode.wmmModalExceptFinish;
				try
				{
					bool bWelcomeModal = false, bFinishModal = false;
					using (var tmr = new System.Windows.Forms.Timer() { Interval = 50 })
					{
						tmr.Tick += delegate
						{
							if (Page() == "welcome")
							{
								bWelcomeModal = Frm().Modal;
								Click(EWizardButton.wbNext);
							}
							else if (Page() == "finish" && Frm().Modal)
							{
								bFinishModal = true;
								Frm().Close();
							}
						};
						tmr.Start();
						w.Show(DRWizardMode.Normal, oContacts.EntryID, oContacts.StoreID);
					}
					Assert.True(bWelcomeModal);
					Assert.False(bFinishModal);
					WaitPage("finish");
					Assert.False(Frm().Modal);
					Assert.NotNull(Wizard.fp.oFolder);
					Assert.Equal(1, Wizard.fp.Stats.Duplicates);

					// Next reopens modal on actions; its back arrow reopens finish modeless
					bool bActionsModal = false, bBackShown = false;
					using (var tmr = new System.Windows.Forms.Timer() { Interval = 50 })
					{
						tmr.Tick += delegate
						{
							if (Page() != "actions" || !Frm().Modal)
								return;
							tmr.Stop();
							bActionsModal = true;
							bBackShown = Frm().GetWizardButton(EWizardButton.wbBackVista).Visible;
							Click(EWizardButton.wbBackVista);
							if (Page() == "actions")
								Frm().Close();
						};
						tmr.Start();
						Click(EWizardButton.wbNext);
						Pump(() => !tmr.Enabled && Page() == "finish");
					}
					Assert.True(bActionsModal);
					Assert.True(bBackShown);
					WaitPage("finish");
					Assert.False(Frm().Modal);

					Click(EWizardButton.wbCancel);
					Pump(() => Frm() == null);
					Assert.False(w.IsShowing(false));
					Assert.Null(Wizard.fp.oFolder);
				}
				finally
				{
					using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(Globals.Options.RegPath, true))
						rk.DeleteValue("WizardModalMode", false);
				}
			}, TwoSameOneOther);
		}

		/// <summary>
		/// A silent request in free mode quietly becomes an interactive run (shown, not
		/// minimised); with the modeless option RunWizardEx returns Running, a second start gives
		/// AlreadyRunning, and closing reports the result and tag through OnWizardAsyncResult.
		/// </summary>
		[Fact]
		public void SilentRun_FreeModeFallsBackToInteractive_ResultComesAsync()
		{
			Run((store, w, oContacts) =>
			{
				EWizardResult? eAsync = null;
				object tagAsync = null, tag = new object();
				OnWizardAsyncResultHandler h = (eResult, t) => { eAsync = eResult; tagAsync = t; };
				Wizard.OnWizardAsyncResult += h;
				Globals.Options.WizardModalMode = EWizardModalMode.wmmModeless;
				try
				{
					Assert.Equal(EWizardResult.Running, Wizard.RunWizardEx(Globals.Sessions.AddinSession, EWizardMode.Normal, null,
						oContacts.EntryID, oContacts.StoreID, null, null, null, null, null, true, tag));
					WaitPage("welcome");
					Assert.False(Wizard.fp.bSilentMode);
					Assert.True(Frm().Visible);
					Assert.Equal(FormWindowState.Normal, Frm().WindowState);

					Assert.Equal(EWizardResult.AlreadyRunning, Wizard.RunWizardEx(Globals.Sessions.AddinSession, EWizardMode.Normal, null,
						oContacts.EntryID, oContacts.StoreID, null, null, null, null, null));

					Click(EWizardButton.wbCancel);
					Pump(() => eAsync != null);
					Assert.Equal(EWizardResult.OK, eAsync);
					Assert.Same(tag, tagAsync);
					Assert.False(w.IsShowing(false));
				}
				finally
				{
					Wizard.OnWizardAsyncResult -= h;
					using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(Globals.Options.RegPath, true))
						rk.DeleteValue("WizardModalMode", false);
				}
			});
		}

		#region Helpers
		private static FormWizard Frm()
		{
			return Wizard.GetActiveWizardForm() as FormWizard;
		}

		private static string Page()
		{
			FormWizard frm = Frm();
			return frm != null && frm.CurrentPage != null ? frm.CurrentPage.Key : null;
		}

		private static void Pump(Func<bool> done)
		{
			for (int i = 0; i < 500 && !done(); i++)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		private static void WaitPage(string sKey)
		{
			Pump(() => Page() == sKey);
			Assert.Equal(sKey, Page());
		}

		private static void Click(EWizardButton nBtn)
		{
			((Button)Frm().GetWizardButton(nBtn)).PerformClick();
		}

		private static Control Ctl(string sName)
		{
			return Frm().CurrentPage.Controls.Find(sName, true)[0];
		}

		private static Dictionary<string, string> Snapshot(TestStore store)
		{
			var map = new Dictionary<string, string>();
			foreach (string s in Directory.GetFiles(store.StoreDir, "*.item", SearchOption.AllDirectories))
				map[s] = File.ReadAllText(s);
			return map;
		}

		/// <summary>
		/// A store with Contacts (the given contacts) and Inbox; the component started on it as
		/// the host does; afterwards stray windows closed, fp's mode settings put back, Done.
		/// </summary>
		private static void Run(Action<TestStore, IDRWizard, RDOFolder> test, params string[][] contacts)
		{
			var nMode = Wizard.fp.nMode;
			var nModalMode = Wizard.fp.nModalMode;
			using (var store = new TestStore())
			{
				store.Folder("Contacts", "olContactItem", "olFolderContacts");
				store.Folder("Inbox", "olMailItem", "olFolderInbox");
				foreach (string[] c in contacts)
					store.Contact(c[0], c[1], c[2], c[3], c[4], "2020-01-01T00:00:00");
				IDRWizard w = store.Start();
				try
				{
					test(store, w, Globals.Sessions.AddinSession.GetDefaultFolder(rdoDefaultFolders.olFolderContacts));
				}
				finally
				{
					if (Frm() != null)
						Frm().CloseWizard(true);
					Wizard.fp.nMode = nMode;
					Wizard.fp.nModalMode = nModalMode;
					w.Done();
				}
			}
		}

		/// <summary>
		/// Show as the host calls it; the wizard is modal (the default option), so the test drives
		/// it from a timer inside its message loop once a wizard window is open and closes it at the end in any case.
		/// </summary>
		private static bool ShowModal(IDRWizard w, DRWizardMode nMode, RDOFolder oFolder, Action drive)
		{
			Exception err = null;
			bool bDriven = false;
			using (var tmr = new System.Windows.Forms.Timer() { Interval = 50 })
			{
				tmr.Tick += delegate
				{
					if (Frm() == null)
						return;
					tmr.Stop();
					bDriven = true;
					try { drive(); }
					catch (Exception exc) { err = exc; }
					finally
					{
						if (Frm() != null && Frm().Visible)
							Frm().Close();
					}
				};
				tmr.Start();
				w.Show(nMode, oFolder != null ? oFolder.EntryID : "", oFolder != null ? oFolder.StoreID : "");
			}
			if (err != null)
				throw new Exception("in the wizard: " + err.Message, err);
			return bDriven;
		}

		/// <summary>
		/// Answers the folder picker once it opens: notes the folder it starts at, then picks the
		/// top folder named sPick, or cancels (null).
		/// </summary>
		private static System.Windows.Forms.Timer AnswerPicker(string sPick, List<string> lstStartedAt)
		{
			var tmr = new System.Windows.Forms.Timer() { Interval = 50 };
			tmr.Tick += delegate
			{
				Form dlg = Control.FromHandle(Globals.GetPickFolderWnd()) as Form;
				if (dlg == null)
					return;
				tmr.Stop();
				TreeView tv = (TreeView)dlg.Controls[0];
				lstStartedAt.Add(tv.SelectedNode != null ? tv.SelectedNode.Text : "");
				foreach (TreeNode node in tv.Nodes[0].Nodes)
				{
					if (node.Text == sPick)
					{
						tv.SelectedNode = node;
						dlg.DialogResult = DialogResult.OK;
					}
				}
				dlg.Close();
			};
			tmr.Start();
			return tmr;
		}

		private static readonly string[][] TwoSameOneOther =
		{
			new[] { "a1", "Ann", "Lee", "ann@example.com", "555 0101" },
			new[] { "a2", "Ann", "Lee", "ann@example.com", "555 0101" },
			new[] { "b1", "Bob", "Ray", "bob@example.com", "555 0202" },
		};
		#endregion
	}
}
