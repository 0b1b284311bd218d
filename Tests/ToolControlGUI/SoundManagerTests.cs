using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Common;
using Common.EventAggregator;
using GuiShared;
using ToolControlGUI;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;
using Xunit;
using static GuiShared.Events;

namespace Tests.ToolControlGUI
{
    /// <summary>
    /// Reads what the sound manager did from the log, so nothing else may host the log meanwhile.
    /// </summary>
    [CollectionDefinition(nameof(SoundManagerTests), DisableParallelization = true)]
    public class SoundManagerTestsCollection { }

    [Collection(nameof(SoundManagerTests))]
    public class SoundManagerTests
    {
        /// <summary>
        /// A quarter second of silence: 8 kHz, 8 bit, mono PCM.
        /// </summary>
        private static byte[] Wav()
        {
            const int samples = 2000;
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + samples);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                writer.Write(8000);
                writer.Write((short)1);
                writer.Write((short)8);
                writer.Write("data".ToCharArray());
                writer.Write(samples);
                writer.Write(Enumerable.Repeat((byte)0x80, samples).ToArray());
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Logs to a new file and installs the AccessGranted sound beside the program; gives its path.
        /// </summary>
        private static string InstallAccessGranted()
        {
            Log.SelfHost(Path.Combine(Path.GetTempPath(), "soundlog-" + Guid.NewGuid().ToString("N")), "sound");
            var installed = new FileTypesLocator(new WcfFileTransferRequest
            {
                Type = FileTypes.SoundFileCustom,
                TypeIndex = (int)SoundFiles.AccessGranted,
                FileName = Languages.English.ToCultureString()
            }, AppDomain.CurrentDomain.BaseDirectory);
            installed.CreateDirectoryIfDoesNotExist();
            File.WriteAllBytes(installed.FullPath, Wav());
            return installed.FullPath;
        }

        /// <summary>
        /// The log once a line holds the text, or after 10 s.
        /// </summary>
        private static string[] LogUntil(string text)
        {
            string[] log = null;
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 10000 && !(log?.Any(l => l.Contains(text)) ?? false))
            {
                Thread.Sleep(100);
                Log.Flush();
                log = File.ReadAllLines(Log.GetCurrentLog().FullName);
            }
            return log;
        }

        [Fact]
        public void RequestedSoundsPlayInTurnFromTheAudioFolderAndAMissingOneIsLogged()
        {
            var installed = InstallAccessGranted();

            var events = new EventAggregator(null);
            using (new SoundManager(events))
            {
                var sounds = events.GetEvent<SoundRequestEvent>();
                // refused: nagging is off
                sounds.Publish(new SoundInfo(SoundFiles.AccessGranted, null, SoundInfo.PlayOptions.OnlyIfNag));
                sounds.Publish(new SoundInfo(SoundFiles.AccessDenied));
                // spoken only: under Mono, which lacks System.Speech, the text is logged as not spoken
                sounds.Publish(new SoundInfo(SoundFiles.None, "Scan your badge"));
                sounds.Publish(new SoundInfo(SoundFiles.AccessGranted));

                // (under Mono without a sound card the sound plays until the manager is disposed)
                var played = "Playing sound AccessGranted from " + installed;
                var log = LogUntil(played);

                var missing = Array.FindIndex(log, l => l.Contains("Warning") && l.Contains("Sound AccessDenied not played: no file"));
                Assert.InRange(missing, 0, Array.FindIndex(log, l => l.Contains(played)));
                Assert.InRange(Array.FindIndex(log, l => l.Contains("\"Scan your badge\"")), missing, Array.FindIndex(log, l => l.Contains(played)));
                Assert.Single(log, l => l.Contains("Playing sound AccessGranted"));
            }
        }

        [Fact]
        public void TextOfARequestWhoseSoundDisposeStoppedIsNotSpoken()
        {
            InstallAccessGranted();
            var events = new EventAggregator(null);
            var manager = new SoundManager(events);
            events.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AccessGranted, "Take your tools"));
            Assert.Contains(LogUntil("Playing sound AccessGranted"), l => l.Contains("Playing sound AccessGranted"));

            manager.Dispose();
            // once the player thread has ended, it has done all it would with the request
            var player = (Thread)typeof(SoundManager).GetField("mPlayerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            Assert.True(player.Join(30000));
            Log.Flush();
            Assert.DoesNotContain(File.ReadAllLines(Log.GetCurrentLog().FullName), l => l.Contains("\"Take your tools\""));
        }
    }
}
