/*
 * Supports the profile-granting grid. ProfilesGrantingRow holds one target profile and one flag
 * per granting-profile column. ProfilesGrantingNameColumn builds the read-only first column, which
 * shows the row's name under a stacked header.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ToolControlGUI.WpfResources;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Application = System.Windows.Application;

namespace ToolControlGUI.Locations.Profiles
{
    public class ProfilesGrantingRow
    {
        /// <summary>
        /// Entry n is the cell for the n-th profile column. Only AddProfileColumn appends entries,
        /// in column order.
        /// </summary>
        public List<bool> EnabledGrantings { get; } = new List<bool>();

        public ProfilesGrantingRow(WcfProfile profile)
        {
            DisplayName = profile.Name;
            Id = profile.Id;
            Protected = profile.Protected;
        }

        public string DisplayName { get; }
        public int Id { get; }
        public bool Protected { get; }

        /// <summary>
        /// Lets a grid column bind to a cell by position. An index beyond the columns added throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool this[int key]
        {
            get => EnabledGrantings[key];
            set => EnabledGrantings[key] = value;
        }

        /// <summary>
        /// The cell is true when any granting record names this column's profile as granter and
        /// this row's profile as target; duplicate records still give one true.
        /// </summary>
        public void AddProfileColumn(WcfProfile profile, List<WcfProfileGranting> grantingList)
        {
            bool granting = grantingList.Any(pg => pg.GrantingProfileId == profile.Id && pg.TargetProfileId == Id);
            EnabledGrantings.Add(granting);
        }
        public bool CanBeGrantedByProfileColumnIndex(int colIndex)
        {
            return EnabledGrantings[colIndex];
        }
    }


    public class ProfilesGrantingNameColumn : CustomColumnInfo
    {
        /// <summary>
        /// Passes an empty header text and one-time binding to the base class.
        /// </summary>
        public ProfilesGrantingNameColumn(string binding) : base(string.Empty, binding, true, BindingMode.OneTime)
        {
        }

        public override DataGridColumn ConstructColumn()
        {
            return new DataGridTextColumn
            {
                HeaderTemplate = CreateHeaderTemplate(),
                Binding = new Binding(BindingTarget) { Mode = mBindingMode },
                ElementStyle = Application.Current.FindResource("AdminDataGridColumnBaseStyle") as Style,
                IsReadOnly = true
            };
        }

        /// <summary>
        /// Built in code as a DockPanel holding a text block, a separator and a second text block,
        /// all docked to the top. The arrows point across toward the profile columns and down
        /// toward the profile rows.
        /// </summary>
        private DataTemplate CreateHeaderTemplate()
        {
            var factory = new FrameworkElementFactory(typeof(DockPanel));
            factory.SetValue(DockPanel.VerticalAlignmentProperty, VerticalAlignment.Top);

            var textfactory = new FrameworkElementFactory(typeof(TextBlock));
            textfactory.SetValue(DockPanel.DockProperty, Dock.Top);
            textfactory.SetValue(TextBlock.TextProperty, GUIStrings.ProfileThis + " ▶");
            factory.AppendChild(textfactory);

            var separator = new FrameworkElementFactory(typeof(Separator));
            separator.SetValue(DockPanel.DockProperty, Dock.Top);
            factory.AppendChild(separator);

            var textfactory2 = new FrameworkElementFactory(typeof(TextBlock));
            textfactory2.SetValue(DockPanel.DockProperty, Dock.Top);
            textfactory2.SetValue(TextBlock.TextProperty, GUIStrings.ProfileCanGrant + " ▼");
            factory.AppendChild(textfactory2);

            return new DataTemplate
            {
                VisualTree = factory
            };
        }
    }
}
