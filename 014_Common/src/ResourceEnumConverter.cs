using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Common
{
    /// <summary>
    /// Shows enum values as the text of resource "{EnumType}_{Value}" in the current culture, and
    /// reads such texts back. Values without a resource show their name. Flags values are shown
    /// as their set flags joined by ", ".
    /// </summary>
    public class ResourceEnumConverter : EnumConverter
    {
        private readonly ResourceManager mResourceManager;
        private readonly bool mIsFlags;

        public ResourceEnumConverter(Type type, ResourceManager resourceManager) : base(type)
        {
            mResourceManager = resourceManager;
            mIsFlags = type.IsDefined(typeof(FlagsAttribute), false);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && EnumType.IsInstanceOfType(value))
            {
                return mIsFlags ? GetFlagsText(value, culture) : GetValueText(value, culture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                if (mIsFlags)
                {
                    ulong result = 0;
                    foreach (var part in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        result |= Convert.ToUInt64(FindValue(part.Trim(), culture) ?? base.ConvertFrom(context, culture, part.Trim()));
                    }
                    return Enum.ToObject(EnumType, result);
                }
                return FindValue(text, culture) ?? base.ConvertFrom(context, culture, value);
            }
            return base.ConvertFrom(context, culture, value);
        }

        private string GetValueText(object value, CultureInfo culture)
        {
            string name = Enum.GetName(EnumType, value);
            if (name == null)
            {
                return value.ToString();
            }
            return mResourceManager.GetString(EnumType.Name + "_" + name, culture) ?? name;
        }

        private string GetFlagsText(object value, CultureInfo culture)
        {
            ulong bits = Convert.ToUInt64(value);
            if (bits == 0 || Enum.IsDefined(EnumType, value))
            {
                return GetValueText(value, culture);
            }

            var texts = new List<string>();
            foreach (var flag in Enum.GetValues(EnumType))
            {
                ulong flagBits = Convert.ToUInt64(flag);
                if (flagBits != 0 && (bits & flagBits) == flagBits && IsSingleBit(flagBits))
                {
                    texts.Add(GetValueText(flag, culture));
                }
            }
            return string.Join(", ", texts);
        }

        private static bool IsSingleBit(ulong bits)
        {
            return (bits & (bits - 1)) == 0;
        }

        private object FindValue(string text, CultureInfo culture)
        {
            foreach (var value in Enum.GetValues(EnumType))
            {
                if (string.Equals(GetValueText(value, culture), text, StringComparison.CurrentCulture))
                {
                    return value;
                }
            }
            return null;
        }
    }
}
