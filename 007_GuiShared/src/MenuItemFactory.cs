/*
 * Builds a menu item, gated by the remote-support permission, that opens the branded
 * remote-support web page in the system browser on Windows or Linux.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace GuiShared
{
    public static class MenuItemFactory
    {
        public static MainMenuItem CreateAllowRemoteSupportItem(IDeviceInfoBase info, string titleOverride = null)
        {
            // The address is read from the resource once, when the item is built, not on each
            // click; a resource that is not a string yields null here.
            string supportWebsite = info.GetResource("BrandedWebsite_RemoteSupport") as string;

            return new MenuItemWrappedAccess(titleOverride ?? GUIStrings.AllowRemoteSupport, info, Permissions.RemoteSupportAccess, ConditionLocations.MenuItemFactory_CreateAllowRemoteSupportItem, cb =>
            {
                try
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        Process.Start(new ProcessStartInfo(supportWebsite) { UseShellExecute = true }); // Must use ProcessStartInfo to successfully open a browser.
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        Process.Start("xdg-open", supportWebsite);
                    }
                    else
                    {
                        throw new NotSupportedException("Unsupported OS platform");
                    }
                }
                finally
                {
                    // The callback runs in finally, so it is invoked even when the platform is
                    // unsupported or the process fails to start, while the exception still
                    // propagates.
                    cb?.Invoke(null);
                }
            });
        }
    }
}
