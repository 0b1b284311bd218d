/*
 * Builds WPF DataGrid columns in code for a grid of permissions against profiles.
 * ProfilesDataColumn makes one template column per profile index. Its header and cell triggers
 * bind to the grid DataContext's Profiles[index] for DisplayName, Editing and Deleting, and its
 * buttons bind to EditCommand, NewCommand and DeleteCommand with the index as parameter. Cell
 * content comes from ProfileTemplateSelector: header rows get a ComboBox over a shared list, other
 * rows get a CheckBox, and both bind to the row's indexer slot with the same index.
 * ProfileNameTemplateSelector supplies the name column, with an expand toggle for group rows. The
 * column index must therefore match both the profile's position in Profiles and the row indexer
 * slot.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using ToolControlGUI.WpfResources;
using ToolControlGUI.WpfResources.Converters;
using BooleanToVisibilityConverter = ToolControlGUI.WpfResources.Converters.BooleanToVisibilityConverter;

namespace ToolControlGUI.Locations.Profiles
{
    public class ProfilesDataColumn : CustomColumnInfo
    {
        /// <summary>
        /// Taken from profile.Protected. When true, the header shows a padlock instead of the edit
        /// and delete buttons.
        /// </summary>
        private readonly bool mLocked;
        /// <summary>
        /// The profile's position in the DataContext's Profiles list and in each row's indexer. It
        /// is used in every binding path and command parameter this column builds.
        /// </summary>
        private readonly int mIndex;
        /// <summary>
        /// Not read here. It is handed to each cell selector and becomes the ComboBox items source
        /// for header rows.
        /// </summary>
        private readonly object mDefaultProfilesList;

        public ProfilesDataColumn(ToolControlSystem.Wcf.WcfProfile profile, int profileIndex, object defaultProfilesList) :
            base(profile.Name, string.Empty, true, BindingMode.OneTime)
        {
            mLocked = profile.Protected;
            mIndex = profileIndex;
            mDefaultProfilesList = defaultProfilesList;
        }


        /// <summary>
        /// Builds the column from three pieces: a cell style with trigger borders, a header style
        /// that stretches content, and a per-row template selector.
        /// </summary>
        public override DataGridColumn ConstructColumn()
        {
            //Create the cell style
            var cs = new Style { TargetType = typeof(Control) };
            var trigger = new DataTrigger();
            // Cells have the row item as their DataContext, so the path climbs to the enclosing
            // DataGrid to reach the profile list. FallbackValue false keeps the trigger off when
            // the path cannot be resolved, for example an index past the end of Profiles.
            trigger.Binding = new Binding($"DataContext.Profiles[{mIndex}].Deleting")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGrid), 1),
                FallbackValue = false
            };
            trigger.Value = true;
            trigger.Setters.Add(new Setter(Control.BorderBrushProperty, new SolidColorBrush(Colors.Red)));
            // Only the left and right sides are drawn (4,0,4,0). The header uses 4,4,4,0, so the
            // header and cells together outline the whole column.
            trigger.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(4, 0, 4, 0)));
            cs.Triggers.Add(trigger);

            var triggerEditing = new DataTrigger();
            triggerEditing.Binding = new Binding($"DataContext.Profiles[{mIndex}].Editing")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGrid), 1),
                FallbackValue = false
            };
            // This trigger is added after the Deleting trigger and sets the same properties. When
            // both flags are true, the later trigger wins and the border is green.
            triggerEditing.Value = true;
            triggerEditing.Setters.Add(new Setter(Control.BorderBrushProperty, new SolidColorBrush(Colors.Green)));
            triggerEditing.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(4, 0, 4, 0)));
            cs.Triggers.Add(triggerEditing);
            
            //Create the header style
            var hs = new Style(typeof(DataGridColumnHeader));
            // Stretching lets the header template's Border fill the whole header cell, so its
            // trigger border frames the full header.
            hs.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            hs.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch));


            // A template column has no cell binding of its own. The selector chooses a CheckBox or
            // ComboBox per row, and each binds to [mIndex] on the row item.
            return new DataGridTemplateColumn()
            {
                HeaderTemplate = CreateHeaderTemplate(mIndex),
                HeaderStyle = hs,
                CellTemplateSelector = new ProfileTemplateSelector(mIndex, mDefaultProfilesList),
                CellStyle = cs
            };
        }


        /// <summary>
        /// Builds Border &gt; DockPanel. The name label or text box sits on top. The button panel
        /// and the Editing and Deleting tags sit at the bottom, in the order they are appended.
        /// Every binding inside uses paths relative to the grid's DataContext because of the
        /// Border's DataContext binding.
        /// </summary>
        private DataTemplate CreateHeaderTemplate(int index)
        {
            //Create the main element (border)
            var borderElement = new FrameworkElementFactory(typeof(Border));

            //lets you use Profiles[index] calls on this element
            borderElement.SetBinding(FrameworkElement.DataContextProperty, new Binding("DataContext")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGrid), 1)
            });
            
            borderElement.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            borderElement.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);

            // The defaults are zero border and zero margin. The triggers below add a coloured
            // top-and-sides border and pull the margin out to -5 while a profile is deleting or
            // editing.
            var triggers = new Style { TargetType = typeof(Border) };
            triggers.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(0)));
            triggers.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0)));

            var triggerDelete = new DataTrigger();
            triggerDelete.Binding = new Binding($"Profiles[{index}].Deleting");
            triggerDelete.Value = true;
            triggerDelete.Setters.Add(new Setter(Border.BorderBrushProperty, new SolidColorBrush(Colors.Red)));
            triggerDelete.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(4, 4, 4, 0)));
            triggerDelete.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(-5)));//Needs to be less than column width or it won't show up

            var triggerEditing = new DataTrigger();
            triggerEditing.Binding = new Binding($"Profiles[{index}].Editing");
            triggerEditing.Value = true;
            triggerEditing.Setters.Add(new Setter(Border.BorderBrushProperty, new SolidColorBrush(Colors.Green)));
            triggerEditing.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(4, 4, 4, 0)));
            triggerEditing.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(-5)));//Needs to be less than column width or it won't show up

            triggers.Triggers.Add(triggerDelete);
            // Editing is added last, so when both flags are true the header shows green, matching
            // the cell style.
            triggers.Triggers.Add(triggerEditing);


            borderElement.SetValue(FrameworkElement.StyleProperty, triggers);

            //Create the DockPanel
            var panelElement = new FrameworkElementFactory(typeof(DockPanel));


            //Create the Label
            var label = new FrameworkElementFactory(typeof(TextBlock));

            label.SetValue(DockPanel.DockProperty, Dock.Top);
            // The label and the text box share DisplayName and have opposite visibility on
            // Editing. Only one shows, and the label reflects what is typed.
            label.SetBinding(TextBlock.TextProperty, new Binding($"Profiles[{index}].DisplayName"));

            label.SetBinding(UIElement.VisibilityProperty, new Binding($"Profiles[{index}].Editing")
            {
                Converter = new InvertedBooleanToVisibilityConverter()
            });

            panelElement.AppendChild(label);


            //Create the text box
            var nameBox = new FrameworkElementFactory(typeof(TextBox));

            nameBox.SetValue(DockPanel.DockProperty, Dock.Top);
            nameBox.SetValue(TextBox.MaxLengthProperty, 50);

            // PropertyChanged pushes every keystroke into ProfileEntry.DisplayName, whose
            // notification refreshes the label and any other binding to it. MaxLength 50 limits
            // typing only, not values set in code.
            nameBox.SetBinding(TextBox.TextProperty, new Binding($"Profiles[{index}].DisplayName")
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            nameBox.SetBinding(UIElement.VisibilityProperty, new Binding($"Profiles[{index}].Editing")
            {
                Converter = new BooleanToVisibilityConverter()
            });

            // The name box is disabled while the same profile is marked Deleting, even if Editing
            // is also true.
            nameBox.SetBinding(UIElement.IsEnabledProperty, new Binding($"Profiles[{index}].Deleting")
            {
                Converter = new BooleanToInvertedBooleanConverter()
            });

            panelElement.AppendChild(nameBox);


            //Create the button panel
            var buttonPanel = new FrameworkElementFactory(typeof(StackPanel));//Holds the buttons
            buttonPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            buttonPanel.SetValue(DockPanel.DockProperty, Dock.Bottom);
            // IsChanged is read from the grid's DataContext. While it is true, the whole button
            // panel is hidden, so edit, copy and delete cannot be started.
            buttonPanel.SetBinding(UIElement.VisibilityProperty, new Binding("IsChanged")
            {
                Converter = new InvertedBooleanToVisibilityConverter()
            });

            // Protected profiles get a padlock in place of the edit button and get no delete
            // button. The copy button below is added in both cases.
            if (mLocked)
            {
                //Create the lock image
                var lockImage = new FrameworkElementFactory(typeof(Image));
                // FindResource throws if the key is missing. The Padlock, EditButtonStyle,
                // PlusButtonStyle and ClearButtonStyle resources must be reachable from the
                // application when the header template is built.
                lockImage.SetValue(Image.SourceProperty, Application.Current.FindResource("Padlock"));
                lockImage.SetValue(Image.StretchProperty, Stretch.UniformToFill);
                lockImage.SetValue(FrameworkElement.HeightProperty, 20.0);
                lockImage.SetValue(FrameworkElement.WidthProperty, 20.0);

                buttonPanel.AppendChild(lockImage);
            }
            else
            {
                //Create the edit button
                var editButton = new FrameworkElementFactory(typeof(Button));
                editButton.SetValue(FrameworkElement.StyleProperty, Application.Current.FindResource("EditButtonStyle"));
                editButton.SetBinding(ButtonBase.CommandProperty, new Binding("EditCommand"));
                // The command parameter is the column index, so the handlers receive the same
                // index used for Profiles[index].
                editButton.SetValue(ButtonBase.CommandParameterProperty, index);

                buttonPanel.AppendChild(editButton);
            }


            //Create the new button
            var newButton = new FrameworkElementFactory(typeof(Button));

            newButton.SetValue(FrameworkElement.StyleProperty, Application.Current.FindResource("PlusButtonStyle"));
            newButton.SetValue(FrameworkElement.ToolTipProperty, ToolControlSystem.LocalizedText.GUIStrings.Copy);
            newButton.SetBinding(ButtonBase.CommandProperty, new Binding("NewCommand"));
            newButton.SetValue(ButtonBase.CommandParameterProperty, index);

            buttonPanel.AppendChild(newButton);


            if (!mLocked)
            {
                //Create the delete button
                var deleteButton = new FrameworkElementFactory(typeof(Button));

                deleteButton.SetValue(FrameworkElement.StyleProperty, Application.Current.FindResource("ClearButtonStyle"));
                deleteButton.SetValue(FrameworkElement.ToolTipProperty, ToolControlSystem.LocalizedText.GUIStrings.Delete);
                deleteButton.SetBinding(ButtonBase.CommandProperty, new Binding("DeleteCommand"));
                deleteButton.SetValue(ButtonBase.CommandParameterProperty, index);

                buttonPanel.AppendChild(deleteButton);
            }

            panelElement.AppendChild(buttonPanel);


            //Create the editing tag
            var savingElement = new FrameworkElementFactory(typeof(TextBlock));
            // The tag is docked bottom after the button panel. It appears only while the profile
            // is editing.
            savingElement.SetValue(DockPanel.DockProperty, Dock.Bottom);
            savingElement.SetValue(TextBlock.FontStyleProperty, FontStyles.Italic);
            savingElement.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush(Colors.Green));
            savingElement.SetValue(TextBlock.TextProperty, ToolControlSystem.LocalizedText.GUIStrings.Editing);
            savingElement.SetBinding(UIElement.VisibilityProperty, new Binding($"Profiles[{index}].Editing")
            {
                Converter = new BooleanToVisibilityConverter()
            });

            panelElement.AppendChild(savingElement);


            //Create the Deleting tag
            var deletingElement = new FrameworkElementFactory(typeof(TextBlock));
            deletingElement.SetValue(DockPanel.DockProperty, Dock.Bottom);
            deletingElement.SetValue(TextBlock.FontStyleProperty, FontStyles.Italic);
            deletingElement.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush(Colors.Red));
            deletingElement.SetValue(TextBlock.TextProperty, ToolControlSystem.LocalizedText.GUIStrings.Deleting);
            // Shown only while Deleting is true. It can appear together with the Editing tag when
            // both flags are set.
            deletingElement.SetBinding(UIElement.VisibilityProperty, new Binding($"Profiles[{index}].Deleting")
            {
                Converter = new BooleanToVisibilityConverter()
            });

            panelElement.AppendChild(deletingElement);


            //Connect them all together
            borderElement.AppendChild(panelElement);

            // The template is built once per column. Every header instance created from it shares
            // the same bindings to Profiles[index].
            return new DataTemplate() { VisualTree = borderElement };
        }
    }


    /// <summary>
    /// Picks the cell template for one profile column, depending on whether the row is a group
    /// header.
    /// </summary>
    public class ProfileTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Static cache shared by every selector and grid, indexed by column; an entry built for
        /// index n is reused for any column n.
        /// </summary>
        private static readonly List<DataTemplate> mPermissionRowTemplateList = new List<DataTemplate>();

        /// <summary>
        /// The profile column index. It selects both the cached checkbox template and the indexer
        /// slot bound by the header ComboBox.
        /// </summary>
        private readonly int mIndex;
        /// <summary>
        /// The object passed in as the default profiles list. It becomes the ComboBox items source.
        /// </summary>
        private readonly object mItemsSource;


        public ProfileTemplateSelector(int index, object itemsSource)
        {
            mIndex = index;
            mItemsSource = itemsSource;
        }


        /// <summary>
        /// Grows the shared cache until it reaches the requested index, then returns that entry.
        /// For example, with an empty cache and mIndex 3, templates 0 to 3 are built. A later
        /// selector with mIndex 1 reuses entry 1. The templates depend only on the index, which is
        /// why they can be shared.
        /// </summary>
        private DataTemplate GetPermissionRowTemplate()
        {
            while(mPermissionRowTemplateList.Count < mIndex + 1)
                mPermissionRowTemplateList.Add(CreatePermissionRowTemplate(mPermissionRowTemplateList.Count));

            return mPermissionRowTemplateList[mIndex];
        }


        /// <summary>
        /// Header templates capture the items source of the selector that creates them, so each
        /// selector builds and keeps its own header template.
        /// </summary>
        private DataTemplate mGroupHeaderRowTemplate;


        /// <summary>
        /// Built lazily on the first header row and then kept, so each selector creates at most one
        /// ComboBox template.
        /// </summary>
        private DataTemplate GetGroupHeaderRowTemplate()
        {
            if (mGroupHeaderRowTemplate == null)
                mGroupHeaderRowTemplate = CreateGroupHeaderRowTemplate(mIndex, mItemsSource);

            return mGroupHeaderRowTemplate;
        }


        /// <summary>
        /// Only a BaseRow with IsHeader true gets the ComboBox template. Null items and any other
        /// item type get the checkbox template.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if ((item as BaseRow)?.IsHeader == true)
                return GetGroupHeaderRowTemplate();
            return GetPermissionRowTemplate();
        }


        //<DataTemplate>
        // <CheckBox HorizontalAlignment="Center"
        //             VerticalAlignment="Center"
        //             IsChecked="{Binding [0], Mode=TwoWay, UpdateSourceTrigger=PropertyChanged}"
        //             IsEnabled="{Binding DataContext.Profiles[0].Editing, 
        //                                 RelativeSource={RelativeSource Mode=FindAncestor, AncestorType=DataGrid,AncestorLevel=1}}"/>
        // </DataTemplate>
        private static DataTemplate CreatePermissionRowTemplate(int index)
        {
            // The checkbox reads and writes slot [index] of the row item. TwoWay with
            // PropertyChanged writes on each click rather than on lost focus. The checkbox is
            // enabled only while Profiles[index] is in Editing.
            var template = new DataTemplate();
            var checkElement = new FrameworkElementFactory(typeof(CheckBox));

            checkElement.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            checkElement.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            //<CheckBox.IsChecked>Binding [index]</IsChecked>
            checkElement.SetBinding(ToggleButton.IsCheckedProperty, new Binding($"[{index}]")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            //<CheckBox.IsEnabled>Binding DataContext.Profiles[index].Editing</IsEnabled>
            checkElement.SetBinding(UIElement.IsEnabledProperty, new Binding($"DataContext.Profiles[{index}].Editing")
            {
                Mode = BindingMode.OneWay,
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, 
                    typeof(DataGrid), 1)
            });

            template.VisualTree = checkElement;
            return template;
        }


        //<DataTemplate>
        //     <ComboBox SelectedItem="{Binding [0], Mode=TwoWay, UpdateSourceTrigger=PropertyChanged}"
        //              DisplayMemberPath="DisplayName"
        //              HorizontalAlignment="Stretch"
        //              IsEnabled="{Binding DataContext.Profiles[0].Editing, RelativeSource={RelativeSource Mode=FindAncestor,AncestorType=DataGrid,AncestorLevel=1}}"
        //              ItemsSource="{Binding}"/>
        // </DataTemplate>
        private static DataTemplate CreateGroupHeaderRowTemplate(int index, object itemsSource)
        {
            // The ComboBox selection reads and writes slot [index] of the header row. It is
            // enabled only while Profiles[index] is in Editing. Its choices come from the
            // selector's items source.
            var template = new DataTemplate();
            var selectElement = new FrameworkElementFactory(typeof(ComboBox));

            //<ComboBox.SelectedItem>Binding [index]</SelectedItem>
            selectElement.SetValue(Selector.SelectedItemProperty, new Binding($"[{index}]")
            {
                Mode = BindingMode.TwoWay, 
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            //<ComboBox.ItemDisplayMemberPath>DisplayName</ItemDisplayMemberPath>
            selectElement.SetValue(ItemsControl.DisplayMemberPathProperty, "DisplayName");

            //<ComboBox.HorizontalAlignment>Stretch</HorizontalAlignment>
            selectElement.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);

            //<ComboBox.IsEnabled>Binding DataContext.Profiles[{index}].Editing</IsEnabled>
            selectElement.SetBinding(UIElement.IsEnabledProperty, new Binding($"DataContext.Profiles[{index}].Editing")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGrid), 1)
            });

            //<ComboBox.ItemsSource>Binding</ItemsSource>
            var binding = new Binding
            {
                Source = itemsSource
            };

            // The binding has an explicit Source and no path, so the items are the passed object
            // itself, not anything from the row. The items need a DisplayName property, and the
            // current value is matched to an item by Equals.
            selectElement.SetValue(ItemsControl.ItemsSourceProperty, binding);
            
            template.VisualTree= selectElement;

            return template;
        }
    }


    /// <summary>
    /// Picks the name-column template: group header rows get an expand toggle and all other rows
    /// get an indented name.
    /// </summary>
    public class ProfileNameTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Both templates are built once when the type is first used. CreateGroupNameTemplate calls
        /// FindResource at that moment, so the application and its ProfileGroupNameRowStyle
        /// resource must already exist.
        /// </summary>
        private static readonly DataTemplate mPermissionNameTemplate = CreatePermissionNameTemplate();
        private static readonly DataTemplate mGroupNameTemplate = CreateGroupNameTemplate();

        public ProfileNameTemplateSelector(){}


        /// <summary>
        /// Uses the same test as ProfileTemplateSelector: only a BaseRow with IsHeader true counts
        /// as a group row.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if ((item as BaseRow)?.IsHeader == true)
                return mGroupNameTemplate;
            return mPermissionNameTemplate;
        }


        //<DataTemplate>
        //    <TextBlock Text="{Binding DisplayName}" Margin="16,0,0,0" />
        //</DataTemplate>
        private static DataTemplate CreatePermissionNameTemplate()
        {
            // OneTime binding: a name change after the row is shown is not reflected.
            var nameElement = new FrameworkElementFactory(typeof(TextBlock));

            nameElement.SetBinding(TextBlock.TextProperty, new Binding("DisplayName")
                {
                    Mode = BindingMode.OneTime
                }
            );

            // The 16-unit left margin indents permission names under their group toggle.
            nameElement.SetValue(FrameworkElement.MarginProperty, new Thickness(16, 0, 0, 0));

            return new DataTemplate() { VisualTree = nameElement };
        }


        //<DataTemplate>
        //    <ToggleButton Style="{StaticResource ProfileGroupNameRowStyle}"
        //         Background="LightGray"
        //         IsChecked="{Binding IsExpanded}"
        //         Content="{Binding DisplayName}"
        //         Command="{Binding DataContext.ExpandCommand, Mode=OneTime, 
        //                         RelativeSource={RelativeSource Mode=FindAncestor,AncestorType=DataGrid,AncestorLevel=1}}"
        //         CommandParameter="{Binding}"/>
        //</DataTemplate>
        private static  DataTemplate CreateGroupNameTemplate()
        {
            //Create the main element
            var nameElement = new FrameworkElementFactory(typeof(ToggleButton));
            
            nameElement.SetValue(FrameworkElement.StyleProperty, Application.Current.FindResource("ProfileGroupNameRowStyle"));
            nameElement.SetValue(Control.BackgroundProperty, Brushes.LightGray);
            // IsChecked binds two-way by default, so toggling writes IsExpanded back to the row
            // before the command runs.
            nameElement.SetBinding(ToggleButton.IsCheckedProperty,new Binding("IsExpanded"));

            // ExpandCommand is read once from the grid's DataContext. A command replaced later on
            // the DataContext is not picked up.
            nameElement.SetBinding(ButtonBase.CommandProperty, new Binding("DataContext.ExpandCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGrid), 1),
                Mode = BindingMode.OneTime
            });

            // An empty-path binding passes the row item itself as the command parameter.
            nameElement.SetBinding(ButtonBase.CommandParameterProperty, new Binding());

            nameElement.SetBinding(ContentControl.ContentProperty, new Binding("DisplayName")
                {
                    Mode = BindingMode.OneTime
                }
            );

            return new DataTemplate() { VisualTree = nameElement };
        }
    }
}
