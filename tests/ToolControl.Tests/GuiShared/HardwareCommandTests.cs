/*
 * Drives a BatteryControlHW on the left end of a CommandExchangePair while the test acts as the
 * board on the right. Every message that reaches the right side lands in mAtBoard, and answers go
 * back through RightSide.CommandSend. The tests check what is sent, the retry and timeout path, a
 * second command queued behind the first, and the acknowledgement of a status the board pushes.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.BatteryControlBoard;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  The PC end on the left side of the loopback pair; the test answers as the board on the right side
    public class HardwareCommandTests
    {
        private readonly CommandExchangePair mPair = new CommandExchangePair();
        /// <summary>
        /// Filled from the right side's MessageReceived; NextAtBoard waits up to five seconds for
        /// each entry and fails the test otherwise.
        /// </summary>
        private readonly BlockingCollection<(HardwareCommands Command, byte[] Payload)> mAtBoard = new BlockingCollection<(HardwareCommands, byte[])>();

        public HardwareCommandTests()
        {
            mPair.RightSide.MessageReceived += (command, payload) => mAtBoard.Add((command, payload));
        }

        private (HardwareCommands Command, byte[] Payload) NextAtBoard()
        {
            Assert.True(mAtBoard.TryTake(out var message, 5000));
            return message;
        }

        [Fact]
        public async Task UnlockDoor_SendsLockBoxOne_AndTheBoardAnswerFinishesIt()
        {
            using var board = new BatteryControlHW(mPair.LeftSide, BatteryControlConfig.WithUPS);
            var result = new TaskCompletionSource<CommandResults>();
            board.DoorStatusProvider.UnlockDoor(r => result.SetResult(r));

            var sent = NextAtBoard();
            Assert.Equal(HardwareCommands.LockBox, sent.Command);
            Assert.Equal(new byte[] { 1 }, sent.Payload);
            // A ResponseCmd with Success in its second byte completes the unlock.
            mPair.RightSide.CommandSend(HardwareCommands.ResponseCmd, new byte[] { 0, (byte)HardwareResponseCodes.Success });
            Assert.Equal(CommandResults.Success, await result.Task.WaitAsync(System.TimeSpan.FromSeconds(15)));
        }

        [Fact]
        public async Task Command_WithoutAnswer_IsSentAgainUpToItsRetries_ThenTimesOut_AndTheQueuedOneGoesOut()
        {
            using var board = new BatteryControlHW(mPair.LeftSide, BatteryControlConfig.WithUPS);
            var first = new TaskCompletionSource<CommandResults>();
            var second = new TaskCompletionSource<CommandResults>();
            // Sent first; the door status request below waits behind it.
            board.SendCommandToDevice(new UnlockDoorCommand(r => first.SetResult(r), 100));
            board.SendCommandToDevice(new DoorStatusRequestCommand(r => second.SetResult(r)));

            Assert.Equal(HardwareCommands.LockBox, NextAtBoard().Command);
            Assert.Equal(HardwareCommands.LockBox, NextAtBoard().Command);
            // Three LockBox sends with no answer, after which the first command reports Timeout.
            Assert.Equal(HardwareCommands.LockBox, NextAtBoard().Command);
            Assert.Equal(CommandResults.Timeout, await first.Task.WaitAsync(System.TimeSpan.FromSeconds(15)));

            // The queued request goes out only once the first command has finished.
            Assert.Equal(HardwareCommands.DoorStatus, NextAtBoard().Command);
            // LockFailure in the answer is reported as Error.
            mPair.RightSide.CommandSend(HardwareCommands.ResponseCmd, new byte[] { 0, (byte)HardwareResponseCodes.LockFailure });
            Assert.Equal(CommandResults.Error, await second.Task.WaitAsync(System.TimeSpan.FromSeconds(15)));
        }

        [Fact]
        public void DoorStatusFromTheBoard_IsAcknowledged_AndReported()
        {
            using var board = new BatteryControlHW(mPair.LeftSide, BatteryControlConfig.WithUPS);
            DoorStatusData status = null;
            board.DoorStatusProvider.DoorStatusUpdated += s => status = s;

            mPair.RightSide.CommandSend(HardwareCommands.DoorStatus, new byte[] { 1, 0 });

            // The PC acknowledges the pushed status with a ResponseCmd, and the test waits for
            // that before reading status.
            Assert.Equal(HardwareCommands.ResponseCmd, NextAtBoard().Command);
            Assert.False(status.IsClosed);
            Assert.True(status.IsLocked);
        }
    }
}
