/*
 * General converter that takes the enum type as a constructor argument, sharing the EnumStrings
 * resource manager.
 */
using System;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
    public class LocalizedEnumConverter : ResourceEnumConverter
    {
        public LocalizedEnumConverter(Type type)
            : base(type, EnumStrings.ResourceManager)
        {
        }
    }
}
