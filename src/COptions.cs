/*
 * Stores and reads the application's per-user and machine-wide settings as registry values under
 * one product key, and builds related URLs and icons. Most typed properties go through CU or LM
 * read and write helpers that open the key at RegPath, fall back to a default on any missing key,
 * missing value or exception, and log failures. Several getters check the current user first, then
 * the local machine, then a built-in default. RegPath is computed on first use from the company
 * and product names fixed in the constructor. Log level and main icons are cached in fields after
 * the first lookup, and dismissed duplicate groups are kept in their own subkey for each profile.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Diagnostics;
using System.Drawing;

namespace DuplicateRemover
{
	//////////////////////////////////////////////////////////////////////
	class COptions
	{
		const string dbgMODULENAME = "COptions";

		/// <summary>
		/// Null or empty names are replaced with built-in defaults, so RegPath can always be
		/// derived from them. A null registry path is left null here and built lazily by RegPath.
		/// </summary>
		public COptions(string sCompanyName = null, string sProductName = null, string sRegPath = null, string sMainIconFilename = null)
		{			
			if (string.IsNullOrEmpty(sCompanyName)) sCompanyName = "braveBex";
			if (string.IsNullOrEmpty(sProductName)) sProductName = "DuplicateRemover";

			m_sCompanyName = sCompanyName;
			m_sProductName = sProductName;
			m_sRegPath = sRegPath;
			m_sMainIconFilename = sMainIconFilename;
		}

		/// <summary>
		/// Returns an empty string until GUID_Recreate has stored a value.
		/// </summary>
		public string GUID { get { return ReadStringOptionCU("GUID", string.Empty); } }

		/// <summary>
		/// Creates a new GUID, persists it under the current user and returns the same string.
		/// </summary>
		public string GUID_Recreate()
		{
			var sGUID = System.Guid.NewGuid().ToString();
			WriteStringOptionCU("GUID", sGUID);
			return sGUID;
		}

		/// <summary>
		/// Decodes a stored integer into a "major.minor.revision" string, or returns null when the
		/// value is missing, not numeric or not above the fixed offset. After the offset is
		/// subtracted, the remainder is split into decimal fields. For example, a remainder of
		/// 2030045 gives major 2, minor 3 and revision 45, formatted as "2.03.0045".
		/// </summary>
		public string Dat3Version
		{
			get
			{
				try
				{
					var s0 = ReadStringOptionCU("dat[3]", string.Empty);
					int dwVer = 0;
					int dwMajor = 0;
					int dwMinor = 0;
					int dwRevision = 0;

					if (string.IsNullOrEmpty(s0)) return null;
					if (!int.TryParse(s0, out dwVer)) return null;
					dwVer -= 1094324810;
					if (dwVer <= 0) return null;
					dwMajor = dwVer / 1000000; dwVer -= dwMajor * 1000000;
					dwMinor = dwVer / 10000; dwVer -= dwMinor * 10000;
					dwRevision = dwVer;

					return string.Format("{0}.{1}.{2}", dwMajor, dwMinor.ToString("00"), dwRevision.ToString("0000"));
				}
				catch { return null; }
			}
		}

		public bool DebugButton
		{
			get { return ReadDWORDOptionCU("DebugButton", 0) != 0; }
			set { WriteDWORDOptionCU("DebugButton", value ? 1 : 0); }
		}

		public string DebugFromName
		{
			get { return ReadStringOptionCU("Debug.cboForm.Text", "FormWizard"); }
			// Storing null writes the default form name, so the getter never returns null from
			// this path.
			set { WriteStringOptionCU("Debug.cboForm.Text", value ?? "FormWizard"); }
		}

		public bool PostEvents2GoogleAnalytics
		{
			get { return ReadDWORDOptionCU("PostEvents2GoogleAnalytics", 1) != 0; }
			set { WriteDWORDOptionCU("PostEvents2GoogleAnalytics", value ? 1 : 0); }
		}

		public string BuyOnlineUrl
		{
			get
			{
				return string.Format("http://www.vendor.example/purchase_{0}.asp?lang={1}", ProductShortName, LangID);
			}
		}

		public string ContextHelpUrl(string strContextID)
		{
			// The anchor is added only when a context ID is given; for example, ID "Merge" appends
			// "#Merge.htm" to the help page path.
			return string.Format("{0}/WebHelp/{1}Help.htm{2}", ProductWebSite(true), ProductShortName,
				string.IsNullOrEmpty(strContextID) ? "" : String.Format("#{0}.htm", strContextID));
		}

		public string ProductWebSite(bool bLocalized)
		{
			// English, compared without regard to case, or an unlocalized request gets no language
			// segment; any other language adds "/<LangID>" to the site root.
			string sLng = !bLocalized || String.Compare(LangID, "EN", true) == 0 ? "" : String.Format("/{0}", LangID);
			return "http://www.product.example" + sLng;
		}

		public string ProductShortName { get { return m_sProductName; } }
		public string CompanyShortName { get { return m_sCompanyName; } }

		public string RegPath
		{
			get
			{
				// Derived once as Software\<company>\<product> when no path was passed to the
				// constructor, and then reused.
				if (string.IsNullOrEmpty(m_sRegPath)) m_sRegPath = string.Format(@"Software\{0}\{1}", CompanyShortName, ProductShortName);
				return m_sRegPath;
			}
		}

		public string LangID
		{
			// Falls back to the local machine and then to "EN" when the current-user value is
			// missing or empty. The setter writes only to the current user.
			get { return ReadStringOptionCULM("LANG", "EN"); }
			set { WriteStringOptionCU("LANG", value); }
		}

		public string LangFilename
		{
			get { return ReadStringOptionCU("LANG_", ""); }
			set { WriteStringOptionCU("LANG_", value); }
		}

		/// <summary>
		/// Icons are cached by their final, possibly DPI-scaled, size, so repeated requests for the
		/// same size return the same Icon instance. The icon file named in the constructor is tried
		/// first. If loading it fails, the filename is cleared so every later size goes straight to
		/// the embedded resource.
		/// </summary>
		public Icon MainIcon(int cx, int cy, bool bScale = true)
		{
			Icon icon = null;
			Size size = new Size(cx, cy);
			if (bScale) size = WinApi.Scale(size);

			if (m_mapMainIcons.TryGetValue(size, out icon)) return icon;

			if (!String.IsNullOrEmpty(m_sMainIconFilename))
			{
				try
				{
					icon = new Icon(m_sMainIconFilename, size.Width, size.Height);
				}
				catch (Exception)
				{
					m_sMainIconFilename = null; // never again
				}
			}

			if (icon == null)
			{
				icon = new Icon(Properties.Resources.MAIN_ICON, size);
			}

			m_mapMainIcons[size] = icon;
			return icon;
		}

		public JaldaRel.IO.Log.ELevel LogLevel
		{
			get
			{
				// A value of -1 in the field means the level has not been loaded yet. The first
				// read tries the current user, then the local machine, and settles on Min when
				// neither holds a non-negative value.
				if (m_eLogLevel == (JaldaRel.IO.Log.ELevel)(-1))
				{
					m_eLogLevel = (JaldaRel.IO.Log.ELevel)ReadDWORDOptionCU("LogLevel", -1);
					if ((int)m_eLogLevel < 0)
					{
						m_eLogLevel = (JaldaRel.IO.Log.ELevel)ReadDWORDOptionLM("LogLevel", -1);
						if ((int)m_eLogLevel < 0) m_eLogLevel = JaldaRel.IO.Log.ELevel.Min;
					}
				}
				return m_eLogLevel;
			}
			set
			{
				// Updating the field as well as the registry keeps the cached value in step, so
				// later gets do not read the registry again.
				m_eLogLevel = value;
				WriteDWORDOptionCU("LogLevel", (int)value);
			}
		}

		public int CL_ExtraLogLevel
		{
			get
			{
				int n = ReadDWORDOptionCU("CL_ExtraLogLevel", -1);
				// Only an exact -1 from the current user triggers the machine-wide lookup; any
				// other stored value, including other negatives, is returned as it is.
				if (n == -1) n = ReadDWORDOptionLM("CL_ExtraLogLevel", -1);
				if (n == -1) n = 0;
				return n;
			}
			set { WriteDWORDOptionCU("CL_ExtraLogLevel", value); }
		}

		public EWizardModalMode WizardModalMode
		{
			get
			{
				int n = -1;
				n = ReadDWORDOptionCU("WizardModalMode", -1);
				if (n == -1) n = ReadDWORDOptionLM("WizardModalMode", -1);
				// Only the three modes are accepted; anything else, including unset (-1), becomes Modal.
				if (!Enum.IsDefined(typeof(EWizardModalMode), n)) n = (int)EWizardModalMode.wmmModal;
				return (EWizardModalMode)n;
			}
			set { WriteDWORDOptionCU("WizardModalMode", (int)value); }
		}

		public int Fetch_MaxSeconds
		{
			get
			{
				int n = ReadDWORDOptionCU("Fetch_MaxSeconds", -1);
				if (n == -1) n = ReadDWORDOptionLM("Fetch_MaxSeconds", -1);
				// A missing or negative value becomes 30 seconds and is written back under the
				// current user through the setter.
				if (n < 0)
				{
					n = 30;
					Fetch_MaxSeconds = 30; // write to the registry so user can edit it easier
				}
				return n;
			}
			set { WriteDWORDOptionCU("Fetch_MaxSeconds", value); }
		}

		public bool ShowDeleteJunkWarning
		{
			get { return ReadDWORDOptionCU("ShowDeleteJunkWarning", 1) != 0; }
			set { WriteDWORDOptionCU("ShowDeleteJunkWarning", value ? 1 : 0); }
		}

		public int FormEditJunksWidth
		{
			get { return ReadDWORDOptionCU("FormEditJunks.Width", 0); }
			set { WriteDWORDOptionCU("FormEditJunks.Width", value); }
		}

		public int FormEditJunksHeight
		{
			get { return ReadDWORDOptionCU("FormEditJunks.Height", 0); }
			set { WriteDWORDOptionCU("FormEditJunks.Height", value); }
		}

		public int FormEditJunks_GetColWidth(string sKey, int nDefault)
		{
			return ReadDWORDOptionCU("FormEditJunks.ColWidth[" + sKey + "]", nDefault);
		}

		public void FormEditJunks_SetColWidth(string sKey, int nWidth)
		{
			WriteDWORDOptionCU("FormEditJunks.ColWidth[" + sKey + "]", nWidth);
		}

		public Size FormMergeSimilarsSize
		{
			get
			{
				return new Size(ReadDWORDOptionCU("FormMergeSimilars.Width", 0),
					ReadDWORDOptionCU("FormMergeSimilars.Height", 0));
			}
			set
			{
				WriteDWORDOptionCU("FormMergeSimilars.Width", value.Width);
				WriteDWORDOptionCU("FormMergeSimilars.Height", value.Height);
			}
		}

		public int FormMergeSimilars_SplitterDistance
		{
			get { return ReadDWORDOptionCU("FormMergeSimilars.SplitterDistance", 0); }
			set { WriteDWORDOptionCU("FormMergeSimilars.SplitterDistance", value); }
		}

		public Size FormMergeContactsSize
		{
			get
			{
				return new Size(ReadDWORDOptionCU("FormMergeContactsSize.Width", 0),
					ReadDWORDOptionCU("FormMergeContactsSize.Height", 0));
			}
			set
			{
				WriteDWORDOptionCU("FormMergeContactsSize.Width", value.Width);
				WriteDWORDOptionCU("FormMergeContactsSize.Height", value.Height);
			}
		}

		public bool ShowSkippedSimilarsQuestion
		{
			get { return ReadDWORDOptionCU("Finish.ShowSkippedSimilarsQuestion", 1) != 0; }
			set { WriteDWORDOptionCU("Finish.ShowSkippedSimilarsQuestion", value ? 1 : 0); }
		}

		public bool ShowEmptyContactsQuestion
		{
			get { return ReadDWORDOptionCU("Finish.ShowSkippedEmptiesQuestion", 1) != 0; }
			set { WriteDWORDOptionCU("Finish.ShowSkippedEmptiesQuestion", value ? 1 : 0); }
		}

		public bool ShowEditedJunksNote
		{
			get { return ReadDWORDOptionCU("EditJunks.ShowEditedJunksNote", 1) != 0; }
			set { WriteDWORDOptionCU("EditJunks.ShowEditedJunksNote", value ? 1 : 0); }
		}

		public EWizardsSwitching WizardsSwitching
		{
			get
			{
				var e = (EWizardsSwitching)ReadDWORDOptionCU("WizardsSwitching", (int)EWizardsSwitching.OnPickFolder);
				// Values outside the three known modes are logged as errors and replaced with
				// OnPickFolder; the bad registry value is left in place.
				switch (e)
				{
					case EWizardsSwitching.Disabled:
					case EWizardsSwitching.OnPickFolder:
					case EWizardsSwitching.OnNext:
						break;
					default:
						Globals.Log.Error(dbgMODULENAME + ".WizardsSwitching", "Invalid reg value");
						e = EWizardsSwitching.OnPickFolder;
						break;
				}
				return e;
			}
			set { WriteDWORDOptionCU("WizardsSwitching", (int)value); }
		}

		/// <summary>
		/// Reads the default value of the CurVer key and parses the text after its last dot; for
		/// example, "Outlook.Application.16" gives 16. Returns 0 when the key is absent, there is
		/// no dot, the suffix isn't numeric, or an exception occurs.
		/// </summary>
		public int ReadOutlookVersion()
		{
			int nVer = 0;

			try
			{
				RegistryKey rk = null;
				rk = Registry.ClassesRoot.OpenSubKey("Outlook.Application\\CurVer");
				if (rk != null)
				{
					string sVer = (string)rk.GetValue("");
					int idx = sVer.LastIndexOf('.');
					if (idx != -1)
					{
						sVer = sVer.Substring(idx + 1);
						int.TryParse(sVer, out nVer);
					}
				}
			}
			catch {}
			return nVer;
		}

		// Dismissed groups

		string RegPathDismissedGroups(string sProfileName)
		{
			// Each profile gets its own subkey under DismissedGroups; a null or empty profile name
			// uses the DismissedGroups key itself.
			return RegPath + @"\DismissedGroups" + (string.IsNullOrEmpty(sProfileName) ? "" : @"\" + sProfileName);
		}

		public void DismissGroup(string sProfileName, string hashIDs, string hashLMTs)
		{
			// The ID hash is the value name and the hash of last-modified times is its data, so
			// dismissing the same group again overwrites the stored data.
			WriteStringOption_(Registry.CurrentUser, RegPathDismissedGroups(sProfileName), hashIDs, hashLMTs);
		}

		/// <summary>
		/// A group counts as dismissed only while its stored hash of last-modified times matches
		/// the current one, compared without regard to case. On a mismatch the stale entry is
		/// deleted by default, so the group stays undismissed even if it later matches again.
		/// </summary>
		public bool IsGroupDismissed(string sProfileName, string hashIDs, string hashLMTs, bool bClearRegIfModified = true)
		{
			string sReg = RegPathDismissedGroups(sProfileName);
			string s = ReadStringOption_(Registry.CurrentUser, sReg, hashIDs, null);
			if (string.IsNullOrEmpty(s)) return false; // never dismissed
			if (string.Compare(s, hashLMTs, true) == 0) return true; // group not changed, still dismissed

			if (bClearRegIfModified) DeleteValue(Registry.CurrentUser, sReg, hashIDs); // the group was modified, clear it from the registry
			return false; // group modified so can't be dismissed anymore
		}

		public bool ShowWelcome
		{
			// The registry stores the inverse flag, so an absent value means the welcome page is
			// shown.
			get { return ReadDWORDOptionCU("NoShowWelcome", 0) == 0; }
			set { WriteDWORDOptionCU("NoShowWelcome", value ? 0 : 1); }
		}


		// Low-level reading and writing operations

		int ReadDWORDOptionCU(string strName, int dwDefault)
		{
			return ReadDWORDOption_(Registry.CurrentUser, strName, dwDefault);
		}

		int ReadDWORDOptionLM(string strName, int dwDefault)
		{
			return ReadDWORDOption_(Registry.LocalMachine, strName, dwDefault);
		}

		/// <summary>
		/// The value is cast to int, so a value of another registry type throws, is logged and
		/// yields the default.
		/// </summary>
		int ReadDWORDOption_(RegistryKey rkRoot, string strName, int dwDefault)
		{
			RegistryKey rk = null;
			int dw = dwDefault;
			try
			{
				rk = rkRoot.OpenSubKey(RegPath);
				if (rk != null) dw = (int)rk.GetValue(strName, dwDefault);

			}
			catch (Exception e)
			{
				Globals.Log.Error("COptions._ReadDWORDOption", e, string.Format("{0}\\{1}", RegPath, strName));
				dw = dwDefault;
			}

			return dw;
		}

		bool WriteDWORDOptionCU(string strName, int dwValue)
		{
			return WriteDWORDOption_(Registry.CurrentUser, strName, dwValue);
		}

		bool WriteDWORDOptionLM(string strName, int dwValue)
		{
			return WriteDWORDOption_(Registry.LocalMachine, strName, dwValue);
		}

		bool WriteDWORDOption_(RegistryKey rkRoot, string strName, int dwValue)
		{
			RegistryKey rk = null;
			try
			{
				// CreateSubKey opens the key, or creates it when it doesn't exist, so the first
				// write of any option creates the product key.
				rk = rkRoot.CreateSubKey(RegPath);
				rk.SetValue(strName, dwValue, RegistryValueKind.DWord);
			}
			catch (Exception e)
			{
				Globals.Log.Error("COptions.WriteDWORDOption_", e, string.Format("{0}\\{1}", RegPath, strName));
				return false;
			}
			finally
			{
				if (rk != null) rk.Dispose();
			}
			return true;
		}

		string ReadStringOptionCU(string strName, string sDefault)
		{
			return ReadStringOption_(Registry.CurrentUser, RegPath, strName, sDefault);
		}

		string ReadStringOptionLM(string strName, string sDefault)
		{
			return ReadStringOption_(Registry.LocalMachine, RegPath, strName, sDefault);
		}

		/// <summary>
		/// An empty current-user string counts as unset, so the machine-wide value or the default
		/// is used instead.
		/// </summary>
		string ReadStringOptionCULM(string sName, string sDefault)
		{
			var s = ReadStringOptionCU(sName, "");
			if (string.IsNullOrEmpty(s)) s = ReadStringOptionLM(sName, "");
			if (string.IsNullOrEmpty(s)) return sDefault;
			return s;
		}

		/// <summary>
		/// Takes an explicit path rather than RegPath so that the dismissed-group subkeys can be
		/// read through it as well.
		/// </summary>
		string ReadStringOption_(RegistryKey rkRoot, string sPath, string sName, string sDefault)
		{
			RegistryKey rk = null;
			string s = sDefault;
			try
			{
				rk = rkRoot.OpenSubKey(sPath);
				if (rk != null) s = (string)rk.GetValue(sName, sDefault);
			}
			catch (Exception e)
			{
				Globals.Log.Error("COptions.ReadStringOption_", e, string.Format("{0}\\{1}", sPath, sName));
				s = sDefault;
			}
			finally
			{
				if (rk != null) rk.Dispose();
			}
			return s;
		}

		bool WriteStringOptionCU(string strName, string sValue)
		{
			return WriteStringOption_(Registry.CurrentUser, RegPath, strName, sValue);
		}

		bool WriteStringOptionLM(string strName, string sValue)
		{
			return WriteStringOption_(Registry.LocalMachine, RegPath, strName, sValue);
		}

		bool WriteStringOption_(RegistryKey rkRoot, string sPath, string sName, string sValue)
		{
			RegistryKey rk = null;
			try
			{
				rk = rkRoot.CreateSubKey(sPath);
				rk.SetValue(sName, sValue, RegistryValueKind.String);
			}
			catch (Exception e)
			{
				Globals.Log.Error("COptions.WriteStringOption_", e, string.Format("{0}\\{1}", sPath, sName));
				return false;
			}
			finally
			{
				if (rk != null) rk.Dispose();
			}
			return true;
		}

		/// <summary>
		/// Unlike the CU and LM helpers, the root key is passed in, and null is returned for a
		/// missing key, a missing value or an error.
		/// </summary>
		byte[] ReadBinary(RegistryKey rkRoot, string sName)
		{
			RegistryKey rk = null;
			try
			{
				rk = rkRoot.OpenSubKey(RegPath);
				if (rk == null) return null;
				return (byte[])rk.GetValue(sName, null);
			}
			catch (Exception e)
			{
				Globals.Log.Error("COptions.ReadBinary", e, string.Format("{0}\\{1}", RegPath, sName));
				return null;
			}
			finally
			{
				if (rk != null) rk.Dispose();
			}
		}

		bool WriteBinary(RegistryKey rkRoot, string sName, byte[] arData)
		{
			RegistryKey rk = null;
			try
			{
				rk = rkRoot.CreateSubKey(RegPath);
				rk.SetValue(sName, arData, RegistryValueKind.Binary);
				return true;
			}
			catch (Exception e)
			{
				Globals.Log.Error("COptions.WriteBinary", e, string.Format("{0}\\{1}", RegPath, sName));
				return false;
			}
			finally
			{
				if (rk != null) rk.Dispose();
			}
		}

		bool DeleteValue(RegistryKey rkRoot, string sPath, string sName)
		{
			RegistryKey rk = null;
			try
			{
				// The key is opened writable because deleting a value requires write access.
				rk = rkRoot.OpenSubKey(sPath, true);
				rk.DeleteValue(sName);
				return true;
			}
			catch (Exception e)
			{
				Globals.Log.Error("COptions.DeleteValue", e, sPath + "\\" + sName);
				return false;
			}
			finally
			{
				if (rk != null) rk.Dispose();
			}
		}


		// Variables
		//////////////////////////////////////////////////////////////////////////
		string m_sCompanyName;
		string m_sProductName;
		string m_sRegPath;
		/// <summary>
		/// A value of -1 marks the cached level as not yet loaded; see LogLevel.
		/// </summary>
		JaldaRel.IO.Log.ELevel m_eLogLevel = (JaldaRel.IO.Log.ELevel)(-1);

		string m_sMainIconFilename;
		/// <summary>
		/// Holds icons keyed by pixel size for MainIcon; entries are never removed.
		/// </summary>
		Dictionary<Size, Icon> m_mapMainIcons = new Dictionary<Size, Icon>();
	}

	/// <summary>
	/// Adapts the folder-picker library to this application by passing the library's warning and
	/// error callbacks to the global log. The two callbacks take their number and description
	/// arguments in different orders, and each is forwarded in its own order.
	/// </summary>
	class PickFolderLibDR : PickFolder4Team.PickFolderLib
	{
		const string dbgMODULENAME = "PickFolderLibDR";

		public PickFolderLibDR(string sProductCode, string sLangID, string sFileMask, bool bUseLog)
			: base(sProductCode, sLangID, sFileMask, bUseLog, "")
		{
		}

		protected override void warLogger(string sFrom, string sDesc, int lNum)
		{
			Globals.Log.Warning(sFrom, sDesc, lNum);
		}

		protected override void errLogger(string sFrom, int lNum, string sDesc)
		{
			Globals.Log.Error(sFrom, lNum, sDesc);
		}
	}
}
