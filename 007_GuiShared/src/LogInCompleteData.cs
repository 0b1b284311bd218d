/*
 * Carries the outcome of a log-in: the employee, work location and its parent id, generic
 * location, work order, result code, two flags and free-form log text. Copy yields a new instance
 * holding the same values.
 */
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared
{
    public class LogInCompleteData
    {
        public WcfEmployee Employee { get; set; }
        public WcfLocation WorkLocation { get; set; }
        public int? WorkLocationParentId { get; set; }
        public WcfLocationGeneric LocationGeneric { get; set; }
        public string WorkOrder { get; set; }
        public ConditionCodes Result { get; set; }
        public bool HardwareBypassed { get; set; }
        public bool AuditMode { get; set; }
        public string SpecialLogData { get; set; }

        /// <summary>
        /// Lists all nine properties in one initializer, so a property added to the class must be
        /// added here too, or copies will leave it at its default.
        /// </summary>
        public LogInCompleteData Copy()
        {
            return new LogInCompleteData() {
                        Employee = Employee,
                        WorkLocation = WorkLocation,
                        WorkLocationParentId = WorkLocationParentId,
                        LocationGeneric = LocationGeneric,
                        WorkOrder = WorkOrder,
                        Result = Result,
                        HardwareBypassed = HardwareBypassed,
                        AuditMode = AuditMode,
                        SpecialLogData = SpecialLogData,
            };
        }
    }
}
