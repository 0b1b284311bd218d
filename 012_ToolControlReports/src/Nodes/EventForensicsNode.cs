/*
 * Holds one event-log filter at a time. ActivateForensicsMode records which employee, group,
 * location, master tool or tool to trace, and GetSqlWhereFilter turns that choice into a
 * parameterized SQL clause joined with OR. CancelCommand clears the choice, which makes IsActive
 * false, and then runs the caller's callback on a background task. The selection fields are
 * DataMember fields, while the callback, the command and the label are marked XmlIgnore.
 * GetSqlWhereFilter reads mType.Value, so it may only be called while the node is active.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.Serialization;
using System.Windows.Input;
using System.Xml.Serialization;
using ToolControlOperations;
using ToolControlSystem.Enums;
using Database;

namespace ToolControlReports.Nodes
{
    [DataContract]
    public class EventForensicsNode : ReportTreeNode
    {
        /// <summary>
        /// A null value means forensics mode is off. IsActive and the switch in GetSqlWhereFilter
        /// both depend on this field.
        /// </summary>
        [DataMember]
        private EventLogDataTypes? mType;
        [DataMember]
        private int mItemId;
        /// <summary>
        /// mDrawer, mDeviceLocationID and mDeviceLocationType are set together, and only for a
        /// Tools target in an optical toolbox or RFID cabinet. In every other case all three stay
        /// null.
        /// </summary>
        [DataMember]
        private int? mDrawer;
        [DataMember]
        private int? mDeviceLocationID;
        [DataMember]
        private LocationTypes? mDeviceLocationType;
        /// <summary>
        /// This callback is supplied by ActivateForensicsMode and invoked only by
        /// CancelCommandExecute, on a background task.
        /// </summary>
        [XmlIgnore]
        private Action mCancelCallback;

        /// <summary>
        /// The third argument starts the node unselected. The command can always execute, and it
        /// runs CancelCommandExecute through the background helper that logs exceptions.
        /// </summary>
        public EventForensicsNode(ReportTreeNode parent) 
            : base(parent, 
                   ReportHeadersEnum.EventForensics, 
                   false, 
                   editableColumn: false, 
                   isColumnAvailable:true)
        {
            CancelCommand = new SimpleCommand
            {
                CanExecuteDelegate = _ => true,
                ExecuteDelegate = _ => BaseThreadHelper.BackgroundTaskWithExceptionLoggingAsync(CancelCommandExecute)
            };
        }

        /// <summary>
        /// The parameter drawer is a plain int, but it is stored only for the device case below.
        /// For any other case mDrawer stays null, whatever value was passed.
        /// </summary>
        public void ActivateForensicsMode(EventLogDataTypes type,
                                          int itemId,
                                          int drawer,
                                          int? deviceLocationId,
                                          LocationTypes? deviceLocationType,
                                          string displayLabel,
                                          Action cancelCallback)
        {
            mType = type;
            mItemId = itemId;
            DisplayLabel = displayLabel;
            mCancelCallback = cancelCallback;
            // The three location fields are reset before the check below, so a device kept from an
            // earlier activation cannot carry over into a new target.
            mDeviceLocationID = null;
            mDrawer = null;
            mDeviceLocationType = null;

            // Device and drawer are kept only for tools in an optical toolbox or RFID cabinet; any other
            // location leaves them null and the filter matches by tool ID alone.
            if (deviceLocationType == LocationTypes.OpticalToolBox || 
                deviceLocationType == LocationTypes.RfidCabinet)
            {
                // Only Tools has a case here. For a location target, or any other type, the device
                // fields keep the nulls set above.
                switch (type)
                {
                    case EventLogDataTypes.Tools:
                        mDeviceLocationID = deviceLocationId;
                        mDrawer = drawer;
                        mDeviceLocationType = deviceLocationType;
                        break;
                }
            }

            // An empty property name follows the INotifyPropertyChanged convention that every
            // property may have changed. This refreshes IsActive and DisplayLabel together.
            OnPropertyChanged(string.Empty);
        }

        [XmlIgnore]
        public ICommand CancelCommand { get; }

        /// <summary>
        /// mType is cleared and IsActive is announced before the callback runs. DisplayLabel,
        /// mItemId and the stored callback are left as they were.
        /// </summary>
        private void CancelCommandExecute()
        {
            mType = null;
            OnPropertyChanged(nameof(IsActive));
            BaseThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                mCancelCallback?.Invoke();
            });
        }

        [XmlIgnore]
        public bool IsActive => mType.HasValue;

        [XmlIgnore]
        public string DisplayLabel { get; private set; }

        public string GetSqlWhereFilter(string eventLogTableAlias,
                                        string masterToolTableAlias,
                                        List<DbParameter> parameters)
        {
            var strings = new List<string>
            {
                "(" + eventLogTableAlias + ".DataType = @objectType AND (" +
                      eventLogTableAlias + ".DataIdIs = @filterID OR " +
                      eventLogTableAlias + ".DataIDWas = @filterID))",
            };

            // mType.Value throws InvalidOperationException when the node is inactive. At that
            // point no parameter has been added yet.
            parameters.Add(DalFactory.GetDbParameter("@objectType", SqlDbType.Int, (int)mType.Value));
            parameters.Add(DalFactory.GetDbParameter("@filterID", SqlDbType.Int, mItemId));
            switch (mType)
            {
                // An employee matches either as the one who acted or as the affected employee.
                case EventLogDataTypes.Employees:
                    strings.Add("(" + eventLogTableAlias + ".EmployeeID = @filterID)");
                    strings.Add("(" + eventLogTableAlias + ".AffectedEmployeeID = @filterID)");
                    break;
                case EventLogDataTypes.Groups:
                    strings.Add("(" + eventLogTableAlias + ".GroupID = @filterID)");
                    break;
                case EventLogDataTypes.Locations:
                    strings.Add("(" + eventLogTableAlias + ".LocationSourceID = @filterID)");
                    strings.Add("(" + eventLogTableAlias + ".LocationDestID = @filterID)");
                    break;
                case EventLogDataTypes.MasterTools:
                    // Only this case uses masterToolTableAlias, so the caller's query must expose
                    // that table under the given alias.
                    strings.Add("(" + masterToolTableAlias + ".ID = @filterID)");
                    break;
                case EventLogDataTypes.Tools:
                    strings.Add("(" + eventLogTableAlias + ".ToolID = @filterID)");
                    // The device clause is added only when ActivateForensicsMode kept a device
                    // location.
                    if (mDeviceLocationID.HasValue)
                    {
                        // When mDrawer is null, the lifted comparison is false. A drawer of 0 or
                        // less takes the device-only branch.
                        if (mDrawer > 0)
                        {
                            strings.Add("(" + eventLogTableAlias + ".ActionID = @targetAction AND " + 
                                              eventLogTableAlias + ".DeviceID = @deviceId AND " +
                                              eventLogTableAlias + ".Drawer = @drawer)");
                            parameters.Add(DalFactory.GetDbParameter("@drawer", SqlDbType.Int, mDrawer.Value));
                        }
                        else
                        {
                            strings.Add("(" + eventLogTableAlias + ".ActionID = @targetAction AND " +
                                              eventLogTableAlias + ".DeviceID = @deviceId)");
                        }

                        // Only the optical toolbox maps to the drawer action; the RFID cabinet maps
                        // to the res-drawer action.
                        LogActions targetAction = mDeviceLocationType == LocationTypes.OpticalToolBox
                                                ? LogActions.DrawerInventoryUpdated
                                                : LogActions.RfidInventoryUpdated;
                        parameters.Add(DalFactory.GetDbParameter("@targetAction", SqlDbType.Int, (int)targetAction));
                        parameters.Add(DalFactory.GetDbParameter("@deviceId", SqlDbType.Int, mDeviceLocationID.Value));
                    }
                    break;
                // Any type without a case, for example one added to the enum later, throws
                // NotImplementedException with the type's name. By this point the two base
                // parameters have already been added to the caller's list.
                default:
                    throw new NotImplementedException(mType.ToString());
            }

            // The outer parentheses keep the OR terms together, so the caller can AND this clause
            // with other conditions. For a tool outside any device, the result is just two
            // alternatives.
            return "(" + string.Join(" OR ", strings) + ")";
        }
    }
}
