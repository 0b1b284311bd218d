/*
 * Groups several ToolDisplay entries (bins) into one tile. The first entry stands for the group:
 * it supplies the image, the id card and the text that the name filter searches. The image is
 * loaded on first read and cached. The id card is built at construction and disposed with the
 * rollup. Static helpers give the standard paged grid size for the display orientation.
 */
using System;
using System.Collections.Generic;
using Database.DisplayClasses;
using GuiShared;
using ToolControlGUI;
using ToolControlGUI.MasterTools;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;

namespace ToolControlDevice.Tools;

public class ToolDisplayRollup(List<ToolDisplay> toolDisplays, IDeviceInfo deviceInfo, string customLabel = null) : Common.NotifyPropertyChangedBase, IDisposable
{
    protected readonly IDeviceInfo mDeviceInfo = deviceInfo;
    private System.Windows.Media.ImageSource mToolImage;
    private string mCustomLabel = customLabel;

    public void Dispose()
    {
        IdCard?.Dispose();
    }

    public List<ToolDisplay> ToolDisplays { get; } = toolDisplays;

    /// <summary>
    /// Indexing the first entry means an empty list throws ArgumentOutOfRangeException during
    /// construction.
    /// </summary>
    public ToolDisplay Tool { get; } = toolDisplays[0];

    public System.Windows.Media.ImageSource ToolImage
    {
        get
        {
            // ??= loads the image once; if the getter yields null, it is loaded again on the next
            // read.
            mToolImage ??=
                new MasterToolImageGetter(
                    Tool.MasterTool,
                    null,
                    null,
                    82944
                ).ImageSource;

            return mToolImage;
        }
    }

    /// <summary>
    /// Built once, with the id card's selection set to the first tool.
    /// </summary>
    public ToolIdCardVM IdCard { get; } = CreateIdCard(deviceInfo, toolDisplays[0]);

    /// <summary>
    /// The count is taken at construction, so later changes to the list do not update it.
    /// </summary>
    public int NumBins { get; } = toolDisplays.Count;

    public string CustomLabel
    {
        get => mCustomLabel;
        set
        {
            mCustomLabel = value;
            OnPropertyChanged(nameof(CustomLabel));
        }
    }

    private static ToolIdCardVM CreateIdCard(IDeviceInfo deviceInfo, ToolDisplay tool)
    {
        var idCard = new ToolIdCardVM(deviceInfo);
        idCard.ChangeSelection(tool, null);
        return idCard;
    }

    /// <summary>
    /// Case-insensitive substring match on the id card's display name or sub-name. An empty filter
    /// matches any non-empty name, because IndexOf("") returns 0.
    /// </summary>
    public virtual bool ContainsFilterText(string filterText)
    {
        bool IsFilterHit(string target) => !string.IsNullOrEmpty(target) &&
                                           target.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0;

        return IsFilterHit(IdCard.DisplayName) || IsFilterHit(IdCard.SubName);
    }

    /// <summary>
    /// Landscape gives 3 rows by 5 columns (15 tiles); portrait gives 4 by 3 (12 tiles).
    /// </summary>
    public static int GetStandardNumRowsForPagedGridDisplay(GuiShared.GuiTypes guiType)
    {
        if (!guiType.DisplayIsPortraitMode())
            return 3;
        
        return 4;
    }

    public static int GetStandardNumColumnsForPagedGridDisplay(GuiShared.GuiTypes guiType)
    {
        if (!guiType.DisplayIsPortraitMode())
            return 5;
        
        return 3;
    }
}
