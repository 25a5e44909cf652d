using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DuplicateRemover
{
	/// <summary>
	/// Window helpers, done with Windows Forms (no Win32 calls): a handle is looked up with
	/// Control.FromHandle; a handle that is no control of this process counts as no window.
	/// </summary>
	internal static class WinApi
	{
		const string dbgMODULENAME = "WinApi";

		public const int WM_KEYDOWN = 0x0100;

		/// <summary>
		/// Non-client parts a themed window may leave out (uxtheme WTNCA_* values).
		/// </summary>
		[Flags]
		public enum WindowThemeNonClientAttributes
		{
			NoDrawCaption = 0x1,
			NoDrawIcon = 0x2,
		}

		#region Windows
		/// <summary>
		/// The active form of this process, or null. With bVisibleOnly a hidden form gives null.
		/// </summary>
		public static IWin32Window GetActiveWin32Window(bool bVisibleOnly)
		{
			Form oForm = Form.ActiveForm;
			if (oForm != null && bVisibleOnly && !oForm.Visible) oForm = null;
			return oForm;
		}

		public static IntPtr GetActiveWindow()
		{
			Form oForm = Form.ActiveForm;
			return oForm != null ? oForm.Handle : IntPtr.Zero;
		}

		public static void SetActiveWindow(IntPtr hWnd)
		{
			Control oControl = Control.FromHandle(hWnd);
			Form oForm = oControl != null ? oControl.FindForm() : null;
			if (oForm != null) oForm.Activate();
		}

		public static bool IsWindow(IntPtr hWnd)
		{
			Control oControl = Control.FromHandle(hWnd);
			return oControl != null && !oControl.IsDisposed;
		}

		public static bool IsWindowVisible(IntPtr hWnd)
		{
			Control oControl = Control.FromHandle(hWnd);
			return oControl != null && oControl.Visible;
		}

		/// <summary>
		/// Moves the window so that its centre is the centre of rcParent (screen coordinates).
		/// </summary>
		public static void CenterOn(IntPtr hWnd, Rectangle rcParent)
		{
			Control oControl = Control.FromHandle(hWnd);
			if (oControl == null) return;
			oControl.Location = new Point(rcParent.Left + (rcParent.Width - oControl.Width) / 2,
				rcParent.Top + (rcParent.Height - oControl.Height) / 2);
		}

		/// <summary>
		/// Gives the window the size szForm (an empty size keeps its size) and centres it on its
		/// owner form, or on the working area of its screen when it has no owner.
		/// </summary>
		public static void CenterOnOwner(IntPtr hWnd, Size szForm)
		{
			Control oControl = Control.FromHandle(hWnd);
			if (oControl == null) return;
			if (!szForm.IsEmpty) oControl.Size = szForm;
			Form oForm = oControl as Form;
			Rectangle rc = (oForm != null && oForm.Owner != null) ? oForm.Owner.Bounds : Screen.FromControl(oControl).WorkingArea;
			CenterOn(hWnd, rc);
		}

		/// <summary>
		/// The look of a native window's title bar: there is no native window here, so nothing.
		/// </summary>
		public static void SetWindowThemeAttribute(IntPtr hWnd, WindowThemeNonClientAttributes eAttributes, bool bSet)
		{
		}

		/// <summary>
		/// A native window's icon: there is no native window here, so nothing.
		/// </summary>
		public static void SetWindowIcon(IntPtr hWnd, IntPtr hIcon, bool bBig)
		{
		}

		/// <summary>
		/// Queues the message for the control's message loop: it reaches the control's WndProc
		/// after the messages already queued. False when the handle is no control.
		/// </summary>
		public static bool PostMessage(IntPtr hWnd, int nMsg, IntPtr wParam, IntPtr lParam)
		{
			Control oControl = Control.FromHandle(hWnd);
			if (oControl == null) return false;
			oControl.BeginInvoke((MethodInvoker)delegate
			{
				try
				{
					if (oControl.IsDisposed || !oControl.IsHandleCreated) return;
					s_miWndProc.Invoke(oControl, new object[] { Message.Create(oControl.Handle, nMsg, wParam, lParam) });
				}
				catch (Exception exc)
				{
					Globals.Log.Error(dbgMODULENAME + ".PostMessage", exc, nMsg.ToString());
				}
			});
			return true;
		}

		static readonly MethodInfo s_miWndProc = typeof(Control).GetMethod("WndProc",
			BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Message).MakeByRefType() }, null);
		#endregion

		#region Cursor
		public static Cursor CursorHand
		{
			get { return Cursors.Hand; }
		}

		public static Point GetCursorPos()
		{
			return Cursor.Position;
		}
		#endregion

		#region DPI
		/// <summary>
		/// The primary screen's DPI (x, y), read once from a screen Graphics; 96 if that fails.
		/// </summary>
		public static SizeF PrimaryDPI
		{
			get
			{
				if (!s_szPrimaryDPI.HasValue)
				{
					SizeF sz = new SizeF(96f, 96f);
					try
					{
						using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
						{
							sz = new SizeF(g.DpiX, g.DpiY);
						}
					}
					catch (Exception exc)
					{
						Globals.Log.Error(dbgMODULENAME + ".PrimaryDPI", exc);
					}
					s_szPrimaryDPI = sz;
				}
				return s_szPrimaryDPI.Value;
			}
		}

		/// <summary>
		/// PrimaryDPI / 96: 1 at 100%, 1.5 at 150%.
		/// </summary>
		public static SizeF PrimaryDPIScaleFactor
		{
			get
			{
				SizeF sz = PrimaryDPI;
				return new SizeF(sz.Width / 96f, sz.Height / 96f);
			}
		}

		public static Size Scale(Size size)
		{
			SizeF f = PrimaryDPIScaleFactor;
			return new Size((int)Math.Round(size.Width * f.Width), (int)Math.Round(size.Height * f.Height));
		}

		public static Padding Scale(Padding pad)
		{
			SizeF f = PrimaryDPIScaleFactor;
			return new Padding((int)Math.Round(pad.Left * f.Width), (int)Math.Round(pad.Top * f.Height),
				(int)Math.Round(pad.Right * f.Width), (int)Math.Round(pad.Bottom * f.Height));
		}

		static SizeF? s_szPrimaryDPI = null;
		#endregion
	}
}
