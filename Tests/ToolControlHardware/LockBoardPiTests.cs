using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.Communication.Sockets;
using Xunit;

namespace Tests.ToolControlHardware
{
    /// <summary>
    /// Starts the lock board program (LockBoardPi.exe -noboard) on a free loopback port and talks
    /// to it as the PC does, through a HardwareSocket client.
    /// </summary>
    public class LockBoardPiTests : IDisposable
    {
        private const int TIMEOUT_MS = 15000;

        private readonly Process mBoard;
        private readonly int mPort;
        private PcLink mPc;

        private class PcLink : HardwareSocketInterface
        {
            public readonly BlockingCollection<(HardwareCommands Command, byte[] Payload)> Received = new BlockingCollection<(HardwareCommands, byte[])>();

            public PcLink(int port)
            {
                AtSocketCreated(new HardwareSocket("test PC", "127.0.0.1", port, 65536, false));
                MessageReceived += (command, payload) => Received.Add((command, payload));
            }

            public override void StartConnecting() => mHardwareSocket.StartConnecting();

            public void Send(byte[] bytes) => mHardwareSocket.Send(bytes);
        }

        public LockBoardPiTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            mPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LockBoardPi.exe");
            mBoard = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" -noboard -address 127.0.0.1 -port {mPort}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            mBoard.OutputDataReceived += (sender, e) => { };
            mBoard.BeginOutputReadLine();
            Connect();
        }

        public void Dispose()
        {
            mPc?.Dispose();
            if (!mBoard.HasExited)
            {
                mBoard.Kill();
            }
            mBoard.Dispose();
        }

        /// <summary>
        /// (Re)connects a new PC link; the board opens its port once its hardware is set up.
        /// </summary>
        private void Connect()
        {
            mPc?.Dispose();
            mPc = new PcLink(mPort);
            var watch = Stopwatch.StartNew();
            while (!mPc.Connected && watch.ElapsedMilliseconds < TIMEOUT_MS)
            {
                mPc.StartConnecting();
                Thread.Sleep(200);
            }
            Assert.True(mPc.Connected, "the board program does not answer");
        }

        private (HardwareCommands Command, byte[] Payload) Exchange(HardwareCommands command, params byte[] payload)
        {
            mPc.CommandSend(command, payload);
            Assert.True(mPc.Received.TryTake(out var reply, TIMEOUT_MS), $"no reply to {command}");
            return reply;
        }

        private static void AssertResponse(HardwareResponseCodes expected, (HardwareCommands Command, byte[] Payload) reply)
        {
            Assert.Equal(HardwareCommands.ResponseCmd, reply.Command);
            Assert.Equal((byte)HardwareResponseBoardIds.LockBoard, reply.Payload[0]);
            Assert.Equal(expected, (HardwareResponseCodes)reply.Payload[1]);
        }

        [Fact]
        public void BoardReportsBootStatusLocksAndRefusesUnknownCommands()
        {
            var reply = Exchange(HardwareCommands.GetBootStatus);
            Assert.Equal(HardwareCommands.ReportBootStatus, reply.Command);
            Assert.Equal(BootStatusResponse.BootModeStatusValues.BootMode, new BootStatusResponse(reply.Payload).BootModeStatus);

            // the PC boots the board into application mode; the board reopens its port
            mPc.CommandSend(HardwareCommands.BootLoaderExecute, new byte[] { 0xa3 });
            Thread.Sleep(500);
            Connect();
            reply = Exchange(HardwareCommands.GetBootStatus);
            Assert.Equal(BootStatusResponse.BootModeStatusValues.ApplicationMode, new BootStatusResponse(reply.Payload).BootModeStatus);

            AssertResponse(HardwareResponseCodes.Success, Exchange(HardwareCommands.LockBox, 0));
            reply = Exchange(HardwareCommands.RequestLockStatus);
            AssertResponse(HardwareResponseCodes.Success, reply);
            Assert.Equal(0, reply.Payload[2]); // 0 is locked

            // a command of the protocol that the lock board does not handle
            AssertResponse(HardwareResponseCodes.BadCommand, Exchange(HardwareCommands.TorqCheckSend));
        }

        [Fact]
        public void BoardJoinsAHeaderSplitAcrossTwoChunks()
        {
            var message = EE_CommandWrapper.CreateEECommand(HardwareCommands.GetBootStatus, new byte[0]);
            var headerStart = new byte[3];
            var headerEnd = new byte[message.Length - headerStart.Length];
            Array.Copy(message, headerStart, headerStart.Length);
            Array.Copy(message, headerStart.Length, headerEnd, 0, headerEnd.Length);

            // the first chunk ends inside the header
            mPc.Send(headerStart);
            Thread.Sleep(200);
            mPc.Send(headerEnd);
            Assert.True(mPc.Received.TryTake(out var reply, TIMEOUT_MS), "no reply to a header split across two chunks");
            Assert.Equal(HardwareCommands.ReportBootStatus, reply.Command);

            // a header cut short by a lost link is not joined to the next link's first frame
            mPc.Send(headerStart);
            Thread.Sleep(200);
            Connect();
            Assert.Equal(HardwareCommands.ReportBootStatus, Exchange(HardwareCommands.GetBootStatus).Command);
        }

        [Fact]
        public void BoardInBootModeRefusesToMoveTheLock()
        {
            AssertResponse(HardwareResponseCodes.NonBootMode, Exchange(HardwareCommands.LockBox, 0));
        }
    }
}
