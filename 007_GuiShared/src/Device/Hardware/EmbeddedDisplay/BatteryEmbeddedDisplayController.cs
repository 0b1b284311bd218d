/*
 * Builds a battery status page for the embedded display as one string of fixed-width lines, and
 * redraws it when the monitor reports a new selected battery. The constructor subscribes to the
 * monitor's PropertyChanged and draws once right away. Dispose unsubscribes before the base
 * controller is torn down. OK and RightArrow flip the monitor's selected index between 0 and 1,
 * which leads to the change notification that triggers a redraw. Other buttons fall through to the
 * base controller.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Common;
using GuiShared.Device.Hardware.BatteryStatus;
using ToolControlSystem.Enums;


namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
    class BatteryEmbeddedDisplayController : EmbeddedDisplayController
    {
        readonly BatteryStatusMonitor mBatteryStatusMonitor;
        readonly string mLineFormatString;
        public BatteryEmbeddedDisplayController(BatteryStatusMonitor batteryMonitor, IDisplayManagerBase info, ICommand closeOverlayCommand) : 
            base(info, closeOverlayCommand, string.Empty, minimumDisplayTextReservedLines: 10, forceScrollingEnabled: true)
        {
            mBatteryStatusMonitor = batteryMonitor;
            if(mBatteryStatusMonitor != null)
            {
                mBatteryStatusMonitor.PropertyChanged += OnBatteryStatusMonitorPropertyChanged;
            }
            // Builds a left-aligned padding format two columns narrower than the display. For 16
            // columns it yields {0, -14}, so "Batt 1  ◀▶" (10 characters) gains four trailing
            // spaces. Alignment only pads and never truncates. This field must be set before the
            // BatteryUpdated call below, because every line is formatted with it.
            mLineFormatString = $@"{{0, -{info.EmbeddedDisplay.DisplayColumns - 2}}}";
            BatteryUpdated();
        }

        public override void Dispose()
        {
            if(mBatteryStatusMonitor != null)
            {
                mBatteryStatusMonitor.PropertyChanged -= OnBatteryStatusMonitorPropertyChanged;
            }
            base.Dispose();
        }

        void OnBatteryStatusMonitorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only notifications named SelectedBattery redraw the page; any other property name
            // from the monitor is ignored.
            if(string.Equals(e.PropertyName, nameof(BatteryStatusMonitor.SelectedBattery)))
            {
                BatteryUpdated();
            }
        }


        public override bool OnButtonPressed(EmbeddedDisplayButtons button)
        {
            void ToggleSelectedBattery()
            {
                if(mBatteryStatusMonitor != null)
                {
                    // Index 0 becomes 1, and any other index, including 1, becomes 0, so the
                    // selection alternates between two batteries.
                    if(mBatteryStatusMonitor.SelectedBatteryIndex == 0)
                    {
                        mBatteryStatusMonitor.SelectedBatteryIndex = 1;
                    }
                    else
                    {
                        mBatteryStatusMonitor.SelectedBatteryIndex = 0;
                    }
                }
            }

            // OK and RightArrow both toggle and report the press as handled; every other button
            // goes to the base controller.
            switch (button)
            {
                case EmbeddedDisplayButtons.OkButton:
                    ToggleSelectedBattery();
                    return true;
                case EmbeddedDisplayButtons.RightArrow:
                    ToggleSelectedBattery();
                    return true;
            }

            return base.OnButtonPressed(button);
        }

        private void BatteryUpdated()
        {
            string FormatLine(string line)
            {
                return string.Format(mLineFormatString, line);
            }

            // The null-conditional covers both a missing monitor and no selected battery, and
            // either case drops to the waiting placeholder in the else branch.
            if (mBatteryStatusMonitor?.SelectedBattery != null)
            {
                var selectedBattery = mBatteryStatusMonitor.SelectedBattery;

                // Lines are appended with no separators, so each entry's width comes only from the
                // padding in FormatLine.
                StringBuilder sb = new StringBuilder(FormatLine($"Batt {selectedBattery.Slot}  ◀▶"));

                if(selectedBattery.BatteryState == BatteryState.PowerFaultDisconnected)
                {
                    sb.Append(FormatLine("PW FAULT-DISCON"));
                }
                else
                {
                    sb.Append(FormatLine($"{selectedBattery.BatteryState}"));
                }

                // Errors are checked in a fixed priority and only the first match is shown. A
                // safety error takes two lines, its text and then its code.
                if (selectedBattery.HasFailedError)
                {
                    sb.Append(FormatLine("FAILED 126-1443"));
                }
                else if (selectedBattery.HasChargeError)
                {
                    sb.Append(FormatLine("CHG ERR 125-1443"));
                }
                else if (selectedBattery.HasDataError)
                {
                    sb.Append(FormatLine("DAT ERR 124-1443"));
                }
                else if (selectedBattery.HasSafetyError)
                {
                    sb.Append(FormatLine($"NEEDS CHARGE"));
                    sb.Append(FormatLine("134-1443"));
                }

                var powerNotGoodText = mBatteryStatusMonitor.Status.PowerNotGoodText;
                if (!string.IsNullOrEmpty(powerNotGoodText))
                {
                    sb.Append(FormatLine(powerNotGoodText));
                }

                if (selectedBattery.BatteryIsPresent)
                {
                    // Right-aligned fields keep the columns steady: 85 percent with level 1200 of
                    // capacity 2400 becomes " 85% 1200/2400".
                    sb.Append(FormatLine($"{selectedBattery.ChargePercentage,3}% {selectedBattery.ChargeLevel,4}/{selectedBattery.ChargeCapacity,4}"));
                    // Joins the manufacturing date as yyyyMMdd with the serial number from its
                    // ninth character onward; a null serial number shows ??? instead.
                    sb.Append(FormatLine($"{selectedBattery.ManufacturingDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + (selectedBattery.SerialNumber?.Substring(8) ?? "???")}"));
                    sb.Append(FormatLine(selectedBattery.TemperatureDisplay));


                }

                // DateTime.MinValue marks a battery that has never reported and is shown as No
                // data. Otherwise the timestamp is split across a date line and a time line.
                if (selectedBattery.LastUpdatedTime == DateTime.MinValue)
                {
                    sb.Append(FormatLine($"No data"));
                }
                else
                {
                    sb.Append(FormatLine($"@ {selectedBattery.LastUpdatedTime.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}"));
                    sb.Append(FormatLine($"  {selectedBattery.LastUpdatedTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture)} UTC"));
                }

                TextUpdated(sb.ToString());
            }
            else
            {
                TextUpdated(FormatLine($"Batteries") +
                    FormatLine($"Please wait"));
            }
        }
    }
}
