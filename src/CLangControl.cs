using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DuplicateRemover
{
	/// <summary>
	/// A hidden control holding a form's or page's own texts (messages, captions made at run
	/// time). Its defaults come from the resx as "key=text" strings; the language file overrides
	/// each one with the key "&lt;Owner&gt;.&lt;path to this control&gt;.&lt;key&gt;", the owner
	/// being the class name of the nearest Form or UserControl, e.g.
	/// "CtlWizardPageProgress.lang.ProgressTV" or "FormEditJunks.panContent.lang.ttUndo".
	/// </summary>
	internal class CLangControl : Control
	{
		private const string dbgMODULENAME = "CLangControl";

		private List<string> m_lstUnparsedTexts = new List<string>();
		private Dictionary<string, string> m_defaults = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public CLangControl()
		{
			Visible = false;
		}

		/// <summary>
		/// Where the texts are drawn at design time; kept for the designer code.
		/// </summary>
		public Point TextOffset { get; set; }

		/// <summary>
		/// The default texts, "key=text" each ("\n" in a text is a line break)
		/// </summary>
		public List<string> UnparsedTexts
		{
			get { return m_lstUnparsedTexts; }
			set
			{
				m_lstUnparsedTexts = value ?? new List<string>();
				m_defaults.Clear();
				foreach (string sLine in m_lstUnparsedTexts)
				{
					int iEq = (sLine == null ? -1 : sLine.IndexOf('='));
					if (iEq > 0)
						m_defaults[sLine.Substring(0, iEq).Trim()] = sLine.Substring(iEq + 1).Replace("\\n", "\n");
				}
			}
		}

		/// <summary>
		/// The text of the key: from the language file, else the default; a key known to neither
		/// gives the key itself (logged).
		/// </summary>
		public string this[string sKey]
		{
			get
			{
				string sDefault;
				m_defaults.TryGetValue(sKey, out sDefault);
				if (Globals.Lang == null)
					return sDefault ?? sKey;
				string sFullKey = GetOwnerPath() + "." + sKey;
				return Globals.Lang.GetText(sFullKey, sDefault) ?? Globals.Lang.Missing(sFullKey);
			}
		}

		/// <summary>
		/// "&lt;Owner class&gt;.&lt;names from the owner down to this control&gt;"
		/// </summary>
		private string GetOwnerPath()
		{
			string sPath = Name;
			Control ctl = Parent;
			while (ctl != null && !(ctl is Form) && !(ctl is UserControl))
			{
				sPath = ctl.Name + "." + sPath;
				ctl = ctl.Parent;
			}
			return (ctl != null ? ctl.GetType().Name + "." : "") + sPath;
		}
	}
}
