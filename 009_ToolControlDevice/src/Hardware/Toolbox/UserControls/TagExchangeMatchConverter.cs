/*
 * One-way multi-binding converter that reports whether two bound tool-detection displays refer to
 * the same master tool Id.
 */
using System;
using System.Windows;
using ToolControlGUI.Tools.DisplayClasses;
using System.Windows.Data;
using System.Windows.Controls;
using ToolControlGUI.WpfResources.Converters;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class TagExchangeMatchConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unusable bindings yield false instead of comparing anything.
            if (ConverterUtils.ArrayHasBadBinding(values)) 
                return false;

            if (values.Length < 2) 
                return false;

            // The as casts yield null for any value that is not a ToolDetectDataDisplay.
            ToolDetectDataDisplay visitorDetectData = values[0] as ToolDetectDataDisplay;
            ToolDetectDataDisplay verifierDetectData = values[1] as ToolDetectDataDisplay;

            // When both displays are null, both sides of the comparison are null, so the result is
            // true; when exactly one is null, the result is false.
            return visitorDetectData?.mDetectData.ToolData.MasterTool.Id == verifierDetectData?.mDetectData.ToolData.MasterTool.Id;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only source-to-target conversion is supported.
            throw new NotSupportedException();
        }
    }
}
