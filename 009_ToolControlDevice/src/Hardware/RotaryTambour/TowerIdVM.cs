/*
 * Guides the user through matching the tower boards found on COM ports to their physical order.
 * Activate checks the inputs, sets every board's LEDs blinking, then calls
 * ChangeSelectedTowerCommand, which lights one candidate and turns the rest off. Accept moves the
 * lit board from the found list to the caller's ordered list, and Undo moves the last accepted
 * board back. Each batch of board commands first registers its expected reply count through
 * PrepForTowerResponse. OnTowerResponse then counts the replies down and either runs the batch's
 * success action or finishes with the collected errors. CommandActive stays true while a batch is
 * outstanding; the three commands are enabled only when it is false.
 */
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using GuiShared.ViewModels;
using ToolControlHardware.Communication.Commands;
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    public class TowerIdVM : AbstractStandardDeviceOverlayBaseVM
    {
        private const int LED_FLASH_RATE_MSEC = 750;
        /// <summary>
        /// Fixed at construction. The found and identified lists always hold this many boards
        /// between them, so it serves both as the total shown to the user and as the reply count
        /// for commands sent to every board.
        /// </summary>
        private readonly int mExpectedNumberTowers;
        private readonly Action<ConditionInfo> mCallback;
        /// <summary>
        /// A private copy, so removing boards from it never changes the caller's list.
        /// </summary>
        private readonly List<AbstractComPortDeviceInitializer.PortSearchInfo> mFoundTowerBoards;
        /// <summary>
        /// The caller's own list. It is cleared in the constructor and filled in accepted order, so
        /// the caller reads the final tower order from it.
        /// </summary>
        private readonly List<AbstractComPortDeviceInitializer.PortSearchInfo> mIdentifiedTowerBoards;
        /// <summary>
        /// Starts at 0, and ChangeSelectedTowerCommandExecute increments it before use, so the
        /// first candidate lit is index 1 (with two towers, the second board found).
        /// </summary>
        private int mFlashingTowerIndex;
        private string mCurrentStepInstructions;
        private int mTowerRemainingResponseCount;
        /// <summary>
        /// Success action for the current batch. PrepForTowerResponse replaces it each time, so
        /// only one batch is tracked at a time.
        /// </summary>
        private Action mTowerResponseCallback;
        private int mCurrentTowerNumber = 1;
        /// <summary>
        /// Starts true, so all three commands stay disabled until the first lighting batch has been
        /// fully answered.
        /// </summary>
        private bool mCommandActive = true;
        private readonly object mLockObject = new object();
        private readonly List<ConditionInfo> mProblemResponseList = new List<ConditionInfo>();

        public TowerIdVM(List<AbstractComPortDeviceInitializer.PortSearchInfo> existingTowerBoards,
            List<AbstractComPortDeviceInitializer.PortSearchInfo> orderedTowerBoards,
            IDeviceInfo deviceInfo,
            Action<ConditionInfo> callback)
            : base(GUIStrings.AuxTowerSetup, deviceInfo, HelpMenuKey.RotaryTambourID)
        {
            // A null list gives 0 expected towers, so Activate fails on the "< 2" check before its
            // null checks.
            mExpectedNumberTowers = existingTowerBoards?.Count ?? 0;
            mFoundTowerBoards = existingTowerBoards == null ? null : existingTowerBoards.ToList();
            mIdentifiedTowerBoards = orderedTowerBoards;
            mIdentifiedTowerBoards?.Clear();
            mCallback = callback;

            ChangeSelectedTowerCommand = deviceInfo.CommandFactory.Create(x => ChangeSelectedTowerCommandExecute(), this,
                                                                          vm => vm.CommandActive,
                                                                          commandActive => !commandActive, ConditionLocations.StepByStepTwrIdCmdChange);
            AcceptSelectedTowerCommand = deviceInfo.CommandFactory.Create(x => AcceptSelectedTowerCommandExecute(), this,
                                                                          vm => vm.CommandActive,
                                                                          commandActive => !commandActive, ConditionLocations.StepByStepTwrIdCmdAccept);
            // Undo is enabled only when no batch is pending and at least one tower has been
            // accepted (tower number above 1).
            UndoLastSelectedTowerCommand = deviceInfo.CommandFactory.Create(x => UndoLastSelectedTowerCommandExecute(), this,
                                                                            vm => vm.CommandActive, vm => vm.CurrentTowerNumber,
                                                                            (commandActive, towerNum) => (!commandActive && towerNum > 1), ConditionLocations.StepByStepTwrIdCmdUndo);
        }

        public int CurrentTowerNumber
        {
            get => mCurrentTowerNumber;
            // The setter also refreshes the instructions, so the on-screen text always follows the
            // number.
            set
            {
                mCurrentTowerNumber = value;
                OnPropertyChanged(nameof(CurrentTowerNumber));
                UpdateCurrentStepInstructions();
            }
        }

        public ICommand ChangeSelectedTowerCommand { get; }
        public ICommand AcceptSelectedTowerCommand { get; }
        public ICommand UndoLastSelectedTowerCommand { get; }

        public bool CommandActive
        {
            get { return mCommandActive; }
            set
            {
                mCommandActive = value;
                OnPropertyChanged(nameof(CommandActive));
            }
        }

        public string CurrentStepInstructions
        {
            get { return mCurrentStepInstructions; }
            set
            {
                mCurrentStepInstructions = value;
                OnPropertyChanged(nameof(CurrentStepInstructions));
            }
        }

        public override void Activate()
        {
            // Order matters: validate first, then show the instructions, then start all boards
            // blinking; the first candidate is lit only after every board confirms the flash rate.
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.StepByStepTwrIdStart, Info,
                delegate
                {
                    // IMPORTANT always initialize the test specific properties in inherited classes
                    base.Activate();

                    // double-check that we've already located at least 2 Towers
                    if (mExpectedNumberTowers < 2)
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.ParameterError, ConditionLocations.StepByStepTwrIdStart,
                            $"{nameof(mExpectedNumberTowers)} {mExpectedNumberTowers} < 2"), null);
                    }

                    if (mFoundTowerBoards == null)
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.ParameterError, ConditionLocations.StepByStepTwrIdStart,
                            $"{nameof(mFoundTowerBoards)} is null"), null);
                    }

                    if (mIdentifiedTowerBoards == null)
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.ParameterError, ConditionLocations.StepByStepTwrIdStart,
                            $"{nameof(mIdentifiedTowerBoards)} is null"), null);
                    }

                    UpdateCurrentStepInstructions();

                    // first issue a command to all boards that sets all LEDs to blink, command mode
                    SetFlashRate(LED_FLASH_RATE_MSEC, delegate
                    {
                        // all Towers flashing, now the first one flashes solid
                        ChangeSelectedTowerCommand.Execute(null);
                    });
                }, null);
        }

        /// <summary>
        /// Finishes with ProcessCancelled straight away. Unlike the success path through
        /// TurnOffAllTowersAndExit, no LED commands are sent.
        /// </summary>
        protected override void CancelCommandExecute()
        {
            Completed(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.StepByStepTwrIdCancel));
        }

        /// <summary>
        /// Sends to both lists because together they cover every board. The callback runs only if
        /// all replies succeed. A rate of 0 is used on exit to leave command mode.
        /// </summary>
        private void SetFlashRate(int flashRate, Action callback)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.StepByStepTwrIdSetFlashRate, Info,
                delegate
                {
                    // Registered before any command is sent, so even an immediate reply decrements
                    // the correct count.
                    PrepForTowerResponse(mExpectedNumberTowers, delegate
                    {
                        callback?.Invoke();
                    });

                    foreach (AbstractComPortDeviceInitializer.PortSearchInfo tower in mFoundTowerBoards)
                    {
                        // The port name is copied per iteration so each reply's error details name
                        // its own board.
                        string idString = tower.PortName;
                        tower.Board.SendCommandToDevice(new LedFlashRateCommand((r, _) => OnTowerResponse(r, idString), flashRate));
                    }

                    foreach (AbstractComPortDeviceInitializer.PortSearchInfo tower in mIdentifiedTowerBoards)
                    {
                        string idString = tower.PortName;
                        tower.Board.SendCommandToDevice(new LedFlashRateCommand((r, _) => OnTowerResponse(r, idString), flashRate));
                    }
                }, null);
        }

        private void UpdateCurrentStepInstructions()
        {
            // For example, with 3 towers expected, number 4 (after the third accept) shows
            // Complete; number 2 shows "(2/3)" with that step's instructions.
            if (CurrentTowerNumber > mExpectedNumberTowers)
            {
                CurrentStepInstructions = GUIStrings.Complete;
            }
            else
            {
                CurrentStepInstructions = $"{GUIStrings.Tower} ({CurrentTowerNumber}/{mExpectedNumberTowers}).\n" +
                                          $"{string.Format(GUIStrings.TowerIdInstructions, CurrentTowerNumber)}";
            }
        }

        private void PrepForTowerResponse(int expectedResponseCount, Action successCallback)
        {
            mTowerRemainingResponseCount = expectedResponseCount;
            mProblemResponseList.Clear();
            mTowerResponseCallback = successCallback;
        }

        private void OnTowerResponse(ConditionCodes result, string id)
        {
            // The lock makes the decrement, the error append and the zero check a single step
            // relative to other reply calls.
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.StepByStepTwrIdOnTwrResponse, Info,
                delegate
                {
                    // track responses: every unsuccessful one is collected and reported together
                    lock (mLockObject)
                    {
                        mTowerRemainingResponseCount--;

                        if (result != ConditionCodes.Success)
                        {
                            mProblemResponseList.Add(new ConditionInfo(result,
                                                                       ConditionLocations.StepByStepTwrIdOnTwrResponse,
                                                                       id));
                        }

                        // Decides only when the last reply arrives. Example with 3 boards: if one
                        // fails, that single ConditionInfo is passed to Completed. If two fail, a
                        // Group condition is passed, with one "Condition (port)" line per failure.
                        // Either way the success action does not run.
                        if (mTowerRemainingResponseCount == 0)
                        {
                            if (mProblemResponseList.Count == 0)
                            {
                                mTowerResponseCallback?.Invoke();
                            }
                            else
                            {
                                // failure, log all the issues in one error and exit
                                ConditionInfo resultToUse =
                                    mProblemResponseList.Count == 1
                                        ? mProblemResponseList[0]
                                        : new ConditionInfo(ConditionCodes.Group, ConditionLocations.StepByStepTwrIdOnTwrResponse,
                                        string.Join(Environment.NewLine,
                                                    mProblemResponseList.Select(p => $"{p.Condition} ({p.Details})")));

                                Completed(resultToUse);
                            }
                        }
                    }
                }, null);
        }

        /// <summary>
        /// The index wraps: with 3 found boards, index 2 becomes 3 and then 0. Only the selected
        /// board gets LedsOn; every other found board gets LedsOff.
        /// </summary>
        private void ChangeSelectedTowerCommandExecute()
        {
            CommandActive = true;

            // increment the tower being displayed and show it
            mFlashingTowerIndex++;
            if (mFlashingTowerIndex >= mFoundTowerBoards.Count)
            {
                mFlashingTowerIndex = 0;
            }

            // change the LED status on all boards to single LED flash or off
            PrepForTowerResponse(mFoundTowerBoards.Count, delegate
            {
                CommandActive = false;
            });

            for (int index = 0; index < mFoundTowerBoards.Count; index++)
            {
                string idString = mFoundTowerBoards[index].PortName;
                if (index == mFlashingTowerIndex)
                {
                    mFoundTowerBoards[index].Board.SendCommandToDevice(new LedsOnCommand((r, _) => OnTowerResponse(r, idString)));
                }
                else
                {
                    mFoundTowerBoards[index].Board.SendCommandToDevice(new LedsOffCommand((r, _) => OnTowerResponse(r, idString)));
                }
            }
        }

        /// <summary>
        /// Turns off the LEDs on all boards, then sets the flash rate to 0, and finishes with the
        /// given result only after both batches succeed. The inner SetFlashRate re-registers the
        /// reply count only after the first batch has reached zero.
        /// </summary>
        private void TurnOffAllTowersAndExit(ConditionInfo result)
        {
            CommandActive = true;
            PrepForTowerResponse(mExpectedNumberTowers, delegate
            {
                // turn off command mode
                SetFlashRate(0, delegate
                {
                    Completed(result);
                });
            });

            foreach (AbstractComPortDeviceInitializer.PortSearchInfo tower in mFoundTowerBoards)
            {
                string idString = tower.PortName;
                tower.Board.SendCommandToDevice(new LedsOffCommand((r, _) => OnTowerResponse(r, idString)));
            }

            foreach (var tower in mIdentifiedTowerBoards)
            {
                string idString = tower.PortName;
                tower.Board.SendCommandToDevice(new LedsOffCommand((r, _) => OnTowerResponse(r, idString)));
            }
        }

        /// <summary>
        /// The index is not reset after RemoveAt. For example, with found boards [A,B,C] and B
        /// (index 1) accepted, the list becomes [A,C]; the next Change moves to index 2, wraps to
        /// 0, and lights A.
        /// </summary>
        private void AcceptSelectedTowerCommandExecute()
        {
            CommandActive = true;
            // remove the Tower from found towers list
            AbstractComPortDeviceInitializer.PortSearchInfo identifiedTower = mFoundTowerBoards[mFlashingTowerIndex];
            mFoundTowerBoards.RemoveAt(mFlashingTowerIndex);

            mIdentifiedTowerBoards.Add(identifiedTower);

            CurrentTowerNumber++;

            // check if we have confirmed all Towers
            if (mFoundTowerBoards.Count == 0)
            {
                // success, exit
                TurnOffAllTowersAndExit(new ConditionInfo(ConditionCodes.Success, ConditionLocations.StepByStepTwrIdOnAccept));
            }
            else
            {
                // make it stop blinking and change back to command mode
                identifiedTower.Board.SendCommandToDevice(new LedFlashRateCommand(delegate
                    {
                        ChangeSelectedTowerCommand.Execute(null);
                    },
                    0));
            }
        }

        /// <summary>
        /// The undone board goes back to the end of the found list. Because the index resets to 0,
        /// the next Change lights index 1. The board's LEDs are turned off and its blink rate
        /// restored, so it rejoins the blinking set before the next candidate is lit.
        /// </summary>
        private void UndoLastSelectedTowerCommandExecute()
        {
            CommandActive = true;
            AbstractComPortDeviceInitializer.PortSearchInfo lastTowerConfirmed = mIdentifiedTowerBoards.LastOrDefault();
            if (lastTowerConfirmed != null)
            {
                mIdentifiedTowerBoards.Remove(lastTowerConfirmed);
                mFoundTowerBoards.Add(lastTowerConfirmed);
                CurrentTowerNumber--;
                mFlashingTowerIndex = 0;

                // make it stop blinking in command mode
                lastTowerConfirmed.Board.SendCommandToDevice(new LedsOffCommand(delegate
                {
                    lastTowerConfirmed.Board.SendCommandToDevice(new LedFlashRateCommand(delegate
                        {
                            ChangeSelectedTowerCommand.Execute(null);
                        },
                        LED_FLASH_RATE_MSEC));
                }));
            }
            else
            {
                // With nothing to undo, no board command is sent, so the commands are re-enabled
                // here directly.
                CommandActive = false;
            }
        }

        private void Completed(ConditionInfo result)
        {
            // OnFinished runs before the caller's callback is invoked.
            OnFinished();
            mCallback?.Invoke(result);
        }
    }
}
