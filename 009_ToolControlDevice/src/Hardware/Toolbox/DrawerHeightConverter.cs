using System;
using System.Windows.Data;
using ToolControlGUI.WpfResources.Converters;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Determine how tall the rectangle should be from the index switch location for a drawer layout
    /// </summary>
    public class DrawerHeightConverter : IMultiValueConverter
    {
        /// <summary>
        /// Values are the:
        /// 0: maximumIndexCount, 
        /// 1: minimumRequiredPerDrawer
        /// 2: slotHeightsIntValue[i]
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (ConverterUtils.ArrayHasBadBinding(values))
                return 0.0;

            // A zero minimum would divide by zero, so no height is drawn.
            if ((int)values[1] == 0)
                return 0.0;

            // values[0] must be boxed as double and the others as int, or the unboxing casts
            // throw.
            double maximumIndexCount = (double)values[0];
            int minimumRequiredPerDrawer = (int)values[1];
            int slotHeight = (int)values[2];
            // Scales a drawer's slot count to display height. With max 20, min 2 and slot 4: (20 -
            // 4) * (4 / 2) = 32.
            return (maximumIndexCount - (2 * minimumRequiredPerDrawer)) * ((double)slotHeight / minimumRequiredPerDrawer);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
