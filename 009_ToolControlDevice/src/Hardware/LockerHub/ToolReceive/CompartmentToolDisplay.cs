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
  /// <summary>
  /// One row per compartment, listing the tools returned into it; both regular and personal tools
  /// keep their in-process record for receipts.
  /// </summary>
  public class CompartmentToolDisplay : IToolDisplay<IToolStatusDisplay>
  {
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
      // Sorted by part number with regular and personal tools mixed, one "PartNumber/Description"
      // per entry and a blank line between. For example, B1 and A2 give "A2/…", a blank line, then
      // "B1/…". An empty compartment gives an empty string.
      this.ToolDescriptionString = string.Join("\r\n\r\n", this.mTools.Select<(WcfToolInProcess, WcfToolDisplay), (string PartNumber, string Description)>((Func<(WcfToolInProcess wcfToolInProcess, WcfToolDisplay wcfToolDisplay), (string PartNumber, string Description)>)(t => (t.wcfToolDisplay.MasterTool.PartNumber, t.wcfToolDisplay.MasterTool.Description))).Concat<(string PartNumber, string Description)>(this.mPersonalTools.Select<(WcfToolInProcess, WcfPersonalTool), (string PartNumber, string Description)>((Func<(WcfToolInProcess wcfToolInProcess, WcfPersonalTool wcfPersonalTool), (string PartNumber, string Description)>)(pt => (pt.wcfPersonalTool.PartNumber, pt.wcfPersonalTool.Description)))).OrderBy<(string PartNumber, string Description), string>(x => x.PartNumber).Select<(string PartNumber, string Description), string>(x => x.PartNumber + "/" + x.Description));
    }

    public List<WcfToolDisplay> GetTools() => this.mTools.Select<(WcfToolInProcess wcfToolInProcess, WcfToolDisplay wcfToolDisplay), WcfToolDisplay>(t => t.wcfToolDisplay).ToList<WcfToolDisplay>();

    public List<WcfPersonalTool> GetPersonalTools() => this.mPersonalTools.Select<(WcfToolInProcess wcfToolInProcess, WcfPersonalTool wcfPersonalTool), WcfPersonalTool>(pt => pt.wcfPersonalTool).ToList<WcfPersonalTool>();

    /// <summary>
    /// Regular tools come first, then personal tools. Each entry carries this compartment and the
    /// id of its in-process record so the receipt can refer back to it.
    /// </summary>
    public List<IDropOffToolDisplay> GetReceiptDetailsList(ToolDisplayCache toolDisplayCache)
    {
      List<IDropOffToolDisplay> receiptDetailsList = this.mTools.Select<(WcfToolInProcess, WcfToolDisplay), IDropOffToolDisplay>((Func<(WcfToolInProcess wcfToolInProcess, WcfToolDisplay wcfToolDisplay), IDropOffToolDisplay>) (t =>
      {
        IDropOffToolDisplay dropOffToolDisplay = ToolDisplayFactory.CreateDropOffToolDisplay(t.wcfToolDisplay, toolDisplayCache, new int?(this.Compartment));
        dropOffToolDisplay.InProcessId = new int?(t.wcfToolInProcess.Id);
        return dropOffToolDisplay;
      })).ToList<IDropOffToolDisplay>();
      receiptDetailsList.AddRange(this.mPersonalTools.Select<(WcfToolInProcess, WcfPersonalTool), IDropOffToolDisplay>((Func<(WcfToolInProcess wcfToolInProcess, WcfPersonalTool wcfPersonalTool), IDropOffToolDisplay>)(pt => new DropOffPersonalTool(pt.wcfPersonalTool, toolDisplayCache, new int?(this.Compartment))
      {
        InProcessId = new int?(pt.wcfToolInProcess.Id)
      })).ToList<IDropOffToolDisplay>());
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
    /// A new empty collection is returned on every read; compartments show no per-tool statuses.
    /// </summary>
    public ReadOnlyObservableCollection<IToolStatusDisplay> ToolStatusesCollection => new ReadOnlyObservableCollection<IToolStatusDisplay>(new ObservableCollectionRange<IToolStatusDisplay>());

    public int? AssignedEmployeeId { get; }
  }
}
