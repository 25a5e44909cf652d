using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
namespace JaldaRel.Licensing.Wrapper {
	/// <summary>
	/// Licensing wrapper for Lib4Team.dll.
	/// </summary>
	internal class CLib4Team : IDisposable {
		/// <summary>
		/// Decides whether Dispose frees the module. Only a module this class loaded itself is
		/// freed; a borrowed handle is only forgotten.
		/// </summary>
		private EUnloadMode m_nUnloadMode;
		private bool m_bInitialized;
		private IntPtr m_hModule = IntPtr.Zero;
		/// <summary>
		/// When set, GetRest returns this value instead of what the library reports. Dispose clears
		/// it back to null.
		/// </summary>
		public int? m_nRest = null;

		[DllImport("kernel32.dll", EntryPoint="LoadLibrary")]
		private static extern IntPtr LoadLibrary(string lpFileName);
		[DllImport("kernel32.dll", EntryPoint="FreeLibrary", SetLastError=true)]
		private static extern bool FreeLibrary(IntPtr hModule);
		/// <summary>
		/// These imports name the library file itself, so they bind to whichever Lib4Team.dll the
		/// loader resolves. The m_hModule argument is passed along as data and does not choose the
		/// copy that is called.
		/// </summary>
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamActivate(IntPtr hModule);
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamAddAboutMenu(IntPtr hModule, [MarshalAs(UnmanagedType.IDispatch)] object objExplorer);
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamCreateLog(IntPtr hModule, bool bErr, string strFileName, string strComponentName, string strComponentVer, eLogLevel eLogLevel);
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamGetX(IntPtr hModule, out byte value, byte idx);
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamInit(IntPtr hModule, eLicMode eLic, [MarshalAs(UnmanagedType.IDispatch)] object objOLAppDisp, int nTrialPeriod, Lib4TeamCallback.QuickStart lpQuickStartProc);
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamInitComplete(IntPtr hModule);
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamInitEx(IntPtr hModule, [In][Out] Lib4TeamInitParams pParams);
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamLogMsg(IntPtr hModule, string strText, int nErrNo, string strPoint, ELogType eType, eLogLevel eLevel);
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamLogMsgEx(IntPtr hModule, string strText, int nErrNo, string strPoint, ELogType eType, eLogLevel eLevel, int nIndex);
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamReportProblem(IntPtr hModule);
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamSetX(IntPtr hModule, byte value, byte idx);
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamShowAbout(IntPtr hModule);
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamShowContextHelp(IntPtr hModule, string strContextID);
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamShowTrialOver(IntPtr hModule);
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamShowWelcomeScreen(IntPtr hModule, bool bIgnoreDontShow, bool bEnableAboutButton);
		
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamShowLimits(IntPtr hModule, IntPtr hwndParent, string sCaption, string sBody);
		
		[DllImport("Lib4Team.dll")]
		private static extern int Lib4TeamSetLanguage(IntPtr hModule);

		#region Inner Structs

		/// <summary>
		/// Sequential layout of four ints, in this order, so that StructureToPtr writes a block the
		/// native side can read as position plus size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class TWelcomeScrSize {
			public int nX;
			public int nY;
			public int nCx;
			public int nCy;
		}

		#endregion

