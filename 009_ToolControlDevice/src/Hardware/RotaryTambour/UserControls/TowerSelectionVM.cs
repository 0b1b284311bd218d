/*
 * Picks the rotary tambour tower to work on and passes it to a callback. With several towers, the
 * user chooses from a button dialog. With one tower, that tower is used directly. With none, the
 * callback gets null.
 */
using System;
using System.Collections.Generic;
using GuiShared;
using GuiShared.ViewModels;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    public static class TowerSelectionVM
    {
        public static void LaunchWithTowerSelect(IDeviceInfo deviceInfo, Action<IRotaryTambourTower> towerSelectedCallback)
        {
            RotaryTambourHardware tambourHardware = deviceInfo?.HardwareLayer?.HardwareInterface as RotaryTambourHardware;
            int numTowers = tambourHardware.HardwareLayer.NumRotaryTambourTowers;

            if (numTowers > 1)
            {
                List<ScreenObjectSelectorDisplay> towerSelectors = new List<ScreenObjectSelectorDisplay>();

                // Buttons are labelled from 1, so tower index 0 shows as "1".
                for (int towerIndex = 0; towerIndex < numTowers; towerIndex++)
                {
                    // A local copy is taken for each loop pass, so each button's lambda passes its
                    // own tower.
                    var tower = tambourHardware.HardwareLayer.RotaryTambourTowers[towerIndex];
                    towerSelectors.Add(new ScreenObjectSelectorDisplay((towerIndex + 1).ToString(), () =>
                    {
                        towerSelectedCallback?.Invoke(tower);
                    }, deviceInfo));
                }

                // The callback runs only when a button is pressed.
                new DialogMultiButtonVM(deviceInfo, "Select target tower number", towerSelectors).Launch();
            }
            else if (numTowers == 1)
            {
                towerSelectedCallback?.Invoke(tambourHardware.HardwareLayer.RotaryTambourTowers[0]);
            }
            else
            {
                // Zero or a negative count leads here, and the callback receives null.
                towerSelectedCallback?.Invoke(null);
            }
        }
    }
}
