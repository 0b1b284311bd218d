/*
 * Detects WPF binding placeholders so converters can stop before casting. An array counts as bad
 * when it is null or when any element is DisconnectedSource or UnsetValue. A single value is bad
 * when it is either of those two markers.
 */
using System.Windows;
using System.Windows.Data;

namespace ToolControlGUI.WpfResources.Converters
{
    public static class ConverterUtils
    {
        public static bool ArrayHasBadBinding(this object[] values)
        {
            if (values == null || values == DependencyProperty.UnsetValue) return true;
            foreach(object val in values)
            {
                if (val == BindingOperations.DisconnectedSource || val == DependencyProperty.UnsetValue) return true;
            }
            return false;
        }

        public static bool ValueHasBadBinding(object value)
        {
            if (value == BindingOperations.DisconnectedSource || value == DependencyProperty.UnsetValue) return true;
            return false;
        }
    }
}
