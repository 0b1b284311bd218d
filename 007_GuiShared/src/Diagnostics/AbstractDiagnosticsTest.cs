/*
 * Tracks one diagnostic step for display. Start moves a test object from Idle to Running. Finish
 * stores its ConditionInfo, logs it, maps it to Success, Warning or Failed and raises
 * OnFinishedEvent. Property-change notifications keep bound views in step with the state, the
 * result and the detail text. DiagnosticTestMonitor adds a numeric key and a location, so a result
 * can be reported as just a condition code. The custom-state monitor takes its final state
 * straight from the caller instead. An InfoOnly test keeps that state through Start,
 * ResetTestResults and the default result mapping.
 */
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace GuiShared.Diagnostics
{
    public abstract class AbstractDiagnosticTest : NotifyPropertyChangedBase
    {
        /// <summary>
        /// When set, any non-success or null result maps to Warning instead of Failed.
        /// </summary>
        private readonly bool mFailureIsWarning;
        private DiagnosticsTestStateValues mCurrentState;
        private ConditionInfo mResult;
        private string mDetails;

        /// <summary>
        /// Passing infoOnly puts the test in InfoOnly from the start; otherwise the state stays at
        /// the enum's default value until Start or ResetTestResults.
        /// </summary>
        protected AbstractDiagnosticTest(string displayName, bool failureIsWarning = false, bool infoOnly = false)
        {
            DisplayName = displayName;
            mFailureIsWarning = failureIsWarning;
            if (infoOnly)
            {
                CurrentState = DiagnosticsTestStateValues.InfoOnly;
            }
        }

        /// <summary>
        /// Raised at the end of Finish, after Result and the state have been updated.
        /// </summary>
        public event System.Action OnFinishedEvent;

        /// <summary>
        /// Returns the test to Idle with no result so it can run again; an InfoOnly test keeps its
        /// state. Detail text is left as it is.
        /// </summary>
        public void ResetTestResults()
        {
            if (CurrentState != DiagnosticsTestStateValues.InfoOnly)
            {
                CurrentState = DiagnosticsTestStateValues.Idle;
            }

            Result = null;
        }

        public DiagnosticsTestStateValues CurrentState
        {
            get
            {
                return mCurrentState;
            }
            protected set
            {
                mCurrentState = value;
                OnPropertyChanged("CurrentState");
                // ResultInfo is derived from the state, so its change is raised here as well.
                OnPropertyChanged("ResultInfo");
            }
        }

        public string ResultInfo
        {
            get
            {
                if(mCurrentState == DiagnosticsTestStateValues.Failed || mCurrentState == DiagnosticsTestStateValues.Warning)
                {
                    // Result must be set before the state becomes Failed or Warning; Finish
                    // keeps that order. A null result gives no text.
                    return Result?.ShortDisplay;
                }
                return null;
            }
        }

        /// <summary>
        /// Helper method for decoding info from test items that have outcomes codes that don't necessarily mean failure
        /// </summary>
        public virtual void SetCurrentState(ConditionInfo result)
        {
            // Only Condition == Success gives Success, and a null result counts as a failure. For
            // example, Finish(null) on the warning-only Ping monitor ends in Warning.
            if (CurrentState != DiagnosticsTestStateValues.InfoOnly)
            {
                // default behavior
                if (result != null && result.Condition == ConditionCodes.Success)
                {
                    CurrentState = DiagnosticsTestStateValues.Success;
                }
                else if (mFailureIsWarning)
                {
                    CurrentState = DiagnosticsTestStateValues.Warning;
                }
                else
                {
                    CurrentState = DiagnosticsTestStateValues.Failed;
                }
            }
        }

        public void Start(bool logStart = true)
        {
            if (logStart)
            {
                Log.Write("Starting diagnostics " + DisplayName);
            }
            // An InfoOnly test is left unchanged; every other state, including a finished one,
            // becomes Running.
            if(CurrentState != DiagnosticsTestStateValues.InfoOnly)
            {
                CurrentState = DiagnosticsTestStateValues.Running;
            }

        }

        public void Finish(ConditionInfo result, bool logResult = true)
        {
            Result = result;
            if (logResult)
            {
                Log.Write("Finish diagnostics " + DisplayName + ": " + Result.DevInfo());
            }
            // SetCurrentState is virtual, so a subclass may leave the state alone, as the
            // custom-state monitor does.
            SetCurrentState(result);
            // Handlers run synchronously on the calling thread, after the state has been mapped.
            OnFinishedEvent?.Invoke();
        }

        public string DisplayName { get; }

        public ConditionInfo Result
        {
            get { return mResult; }
            set
            {
                mResult = value;
                OnPropertyChanged("Result");
            }
        }

        /// <summary>
        /// Appends a line. Starting from null, "a" and then "b" give "a", a newline and "b".
        /// </summary>
        public void UpdateDetails(string newDetails)
        {
            if (mDetails == null)
            {
                mDetails = newDetails;
            }
            else
            {
                mDetails += "\n" + newDetails;
            }
            OnPropertyChanged("DetailInfo");
        }

        /// <summary>
        /// Overwrites all earlier detail text. Passing null clears it, so the next UpdateDetails
        /// starts fresh.
        /// </summary>
        public void ReplaceDetails(string newDetails)
        {
            mDetails = newDetails;
            OnPropertyChanged("DetailInfo");
        }

        public string DetailInfo
        {
            get { return mDetails; }
        }
    }

    /// <summary>
    /// Monitor whose final state comes from the caller instead of being mapped from the condition
    /// code.
    /// </summary>
    public class DiagnosticsCustomCurrentStateTestMonitor : DiagnosticTestMonitor
    {
        public DiagnosticsCustomCurrentStateTestMonitor(int key, string displayName, ConditionLocations location) : base(key, displayName, location)
        {
            
        }

        public void Finish(ConditionCodes errorCode, DiagnosticsTestStateValues stateValue, string details = null)
        {
            // The base Finish stores the result and raises OnFinishedEvent while the state is
            // still unchanged, because SetCurrentState is empty here; the chosen state is applied
            // only afterwards.
            base.Finish(errorCode, details);
            CurrentState = stateValue;
        }
        public override void SetCurrentState(ConditionInfo result)
        {
            // Do nothing
        }

        /// <summary>
        /// Hides the inherited three-argument Finish, so callers holding this type must pass a
        /// state. Calls made through a DiagnosticTestMonitor reference still reach the base method.
        /// </summary>
        public new void Finish(ConditionCodes errorCode, string details = null, bool logResult = true)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Diagnostic test identified by a numeric key, which is used to match status updates, and by a
    /// location stamped onto every result it reports.
    /// </summary>
    public class DiagnosticTestMonitor : AbstractDiagnosticTest
    {
        public DiagnosticTestMonitor(int key, string displayName, ConditionLocations location, bool isWarningOnly = false, bool isInfoOnly = false) : base(displayName, isWarningOnly, isInfoOnly)
        {
            Key = key;
            Location = location;
        }

        public int Key { get; }

        public int SubKey { get; set; }

        public ConditionLocations Location { get; }

        /// <summary>
        /// Wraps the code, this monitor's location and the details into a ConditionInfo and
        /// finishes with it.
        /// </summary>
        public void Finish(ConditionCodes errorCode, string details = null, bool logResult = true)
        {
            Finish(new ConditionInfo(errorCode, Location, details), logResult);
        }
    }
}
