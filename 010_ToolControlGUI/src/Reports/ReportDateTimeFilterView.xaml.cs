/*
 * Commits the days, hours or minutes text box to its bound source when Return is pressed in that
 * box. The three binding expressions are captured once at construction and reused on every key
 * press.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Reports
{
   /// <summary>
   /// Interaction logic for ReportDateTimeFilterView.xaml
   /// </summary>
   public partial class ReportDateTimeFilterView : UserControl
   {
      private System.Windows.Data.BindingExpression mDaysBinding;
      private System.Windows.Data.BindingExpression mHoursBinding;
      private System.Windows.Data.BindingExpression mMinutesBinding;

      public ReportDateTimeFilterView()
      {
         InitializeComponent();

         // Taken after InitializeComponent, because the text boxes and their bindings exist only
         // once the XAML has loaded.
         mDaysBinding = DaysValue.GetBindingExpression(TextBox.TextProperty);
         mHoursBinding = HoursValue.GetBindingExpression(TextBox.TextProperty);
         mMinutesBinding = MinutesValue.GetBindingExpression(TextBox.TextProperty);

      }

      private void OnKeyUp(object sender, KeyEventArgs e)
      {
         if (e.Key == Key.Return)
         {
            // The case labels must match the XAML control names; a key press in any other sender
            // is ignored.
            String name = (sender as TextBox).Name;
            switch (name)
            {
               case "DaysValue":
                  // UpdateSource pushes the current text to the source immediately, without
                  // waiting for the binding's usual update trigger.
                  mDaysBinding.UpdateSource();
                  break;
               case "HoursValue":
                  mHoursBinding.UpdateSource();
                  break;
               case "MinutesValue":
                  mMinutesBinding.UpdateSource();
                  break;
               default:
                  break;
            }
            
         }
      }
   }
}
