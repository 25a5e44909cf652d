using System;
using System.Drawing;
using System.Windows.Forms;

namespace DuplicateRemover
{
	/// <summary>
	/// The "back up with Folder Backup" check box shown under a list of items to be changed.
	/// </summary>
	internal class CheckBoxFB : UserControl
	{
		private CheckBox chk;

		public CheckBoxFB()
		{
			chk = new CheckBox();
			chk.Name = "chk";
			chk.Dock = DockStyle.Fill;
			chk.Text = "Back up the folder with Folder Backup first";
			Controls.Add(chk);
		}

		public bool Checked
		{
			get { return chk.Checked; }
			set { chk.Checked = value; }
		}
	}
}
