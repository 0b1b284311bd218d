/*
 * Presents one location's share of a kit's children for physical inspection, under a title naming
 * the location, the kit and the kit's filled-in identifiers. The constructor publishes
 * UserScanIgnoreEvent true, and OnFinished publishes false, so the two form a pair around the
 * overlay's lifetime. The finish command is always enabled and sets Accept before the base finish
 * runs. A non-null location also raises a sound request that carries the location's display name.
 */
using Common.EventAggregator.Events;
using static GuiShared.Events;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Verifications;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Windows.Data;

namespace ToolControlGUI.Tools.ParentChild
{
    /// <summary>
    /// Overlay that lists one location's children for the user to inspect physically. Finishing
    /// always counts as Accept.
    /// </summary>
    public class ParentLocationInspectionOverlayVM : AbstractStandardDeviceOverlayVM
    {
        #region Properties

        private CollectionViewSource mKitToolsCollectionViewSource;

        public ICollectionView KitToolsCollectionView { get; private set; }
        public override string UserInstructions { get; protected set; }
        public string EmptyKitWarning { get; }
        public bool IsKitEmpty { get; }

        #endregion Properties

        #region Constructors

        public ParentLocationInspectionOverlayVM(IDisplayManagerInfo info,
                                                 ToolParentDisplay tool,
                                                 List<ToolInstanceDisplay> children,
                                                 WcfLocationGeneric locationGeneric,
                                                 Action<OverlayFinishTypes> onFinishedCallback)
                                             : base(string.Empty, info, HelpMenuKey.ScanProcedure, false, onFinishedCallback: onFinishedCallback)

        {
            // For the catch-all group the location is null, so nothing follows the colon in the
            // first line.
            UserInstructions = BuildTitleString(tool, locationGeneric);
            EmptyKitWarning = GUIStrings.KitIsEmpty;

            // IsKitEmpty and EmptyKitWarning are exposed for the view; an empty list still opens
            // the overlay.
            IsKitEmpty = children.Count == 0;

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mKitToolsCollectionViewSource = new CollectionViewSource { Source = children };
                KitToolsCollectionView = mKitToolsCollectionViewSource.View;
                // The path starts from ToolInstanceDisplay, so it needs the extra Tool segment
                // that the ToolDisplay path in ChildReturnOverlayVM does not.
                KitToolsCollectionView.SortDescriptions.Add(new SortDescription("Tool.MasterTool.PartNumber", ListSortDirection.Ascending));
            });

            // Paired with the false published in OnFinished.
            Info.EventManager.GetEvent<UserScanIgnoreEvent>().Publish(true);

            if (locationGeneric != null)
                Info.EventManager.GetEvent<SoundRequestEvent>()
                    .Publish(new SoundInfo(SoundFiles.GenericOk, locationGeneric.DisplayName));
        }

        #endregion Constructors

        #region Overrides

        protected override bool FinishCommandCanExecute()
        {
            return true;
        }

        protected override void FinishCommandExecute()
        {
            // Set first, so the value is already in place when the base finish runs.
            FinishType = OverlayFinishTypes.Accept;
            base.FinishCommandExecute();
        }

        protected override void OnFinished()
        {
            // Undoes the true published by the constructor before the base finish runs.
            Info.EventManager.GetEvent<UserScanIgnoreEvent>().Publish(false);
            base.OnFinished();
        }
        
        #endregion Overrides

        #region Private Methods

        /// <summary>
        /// Builds three lines: the instruction with the location name, the kit's base description,
        /// and a comma-separated list of customer ID, serial number and up to two user fields, each
        /// included only when it is non-empty. For example, a kit with customer ID C7 and serial S1
        /// and no user fields gets those two labelled entries joined by ", ".
        /// </summary>
        private string BuildTitleString(ToolParentDisplay tool, WcfLocationGeneric locationGeneric)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append($"{GUIStrings.PleaseInspectKit}: {locationGeneric?.DisplayName}");
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(tool.BuildBaseToolString());
            stringBuilder.Append(Environment.NewLine);

            var userStrings = new List<string>();

            if (!string.IsNullOrEmpty(tool.ToolInfo.CustomerID))
            {
                userStrings.Add($"{GUIStrings.CustomerId}: {tool.ToolInfo.CustomerID}");
            }

            if (!string.IsNullOrEmpty(tool.ToolInfo.SerialNumber))
            {
                userStrings.Add($"{GUIStrings.SerialNumber}: {tool.ToolInfo.SerialNumber}");
            }

            // A user field needs both a title and a value; a value with no title is left out.
            if (!string.IsNullOrEmpty(tool.UserDefinedFieldTitle01) && !string.IsNullOrEmpty(tool.ToolInfo.User01))
            {
                userStrings.Add($"{tool.UserDefinedFieldTitle01}: {tool.ToolInfo.User01}");
            }

            if (!string.IsNullOrEmpty(tool.UserDefinedFieldTitle02) && !string.IsNullOrEmpty(tool.ToolInfo.User02))
            {
                userStrings.Add($"{tool.UserDefinedFieldTitle02}: {tool.ToolInfo.User02}");
            }

            // If no entry applies, the third line is empty and the title ends with the newline.
            stringBuilder.Append(string.Join(", ", userStrings));
            return stringBuilder.ToString();
        }
        
        #endregion Private Methods
    }
}
