using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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

        [Fact]
        public void RequestedSoundsPlayInTurnFromTheAudioFolderAndAMissingOneIsLogged()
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
                var played = "Playing sound AccessGranted from " + installed.FullPath;
                string[] log = null;
                var watch = Stopwatch.StartNew();
                while (watch.ElapsedMilliseconds < 10000 && !(log?.Any(l => l.Contains(played)) ?? false))
                {
                    Thread.Sleep(100);
                    Log.Flush();
                    log = File.ReadAllLines(Log.GetCurrentLog().FullName);
                }

                var missing = Array.FindIndex(log, l => l.Contains("Warning") && l.Contains("Sound AccessDenied not played: no file"));
                Assert.InRange(missing, 0, Array.FindIndex(log, l => l.Contains(played)));
                Assert.InRange(Array.FindIndex(log, l => l.Contains("\"Scan your badge\"")), missing, Array.FindIndex(log, l => l.Contains(played)));
                Assert.Single(log, l => l.Contains("Playing sound AccessGranted"));
            }
        }
    }
}
