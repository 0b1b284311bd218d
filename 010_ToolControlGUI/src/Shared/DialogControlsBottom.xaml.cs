/*
 * Exposes finish and cancel commands as dependency properties so a host can bind them, and points
 * the loaded content's DataContext at the control so its inner XAML binds to these commands.
 */
namespace ToolControlGUI.Shared {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Controls.Primitives;
    /// <summary>
    /// Interaction logic for DialogControlsBottom.xaml
    /// </summary>
    public partial class DialogControlsBottom : UserControl {
        public DialogControlsBottom() {
            // Must run first, because Content exists only once the XAML is loaded; because only
            // the inner content gets the new DataContext, the control keeps the DataContext it
            // inherits from its host.
            this.InitializeComponent();
            (this.Content as FrameworkElement).DataContext = this;
        }

        /// <summary>
        /// Registered without metadata, so the command is null until a host sets or binds it.
        /// </summary>
        public readonly static DependencyProperty FinishCommandProperty =
            DependencyProperty.Register("FinishCommand", typeof(ICommand), typeof(DialogControlsBottom));
        public ICommand FinishCommand {
            get {
                return (ICommand)GetValue(FinishCommandProperty);
            }
            set {
                SetValue(FinishCommandProperty, value);
            }
        }

        public readonly static DependencyProperty CancelCommandProperty =
            DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(DialogControlsBottom));
        public ICommand CancelCommand {
            get {
                return (ICommand)GetValue(CancelCommandProperty);
            }
            set {
                SetValue(CancelCommandProperty, value);
            }
        }
    }
}
