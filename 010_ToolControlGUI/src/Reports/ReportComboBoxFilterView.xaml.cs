/*
 * Keeps a filter popup open while the pointer is over the filter box or its list of options, and
 * closes it half a second after the box gets focus or the pointer moves away. The close only
 * happens if, when the timer fires, the pointer is over neither control. Getting focus also opens
 * the popup if it is closed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System;
using System.Windows.Threading;

namespace ToolControlGUI.Reports
{
   /// <summary>
   /// Interaction logic for ReportComboBoxFilterView.xaml
   /// </summary>
   public partial class ReportComboBoxFilterView : UserControl
   {
      private DispatcherTimer mFilterDelayTimer;

      public ReportComboBoxFilterView()
      {
         InitializeComponent();

         mFilterDelayTimer = new DispatcherTimer();
         // The half-second delay gives the pointer time to move from the box into the popup list
         // before the popup is judged abandoned.
         mFilterDelayTimer.Interval = TimeSpan.FromSeconds(0.5);
      }

      private void OnFilterBoxGotFocus(object sender, RoutedEventArgs e)
      {
         // Only starts the close countdown when focus arrived without the pointer over either
         // control, e.g. by keyboard.
         if (PotentialFilters.IsMouseOver == false &&
            FilterBox.IsMouseOver == false)
         {
            mFilterDelayTimer.Tick += OnFilterDelayTimerExpired;
            mFilterDelayTimer.Start();
         }
         if (FilterPopUp.IsOpen == false)
         {
            FilterPopUp.IsOpen = true;
         }
      }

      private void OnMoveAway(object sender, RoutedEventArgs e)
      {
         mFilterDelayTimer.Tick += OnFilterDelayTimerExpired;
         mFilterDelayTimer.Start();
      }

      private void OnFilterDelayTimerExpired(object sender, EventArgs e)
      {
         mFilterDelayTimer.Stop();
         // The handler detaches itself so each arming produces one check; every arming attaches it
         // again before starting.
         mFilterDelayTimer.Tick -= OnFilterDelayTimerExpired;
         if (PotentialFilters.IsMouseOver == false &&
               FilterBox.IsMouseOver == false)
         {
            FilterPopUp.IsOpen = false;
         }
      }
   }
}
