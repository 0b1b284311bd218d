/*
 * Code-behind for the scheduled report view. It restricts a number text box to digits, commits
 * that box's binding on Return, and builds a row of seven day-of-week check boxes in code. Each
 * check box binds to a WeekDays entry indexed by day of week, and keyboard focus moves to the
 * description box once the control loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Globalization;

namespace ToolControlGUI.Subscriptions.ScheduledReports
{
    /// <summary>
    /// Interaction logic for ScheduleReportView.xaml
    /// </summary>
    public partial class ScheduleReportView
    {
        public ScheduleReportView()
        {
            InitializeComponent();
            FillDaysOfWeek();
        }

        /// <summary>
        /// Return pushes the typed text to the bound source at once instead of waiting for the
        /// binding's normal trigger. Space is swallowed so the digit-only box cannot gain blanks.
        /// </summary>
        private void ReportsOnTimeNumberBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ( sender is TextBox tb )
            {
                if ( e.Key == Key.Return )
                {
                    var exp = BindingOperations.GetBindingExpression(tb, TextBox.TextProperty);
                    exp?.UpdateSource();
                }
                else if ( e.Key == Key.Space )
                {
                    e.Handled = true;
                }
            }
        }

        private void ReportsOnTimeNumberBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var txt = e.Text;
            // Any non-digit character rejects the whole composed input, e.g. "4a" is refused even
            // though its first character is a digit.
            for ( var i = 0; i < txt.Length; ++i )
            {
                if ( !Char.IsDigit(txt[ i ]) )
                {
                    e.Handled = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Pasting is blocked because clipboard text would bypass the per-character digit check.
        /// </summary>
        private void TextBoxPreviewExecutedDisablePaste(object sender, ExecutedRoutedEventArgs e)
        {
            if ( e.Command == ApplicationCommands.Paste )
            {
                e.Handled = true;
                return;
            }
        }

        private void FillDaysOfWeek()
        {
            // Returns if the panel already has children, so the seven columns are never added
            // twice.
            if ( ReportsDaysOfWeekStackPanel.Children.Count > 0 )
            {
                return;
            }
            var startDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            var dayNames = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
            for ( var i = 0; i < 7; ++i )
            {
                var day = new StackPanel
                {
                    Orientation = Orientation.Vertical,
                    Margin = new Thickness(5)
                };
                var label = new TextBlock
                {
                    Text = dayNames[ (int) startDay ],
                    FontWeight = FontWeights.Normal,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                day.Children.Add(label);
                var chk = new CheckBox
                {
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                // The index is the DayOfWeek value, with Sunday as 0, not the column position, so
                // WeekDays keeps the same meaning whatever day the culture puts first.
                var bindday = new Binding(String.Format("WeekDays[{0}]", (int)startDay));
                bindday.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                chk.SetBinding(ToggleButton.IsCheckedProperty, bindday);
                day.Children.Add(chk);
                ++startDay;
                // Wraps past Saturday, e.g. with Monday first the columns run Monday to Saturday
                // and end with Sunday, binding indexes 1 to 6 and then 0.
                if ( (int) startDay > 6 )
                {
                    startDay = DayOfWeek.Sunday;
                }
                ReportsDaysOfWeekStackPanel.Children.Add(day);
            }
        }

        private void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(this.DescriptionTextBox);
        }
    }
}
