/*
 * Static helpers that open modal dialogs owned by the window returned by
 * WinApi.GetActiveWin32Window(true), with each dialog's result returned to the caller or turned
 * into a bool. They hold no state of their own and read only Globals.
 */
using System.Windows.Forms;
using Redemption;
using System.Security;
using System.Runtime;
using DuplicateRemover;


namespace DuplicateRemover
{
    class CForms
    {
        const string dbgMODULENAME = "CForms";

        //use this for debug manual merge
        public static void ShowDebugMerge()
        {
            IWin32Window oWin = WinApi.GetActiveWin32Window(true);
            
            FormDebugManualMerge frm = new FormDebugManualMerge();
            frm.ShowDialog(oWin);
        }


        /// <summary>
        /// The limits message is shown when bForce is set or GetRest(false) is nonzero.
        /// GetRest(false) is then queried again, so the result reflects its value after ShowLimits
        /// returns, not the value used for the first check.
        /// </summary>
        public static bool ShowBuyFullVersion(bool bForce = false)
        {
            if (bForce || Globals.Lib.GetRest(false) != 0)
            {
                Globals.Lib.ShowLimits(Globals.Lang["LID_FREE_LIMITS_CAPTION"], Globals.Lang["LID_FREE_LIMITS_BODY"]);
            }
            return Globals.Lib.GetRest(false) == 0;
        }

        /// <summary>
        /// When not forced and the ShowDeleteJunkWarning option is off, this returns
        /// DialogResult.Yes without creating the form, so callers get the same answer as if the
        /// user had confirmed.
        /// </summary>
        public static DialogResult ShowDeleteJunkWarning(bool bForce)
        {
            if (false == bForce && false == Globals.Options.ShowDeleteJunkWarning)
                return DialogResult.Yes;

            IWin32Window oWin = WinApi.GetActiveWin32Window(true);

            FormDeleteJunkWarning frm = new FormDeleteJunkWarning();
            return frm.ShowDialog(oWin);
        }

    }
}
