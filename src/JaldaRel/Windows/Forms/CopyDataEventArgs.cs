using System;
using System.Linq;
using System.Windows.Forms;

namespace JaldaRel.Windows.Forms
{
    /// <summary>
    /// Carries one command received from another window: sender handle, command, its split
    /// arguments and the raw command line.
    /// </summary>
    class CopyDataEventArgs : EventArgs
    {
        /// <summary>
        /// handle of the window that sent the data.
        /// </summary>
        public readonly IntPtr hwndFrom;
        /// <summary>
        /// Commandline, that came from sender
        /// </summary>
        public readonly string CmdAndArgs;
        /// <summary>
        /// Command that came from sender.
        /// </summary>
        public readonly string Cmd;
        /// <summary>
        /// Arguments count
        /// </summary>
        public readonly int cArgs;
        /// <summary>
        /// Arguments array
        /// </summary>
        public readonly string[] arArgs;
        /// <summary>
        /// Application can return value to a sender
        /// </summary>
        public IntPtr Result;

        public CopyDataEventArgs(IntPtr hwndFrom, string sCmd, string[] arArgs, string sCmdAndArgs)
        {
            this.hwndFrom = hwndFrom;
            this.CmdAndArgs = sCmdAndArgs;
            this.Cmd = sCmd;
            this.cArgs = (arArgs == null ? 0 : arArgs.GetLength(0)); ;
            this.arArgs = arArgs;
            // Defaults to -1 so the sender gets that value unless a handler sets Result.
            this.Result = new IntPtr(-1);
        }

        /// <summary>
        /// Out-of-range indexes give the default instead of throwing.
        /// </summary>
        public string SafeArgs(int iArg, string sDefault = null)
        {
            if (iArg < 0 || iArg >= cArgs)
                return sDefault;
            return arArgs[iArg];
        }
        public int SafeArgs_GetInt(int iArg, int nDefault = 0)
        {
            int n;
            if (iArg < 0 || iArg >= cArgs || !Int32.TryParse(arArgs[iArg], out n))
                return nDefault;
            return n;
        }
        /// <summary>Gets a boolean value of the specified index</summary>
        /// <param name="iArg">Index</param>
        /// <returns>true/false in string in any case, or !=0 in integer case</returns>
        /// <remarks><b><i>Some shit derived from SafeArgs_GetInt</i></b></remarks>
        public bool SafeArgs_GetBool(int iArg, bool bDefault = false)
        {
            bool bRes = bDefault;
            if (iArg >= 0 && iArg < cArgs)
            {   
                var sArg = arArgs[iArg];
                // "true" and "false" match in any case; other text is tried as an integer, any
                // nonzero value meaning true, and unparsable text gives the default.
                if (String.Compare(sArg, "true", true) == 0) bRes = true;
                else if (String.Compare(sArg, "false", true) == 0) bRes = false;
                else
                {
                    int n;
                    if (int.TryParse(sArg, out n))
                    {
                        bRes = (n == 0 ? false : true); //<-- AND RETURN
                    }
                    else
                    {
                        bRes = bDefault;
                    }
                }
            }
            return bRes;
        }
        }
}
