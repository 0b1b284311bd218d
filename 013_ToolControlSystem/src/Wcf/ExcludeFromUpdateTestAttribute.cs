using System;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Marks properties the update tests leave out when comparing an update with the stored item.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ExcludeFromUpdateTestAttribute : Attribute
    {
    }
}
