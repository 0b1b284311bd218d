using Common;
using Common.EventAggregator;
using Common.EventAggregator.Events;
using System;
using System.Collections.Generic;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
	/// <summary>Gives the embedded display to the most recent registered controller. Its text goes out as an
	/// <c>EmbeddedDisplayUpdateTextEvent</c>, and button presses arriving as <c>EmbeddedDisplayButtonPressEvent</c> go to it.</summary>
	public class EmbeddedDisplayManager : IEmbeddedDisplayManager
	{
		/// <summary>A controller's hold on the display, released by Dispose.</summary>
		public class Registration : IDisposable
		{
			private readonly EmbeddedDisplayManager mManager;

			internal Registration (EmbeddedDisplayManager manager, IEmbeddedDisplayController controller)
			{
				mManager = manager;
				Controller = controller;
			}

			internal IEmbeddedDisplayController Controller { get; }

			internal string[] LastText { get; private set; }

			/// <summary>Stores the text, and shows it when this registration holds the display.</summary>
			public void SetTextRequest (string[] lines)
			{
				LastText = (string[])lines?.Clone();
				mManager.OnTextRequest(this);
			}

			public void Dispose ()
			{
				mManager.Release(this);
			}
		}

		private readonly IEventAggregator mEventManager;
		private readonly List<Registration> mRegistrations = new List<Registration>();
		private readonly object mLock = new object();
		private readonly EmbeddedLedColors[] mLedStates;

		public EmbeddedDisplayManager (IEventAggregator eventManager, int displayLines, int displayColumns, int ledCount = 0)
		{
			mEventManager = eventManager;
			DisplayLines = displayLines;
			DisplayColumns = displayColumns;
			mLedStates = new EmbeddedLedColors[ledCount];
			mEventManager.GetEvent<Events.EmbeddedDisplayButtonPressEvent>().Subscribe(OnEmbeddedDisplayButtonPressEvent, ThreadOption.BackgroundThread, true);
		}

		public int DisplayLines { get; }
		public int DisplayColumns { get; }

		public char UpArrow => '^';
		public char DownArrow => 'v';
		public char LeftArrow => '<';
		public char RightArrow => '>';
		public char LockIcon => '#';
		public char SelectIcon => '>';
		public char BlockIcon => '\u2588';

		public Registration RegisterForControl (IEmbeddedDisplayController requestor)
		{
			var registration = new Registration(this, requestor);
			lock (mLock)
			{
				mRegistrations.Add(registration);
			}
			return registration;
		}

		/// <summary>Pads or cuts the line to the display width; the end string, when given, takes the last columns.</summary>
		public string TrimLineToFit (string line, string endOverrideString = null)
		{
			line = line ?? string.Empty;
			string end = endOverrideString ?? string.Empty;
			int textColumns = Math.Max(0, DisplayColumns - end.Length);
			string text = line.Length > textColumns ? line.Substring(0, textColumns) : line.PadRight(textColumns);
			return (text + end).Substring(0, Math.Min(DisplayColumns, text.Length + end.Length));
		}

		public void UpdateLedState (int ledIndex, EmbeddedLedColors color)
		{
			if (ledIndex >= 0 && ledIndex < mLedStates.Length)
			{
				mLedStates[ledIndex] = color;
			}
			Log.Write($"Embedded display LED {ledIndex}: {color}");
		}

		private void OnTextRequest (Registration registration)
		{
			string[] text;
			lock (mLock)
			{
				if (mRegistrations.Count == 0 || mRegistrations[mRegistrations.Count - 1] != registration)
				{
					return;
				}
				text = registration.LastText;
			}
			mEventManager.GetEvent<Events.EmbeddedDisplayUpdateTextEvent>().Publish(text);
		}

		/// <summary>Removes the registration; when it held the display, the one below gets it back.</summary>
		private void Release (Registration registration)
		{
			Registration top = null;
			lock (mLock)
			{
				bool wasTop = mRegistrations.Count > 0 && mRegistrations[mRegistrations.Count - 1] == registration;
				mRegistrations.Remove(registration);
				if (wasTop && mRegistrations.Count > 0)
				{
					top = mRegistrations[mRegistrations.Count - 1];
				}
			}
			top?.Controller.ChildClosing();
		}

		private void OnEmbeddedDisplayButtonPressEvent (EmbeddedDisplayButtons button)
		{
			IEmbeddedDisplayController top;
			lock (mLock)
			{
				top = mRegistrations.Count > 0 ? mRegistrations[mRegistrations.Count - 1].Controller : null;
			}

			try
			{
				top?.OnButtonPressed(button);
			}
			catch (Exception ex)
			{
				Log.Write(Log.Type.Error, $"{ConditionLocations.EmbeddedDisplayManager_OnEmbeddedDisplayButtonPressEvent}: {ex}");
			}
		}

		public void Dispose ()
		{
			mEventManager.GetEvent<Events.EmbeddedDisplayButtonPressEvent>().Unsubscribe(OnEmbeddedDisplayButtonPressEvent);
			lock (mLock)
			{
				mRegistrations.Clear();
			}
		}
	}
}
