/*
 * Shows text produced by a caller-supplied callback in a device overlay. RefreshTestInfo puts the
 * callback's result into TestOutput and stamps TestInfo from Info.IdAndTimeStamp. It runs on every
 * Activate, before the base activation, and whenever RefreshCommand executes, which is always
 * enabled.
 */
using System;
using System.Data.Common;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControlGUI;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.Enums;

namespace ToolControlDevice.OverlayControls
{
    public class ShowTestOutputVM : AbstractStandardDeviceOverlayVM
    {
        private readonly Func<string> mGetTestInfoCallback;
        /// <summary>
        /// Starts empty so bindings have a non-null value before the first refresh.
        /// </summary>
        private string mTestOutput = "";

        public ShowTestOutputVM(IDisplayManagerInfo info, string title, Func<string> getTestInfoCallback, ConditionLocations conditionLocation) :
            base(title, info)
        {
            mGetTestInfoCallback = getTestInfoCallback;

            RefreshCommand = new AdvancedCommand(info.ErrorHandlerFactory, conditionLocation)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => { RefreshTestInfo(); }
            };
        }

        public ICommand RefreshCommand { get; }

        public override void Activate()
        {
            RefreshTestInfo();
            base.Activate();
        }

        public string TestOutput
        {
            get { return mTestOutput; }
            set
            {
                mTestOutput = value; OnPropertyChanged(nameof(TestOutput));
            }
        }

        /// <summary>
        /// The private setter raises no notification, so RefreshTestInfo raises the change for it
        /// explicitly after each update.
        /// </summary>
        public string TestInfo { get; private set; }

        private void RefreshTestInfo()
        {
            TestOutput = mGetTestInfoCallback.Invoke();
            TestInfo = Info.IdAndTimeStamp();
            OnPropertyChanged(nameof(TestInfo));
        }
    }
}
