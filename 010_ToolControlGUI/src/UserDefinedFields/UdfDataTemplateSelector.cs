/*
 * Chooses the editor template for a user-defined field from its data type, so each field row shows
 * a text, date, number, decimal or check-box editor. The five templates are set as properties, and
 * any template left unset is returned as null.
 */
using System.Windows;
using System.Windows.Controls;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.UserDefinedFields
{
    public class UdfDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StringTemplate { get; set; }
        public DataTemplate DateTemplate { get; set; }
        public DataTemplate NumberTemplate { get; set; }
        public DataTemplate CheckBoxTemplate { get; set; }
        public DataTemplate DecimalTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Any item that is not a field display, null included, falls through to the text
            // template below.
            var field = item as AbstractUserDefinedFieldDisplay;
            if (field != null)
            {
                switch (field.DataType)
                {
                    case UserDefinedFieldDataTypes.Text:
                        return StringTemplate;
                    case UserDefinedFieldDataTypes.Decimal:
                        return DecimalTemplate;
                    case UserDefinedFieldDataTypes.Date:
                        return DateTemplate;
                    case UserDefinedFieldDataTypes.Boolean:
                        return CheckBoxTemplate;
                    case UserDefinedFieldDataTypes.Integer:
                        return NumberTemplate;
                    default:
                        // A data type with no case here stops template selection with an exception
                        // that names the type.
                        throw new System.NotImplementedException(field.DataType.ToString());
                }
            }
            return StringTemplate;
        }
    }
}
