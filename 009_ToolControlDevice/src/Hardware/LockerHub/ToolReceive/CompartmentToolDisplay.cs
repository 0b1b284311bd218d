/*
 * Groups the tools and personal tools waiting in one compartment so they can be displayed and
 * turned into receipt rows. Each entry pairs the in-process record with its display data, and the
 * in-process id is copied onto every receipt row. The description text is built once, in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Database.DisplayClasses;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.ToolReceive
{
  public class CompartmentToolDisplay : IToolDisplay<IToolStatusDisplay>
  {
    /// <summary>
    /// The lists are kept as passed in, and both must be non-null because the constructor
    /// enumerates them.
    /// </summary>
    private readonly List<(WcfToolInProcess wcfToolInProcess, WcfToolDisplay wcfToolDisplay)> mTools;
    private readonly List<(WcfToolInProcess wcfToolInProcess, WcfPersonalTool wcfPersonalTool)> mPersonalTools;

    public int Compartment { get; }

    public CompartmentToolDisplay(
      int compartment,
      List<(WcfToolInProcess wcfToolInProcess, WcfToolDisplay wcfToolDisplay)> tools,
      List<(WcfToolInProcess wcfToolInProcess, WcfPersonalTool wcfPersonalTool)> personalTools)
    {
      this.Compartment = compartment;
      this.mTools = tools;
      this.mPersonalTools = personalTools;
      // Both kinds are merged, sorted by part number and joined with a blank line between entries;
      // for example, part numbers B2 and A1 give "A1/desc", a blank line, then "B2/desc".
      this.ToolDescriptionString = string.Join("\r\n\r\n", this.mTools.Select(t => (t.wcfToolDisplay.MasterTool.PartNumber, t.wcfToolDisplay.MasterTool.Description)).Concat(this.mPersonalTools.Select(pt => (pt.wcfPersonalTool.PartNumber, pt.wcfPersonalTool.Description))).OrderBy(x => x.PartNumber).Select(x => x.PartNumber + "/" + x.Description));
    }

    public List<WcfToolDisplay> GetTools() => this.mTools.Select(t => t.wcfToolDisplay).ToList();

    public List<WcfPersonalTool> GetPersonalTools() => this.mPersonalTools.Select(pt => pt.wcfPersonalTool).ToList();

    /// <summary>
    /// Regular tools come first in list order, followed by personal tools; each row carries this
    /// compartment number and its in-process id.
    /// </summary>
    public List<IDropOffToolDisplay> GetReceiptDetailsList(ToolDisplayCache toolDisplayCache)
    {
      List<IDropOffToolDisplay> receiptDetailsList = this.mTools.Select(t =>
      {
        IDropOffToolDisplay dropOffToolDisplay = ToolDisplayFactory.CreateDropOffToolDisplay(t.wcfToolDisplay, toolDisplayCache, this.Compartment);
        dropOffToolDisplay.InProcessId = t.wcfToolInProcess.Id;
        return dropOffToolDisplay;
      }).ToList();
      receiptDetailsList.AddRange(this.mPersonalTools.Select(pt => new DropOffPersonalTool(pt.wcfPersonalTool, toolDisplayCache, this.Compartment)
      {
        InProcessId = pt.wcfToolInProcess.Id
      }));
      return receiptDetailsList;
    }

    public string PrimaryGridData => this.Compartment.ToString();

    public string ToolDescriptionString { get; }

    public string IssuedToolDescriptionString => null;

    public bool IsPersonalTool => false;

    public string LocationInfo => null;

    public ConditionViewTypes ConditionViewCondition => ConditionViewTypes.None;

    public string ConditionSort => this.ConditionViewCondition.SortCode();

    /// <summary>
    /// A new empty collection is built on each read, so no tool statuses are shown.
    /// </summary>
    public ReadOnlyObservableCollection<IToolStatusDisplay> ToolStatusesCollection => new ReadOnlyObservableCollection<IToolStatusDisplay>(new ObservableCollectionRange<IToolStatusDisplay>());

    /// <summary>
    /// Never assigned, so it is always null.
    /// </summary>
    public int? AssignedEmployeeId { get; }
  }
}
