/*
 * Holds the add-in's process-wide state and the helpers that use it, working on Outlook data
 * through Redemption RDO objects. Init runs first: it replaces the options, builds a hidden
 * control, attaches the Outlook wrapper, logs on one session and hands it to CSessions, then sets
 * up language resources, the comparison library, profile templates and the folder picker. Done
 * releases these in roughly the reverse order. Options, Log and OutlookVersion are built lazily on
 * first read, and Log is rebuilt after Init. The folder helpers walk parent chains and release
 * each COM object they obtain, apart from the ones they return to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;
using Redemption;
using JaldaRel.Licensing.Wrapper;
using JaldaRel.IO;
using JaldaRel.Licensing;
using System.Xml;

namespace DuplicateRemover
{
	internal static class Globals
	{
		#region partitial members
		/// <summary>
		/// Set by Init, which attaches it to the Outlook object passed in; Done detaches it and
		/// sets it back to null. The active-explorer helpers below catch the exception thrown when
		/// it is still null.
		/// </summary>
		public static OutlookWrapper OutlookWrapper = null;
		#endregion
		
		public static JaldaRel.Licensing.Wrapper.CLib4TeamExWrp Lib = null;
		public static CLang Lang = null;
		public static CCompareLib CompareLib = null;
		public static FormDummy frmDummy = null;
		
		/// <summary>
		/// Stays null until Options is first read or Init runs. Init replaces it with options built
		/// from its own arguments.
		/// </summary>
		private static COptions m_options = null;
		/// <summary>
		/// Init disposes it and sets it to null, so the next read of Log builds a new log from the
		/// options Init installed.
		/// </summary>
		private static JaldaRel.IO.Log m_log = null;
		/// <summary>
		/// Zero means not read yet. If ReadOutlookVersion itself returns 0, every read of
		/// OutlookVersion queries again.
		/// </summary>
		private static int m_nOutlookVersion = 0;

		/// <summary>
		/// AxHost exposes GetIPictureDispFromPicture and GetPictureFromIPicture only as protected
		/// static members, so a subclass is the way to reach them. Only the static methods are
		/// used; the private constructor is never called.
		/// </summary>
		private class AxHost2 : AxHost
		{
			private AxHost2()
				: base(string.Empty)
			{
				// this abominable class enables us to use AxHost.GetIPictureDispFromPicture
			}

			public static stdole.IPictureDisp ImageToPictureDisp(System.Drawing.Image image)
			{
				return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
			}

			public static stdole.IPictureDisp IconToPictureDisp(System.Drawing.Icon icon)
			{
				// The icon is first copied into a bitmap with ToBitmap, so the resulting picture
				// is built from that bitmap copy.
				return ImageToPictureDisp(icon.ToBitmap());
			}

			public static Image PictureDispToImage(stdole.IPictureDisp picture)
			{
				return GetPictureFromIPicture(picture);
			}
		}

		/// <summary>
		/// Init creates it at 1x1, makes it visible, calls CreateControl and then hides it again,
		/// so it has a window created on the thread that ran Init. Done disposes it.
		/// </summary>
		public static Control ctlSTA { get; private set; }

		public static CProfileTemplates ProfileTemplates { get; private set; }

		private const string dbgMODULENAME = "Globals";
		/// <summary>
		/// This is the folder of the executing assembly. It can differ from
		/// Application.ExecutablePath, which LogFolder uses as its fallback, when the assembly is
		/// loaded by another process.
		/// </summary>
		public static string AppPath
		{
			get 
			{
				return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location); 
			}
		}

		// determines the list separator for the current user's locale settings
		public static string ListSeparator
		{
			get
			{
				return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
			}
		}

		/// <summary>
		/// Lower-case hex with no prefix and no padding, for example 255 gives "ff" and -1 gives
		/// "ffffffff".
		/// </summary>
		public static string Hex(Int32 n)
		{
			return n.ToString("x");
		}

		public static void BuyOnline()
		{
			ShellExecute(Options.BuyOnlineUrl);
		}
 
		#region ShellExecute
		/// <summary>
		/// Starts the file or URL with the "Open" verb and discards every exception, so a missing
		/// handler gives the caller no error and no result.
		/// </summary>
		public static void ShellExecute(string sFileName)
		{
			Process oProc = new Process();
			try
			{
				oProc.StartInfo.FileName = sFileName;
				oProc.StartInfo.Verb = "Open";
				oProc.StartInfo.CreateNoWindow = true;
				oProc.Start();
			}
			catch { } 
		}

		#endregion

		/// <summary>
		/// Builds AppData\company\product from the per-user Shell Folders registry value and
		/// creates the folder (CreateDirectory does nothing if it already exists). If the key or
		/// the value is missing or empty, or the registry read throws, it falls back to the
		/// executable's folder.
		/// </summary>
		private static string GetLogFolder(string sCompanyShortName, string sProductShortName)
		{
			// Get folder from registry; this way we avoid changing the license file
			string sFolder = "";
			try
			{
				RegistryKey oKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
				if (oKey != null)
				{
					string sFolderDefault = (string)oKey.GetValue("AppData", "");
					if ((sFolderDefault != null) && (sFolderDefault.Length > 0))
					{
						sFolder = sFolderDefault + "\\" + sCompanyShortName + "\\" + sProductShortName;
						Directory.CreateDirectory(sFolder);
					}
				}
			}
			catch (System.Exception ex)
			{
				Log.Error("Globals.GetLogFolder", ex);
			}

			if (sFolder.Length == 0)
			{
				sFolder = Path.GetDirectoryName(Application.ExecutablePath);
			}
			return sFolder;
		}

		#region Conversions

		/// <summary>
		/// These public wrappers let callers convert images without access to the private AxHost2
		/// subclass.
		/// </summary>
		public static stdole.IPictureDisp ImageToPictureDisp(System.Drawing.Image image)
		{
			return AxHost2.ImageToPictureDisp(image);
		}

		public static stdole.IPictureDisp IconToPictureDisp(System.Drawing.Icon icon)
		{
			return AxHost2.IconToPictureDisp(icon);
		}

		public static System.Drawing.Image PictureDispToImage(stdole.IPictureDisp picture)
		{
			return AxHost2.PictureDispToImage(picture);
		}
		#endregion

		#region ReleaseCOM
		/// <summary>
		/// With bFinal the runtime wrapper drops all of its references and 0 is returned. Without
		/// it, only one reference is dropped and the remaining count is returned. A null object, or
		/// any exception such as an argument that is not a COM object, gives 0. Callers pass false
		/// for sessions read from a folder or contact, so a session wrapper still held elsewhere in
		/// the process stays usable.
		/// </summary>
		public static int ReleaseCOM(object obj, bool bFinal = true)
		{
			if (obj == null)
			{
				return 0;
			}
			else
			{
				try
				{
					if (bFinal)
						return Marshal.FinalReleaseComObject(obj);
					else
						return Marshal.ReleaseComObject(obj);
				}
				catch
				{
					return 0;
				}
			}
		}
		#endregion

		#region LinkLabel_SetLink
		public static void LinkLabel_SetLink(LinkLabel oLabel, string sLink)
		{
			if (sLink == null)
				sLink = "";

			// Tags are found case-insensitively and have fixed lengths. Example: for "Click
			// <link>here</link> now", nLinkStart is 6 and nLinkEnd is 16.
			Int32 nLinkStart = sLink.IndexOf("<link>", 0, StringComparison.OrdinalIgnoreCase);
			Int32 nLinkEnd = sLink.IndexOf("</link>", nLinkStart + 1, StringComparison.OrdinalIgnoreCase); // to avoid potential infinite recursion
			// With no opening tag, or an opening tag but no closing tag, the whole string is shown
			// unchanged with an empty link area. The assert reports only the second case.
			if ((nLinkStart == -1) || (nLinkEnd == -1))
			{
				oLabel.Text = sLink;
				oLabel.LinkArea = new LinkArea(0, 0);
				Log.Assert(nLinkStart == -1, "GlobalsLinkLabel_SetLink", sLink);
				return;
			}
			
			// The closing tag is removed first so that nLinkStart still points at the right place.
			// The example becomes "Click here now" with LinkArea(6, 16 - 12) = (6, 4), which
			// covers "here".
			oLabel.Text = sLink.Remove(nLinkEnd, "</link>".Length).Remove(nLinkStart, "<link>".Length);
			oLabel.LinkArea = new LinkArea(nLinkStart, nLinkEnd - (nLinkStart + "<link>".Length));

			// Turning AutoSize off and on again makes the label recompute its size for the new
			// text.
			oLabel.AutoSize = false;
			oLabel.AutoSize = true;
			Log.Assert(oLabel.LinkArea.Length > 0, "GlobalsLinkLabel_SetLink", sLink);
		}
		#endregion

		#region ShowDebugForm
		public static void ShowDebugForm(RDOSession rdoSession)
		{
			// The dialog is modal and owned by the active window found through WinApi, and it uses
			// the session passed in.
			IWin32Window oParentWin = WinApi.GetActiveWin32Window(true);
			FormDebug dlgDebug = new FormDebug(rdoSession);
			dlgDebug.ShowDialog(oParentWin);
		}
		#endregion

		public static Icon ItemIcon48x48(rdoItemType eItem, bool? pbIcon2010 = null)
		{
			// If the caller gives no choice, Outlook versions up to 14 get the 2010 icon set and
			// later versions get the 2013 set. Contacts share icons with distribution lists and
			// mail shares icons with comm items. Any other item type returns null.
			bool bIcon2010 = pbIcon2010 != null ? (bool)pbIcon2010 : (Globals.OutlookVersion <= 14);
			switch (eItem)
			{
				case rdoItemType.rdoAppointmentItem: return bIcon2010 ? DuplicateRemover.Properties.Resources.ICO_Appointment_2010_48x48 : DuplicateRemover.Properties.Resources.ICO_Appointment_2013_48x48;
				case rdoItemType.rdoContactItem:
				case rdoItemType.rdoDistListItem: return bIcon2010 ? DuplicateRemover.Properties.Resources.ICO_Contact_2010_48x48 : DuplicateRemover.Properties.Resources.ICO_Contact_2013_48x48;
				case rdoItemType.rdoTaskItem: return bIcon2010 ? DuplicateRemover.Properties.Resources.ICO_Task_2010_48x48 : DuplicateRemover.Properties.Resources.ICO_Task_2013_48x48;
				case rdoItemType.rdoJournalItem: return bIcon2010 ? DuplicateRemover.Properties.Resources.ICO_Journal_2010_48x48 : DuplicateRemover.Properties.Resources.ICO_Journal_2013_48x48;
				case rdoItemType.rdoNoteItem: return bIcon2010 ? DuplicateRemover.Properties.Resources.ICO_Note_2010_48x48 : DuplicateRemover.Properties.Resources.ICO_Note_2013_48x48;
				case rdoItemType.rdoCommItem:
				case rdoItemType.rdoMailItem: return bIcon2010 ? DuplicateRemover.Properties.Resources.ICO_Mail_2010_48x48 : DuplicateRemover.Properties.Resources.ICO_Mail_2013_48x48;
				default: return null;
			}
		}

		#region xml
		internal static COptions Options
		{
			get
			{
				// Reading this before Init builds options from all-null arguments. Log reads this
				// property, so logging before Init also creates these default options.
				if (m_options == null)
					m_options = new COptions(null, null, null, null);
				return m_options;
			}
		}

		internal static JaldaRel.IO.Log Log
		{
			get
			{
				if (m_log == null)
				{
					// The log is named from the assembly location and the current options' company
					// and product short names, with "DRWizard" as the last argument.
					m_log = new JaldaRel.IO.Log(Assembly.GetExecutingAssembly().Location, Options.CompanyShortName, Options.ProductShortName, "DRWizard"); // default values
				}
				return m_log;
			}
		}

		public static Outlook.Explorer ActiveExplorer { get { return null; } }

		public static int OutlookVersion
		{
			get
			{
				if (m_nOutlookVersion == 0)
				{
					// Read from the options once and cached for later reads.
					m_nOutlookVersion = Options.ReadOutlookVersion();
				}
				return m_nOutlookVersion;
			}
		}

		/// <summary>
		/// Uses the same registry lookup and executable-folder fallback as GetLogFolder, but takes
		/// the company and product names from the current Options.
		/// </summary>
		public static string LogFolder
		{
			get
			{
				string sFolder = "";
				try
				{
					RegistryKey oKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
					if (oKey != null)
					{
						string sFolderDefault = (string)oKey.GetValue("AppData", "");
						if ((sFolderDefault != null) && (sFolderDefault.Length > 0))
						{
							sFolder = sFolderDefault + "\\" + Options.CompanyShortName + "\\" + Options.ProductShortName;
							Directory.CreateDirectory(sFolder);
						}
					}
				}
				catch (System.Exception ex)
				{
					Log.Error("Globals.GetLogFolder", ex);
				}

				if (sFolder.Length == 0)
				{
					sFolder = Path.GetDirectoryName(Application.ExecutablePath);
				}
				return sFolder;
			}
		}

		public static bool IsDebug
		{
			get
			{
				return JaldaRel.IO.Log.IsDebug;
			}
		}

		/// <summary>
		/// Writes the document indented into a UTF-16 memory stream, rewinds it and reads it back
		/// as a string. WriteContentTo writes the document's children, so an XML declaration node
		/// is included if the document has one. On any exception it logs and returns the unindented
		/// OuterXml.
		/// </summary>
		public static string FormatXml(System.Xml.XmlDocument doc)
		{
			System.IO.MemoryStream oms = new MemoryStream();
			System.Xml.XmlTextWriter xtw = new XmlTextWriter(oms, Encoding.Unicode);
			try
			{
				xtw.Formatting = Formatting.Indented;
				doc.WriteContentTo(xtw);
				xtw.Flush();
				oms.Flush();
				// Without rewinding, ReadToEnd would start at the end of the written data and
				// return an empty string. StreamReader detects the byte order mark of the UTF-16
				// output.
				oms.Position = 0;
				StreamReader oSr = new StreamReader(oms);
				return oSr.ReadToEnd();
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("Globals.FormatXml", ex);
				return doc.OuterXml;
			}
			finally
			{
				oms.Close();
				xtw.Close();
			}
		}

		/// <summary>
		/// Returns the direct child elements with the given name, or null when there are none. The
		/// lookup uses the dictionary the other overload builds with its default case-insensitive
		/// comparer. Example: for children &lt;a/&gt;&lt;A/&gt;&lt;b/&gt; and the name "a", both a
		/// and A are returned in document order.
		/// </summary>
		public static List<XmlElement> XmlElement_GetChildElements(XmlElement xmlElement, string sElementName, bool bNoCase = true)
		{
			Dictionary<string, List<XmlElement>> dXmlEls = null;
			List<XmlElement> lXmlEls = null;
			dXmlEls = XmlElement_GetChildElements(xmlElement);
			if(dXmlEls != null)
				dXmlEls.TryGetValue(sElementName, out lXmlEls);
			return lXmlEls;
		}

		/// <summary>
		/// Groups the direct element children by their qualified Name, prefix included, and keeps
		/// document order inside each list. Text, comment and other non-element nodes are skipped.
		/// The dictionary is created only when the first element appears, so the method returns
		/// null when there are no element children.
		/// </summary>
		public static Dictionary<string, List<XmlElement>> XmlElement_GetChildElements(XmlElement xmlEl, bool bNoCase = true)
		{
			Dictionary<string, List<XmlElement>> dXmlEls = null;
			Int32 nNodesCount = (xmlEl.HasChildNodes ? xmlEl.ChildNodes.Count : 0);
			for (Int32 i = 0; i < nNodesCount; i++)
			{
				XmlElement oXmlEl = xmlEl.ChildNodes[i] as XmlElement;
				string sElementName = null;
				List<XmlElement> lXmlEls = null;

				if (oXmlEl != null)
				{
					sElementName = oXmlEl.Name ?? string.Empty;
					if (dXmlEls == null)
						dXmlEls = (bNoCase ? new Dictionary<string, List<XmlElement>>(StringComparer.OrdinalIgnoreCase) : new Dictionary<string, List<XmlElement>>());
					if (!dXmlEls.TryGetValue(sElementName, out lXmlEls))
					{
						lXmlEls = new List<XmlElement>();
						dXmlEls.Add(sElementName, lXmlEls);
					}
					lXmlEls.Add(oXmlEl);
				}
			}
			return dXmlEls;
		}

		/// <summary>
		/// Same scan as the grouping overload, but only the first element for each name is kept.
		/// With bNoCase, &lt;Item&gt; and &lt;item&gt; count as the same name, and the earlier one
		/// wins.
		/// </summary>
		public static Dictionary<string, XmlElement> XmlElement_GetUniqueChildElements(XmlElement xmlEl, bool bNoCase = true)
		{
			Dictionary<string, XmlElement> dXmlEls = null;
			Int32 nNodesCount = (xmlEl.HasChildNodes ? xmlEl.ChildNodes.Count : 0);
			for (Int32 i = 0; i < nNodesCount; i++)
			{
				XmlElement oXmlEl = xmlEl.ChildNodes[i] as XmlElement;
				string sElementName = null;

				if (oXmlEl != null)
				{
					sElementName = oXmlEl.Name ?? string.Empty;
					if (dXmlEls == null)
						dXmlEls = (bNoCase ? new Dictionary<string, XmlElement>(StringComparer.OrdinalIgnoreCase) : new Dictionary<string, XmlElement>());
					if (!dXmlEls.ContainsKey(sElementName))
					{
						dXmlEls.Add(sElementName, oXmlEl);
					}
				}
			}
			return dXmlEls;
		}
		#endregion

		#region Init, Done and related members
		public static bool Init(IntPtr hModule, string sProductName, string sRegPath, string sLangFilename, string sLangSection, string sIcoFilename, object oOutlook)
		{
			RDOSession rdoSession = null;
			try
			{
				// Options must be replaced first, because the log and the later steps read product
				// names and the language ID from them.
				m_options = new COptions(null, sProductName, sRegPath, sIcoFilename);
				
				if (m_log != null)
				{
					m_log.Dispose();
					m_log = null;
				}

				#region create ctlSTA
				// A failure here is only logged. Init continues without the control.
				try
				{
					ctlSTA = new Control();
					ctlSTA.Size = new System.Drawing.Size(1, 1);
					ctlSTA.Location = new System.Drawing.Point(0, 0);
					ctlSTA.SuspendLayout();
					ctlSTA.Visible = true;
					ctlSTA.CreateControl();
					ctlSTA.Visible = false;
					ctlSTA.ResumeLayout();
				}
				catch (System.Exception ex)
				{
					Log.Error("Globals.Init", ex, "ctlSTA");
				}
				#endregion

				OutlookWrapper = new OutlookWrapper();
				OutlookWrapper.Attach(oOutlook);

				// Logs on with every argument left as Missing. The session is handed to CSessions,
				// which caches it under its profile name. rdoSession is then set to null so the
				// finally block does not release a session the cache now owns; if Logon throws,
				// the finally block releases it.
				rdoSession = JaldaRel.RedemptionLoader.new_RDOSession();
				rdoSession.Logon(Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
				Sessions = new CSessions(rdoSession);
				rdoSession = null;

				// The wrapper is created with a zero handle and then attached to the module handle
				// Init received.
				Lib = new CLib4TeamExWrp(IntPtr.Zero);
				Lib.Attach(hModule);

				// resources
				Lang = new CLang();
				// When the language resources load and report a language ID that differs from the
				// options, the options take the loaded ID.
				if (Lang.Init(sLangFilename, sLangSection, true) && Options.LangID != Lang.LangID)
				{
					Options.LangID = Lang.LangID;
				}

				// custom init
				CompareLib = new CCompareLib();
				// A failed comparison-library init is turned into an exception, so it reaches the
				// catch block like any other failure.
				if (!CompareLib.Init())
					throw new System.Exception("g_comparelib.Init failed");
				Log.Info3(dbgMODULENAME + ".Init", "CompareLib.LogFilename = " + CompareLib.GetLogFilename());

				ProfileTemplates = new CProfileTemplates();
				
				// dummy form
				frmDummy = new FormDummy();

				// The folder picker is created last, using the product short name and the language
				// ID that may have just been updated.
				LibPickFolder_Init(Options.ProductShortName, Options.LangID);
			}
			catch (System.Exception ex)
			{
				// Any failure logs the error, runs Done to tear down the partly built state, and
				// returns false.
				Log.Error(dbgMODULENAME + ".Init", ex);
				Done();
				return false;
			}
			finally
			{
				if (rdoSession != null)
				{
					ReleaseCOM(rdoSession);
				}
			}
			return true;
		}

		public static void Done()
		{
			// A single try block covers every step and swallows exceptions, so an exception in one
			// step skips all the steps after it without any report.
			try
			{
				LibPickFolder_Done();
				if (frmDummy != null)
				{
					frmDummy.Close();
					frmDummy = null;
				}
				if (CompareLib != null)
				{
					CompareLib.Done();
					CompareLib = null;
				}
				if (Sessions != null)
				{
					Sessions.Release();
					Sessions = null;
				}
				if (OutlookWrapper != null)
				{
					OutlookWrapper.Detach(true);
					OutlookWrapper = null;
				}
				Lib.Detach();
				Lib = null;
				Lang = null;
				if (ctlSTA != null)
				{
					ctlSTA.Dispose();
					ctlSTA = null;
				}
			}
			catch { }

			GC.Collect(); // to force Finalize() calls on unmanaged objects
		}
		#endregion

		#region GetActiveExplorerFolder
		public static string CompressLogs(bool bSkipMainLogs)
		{
			MessageBox.Show("Not implemented", "CompressLogs");
			return null;
		}

		/// <summary>
		/// Asks the wrapper for the active explorer folder's entry and store IDs and opens that
		/// folder in the add-in session. It returns null when the wrapper reports no folder or when
		/// anything throws, for example when Init has not run. The caller must release a returned
		/// folder.
		/// </summary>
		public static RDOFolder GetActiveExplorerFolder()
		{
			RDOFolder oFolderRdo = null;
			string sEntryID = null, sStoreID = null;
			try
			{
				if (OutlookWrapper.GetActiveExplorerFolderID(out sEntryID, out sStoreID))
				{
					oFolderRdo = Sessions.AddinSession.GetFolderFromID(sEntryID, sStoreID);
				}
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("Globals.GetActiveExplorerFolder", ex);
			}
			return oFolderRdo;
		}

		/// <summary>
		/// Passes the folder's entry and store IDs to the wrapper. A null folder or any exception
		/// is logged and gives false.
		/// </summary>
		public static bool SetActiveExplorerFolder(RDOFolder oFolderRDO)
		{
			bool bSucceeded = false;
			try
			{

				bSucceeded = OutlookWrapper.SetActiveExplorerFolderID(oFolderRDO.EntryID, oFolderRDO.StoreID);
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("Globals.SetActiveExplorerFolder", ex);
			}
			return bSucceeded;
		}
		#endregion

		public static bool GetActiveExplorerSingleSelectedContactID(out string sEntryID, out string sStoreID)
		{
			Globals.Log.Assert(false, "Globals.GetActiveExplorerSingleSelectedContactID", "0");
			sEntryID = null;
			sStoreID = null;
			return false;
		}

		// the cached Redemption sessions
		#region class CRdoSessions
		public class CSessions
		{
			private const string MODULENAME = "Globals.CRdoSessions";

			#region Events
			/// <summary>
			/// Raised only when AddinSessionName really changes, as decided by
			/// AddinSessionName_Set.
			/// </summary>
			public event EventHandler AddinSessionChanged = null;
			#endregion

			#region AddinSessionName, AddinSession, DefaultSessionName, DefaultSession
			private string m_sAddinSessionName = null;
			/// <summary>
			/// Makes sure the default profile is looked up only once, even when that lookup leaves
			/// the name null.
			/// </summary>
			private bool m_bDefaultSessionNameInitialized = false;
			private string m_sDefaultSessionName = null; // delay loading
			public string AddinSessionName 
			{ 
				get 
				{ 
					return m_sAddinSessionName; 
				} 
				set 
				{ 
					AddinSessionName_Set(value); 
				} 
			}
			/// <summary>
			/// Goes through GetSession with bCanCreate left true, so reading this property can log
			/// on a new session if none is cached for the name.
			/// </summary>
			public RDOSession AddinSession 
			{ 
				get 
				{ 
					return AddinSessionName == null ? null : GetSession(AddinSessionName);
				} 
			}
			public string DefaultSessionName 
			{ 
				get 
				{
					if (!m_bDefaultSessionNameInitialized)
						DefaultSessionName_Init(); 
					return m_sDefaultSessionName; 
				} 
			}
			public RDOSession DefaultSession 
			{ 
				get 
				{ 
					return DefaultSessionName == null ? null : GetSession(DefaultSessionName); 
				} 
			}
			/// <summary>
			/// Uses the add-in profile if one is set and the default profile otherwise. If both are
			/// null, GetSession resolves null to the default name, finds null again and returns
			/// null.
			/// </summary>
			public RDOSession AddinOrDefaultSession
			{ 
				get 
				{ 
					return GetSession(AddinSessionName == null ? DefaultSessionName : AddinSessionName); 
				} 
			}
			#endregion

			#region public CRdoSessions(RDOSession oAddinSession = null)
			/// <summary>
			/// Registers the given session under its profile name in the shared static map. Add
			/// throws if that name is already there, ignoring case, from another instance that was
			/// not released.
			/// </summary>
			public CSessions(RDOSession oAddinSession = null)
			{
				if (oAddinSession != null)
				{
					m_sAddinSessionName = oAddinSession.ProfileName;
					m_mapSessionName2Rdo.Add(m_sAddinSessionName, oAddinSession);
				}
			}
			#endregion

			#region protected void OnAddinSessionNameChanged()
			/// <summary>
			/// Null and empty names count as equal, and the comparison ignores case. Example:
			/// changing "Outlook" to "OUTLOOK" neither stores the new name nor raises the event. An
			/// empty value is stored as null. No logon happens here; AddinSession logs on later
			/// when it is read.
			/// </summary>
			private void AddinSessionName_Set(string value)
			{
				if (string.Compare(m_sAddinSessionName ?? string.Empty, value ?? string.Empty, StringComparison.OrdinalIgnoreCase) != 0)
				{
					m_sAddinSessionName = (string.IsNullOrEmpty(value) ? null : value);
					OnAddinSessionChanged();
				}
			}
			#endregion

			#region protected void OnAddinSessionChanged()
			protected virtual void OnAddinSessionChanged()
			{
				if (AddinSessionChanged != null)
					AddinSessionChanged(this, new EventArgs());
			}
			#endregion

			#region private void DefaultSessionName_Init()
			/// <summary>
			/// Creates a temporary session, without logging on, only to read the default profile
			/// name. It then releases the profiles object and the session. The log message tells
			/// whether creating the session or reading the name failed. The flag is set even after
			/// a failure, so a null result stays for the life of this instance.
			/// </summary>
			private void DefaultSessionName_Init()
			{
				RDOSession rdoSession = null;
				RDOProfiles rdoProfiles = null;
				m_sDefaultSessionName = null;
				// initialize m_sDefaultSessionName
				try
				{
					rdoSession = JaldaRel.RedemptionLoader.new_RDOSession();
					rdoProfiles = rdoSession.Profiles;
					m_sDefaultSessionName = rdoProfiles.DefaultProfileName;
				}
				catch (System.Exception ex)
				{
					if (rdoSession == null)
						Globals.Log.Error("Globals.DefaultSessionName_Init", ex, "Cant create Redemption.RDOSession");
					else
						Globals.Log.Error("Globals.DefaultSessionName_Init", ex, "Cant get default outlook profile name");
				}
				finally
				{
					if (rdoProfiles != null)
					{
						Globals.ReleaseCOM(rdoProfiles);
						rdoProfiles = null;
					}
					if (rdoSession != null)
					{
						Globals.ReleaseCOM(rdoSession);
						rdoSession = null;
					}
				}
				m_bDefaultSessionNameInitialized = true;
			}
			#endregion

			/// <summary>
			/// Both maps are static and keyed by profile name, ignoring case, so they are shared by
			/// every CSessions instance. Release on any instance clears both.
			/// </summary>
			private static Dictionary<string, RDOSession> m_mapSessionName2Rdo = new Dictionary<string, RDOSession>(StringComparer.OrdinalIgnoreCase);
			private static Dictionary<string, ContactBases> m_mapSessionName2Bases = new Dictionary<string, ContactBases>(StringComparer.OrdinalIgnoreCase);

			/// <summary>
			/// Returns the cached ContactBases for the profile, or creates and caches a new one
			/// unless bCanCreate is false, in which case it returns null. A null name makes the
			/// dictionary lookup throw.
			/// </summary>
			public ContactBases GetBases(string sSessionName, bool bCanCreate = true)
			{
				ContactBases oBases = null;
				if (m_mapSessionName2Bases.TryGetValue(sSessionName, out oBases))
				{
					return oBases;
				}
				else if (bCanCreate)
				{
					oBases = new ContactBases(sSessionName);
					m_mapSessionName2Bases.Add(sSessionName, oBases);
					return oBases;
				}
				else
				{
					return null;
				}
			}

			#region public RDOSession GetSession(string sSessionName, bool bCanCreate = true)
			/// <summary>
			/// A null name is resolved to the default profile. A cached session is returned as is.
			/// Otherwise a new session logs on to the named profile and is cached. On failure the
			/// error is logged, a half-created session is released and null is returned. Nothing is
			/// cached in that case, so the next call tries the logon again.
			/// </summary>
			public RDOSession GetSession(string sSessionName, bool bCanCreate = true)
			{
				RDOSession rdoSession = null;
				if (sSessionName == null)
				{
					sSessionName = this.DefaultSessionName;
					if (sSessionName == null)
						return null;
				}
				if (m_mapSessionName2Rdo.TryGetValue(sSessionName, out rdoSession))
				{
					return rdoSession;
				}
				else if (bCanCreate)
				{
					try
					{
						rdoSession = JaldaRel.RedemptionLoader.new_RDOSession();
						rdoSession.Logon(sSessionName, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
						m_mapSessionName2Rdo.Add(sSessionName, rdoSession);
					}
					catch (System.Exception ex)
					{
						if (rdoSession == null)
						{
							Globals.Log.Error("Globals.GetRdoSession", ex, "Cant create Redemption.RDOSession");
						}
						else
						{
							Globals.Log.Error("Globals.GetRdoSession", ex, string.Format("Cant logon to outlook profile({0})", sSessionName));
							Globals.ReleaseCOM(rdoSession);
							rdoSession = null;
						}
					}
					return rdoSession;
				}
				else
				{
					return null;
				}
			}
			#endregion

			/// <summary>
			/// Fully releases every cached session, then empties both maps. The ContactBases
			/// objects are dropped without any further call on them.
			/// </summary>
			public void Release()
			{
				foreach (KeyValuePair<string, RDOSession> pair in m_mapSessionName2Rdo)
				{
					if (pair.Value != null)
						Globals.ReleaseCOM(pair.Value);
				}
				m_mapSessionName2Rdo.Clear();
				m_mapSessionName2Bases.Clear();
			}
		}
		#endregion

		#region static property get Sessions
		/// <summary>
		/// Set by Init from the session it logs on, and set back to null by Done after Release.
		/// </summary>
		public static CSessions Sessions { get; private set; }
		#endregion

		#region PickFolder

		/// <summary>
		/// Sends the picker library's warning and error callbacks to Globals.Log. Note the two
		/// callbacks take their number and description arguments in different orders, and each is
		/// forwarded in the order its log method expects.
		/// </summary>
		private class PickFolderLibDR : PickFolder4Team.PickFolderLib
		{
			public PickFolderLibDR(string sProductCode, string sLangID, string sFileMask, bool bUseLog)
				: base(sProductCode, sLangID, sFileMask, bUseLog, "")
			{
			}

			// overrides
			protected override void warLogger(string sFrom, string sDesc, int lNum)
			{
				Globals.Log.Warning(sFrom, sDesc, lNum);
			}
			protected override void errLogger(string sFrom, int lNum, string sDesc)
			{
				Globals.Log.Error(sFrom, lNum, sDesc);
			}
		}

		/// <summary>
		/// Null before Init and after Done. PickFolder called while it is null throws inside its
		/// try block, which logs the error and returns null.
		/// </summary>
		private static PickFolderLibDR LibPickFolder = null;

		public delegate void SimpleDelegate();

		/// <summary>
		/// Returns the first handle in the picker's dialog-window map in enumeration order, or
		/// IntPtr.Zero when there is no picker or no open dialog.
		/// </summary>
		public static IntPtr GetPickFolderWnd()
		{
			Dictionary<IntPtr, IntPtr>.ValueCollection oHwnds = (LibPickFolder != null ? LibPickFolder.DlgWnds : null);
			if (oHwnds != null && oHwnds.Count > 0)
			{
				foreach (IntPtr h in oHwnds)
				{
					return h;
				}
			}
			return IntPtr.Zero;
		}

		private static void LibPickFolder_Init(string sProductShortName, string sLID)
		{
			LibPickFolder = new PickFolderLibDR(sProductShortName, sLID, "*_PickFolder4Team.ini", true);
		}

		private static void LibPickFolder_Done()
		{
			// The finally block clears the field even if DoneLib throws. That exception then
			// reaches Done, which swallows it.
			if (LibPickFolder != null)
			{
				try
				{
					LibPickFolder.DoneLib();
				}
				finally
				{
					LibPickFolder = null;
				}
			}
		}

		public static RDOFolder PickFolder(RDOSession oSession, RDOFolder oFolder, IntPtr hwndParent, PickFolder4Team.EPickFolderFlags nFlags)
		{
			RDOFolder oPickedFolder = null;
			try
			{
				// With no parent window given, the currently active window becomes the owner of
				// the picker.
				if (hwndParent == IntPtr.Zero)
				{
					hwndParent = WinApi.GetActiveWindow();
				}
				// Shows the picker again until the user cancels, which returns null, or picks a
				// folder that SupportedFolder accepts. Each rejected folder triggers a localized
				// message and is released before the next try.
				for (; ; )
				{
					oPickedFolder = LibPickFolder.PickFolder(oSession, oFolder, hwndParent, nFlags);
					if (oPickedFolder == null || SupportedFolder(oPickedFolder))
						break;

					MessageBox.Show(Lang["LID_UNSUPPORTED_FOLDER"], Lang["LID_TITLE"]);
					ReleaseCOM(oPickedFolder);
					oPickedFolder = null;
				}
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("Globals.PickFolder", 0, ex.ToString());
			}
			return oPickedFolder;
		}
		#endregion

		#region Outlook stuff
		public static bool IsDefaultSubfolder(RDOFolder oFolder, rdoDefaultFolders nDefaultFolder)
		{
			bool bFound = false;
			RDOSession oSession = null;
			RDOStore oStore = null;
			RDOFolder oFolderDefault = null, oFolderParent = null;
			try
			{
				// Before opening the store, the folder's item type, cast to Int32, is compared
				// with the number listed for the requested default folder. A mismatch returns
				// false at once. Folder kinds not listed get -1, which skips this check.
				Int32 nItemType = (Int32)GetDefaultItemType(oFolder);
				Int32 nDefaultOlItemType = -1;
				switch (nDefaultFolder)
				{
					case rdoDefaultFolders.rdoDefaultFolderCalendar: nDefaultOlItemType = 1; break;
					case rdoDefaultFolders.rdoDefaultFolderContacts: nDefaultOlItemType = 2; break;
					case rdoDefaultFolders.rdoDefaultFolderDrafts: nDefaultOlItemType = 0; break;
					case rdoDefaultFolders.rdoDefaultFolderInbox: nDefaultOlItemType = 0; break;
					case rdoDefaultFolders.rdoDefaultFolderJournal: nDefaultOlItemType = 4; break;
					case rdoDefaultFolders.rdoDefaultFolderNotes: nDefaultOlItemType = 5; break;
					case rdoDefaultFolders.rdoDefaultFolderOutbox: nDefaultOlItemType = 0; break;
					case rdoDefaultFolders.rdoDefaultFolderSentMail: nDefaultOlItemType = 0; break;
					case rdoDefaultFolders.rdoDefaultFolderJunk: nDefaultOlItemType = 0; break;
					case rdoDefaultFolders.rdoDefaultFolderTasks: nDefaultOlItemType = 3; break;
					default: nDefaultOlItemType = -1; break;
				}
				if ((nDefaultOlItemType != nItemType) && (-1 != nDefaultOlItemType))
				{
					return bFound; // dont even try
				}
				oSession = oFolder.Session;
				oStore = oFolder.Store;
				oFolderDefault = GetDefaultFolder(oSession, nDefaultFolder, oStore);
				if (oFolderDefault == null)
				{
					return bFound; // dont even try
				}
				// Entry IDs are compared as plain strings. First the folder itself is checked,
				// then each ancestor up to the top, so a folder anywhere below the default folder
				// also counts.
				if (oFolder.EntryID == oFolderDefault.EntryID)
				{
					bFound = true;
				}
				else
				{
					oFolderParent = oFolder.Parent;
					while (oFolderParent != null)
					{
						oFolder = oFolderParent;
						if (oFolder.EntryID == oFolderDefault.EntryID)
						{
							bFound = true;
							break;
						}
						oFolderParent = oFolder.Parent;
					}
				}
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("Globals.IsDefaultSubfolder", ex);
			}
			finally
			{
				ReleaseCOM(oFolderDefault);
				ReleaseCOM(oStore);
				// The session is released without bFinal, so only this reference is dropped and
				// any cached session wrapper stays usable.
				ReleaseCOM(oSession, false);
			}
			return bFound;
		}

		public static rdoItemType GetDefaultItemType(RDOFolder oFolder)
		{
			// Comm items are folded into mail items, so every caller deals with a single mail
			// case.
			rdoItemType eItemType = (rdoItemType)oFolder.DefaultItemType;
			if (eItemType == rdoItemType.rdoCommItem) // email item
				eItemType = rdoItemType.rdoMailItem;
			return eItemType;
		}

		/// <summary>
		/// Exactly six item types are accepted. Distribution lists are not among them, and comm
		/// items never get here as such after GetDefaultItemType.
		/// </summary>
		public static bool SupportedItemType(rdoItemType nItemType)
		{
			switch (nItemType)
			{
				case rdoItemType.rdoMailItem:
				case rdoItemType.rdoAppointmentItem:
				case rdoItemType.rdoContactItem:
				case rdoItemType.rdoTaskItem:
				case rdoItemType.rdoJournalItem:
				case rdoItemType.rdoNoteItem:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Any exception while reading the item type is logged and gives false.
		/// </summary>
		public static bool IsContactFolder(RDOFolder oFolder)
		{
			try
			{
				return GetDefaultItemType(oFolder) == rdoItemType.rdoContactItem;
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("Globals.IsContactFolder", ex);
				return false;
			}
		}

		/// <summary>
		/// Rejects a null folder, a folder with an unsupported item type, a folder with no parent,
		/// a folder whose parent is of the PST folder kind, and any folder inside the store's
		/// Deleted Items tree. Any exception gives false.
		/// </summary>
		public static bool SupportedFolder(RDOFolder oFolder)
		{
			bool bSucceeded = false;
			RDOSession oSession = null;
			RDOFolder oFolderTrash = null, oFolderParent = null;
			RDOStore oStore = null;
			bool bUnderDeletedItemsFolder = false;
			try
			{
				if (oFolder == null)
					return bSucceeded;
				if (!SupportedItemType(GetDefaultItemType(oFolder)))
					return bSucceeded;
				oFolderParent = oFolder.Parent;
				if (oFolderParent == null || oFolderParent.FolderKind == rdoFolderKind.rdoPST)
					return bSucceeded;
				oSession = oFolder.Session;
				oStore = oFolder.Store;
				oFolderTrash = GetDefaultFolder(oSession, rdoDefaultFolders.rdoDefaultFolderDeletedItems, oStore);
				if (oFolderTrash != null)
				{
					// Both paths get a trailing backslash so that a sibling folder such as
					// "Deleted Items2" is not taken as lying inside "Deleted Items". The
					// StartsWith check is case-sensitive.
					string sFolderPath = GetFolderPath(oFolder) + "\\";
					string sFolderTrashPath = GetFolderPath(oFolderTrash) + "\\";
					bUnderDeletedItemsFolder = sFolderPath.StartsWith(sFolderTrashPath);
				}
				if (!bUnderDeletedItemsFolder)
				{
					bSucceeded = true;
				}
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("Globals.SupportedFolder", ex);
			}
			finally
			{
				ReleaseCOM(oFolderTrash);
				ReleaseCOM(oFolderParent);
				ReleaseCOM(oStore);
				ReleaseCOM(oSession, false);
			}
			return bSucceeded;
		}

		/// <summary>
		/// Builds the path by walking up the parents and replacing the IPM root's name with the
		/// store's name. Example: Inbox in a default store named Mailbox gives \\Mailbox\Inbox, or
		/// just \Inbox when bSkipPFIfDefault is set. If the folder is the root itself, the store
		/// name is kept even when skipping. The caller's folder is never released here; each parent
		/// is released as the walk moves past it. Any exception gives "".
		/// </summary>
		public static string GetFolderPath(RDOFolder oFolder, bool bSkipPFIfDefault = false)
		{
			
			string sOutlook_Path = "";
			RDOStore oRdoStore = null;
			RDOFolder oRdoRootFolder = null;
			bool bSkipPF;
			bool bChildFolder = false;
			try
			{
				oRdoStore = oFolder.Store;
				oRdoRootFolder = oRdoStore.IPMRootFolder;
				bSkipPF = (bSkipPFIfDefault && oRdoStore.Default);
				bool bDone = false;
				while ((oFolder != null) && (!bDone))
				{
					string sFolderName = oFolder.Name;
					if (oFolder.EntryID == oRdoRootFolder.EntryID)
					{ // reached root folder
						bDone = true;
						if (bSkipPF)
						{
							if (sOutlook_Path.Length != 0)
								break;
							else
								bSkipPF = false; // we had only one folder so far: include pf anyway; should rarely occur
						}
						sFolderName = oRdoStore.Name;
					}
					// Names are put in front of the path as the walk goes up, so the path reads
					// from the top down.
					sOutlook_Path = sFolderName + (sOutlook_Path.Length == 0 ? "" : ("\\" + sOutlook_Path));
					if (!bDone)
					{
						RDOFolder oParentFolder = oFolder.Parent;
						if (bChildFolder)
							ReleaseCOM(oFolder);
						oFolder = oParentFolder;
						bChildFolder = true;
					}
				}
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("Globals.GetFolderPath", ex);
				return "";
			}
			finally
			{
				ReleaseCOM(oRdoRootFolder);
				if (bChildFolder)
					ReleaseCOM(oFolder);
				ReleaseCOM(oRdoStore);
			}

			return (bSkipPF ? "\\" : "\\\\") + sOutlook_Path;
		}

		/// <summary>
		/// Without a store, the session's default folder is returned. With a store, the store is
		/// asked first; if it fails or returns null, Sent Mail and Deleted Items fall back to a
		/// child of the Gmail IMAP folder and then to a top-level folder with that name. Other
		/// folder kinds just return null in that case. The caller owns any folder returned.
		/// </summary>
		public static RDOFolder GetDefaultFolder(RDOSession oSession, rdoDefaultFolders eFolder, RDOStore oStore = null, bool bTryFindGmailFolders = true)
		{
			RDOFolder rdoFolder = null;
			try
			{
				if (oStore == null)
				{
					rdoFolder = oSession.GetDefaultFolder(eFolder);
				}
				else
				{
					try
					{
						rdoFolder = oStore.GetDefaultFolder(eFolder);
					}
					catch { }
					if (rdoFolder == null)
					{
						if (eFolder == rdoDefaultFolders.rdoDefaultFolderSentMail)
						{
							rdoFolder = GmailIMAPStore_FindTopSubFolder(oStore, "Sent Mail");
							if (rdoFolder == null)
							{
								rdoFolder = FindTopFolderByName(oStore, "Sent Mail");
							}
						}
						else if (eFolder == rdoDefaultFolders.rdoDefaultFolderDeletedItems)
						{
							rdoFolder = GmailIMAPStore_FindTopSubFolder(oStore, "Trash");
							if (rdoFolder == null)
							{
								rdoFolder = FindTopFolderByName(oStore, "Trash");
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("Globals.GetDefaultFolder", ex);
			}
			return rdoFolder;
		}

		private static RDOFolder FindTopFolderByName(RDOStore oRdoStore, string sFolderName)
		{
			RDOFolder rdoFolder = null;
			RDOFolder oRdoRootFolder = null;
			RDOFolders oRdoSubFolders = null;
			RDOFolder oRdoSubFolder = null;
			try
			{
				oRdoRootFolder = oRdoStore.IPMRootFolder;
				oRdoSubFolders = oRdoRootFolder.Folders;
				// COM collections here are indexed from 1. Folder names are compared ignoring
				// case. The first match is returned, and each non-match is released right away.
				for (Int32 i = 1; i <= oRdoSubFolders.Count; i++)
				{
					oRdoSubFolder = oRdoSubFolders.Item(i);
					if (String.Compare(oRdoSubFolder.Name, sFolderName, true) == 0)
					{
						rdoFolder = oRdoSubFolder;
						oRdoSubFolder = null;
						break;
					}
					else
					{
						ReleaseCOM(oRdoSubFolder);
						oRdoSubFolder = null;
					}
				}
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("Globals.FindTopFolderByName", ex);
			}

			// These releases run after the catch block, so an item still held when an exception
			// stopped the loop is released too.
			ReleaseCOM(oRdoSubFolder);
			ReleaseCOM(oRdoRootFolder);
			ReleaseCOM(oRdoSubFolders);
			return rdoFolder;
		}

		/// <summary>
		/// Scans the top-level folders in order and stops at the first one whose default message
		/// class is not "IPM.Imap", ignoring case. So "[Gmail]" is found only if every folder
		/// before it is an IMAP folder, and a store that does not use IMAP stops at its first
		/// folder and returns null. The folder that stopped the scan is released after the loop.
		/// </summary>
		private static RDOFolder GmailIMAPStore_FindTopFolder(RDOStore oStore)
		{
			// Gmail uses a single IMAP folder named "[Gmail]"
			RDOFolder rdoFolder = null;
			RDOFolder oRdoRootFolder = null;
			RDOFolders rdoSubFolders = null;
			RDOFolder rdoSubFolder = null;
			try
			{
				oRdoRootFolder = oStore.IPMRootFolder;
				rdoSubFolders = oRdoRootFolder.Folders;
				for (Int32 i = 1; i <= rdoSubFolders.Count; i++)
				{
					// first folder must be of type 'IPM.IMAP'
					rdoSubFolder = rdoSubFolders.get__Item(i);
					if (String.Compare(rdoSubFolder.DefaultMessageClass, "IPM.Imap", true) != 0)
					{
						break;
					}
					// folder must have name '[Gmail]'
					if (String.Compare(rdoSubFolder.Name, "[Gmail]", true) == 0)
					{
						rdoFolder = rdoSubFolder;
						rdoSubFolder = null;
						break;
					}
					else
					{
						ReleaseCOM(rdoSubFolder);
						rdoSubFolder = null;
					}
				}
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("Globals.GmailIMAPStore_FindTopFolder", ex);
			}
			ReleaseCOM(rdoSubFolder);
			ReleaseCOM(rdoSubFolders);
			ReleaseCOM(oRdoRootFolder);
			return rdoFolder;
		}

		private static RDOFolder GmailIMAPStore_FindTopSubFolder(RDOStore oStore, string sName)
		{
			RDOFolder rdoFolder = null;
			RDOFolder rdoTopFolder = null;
			RDOFolders rdoSubFolders = null;
			RDOFolder rdoSubFolder = null;
			try
			{
				// Null means the store has no such folder, so nothing was acquired and the early
				// return has nothing to release.
				rdoTopFolder = GmailIMAPStore_FindTopFolder(oStore);
				if (rdoTopFolder == null)
					return null; // no [Gmail] folder in store
				rdoSubFolders = rdoTopFolder.Folders;
				Int32 i;
				for (i = 1; i <= rdoSubFolders.Count; i++)
				{
					rdoSubFolder = rdoSubFolders.get__Item(i);
					if (String.Compare(rdoSubFolder.Name, sName, true) == 0)
					{
						rdoFolder = rdoSubFolder;
						rdoSubFolder = null;
						break;
					}
					else
					{
						ReleaseCOM(rdoSubFolder);
						rdoSubFolder = null;
					}
				}
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("Globals.GmailIMAPStore_FindTopSubFolder", ex);
			}
			ReleaseCOM(rdoSubFolder);
			ReleaseCOM(rdoSubFolders);
			ReleaseCOM(rdoTopFolder);
			return rdoFolder;
		}

		#region GetContactSmtpEmailAddress
		public static string GetContactSmtpEmailAddress(RDOContactItem oContact, Int32 iEmail)
		{
			string sAddress;
			switch (iEmail)
			{
				case 1: sAddress = oContact.Email1Address; break;
				case 2: sAddress = oContact.Email2Address; break;
				case 3: sAddress = oContact.Email3Address; break;
				default: throw new System.Exception("Globals.GetContactSmtpEmailAddress.303");
			}
			// An address that contains '@' is returned as stored. An address without one is looked
			// up through the matching entry ID, and its SMTP address replaces the stored value
			// only if the lookup succeeds and gives a non-empty result.
			if (sAddress != null && sAddress.Length > 0 && sAddress.IndexOf('@') == -1)
			{
				string sSmtpAddress = null;
				RDOAddressEntry oAE = null;

				string sEntryID;
				switch (iEmail)
				{
					case 1: sEntryID = oContact.Email1EntryID; break;
					case 2: sEntryID = oContact.Email2EntryID; break;
					case 3: sEntryID = oContact.Email3EntryID; break;
					default: throw new System.Exception("Globals.GetContactSmtpEmailAddress.316");
				}
				if (!string.IsNullOrEmpty(sEntryID))
				{
					RDOSession oSession = null;
					try
					{
						oSession = oContact.Session as RDOSession;
						oAE = oSession.GetAddressEntryFromID(sEntryID);
						if (oAE != null)
						{
							sSmtpAddress = oAE.SMTPAddress;
						}
					}
					catch (System.Exception ex)
					{
						Globals.Log.Error("Globals.GetContactSmtpEmailAddress", ex);
					}
					ReleaseCOM(oAE);
					// The session is released without bFinal, as in the folder helpers, so a
					// shared session wrapper stays alive.
					ReleaseCOM(oSession, false);
				}
				if (!string.IsNullOrEmpty(sSmtpAddress))
				{
					sAddress = sSmtpAddress;
				}
			}
			return sAddress;
		}
		#endregion

		#region GetContactPhoto
		/// <summary>
		/// Returns null when the contact has no picture. Otherwise it looks for the attachment
		/// whose property flag reads true, treating any error reading that property as false. It
		/// saves that attachment to a new temporary folder, loads it, scales it down to fit sizeMax
		/// if needed, and deletes the file and folder afterwards. Any failure is logged and gives
		/// null or the image built so far.
		/// </summary>
		public static Bitmap GetContactPhoto(RDOContactItem oContact, Size? sizeMax = null)
		{
			Bitmap oImage = null;
			RDOAttachments oAttachments = null;
			RDOAttachment oAttachment = null;
			string sTempDirPath = null;
			string sTempFilePath = null;

			try
			{
				if (!oContact.HasPicture)
				{
					return null;
				}
				oAttachments = oContact.Attachments;
				for (Int32 i = 1; i <= oAttachments.Count; i++)
				{
					oAttachment = oAttachments.get__Item(i);
					bool bIsContactPhoto = false;
					try
					{
						bIsContactPhoto = (bool)oAttachment.get_Fields(0x7FFF000B);
					}
					catch { }
					if (bIsContactPhoto)
					{
						Size? sizeTarget = null;
						// GetTempFileName creates a file with a unique name. Deleting it and
						// creating a folder with the same path gives a fresh private folder for
						// the attachment's own file name.
						sTempDirPath = Path.GetTempFileName();
						File.Delete(sTempDirPath);
						Directory.CreateDirectory(sTempDirPath);
						sTempFilePath = Path.Combine(sTempDirPath, Path.GetFileName(oAttachment.FileName));
						oAttachment.SaveAsFile(sTempFilePath);
						Bitmap oImageFile = new Bitmap(sTempFilePath);
						// Images are only shrunk, never enlarged, and the aspect ratio is kept.
						// Example: 300x200 into 96x96 has an aspect of 1.5, which is at least 1.0,
						// so the result is 96 wide and (int)(96 / 1.5) = 64 high.
						if (sizeMax != null)
						{
							// resize image if necessary
							if (oImageFile.Width > sizeMax.Value.Width || oImageFile.Height > sizeMax.Value.Height)
							{
								// current aspect ratio:
								double dAspect = (double)oImageFile.Width / (double)oImageFile.Height;
								double dMaxAspect = (double)sizeMax.Value.Width / (double)sizeMax.Value.Height;

								// adjust image size proportional to max allowed
								if (dAspect >= dMaxAspect)
								{
									sizeTarget = new Size(sizeMax.Value.Width, (Int32)(sizeMax.Value.Width / dAspect));
								}
								else
								{
									sizeTarget = new Size((Int32)(sizeMax.Value.Height * dAspect), sizeMax.Value.Height);
								}
							}
						}
						// create image
						if (sizeTarget == null)
						{
							oImage = new Bitmap(oImageFile); // important! we delete the original file at the end of this procedure
						}
						else
						{
							oImage = new Bitmap(oImageFile, sizeTarget.Value.Width, sizeTarget.Value.Height);
						}
						// The bitmap loaded from the file keeps that file locked, so it is
						// disposed here, before the cleanup below deletes the file.
						oImageFile.Dispose();
						oImageFile = null;
						break;
					}
					else
					{
						ReleaseCOM(oAttachment);
						oAttachment = null;
					}
				}
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("Globals.GetContactPhoto", ex);
			}
			// cleanup 
			try
			{
				if (sTempFilePath != null)
				{
					File.Delete(sTempFilePath);
				}
				if (sTempDirPath != null)
				{
					Directory.Delete(sTempDirPath);
				}
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("Globals.GetContactPhoto", ex, "cleanup");
			}

			ReleaseCOM(oAttachment);
			ReleaseCOM(oAttachments);

			return oImage;
		}

		public static string Gender2Str(rdoGender eGender)
		{
			switch (eGender)
			{
				// Unspecified and any unknown value both give an empty string.
				case rdoGender.rdoUnspecified: return "";
				case rdoGender.rdoFemale: return Globals.Lang["LID_GENDER_FEMALE"];
				case rdoGender.rdoMale: return Globals.Lang["LID_GENDER_MALE"];
				default: return "";
			}
		}
		#endregion

		#region IsFolderDefault, IsFolderDefaultEx
		/// <summary>
		/// Looks up each store only once. The first call for a store writes a marker key built from
		/// an empty entry ID and the store ID, then records each of the store's default folders
		/// under its entry ID and store ID. Later calls for that store only read the map. The
		/// result is the matching folder kind, or null if the folder is not one of them.
		/// </summary>
		public static rdoDefaultFolders? IsFolderDefault(RDOFolder folder)
		{
			// cache for performance
			EntryStoreID esFolder = new EntryStoreID(string.Empty, folder.StoreID);
			Int32 nCachedResult = 0;
			if (!mapDefaultFolders.TryGetValue(esFolder.Key, out nCachedResult))
			{
				// Deleted Items is not in this list, so this method never reports it.
				rdoDefaultFolders[] arDefaultFolders = new rdoDefaultFolders[] { 
					rdoDefaultFolders.rdoDefaultFolderOutbox, 
					rdoDefaultFolders.rdoDefaultFolderSentMail, 
					rdoDefaultFolders.rdoDefaultFolderInbox, 
					rdoDefaultFolders.rdoDefaultFolderCalendar, 
					rdoDefaultFolders.rdoDefaultFolderContacts, 
					rdoDefaultFolders.rdoDefaultFolderJournal, 
					rdoDefaultFolders.rdoDefaultFolderNotes, 
					rdoDefaultFolders.rdoDefaultFolderTasks, 
					rdoDefaultFolders.rdoDefaultFolderDrafts, 
					rdoDefaultFolders.rdoDefaultFolderJunk, 
					rdoDefaultFolders.rdoDefaultFolderRssFeeds, 
				};
				// The marker is written before the lookups, so a store whose lookups fail is still
				// marked as done and is not queried again.
				mapDefaultFolders[esFolder.Key] = 0;
				RDOStore rdoStore = null;
				try
				{
					rdoStore = folder.Store;
					for (Int32 i=0; i<arDefaultFolders.Length; i++)
					{
						rdoDefaultFolders eDefaultFolder = arDefaultFolders[i];
						RDOFolder rdoFolder = null;
						try
						{
							rdoFolder = rdoStore.GetDefaultFolder(eDefaultFolder);
							if (rdoFolder != null)
							{
								mapDefaultFolders[EntryStoreID.GetKey(rdoFolder.EntryID, esFolder.StoreID)] = (Int32)eDefaultFolder;
							}
						}
						catch // undocumented exceptions
						{ 
						}
						finally
						{
							ReleaseCOM(rdoFolder);
						}
					}
				}
				catch (System.Exception ex)
				{
					Globals.Log.Error("Globals.IsFolderDefault", ex);
				}
				finally
				{
					ReleaseCOM(rdoStore);
				}
			}
			return (mapDefaultFolders.TryGetValue(EntryStoreID.GetKey(folder.EntryID, esFolder.StoreID), out nCachedResult) ? (rdoDefaultFolders?)nCachedResult : null);
		}
		/// <summary>
		/// Static and filled only by IsFolderDefault; nothing in this class clears it.
		/// </summary>
		private static Dictionary<string, Int32> mapDefaultFolders = new Dictionary<string, Int32>();

		/// <summary>
		/// Gives true with peResult set when the folder itself is a default folder. Otherwise it
		/// walks up the ancestors and gives true with peSubResult set to the nearest default
		/// ancestor. Example: a folder directly under the Inbox gives peResult null and peSubResult
		/// Inbox. Each ancestor is released as the walk moves past it. Gives false when neither is
		/// found or an exception stops the walk.
		/// </summary>
		public static bool IsFolderDefaultEx(RDOFolder folder, out rdoDefaultFolders? peResult, out rdoDefaultFolders? peSubResult)
		{
			RDOFolder rdoFolderParent = null;
			peResult = new rdoDefaultFolders?();
			peSubResult = peResult;
			peResult = IsFolderDefault(folder);
			if (peResult != null)
			{
				return true;
			}
			try
			{
				rdoFolderParent = folder.Parent;
				while (rdoFolderParent != null)
				{
					peSubResult = IsFolderDefault(rdoFolderParent);
					if (peSubResult != null)
					{
						return true;
					}
					RDOFolder rdoFolderParentNext = rdoFolderParent.Parent;
					ReleaseCOM(rdoFolderParent);
					rdoFolderParent = rdoFolderParentNext;
				}
			}
			catch (System.Exception ex)
			{
				Globals.Log.Error("Globals.IsFolderDefaultEx", ex);
			}
			finally
			{
				if (rdoFolderParent != null)
				{
					ReleaseCOM(rdoFolderParent);
					rdoFolderParent = null;
				}
			}
			return false;
		}
		#endregion
		#endregion
	}
}
