/*
 * Builds one DataGrid column for a single profile, holding a centred checkbox per row, and a
 * header that shows the profile's display name, an edit button and an editing label. Every binding
 * uses the same index, both into each row item's indexer and into the Profiles collection of the
 * owning DataGrid's DataContext. That context must therefore expose Profiles, EditCommand and
 * IsChanged. While the indexed profile's Editing flag is true, the checkboxes become editable and
 * the header and cells gain a green frame. Protected profiles also get a padlock image and an
 * extra condition on enabling.
 */
using ToolControlGUI.WpfResources;
using ToolControlGUI.WpfResources.Converters;

using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

using BooleanToVisibilityConverter = ToolControlGUI.WpfResources.Converters.BooleanToVisibilityConverter;

namespace ToolControlGUI.Locations.Profiles
{
    /// <summary>
    /// The base receives the profile name as header, an empty path, read-only and one-time mode,
    /// while ConstructColumn builds its own template column from the stored index and protection
    /// flag.
    /// </summary>
    public class ProfilesGrantingColumn : CustomColumnInfo
    {
        /// <summary>
        /// Position of the profile that appears in every binding path; with index 2, rows bind
        /// "[2]" and the grid context binds "Profiles[2].Editing", so it must match both the row
        /// indexer and the Profiles order.
        /// </summary>
        private readonly int mIndex;
        /// <summary>
        /// Read once at construction, so a later change to the profile's Protected value does not
        /// switch between the two cell templates.
        /// </summary>
        private readonly bool mProtectedColumn;

        public ProfilesGrantingColumn(WcfProfile profile, int index) : base(
             header: profile.Name,
             path: string.Empty,
             readOnly: true,
             mode: BindingMode.OneTime)
        {
            mIndex = index;
            mProtectedColumn = profile.Protected;
        }

        public override DataGridColumn ConstructColumn()
        {
            DataTemplate cellTemplate = new DataTemplate();

            if (mProtectedColumn)
            {
                FrameworkElementFactory containerGrid = new FrameworkElementFactory(typeof(Grid));

                FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
                // FindResource throws if no "Padlock" resource is reachable from the application,
                // so the column cannot be built without it.
                image.SetValue(Image.SourceProperty , Application.Current.FindResource("Padlock"));
                image.SetValue(Image.StretchProperty , System.Windows.Media.Stretch.UniformToFill);
                image.SetValue(FrameworkElement.HeightProperty , 20.0);
                image.SetValue(FrameworkElement.WidthProperty , 20.0);
                image.SetValue(FrameworkElement.HorizontalAlignmentProperty , HorizontalAlignment.Right);
                // "Protected" resolves against the row item, so the padlock's visibility is
                // decided per row by the project's converter, not by the profile.
                image.SetBinding(FrameworkElement.VisibilityProperty , new Binding("Protected") { Converter = new BooleanToVisibilityConverter() });
                containerGrid.AppendChild(image);

                FrameworkElementFactory checkBox = new FrameworkElementFactory(typeof(CheckBox));
                checkBox.SetValue(FrameworkElement.HorizontalAlignmentProperty , HorizontalAlignment.Center);
                checkBox.SetValue(FrameworkElement.VerticalAlignmentProperty , VerticalAlignment.Center);
                // TwoWay with PropertyChanged writes each click straight into the row's indexer
                // instead of waiting for the cell to lose focus.
                checkBox.SetBinding(ToggleButton.IsCheckedProperty , new Binding($"[{mIndex}]") { Mode = BindingMode.TwoWay , UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

                // The converter receives values in the order the bindings are added: the profile's
                // Editing flag first, then the row's Protected flag.
                MultiBinding multiBinding = new MultiBinding() { Converter = new OnlyFirstIsTrueConverter() };
                // The cell's own DataContext is the row item, so climbing to the nearest DataGrid
                // is needed to reach the collection of profiles.
                multiBinding.Bindings.Add(new Binding($"DataContext.Profiles[{mIndex}].Editing")
                {
                    Mode = BindingMode.OneWay,
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor , typeof(DataGrid) , 1)
                });
                multiBinding.Bindings.Add(new Binding("Protected"));

                checkBox.SetBinding(UIElement.IsEnabledProperty , multiBinding);

                containerGrid.AppendChild(checkBox);

                // Image and checkbox share the single Grid cell and overlap, kept apart only by
                // right versus centre alignment.
                cellTemplate.VisualTree = containerGrid;
            }
            else
            {
                FrameworkElementFactory checkBox = new FrameworkElementFactory(typeof(CheckBox));
                checkBox.SetValue(FrameworkElement.HorizontalAlignmentProperty , HorizontalAlignment.Center);
                checkBox.SetValue(FrameworkElement.VerticalAlignmentProperty , VerticalAlignment.Center);
                checkBox.SetBinding(ToggleButton.IsCheckedProperty , new Binding($"[{mIndex}]") { Mode = BindingMode.TwoWay , UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                // Without protection, enabling follows the profile's Editing flag alone.
                checkBox.SetBinding(UIElement.IsEnabledProperty , new Binding($"DataContext.Profiles[{mIndex}].Editing")
                {
                    Mode = BindingMode.OneWay ,
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor , typeof(DataGrid) , 1)
                });

                cellTemplate.VisualTree = checkBox;
            }

            // Stretching the header content lets the header template's Border fill the whole
            // header so its frame can reach the edges.
            Style headerStyle = new Style(typeof(DataGridColumnHeader));
            headerStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty , HorizontalAlignment.Stretch));
            headerStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty , VerticalAlignment.Stretch));

            // Targeting Control lets the style apply to the DataGridCell while setting Control
            // border properties.
            Style cellStyle = new Style() { TargetType = typeof(Control) };

