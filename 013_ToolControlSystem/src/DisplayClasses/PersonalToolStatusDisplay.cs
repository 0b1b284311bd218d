using ToolControlSystem.Wcf;

namespace ToolControlSystem.DisplayClasses
{
    /// <summary>
    /// Designed to show a particular status for a particular tool
    /// </summary>
    public class PersonalToolStatusDisplay : IToolStatusDisplay
    {
        /// <summary>
        /// Holds one status type to be shown for one tool.
        /// </summary>
        public PersonalToolStatusDisplay(WcfStatusType statusType)
        {
            StatusType = statusType;
        }

        public WcfStatusType StatusType { get; }
    }
}
