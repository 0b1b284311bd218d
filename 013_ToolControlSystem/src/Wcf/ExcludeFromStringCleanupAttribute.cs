using System;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Marks string properties that CleanUpStringProperties leaves as they are.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ExcludeFromStringCleanupAttribute : Attribute
    {
    }
}
