/*
 * Colours every door of a locker view by its compartment mode, inventory or drop-off, and adds
 * matching entries to the legend. When differentiation of empty compartments is requested and the
 * hardware supplies both its compartment setup and a LockerHub tool list, doors get mixed brushes:
 * inventory doors whose compartment has no ToolID, drop-off doors with no tool in process headed
 * to them, and drop-off doors when the tools in process are unknown. The constructor resolves that
 * capability once, builds the brushes and legend, then colours each item from its current
 * compartment type. SetItemCompartmentTypeAndBackground changes one door's mode and brush, and the
 * bulk method applies it to every item; both refresh the group selector buttons afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    /// <remarks>
    /// <para>In Inventory mode, all eligible compartments are assigned the warning (usually yellow) brush. When
    /// mDifferentiateEmptyCompartments is true, compartments that <b><u>DO NOT</u></b> have an assigned ToolID are
    /// assigned a mixture of the warning and managed-out colors.</para>
    /// <para>In DropOff mode, all eligible compartments are assigned the inTransit (dull orange) brush. When
    /// mDifferentiateEmptyCompartments is true, compartments that no tool in process is expected at are assigned a
    /// mixture of the inTransit and managed-out colors. If the tools in process are unknown, a mixture of the inTransit
    /// and alert colors is used instead.</para>
    /// </remarks>
    public class FxLockerModeColoredVM : FxLockerVM
    {
        #region private fields

        /// <summary>
        /// Plain inventory and drop-off brushes come straight from application resources; the three
        /// mixed brushes are built from resource colours in the constructor.
        /// </summary>
        private readonly System.Windows.Media.Brush mInventoryBrush;
        private readonly System.Windows.Media.Brush mDropOffBrush;
        private readonly System.Windows.Media.Brush mInventoryNotAssignedBrush;
        private readonly System.Windows.Media.Brush mDropOffEmptyBrush;
        private readonly System.Windows.Media.Brush mDropOffUnknownBrush;
        private readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// True only when requested and both the compartment list and the tool list were found, so
        /// the colouring code can use them without further checks.
        /// </summary>
        private readonly bool mDifferentiateEmptyCompartments;
        /// <summary>
        /// Taken from the hardware's own setup, not from the compartmentDisplays argument, and used
        /// only to look up each compartment's ToolID.
        /// </summary>
        private readonly List<CompartmentDisplay> mCompartmentDisplays;
        private readonly ToolControlDevice.Hardware.LockerHub.UserControls.LockerHubToolListVM mLockerHubToolList;

        #endregion

        #region constructors

        /// <summary>
        /// Pass differentiateEmptyCompartments to get the mixed brushes; if the hardware cannot
        /// supply the data, it quietly falls back to plain colours.
        /// </summary>
        public FxLockerModeColoredVM(IDeviceInfo info, List<CompartmentDisplay> compartmentDisplays,
            List<int> notSelectableAddresses = null, bool differentiateEmptyCompartments = false)
            : base(info, compartmentDisplays, displayGroupSelectors: false, notSelectableAddresses: notSelectableAddresses)
        {
            mDeviceInfo = info;
            if (differentiateEmptyCompartments)
            {
                // A missing hardware layer or a hardware interface of another type leaves both
                // lookups null, which turns differentiation off below.
                var lhMainHW = mDeviceInfo.HardwareLayer?.HardwareInterface as ILockerHubMainHw;
                if (lhMainHW != null)
                {
                    var compartmentDisplays1 = lhMainHW.FxSetup?.CompartmentDisplays;
                    if (compartmentDisplays1 != null)
                    {
                        mCompartmentDisplays = compartmentDisplays1;
                    }

                    mLockerHubToolList = mDeviceInfo.HardwareLayer.ToolListManager as ToolControlDevice.Hardware.LockerHub.UserControls.LockerHubToolListVM;
                }
            }

            // For example, a requested differentiation with a setup that has no
            // CompartmentDisplays ends with plain inventory and drop-off colours only.
            if (differentiateEmptyCompartments && mCompartmentDisplays != null && mLockerHubToolList != null)
            {
                mDifferentiateEmptyCompartments = true;
            }
            else
            {
                mDifferentiateEmptyCompartments = false;
            }

            // Preserve any preexisting legend items.
            if (Legend == null)
            {
                Legend = new List<LegendItem>();
            }

            // FindResource throws if any of these resource keys is missing from the application
            // resources.
            var yellow = (System.Windows.Media.Color)Application.Current.FindResource("StdWarningColor");
            var orange = (System.Windows.Media.Color)Application.Current.FindResource("StdInTransitColor");
            var red = (System.Windows.Media.Color)Application.Current.FindResource("StdMgdOutColor");
            var violet = (System.Windows.Media.Color)Application.Current.FindResource("StdAlertColor");
            mInventoryBrush = (System.Windows.Media.Brush)Application.Current.FindResource("StdWarningBrush");
            mDropOffBrush = (System.Windows.Media.Brush)Application.Current.FindResource("StdInTransitBrush");
            // Each mixed brush combines the mode colour with a second colour; GetBrush takes the
            // pair of colours.
            mInventoryNotAssignedBrush = FxLockerVM.GetBrush((yellow, red));
            mDropOffEmptyBrush = FxLockerVM.GetBrush((orange, red));
            mDropOffUnknownBrush = FxLockerVM.GetBrush((orange, violet));
            // Legend order is inventory, inventory empty, drop-off, drop-off empty, drop-off
            // unknown, with the mixed entries only when differentiating.
            Legend.Add(new LegendItem(mInventoryBrush, GUIStrings.Inventory));
            if (mDifferentiateEmptyCompartments)
            {
                Legend.Add(new LegendItem(mInventoryNotAssignedBrush, GUIStrings.Inventory + " (" + GUIStrings.Empty + ")"));
            }

            Legend.Add(new LegendItem(mDropOffBrush, GUIStrings.DropOff));
            if (mDifferentiateEmptyCompartments)
            {
                Legend.Add(new LegendItem(mDropOffEmptyBrush, GUIStrings.DropOff + " (" + GUIStrings.Empty + ")"));
                // This entry depends on the tool list as it is at construction, while door brushes
                // re-check ToolsInProcess on every call.
                if (mLockerHubToolList.ToolsInProcess == null)
                {
                    Legend.Add(new LegendItem(mDropOffUnknownBrush, GUIStrings.DropOff + " (" + GUIStrings.ServiceConnectionError + ")"));
                }
            }

            // initialize the backgrounds for each item based upon its current compartment type
            foreach (var item in Items)
            {
                // An eligible item whose current type is neither inventory nor drop-off makes this
                // throw NotImplementedException.
                this.SetItemCompartmentTypeAndBackground(item, item.WrappedItem.CompartmentType);
            }

            // Initialize the selector button available state.
            UpdateGroupedButtonSelectors();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Assigns the given compartment type, and the background brush that goes with it, to every eligible item.
        /// </summary>
        public void SetAllEligibleItemsCompartmentTypeAndBackground(CompartmentTypes newType)
        {
            // Items that are not eligible, or whose item type does not support newType, keep their
            // previous type and brush.
            foreach (var item in Items)
            {
                this.SetItemCompartmentTypeAndBackground(item, newType);
            }
            
            // Initialize the selector button available state.
            UpdateGroupedButtonSelectors();
        }

        /// <summary>
        /// Sets both the stored compartment type and the door's background; non-addressable doors
        /// and doors in the not-selectable list are left untouched.
        /// </summary>
        public void SetItemCompartmentTypeAndBackground(FxLockerItemVM item, CompartmentTypes newType)
        {
            if (!item.Addressable || mNotSelectableAddresses.Contains(item.Address))
            {
                return;
            }

            // Only the two FlexHub modes are handled; any other type throws, even when the item
            // type supports nothing.
            switch (newType)
            {
                case CompartmentTypes.FlexHub_Inventory:
                    if (item.ItemType.SupportsInventoryMode())
                    {
                        item.WrappedItem.CompartmentType = CompartmentTypes.FlexHub_Inventory;
                        var brush = mInventoryBrush;
                        if (mDifferentiateEmptyCompartments)
                        {
                            // A door with no matching compartment display keeps the plain
                            // inventory brush.
                            var compartmentDisplay = mCompartmentDisplays.FirstOrDefault(cd =>
                                cd.Compartment?.CompartmentNumber == item.Address);
                            if (compartmentDisplay != null)
                            {
                                // Only a compartment with no ToolID gets the mixed brush; for
                                // example, compartment 5 with ToolID null is shown as inventory
                                // (empty).
                                if (!compartmentDisplay.Compartment.ToolID.HasValue)
                                {
                                    brush = mInventoryNotAssignedBrush;
                                }
                            }
                        }

                        SetDoorBackgroundBrush(item.Address, brush);
                    }

                    break;
                case CompartmentTypes.FlexHub_DropOff:
                    if (item.ItemType.SupportsDropOffMode())
                    {
                        item.WrappedItem.CompartmentType = CompartmentTypes.FlexHub_DropOff;
                        var brush = mDropOffBrush;
                        if (mDifferentiateEmptyCompartments)
                        {
                            // Null means the tools in process could not be fetched, so every
                            // drop-off door shows the unknown brush.
                            if (mLockerHubToolList.ToolsInProcess == null)
                            {
                                brush = mDropOffUnknownBrush;
                            }
                            else if (!mLockerHubToolList.ToolsInProcess.Any(tip => tip.Item1.Compartment == item.Address))
                            {
                                brush = mDropOffEmptyBrush;
                            }
                        }

                        SetDoorBackgroundBrush(item.Address, brush);
                    }

                    break;
                default:
                    // Thrown even for items whose type change would otherwise be skipped, because
                    // the check for mode support happens inside each case.
                    throw new NotImplementedException(newType.ToString());
            }
            
            // Initialize the selector button available state.
            UpdateGroupedButtonSelectors();
        }
        #endregion
    }
}
