using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.Mediator;
using Xunit;

namespace Tests.ToolControlHardware
{
    public class SelfUpdateHandlerTests
    {
        [Fact]
        public void BoardInstallsTheCopiedProgramAndRestartsOrAnswersWhyNot()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "selfupdate-" + Guid.NewGuid().ToString("N"))).FullName;
            var program = Path.Combine(folder, "LockBoardPi.exe");
            var update = Path.Combine(folder, "Update_ToolBoxLockBoardLinux.l5u");
            File.WriteAllText(program, "running program");
            var replies = new List<byte[]>();
            var restarts = 0;

            void SelfUpdate(byte confirmByte)
            {
                var handler = new SelfUpdateHandler(update, program, () => restarts++);
                handler.ProcessData(new[] { confirmByte });
                handler.Respond((command, data, log) =>
                {
                    Assert.Equal(HardwareCommands.ResponseCmd, command);
                    replies.Add(data);
                });
            }

            // nothing copied yet
            SelfUpdate(0xA2);
            File.WriteAllText(update, "new program");
            // not confirmed
            SelfUpdate(0x00);
            Assert.Equal("running program", File.ReadAllText(program));

            // success: no reply, the restarted program's reconnection tells the PC
            SelfUpdate(0xA2);
            Assert.Equal("new program", File.ReadAllText(program));
            Assert.Equal(1, restarts);
            Assert.Equal(new[]
            {
                new[] { (byte)HardwareResponseBoardIds.LockBoard, (byte)HardwareResponseCodes.Fail },
                new[] { (byte)HardwareResponseBoardIds.LockBoard, (byte)HardwareResponseCodes.BadData }
            }, replies);
            Directory.Delete(folder, true);
        }
    }

    public class SetPowerStateHandlerTests
    {
        [Fact]
        public void BoardCutsThePcPowerAtOnceForAZeroDelay()
        {
            var calls = new BlockingCollection<string>();
            byte[] reply = null;
            var handler = new SetPowerStateHandler(() => calls.Add("kill power"), () => calls.Add("pre-kill"));
            handler.ProcessData(new byte[] { (byte)PeripheralIds.PC_Motherboard, 0, 0, 0 });
            handler.Respond((command, data, log) => reply = data);

            Assert.Equal(new[] { (byte)HardwareResponseBoardIds.LockBoard, (byte)HardwareResponseCodes.Success }, reply);
            Assert.True(calls.TryTake(out var first, 30000), "nothing is switched off");
            Assert.Equal("pre-kill", first);
            Assert.True(calls.TryTake(out var second, 30000), "power is not cut");
            Assert.Equal("kill power", second);
        }
    }
}
