/*
 * Keeps the filter popup open while the filter box has focus, and closes it half a second after a
 * close check is scheduled if the mouse is then over neither the filter box nor the candidate
 * list. One timer is shared by both handlers. Each start hooks the expiry handler and each expiry
 * unhooks it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ToolControlGUI.Shared.SelectorLists
{
    /// <summary>
    /// Interaction logic for ComboBoxFilterView.xaml
    /// </summary>
    public partial class ComboBoxFilterView : UserControl
    {
        private DispatcherTimer mFilterPopupDelayTimer;

        public ComboBoxFilterView()
        {
            this.InitializeComponent();

            this.mFilterPopupDelayTimer = new DispatcherTimer();
            // The half-second wait gives the pointer time to reach the list or the box; the expiry
            // handler checks the mouse again before it closes anything.
            this.mFilterPopupDelayTimer.Interval = TimeSpan.FromSeconds(.5);
        }

        private void OnFilterBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // The close check is scheduled only when the mouse is over neither the box nor the
            // list, so focus gained by clicking there does not start the timer.
            if (this.PotentialFilters.IsMouseOver == false && this.FilterBox.IsMouseOver == false)
            {
                this.mFilterPopupDelayTimer.Tick += OnFilterPopupDelayTimerExpired;
                this.mFilterPopupDelayTimer.Start();
            }

            if (this.FilterPopUp.IsOpen == false) this.FilterPopUp.IsOpen = true;
        }

        private void OnMoveAway(object sender, RoutedEventArgs e)
        {
            this.mFilterPopupDelayTimer.Tick += OnFilterPopupDelayTimerExpired;
            this.mFilterPopupDelayTimer.Start();
        }

        private void OnFilterPopupDelayTimerExpired(object sender, EventArgs e)
        {
            // Stopping and unhooking here makes each start produce a single close check.
            this.mFilterPopupDelayTimer.Stop();
            this.mFilterPopupDelayTimer.Tick -= OnFilterPopupDelayTimerExpired;
            if (this.PotentialFilters.IsMouseOver == false && this.FilterBox.IsMouseOver == false)
            {
                this.FilterPopUp.IsOpen = false;
            }
        }
    }
}