		private enum EUnloadMode {
			Detach,
			FreeLibrary
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="mod">Dynamic library module.</param>
		public CLib4Team(Module mod)
			: this(Marshal.GetHINSTANCE(mod)) {
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="hModule">Handle to a dynamic library.</param>
		public CLib4Team(IntPtr hModule) {
			m_hModule = hModule;
			m_nUnloadMode = EUnloadMode.Detach;
		}

		/// <summary>
		/// If LoadLibrary fails, the handle stays zero and the mode stays Detach. Valid is then
		/// false, and Init and InitEx return -100.
		/// </summary>
		public CLib4Team(string resourceFile) {
			m_hModule = LoadLibrary(resourceFile);
			// Only a handle this constructor obtained through LoadLibrary is marked for
			// FreeLibrary on dispose.
			m_nUnloadMode = (m_hModule != IntPtr.Zero) ? EUnloadMode.FreeLibrary : EUnloadMode.Detach ;
		}

		public void Attach(IntPtr hModule) {
			// Releases any current module first, so attaching over a loaded library does not leak
			// it.
			Detach();
			if (hModule != IntPtr.Zero) {
				m_hModule = hModule;
				// An attached handle counts as already initialised, so Init and InitEx return 0
				// without calling into the library.
				m_bInitialized = true;
				m_nUnloadMode = EUnloadMode.Detach;
			}
		}

		/// <summary>
		/// Detaches dll.
		/// </summary>
		public void Detach() {
			((IDisposable)this).Dispose();
		}
		#region IDisposable Members

		/// <summary>
		/// Can run more than once. After the first call the handle is zero, so FreeLibrary is never
		/// called twice on the same handle.
		/// </summary>
		void IDisposable.Dispose() {
			if (m_nUnloadMode == EUnloadMode.FreeLibrary && m_hModule != IntPtr.Zero) {
				FreeLibrary(m_hModule);
			}
			// All state is reset even in Detach mode, so the object reads as not Valid until
			// Attach or Init succeeds again.
			m_hModule = IntPtr.Zero;
			m_nUnloadMode = EUnloadMode.Detach;
			m_bInitialized = false;
			m_nRest = null;
		}
		#endregion

		/// <summary>
		/// 检查Lib4Team.dll是否初始化并可用。
		/// </summary>
		/// <value>true if the Lib4Team.dll is available and initialized; otherwise false.</value>
		public bool Valid {
			// Both a handle and a successful Init or InitEx (or Attach) are needed. A loaded but
			// uninitialised library is not Valid.
			get { return m_hModule != IntPtr.Zero && m_bInitialized; }
		}

		/// <summary>
		/// This method has no use anymore but you may improve the licensing system of your
		/// product by adding a command or menu item (enabled only when the Lib4TeamActivate()
		/// method finishes successfully) and calling this method when this command or menu item
		/// becomes enabled by the responsible licensing engine.
		/// </summary>
		/// <returns>Documented value.</returns>
		public int Activate() {
			return Lib4TeamActivate(m_hModule);
		}

		/// <summary>
		/// This method adds an item to Outlook’s menu to activate your Help | Outlook Extras.
		/// </summary>
		/// <param name="objExplorer">Pointer to the Outlook's new explorer window; you can get it from NewInspector event.</param>
		/// <returns>Documented value.</returns>
		public int AddAboutMenu(object objExplorer) {
			return Lib4TeamAddAboutMenu(m_hModule, objExplorer);
		}

		/// <summary>
		/// This method initializes Lib4Team's built-in log feature.
		/// </summary>
		/// <param name="bErr">For true, then it also creates a log, the content of which can be shown by the context menu item Error Log provided by this menu command (Help, Outlook Extras). Note that the <paramref name="bErr"/> parameter may be true and the others false while this is not true vice versa.</param>
		/// <param name="strFileName">The name of the log file (without full path name)</param>
		/// <param name="strComponentName">This is information. E.g the name of your product from whose point the log is created.</param>
		/// <param name="strComponentVer">This is information the version of your product from whose point the log is created.</param>
		/// <param name="eLogLevel">Minimum message severity (i.e. verbosity) to be logged from this point on. The logging of the messages with higher verbosity level will be turned off. Though, the logging can still be remotely controlled by the configuration utility even after eLogLevel has been set to NLOG_OFF. Note that the WERROR and FERROR messages will always be logged even if eLogLevel is set to NLOG_OFF.</param>
		/// <returns>Documented value.</returns>
		/// <remarks>
		/// Note that the <paramref name="bErr"/> parameter may be true and the others false while this is not true vice versa.
		/// </remarks>
		public int CreateLog(bool bErr, string strFileName, string strComponentName, string strComponentVer, eLogLevel eLogLevel) {
			return Lib4TeamCreateLog(m_hModule, bErr, strFileName, strComponentName, strComponentVer, eLogLevel);
		}

		/// <summary>
		/// Gets number of remainging days of trial period.
		/// </summary>
		/// <returns>Number of remainging days of trial period, or -1 if an error occured.</returns>
		public int GetRest() {
			// These are field indexes passed to GetX. Each check below compares both the call's
			// return code and the byte it reads against fixed expected values.
			byte REST_BEGIN = 0;
			byte REST_LICMODE_IND = 12;
			byte REST_LIC_IND = 14;
			byte REST_END = 88;

			int hr;
			byte val;

			// Check return values
			if (0 != (hr = GetX(out val, REST_BEGIN)) || 0 != val)
				return -1;
			else if (15 != (hr = GetX(out val, REST_LICMODE_IND)) || 3 != val)
				return -1;
			else if (11 != (hr = GetX(out val, REST_LIC_IND)) || 4 != val)
				return -1;
			else if (5 != (hr = GetX(out val, REST_END)) || 22 != val)
				return -1;
			// The result is the return code of the GetX call on field 20, not the byte it writes.
			// m_nRest, when set, overrides it.
			hr = GetX(out val, 20);
			if (m_nRest.HasValue)
				return m_nRest.Value;
			return hr;
		}			    

		/// <summary>
		/// See documentation for complete description.
		/// </summary>
		/// <param name="value">A value</param>
		/// <param name="idx">An index to information field (0-89).</param>
		private int GetX(out byte value, byte idx) {
			return Lib4TeamGetX(m_hModule, out value, idx);
		}

		/// <summary>
		/// 初始化
		/// </summary>
		public int Init(IntPtr hModule, [MarshalAs(UnmanagedType.U4)]eLicMode elicMode, object objOLAppDisp, int nTrialPeriod, Lib4TeamCallback.QuickStart lpQuickStartProc) {
			// -100 means no module handle. Once initialised, further calls return 0 and do not
			// call Lib4TeamInit a second time.
			if (m_hModule == IntPtr.Zero)
				return -100;
			else if (m_bInitialized)
				return 0;
			
			int hr = Lib4TeamInit(m_hModule, elicMode, objOLAppDisp, nTrialPeriod, lpQuickStartProc);
			// Only a zero result marks the wrapper initialised, so a failed Init can be retried.
			m_bInitialized = (hr == 0);
			return hr;
		}

		/// <summary>
		/// This method marks that the initialization of the product in which the Lib4Team is incorporated has 
		/// been complete and the main applications window can be shown now. The main purpose of this method is 
		/// to keep the welcome screen shown longer than the initialization of the whole ration has completed - 
		/// but only if the this method is called.
		/// </summary>
		/// <returns>Documented value</returns>
		public int InitComplete() {
			return Lib4TeamInitComplete(m_hModule);
		}

		/// <summary>
		/// This method is an extended variant of the Init method ; Init is obsolete from version 2.2.0.0; 
		/// note that currently it just calls this extended variant of the Init method with some default values. 
		/// For the documentation of the nWelcomeScrWidth and nWelcomeScrHeight parameters see the documentation 
		/// of the Init method; if one them is 0 then this method behaves as if Init() was called.
		/// </summary>
		public int InitEx([In][Out]Lib4TeamInitParams pParams) {
			// Zero width and height skip the welcome-size block, so pParams.pWelcomeScrSize is
			// left as the caller set it.
			return InitEx(pParams, 0, 0);
		}
		/// <summary>
		/// This method is an extended variant of the Init method ; Init is obsolete from version 2.2.0.0; 
		/// note that currently it just calls this extended variant of the Init method with some default values. 
		/// For the documentation of the nWelcomeScrWidth and nWelcomeScrHeight parameters see the documentation 
		/// of the Init method; if one them is 0 then this method behaves as if Init() was called.
		/// </summary>
		public int InitEx([In][Out]Lib4TeamInitParams pParams, int nWelcomeScrWidth, int nWelcomeScrHeight) {
			if (m_hModule == IntPtr.Zero)
				return -100;
			else if (m_bInitialized)
				return 0;
			IntPtr p = IntPtr.Zero;
			// Both sizes must be positive. Otherwise no size block is allocated and the library
			// gets the pointer already in pParams.
			if (nWelcomeScrWidth > 0 && nWelcomeScrHeight > 0) {
				TWelcomeScrSize size = new TWelcomeScrSize();
				Rectangle rect = Screen.PrimaryScreen.WorkingArea;
				// Centres the window in the primary screen's working area. For example, a 1920 by
				// 1040 area and a 600 by 400 window give nX = 660 and nY = 320. If the window is
				// larger than the area, the offset goes negative.
				size.nX = rect.Left + ((rect.Width-nWelcomeScrWidth)/2);
				size.nY = rect.Top + ((rect.Height-nWelcomeScrHeight)/2);
				size.nCx = nWelcomeScrWidth;
				size.nCy = nWelcomeScrHeight;
				// Unmanaged memory, so the native call receives a fixed address that the garbage
				// collector will not move.
				p = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(TWelcomeScrSize)));
				System.Runtime.InteropServices.Marshal.StructureToPtr(size, p, false);
				pParams.pWelcomeScrSize = p;
			}
			// The size block must stay allocated until this call returns, and it is freed right
			// after. The library must not keep the pointer beyond the call.
			int hr = Lib4TeamInitEx(m_hModule, pParams);
			m_bInitialized = (hr == 0);
			if (p != IntPtr.Zero) {
				System.Runtime.InteropServices.Marshal.FreeHGlobal(p);
				// Clears the field so pParams does not carry a pointer to freed memory into a
				// later call.
				pParams.pWelcomeScrSize = IntPtr.Zero;
			}
			return hr;
		}

