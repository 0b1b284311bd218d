using System;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// The purpose of this custom attribute is to let use any keys for an enum which value should not be localized
    /// without switching off entire resource locale config
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class NotLocalized : Attribute 
    {
    }
}
