using System;
using Redemption;

namespace JaldaRel
{
    /// <summary>
    /// Creates the Redemption objects the component works with. Every RDOSession comes from here,
    /// so the place the library is taken from is decided in one spot; here it is the Redemption
    /// stand-in the component is built against (README, "Stand-ins").
    /// </summary>
    public static class RedemptionLoader
    {
        /// <summary>
        /// A new session that is not logged on yet; the caller calls Logon, or only reads
        /// Profiles.
        /// </summary>
        public static RDOSession new_RDOSession()
        {
            return new RDOSession();
        }
    }
}
