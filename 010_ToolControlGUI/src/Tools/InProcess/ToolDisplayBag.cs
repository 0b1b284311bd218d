/*
 * Wraps one service-side tracking bag so a grid can show it like a tool row. The constructor
 * builds the compartment text, the tool count text and the responsible/issued employee text once,
 * and the properties return those cached strings or fixed values. A bag has no conditions,
 * statuses or location, so those members return None, a new empty collection or null. An extension
 * method collects distinct compartment numbers across several bags.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Database.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.InProcess
{
    public class ToolDisplayBag : IToolDisplay<IToolStatusDisplay>
    {
        private readonly WcfTrackingBag mTrackingBag;
        private readonly string mToolCountString;
        private readonly string mCompartmentString;

        public string BagTag => mTrackingBag.Tag;

        public List<WcfToolInProcess> ToolsInProcess => mTrackingBag.ToolsInProcess;

        public int NumberOfToolsInBag { get; }

        public ToolDisplayBag(WcfTrackingBag trackingBag)
        {
            mTrackingBag = trackingBag;

            // Compartments are de-duplicated and sorted before joining, so tools in compartments
            // 3, 1, 3 give "1, 3".
            mCompartmentString = string.Join(", ", mTrackingBag.ToolsInProcess.Select(tip => tip.Compartment).Distinct().OrderBy(c => c));

            // The count comes from the bag's own NumberOfToolsInProcess, not from counting
            // ToolsInProcess.
            NumberOfToolsInBag = mTrackingBag.NumberOfToolsInProcess;

            mToolCountString = $"{NumberOfToolsInBag} {LocalizedText.GUIStrings.Tools}";

            // With zero tools this block is skipped and IssuedToolDescriptionString stays null.
            if (NumberOfToolsInBag > 0)
            {
                // One entry per responsible employee id. The display name is taken from the first
                // tool in each group, in order of first appearance.
                var responsibleEmps = mTrackingBag.ToolsInProcess
                                                  .GroupBy(tip => tip.RespEmpId)
                                                  .Select(emp => new WcfNameId(emp.Key, emp.First().RespEmpDisplayName))
                                                  .ToList();

                // Tools with no IssuedToEmp are skipped. Employees issued several tools appear
                // once, keeping the first object for each Id.
                var issuedToEmps = mTrackingBag.ToolsInProcess
                                               .Select(tip => tip.IssuedToEmp)
                                               .Where(emp => emp != null)
                                               .GroupBy(emp => emp.Id)
                                               .Select(emp => emp.First())
                                               .ToList();

                var responsibleEmpsString = string.Join(", ", responsibleEmps.Select(n => n.DisplayName));
                var issuedToEmpsString = string.Join(", ", issuedToEmps.Select(n => n.DisplayName));

                // If nothing is issued, or both name lists are exactly the same text, only the
                // responsible names are shown. Responsible "A, B" with issued "C" gives "A, B
                // (<Issued label>: C)".
                if (string.IsNullOrEmpty(issuedToEmpsString) || responsibleEmpsString == issuedToEmpsString)
                {
                    IssuedToolDescriptionString = responsibleEmpsString;
                }
                else
                {
                    IssuedToolDescriptionString = $"{responsibleEmpsString} ({LocalizedText.GUIStrings.Issued}: {issuedToEmpsString})";
                }
            }
        }

        /// <summary>
        /// Compartments "1, 3" and tag "X" give "#1, 3" on one line and "(X)" on the next.
        /// </summary>
        public string PrimaryGridData => $"#{mCompartmentString}{System.Environment.NewLine}({BagTag})";

        public string ToolDescriptionString => $"{mToolCountString}" ?? "";

        public string IssuedToolDescriptionString { get; }

        public ConditionViewTypes ConditionViewCondition => ConditionViewTypes.None;

        public string ConditionSort => ConditionViewCondition.SortCode();

        public bool IsPersonalTool => false;

        /// <summary>
        /// Each read returns a new, empty, read-only collection; bags never report statuses.
        /// </summary>
        public ReadOnlyObservableCollection<IToolStatusDisplay> ToolStatusesCollection => new ReadOnlyObservableCollection<IToolStatusDisplay>(new ObservableCollectionRange<IToolStatusDisplay>());

        public string LocationInfo => null;

        public int? AssignedEmployeeId { get; }
    }

    public static class ToolDisplayBagExtensions
    {
        /// <summary>
        /// Tools without a compartment are skipped and duplicates across all bags are removed. The
        /// result is not sorted.
        /// </summary>
        public static List<int> GetDistinctListOfCompartments(this List<ToolDisplayBag> bags)
        {
            return bags.SelectMany(bag => bag.ToolsInProcess
                                             .Where(tip => tip.Compartment.HasValue)
                                             .Select(tip => tip.Compartment.Value))
                       .Distinct()
                       .ToList();
        }
    }
}
