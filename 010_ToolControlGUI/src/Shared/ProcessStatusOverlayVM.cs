/*
 * Runs an IStatusOverlayProvider behind an overlay and mirrors its status text. The constructor
 * subscribes to its events, and Activate starts it on a thread-pool task. Each status update sets
 * CurrentStatus with a change notification, and finishing unsubscribes before the base overlay's
 * finish logic runs.
 */
using System.Threading.Tasks;
using GuiShared.ViewModels;

namespace ToolControlGUI.Shared
{
    public class ProcessStatusOverlayVM : AbstractOverlayVM
    {
        private readonly IStatusOverlayProvider mProcess;

        private string mCurrentStatus = string.Empty;

        public ProcessStatusOverlayVM(IStatusOverlayProvider process, string titleString, IDisplayManagerInfo info)
            : base(info)
        {
            mProcess = process;
            mProcess.StatusUpdated += OnStatusUpdated;
            mProcess.Finished += OnProcessFinished;
            TitleString = titleString;
        }

        public string TitleString { get; }

        public override void Activate()
        {
            // Activate returns without waiting for Start to complete.
            Task.Run(()=> mProcess.Start());
        }

        public string CurrentStatus
        {
            get => mCurrentStatus;
            set
            {
                mCurrentStatus = value;
                OnPropertyChanged(nameof(CurrentStatus));
            }
        }

        private void OnStatusUpdated(string status)
        {
            CurrentStatus = status;
        }

        private void OnProcessFinished()
        {
            OnFinished();
        }

        /// <summary>
        /// Unsubscribing first means no status update reaches this overlay after it finishes.
        /// </summary>
        protected override void OnFinished()
        {
            Dispose();
            base.OnFinished();
        }

        /// <summary>
        /// Only OnFinished calls this, so the handlers stay attached until OnFinished runs.
        /// </summary>
        private void Dispose()
        {
            mProcess.StatusUpdated -= OnStatusUpdated;
            mProcess.Finished -= OnProcessFinished;
        }
    }
}
