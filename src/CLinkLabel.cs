using System.Windows.Forms;

namespace DuplicateRemover
{
	//CLinkLabel
	// WinForms LinkLabel, wrapper, that for 150%/200% font, shows using the scaled hand cursor instead of default one.
	internal class CLinkLabel : LinkLabel
	{
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (WinApi.PrimaryDPIScaleFactor.Width > 1f ||
				WinApi.PrimaryDPIScaleFactor.Height > 1f)
			{
				// Only the stock hand cursor is replaced, so any other override set by the base
				// class stays as it is.
				if (base.OverrideCursor == Cursors.Hand)
				{
					base.OverrideCursor = WinApi.CursorHand;
				}
			}
		}
	}
}
