using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace JaldaRel.Licensing.Wrapper {
	/// <summary>
	/// Licensing wrapper for CLib4Team.
	/// </summary>
	internal class CLib4TeamExWrp : CLib4Team {
		[DllImport("user32.dll")]
		private static extern IntPtr GetActiveWindow();	

		/// <summary>
		/// Override for GetRest. It is only applied while the base check returns 0.
		/// </summary>
		private int? m_pnDbgRest = null;
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="hModule">Handle to a dynamic library.</param>
		public CLib4TeamExWrp (IntPtr hModule) : base(hModule){
		}

		/// <summary>
		/// Gets number of remainging days of trial period, or the value set by SetRest() when there is one.
		/// </summary>
		/// <param name="bRealRest">true to ignore the value set by SetRest()</param>
		/// <returns>Number of remainging days of trial period, or -1 if an error occured.</returns>
		public int GetRest(bool bRealRest = false) {
			// The override applies only when the base result is 0 and bRealRest is false. Any
			// other result, including -1, is returned unchanged.
			int hr=base.GetRest();
			if (hr == 0 && m_pnDbgRest.HasValue && bRealRest == false)
				return m_pnDbgRest.Value;
			else 
				return hr;
		}
		internal bool SetRest(int? pnRest){
			// The override is accepted only while the base GetRest returns 0. Otherwise it is
			// cleared and false is returned. Passing null removes it.
			int hr = base.GetRest();
			if (hr != 0){
				m_pnDbgRest = null;
				return false;
			}
			else{
				m_pnDbgRest = pnRest;
				return true;
			}
		}
		public int CompressLogs(ref string sOutFilename, bool bSkipMainLogs = true) {
			return -1;
		}

		public int ShowLimits(string strLimitsCaption="", 
										string strLimitsBody="") {
			// Uses the calling thread's active window as parent. If that thread has none, the
			// handle is zero.
			return ShowLimits(GetActiveWindow(), strLimitsCaption, strLimitsBody);
		}
	}
}
