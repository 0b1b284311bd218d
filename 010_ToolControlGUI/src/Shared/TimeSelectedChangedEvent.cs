/*
 * Delegate for handlers of a time-selection change; it receives the sender and routed event args.
 */
using System.Windows;

namespace ToolControlGUI.Shared
{
    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);
}
