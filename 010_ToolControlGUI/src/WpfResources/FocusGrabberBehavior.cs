/*
 * Attached behavior that gives keyboard focus to an element when FocusAtNew becomes true. If the
 * element is not yet visible, it waits on IsVisibleChanged, focuses on the first change to
 * visible, and then unsubscribes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.WpfResources
{
    public static class FocusGrabberBehavior
    {
        public static readonly DependencyProperty FocusAtNewProperty = DependencyProperty.RegisterAttached("FocusAtNew", typeof(bool), typeof(FocusGrabberBehavior), new UIPropertyMetadata(false, OnFocusAtNewPropertyChanged));
        public static bool GetFocusAtNew(DependencyObject obj)
        {
            return (bool)obj.GetValue(FocusAtNewProperty);
        }

        public static void SetFocusAtNew(DependencyObject obj, bool value)
        {
            obj.SetValue(FocusAtNewProperty, value);
        }

        private static void OnFocusAtNewPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement textBox = (FrameworkElement)d;
            // A change to false does nothing. Because the callback runs only on a change, setting
            // true again requires an intervening false.
            if ((bool)e.NewValue)
            {
                if (!textBox.IsVisible) textBox.IsVisibleChanged += OnIsVisibleChanged;
                else
                {
                    textBox.Focus();
                    Keyboard.Focus(textBox);
                }
            }
        }

        private static void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement textBox = (FrameworkElement)sender;
            if (textBox.IsVisible)
            {
                // Unsubscribing here makes the focus grab happen once, rather than every time the
                // element is shown again.
                textBox.IsVisibleChanged -= OnIsVisibleChanged;
                textBox.Focus();
                Keyboard.Focus(textBox);
            }
        }
    }
}
