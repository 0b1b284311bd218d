using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Fills the bar over the view model's MilliSecsToShow, then calls its OnElapsed once.
    /// </summary>
    public partial class ProgressBarOverlayView : UserControl
    {
        private bool mStarted;

        public ProgressBarOverlayView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (mStarted || !(DataContext is IProgressBarAnimated progress))
            {
                return;
            }

            mStarted = true;
            var fill = new DoubleAnimation(0, 100, TimeSpan.FromMilliseconds(progress.MilliSecsToShow));
            fill.Completed += (s, a) => progress.OnElapsed();
            Bar.BeginAnimation(ProgressBar.ValueProperty, fill);
        }
    }
}
