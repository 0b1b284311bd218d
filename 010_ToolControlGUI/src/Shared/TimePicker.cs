using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// A text box for a time of day (h:mm); SelectedTime holds the time typed, null while the text
    /// is no time. TimeSelectedChanged is raised when it changes.
    /// </summary>
    public class TimePicker : UserControl
    {
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register(nameof(SelectedTime), typeof(TimeSpan?),
            typeof(TimePicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedTimeChanged));

        public static readonly RoutedEvent TimeSelectedChangedEvent = EventManager.RegisterRoutedEvent(nameof(TimeSelectedChanged),
            RoutingStrategy.Bubble, typeof(TimeSelectedChangedEventHandler), typeof(TimePicker));

        private readonly TextBox mTextBox = new TextBox();

        public TimePicker()
        {
            Content = mTextBox;
            mTextBox.LostFocus += (sender, e) =>
            {
                SelectedTime = TimeSpan.TryParseExact(mTextBox.Text.Trim(), @"h\:mm", CultureInfo.InvariantCulture, out TimeSpan time)
                    ? time : (TimeSpan?)null;
            };
        }

        public TimeSpan? SelectedTime
        {
            get { return (TimeSpan?)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        public event TimeSelectedChangedEventHandler TimeSelectedChanged
        {
            add { AddHandler(TimeSelectedChangedEvent, value); }
            remove { RemoveHandler(TimeSelectedChangedEvent, value); }
        }

        private static void OnSelectedTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (TimePicker)d;
            var newTime = (TimeSpan?)e.NewValue;
            picker.mTextBox.Text = newTime?.ToString(@"h\:mm", CultureInfo.InvariantCulture) ?? string.Empty;
            picker.RaiseEvent(new TimeSelectedChangedRoutedEventArgs(TimeSelectedChangedEvent, (TimeSpan?)e.OldValue, newTime));
        }
    }
}
