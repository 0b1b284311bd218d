/*
 * Runs a four-step workflow. It tears down the device's current hardware connection, searches for
 * tower boards, lets the user put them in order when more than one is expected, and saves their
 * COM ports to the device's locker preferences. The steps run in the order MakeTaskList gives.
 * Each step ends by calling NextTask, with null to move on or with a ConditionInfo describing what
 * went wrong. The search fills mFoundTowerBoards, identification fills mOrderedTowerBoards from
 * it, and saving reads mOrderedTowerBoards. Because the first step disposes the hardware layer,
 * RestoreDeviceToDefaultState reinitializes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    internal class AuxTowerSetup : AbstractToolReturnWorkFlow
    {
        /// <summary>
        /// Pause in milliseconds after disposing the hardware layer, before the search step is
        /// started.
        /// </summary>
        private const int SLEEP_FOR_SERIAL_PORT_AFTER_DISPOSE_MSEC = 4000;

        /// <summary>
        /// Number of boards the search must find. A value of 1 also makes identification a no-op
        /// and clears the saved tower list.
        /// </summary>
        private readonly int mExpectedNumberTowers;
        
        /// <summary>
        /// Filled by the search initializer in step 2 and handed to TowerIdVM in step 3.
        /// </summary>
        private readonly List<AbstractComPortDeviceInitializer.PortSearchInfo> mFoundTowerBoards;
        /// <summary>
        /// Filled by TowerIdVM in the order the user assigns. It is only written to preferences
        /// when more than one tower is expected.
        /// </summary>
        private readonly List<AbstractComPortDeviceInitializer.PortSearchInfo> mOrderedTowerBoards;

        public AuxTowerSetup(int expectedNumberTowers, IDeviceInfo deviceInfo) : base(deviceInfo)
        {
            mFoundTowerBoards = new List<AbstractComPortDeviceInitializer.PortSearchInfo>();
            mOrderedTowerBoards = new List<AbstractComPortDeviceInitializer.PortSearchInfo>();
            mExpectedNumberTowers = expectedNumberTowers;
        }

        protected override List<Action> MakeTaskList()
        {
            // Order matters: the search runs after the old connection is disposed, identification
            // needs the found boards, and saving needs the ordered list.
            return new List<Action> { DisposeExistingHardware, TowerSearch, TowerIdentification, SaveResults };
        }

        protected override void RestoreDeviceToDefaultState(Action callback)
        {
            // The workflow disposed the hardware layer in step 1, so it is reinitialized here
            // before the callback runs. The same callback is also given as the handler's last
            // argument.
            ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ConditionLocations.AuxTowerSetup_RestoreDeviceToDefaultState,
                mInfo, () =>
                {
                    //Reinitialize hardware, needed for wrapup operations
                    mInfo.HardwareLayer?.Reinitialize();
                    callback?.Invoke();
                }, callback);
        }

        #region Step 1 - Dispose existing hardware

        private void DisposeExistingHardware()
        {
            new PleaseWaitVM(() =>
            {
                // Dispose existing hardware
                mInfo.HardwareLayer.Dispose();

                // Blocks this background action for four seconds after disposal before advancing
                // to the search.
                System.Threading.Thread.Sleep(SLEEP_FOR_SERIAL_PORT_AFTER_DISPOSE_MSEC);

                NextTask(null);
            }, GUIStrings.ResettingDevice, mInfo, () => { NextTask(null); },
                e =>
                {
                    // An exception while disposing becomes the step's result instead of advancing
                    // with null.
                    NextTask(new ConditionInfo(e, ConditionLocations.AuxTowerSetupOnDisposeExistingHardwareResult));
                }).Launch();
        }

        #endregion

        #region Step 2 - Find all tower boards 

        private void TowerSearch()
        {
            //Search for the boards, and if expectation matched, continue task.  Else, display error report dialog
            new RotaryTambourCbiGroupInitializer(mInfo, mFoundTowerBoards)
                .Start(result =>
                {
                    if (result.Condition == ConditionCodes.Success)
                    {
                        var numberTowersFound = mFoundTowerBoards.Count();
                        // Example: expecting 3 and finding 2 boards reports
                        // ACTION_REQUIRED_BY_USER with the localized text "Expected: 3, Found: 2".
                        if (numberTowersFound == mExpectedNumberTowers)
                        {
                            NextTask(null);
                        }
                        else
                        {
                            NextTask(new ConditionInfo(ConditionCodes.ACTION_REQUIRED_BY_USER,
                                ConditionLocations.AuxTowerSetupOnTowerComPortSearchResult,
                                $@"{GUIStrings.Expected}: {mExpectedNumberTowers}, {GUIStrings.Found}: {numberTowersFound}"));
                        }
                    }
                    else
                    {
                        // A failed search passes its own ConditionInfo on unchanged, without
                        // checking the count.
                        NextTask(result);
                    }
                });
        }


        #endregion

        #region Step 3 - Tower Assignment

        private void TowerIdentification()
        {
            // With one tower there is nothing to order, so the step advances at once and
            // mOrderedTowerBoards stays empty. SaveResults clears Towers in that case rather than
            // reading the empty list.
            if (mExpectedNumberTowers == 1)
            {
                NextTask(null);
                return;
            }
            // Whatever ConditionInfo TowerIdVM returns, null included, becomes this step's result.
            new TowerIdVM(mFoundTowerBoards, mOrderedTowerBoards, mInfo, r =>
            {
                NextTask(r);
            }).Launch();
            return;
        }

        #endregion

        #region Step 4 - Save results
        
        private void SaveResults()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.AuxTowerSetupOnSaveResults,
                mInfo, 
                () =>
                {
                    // Preferences are loaded per device serial number, and a missing TxInfo is
                    // created so the tower list can be assigned.
                    LockerHubPreferences prefs = LockerHubPreferences.LoadFromFile(mInfo.Device.SerialNumber);
                    if (prefs.TxInfo == null)
                    {
                        prefs.TxInfo = new RotaryTambourSetupInfo();
                    }
                    if (mExpectedNumberTowers == 1)
                    {
                        prefs.TxInfo.Towers = null; //make sure no multi-tower config remains in this case
                    }
                    else
                    {
                        // The list is rebuilt in the order of mOrderedTowerBoards, so each entry's
                        // position follows the user's assignment. Only the port name is stored per
                        // tower.
                        prefs.TxInfo.Towers = mOrderedTowerBoards.Select(otb => new RotaryTambourTowerInfo //overwrite everything so stale info is purged
                        {
                            //Other fields used to have counts and serial numbers, but are not currently used
                            ComPort = otb.PortName
                        }).ToList();
                    }
                    prefs.WriteToFile();
                    NextTask(null);
                },
                () =>
                {
                    // Any exception while loading or writing preferences reports an Exception
                    // condition for this step.
                    NextTask(new ConditionInfo(ConditionCodes.Exception, ConditionLocations.AuxTowerSetupOnSaveResults));
                });
        }

        #endregion
    }
}
