/*
 * Builds a tabular report as one SQL query, driven by a tree of report nodes held in RootNode.
 * GetReportHeaders walks the tree and turns the selected leaf columns into ReportHeader objects.
 * GetReportData then uses those headers, in the same order, to build the SELECT list through the
 * ColumnStrings map, build the WHERE conditions and bind their parameters. It asks the concrete
 * subclass for the FROM and join clauses, which define the table aliases the column map relies on,
 * and for an optional ORDER BY. It runs the query and converts every non-null cell to a string.
 * The node tree can also be written to and read from XML, so a report layout can be stored and
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Common;
using Database;
using Reports;
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System.Runtime.Serialization;

namespace ToolControlReports
{
    public abstract class AbstractReport : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Default tree: a single root node tagged RootObject with no children. A subclass fills it
        /// or replaces it through the RootNode setter. Until then GetReportHeaders yields no
        /// headers, so validation reports the no-headers error.
        /// </summary>
        private ReportTreeNode mRootNode = new ReportTreeNode(null, ReportHeadersEnum.RootObject, false, 1, null, false, null, true, null, null, null, false,false,false);
        /// <summary>
        /// Request this report was built for. It supplies the language for ColumnStrings and the
        /// culture for Culture. Subclasses read it when building their clauses.
        /// </summary>
        protected WcfReportRequestData mRequest;

        /// <summary>
        /// Lower bound for a header width. ValidateReportData raises any narrower column to this
        /// value, so 0.1 becomes 0.2.
        /// </summary>
        public const float MINIMUM_REPORT_HEADER_WIDTH = 0.2f;
        /// <summary>
        /// Upper bound for a header width. ValidateReportData lowers any wider column to this
        /// value, so 12 becomes 10.
        /// </summary>
        public const float MAXIMUM_REPORT_HEADER_WIDTH = 10f;
        /// <summary>
        /// Width multiplier of the narrow columns.
        /// </summary>
        protected const float HeaderWidthSmall = 0.75f;
        /// <summary>
        /// Lazily built cache of SQL expressions per header. It is filled on first use of
        /// ColumnStrings and reused for the lifetime of the report.
        /// </summary>
        private Dictionary<ReportHeadersEnum, string> mColumnStrings;
        private string mDescription;

        public const char TOOL_STATUSES_GROUPING_DELIMITER = ',';

        /// <summary>
        /// Stores the request only. No SQL or column map is built here. ColumnStrings later needs
        /// the request and its TwoLetterLanguage to be set.
        /// </summary>
        public AbstractReport(WcfReportRequestData request)
        {
            mRequest = request;
        }

        /// <summary>
        /// Define the appropriate report type
        /// </summary>
        public abstract ReportTypes ReportType { get; }

        /// <summary>
        /// Display name of the report. CreateDiagnosticReport can replace it through its name
        /// getter.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Lazy accessor for the header-to-SQL map. The first call fixes the language-dependent
        /// column names for this instance, so a later change to the request's language has no
        /// effect on it.
        /// </summary>
        public Dictionary<ReportHeadersEnum, string> ColumnStrings
        {
            get
            {
                // Built only once, then cached in mColumnStrings. The language is read from
                // mRequest on that first call.
                if (mColumnStrings == null)
                {
                    mColumnStrings = LoadColumnDictionary();
                }

                return mColumnStrings;
            }
        }

        /// <summary>
        /// Form the dictionary of column strings for display
        /// </summary>
        private Dictionary<ReportHeadersEnum, string> LoadColumnDictionary()
        {
            // source fields
            var culture = new CultureInfo(mRequest.TwoLetterLanguage);

            // Localized word for a drawer in the requested language. It becomes the text prefix of
            // the GroupByDrawer expression.
            var drawer = GUIStrings.ResourceManager.GetString("Drawer", culture);
            // Single quotes are doubled so the word can sit inside a quoted SQL string literal; a
            // word such as O'Neil becomes O''Neil. A missing resource leaves null, and null
            // concatenates as nothing between the quotes.
            var drawerLiteral = drawer?.Replace("'", "''");

            // Maps each header to the SQL expression it selects. Most are alias.column pairs such
            // as t.SerialNumber; some are COALESCE or CASE expressions; the object-grouping
            // entries are plain names. The aliases only resolve if the subclass's FROM and join
            // clauses define them. Entries built as ct.{language} pick a per-language column, so
            // language de turns Units into ct.de. BatteryChargePercentage guards a zero capacity
            // with NULLIF and falls back to 0; ChargeLevel 45 with capacity 90 gives 4500/90 = 50.
            // Each key may be listed once, because a repeated key makes the initializer throw on
            // first use.
            var dict = new Dictionary<ReportHeadersEnum, string>
                        {
                            { ReportHeadersEnum.WorkOrder, "it.WorkOrder" },
                            { ReportHeadersEnum.IssuedTime, "it.IssuedTime"},
                            { ReportHeadersEnum.IssuedQuantity, "it.Quantity"},

                            // Employee (AffectedEmployee in report aliasing) related fields.
                            { ReportHeadersEnum.EmployeeID, "e.ID" },
                            { ReportHeadersEnum.DisplayName, "e.DisplayName" },
                            { ReportHeadersEnum.FirstName, "e.FirstName" },
                            { ReportHeadersEnum.LastName, "e.LastName" },
                            { ReportHeadersEnum.MiddleName, "e.MiddleInitial"},
                            { ReportHeadersEnum.Title, "e.Title" },
                            { ReportHeadersEnum.EmployeeCustomerID, "e.CustomerID" },

                            // Tool/Location related fields.
                            { ReportHeadersEnum.ToolCustomerID, "t.CustomerID" },
                            { ReportHeadersEnum.SerialNumber, "t.SerialNumber" },
                            { ReportHeadersEnum.User01New, "t.User01" },
                            { ReportHeadersEnum.User02New, "t.User02" },
                            { ReportHeadersEnum.Drawer, $"COALESCE(pkt.Drawer, parent.Drawer, compt.CompartmentNumber)" },
                            { ReportHeadersEnum.ColorTag, "t.ColorTag" },

                            // ToolQuantities are not fully supported yet, will need to create new objects for them.
                            { ReportHeadersEnum.TotalQuantity, $"COALESCE(t.Quantity, 0)" },
                            { ReportHeadersEnum.AvailableQuantity, $"COALESCE(t.Quantity - itq.AffectedIssuedQuantity, t.Quantity)" },
                            { ReportHeadersEnum.TotalIssuedQuantity, $"COALESCE(itq.TotalIssuedQuantity, 0)" },

                            // MasterTools
                            { ReportHeadersEnum.PartNumber, "mt.PartNumber"},
                            { ReportHeadersEnum.ToolID, "t.ID"}, // Don't actually need to display this.
                            { ReportHeadersEnum.Description, "mt.Description"},
                            { ReportHeadersEnum.IssueBehavior, "mt.IssueBehavior"},
                            { ReportHeadersEnum.Units, $"ct.{culture.TwoLetterISOLanguageName}"},
                            { ReportHeadersEnum.DeviceCustomerID, $"stl.CustomerID"},
                            { ReportHeadersEnum.DeviceName, $"stl.Name"},
                            { ReportHeadersEnum.DeviceNotes, $"stl.Notes"},

                            { ReportHeadersEnum.ToolStorageCustomerID, $"tl.CustomerID"},
                            { ReportHeadersEnum.ToolStorageLocationName,"ln.thePath"},
                            { ReportHeadersEnum.ToolStorageLocationNotes, $"tl.Notes"},

                            // Current EventLog for a tool
                            { ReportHeadersEnum.WorkLocationName, "l.Name" },
                            { ReportHeadersEnum.SubLocationName, "lg.Name" },
                            { ReportHeadersEnum.EventTime, "el.EventTime" },
                            { ReportHeadersEnum.EventAction, $"ela.{culture.TwoLetterISOLanguageName}" },
                            { ReportHeadersEnum.EventDrawer, "el.Drawer" },
                            { ReportHeadersEnum.EventWorkOrder, "el.WorkOrder" },
                            { ReportHeadersEnum.DataType, "el.DataType" },
                            { ReportHeadersEnum.DataWas, "el.DataIDWas" },
                            { ReportHeadersEnum.DataIs, "el.DataIDIs" },
                            { ReportHeadersEnum.Data, "el.Data" },
                            { ReportHeadersEnum.EventLogInfo, $"st_ct.{culture}" },
                            { ReportHeadersEnum.ProcessId, $"el.ProcessID" },

                            // PersonResponsible
                            { ReportHeadersEnum.AffectedEmployeeID, "ae.ID" },
                            { ReportHeadersEnum.AffectedDisplayName, "ae.DisplayName" },
                            { ReportHeadersEnum.AffectedFirstName, "ae.FirstName" },
                            { ReportHeadersEnum.AffectedLastName, "ae.LastName" },
                            { ReportHeadersEnum.AffectedMiddleName, "ae.MiddleInitial"},
                            { ReportHeadersEnum.AffectedTitle, "ae.Title" },
                            { ReportHeadersEnum.AffectedEmployeeCustomerID, "ae.CustomerID" },

                            { ReportHeadersEnum.ResponsibleEmployeeID, "re.ID" },
                            { ReportHeadersEnum.ResponsibleDisplayName, "re.DisplayName" },
                            { ReportHeadersEnum.ResponsibleFirstName, "re.FirstName" },
                            { ReportHeadersEnum.ResponsibleLastName, "re.LastName" },
                            { ReportHeadersEnum.ResponsibleMiddleName, "re.MiddleInitial"},
                            { ReportHeadersEnum.ResponsibleTitle, "re.Title" },
                            { ReportHeadersEnum.ResponsibleEmployeeCustomerID, "re.CustomerID" },

                            // Profiles
                            { ReportHeadersEnum.ParentSourceLocation, "psl.Name"},  //Personnel Profile
                            { ReportHeadersEnum.SourceLocation, "sl.Name"}, //Storage profile and the all_profiles view combine for "Access Profiles" in the tool collection report
                            { ReportHeadersEnum.ParentDestLocation, "pdl.Name"},
                            { ReportHeadersEnum.DestLocation, "dl.Name"},  //Diagnostic profile
                            { ReportHeadersEnum.GenericLocation, "lg.Name"},
                            { ReportHeadersEnum.ParentAffectedEmployee, "pael.Name"},
                            { ReportHeadersEnum.ParentGroupLocation, "pgl.Name"}, // Status Profile
                            { ReportHeadersEnum.GroupName, "g.Name"}, // For Merged Grid views
                            { ReportHeadersEnum.Accesses, "access.cnt"}, // Personnel Assignment Manager Drop Request Bin Notifications

                            // Devices
                            { ReportHeadersEnum.DeviceSerialNumber, "d.SerialNumber"},
                            { ReportHeadersEnum.ProfileName, "all_profiles.ProfileName" },
                            { ReportHeadersEnum.ProfileSource, "all_profiles.SourceName" },

                            // Maintenance
                            { ReportHeadersEnum.MaintenanceType, $"ct.{culture.TwoLetterISOLanguageName}"},
                            { ReportHeadersEnum.MaintenanceTypeID, $"mm.MaintenanceTypeID"},
                            { ReportHeadersEnum.DateLastMaintenance, "tm.DateLastMaintenance"},
                            { ReportHeadersEnum.Cycles, "tm.Cycles"},
                            { ReportHeadersEnum.Uses, "tm.Uses"},
                            { ReportHeadersEnum.Issues, "tm.Issues"},

                            { ReportHeadersEnum.DueDate, "tm.DueDate"},
                            { ReportHeadersEnum.WarningMaintCycles, "mm.WarningMaintCycles"},
                            { ReportHeadersEnum.WarningUses, "mm.WarningUses"},
                            { ReportHeadersEnum.WarningIssues, "mm.WarningIssues"},
                            { ReportHeadersEnum.WarningDays, "mm.WarningDays"}, //Scheduled Maintenance:WarningDays
                            { ReportHeadersEnum.OverdueMaintCycles, "mm.OverdueMaintCycles"},
                            { ReportHeadersEnum.OverdueUses, "mm.OverdueUses"},
                            { ReportHeadersEnum.OverdueIssues, "mm.OverdueIssues"},
                            { ReportHeadersEnum.OverdueDays, "mm.OverdueDays"},

                            // PartsMaintenance
                            { ReportHeadersEnum.MasterToolID, "mt.ID"},
                            { ReportHeadersEnum.ReturnVerificationName, "vr.Name"},
                            { ReportHeadersEnum.IssueVerificationName, "vi.Name"},

                            // MasterToolQuantity aliases
                            { ReportHeadersEnum.MasterTotalQuantity, "COALESCE(TotalQuantity, 0)" },
                            { ReportHeadersEnum.MasterAvailableQuantity, "COALESCE(AvailableQuantity, 0)"},
                            { ReportHeadersEnum.MasterTotalIssuedQuantity, "COALESCE(TotalIssuedQuantity, 0)"},

                            // ToolStatus
                            { ReportHeadersEnum.DateApplied, $"ts.DateApplied" },
                            { ReportHeadersEnum.StatusName, $"ct.{culture.TwoLetterISOLanguageName}" }, // Tool Status Name
                            { ReportHeadersEnum.GenerateWarning, $"st.GenerateWarning" },
                            { ReportHeadersEnum.GenerateAlert, $"st.GenerateAlert" },
                            { ReportHeadersEnum.HideIssuedTool, $"st.HideIssuedTool" },
                            { ReportHeadersEnum.StatusTypeId, $"st.ID" },
                            { ReportHeadersEnum.TimesIssued, $"cnt.IssuedCount" },

                            { ReportHeadersEnum.EventQuantity, $"el.Quantity"},
                            { ReportHeadersEnum.UsageQuantity, $"cnt.Quantity"},

                            // Tags
                            { ReportHeadersEnum.Tag, $"tag.Tag"},
                            { ReportHeadersEnum.MasterTag, $"mastertag.Tag"},
                            { ReportHeadersEnum.ToolStatusId, $"ts.StatusID"},

                            { ReportHeadersEnum.IssuedToolId, $"it.ToolID"},

                            { ReportHeadersEnum.DeviceTolerance, $"d.DetectionTolerance"},
                            { ReportHeadersEnum.DevicePcInfo, $"d.PcInfo" },
                            { ReportHeadersEnum.DeviceOsVersion, $"d.OsVersion" },
                            { ReportHeadersEnum.DeviceHwInfo, $"d.HwInfo" },
                            { ReportHeadersEnum.DeviceSoftwareVersion, $"d.SoftwareVersion" },
                            { ReportHeadersEnum.DeviceLastServiceConnect, $"d.LastConnect" },


                            { ReportHeadersEnum.MasterTolerance, $"mt.DefaultTolerance"},
                            { ReportHeadersEnum.PocketTolerance,$"pkt.Tolerance"},
                            { ReportHeadersEnum.ToolQtyMonitorMinimum, "tqm.Minimum"},
                            { ReportHeadersEnum.ToolQtyMonitorMaximum, "tqm.Maximum"},
                            { ReportHeadersEnum.ToolQtyMonitorQty, "tqm_q.Quantity"},
                            { ReportHeadersEnum.ToolQtyMonitorReorderPoint, "tqm.ReorderPoint"},
                            { ReportHeadersEnum.ToolQtyMonitorReorderQty, "tqm.ReorderQuantity"},

                            // Object groupings
                            { ReportHeadersEnum.RootObject, "RootObject"},
                            { ReportHeadersEnum.EmployeeObject, "EmployeeObject"},
                            { ReportHeadersEnum.ToolObject, "ToolObject"},
                            { ReportHeadersEnum.DeviceLocationObject, nameof(ReportHeadersEnum.DeviceLocationObject) },
                            { ReportHeadersEnum.ToolLocationObject, nameof(ReportHeadersEnum.ToolLocationObject) },
                            { ReportHeadersEnum.IssuedQuantityObject, nameof(ReportHeadersEnum.IssuedQuantityObject) },
                            { ReportHeadersEnum.ToolQuantityObject, nameof(ReportHeadersEnum.ToolQuantityObject) },
                            { ReportHeadersEnum.AffectedEmployeeObject, nameof(ReportHeadersEnum.AffectedEmployeeObject) },
                            { ReportHeadersEnum.ResponsibleEmployeeObject, nameof(ReportHeadersEnum.ResponsibleEmployeeObject) },
                            { ReportHeadersEnum.MaintenanceObject, nameof(ReportHeadersEnum.MaintenanceObject) },
                            { ReportHeadersEnum.MasterToolQuantityObject, nameof(ReportHeadersEnum.MasterToolQuantityObject) },
                            { ReportHeadersEnum.MasterToolObject, $"MasterToolObject" },

                            { ReportHeadersEnum.UnsupportedColumn, $"Unsupported" },


                            { ReportHeadersEnum.User01, "t.User01" }, // Currently uses the same fields even though it points to a different object.
                            { ReportHeadersEnum.User02, "t.User02" },

                            { ReportHeadersEnum.ParentPartNumber, $"ParentPartNumber"},
                            { ReportHeadersEnum.ParentDescription, $"ParentDescription"},
                            { ReportHeadersEnum.ParentCustomerID, $"ParentCustomerID"},
                            { ReportHeadersEnum.ParentSerialNumber, $"ParentSerialNumber" },
                            { ReportHeadersEnum.ParentToolID, $"ParentToolID" },
                            { ReportHeadersEnum.ParentTag, $"ParentTag" },
                            { ReportHeadersEnum.ParentUser01New, $"ParentUser01New" },
                            { ReportHeadersEnum.ParentUser02New, $"ParentUser02New" },
                            { ReportHeadersEnum.ParentLocation, $"ParentLocation" },
                            { ReportHeadersEnum.GroupByObject, $"GroupByObject" },

                            { ReportHeadersEnum.GroupByParentToolPartNumber, $"GroupByParentToolPartNumber"},
                            { ReportHeadersEnum.GroupByParentToolDescription, $"GroupByParentToolDescription"},
                            { ReportHeadersEnum.GroupByParentToolCustomerID, $"GroupByParentToolCustomerID"},
                            { ReportHeadersEnum.GroupByParentSerialNumber, $"GroupByParentSerialNumber" },
                            { ReportHeadersEnum.GroupByParentToolID, $"GroupByParentToolID" },
                            { ReportHeadersEnum.GroupByParentUser01, $"GroupByParentUser01" },
                            { ReportHeadersEnum.GroupByParentUser02, $"GroupByParentUser02" },
                            { ReportHeadersEnum.GroupByParentTag, $"GroupByParentTag" },

                            { ReportHeadersEnum.DeviceParentLocationObject, $"DeviceParentLocationObject" },
                            { ReportHeadersEnum.PocketObject, $"PocketObject" },
                            { ReportHeadersEnum.GroupByDrawer, $"CASE WHEN COALESCE(pkt.Drawer, parent.Drawer) IS NOT NULL THEN {DalFactory.CONCAT("'" + drawerLiteral + "'", "COALESCE(pkt.Drawer, parent.Drawer)")} ELSE NULL END" },
                            { ReportHeadersEnum.GroupByStorageLocationName,"ln.thePath"},
                            { ReportHeadersEnum.GroupByStorageLocationCustomerID, $"tl.CustomerID"},

                            { ReportHeadersEnum.GroupByParentChildLocation, $"GroupByParentChildLocation"}, // ParentLocation is the location of the parent.
                            { ReportHeadersEnum.ToolParentObject, $"ToolParentObject"},

                            { ReportHeadersEnum.TipResponsibleEmployeeObject, $"TipResponsibleEmployeeObject"},
                            { ReportHeadersEnum.TipResponsibleEmployeeID, $"tipre.ID"},
                            { ReportHeadersEnum.TipResponsibleDisplayName, $"tipre.DisplayName"},
                            { ReportHeadersEnum.TipResponsibleFirstName, $"tipre.FirstName"},
                            { ReportHeadersEnum.TipResponsibleLastName, $"tipre.LastName"},
                            { ReportHeadersEnum.TipResponsibleMiddleName, $"tipre.MiddleInitial"},
                            { ReportHeadersEnum.TipResponsibleTitle, $"tipre.Title"},
                            { ReportHeadersEnum.TipResponsibleCustomerID, $"tipre.CustomerID"},

                            { ReportHeadersEnum.TipOriginatorEmployeeObject, $"TipOriginatorEmployeeObject"},
                            { ReportHeadersEnum.TipOriginatorEmployeeID, $"tipoe.ID"},
                            { ReportHeadersEnum.TipOriginatorDisplayName, $"tipoe.DisplayName"},
                            { ReportHeadersEnum.TipOriginatorFirstName, $"tipoe.FirstName"},
                            { ReportHeadersEnum.TipOriginatorLastName, $"tipoe.LastName"},
                            { ReportHeadersEnum.TipOriginatorMiddleName, $"tipoe.MiddleInitial"},
                            { ReportHeadersEnum.TipOriginatorTitle, $"tipoe.Title"},
                            { ReportHeadersEnum.TipOriginatorCustomerID, $"tipoe.CustomerID"},

                            { ReportHeadersEnum.TipStartTime, $"tip.StartTime"},
                            { ReportHeadersEnum.TipEstCompleteTime, $"tip.EstCompletionTime"},

                            { ReportHeadersEnum.PersonalToolsObject, $"PersonalToolsObject"},
                            { ReportHeadersEnum.PersonalToolOwnerObject, $"PersonalToolOwnerObject"},
                            { ReportHeadersEnum.PersonalToolOwnerEmployeeID, $"pto.ID" },
                            { ReportHeadersEnum.PersonalToolOwnerDisplayName, $"pto.DisplayName" },
                            { ReportHeadersEnum.PersonalToolOwnerFirstName, $"pto.FirstName" },
                            { ReportHeadersEnum.PersonalToolOwnerLastName, $"pto.LastName" },
                            { ReportHeadersEnum.PersonalToolOwnerMiddleName, $"pto.MiddleInitial" },
                            { ReportHeadersEnum.PersonalToolOwnerTitle, $"pto.Title" },
                            { ReportHeadersEnum.PersonalToolOwnerCustomerID, $"pto.CustomerID" },

                            { ReportHeadersEnum.PersonalToolsPartNumber, $"pt.PartNumber" },
                            { ReportHeadersEnum.PersonalToolsDescription, $"pt.Description" },
                            { ReportHeadersEnum.PersonalToolsNotes, $"pt.Notes" },
                            { ReportHeadersEnum.PersonalToolsID, $"pt.ID" },


                            { ReportHeadersEnum.TipLocationObject, $"TipLocationObject"},
                            { ReportHeadersEnum.TipLocationName, $"tiploc.Name"},
                            { ReportHeadersEnum.TipLocationCustomerID, $"tiploc.CustomerID"},
                            { ReportHeadersEnum.TipLocationNotes, $"tiploc.Notes"},

                            { ReportHeadersEnum.TipTrackingTag, $"trTag.Tag" },

                            { ReportHeadersEnum.ManagedOutOfBox, $"(CASE WHEN hideIssuedTool.ToolID IS NULL THEN 0 ELSE 1 END)" },
                            { ReportHeadersEnum.ToolHomeLocationID, "t.HomeLocationID" },

                            { ReportHeadersEnum.MasterRecordChildEvents, $"mt.RecordChildEvents"},
                            { ReportHeadersEnum.MasterStatusOnKitMismatch, $"mt.StatusOnTemplateMismatch"},

                            { ReportHeadersEnum.DeviceID,$"stl.ID"},
                            { ReportHeadersEnum.Device, $"stl.Name"},

                            { ReportHeadersEnum.TipDestLocationObject, $"TipDestLocationObject"},
                            { ReportHeadersEnum.TipDestLocationName, $"tipdestloc.Name"},
                            { ReportHeadersEnum.TipDestLocationCustomerID, $"tipdestloc.CustomerID"},
                            { ReportHeadersEnum.TipDestLocationNotes, $"tipdestloc.Notes"},

                            { ReportHeadersEnum.TipDestEmployeeObject, $"TipDestEmployeeObject"},
                            { ReportHeadersEnum.TipDestEmployeeID, $"tipdestemp.ID"},
                            { ReportHeadersEnum.TipDestEmployeeDisplayName, $"tipdestemp.DisplayName"},
                            { ReportHeadersEnum.TipDestEmployeeFirstName, $"tipdestemp.FirstName"},
                            { ReportHeadersEnum.TipDestEmployeeLastName, $"tipdestemp.LastName"},
                            { ReportHeadersEnum.TipDestEmployeeMiddleName, $"tipdestemp.MiddleInitial"},
                            { ReportHeadersEnum.TipDestEmployeeTitle, $"tipdestemp.Title"},
                            { ReportHeadersEnum.TipDestEmployeeCustomerID, $"tipdestemp.CustomerID"},

                            { ReportHeadersEnum.TipStatusName, $"ct.{culture.TwoLetterISOLanguageName}"},

                            { ReportHeadersEnum.UserDefinedBool, $"udfb" },
                            { ReportHeadersEnum.UserDefinedDate, $"udfd" },
                            { ReportHeadersEnum.UserDefinedString, $"udfs" },
                            { ReportHeadersEnum.UserDefinedInt, $"udfi" },
                            { ReportHeadersEnum.UserDefinedDecimal, $"udfdec" },

                            // Hidden columns after here
                            { ReportHeadersEnum.EventActionID, "el.ActionID" },
                            { ReportHeadersEnum.ToolDeactivated, "t.Deactivated" },

                            { ReportHeadersEnum.ToolStatuses, $"ts_Grp.StatusIdList" },
                            { ReportHeadersEnum.ToolCondition, "0" },
                            { ReportHeadersEnum.Group, $"it.ToolId"},

                            { ReportHeadersEnum.TipCompartment, $"tip.Compartment"},

                            { ReportHeadersEnum.Badge, $"bdg.Badge" },
                            { ReportHeadersEnum.BadgeTemp, $"bdgTmp.Badge" },
                            { ReportHeadersEnum.BadgeTempEndTime, $"bdgTmp.EndTime" },

                            { ReportHeadersEnum.UserName, $"e.UserName" },
                            { ReportHeadersEnum.Email, $"e.Email" },
                            { ReportHeadersEnum.CellPhone, $"e.CellPhone" },

                            {ReportHeadersEnum.EventLogIds, EventHistoryReport.EventLogIds.GetSelectClause("el") },

                            {ReportHeadersEnum.EventForensics, "EventForensics" },

                            { ReportHeadersEnum.ToolStatusesStacked, $"ts_Grp.StatusIdList"},
                            { ReportHeadersEnum.DeviceStatusesStacked, $"ts_Grp.StatusIdList"},
                            { ReportHeadersEnum.IssuedToolEmployeeName, $"it_emp.DisplayName"},

                            { ReportHeadersEnum.DeviceParentCustomerID, $"dpl.CustomerID"},
                            { ReportHeadersEnum.DeviceParentLocationName, $"dpl.Name"},
                            { ReportHeadersEnum.DeviceParentNotes, $"dpl.Notes"},
                            { ReportHeadersEnum.ToolDeviceID, $"t.DeviceLocationID"},

                            { ReportHeadersEnum.DeviceIssuedToolCount, $"dst_issuedQuery.issuedCount"},
                            { ReportHeadersEnum.DeviceIssuedUserCount, $"dst_issuedQuery.employeesWithIssuedCount"},

                            //Drop Alerts - DeviceAlerts + DropAlertsToolCount. Reports Only Drop Alerts, not all device alerts
                            { ReportHeadersEnum.DeviceAlertsCount, $"{getAlertString()}"},
                            { ReportHeadersEnum.DeviceToolManagedOutOfBoxCount, $"dst_outofBoxQuery.issuedCount"},


                            {ReportHeadersEnum.BatterySerialNumber, $"b.SerialNumber"},
                            {ReportHeadersEnum.BatterySlot, $"{DalFactory.CONCAT("CASE WHEN b.UpsSlot = 0 THEN '' ELSE 'UPS ' END", "b.Slot")}"},
                            {ReportHeadersEnum.BatteryChargeLevel, $"b.ChargeLevel"},
                            {ReportHeadersEnum.BatteryChargeCapacity, $"b.ChargeCapacity"},
                            {ReportHeadersEnum.BatteryState, $"b.BatteryState"},
                            {ReportHeadersEnum.BatteryLastUpdatedTime, $"b.LastUpdatedTime"},
                            {ReportHeadersEnum.BatteryManufacturingDate, $"b.ManufacturingDate"},
                            {ReportHeadersEnum.BatteryTemp, $"ROUND(b.TemperatureDegF,2)"},
                            {ReportHeadersEnum.BatteryChargePercentage, $"COALESCE((b.ChargeLevel * 100) / NULLIF(b.ChargeCapacity,0), 0)"},

                            // Pending updates
                            { ReportHeadersEnum.PendingUpdateID, "pu.ID" },
                            { ReportHeadersEnum.PendingUpdateType, "pu.UpdateType" },
                            { ReportHeadersEnum.PendingUpdateUpdateID, "pu.UpdateID" },
                            { ReportHeadersEnum.PendingUpdateSecondaryID, "pu.SecondaryId" },
                            { ReportHeadersEnum.PendingUpdateToolID, "pu.ToolID" },
                            { ReportHeadersEnum.PendingUpdateTimeUpdated, "pu.TimeUpdated" },

                            // Notifications
                            { ReportHeadersEnum.NotificationsId, "notif.ID" },
                            { ReportHeadersEnum.NotificationsAllStatuses, "notif.AllStatuses" },
                            { ReportHeadersEnum.NotificationsAlerts, "notif.Alerts" },
                            { ReportHeadersEnum.NotificationsSendEmail, "notif.SendEmail" },
                            { ReportHeadersEnum.NotificationsSendText, "notif.SendText" },

                            // Saved reports
                            { ReportHeadersEnum.ReportsId, "rpt.ID" },
                            { ReportHeadersEnum.ReportsName, "rpt.Name" },
                            { ReportHeadersEnum.ReportsDescription, "rpt.Description" },
                            { ReportHeadersEnum.ReportsType, "rpt.ReportType" },
                            { ReportHeadersEnum.ReportsData, "rpt.Data" },

                            // Default tools
                            { ReportHeadersEnum.DefaultToolId, "dt.ID" },
                            { ReportHeadersEnum.DefaultToolPartNumber, "dt.PartNumber" },
                            { ReportHeadersEnum.DefaultToolDescription, "dt.Description" },
                            { ReportHeadersEnum.DefaultToolIssueBehavior, "dt.IssueBehavior" },
                            { ReportHeadersEnum.DefaultToolMasterIdDefault, "dt.MasterIdDefault" },
                            { ReportHeadersEnum.DefaultToolToolCount, "COALESCE(dt_qty.ToolCount, 0)" },

                            // Automations
                            { ReportHeadersEnum.AutomationsId, "auto.ID" },
                            { ReportHeadersEnum.AutomationsName, "auto.Name" },
                            { ReportHeadersEnum.AutomationsTriggerId, "auto.TriggerAction" },
                            { ReportHeadersEnum.AutomationsTrigger, "auto.TriggerAction" },
                            { ReportHeadersEnum.AutomationsConditionalString, "auto.ConditionalSerialized" },
                            { ReportHeadersEnum.AutomationsConditionalInfo, "auto.ConditionalSerialized" },
                            { ReportHeadersEnum.AutomationsActionString, "auto.ActionSerialized" },
                            { ReportHeadersEnum.AutomationsActionInfo, "auto.ActionSerialized" },
                            {
                                ReportHeadersEnum.BatteryError,
                                @"
    case 
		when (b.BatteryState = 5 OR b.BatteryState = 6) then '!: POWER FAULT' 
		when (b.ChargingStatus & 16 <> 0) then 
			case
				when (b.SafetyStatus & 640 <> 0) then '!: BATTERY FAILED'
				else '!: CHARGE ERROR'
				end
		else ''
		end"
                            },
                            {ReportHeadersEnum.DeviceLocationID, $"d.InventoryLocationID"},

                            { ReportHeadersEnum.PocketID,"pkt.ID"},
                            { ReportHeadersEnum.PocketDrawer,"pkt.Drawer"}, // Provides full sequence of drawer/slot to the report, should be used in most environments
                            { ReportHeadersEnum.PocketRoiID,"pkt.RoiID"},
                            { ReportHeadersEnum.PocketFoamFilePartNumber,"pkt.FoamFilePartNumber"},
                            { ReportHeadersEnum.PocketSNumber,"pkt.FoamFileSNumber"},

                            // Alert Rules
                            { ReportHeadersEnum.IssueRulesName, "ir.Name" },
                            { ReportHeadersEnum.IssueRulesRuleString, "ir.RuleSerialized" },
                            { ReportHeadersEnum.IssueRulesRuleInfo, "ir.RuleSerialized" },
                            { ReportHeadersEnum.IssueRulesId, "ir.CategoryId" },

                            // Extra information
                            { ReportHeadersEnum.AssignedEmployeeName, "at_emp.DisplayName" },
                            { ReportHeadersEnum.EmployeeDeactivated, "e.Deactivated" },
                            { ReportHeadersEnum.GroupID, $"g.ID" },
                            { ReportHeadersEnum.CategoryName, $"cat.Name" },
                            { ReportHeadersEnum.CategoryId, $"cat.ID" },
                            { ReportHeadersEnum.LocationId, $"loc.ID"},
                            { ReportHeadersEnum.LocationName, $"loc.Name"},
                            { ReportHeadersEnum.LocationType, $"loc.LocationType"},
                            { ReportHeadersEnum.LocationCustomerId, $"loc.CustomerID"},
                            { ReportHeadersEnum.LocationNotes, $"loc.Notes"},
                            { ReportHeadersEnum.ParentLocationId, $"loc_prt.ID"},
                            { ReportHeadersEnum.ParentLocationName, $"loc_prt.Name"},
                            { ReportHeadersEnum.ParentLocationCustomerId, $"loc_prt.CustomerID"},
                            { ReportHeadersEnum.LocationDeactivated, $"loc.Deactivated"},
                            { ReportHeadersEnum.ToolStatusNotes, $"ts.DataSerialized"},
                            { ReportHeadersEnum.DeviceDeactivated, $"stl.Deactivated"},
                        };
            // The completed map is returned and then cached by ColumnStrings. Entries that call
            // DalFactory.CONCAT or GetSelectClause were already evaluated when the initializer
            // ran.
            return dict;

            // Local function used by the DeviceAlertsCount entry above. C# allows calling it there
            // even though it is declared after the return.
            string getAlertString()
            {
                // Adds two counts, each defaulted to 0 when its joined row is missing. A device
                // with 3 device alerts and no drop-off row gives 3 + 0 = 3 instead of NULL.
                return $"COALESCE(dst_alertsCount.alertCount, 0) + COALESCE(dst_dropOffAlertsToolCount.alertCount, 0)";
            }
        }

        /// <summary>
        /// Checks that at least one column is displayed and clamps the column widths to the allowed range.
        /// </summary>
        private string ValidateReportData(List<ReportHeader> headers)
        {
            // The report needs at least one column meant for display. Hidden columns such as
            // filter-only or hotlink ones do not count, so a list holding only hidden headers
            // fails here.
            if (headers.Count(x => !x.NotForDisplay) == 0)
            {
                // Returns the localized error before any widths are clamped. In this case the
                // header widths stay as they were.
                return GUIStrings.ReportNoHeadersError;
            }

            // Changes the headers in place, so the caller's list ends up with corrected widths.
            foreach (var col in headers)
            {
                // Too narrow: raised to the minimum. A column at 0.05 becomes 0.2.
                if (col.Width < MINIMUM_REPORT_HEADER_WIDTH)
                {
                    col.Width = MINIMUM_REPORT_HEADER_WIDTH;
                }
                else if (col.Width > MAXIMUM_REPORT_HEADER_WIDTH)
                {
                    // Too wide: lowered to the maximum. A column at 15 becomes 10.
                    col.Width = MAXIMUM_REPORT_HEADER_WIDTH;
                }
            }

            // Null signals that the headers passed. GetReportHeaders hands this value to the
            // caller as conditionMessage.
            return null;
        }

        /// <summary>
        /// Gather data from all the nodes relevant to headers.  The window that uses the report (ReportView) should call this.  This allows it to handle updating the unckeck warning messages.
        /// </summary>
        /// <returns></returns>
        public List<ReportHeader> GetReportHeaders(bool excludeFilteringOnlyColumns, bool supportHotlinks, out string conditionMessage)
        {
            // Filled in tree order. That order later becomes the column order of the SELECT list
            // and of every result row.
            var headers = new List<ReportHeader>();

            // A failure while walking the tree is logged and not rethrown. The caller then gets
            // whatever headers were gathered up to that point.
            try
            {
                // The root node itself never becomes a column; only its descendants are visited.
                GetNodeHeaders(RootNode.Children, headers, excludeFilteringOnlyColumns, supportHotlinks);
            }
            catch (Exception ex)
            {
                // The exception is swallowed here. The validation below still runs, so an empty
                // result shows up as the no-headers message rather than as an exception.
                Log.Write(ex);
            }

            // Null when the headers are usable, otherwise a localized message for the caller to
            // show.
            conditionMessage = ValidateReportData(headers);

            return headers;
        }

        /// <summary>
        /// Get table headers from all nodes
        /// </summary>
        /// <param name="limb"></param>
        private void GetNodeHeaders(ObservableCollectionRange<ReportTreeNode> limb, List<ReportHeader> headers, bool excludeFilteringOnlyColumns, bool supportHotlinks)
        {
            // Depth-first walk. Header order follows the order of children at each level.
            foreach (var node in limb)
            {
                //If Child Node has children, recursively call this function.
                if (node.Children.Count > 0)
                {
                    // A node with children is treated only as a group. It never adds a header of
                    // its own, even if it is marked as selected.
                    GetNodeHeaders(node.Children, headers, excludeFilteringOnlyColumns, supportHotlinks);
                }
                else if (node.ColumnSelected || node.ColumnRequired && supportHotlinks && node.ColumnHeader.IsHotlink())
                {
                    // Because && binds tighter than ||, a leaf qualifies when it is selected, or
                    // when it is required and its header is a hotlink while hotlinks are
                    // supported. The column map is passed in so the header can resolve its SQL
                    // expression.
                    var header = node.GetReportHeader(supportHotlinks, ColumnStrings);

                    //excludeFilteringOnlyColumns
                    if (!excludeFilteringOnlyColumns || node.UsableInReport)
                    {
                        if (node.ColumnHeader != ReportHeadersEnum.UnsupportedColumn)
                        {
                            // Two gates apply. With excludeFilteringOnlyColumns set, only nodes
                            // usable in the report pass. Leaves tagged UnsupportedColumn never
                            // reach the list, although GetReportHeader was still called for them.
                            headers.Add(header);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Execute the report.
        /// </summary>
        public List<string[]> GetReportData(List<ReportHeader> headers, WcfReportRequestData request, DbConnection dbConnection)
        {
            // One string array per database row, in reader order. Cells that were database NULL
            // stay null.
            List<string[]> rowDataList = new List<string[]>();
            // The request's time zone is passed to each cell converter. An id the system does not
            // know makes FindSystemTimeZoneById throw before any query runs.
            var timeZone = TimeZoneInfo.FindSystemTimeZoneById(request.TimeZoneString);

            // Only need to pass in the columns we need rather than everything.
            var columnHeaders = headers
                                    .Where(x => !x.NotForDisplay || (request.SupportHotLinks && x.Name.IsHotlink()))
                                    .ToList();
            // The query runs inside this local function so that GetReportDataWrapper can decide
            // how and around what it runs. It captures headers, request, dbConnection and
            // rowDataList.
            void getData()
            {
                // One list is shared by BuildWhereList, GetQueryFromClause and
                // GetQueryTableJoinsClause, and is attached to the command in one step. Any of
                // them can add parameters referenced by its own SQL text.
                var parameters = new List<DbParameter>();
                // Calculate Where Clauses (and get parameters)
                var where = BuildWhereList(headers.Where(x => request.SupportHotLinks || !x.NotForDisplay || !x.Name.IsHotlink()).ToList(), parameters).ToList();

                // We may want to sort the data by id, since that provides the best performance for some reports.
                var orderByColumnHeaders = BuildOrderByList();

                // Lazy projection, evaluated when the SQL string is built. Its order must match
                // columnHeaders, because reader column i is converted with columnHeaders[i].
                var select = columnHeaders.Select(h => h.GetSqlColumnSelectString(ColumnStrings));
                // BuildOrderByList returns null by default. The ?. keeps orderBy null in that
                // case, and the null then produces no ORDER BY.
                var orderBy = orderByColumnHeaders?.ToList();

                // Parts of the interpolated string are evaluated left to right: the select list,
                // then the FROM clause, then the joins, each able to add to parameters. The WHERE
                // list was already built above. Conditions are joined with AND, and an empty list
                // leaves out the WHERE keyword.
                var sql = $@"
                SELECT {string.Join(", ", select)} 
                FROM {GetQueryFromClause(parameters)} 
                {GetQueryTableJoinsClause(parameters)}
                {(where != null && where.Count() > 0 ? $"WHERE {string.Join(" AND ", where)}" : string.Empty)}
                {(orderBy?.Count > 0 ? $"ORDER BY {string.Join(", ", orderBy)}" : string.Empty)}
                ";
                // Any failure while building, binding or reading is logged with the full SQL text.
                // The exception is then rethrown.
                try
                {
                    using (var command = DalFactory.GetDbCommand(sql, dbConnection))
                    {
                        // Parameters from the clause builders are added first. Filter parameters
                        // from the headers follow in AddParams.
                        command.Parameters.AddRange(parameters.ToArray());
                        // Draws from the full headers list, not the filtered one passed to
                        // BuildWhereList.
                        AddParams(command, headers);
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                // Sized from the reader, not from columnHeaders. The query selects
                                // exactly the columnHeaders expressions, so both counts agree.
                                string[] rowString = new string[dataReader.FieldCount];

                                for (int headerRow = 0; headerRow < rowString.Length; headerRow++)
                                {
                                    // Database NULL is kept as a null cell and never reaches a
                                    // converter.
                                    if (!Convert.IsDBNull(dataReader[headerRow]))
                                    {
                                        // Each column uses its header's own converter, with the
                                        // request time zone for date values.
                                        rowString[headerRow] = columnHeaders[headerRow].DbDataConverter.ConvertReportData(dataReader[headerRow], timeZone);
                                    }
                                    else
                                    {
                                        // An explicit null marks a missing value, so callers can
                                        // tell it apart from text.
                                        rowString[headerRow] = null;
                                    }
                                }

                                // Rows are added as they are read, so the list follows the ORDER
                                // BY when one was built.
                                rowDataList.Add(rowString);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // The rendered SQL is logged to help diagnose the failure.
                    Log.Write($"Failed Query = {sql}");
                    // A bare throw rethrows the original exception with its stack trace intact.
                    throw;
                }
            }

            // Runs the query through the overridable wrapper. The rows are collected by the local
            // function into rowDataList, which is returned below.
            GetReportDataWrapper(dbConnection, getData);
            return rowDataList;
        }

        /// <summary>
        /// Extension point for subclasses. An override receives the connection and must call
        /// getData for any rows to be produced. The base version just calls it.
        /// </summary>
        protected virtual void GetReportDataWrapper(DbConnection dbConnection, Action getData)
        {
            getData();
        }

        /// <summary>
        /// Convenience overload that opens its own connection from the request's connection string.
        /// All rows are read into the list before the connection is disposed.
        /// </summary>
        public List<string[]> GetReportData(List<ReportHeader> headers, WcfReportRequestData request)
        {
            using (var dbConnection = DalFactory.GetDbConnection(request.DbConnectionString))
            {
                // The connection is opened here; the three-argument overload expects an already
                // open connection.
                dbConnection.Open();
                return GetReportData(headers, request, dbConnection);
            }
        }

        /// <summary>
        /// Supplies the text after FROM. It must introduce the aliases used by the selected
        /// ColumnStrings entries and may add parameters to the shared list.
        /// </summary>
        protected abstract string GetQueryFromClause(List<DbParameter> parameters);

        /// <summary>
        /// Null means no ORDER BY. Subclasses return expressions to sort by.
        /// </summary>
        protected virtual IEnumerable<string> BuildOrderByList() => null;

        /// <summary>
        /// Default WHERE list: each header's Filter text, skipping blank ones. It adds no
        /// parameters itself, because the filters' parameters are bound later by AddParams.
        /// </summary>
        protected virtual IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters) => headers.Select(h => h.Filter).Where(f => !string.IsNullOrWhiteSpace(f));

        /// <summary>
        /// Supplies the join clauses placed after the FROM clause. Like the FROM clause, it may add
        /// parameters to the shared list.
        /// </summary>
        protected abstract string GetQueryTableJoinsClause(List<DbParameter> parameters);

        /// <summary>
        /// Adds parameters to database command
        /// </summary>
        /// <param name="command"></param>
        /// <param name="headers"></param>
        private void AddParams(DbCommand command, List<ReportHeader> headers)
        {
            // Only headers with a non-blank filter contribute. Their FilterParameters are added in
            // header order.
            foreach (var cH in headers.Where(h => !string.IsNullOrWhiteSpace(h.Filter)))
            {
                command.Parameters.AddRange(cH.FilterParameters.ToArray());
            }
        }

        /// <summary>
        /// Serializes the report node tree to a string.
        /// </summary>
        public string DataContractSerializeReportNodes()
        {
            // Uses the runtime type of RootNode, so a node subclass is written under its own
            // contract.
            var dcs = new DataContractSerializer(RootNode.GetType());

            using (var ms = new MemoryStream())
            {
                dcs.WriteObject(ms, RootNode);
                // The XML is returned as UTF-8 text. DataContractDeserializeReportNodes reads this
                // format back.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Counterpart of DataContractSerializeReportNodes. It always reads the XML as
        /// ReportTreeNode, and the cast throws if the root element describes another type.
        /// </summary>
        public static ReportTreeNode DataContractDeserializeReportNodes(string reportNodesString)
        {
            // The string is turned back into UTF-8 bytes to match the encoding used when
            // serializing.
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(reportNodesString)))
            using (var xmlReader = XmlReaderSafe.GetReader(ms))
            {
                // ReadObject reads through the reader from XmlReaderSafe rather than the raw
                // stream.
                var node = (ReportTreeNode) new DataContractSerializer(typeof(ReportTreeNode)).ReadObject(xmlReader);
                return node;
            }
        }


        public ReportTreeNode RootNode
        {
            get { return mRootNode; }
            // Only subclasses can swap the tree. Listeners are notified only when a different
            // instance is assigned.
            protected set
            {
                // Reference comparison: assigning the same node again raises no PropertyChanged.
                if (value != mRootNode)
                {
                    mRootNode = value;
                    OnPropertyChanged(nameof(RootNode));
                }
            }
        }

        /// <summary>
        /// Free-text description. PropertyChanged is raised only when the text changes by value.
        /// </summary>
        public string Description
        {
            get { return mDescription; }
            set
            {
                if (value != mDescription)
                {
                    mDescription = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        /// The culture requested for the report, or null if none or it is invalid.
        /// </summary>
        public CultureInfo Culture
        {
            // A new CultureInfo is built on every read. Nothing is cached here, unlike
            // ColumnStrings.
            get
            {
                try
                {
                    // A null request or a null culture name gives null without an exception.
                    if (mRequest?.Culture != null)
                    {
                        return new CultureInfo(mRequest.Culture);
                    }
                }
                catch (Exception e)
                {
                    // A culture name that cannot be resolved is logged, and the property then
                    // returns null rather than throwing.
                    Log.Write(e);
                }
                return null;
            }
        }

        /// <summary>
        /// Create a report with an invariant-culture request for the given location.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="dbConnectionString"></param>
        /// <param name="currentLocationId"></param>
        /// <returns></returns>
        protected static AbstractReport CreateDiagnosticReport(ReportTypes type,
                                                               DbConnectionStringBuilder dbConnectionString,
                                                               int currentLocationId,
                                                               out WcfReportRequestData request,
                                                               Func<string, string> reportNameGetter = null,
                                                               Func<WcfReportRequestData, AbstractReport> createReportOverride = null)
        {
            // The request uses the invariant culture name, the local machine time zone and the
            // given location. The remaining constructor arguments are fixed. It is handed back
            // through the out parameter so the caller can pass it to GetReportData.
            request = new WcfReportRequestData(type, dbConnectionString, CultureInfo.InvariantCulture.Name, TimeZoneInfo.Local.Id, currentLocationId, null, 0, false);

            // A supplied override builds the report. If the override is missing or returns null,
            // ReportFactory.CreateReport builds it instead.
            var report = createReportOverride?.Invoke(request) ?? ReportFactory.CreateReport(request, null, true);
            if (reportNameGetter != null)
            {
                // The getter receives the name the report already has, and its result replaces it.
                report.Name = reportNameGetter(report.Name);
            }
            return report;
        }
    }
}
