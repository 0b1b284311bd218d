namespace ToolControlDevice.Tools
{
    using Common;
    using ToolControlGUI;
    using ToolControlGUI.Shared;
    using ToolControlGUI.Shared.Importers;
    using ToolControlGUI.Tools.Importer;
    using ToolControlSystem;
    using ToolControlSystem.Enums;
    using ToolControlSystem.LocalizedText;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// View model for an overlay which launches a 
    /// <see cref="ToolImporter"/>.
    /// </summary>
    public class ToolImporterWrapperVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Device info object exposed by the device this overlay is
        /// displayed on.
        /// </summary>
        private readonly IDeviceInfo mInfo;

        /// <summary>
        /// Called after the overlay has been activated and finished.
        /// </summary>
        private readonly Action mChainCallback = null;

        /// <summary>
        /// Backing field for <see cref="MessageText"/>.
        /// </summary>
        private string mMessageText = null;

        /// <summary>
        /// Gets or sets the text displayed in the body of the overlay, once
        /// it has been activated.
        /// </summary>
        public string MessageText
        {
            get
            {
                return this.mMessageText;
            }

            set
            {
                this.mMessageText = value;
                this.OnPropertyChanged(nameof(this.MessageText));
            }
        }

        /// <summary>
        /// Initializes a new <see cref="ToolImporterWrapperVM"/>.
        /// </summary>
        /// <param name="title">Initial title of the overlay.</param>
        /// <param name="info">Device info object exposed by the device.</param>
        /// <param name="chainCallback">Called after the overlay has been activated and finished.</param>
        public ToolImporterWrapperVM(string title, IDeviceInfo info, Action chainCallback) :
            base(title, info, HelpMenuKey.OverlayToolImporterImportTool, false)
        {
            this.mInfo = info;
            this.mChainCallback = chainCallback;
        }

        /// <summary>
        /// Activates a new <see cref="ToolImporter"/>.
        /// </summary>
        public override void Activate()
        {
            // Without a logged-in employee there are no permissions to check, so the overlay stays
            // open with no message set and no importer started.
            if (!this.mInfo.IsEmployeeLoggedIn)
            {
                return;
            }
            ToolImporter importer = new ToolImporter(this.mInfo.DeviceLocation.Id, this.mInfo);
            // Permissions are checked first; ImportImmediately runs only when they suffice,
            // otherwise the lambda shows a refusal and logs the missing ones.
            importer.StartImportProcessWithPermissionsCheck(
                this.mInfo.CurrentEmployeePermissionsAtDevice,
                this.ImportImmediately,
                (List<Permissions> requiredPermissions) =>
                {
                    this.MessageText = GUIStrings.InsufficientPermissions;
                    // The log lists only the required permissions the employee lacks, found by
                    // indexing the device permission array with each enum value.
                    Log.Write($"Employee {this.mInfo.CurrentEmployee.Id} ({this.mInfo.CurrentEmployee.DisplayName}) did not have required permissions {string.Join(",", requiredPermissions.Where(p => !this.mInfo.CurrentEmployeePermissionsAtDevice[(int)p]))}");
                });
        }

        /// <summary>
        /// Runs the base behavior, then invokes the chain callback, if one was specified.
        /// </summary>
        protected override void OnFinished()
        {
            // The base finish runs before the chain callback, so whatever is chained sees the
            // overlay already finished.
            base.OnFinished();
            this.mChainCallback?.Invoke();
        }

        private void ImportImmediately(AbstractImporter importer)
        {
            // The message is set before the import is queued in the background, so the user is
            // told how to leave while the import runs.
            this.MessageText = GUIStrings.PressCloseToExit;
            // The permission check already passed in Activate, so the background task runs the
            // import without checking again.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.BCInsufficient, this.mInfo, importer.StartImportProcessWithoutPermissionCheck, null);
            Log.Write($"Employee {this.mInfo.CurrentEmployee.Id} ({this.mInfo.CurrentEmployee.DisplayName}) has permissions ... launching");
        }
    }
}
