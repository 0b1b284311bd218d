using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Common
{
    public static class ExtensionMethods
    {
        private const string EXCLUDE_ATTRIBUTE_NAME = "ExcludeFromStringCleanupAttribute";

        #region Strings

        /// <summary>
        /// Trims leading and trailing white space; null stays null.
        /// </summary>
        public static string CleanUpString(this string text)
        {
            return text?.Trim();
        }

        /// <summary>
        /// Cleans every public writable string property and field of <paramref name="item"/> with
        /// CleanUpString, except those marked [ExcludeFromStringCleanup].
        /// </summary>
        public static void CleanUpStringProperties(this object item)
        {
            if (item == null)
            {
                return;
            }

            foreach (var property in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.PropertyType == typeof(string) && property.CanRead && property.CanWrite
                    && property.GetIndexParameters().Length == 0 && !IsExcluded(property))
                {
                    property.SetValue(item, ((string)property.GetValue(item)).CleanUpString());
                }
            }

            foreach (var field in item.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType == typeof(string) && !field.IsInitOnly && !IsExcluded(field))
                {
                    field.SetValue(item, ((string)field.GetValue(item)).CleanUpString());
                }
            }
        }

        // The attribute lives in a higher library, so it is recognised by name.
        private static bool IsExcluded(MemberInfo member)
        {
            return member.GetCustomAttributes(true).Any(a => a.GetType().Name == EXCLUDE_ATTRIBUTE_NAME);
        }

        /// <summary>
        /// Puts <paramref name="prefix"/> in front of every line.
        /// </summary>
        public static string PrependAllLines(this string text, string prefix)
        {
            if (text == null)
            {
                return null;
            }
            return prefix + text.Replace("\n", "\n" + prefix);
        }

        /// <summary>
        /// Replaces each line break (\r\n, \n or \r) with <paramref name="replaceWith"/>.
        /// </summary>
        public static string RemoveNewLines(this string text, string replaceWith = " ")
        {
            return text?.Replace("\r\n", replaceWith).Replace("\n", replaceWith).Replace("\r", replaceWith);
        }

        #endregion

        #region Bytes

        /// <summary>
        /// Byte <paramref name="index"/> of <paramref name="value"/>, 0 being the least
        /// significant.
        /// </summary>
        public static byte GetByte(this int value, int index = 0)
        {
            return (byte)((value >> (8 * index)) & 0xFF);
        }

        public static byte GetByte(this ushort value, int index = 0)
        {
            return GetByte((int)value, index);
        }

        /// <summary>
        /// The four bytes of <paramref name="value"/>, least significant first.
        /// </summary>
        public static byte[] GetBytes(this int value)
        {
            return new[] { value.GetByte(0), value.GetByte(1), value.GetByte(2), value.GetByte(3) };
        }

        /// <summary>
        /// The bytes as two-digit upper-case hex numbers separated by spaces, e.g. "0A FF 10".
        /// </summary>
        public static string ToHexString(this byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            var builder = new StringBuilder(bytes.Length * 3);
            foreach (var b in bytes)
            {
                if (builder.Length > 0)
                {
                    builder.Append(' ');
                }
                builder.Append(b.ToString("X2"));
            }
            return builder.ToString();
        }

        #endregion

        #region Objects

        /// <summary>
        /// The item itself; for chains like item?.WhenNotNull()?.Tee(...).
        /// </summary>
        public static T WhenNotNull<T>(this T item) where T : class
        {
            return item;
        }

        /// <summary>
        /// Calls <paramref name="action"/> with the item and returns the item.
        /// </summary>
        public static T Tee<T>(this T item, Action<T> action)
        {
            action(item);
            return item;
        }

        #endregion
    }
}