		public int CalcWelcomeDlgWidth(int nHtmlWidth)
		{
			Size border = SystemInformation.FixedFrameBorderSize;
			// Adds the frame border on both sides plus fixed padding of 8 and 10 pixels. With a
			// 3-pixel border, an HTML width of 500 gives 3+8+500+10+3 = 524.
			return border.Width + 8 + nHtmlWidth + 10 + SystemInformation.FixedFrameBorderSize.Width;
		}
		public int CalcWelcomeDlgHeight(int nHtmlHeight)
		{
			Size border = SystemInformation.FixedFrameBorderSize;
			// Adds both borders, the caption bar, 8 pixels above the content and 80 below it. With
			// a 3-pixel border and a 23-pixel caption, an HTML height of 300 gives 3+23+8+300+80+3
			// = 417.
			return border.Height + SystemInformation.CaptionHeight + 8 + nHtmlHeight + 80 + SystemInformation.FixedFrameBorderSize.Height;
		}
		/// <summary>
		/// This is a short alternative of the InitEx(pParams) method.
		/// </summary>
		/// <param name="outlookApplication">For the description of this parameter see the Lib4TeamInitParams.pOutlookApplication property of the TLib4TeamInitParams structure.</param>
		/// <param name="dCustActParams">For the description of these parameters see the Lib4TeamInitParams.pfuncCustActParams property of the TLib4TeamInitParams structure.</param>
		/// <returns>Documented value.</returns>
		public int InitEx(object outlookApplication, Lib4TeamCallback.CustActParams dCustActParams) {
			// -101 means no application object. This check comes before the initialised check, so
			// null returns -101 even after a successful init.
			if (outlookApplication == null) 
				return -101;
			else if (m_bInitialized)
				return 0;
			Lib4TeamInitParams info = new Lib4TeamInitParams(outlookApplication);
			info.pfuncCustActParams = dCustActParams;

			// Passes 0 by 0 for the welcome size, so no size block is built.
			return InitEx(info);
		}

