/*
 * Authentication modes numbered 0 to 2 by declaration order, with a localized converter.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum AuthenticationMode
    {
        SelfContained,
        DomainBased,
        CurrentWindowsUser,
    }
}
