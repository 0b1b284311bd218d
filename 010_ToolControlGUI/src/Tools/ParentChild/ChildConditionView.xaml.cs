/*
 * Code-behind for a WPF user control that shows a child condition. It makes itself the data
 * context of its root element, so the XAML can bind straight to its two dependency properties,
 * ToolChange and Condition.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Tools.ParentChild
{
    public partial class ChildConditionView : UserControl
    {
        public ChildConditionView()
        {
            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;
        }

        public static DependencyProperty ToolChangeVmProperty = DependencyProperty.Register("ToolChange", typeof(ToolChangeVM), typeof(ChildConditionView), new UIPropertyMetadata(null));
        public ToolChangeVM ToolChange
        {
            get { return (ToolChangeVM)GetValue(ToolChangeVmProperty); }
            set { SetValue(ToolChangeVmProperty, value); }
        }

        public static DependencyProperty ConditionProperty = DependencyProperty.Register("Condition", typeof(ChildConditions), typeof(ChildConditionView), new UIPropertyMetadata(ChildConditions.OK));

        public ChildConditions Condition
        {
            get { return (ChildConditions)GetValue(ConditionProperty); }
            set { SetValue(ConditionProperty, value); }
        }
    }
}
