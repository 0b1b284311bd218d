/*
 * Describes what a column display indicator binds to: a legend, the selected column display, the
 * selected bin and whether middle dividers are shown.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Compartments;
using ToolControlGUI.Tools.DisplayClasses;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls;

internal interface IColumnDisplayIndicatorBinding
{
	List<LegendItem> Legend { get; }
	ColumnDisplay SelectedColumnDisplay { get; }
	/// <summary>
	/// Unlike the other members this one is settable, so the binding can change which bin is
	/// selected.
	/// </summary>
	BinDisplay SelectedBin { get; set; }

	bool ShowMiddleDividers { get; }
}
