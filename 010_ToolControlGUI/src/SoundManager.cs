using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Media;
using System.Runtime.CompilerServices;
using System.Speech.Synthesis;
using System.Threading;
using Common;
using Common.EventAggregator;
using Common.EventAggregator.Events;
using Common.Timers;
using GuiShared;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;
using static GuiShared.Events;

namespace ToolControlGUI
{
    /// <summary>
    /// Plays the sounds requested through SoundRequestEvent one after another, in the order they
    /// were requested. A sound is the file of its SoundFiles name in the Audio folder of the
    /// selected language, as FileTypesLocator places sound files: the custom sound file in the
    /// data folder overrides the one installed beside the program. A missing file is logged.
    /// A request's TextToSpeak is said after its sound file, in the voice of its language.
    /// Nag sounds repeat until SoundStopNagRequestEvent names them: ForceNag always, Nag only
    /// while nagging is on (ChangeNagSetting).
    /// </summary>
    public class SoundManager : ISoundManager
    {
        private const int NAG_REPEAT_MSECS = 10000;

        private readonly IEventAggregator mEventManager;
        private readonly BlockingCollection<SoundInfo> mQueue = new BlockingCollection<SoundInfo>();
        private readonly Dictionary<SoundFiles, SoundInfo.PlayOptions> mNags = new Dictionary<SoundFiles, SoundInfo.PlayOptions>();
        private readonly RepeatingTimer mNagTimer;
        private readonly Thread mPlayerThread;
        private bool mNagEnabled;
        private Languages mLanguage;
        private SoundPlayer mPlayer;

        public SoundManager(IEventAggregator eventManager)
        {
            mEventManager = eventManager;
            mNagTimer = new RepeatingTimer(OnNagTimerElapsed, NAG_REPEAT_MSECS);

            mPlayerThread = new Thread(PlayQueuedSounds) { IsBackground = true, Name = nameof(SoundManager) };
            mPlayerThread.Start();

            mEventManager.GetEvent<SoundRequestEvent>().Subscribe(OnSoundRequest, ThreadOption.PublisherThread, true);
            mEventManager.GetEvent<SoundStopNagRequestEvent>().Subscribe(OnStopNagRequest, ThreadOption.PublisherThread, true);
            mEventManager.GetEvent<CultureChangedEvent>().Subscribe(OnCultureChanged, ThreadOption.PublisherThread, true);
        }

        public void ChangeNagSetting(bool enabled)
        {
            lock (mNags)
            {
                mNagEnabled = enabled;
            }
        }

        /// <summary>
        /// Stops the nags and the sound file playing, and drops the sounds still waiting. A text
        /// being spoken is said to its end.
        /// </summary>
        public void Dispose()
        {
            mEventManager.GetEvent<SoundRequestEvent>().Unsubscribe(OnSoundRequest);
            mEventManager.GetEvent<SoundStopNagRequestEvent>().Unsubscribe(OnStopNagRequest);
            mEventManager.GetEvent<CultureChangedEvent>().Unsubscribe(OnCultureChanged);

            mNagTimer.Dispose();
            lock (mNags)
            {
                mNags.Clear();
            }

            mQueue.CompleteAdding();
            var player = mPlayer;
            player?.Stop();
        }

        private void OnSoundRequest(SoundInfo info)
        {
            lock (mNags)
            {
                switch (info.PlayOption)
                {
                    case SoundInfo.PlayOptions.Nag:
                    case SoundInfo.PlayOptions.ForceNag:
                        // the timer runs while there are nags; it stops itself once none is left
                        if (mNags.Count == 0)
                        {
                            mNagTimer.Start();
                        }
                        mNags[info.SoundFile] = info.PlayOption;
                        break;
                    case SoundInfo.PlayOptions.OnlyIfNag:
                        if (!mNagEnabled)
                        {
                            return;
                        }
                        break;
                }
            }

            Enqueue(info);
        }

        private void OnStopNagRequest(SoundFiles soundFile)
        {
            lock (mNags)
            {
                mNags.Remove(soundFile);
            }
        }

        /// <summary>
        /// The language changes in the queue, so the sounds requested before the change still play
        /// in the language they were requested in.
        /// </summary>
        private void OnCultureChanged(Languages language)
        {
            Enqueue(new SoundInfo(language));
        }

        private void OnNagTimerElapsed()
        {
            var repeats = new List<SoundInfo>();
            lock (mNags)
            {
                foreach (var nag in mNags)
                {
                    if (nag.Value == SoundInfo.PlayOptions.ForceNag || mNagEnabled)
                    {
                        repeats.Add(new SoundInfo(nag.Key, null, nag.Value));
                    }
                }

                if (mNags.Count == 0)
                {
                    mNagTimer.Stop();
                }
            }

            repeats.ForEach(Enqueue);
        }

        private void Enqueue(SoundInfo info)
        {
            if (!mQueue.IsAddingCompleted)
            {
                try
                {
                    mQueue.Add(info);
                }
                catch (InvalidOperationException)
                {
                    // disposed meanwhile: the sound is dropped
                }
            }
        }

        private void PlayQueuedSounds()
        {
            foreach (var info in mQueue.GetConsumingEnumerable())
            {
                // after Dispose the sounds still waiting are dropped
                if (mQueue.IsAddingCompleted)
                {
                    break;
                }

                if (info.IsLanguageChangeSentinel)
                {
                    mLanguage = info.NewLanguage;
                }
                else
                {
                    if (info.SoundFile != SoundFiles.None)
                    {
                        Play(info.SoundFile);
                    }

                    // a sound file stopped by Dispose drops its text too
                    if (!string.IsNullOrWhiteSpace(info.TextToSpeak) && !mQueue.IsAddingCompleted)
                    {
                        try
                        {
                            Speak(info.TextToSpeak);
                        }
                        catch (Exception e)
                        {
                            // also where System.Speech is missing, which fails the call itself
                            Log.Write(Log.Type.Warning, $"Text \"{info.TextToSpeak}\" not spoken: {e.Message}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The only member that uses System.Speech, and never inlined, so the sound files play
        /// where that assembly is missing (Mono).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Speak(string text)
        {
            using (var synthesizer = new SpeechSynthesizer())
            {
                synthesizer.SelectVoiceByHints(VoiceGender.NotSet, VoiceAge.NotSet, 0, new CultureInfo(mLanguage.ToCultureString()));
                synthesizer.SetOutputToDefaultAudioDevice();
                Log.Write(Log.Type.Debug, $"Speaking \"{text}\"");
                synthesizer.Speak(text);
            }
        }

        private void Play(SoundFiles soundFile)
        {
            var request = new WcfFileTransferRequest { Type = FileTypes.SoundFileCustom, TypeIndex = (int)soundFile, FileName = mLanguage.ToCultureString() };
            var customPath = new FileTypesLocator(request).FullPath;
            var installedPath = new FileTypesLocator(request, AppDomain.CurrentDomain.BaseDirectory).FullPath;
            var path = File.Exists(customPath) ? customPath : installedPath;

            if (!File.Exists(path))
            {
                Log.Write(Log.Type.Warning, $"Sound {soundFile} not played: no file at {customPath} or {installedPath}");
                return;
            }

            try
            {
                Log.Write(Log.Type.Debug, $"Playing sound {soundFile} from {path}");
                using (var player = new SoundPlayer(path))
                {
                    mPlayer = player;
                    player.PlaySync();
                }
            }
            catch (Exception e)
            {
                Log.Write(Log.Type.Warning, $"Sound {soundFile} not played from {path}: {e.Message}");
            }
            finally
            {
                mPlayer = null;
            }
        }
    }
}
