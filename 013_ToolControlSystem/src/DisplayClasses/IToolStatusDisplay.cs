/*
 * Display objects expose their WCF status type through this read-only property.
 */
using ToolControlSystem.Wcf;

namespace ToolControlSystem.DisplayClasses
{
    public interface IToolStatusDisplay
    {
        WcfStatusType StatusType { get; }
    }
}
