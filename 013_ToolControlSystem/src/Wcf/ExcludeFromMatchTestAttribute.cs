using System;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Marks properties left out when two items are compared for a match.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ExcludeFromMatchTestAttribute : Attribute
    {
    }
}
