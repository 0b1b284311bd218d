using System;
using System.Windows;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// The time chosen in a TimePicker before and after the change.
    /// </summary>
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent, TimeSpan? oldTime, TimeSpan? newTime)
            : base(routedEvent)
        {
            OldTime = oldTime;
            NewTime = newTime;
        }

        public TimeSpan? OldTime { get; }

        public TimeSpan? NewTime { get; }
    }
}
