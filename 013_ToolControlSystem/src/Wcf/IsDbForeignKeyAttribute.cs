using System;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Marks properties holding the id of a row in another table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IsDbForeignKeyAttribute : Attribute
    {
    }
}