		/// <summary>
		/// This method writes a logfile record.
		/// </summary>
		/// <param name="strText">The nested piece of text to be stored in the logfile.</param>
		/// <param name="nErrNo">This is information. E.g the identification file of the error message.</param>
		/// <param name="strPoint">This is information the exact point in your code where the log has been created</param>
		/// <param name="eType">Severity of the error</param>
		/// <param name="eLevel">Minimum verbosity of the error messages to be logged.</param>
		/// <returns>Documented value</returns>
		public int LogMsg(string strText, int nErrNo, string strPoint, ELogType eType, eLogLevel eLevel) {
			return Lib4TeamLogMsg(m_hModule, strText, nErrNo, strPoint, eType, eLevel);
		}

		/// <summary>
		/// This method writes a logfile record to the specified logfile.
		/// </summary>
		/// <param name="strText">The nested piece of text to be stored in the logfile.</param>
		/// <param name="nErrNo">This is information. E.g the identification file of the error message.</param>
		/// <param name="strPoint">This is information the exact point in your code where the log has been created</param>
		/// <param name="eType">Severity of the error</param>
		/// <param name="eLevel">Minimum verbosity of the error messages to be logged.</param>
		/// <param name="nIndex">1-16; the index of the log (the one specified in the TLib4TeamInitParams.nLogIndex2Follow parameter) this message should be logged to.</param>
		/// <returns>Documented value</returns>
		public int LogMsgEx(string strText, int nErrNo, string strPoint, ELogType eType, eLogLevel eLevel, int nIndex) {
			return Lib4TeamLogMsgEx(m_hModule, strText, nErrNo, strPoint, eType, eLevel, nIndex);
		}

