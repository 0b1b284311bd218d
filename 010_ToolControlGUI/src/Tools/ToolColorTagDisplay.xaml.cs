/*
 * A user control that holds a nullable colour tag value as a bindable dependency property, default
 * null. It sets itself as the data context of its XAML content so that content can bind to
 * ColorTagValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ToolColorTagDisplay.xaml
    /// </summary>
    public partial class ToolColorTagDisplay : UserControl
    {
        public ToolColorTagDisplay()
        {
            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;
        }

        public static DependencyProperty ColorTagValueProperty = DependencyProperty.Register(nameof(ColorTagValue), typeof(int?), typeof(ToolColorTagDisplay), new UIPropertyMetadata(null));
        public int? ColorTagValue
        {
            set => SetValue(ColorTagValueProperty, value);
            get => (int?)GetValue(ColorTagValueProperty);
        }
    }
}
