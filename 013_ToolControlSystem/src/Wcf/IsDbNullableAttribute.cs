using System;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Marks string properties stored as NULL when blank.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IsDbNullableAttribute : Attribute
    {
    }
}
