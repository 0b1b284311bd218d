/*
 * Extension methods map each ChildConditions value to a mismatch flag, a text suffix, a label and
 * a view type, and each throws NotImplementedException for an unlisted value.
 * KitInspectionSelectorVM is an overlay view model for inspecting a kit. It lists the locations
 * from a queue of location and instance pairs, sorted by display name, for the user to pick from.
 * Picking one opens a ParentLocationInspectionOverlayVM for that location's instances. When that
 * overlay finishes, its result goes to ParentInspectionManager.CheckForChildInspections, while
 * inspecting all locations just finishes this overlay with Continue.
 */
using Common;
using Database;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Data;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;

namespace ToolControlGUI.Tools.ParentChild
{
    /// <summary>
    /// All four switches throw on an unknown condition, so a new ChildConditions member has to be
    /// added to each of them.
    /// </summary>
    public static class ChildConditionsExtenstions
    {
        /// <summary>
        /// Orphan and NeedsInstance count as differences from the template; OK and BelowMinQuantity
        /// do not.
        /// </summary>
        public static bool IsTemplateMismatch(this ChildConditions condition)
        {
            switch(condition)
            {
                case ChildConditions.Orphan:
                case ChildConditions.NeedsInstance:
                    return true;

                case ChildConditions.OK:
                case ChildConditions.BelowMinQuantity:
                    return false;

                default:
                    throw new NotImplementedException(condition.ToString());
            }
        }

        /// <summary>
        /// Non-OK results start with ", " so they can be appended directly to other text; OK
        /// returns an empty string and appends nothing.
        /// </summary>
        public static string GetConditionString(this ChildConditions condition)
        {
            switch(condition)
            {
                case ChildConditions.NeedsInstance:
                    return ", " + ToolControlSystem.LocalizedText.GUIStrings.KitNeedsInstance;

                case ChildConditions.Orphan:
                    return ", " + ToolControlSystem.LocalizedText.GUIStrings.KitOrphan;

                case ChildConditions.BelowMinQuantity:
                    return ", " + ToolControlSystem.LocalizedText.GUIStrings.KitLowQuantity;

                case ChildConditions.OK:
                    return string.Empty;

                default:
                    throw new NotImplementedException(condition.ToString());
            }
        }

        /// <summary>
        /// Gives the same mapping as GetConditionString but without the separator, for a standalone
        /// label. BelowMinQuantity uses the same KitLowQuantity text in both methods.
        /// </summary>
        public static string GetConditionLabel(this ChildConditions condition)
        {
            switch(condition)
            {
                case ChildConditions.NeedsInstance:
                    return ToolControlSystem.LocalizedText.GUIStrings.MissingTemplateTool;

                case ChildConditions.Orphan:
                    return ToolControlSystem.LocalizedText.GUIStrings.NotInTemplate;

                case ChildConditions.BelowMinQuantity:
                    return ToolControlSystem.LocalizedText.GUIStrings.KitLowQuantity;

                case ChildConditions.OK:
                    return string.Empty;

                default:
                    throw new NotImplementedException(condition.ToString());
            }
        }

        public static ConditionViewTypes GetConditionViewType(this ChildConditions condition)
        {
            switch (condition)
            {
                case ChildConditions.BelowMinQuantity:
                    return ConditionViewTypes.SimpleMatrix;

                case ChildConditions.Orphan:
                    return ConditionViewTypes.AdditionOrSubtraction;

                case ChildConditions.NeedsInstance:
                    return ConditionViewTypes.KitComposition;

                case ChildConditions.OK:
                    return ConditionViewTypes.None;

                default:
                    throw new NotImplementedException(condition.ToString());
            }
        }
    }

    public class KitInspectionSelectorVM : AbstractStandardDeviceOverlayVM
    {
        #region Fields

        private readonly IDisplayManagerInfo mInfo;
        private readonly ToolParentDisplay mTool;
        /// <summary>
        /// Each entry pairs a location with the tool instances found there. This class only reads
        /// the queue, projecting it in the constructor and searching it with First, and never
        /// dequeues from it.
        /// </summary>
        private readonly Queue<(WcfLocationGeneric mLocation, List<ToolInstanceDisplay> mInstances)> mLocationQueue;
        /// <summary>
        /// Not used here except to be passed on to CheckForChildInspections after a single-location
        /// inspection.
        /// </summary>
        private readonly bool mIssuing;

        private CollectionViewSource mKitSubLocationsCollectionViewSource;

