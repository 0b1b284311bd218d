/*
 * Holds one issued tool as a dashboard row and offers hot-link menu options for it. The
 * constructor stores every value once. Details combines the stored names and time into display
 * text, using IssuedToolDisplay to format the work-location part. GetHotLinkOptions uses the
 * stored ids to build the menu options.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace Database.DisplayClasses
{
  public class DashboardIssuedToolDisplay : IHotLinkListProvider
  {
    private readonly string mWorkLocationName;
    private readonly string mGenericLocationName;
    private readonly DateTime mIssuedTime;
    private readonly int mLocationId;
    private readonly int mWorkLocationId;
    private readonly int mToolId;
    private readonly int mEmployeeId;
    private readonly string mWorkOrder;

    public DashboardIssuedToolDisplay(int toolId, string partNumber, int deviceLocationId, string deviceName,
      int employeeId, string employeeName, int workLocationId, string workLocationName, string genericLocationName,
      string workOrder, DateTime issuedTime)
    {
      mToolId = toolId;
      PartNumber = partNumber;
      mLocationId = deviceLocationId;
      DeviceLocationName = deviceName;
      mEmployeeId = employeeId;
      EmployeeName = employeeName;
      mWorkLocationId = workLocationId;
      mWorkLocationName = workLocationName;
      mGenericLocationName = genericLocationName;
      mWorkOrder = workOrder;
      mIssuedTime = issuedTime;
    }

    /// <summary>
    /// Produces three lines, e.g. "PN-1 (Crib A)", then the localized "Issued" label, a colon and
    /// the formatted work-location text, then "Smith @ " followed by the issue time. The time goes
    /// through ToLocalTime, which leaves a Local-kind value as is and treats an Unspecified one as
    /// UTC.
    /// </summary>
    public string Details =>
      string.Format("{0} ({1})\n{2}: {3}\n{4} @ {5}",
        PartNumber, DeviceLocationName, GUIStrings.Issued,
        IssuedToolDisplay.FormatWorkLocationInfoString(mWorkLocationName, mGenericLocationName, mWorkOrder),
        EmployeeName, mIssuedTime.ToLocalTime());

    public string DeviceLocationName { get; }

    public string EmployeeName { get; }

    public string PartNumber { get; }

    /// <summary>
    /// Jump links to the tool, the device location, the work location and the employee are added
    /// only for a single selection, so the result has eight options then and four otherwise. The
    /// Issue, SetUOM, SetWorkLocation and TransferCustody options are always added after any jump
    /// links, in that order.
    /// </summary>
    public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
    {
      List<HotLinkOption> ret = new List<HotLinkOption>();
      if (isSingleSelection)
      {
        ret.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, mToolId, -1));
        ret.Add(new LocationHotLinkOption(HotLinkMenuGroupTypes.JumpLink, mLocationId, mLocationId));
        ret.Add(new LocationHotLinkOption(HotLinkMenuGroupTypes.JumpLink, mWorkLocationId, mWorkLocationId));
        // Unlike the tool options, which pass -1, the employee link passes the device location id
        // as its last argument.
        ret.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Employee, mEmployeeId, mLocationId));
      }

      ret.Add(new HotLinkOption(HotLinkMenuGroupTypes.Issue, HotLinkObjectTypes.Tool, mToolId, -1));
      ret.Add(new HotLinkOption(HotLinkMenuGroupTypes.SetUOM, HotLinkObjectTypes.Tool, mToolId, -1));
      ret.Add(new HotLinkOption(HotLinkMenuGroupTypes.SetWorkLocation, HotLinkObjectTypes.Tool, mToolId, -1));
      ret.Add(new HotLinkOption(HotLinkMenuGroupTypes.TransferCustody, HotLinkObjectTypes.Tool, mToolId, -1));
      return ret;
    }
  }
}
