/*
 * User control that exposes an overlay manager through the Overlay dependency property, null by
 * default, and binds its inner content to itself.
 */
using GuiShared;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
    public partial class OverlayManagerView : UserControl
    {
        #region Construction ...

        public OverlayManagerView()
        {
            // InitializeComponent must create a FrameworkElement as Content before the next line;
            // setting DataContext there, not on the control, keeps the context the control
            // inherits from its parent.
            InitializeComponent();

            (Content as FrameworkElement).DataContext = this;
        }

        #endregion

        #region Properties ...

        public OverlayManager Overlay
        {
            get { return (OverlayManager)GetValue(OverlayProperty); }
            set { SetValue(OverlayProperty, value); }
        }

        public static DependencyProperty OverlayProperty =
            DependencyProperty.Register("Overlay", typeof(OverlayManager), typeof(OverlayManagerView), new UIPropertyMetadata(null));

        #endregion
    }
}
