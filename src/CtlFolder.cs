using System;
using System.Drawing;
using System.Windows.Forms;
using Redemption;

namespace DuplicateRemover
{
	/// <summary>
	/// Shows a folder: the icon of its item type and its path in FolderFont, the path shortened
	/// with an ellipsis when it does not fit.
	/// </summary>
	internal class CtlFolder : UserControl
	{
		private const string dbgMODULENAME = "CtlFolder";

		private string m_sFolderPath = "";
		private int m_nItemType = -1;
		private Font m_fontFolder;

		public CtlFolder()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		/// <summary>The font of the path; the control's Font when not set</summary>
		public Font FolderFont
		{
			get { return m_fontFolder ?? Font; }
			set { m_fontFolder = value; Invalidate(); }
		}

		public string FolderPath
		{
			get { return m_sFolderPath; }
			set { m_sFolderPath = value ?? ""; Invalidate(); }
		}

		/// <summary>The folder's rdoItemType, -1 for none (no icon)</summary>
		public int ItemType
		{
			get { return m_nItemType; }
			set { m_nItemType = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			try
			{
				int x = 0;
				int cyIcon = Math.Min(48, ClientSize.Height);
				Icon icon = m_nItemType < 0 || DesignMode ? null : Globals.ItemIcon48x48((rdoItemType)m_nItemType);
				if (icon != null)
				{
					e.Graphics.DrawIcon(icon, new Rectangle(0, (ClientSize.Height - cyIcon) / 2, cyIcon, cyIcon));
					x = cyIcon + cyIcon / 4;
				}
				TextRenderer.DrawText(e.Graphics, m_sFolderPath, FolderFont, new Rectangle(x, 0, Math.Max(0, ClientSize.Width - x), ClientSize.Height), ForeColor,
					TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.PathEllipsis | TextFormatFlags.NoPrefix);
			}
			catch (Exception exc)
			{
				Globals.Log.Error(dbgMODULENAME + ".OnPaint", exc);
			}
		}
	}
}
