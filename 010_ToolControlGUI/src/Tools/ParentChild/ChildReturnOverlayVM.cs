/*
 * Shows a yes/no overlay over a kit's tools, sorted by part number, and hands the answer to the
 * caller through the finish callback given to the base overlay. A true command parameter finishes
 * as Accept and false as Decline, and either answer closes the overlay through OnFinished.
 */
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.ParentChild
{
    /// <summary>
    /// Yes/no overlay listing the kit's contained tools. Yes finishes as Accept and No as
    /// Decline.
    /// </summary>
    public class ChildReturnOverlayVM : AbstractStandardDeviceOverlayVM
    {
        #region Properties

        private CollectionViewSource mKitToolsCollectionViewSource;

        public ICollectionView KitToolsCollectionView { get; private set; }
        public ICommand AnswerCommand { get; }

        #endregion Properties

        #region Constructors

        public ChildReturnOverlayVM(IDisplayManagerInfo info, List<ToolDisplay> kitTools, Action<OverlayFinishTypes> onFinishedCallback)
                               : base(string.Empty, info, HelpMenuKey.WrongKit, false, onFinishedCallback: onFinishedCallback)

        {
            // The collection view is created inside the UI-thread helper so the WPF view objects
            // belong to the thread the view runs on.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mKitToolsCollectionViewSource = new CollectionViewSource { Source = kitTools };
                KitToolsCollectionView = mKitToolsCollectionViewSource.View;
                // The sort key is a string property path on ToolDisplay, so the compiler does not
                // check that MasterTool.PartNumber exists.
                KitToolsCollectionView.SortDescriptions.Add(new SortDescription("MasterTool.PartNumber", ListSortDirection.Ascending));
            });

            // The command can always run, but its parameter must be a boxed bool; a null or
            // non-bool parameter makes the cast throw.
            AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                                                ConditionLocations.Returns,
                                                HandlerType.DisplayOverlay,
                                                true)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => Answered((bool)x)
            };
        }

        #endregion Constructors

        #region Methods

        private void Answered(bool finish)
        {
            // FinishType is set before OnFinished so the callback sees this answer rather than an
            // earlier value.
            FinishType = finish ? OverlayFinishTypes.Accept : OverlayFinishTypes.Decline;
            OnFinished();
        }

        #endregion Methods
    }
}
