/*
 * Picks the brush that colours a drawer from its display state, checked in a fixed order of
 * priority. An open drawer, or one with no state, wins first, then a bad drawer state, then a
 * pending verify or confirm. After that the drawer's tool flags decide. When the converter
 * parameter is true, it shows the employee's own tool colour only where it differs from the
 * drawer's colour.
 */
namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    using Database.DisplayClasses;
    using GuiShared;
    using ToolControlGUI.WpfResources.Converters;
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;

    public class DrawerDisplayStateToColorConverter : IMultiValueConverter
    {
        /// <summary>
        /// Each brush is looked up once, from application resources, when the converter is created.
        /// FindResource throws if a key is missing.
        /// </summary>
        private readonly Brush DrawerOpen = (Brush)Application.Current.FindResource("StdAlertBrush");
        private readonly Brush NeedsConfirm = (Brush)Application.Current.FindResource("StdNeedsVerifyBrush");
        private readonly Brush DrawerAlert = (Brush)Application.Current.FindResource("BlackyCaneBrush");
        private readonly Brush DrawerToolAlert = (Brush)Application.Current.FindResource("CandyCaneBrush");
        private readonly Brush IssuedTool = (Brush)Application.Current.FindResource("StdWarningBrush");
        private readonly Brush IssuedToolMgdOut = (Brush)Application.Current.FindResource("StdMgdOutBrush");
        private readonly Brush AllGood = (Brush)Application.Current.FindResource("StdForegroundBrush");

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning UnsetValue makes WPF fall back instead of converting a bad binding value.
            if (ConverterUtils.ArrayHasBadBinding(values))
            {
                return DependencyProperty.UnsetValue;
            }

            var drawerStateDisplay = (DrawerStateDisplay)values[0];
            // The parameter must be a boxed bool, because any other value makes this cast throw.
            var forEmployee = (bool)parameter;
            if (drawerStateDisplay?.IsOpen ?? true)
            {
                return this.DrawerOpen;
            }
            else if (drawerStateDisplay.GeneratesBadDrawerStateStatus)
            {
                return this.DrawerAlert;
            }
            else if (drawerStateDisplay.HasPendingVerifyOrConfirm)
            {
                return this.NeedsConfirm;
            }
            else
            {
                // Tool flags are checked from highest to lowest priority: needs verify or confirm,
                // then alerted, then issued, then managed out of the box. AllGood is used when
                // none is set.
                var brush = drawerStateDisplay.HasNeedsVerifyOrConfirmTools ? this.NeedsConfirm :
                            drawerStateDisplay.HasAlertedTool ? this.DrawerToolAlert :
                            drawerStateDisplay.HasIssuedTools ? this.IssuedTool :
                            drawerStateDisplay.HasIssuedToolsManagedOutOfBox ? this.IssuedToolMgdOut : this.AllGood;
                if (forEmployee)
                {
                    if (drawerStateDisplay.EmployeeIsValid)
                    {
                        var eBrush = drawerStateDisplay.EmployeeHasNeedsVerifyOrConfirmTools ? this.NeedsConfirm :
                            drawerStateDisplay.EmployeeHasAlertedTool ? this.DrawerToolAlert :
                            drawerStateDisplay.EmployeeHasIssuedTools ? this.IssuedTool :
                            drawerStateDisplay.EmployeeHasIssuedToolsManagedOutOfBox ? this.IssuedToolMgdOut : this.AllGood;
                        // If the drawer has issued tools and so does the employee, both brushes
                        // are IssuedTool and the result is Transparent. If the employee instead
                        // has an alerted tool, the result is DrawerToolAlert.
                        return brush == eBrush ? Brushes.Transparent : eBrush;
                    }
                    else
                    {
                        // An invalid employee shows nothing in employee mode.
                        return Brushes.Transparent;
                    }
                }

                return brush;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The binding must be one-way, because converting back always throws.
            throw new NotImplementedException();
        }
    }
}
