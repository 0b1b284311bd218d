/*
 * Picks the compartment that a tool load will use. It starts from counts of empty and occupied
 * compartments in the database. If no compartment holds a tool, it sends the user straight to the
 * pick-by-compartment selector, and it throws when no empty compartment exists either. Otherwise
 * it shows the target tool with two options: pick by tool or pick by compartment. Each option
 * hands the caller's callback to the selector it starts, so the final selection comes back from
 * that selector and not from this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Database;
using Database.Getters;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Compartments
{
	public class ToolLoadAddressSelector : ICompartmentAddressSelector
	{
		private readonly IDeviceInfo mDeviceInfo;
		/// <summary>
		/// Not readonly, because the load process swaps in the user's tool choice through
		/// UpdateTargetTool after construction.
		/// </summary>
		private ToolDisplay mTargetTool;
		public ToolLoadAddressSelector (IDeviceInfo deviceInfo, ToolDisplay inventoryToLoad)
		{
			mDeviceInfo = deviceInfo;
			mTargetTool = inventoryToLoad;
		}

		/// <summary>
		/// Must be called before Start to change the tool shown on the options screen. The load
		/// process calls it once the user has picked a tool.
		/// </summary>
		public void UpdateTargetTool (ToolDisplay newTarget)
		{
			mTargetTool = newTarget;
		}

		public void Start (Action<CompartmentAddressSelection> callback)
		{
			int vortexsAvailable = 0;
			int flexhubsAvailable = 0;
			int numberOfDropSlotsAvailable = 0;
			// The connection is disposed before any screen opens, so the counts are a snapshot
			// taken when Start is called.
			using (var conn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
			{
				conn.Open();
				var compartmentList = new WcfCompartmentGetter(conn).GetAll();
				// flexhubsAvailable counts empty locker compartments and vortexsAvailable counts
				// empty tambour bins.
				flexhubsAvailable = compartmentList.Count(c => c.Type == CompartmentTypes.FlexHub_Inventory && !c.ToolID.HasValue);
				vortexsAvailable = compartmentList.Count(c => c.Type == CompartmentTypes.RotaryTambour_Inventory && !c.ToolID.HasValue);
				// Despite its name, this counts occupied compartments, those holding a tool whose
				// type supports tool inventory. Zero here means no stocked compartment exists yet.
				numberOfDropSlotsAvailable = compartmentList.Count(c => c.ToolID.HasValue && c.Type.SupportsToolInventory());
			}

			// With no occupied compartment, the options menu is skipped. For example, 0 occupied
			// with 3 empty tambour bins goes straight to CompartmentEditAddressSelector, while 0
			// occupied with 0 empty of both kinds throws NoAvailableCompartmentsForToolLoad.
			if (numberOfDropSlotsAvailable == 0)
			{
				if (vortexsAvailable == 0 && flexhubsAvailable == 0)
				{
					throw new ToolControlException(new ConditionInfo(ConditionCodes.NoAvailableCompartmentsForToolLoad, ConditionLocations.CompartmentSelectMethodChooseOptionScreen, GUIStrings.Compartments + ": " + GUIStrings.NoneAvailable));
				}
				new CompartmentEditAddressSelector(mDeviceInfo).Start(callback);
				return;
			}

			// Each option runs its selector inside ExceptionDisplayHandler for its own location.
			// The handler's second action sends the caller a MoveBackwardOneStep condition tagged
			// with that location.
			var optList = new List<ScreenObjectSelectorDisplay>
			{
				new ScreenObjectSelectorDisplay(GUIStrings.PickNewCompartmentByTool,
				                              () => ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CompartmentSelectByTool, mDeviceInfo,
				                                                                            () => new CompartmentAddressSelectorByTool(mDeviceInfo).Start(callback),
				                                                                            () => {callback?.Invoke(new CompartmentAddressSelection(new ConditionInfo(ConditionCodes.MoveBackwardOneStep, ConditionLocations.CompartmentSelectByTool)));}),
				                              mDeviceInfo),

				new ScreenObjectSelectorDisplay(GUIStrings.PickByCompartment,
				                              () => ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CompartmentSelectByCompartment, mDeviceInfo,
				                                                                            () => new CompartmentEditAddressSelector(mDeviceInfo).Start(callback),
				                                                                            () => {callback?.Invoke(new CompartmentAddressSelection(new ConditionInfo(ConditionCodes.MoveBackwardOneStep, ConditionLocations.CompartmentSelectByCompartment)));}),
				                              mDeviceInfo),

			};
			// The text is built only from non-zero counts. Tambour 2 and locker hub 3 gives two
			// lines, "2 empty vortex compartments" and "3 empty flexhub compartments". Tambour 0
			// and locker hub 3 gives only the second line, and both at 0 gives an empty string.
			var countStr = String.Empty;
			if (vortexsAvailable > 0)
			{
				countStr += $"{vortexsAvailable} empty vortex compartments\n";
			}
			if (flexhubsAvailable > 0)
			{
				countStr += $"{flexhubsAvailable} empty flexhub compartments";
			}
			new ToolDisplayWithOptionsVM(countStr, GUIStrings.CompartmentSelectionMethodPrompt, mDeviceInfo, mTargetTool, optList, 0, true,
			                             finishType =>
				                             {
					                             // Only a cancel is reported here, as
					                             // ProcessCancelled. Any other finish leaves
					                             // reporting to the selector that the chosen option
					                             // started.
					                             if (finishType.IsCancelled())
					                             {
						                             callback?.Invoke(new CompartmentAddressSelection(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.CompartmentSelectMethodChooseOptionScreen)));
					                             }
				                             }).Launch();
		}
	}
}
