/*
 * Presents one personal tool as a row in the drop-off tool display, taking notes, part number,
 * description and statuses directly from the wrapped tool object. Statuses are shown through a
 * read-only wrapper around an inner collection that is refilled in place, so bound views see each
 * rebuild. A snapshot of the last shown status list lets each read of the condition detect a
 * change and rebuild the collection before the condition is worked out.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Database.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.PersonalTools
{
    public class DropOffPersonalTool : IDropOffToolDisplay<PersonalToolStatusDisplay>
    {
        public WcfPersonalTool PersonalTool { get; }

        private readonly int? mCompartment;
        private readonly ToolDisplayCache mToolDisplayCache;
        private readonly ObservableCollectionRange<PersonalToolStatusDisplay> mToolStatusesSource;
        /// <summary>
        /// Copy of the status list the collection was last built from; it is compared with the
        /// tool's current list to decide whether a rebuild is needed.
        /// </summary>
        private ToolStatuses[] mShownStatuses;

        public bool IsPersonalTool { get; } = true;

        public DropOffPersonalTool(WcfPersonalTool personalTool, ToolDisplayCache toolDisplayCache, int? compartment = null)
        {
            PersonalTool = personalTool;
            mCompartment = compartment;
            mToolDisplayCache = toolDisplayCache;

            // The inner collection is filled before the read-only wrapper is created over it, and
            // later rebuilds change that same instance, so the wrapper never has to be replaced.
            mToolStatusesSource = new ObservableCollectionRange<PersonalToolStatusDisplay>();
            UpdateToolStatusesCollection();
            ToolStatusesCollection = new ReadOnlyObservableCollection<PersonalToolStatusDisplay>(mToolStatusesSource);
        }

        public string StatusChangesString => PersonalTool.Notes;

        public string PrimaryGridData => PersonalTool.PartNumber;

        public string ToolDescriptionString => PersonalTool.Description;

        public string IssuedToolDescriptionString => $"({GUIStrings.PersonalTool})";

        /// <summary>
        /// Each read also refreshes the status collection when the tool's status list has changed,
        /// so the displayed statuses follow the tool's current status list.
        /// </summary>
        public ConditionViewTypes ConditionViewCondition
        {
            get
            {
                // SequenceEqual is order-sensitive, so a reordered list holding the same statuses
                // also triggers a rebuild.
                if (!PersonalTool.Statuses.SequenceEqual(mShownStatuses))
                {
                    UpdateToolStatusesCollection();
                }

                var needsSharpening = false;
                var stretched = false;
                var missingTip = false;
                var brokenTip = false;
                var buildingBlocks = false;
                var defectiveMaterial = false;
                // Only three statuses feed the condition: RepairRequested sets needsRepair,
                // InspectionRequested sets badlySharpened and ReplacementRequested sets damaged,
                // while the other six flags stay false. For example, statuses [RepairRequested,
                // ReplacementRequested] give needsRepair and damaged true and badlySharpened
                // false.
                var needsRepair = PersonalTool.Statuses.Any(s => s == ToolStatuses.RepairRequested);
                var badlySharpened = PersonalTool.Statuses.Any(s => s == ToolStatuses.InspectionRequested);
                var damaged = PersonalTool.Statuses.Any(s => s == ToolStatuses.ReplacementRequested);

                return ConditionViewHelper.UpdateConditionView(needsSharpening, stretched, missingTip, brokenTip,
                                                               buildingBlocks, defectiveMaterial,
                                                               needsRepair, damaged, badlySharpened);
            }
        }

        /// <summary>
        /// Sort order is derived from the condition, so sorting also triggers the
        /// refresh above.
        /// </summary>
        public string ConditionSort { get { return ConditionViewCondition.SortCode(); } }

        public int? InProcessId { get; set; }

        public void UndoStatusChanges()
        {
        }

        /// <summary>
        /// Falls back to -1 when there is no wrapped tool.
        /// </summary>
        public int ItemId => PersonalTool?.Id ?? -1;

        public string LocationInfo
        {
            get
            {
                // Without a compartment no location text is shown; with compartment 3 the result
                // is the localized door label followed by ": 3".
                if (!mCompartment.HasValue)
                {
                    return null;
                }
                return string.Format("{0}: {1}", GUIStrings.Door, mCompartment);
            }
        }

        public ReadOnlyObservableCollection<PersonalToolStatusDisplay> ToolStatusesCollection { get; }
        public int? AssignedEmployeeId { get; }

        private void UpdateToolStatusesCollection()
        {
            // The snapshot is taken from the same list the displays are built from, so the next
            // condition read finds no difference until the tool's statuses change.
            mShownStatuses = PersonalTool.Statuses.ToArray();
            mToolStatusesSource.ClearAndAddRange(PersonalTool.Statuses.Select(s =>
            {
                // Each status is matched to a cached status type by its numeric enum value; First
                // throws InvalidOperationException if the cache has no type with that id.
                var t = mToolDisplayCache.StatusTypes.First(ts => ts.Id == (int)s);
                return new PersonalToolStatusDisplay(t);
            }).ToList());
        }
    }
}
