/*
 * A user control exposing a bindable ActiveFilters collection view, with null as the default. The
 * constructor sets the DataContext of the root content, not of the control, so the XAML inside
 * binds to the control's own property while the parent's DataContext still feeds the binding of
 * ActiveFilters.
 */
using ToolControlGUI.PersonalTools;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GuiShared;
using ToolControlSystem.Wcf;
using Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;
using ToolControlGUI.Tools.Filters;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Interaction logic for ActiveFiltersControl.xaml
    /// </summary>
    public partial class ActiveFiltersControl : UserControl
    {
        public static readonly DependencyProperty ActiveFiltersProperty = DependencyProperty.Register("ActiveFilters", typeof(ICollectionView), typeof(ActiveFiltersControl), new UIPropertyMetadata(null));
        public ICollectionView ActiveFilters
        {
            get { return (ICollectionView)GetValue(ActiveFiltersProperty); }
            set { SetValue(ActiveFiltersProperty, value); }
        }

        /// <summary>
        /// InitializeComponent must run first, because Content is only set once the XAML has
        /// loaded.
        /// </summary>
        public ActiveFiltersControl()
        {
            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;
        }       
    }
}
