using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace DuplicateRemover
{
	/// <summary>
	/// The texts of one language, read from a language file: UTF-8, "[Section]" lines, then
	/// "Key=Text" lines (the text is everything after the first '=', "\n" in it is a line break;
	/// lines starting with ';' are comments). The section holds the LID_* texts, LANG_ID, and the
	/// form texts "&lt;Owner&gt;.&lt;dotted control path&gt;.Text", where the owner is the class
	/// name of the nearest Form or UserControl (so a wizard page has its own keys whatever form
	/// hosts it), plus the CLangControl texts "&lt;Owner&gt;.&lt;path&gt;.&lt;key&gt;".
	/// </summary>
	internal class CLang
	{
		private const string dbgMODULENAME = "CLang";
		private const string LANG_FILE_MASK = "*.lng";
		private const string KEY_LANG_ID = "LANG_ID";

		#region Types
		/// <summary>
		/// The values follow the debug form's combo (off, all props, only texts, only not empty
		/// texts); dumpNull means never chosen.
		/// </summary>
		public enum EDumpForm
		{
			dumpNull = -1,
			dumpOff = 0,
			dumpAllProps = 1,
			dumpTexts = 2,
			dumpNotEmptyTexts = 3
		}

		public class TLang
		{
			public string sLangID { get; set; }
			/// <summary>
			/// The file name with extension, in the application folder
			/// </summary>
			public string sNameExt { get; set; }
		}
		#endregion

		#region Members
		private Dictionary<string, string> m_texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private HashSet<string> m_setMissingLogged = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private string m_sFilename = "";
		private string m_sLangID = "";

		/// <summary>
		/// When set, every text is shown with its key in front, "[key]text"
		/// </summary>
		public bool DebugTexts { get; set; }

		/// <summary>
		/// When above dumpOff, LocalizeForm writes the form's keys and texts to the log folder
		/// </summary>
		public EDumpForm DumpFormMode { get; set; }

		public string LangID { get { return m_sLangID; } }

		public string Filename { get { return m_sFilename; } }
		#endregion

		public CLang()
		{
			DumpFormMode = EDumpForm.dumpNull;
		}

		#region Init
		/// <summary>
		/// Loads the texts of sSection from the file. With bAppPathRelative a file name without a
		/// folder is taken from the application folder. On failure the texts loaded before stay.
		/// </summary>
		public bool Init(string sFilename, string sSection, bool bAppPathRelative)
		{
			try
			{
				if (string.IsNullOrEmpty(sFilename))
				{
					Globals.Log.Warning(dbgMODULENAME + ".Init", "no language file");
					return false;
				}
				string sFile = sFilename;
				if (bAppPathRelative && !Path.IsPathRooted(sFile))
					sFile = Path.Combine(Globals.AppPath, sFile);

				Dictionary<string, string> texts = ReadTexts(sFile, sSection);
				if (texts == null)
				{
					Globals.Log.Warning(dbgMODULENAME + ".Init", "no section [" + sSection + "] in " + sFile);
					return false;
				}

				m_texts = texts;
				m_setMissingLogged.Clear();
				m_sFilename = Path.GetFullPath(sFile);
				string sLangID;
				m_sLangID = texts.TryGetValue(KEY_LANG_ID, out sLangID) ? sLangID.Trim() : "";
				return true;
			}
			catch (Exception ex)
			{
				Globals.Log.Error(dbgMODULENAME + ".Init", ex, sFilename);
				return false;
			}
		}

		/// <summary>
		/// The language files in the folder, with the LANG_ID each one gives
		/// </summary>
		public static List<TLang> GetAvailableLangs(string sAppPath)
		{
			List<TLang> result = new List<TLang>();
			try
			{
				foreach (string sFile in Directory.GetFiles(sAppPath, LANG_FILE_MASK))
				{
					Dictionary<string, string> texts = ReadTexts(sFile, null);
					string sLangID;
					if (texts == null || !texts.TryGetValue(KEY_LANG_ID, out sLangID))
						continue;
					result.Add(new TLang { sLangID = sLangID.Trim(), sNameExt = Path.GetFileName(sFile) });
				}
			}
			catch (Exception ex)
			{
				Globals.Log.Error(dbgMODULENAME + ".GetAvailableLangs", ex, sAppPath);
			}
			return result;
		}

		/// <summary>
		/// The texts of one section, or of every section when sSection is null; null when the
		/// section is not in the file.
		/// </summary>
		private static Dictionary<string, string> ReadTexts(string sFile, string sSection)
		{
			Dictionary<string, string> texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			bool bFound = false;
			bool bInSection = false;
			foreach (string sRawLine in File.ReadAllLines(sFile, Encoding.UTF8))
			{
				string sLine = sRawLine.TrimStart();
				if (sLine.Length == 0 || sLine[0] == ';')
					continue;
				if (sLine[0] == '[')
				{
					int iEnd = sLine.IndexOf(']');
					string sName = sLine.Substring(1, (iEnd > 0 ? iEnd : sLine.Length) - 1).Trim();
					bInSection = sSection == null || string.Compare(sName, sSection, true) == 0;
					bFound |= bInSection;
					continue;
				}
				int iEq = sLine.IndexOf('=');
				if (!bInSection || iEq <= 0)
					continue;
				texts[sLine.Substring(0, iEq).Trim()] = sLine.Substring(iEq + 1).TrimEnd('\r').Replace("\\n", "\n");
			}
			return bFound ? texts : null;
		}
		#endregion

		#region Texts
		/// <summary>
		/// The text of the key; a key missing from the file gives the key itself (logged once).
		/// </summary>
		public string this[string sKey]
		{
			get
			{
				return GetText(sKey, null) ?? Missing(sKey);
			}
		}

		/// <summary>
		/// The text of a control of a form, e.g. ("FormWizard2", "panContent.pageProgress.lang.ProgressRemove")
		/// </summary>
		public string GetFormText(string sFormName, string sCtlPath)
		{
			return this[sFormName + "." + sCtlPath];
		}

		/// <summary>
		/// The text of the key from the file, else sDefault, else null; marked when DebugTexts is
		/// set. Used by CLangControl, which falls back on its own defaults.
		/// </summary>
		internal string GetText(string sKey, string sDefault)
		{
			string sText;
			if (sKey == null || !m_texts.TryGetValue(sKey, out sText))
				sText = sDefault;
			if (sText != null && DebugTexts)
				sText = "[" + sKey + "]" + sText;
			return sText;
		}

		internal string Missing(string sKey)
		{
			if (m_setMissingLogged.Add(sKey ?? ""))
				Globals.Log.Warning(dbgMODULENAME + ".this[]", "missing text \"" + sKey + "\" in " + m_sFilename);
			return sKey ?? "";
		}
		#endregion

		#region LocalizeForm
		/// <summary>
		/// Sets the Text of the form and of every named control that has a key in the file:
		/// "&lt;FormClass&gt;.Text", "&lt;FormClass&gt;.&lt;path&gt;.Text"; inside a UserControl the path
		/// starts again at "&lt;UserControlClass&gt;". Controls without a key keep their text.
		/// </summary>
		public void LocalizeForm(Form frm)
		{
			try
			{
				List<string> lstDump = DumpFormMode > EDumpForm.dumpOff ? new List<string>() : null;
				string sOwner = frm.GetType().Name;
				LocalizeControl(frm, sOwner, lstDump);
				LocalizeChildren(frm, sOwner, lstDump);
				if (lstDump != null)
					File.WriteAllLines(Path.Combine(Globals.LogFolder, sOwner + ".dump.lng"), lstDump.ToArray(), Encoding.UTF8);
			}
			catch (Exception ex)
			{
				Globals.Log.Error(dbgMODULENAME + ".LocalizeForm", ex);
			}
		}

		private void LocalizeChildren(Control parent, string sPath, List<string> lstDump)
		{
			foreach (Control ctl in parent.Controls)
			{
				if (ctl is CLangControl || string.IsNullOrEmpty(ctl.Name))
					continue;
				if (ctl is UserControl)
				{
					LocalizeChildren(ctl, ctl.GetType().Name, lstDump);
					continue;
				}
				string sCtlPath = sPath + "." + ctl.Name;
				LocalizeControl(ctl, sCtlPath, lstDump);
				LocalizeChildren(ctl, sCtlPath, lstDump);
			}
		}

		private void LocalizeControl(Control ctl, string sPath, List<string> lstDump)
		{
			string sKey = sPath + ".Text";
			string sText = GetText(sKey, null);
			if (sText != null)
				ctl.Text = sText;

			if (lstDump == null || (DumpFormMode == EDumpForm.dumpNotEmptyTexts && string.IsNullOrEmpty(ctl.Text)))
				return;
			lstDump.Add(sKey + "=" + (ctl.Text ?? "").Replace("\r", "").Replace("\n", "\\n"));
			if (DumpFormMode == EDumpForm.dumpAllProps)
			{
				lstDump.Add(sPath + ".Location=" + ctl.Location.X + "," + ctl.Location.Y);
				lstDump.Add(sPath + ".Size=" + ctl.Size.Width + "," + ctl.Size.Height);
				lstDump.Add(sPath + ".Font=" + ctl.Font.Name + "," + ctl.Font.Size);
			}
		}
		#endregion
	}
}
