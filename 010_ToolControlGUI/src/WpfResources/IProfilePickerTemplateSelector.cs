/*
 * Chooses EditTemplate for IProfilePicker items whose IsEditable is true. Null items and items of
 * other types fall back to LockedTemplate.
 */
using Database.DisplayClasses;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.WpfResources
{
    public class IProfilePickerTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LockedTemplate { get; set; }
        public DataTemplate EditTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if ((item as IProfilePicker)?.IsEditable ?? false) return EditTemplate;
            return LockedTemplate;
        }
    }
}
