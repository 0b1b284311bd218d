/*
 * A WPF user control with two bindable dependency properties, ShowOkay (default false) and
 * ConditionViewCondition (default NoCondition). The constructor makes the control itself the data
 * context of its XAML content, so that content binds straight to those two properties.
 */
using System.Windows;
using System.Windows.Controls;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ConditionView.xaml
    /// </summary>
    public partial class ConditionView : UserControl
    {
        public bool ShowOkay
        {
            get => (bool)GetValue(ShowOkayProperty);
            set => SetValue(ShowOkayProperty, value);
        }

        public ConditionViewTypes ConditionViewCondition
        {
            get => (ConditionViewTypes)GetValue(ConditionViewConditionProperty);
            set => SetValue(ConditionViewConditionProperty, value);
        }

        public ConditionView()
        {
            // Content is filled in by InitializeComponent, so it must run before the DataContext
            // assignment that follows.
            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;
        }

        /// <summary>
        /// The metadata defaults apply until a binding or a setter supplies a value.
        /// </summary>
        public static DependencyProperty ShowOkayProperty = DependencyProperty.Register(nameof(ShowOkay), typeof(bool), typeof(ConditionView), new UIPropertyMetadata(false));
        public static DependencyProperty ConditionViewConditionProperty = DependencyProperty.Register(nameof(ConditionViewCondition), typeof(ConditionViewTypes), typeof(ConditionView), new UIPropertyMetadata(ConditionViewTypes.NoCondition));
    }
}
