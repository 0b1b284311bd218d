/*
 * Multi-value converter that shows how much of a consumable tool is currently held, as the tool's
 * total quantity minus a second bound value, and writes edits back as that second value. Convert
 * caches the tool instance in a field that ConvertBack reads, so ConvertBack depends on an earlier
 * Convert.
 */
using System;
using System.Windows.Data;
using ToolControlGUI.WpfResources.Converters;

namespace ToolControlGUI.Tools.ParentChild
{
    public class ConsumableCurrentCountConverter : IMultiValueConverter
    {
        #region Private Fields

        private ToolInstanceDisplay mInstance;

        #endregion Private Fields

        #region Converter Methods

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (ConverterUtils.ValueHasBadBinding(values[0]))
                return string.Empty;
            //First convert original currentQuantity
            mInstance = (ToolInstanceDisplay)values[0];
            if (ConverterUtils.ValueHasBadBinding(values[1]))
                return mInstance.Tool.QuantityAvailable.ToString();

            decimal currentQuantity = (decimal)values[1];
            // For example, quantity 10 and a bound value of 3 display "7"; if the second value is
            // not bound yet, QuantityAvailable is shown instead.
            return (mInstance.Tool.ToolInfo.Quantity - currentQuantity).ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            decimal newCountCurrent;

            if (decimal.TryParse((string)value, out newCountCurrent))
            {

                if (mInstance.Tool.IssuedTool == null)
                    mInstance.CreateIssuedTool();
                // Typing 7 against quantity 10 stores 3; only the second binding is updated, and
                // text that does not parse changes nothing.
                mInstance.Tool.AdjustedIssuedQuantity = (mInstance.Tool.ToolInfo.Quantity - newCountCurrent);

                return new object[] { Binding.DoNothing, mInstance.Tool.AdjustedIssuedQuantity };
            }
            else
            {
                return new object[] { Binding.DoNothing, Binding.DoNothing };
            }
        }

        #endregion Converter Methods
    }
}
