/*
 * A user scan prompt that only allows scans whose source passes the device's badge-source
 * exclusion check.
 */
using GuiShared.ViewModels;
using System;

namespace GuiShared.Device.Employees;
public class DeviceBadgeScanRequestVM : UserScanRequestVM
{
    public DeviceBadgeScanRequestVM(string userPrompt, Action<string> callback, IDeviceInfoBase info, int milliSecToShow = 10000,
        bool speakUserPrompt = false) : base(userPrompt, callback, info, milliSecToShow, speakUserPrompt: speakUserPrompt, shouldAllowScan: (data) => data.IsValidBadgeScanData(info)) { }
}
