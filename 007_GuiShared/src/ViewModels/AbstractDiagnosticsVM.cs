/*
 * Base for diagnostics menus that run tests while ProcessActive is set and show each test as a
 * DiagnosticTestMonitor in TestItems. Its commands read ProcessActive and Successful through the
 * command factory, and setting ProcessActive refreshes can-execute state for all of them. Test
 * commands and Cancel are enabled only while no process runs. Finish is enabled only once nothing
 * runs and Successful is true.
 */
using System;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.Enums;
using GuiShared.Diagnostics;

namespace GuiShared.ViewModels
{
    public abstract class AbstractDiagnosticsVM : AbstractMenuVM
    {
        protected readonly string mSystemIdentifier;

        private bool mProcessActive;
        private bool mSuccessful;

        /// <summary>
        /// systemIdentifierOverride may be null; it is passed unchanged to IdAndTimeStamp whenever
        /// the test header is rebuilt.
        /// </summary>
        protected AbstractDiagnosticsVM(string title, IDisplayManagerBase info, string systemIdentifierOverride = null, bool enableSettingsCommand = false) : base(info, title, enableSettingsCommand)
        {
            mSystemIdentifier = systemIdentifierOverride;
            TestItems = info.ObservableCollectionFactory.Create<DiagnosticTestMonitor>();
        }

        public string TestInfo { get; private set; }

        protected void UpdateTestInfo()
        {
            TestInfo = Info.IdAndTimeStamp(true, mSystemIdentifier);
            OnPropertyChanged("TestInfo");
        }

        protected ICommand ConstructTestCommand(Action test, ConditionLocations location, bool writeToLog = true)
        {
            // The can-execute negates ProcessActive, so the command is disabled while any test
            // runs; a null test action makes the command a no-op.
            return Info.CommandFactory.Create<AbstractDiagnosticsVM, bool>((x) => { test?.Invoke(); }, this, (x) => x.ProcessActive, (x) => !x, location,
                HandlerType.DisplayOverlay_Background, writeToLog);
        }

        /// <summary>
        /// Cancel gets the same gating as a test command, so it can't be pressed while a test is
        /// running.
        /// </summary>
        protected override ICommand CancelCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
        {
            return ConstructTestCommand(defaultExecute, defaultLocation, defaultWriteToFile);
        }

        protected override ICommand FinishCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
        {
            return Info.CommandFactory.Create<AbstractDiagnosticsVM, bool, bool>((x) => { defaultExecute?.Invoke();  }, this, (x) => x.ProcessActive, (x) => x.Successful,
                (x, y) => (!x && y), defaultLocation, HandlerType.DisplayOverlay_Background, defaultWriteToFile);
        }

        public bool ProcessActive
        {
            get { return mProcessActive; }
            set
            {
                mProcessActive = value;
                OnPropertyChanged("ProcessActive");
                Info.CommandFactory.RefreshCommandCanExecute();
            }
        }

        public bool Successful
        {
            get { return mSuccessful; }
            protected set
            {
                mSuccessful = value;
                OnPropertyChanged("Successful");
            }
        }

        public ObservableCollectionRangeBase<DiagnosticTestMonitor> TestItems { get; }

        protected void AddTestItem(DiagnosticTestMonitor testItem)
        {
            // Null monitors are skipped, so a monitor from a factory call can be passed in without
            // a check.
            if (testItem != null)
                TestItems.Add(testItem);
        }

        protected void ClearTestItems()
        {
            TestItems.Clear();
        }
    }
}