		/// <summary>
		/// This method displays a dialog window where the user can directly send you a bug report, a quiry 
		/// or a comment about your product.
		/// </summary>
		/// <returns>Documented value</returns>
		public int ReportProblem() {
			return Lib4TeamReportProblem(m_hModule);
		}

		/// <summary>
		/// See documentation for complete description.
		/// </summary>
		/// <param name="value">A value</param>
		/// <param name="idx">An index to information field (0-89).</param>
		private int SetX(byte value, byte idx) {
			return Lib4TeamSetX(m_hModule, value, idx);
		}

		/// <summary>
		/// This method displays help about your product.
		/// </summary>
		/// <returns>Documented value</returns>
		public int ShowAbout() {
			return Lib4TeamShowAbout(m_hModule);
		}

		/// <summary>
		/// This method displays a context sensitive help in the product's own window. Use it in your OnHelp() 
		/// event like this:
		/// </summary>
		/// <param name="strContextID">A context ID of a help page. The same as IDH_... macro in your product.</param>
		/// <returns>Documented value.</returns>
		public int ShowContextHelp(string strContextID) {
			return Lib4TeamShowContextHelp(m_hModule, strContextID);
		}

		/// <summary>
		/// This method can be called for full functional eLicModeDemoTrial enabled only (e.g. after setting 7th bit of field 2 of the customization infromation data to 1; use SetX() method) version of the product to display the notification message 'Your evaluation period has expired' Use it at your own discretion.
		/// </summary>
		/// <returns>Documented value .</returns>
		public int ShowTrialOver() {
			return Lib4TeamShowTrialOver(m_hModule);
		}

		/// <summary>
		/// This method displays a special welcome screen when the licMode returns eLicModeDemoTrial 
		/// (Demo/Trial license mode). This will let the user start using your product for the trial period 
		/// just by clicking the OK button.
		/// </summary>
		/// <returns>Documented value.</returns>
		public int ShowWelcomeScreen() {
			return ShowWelcomeScreen(false, true);
		}

		/// <summary>
		/// This method displays a special welcome screen when the licMode returns eLicModeDemoTrial (Demo/Trial license mode). 
		/// This will let the user start using your product for the trial period just by clicking the OK button.
		/// </summary>
		/// <param name="bIgnoreDontShow">For true, "Don't show this dialog" is still shown, but will not be taken into account</param>
		/// <param name="bEnableAboutButton">Control the About button state</param>
		/// <returns>Documented value.</returns>
		public int ShowWelcomeScreen(bool bIgnoreDontShow, bool bEnableAboutButton) {
			return Lib4TeamShowWelcomeScreen(m_hModule, bIgnoreDontShow, bEnableAboutButton);
		}

		/// <summary>
		/// This method displays a notification about trial version limits. Note that when Ok button is pressed this method will not only hide the dialog box but enable menu (if you passed it as a pParams->pMenu3DBitmaps->lpMenu3DBitmaps value) and activate the rest of your product. If this dialog is displayed when the product is initialized the method must be called from your OnBegin/Connection_OnConnection() method.
		/// </summary>
		/// <returns>Documented value</returns>
		public int ShowLimits() {
			// Passes no parent window and empty caption and body strings.
			return Lib4TeamShowLimits(m_hModule, IntPtr.Zero, String.Empty, String.Empty);
		}

		/// <summary>
		/// 此方法显示有关试用版限制的通知。请注意，当按下“确定”按钮时，此方法不仅会隐藏对话框，还会启用菜单（如果将其作为 pParams->pMenu3DBitmaps->lpMenu3DBitmaps 值传递）并激活产品的其余部分。如果在产品初始化时显示此对话框，则必须从 OnBegin/Connection_OnConnection() 方法调用该方法。
		/// </summary>
		public int ShowLimits(IntPtr hwndParent, string sCaption, string sBody)
		{
			return Lib4TeamShowLimits(m_hModule, hwndParent, sCaption, sBody);
		}

		public int SetLanguage()
		{
			int nRetCode = Lib4TeamSetLanguage(m_hModule);
			return nRetCode;
		}
	}
}
