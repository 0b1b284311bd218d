/*
 * Decides at startup whether this GUI type may run under the current license. It tries the service
 * when the local license is missing or weak, then either continues at once or shows a message
 * overlay first. Check reads the license through a LicenseGetter, falls back to a fresh getter's
 * ForceGetFromService, and sorts the result by days until expiration. IsGuiTypeLicensed and
 * IsGuiTypeExpiredDemo map each GuiTypes value to the matching license flag.
 */
using System;
using System.Windows;
using GuiShared;
using GuiShared.FileManagement;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using static ToolControlSystem.LicensingHelper;

namespace ToolControlGUI.Licensing
{
	public static class LicenseCheck
	{
		/// <summary>
		/// Days to expiry at or below this count trigger both the service retry and the warning
		/// message.
		/// </summary>
		private const int DAYS_OF_WARNING = 30;

		/// <summary>
		/// callback continues normal startup; shutdownCallback goes to the overlay only when the
		/// app is unlicensed, and may be null.
		/// </summary>
		public static void Check( IDisplayManagerInfo info, Action callback, Action shutdownCallback = null )
		{
			LicenseInfo result = null;
			LicenseGetter getter = new LicenseGetter( info, info.GuiType );

			// Try to get license locally and check it
			try
			{
				result = getter.LicenseInfo;
			}
			catch ( Exception exception )
			{
				Common.Log.Write
				(
					Common.Log.Type.Error,
					string.Format( "First License Get {0}", exception )
				);
			}	// try

			// If not provisioned, force a check to talk with the service
			try
			{
				// The service is contacted only when the local result fails IsAllGood (null, type
				// unlicensed, or 30 days or fewer left) and the getter did not already fetch from
				// the service; a null reply keeps the local result.
				if ( !IsAllGood( result, info.GuiType ) && !getter.DownloadedFromService )
				{
					LicenseInfo possibleNew = new LicenseGetter( info, info.GuiType ).ForceGetFromService();

					// Yes, check again
					if( possibleNew != null )
					{
						result = possibleNew;
					}
				}
			}
			catch ( Exception exception )
			{
				Common.Log.Write
				(
					Common.Log.Type.Error,
					string.Format( "Force Service License Get {0}", exception )
				);
			}	// try

			// Now check the results
			string notAllowedMessage = null;
			bool shuttingDown = false;
			// A null license gives null days, which the first branch treats as unlicensed.
			int? daysUntilExpiration = (null == result) ? (int?)null : result.DaysUntilExpiration( DateTime.Now );
			if
			(
				( null == daysUntilExpiration ) ||
				( false == IsGuiTypeLicensed( result, info.GuiType ) )
			)
			{
				// APPLICATION NOT LICENSED
				shuttingDown = true;
				// With a null license IsGuiTypeExpiredDemo returns false, so the Unlicensed text
				// is chosen.
				notAllowedMessage =
					( IsGuiTypeExpiredDemo( result, info.GuiType ) ) ?
					GUIStrings.DemoExpired :
					GUIStrings.Unlicensed;
			}	// if ((null == daysUntilExpiration) || (false == IsGuiTypeLicensed(result, info.GuiType)))
			else if ( daysUntilExpiration < 0 )
			{
				// APPLICATION LICENSE EXPIRED
				notAllowedMessage = GUIStrings.LicenseExpired;
			}	// else if (daysUntilExpiration < 0)
			else if ( daysUntilExpiration <= DAYS_OF_WARNING )
			{
				// still fill out a message
				notAllowedMessage = string.Format
				(
					GUIStrings.LicenseExpirationWarning,
					daysUntilExpiration
				) + "";
			}

			// Example: 10 days left gives the warning text, and since shuttingDown stays false the
			// overlay gets callback; -1 gives the expired text, also with callback; 45 days leaves
			// the message null and callback runs at once.
			if ( null != notAllowedMessage )
			{
				new MessageOverlayVM
				(
					notAllowedMessage + " " + GUIStrings.ContactSystemAdministrator,
					info,
					( shuttingDown ) ? shutdownCallback : callback
				).Launch();
			}	// if (null != notAllowedMessage)
			else
			{
				callback?.Invoke();
			}	// else
		}   // Check

		private static bool IsAllGood( LicenseInfo licenseInfo, GuiTypes guiType )
		{
			return
			(
			    ( null != licenseInfo ) &&
				( IsGuiTypeLicensed( licenseInfo, guiType ) ) &&
				( licenseInfo.DaysUntilExpiration( DateTime.Now ) > DAYS_OF_WARNING )
			);
		}   // IsAllGood

		public static bool IsGuiTypeLicensed( LicenseInfo licenseInfo, GuiTypes guiType )
		{
            if ( null == licenseInfo )
            {
				return false;
			}	// if (null == licenseInfo)

			// An unlisted GuiTypes value throws, and the call in Check's final classification is
			// not inside a try, so that exception leaves Check.
			switch ( guiType )
            {
				case GuiTypes.ServiceConfig:
					return licenseInfo.AllowServiceInstallation;

				case GuiTypes.ToolCrib:
					return licenseInfo.AllowToolCribInstance;

				case GuiTypes.AdminClient:
				case GuiTypes.Device:
				case GuiTypes.LockerHub:
                case GuiTypes.Portal:
				case GuiTypes.KeylessEntry:
				case GuiTypes.RotaryTambour:
					// These types need no license flag and count as licensed whenever a license
					// exists.
					return true;

				default:
					throw new NotImplementedException( guiType.ToString() );
			}	// switch (guiType)
		}   // IsGuiTypeLicensed

		public static bool IsGuiTypeExpiredDemo( LicenseInfo licenseInfo, GuiTypes guiType )
		{
			if ( null == licenseInfo )
			{
				return false;
			}   // if (null == licenseInfo)

			switch ( guiType )
			{
				case GuiTypes.ServiceConfig:
					return licenseInfo.IsServiceDemoExpired;

				case GuiTypes.ToolCrib:
					return licenseInfo.IsToolCribInstanceDemoExpired;

				case GuiTypes.AdminClient:
				case GuiTypes.Device:
				case GuiTypes.LockerHub:
				case GuiTypes.Portal:
				case GuiTypes.KeylessEntry:
				case GuiTypes.RotaryTambour:
					// Types with no demo flag are never reported as expired demos.
					return false;

				default:
					throw new NotImplementedException( guiType.ToString() );
			}   // switch (guiType)
		}   // IsGuiTypeExpiredDemo
	}   // class LicenseCheck
}   // namespace ToolControlGUI.Licensing