            // FallbackValue false keeps the trigger inactive whenever the ancestor lookup or the
            // indexed path cannot be resolved.
            DataTrigger dataTrigger = new DataTrigger()
            {
                Binding = new Binding($"DataContext.Profiles[{mIndex}].Editing")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor , typeof(DataGrid) , 1) ,
                    FallbackValue = false
                } ,
                Value = true
            };
            dataTrigger.Setters.Add(new Setter(Control.BorderBrushProperty , new SolidColorBrush(Colors.Green)));
            // Only left and right edges are drawn, so cells stacked in the column form a
            // continuous vertical strip below the header's three-sided frame.
            dataTrigger.Setters.Add(new Setter(Control.BorderThicknessProperty , new Thickness(4 , 0 , 4 , 0)));
            cellStyle.Triggers.Add(dataTrigger);

            return new DataGridTemplateColumn()
            {
                HeaderTemplate = CreateHeaderTemplate(mIndex) ,
                HeaderStyle = headerStyle ,
                CellTemplate = cellTemplate ,
                CellStyle = cellStyle
            };
        }

        /// <summary>
        /// Builds the header as a Border around a DockPanel; index is the same value as mIndex.
        /// </summary>
        private DataTemplate CreateHeaderTemplate(int index)
        {
            FrameworkElementFactory borderElement = new FrameworkElementFactory(typeof(Border));
            // Header content does not carry the grid's DataContext, so the Border rebinds to it,
            // and all bindings below resolve against that context.
            borderElement.SetBinding(FrameworkElement.DataContextProperty , new Binding("DataContext")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor , typeof(DataGrid) , 1)
            });
            borderElement.SetValue(FrameworkElement.HorizontalAlignmentProperty , HorizontalAlignment.Stretch);
            borderElement.SetValue(FrameworkElement.VerticalAlignmentProperty , VerticalAlignment.Stretch);

            Style borderStyle = new Style() { TargetType = typeof(Border) };
            borderStyle.Setters.Add(new Setter(Border.BorderThicknessProperty , new Thickness(0)));
            borderStyle.Setters.Add(new Setter(Border.MarginProperty , new Thickness(0)));

            DataTrigger borderStyleTrigger = new DataTrigger() { Binding = new Binding($"Profiles[{index}].Editing") , Value = true };
            borderStyleTrigger.Setters.Add(new Setter(Border.BorderBrushProperty , new SolidColorBrush(Colors.Green)));
            borderStyleTrigger.Setters.Add(new Setter(Border.BorderThicknessProperty , new Thickness(4 , 4 , 4 , 0)));
            // The negative margin pushes the frame outward over the header's padding so it lines
            // up with the cell borders beneath.
            borderStyleTrigger.Setters.Add(new Setter(Border.MarginProperty , new Thickness(-5)));
            borderStyle.Triggers.Add(borderStyleTrigger);

            borderElement.SetValue(FrameworkElement.StyleProperty , borderStyle);

            FrameworkElementFactory dockPanel = new FrameworkElementFactory(typeof(DockPanel));

            FrameworkElementFactory displayName = new FrameworkElementFactory(typeof(TextBlock));
            displayName.SetValue(DockPanel.DockProperty , Dock.Top);
            displayName.SetBinding(TextBlock.TextProperty , new Binding($"Profiles[{index}].DisplayName"));
            dockPanel.AppendChild(displayName);

            FrameworkElementFactory buttonStackPanel = new FrameworkElementFactory(typeof(StackPanel));
            buttonStackPanel.SetValue(StackPanel.OrientationProperty , Orientation.Horizontal);
            buttonStackPanel.SetValue(DockPanel.DockProperty , Dock.Bottom);
            // The edit buttons' visibility follows the context's IsChanged flag through
            // InvertedBooleanToVisibilityConverter.
            buttonStackPanel.SetBinding(Button.VisibilityProperty , new Binding($"IsChanged") { Converter = new InvertedBooleanToVisibilityConverter() });

            FrameworkElementFactory editButton = new FrameworkElementFactory(typeof(Button));
            editButton.SetValue(Button.StyleProperty , Application.Current.FindResource("EditButtonStyle"));
            editButton.SetBinding(Button.CommandProperty , new Binding($"EditCommand"));
            // The integer index as parameter lets the one shared EditCommand tell which profile
            // was chosen.
            editButton.SetValue(Button.CommandParameterProperty , index);
            buttonStackPanel.AppendChild(editButton);

            dockPanel.AppendChild(buttonStackPanel);

            FrameworkElementFactory editingTextBlock = new FrameworkElementFactory(typeof(TextBlock));
            editingTextBlock.SetValue(DockPanel.DockProperty , Dock.Bottom);
            editingTextBlock.SetValue(TextBlock.FontStyleProperty , FontStyles.Italic);
            editingTextBlock.SetValue(TextBlock.ForegroundProperty , new SolidColorBrush(Colors.Green));
            // The localized text is read once, when the template is created.
            editingTextBlock.SetValue(TextBlock.TextProperty , GUIStrings.Editing);
            // Visibility of the label follows the same Editing flag that drives the green frames.
            editingTextBlock.SetBinding(TextBlock.VisibilityProperty , new Binding($"Profiles[{index}].Editing") { Converter = new BooleanToVisibilityConverter() });
            dockPanel.AppendChild(editingTextBlock);

            borderElement.AppendChild(dockPanel);

            DataTemplate headerTemplate = new DataTemplate();
            // A fresh template is created on every call, so each column owns its own header tree.
            headerTemplate.VisualTree = borderElement;

            return headerTemplate;
        }
    }
}
