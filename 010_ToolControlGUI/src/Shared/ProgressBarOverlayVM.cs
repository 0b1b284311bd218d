/*
 * Overlay that shows a prompt with a progress bar for a set duration, then runs a callback once it
 * is told the time is up. It can also publish a sound request carrying the prompt text when
 * activated, before the base activation runs.
 */
using System;
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
	public class ProgressBarOverlayVM : AbstractOverlayBaseVM<IDisplayManagerBase>, IProgressBarAnimated
	{
		private readonly Action mCallback;
		private readonly bool mSpeakUserPrompt;

		public ProgressBarOverlayVM(string userPrompt, Action callback, IDisplayManagerBase info,
			int milliSecToShow = 10000, bool speakUserPrompt = false)
			: base(info, 0, null)
		{
			UserPromptText = userPrompt;
			// Stored as a double; the default of 10000 milliseconds shows the bar for ten seconds.
			MilliSecsToShow = milliSecToShow;
			mCallback = callback;
			mSpeakUserPrompt = speakUserPrompt;
		}

		public override void Activate()
		{
			if(mSpeakUserPrompt)
				Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Silence, UserPromptText));

			base.Activate();
		}

		/// <summary>
		/// Called when the shown time elapses. It finishes the overlay and then invokes the
		/// callback.
		/// </summary>
		public void OnElapsed()
		{
			Finish();
		}

		private void Finish()
		{
			OnFinished();
			mCallback?.Invoke();
		}

		public string UserPromptText { get; }

		public double MilliSecsToShow { get; }
	}
}