        #endregion // Fields

        #region Constructor

        public KitInspectionSelectorVM(IDisplayManagerInfo info, ToolParentDisplay tool, Queue<(WcfLocationGeneric mLocation, List<ToolInstanceDisplay> mInstances)> locationQueue, Action<OverlayFinishTypes> callback, bool issuing)
            :base(string.Empty, info, HelpMenuKey.Undefined, false, 0, false, callback)
        {
            mInfo = info; 
            mTool = tool;
            mLocationQueue = locationQueue;
            mIssuing = issuing;
            UserInstructions = BuildTitleString(tool);
           
            // The locations are projected into their own list to serve as the view source. An
            // entry may hold a null location, which the lookup in InspectLocationCommandExecute
            // accounts for.
            var generics = mLocationQueue.Select(l => l.mLocation).ToList();

            // CollectionViewSource is a WPF dispatcher object, so it and its view are created
            // through ThreadHelper's UI-thread launcher rather than on whatever thread runs this
            // constructor.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mKitSubLocationsCollectionViewSource = new CollectionViewSource
                {
                    Source = generics
                };

                KitSubLocationsCollectionView = mKitSubLocationsCollectionViewSource.View;

                // Sorting happens in the view only; the generics list and the queue keep their
                // original order.
                KitSubLocationsCollectionView.SortDescriptions.Add(
                    new SortDescription(nameof(WcfLocationGeneric.DisplayName), ListSortDirection.Ascending));
            });

            // Always executable. Running it closes this overlay without opening any per-location
            // inspection.
            InspectAllLocationsCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory,
                ConditionLocations.KitComposition |
                ConditionLocations.Inspection |
                ConditionLocations.ContinueWorkflow,
                HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = delegate { return true; },
                ExecuteDelegate = delegate { InspectAllLocationsCommandExecute(); }
            };

            // The command parameter is cast to int?, so it must be a location Id or null; any
            // other non-null type throws InvalidCastException.
            InspectLocationCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory,
                ConditionLocations.KitComposition |
                ConditionLocations.Inspection |
                ConditionLocations.ContinueWorkflow |
                ConditionLocations.SelectedValue,
                HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = delegate { return true; },
                ExecuteDelegate = delegate (object id) { InspectLocationCommandExecute((int?)id); }
            };
        }

        #endregion // Constructor

        #region ICV

        public ICollectionView KitSubLocationsCollectionView { get; private set; }

        #endregion // ICV
        
        #region Methods      

        private string BuildTitleString(ToolParentDisplay tool)
        {
            var sb = new StringBuilder();
            sb.Append(ToolControlSystem.LocalizedText.GUIStrings.PleaseInspectKit);
            sb.Append(Environment.NewLine);
            sb.Append(tool.BuildBaseToolString());
            return sb.ToString();
        }

        #endregion

        #region Abstract Implementations

        /// <summary>
        /// Finishing is always allowed, whether or not any location has been inspected.
        /// </summary>
        protected override bool FinishCommandCanExecute()
        {
            return true;
        }

        #endregion // Abstract Implementations

        #region Commands

        public AdvancedCommand InspectAllLocationsCommand { get; }
        /// <summary>
        /// Finishes the overlay with Continue, leaving the inspection to the next workflow
        /// step.
        /// </summary>
        private void InspectAllLocationsCommandExecute()
        {
            FinishType = OverlayFinishTypes.Continue;
            OnFinished();
        }

        //--------------------------------------------------------

        public AdvancedCommand InspectLocationCommand { get; }
        private void InspectLocationCommandExecute(int? id)
        {
            // A null id matches the entry whose location is null; otherwise the location Id must
            // equal id. When several entries match, the first wins, and when none match, First
            // throws InvalidOperationException.
            var tuple = mLocationQueue.First(l => l.mLocation is null ? id is null : l.mLocation?.Id == id);
            // The local callback captures the tuple, so the follow-up check runs against the same
            // instances that the opened overlay inspected.
            new ParentLocationInspectionOverlayVM(mInfo, mTool, tuple.mInstances, tuple.mLocation, inspectCallback).Launch();
            void inspectCallback(OverlayFinishTypes ft)
            {
                // The finish type of the location overlay is passed on together with its instances
                // and this overlay's issuing flag.
                ParentInspectionManager.CheckForChildInspections(ft, tuple.mInstances, null, mIssuing, false);
            }
        }

        #endregion // Commands
    }
}
