using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Input;
using Common.EventAggregator;
using GuiShared;
using ToolControlSystem.Enums;
using static GuiShared.Events;

namespace ToolControlGUI.HardwareInterfaces
{
    /// <summary>
    /// Catches what keyboard-wedge scanners type: characters arriving faster than a person types,
    /// ended by Enter, are published as one user scan. Slow typing is left alone.
    /// </summary>
    public class KeyboardListener : IDisposable
    {
        #region Constants
        /// <summary>
        /// Longest pause between two characters of one scan.
        /// </summary>
        private const long MAX_MILLISECONDS_BETWEEN_CHARACTERS = 50;
        private const int MIN_SCAN_LENGTH = 3;
        #endregion

        #region DataMembers
        private readonly IEventAggregator mEventAggregator;
        private readonly StringBuilder mBuffer = new StringBuilder();
        private readonly Stopwatch mSinceLastCharacter = new Stopwatch();
        private bool mDisposed;
        #endregion

        public KeyboardListener(IEventAggregator eventAggregator)
        {
            mEventAggregator = eventAggregator;
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => InputManager.Current.PostProcessInput += OnPostProcessInput);
        }

        private void OnPostProcessInput(object sender, ProcessInputEventArgs e)
        {
            if (e.StagingItem.Input is TextCompositionEventArgs text && text.RoutedEvent == TextCompositionManager.TextInputEvent)
            {
                if (mSinceLastCharacter.ElapsedMilliseconds > MAX_MILLISECONDS_BETWEEN_CHARACTERS)
                    mBuffer.Clear();
                // Enter arrives as a text "\r" too; it ends the scan below, on its key event.
                if (text.Text != "\r")
                    mBuffer.Append(text.Text);
                mSinceLastCharacter.Restart();
            }
            else if (e.StagingItem.Input is KeyEventArgs key && key.RoutedEvent == Keyboard.KeyDownEvent && key.Key == Key.Enter)
            {
                if (mBuffer.Length >= MIN_SCAN_LENGTH && mSinceLastCharacter.ElapsedMilliseconds <= MAX_MILLISECONDS_BETWEEN_CHARACTERS)
                {
                    mEventAggregator.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData(mBuffer.ToString(), UserScanSources.Keyboard));
                }
                mBuffer.Clear();
            }
        }

        public void Dispose()
        {
            if (mDisposed)
                return;
            mDisposed = true;
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => InputManager.Current.PostProcessInput -= OnPostProcessInput);
        }
    }
}
