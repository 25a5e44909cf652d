using System;
using System.Runtime.InteropServices;
namespace JaldaRel.Licensing.Wrapper {
	/// <summary>
	/// Licence mode handed to Lib4TeamInit.
	/// </summary>
	public enum eLicMode {
		Trial,
		Full
	}

	/// <summary>
	/// Level of a message written to the licensing library's log.
	/// </summary>
	public enum eLogLevel {
		None,
		Min,
		Average,
		Full
	}

	/// <summary>
	/// Kind of a message written to the licensing library's log.
	/// </summary>
	public enum ELogType {
		Info,
		Warning,
		Error
	}

	/// <summary>
	/// Callbacks the licensing library calls back into.
	/// </summary>
	public class Lib4TeamCallback {
		public delegate void QuickStart();
		public delegate int CustActParams(IntPtr hModule);
	}

	/// <summary>
	/// Parameters of Lib4TeamInitEx, passed to the library as one block.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class Lib4TeamInitParams {
		[MarshalAs(UnmanagedType.IDispatch)]
		public object pOutlookApplication;
		public Lib4TeamCallback.CustActParams pfuncCustActParams;
		public IntPtr pWelcomeScrSize;

		public Lib4TeamInitParams(object outlookApplication) {
			pOutlookApplication = outlookApplication;
		}
	}
}
