/*
 * Pairs one profile with a list of profile grantings, and builds a multi-line log by calling
 * LogInfo on the profile first and then on each list entry in order.
 */
using ToolControlSystem.Interfaces;
using System.Collections.Generic;
using System.Text;

namespace ToolControlSystem.Wcf
{
    public class WcfProfileWithGrantables : ILoggable
    {
        public WcfProfile Profile { get; set; }
        public List<WcfProfileGranting> GrantableProfiles { get; set; }

        public string LogInfo()
        {
            var info = new StringBuilder();
            info.AppendLine("Profile = " + Profile.LogInfo() + "; ");
            info.AppendLine("GrantableProfiles = ");
            // Each granting gets its own line; a null Profile or GrantableProfiles makes this
            // method throw.
            GrantableProfiles.ForEach((gp) => { info.AppendLine(gp.LogInfo()); });

            return info.ToString();
        }
    }
}
