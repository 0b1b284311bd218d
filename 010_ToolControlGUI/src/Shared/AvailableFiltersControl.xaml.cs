/*
 * A user control exposing a bindable list of filter candidates, with null as the default. Setting
 * the DataContext on its root content, not on the control itself, lets the inner XAML bind to
 * AvailableFilters while the parent's DataContext still supplies the value bound to that property.
 */
using ToolControlGUI.PersonalTools;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using GuiShared;
using ToolControlSystem.Wcf;
using Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;
using ToolControlGUI.Tools.Filters;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Interaction logic for AvailableFiltersControl.xaml
    /// </summary>
    public partial class AvailableFiltersControl : UserControl
    {
        public static readonly DependencyProperty AvailableFiltersProperty = DependencyProperty.Register("AvailableFilters", typeof(List<AbstractFilterCandidate>), typeof(AvailableFiltersControl), new UIPropertyMetadata(null));
        public List<AbstractFilterCandidate> AvailableFilters
        {
            get { return (List<AbstractFilterCandidate>)GetValue(AvailableFiltersProperty); }
            set { SetValue(AvailableFiltersProperty, value); }
        }

        /// <summary>
        /// InitializeComponent must run before Content is read, since Content is set by the loaded
        /// XAML.
        /// </summary>
        public AvailableFiltersControl()
        {
            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;
        }
    }
}
