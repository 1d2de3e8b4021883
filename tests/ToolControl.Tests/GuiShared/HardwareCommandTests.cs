using System.Collections.Concurrent;
using System.Threading.Tasks;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.DoorStatus;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  The PC end on the left side of the loopback pair; the test answers as the board on the right side
    public class HardwareCommandTests
    {
        private sealed class Board : AbstractHardwareCommandExecutor
        {
            public DoorStatusProvider Door { get; }

            public Board(IHardwareInterface hw) : base(hw, "test board", 1)
            {
                Door = CreateMessageHandler(() => new DoorStatusProvider(hw, this));
            }
        }

        private sealed class RebootCommand : AbstractCommandProvider
        {
            public RebootCommand(System.Action<CommandResults> callback)
                : base(HardwareCommands.RESET_ARM, callback, isExpectingResponse: false, timeoutMillseconds: 60000)
            {
                mPayload = new byte[] { 0xA3 };
            }
        }

        private readonly CommandExchangePair mPair = new CommandExchangePair();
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
            using var board = new Board(mPair.LeftSide);
            var result = new TaskCompletionSource<CommandResults>();
            board.Door.UnlockDoor(r => result.SetResult(r));

            var sent = NextAtBoard();
            Assert.Equal(HardwareCommands.LockBox, sent.Command);
            Assert.Equal(new byte[] { 1 }, sent.Payload);
            mPair.RightSide.CommandSend(HardwareCommands.ResponseCmd, new byte[] { 0, (byte)HardwareResponseCodes.Success });
            Assert.Equal(CommandResults.Success, await result.Task.WaitAsync(System.TimeSpan.FromSeconds(15)));
        }

        [Fact]
        public async Task Command_WithoutAnswer_IsSentAgainOnce_ThenTimesOut_AndTheQueuedOneGoesOut()
        {
            using var board = new Board(mPair.LeftSide);
            var first = new TaskCompletionSource<CommandResults>();
            var second = new TaskCompletionSource<CommandResults>();
            board.SendCommandToDevice(new UnlockDoorCommand(r => first.SetResult(r), 100));
            board.SendCommandToDevice(new DoorStatusRequestCommand(r => second.SetResult(r)));

            Assert.Equal(HardwareCommands.LockBox, NextAtBoard().Command);
            Assert.Equal(HardwareCommands.LockBox, NextAtBoard().Command);
            Assert.Equal(CommandResults.Timeout, await first.Task.WaitAsync(System.TimeSpan.FromSeconds(15)));

            Assert.Equal(HardwareCommands.DoorStatus, NextAtBoard().Command);
            mPair.RightSide.CommandSend(HardwareCommands.ResponseCmd, new byte[] { 0, (byte)HardwareResponseCodes.LockFailure });
            Assert.Equal(CommandResults.Error, await second.Task.WaitAsync(System.TimeSpan.FromSeconds(15)));
        }

        [Fact]
        public async Task Command_ExpectingNoAnswer_FinishesOnceSent_AndTheQueuedOneGoesOut()
        {
            using var board = new Board(mPair.LeftSide);
            var first = new TaskCompletionSource<CommandResults>();
            var second = new TaskCompletionSource<CommandResults>();
            board.SendCommandToDevice(new RebootCommand(r => first.SetResult(r)));
            board.SendCommandToDevice(new DoorStatusRequestCommand(r => second.SetResult(r)));

            Assert.Equal(HardwareCommands.RESET_ARM, NextAtBoard().Command);
            Assert.Equal(CommandResults.Success, await first.Task.WaitAsync(System.TimeSpan.FromSeconds(15)));
            Assert.Equal(HardwareCommands.DoorStatus, NextAtBoard().Command);
            mPair.RightSide.CommandSend(HardwareCommands.ResponseCmd, new byte[] { 0, (byte)HardwareResponseCodes.Success });
            Assert.Equal(CommandResults.Success, await second.Task.WaitAsync(System.TimeSpan.FromSeconds(15)));
        }

        [Fact]
        public void DoorStatusFromTheBoard_IsAcknowledged_AndReported()
        {
            using var board = new Board(mPair.LeftSide);
            DoorStatusData status = null;
            board.Door.DoorStatusUpdated += s => status = s;

            mPair.RightSide.CommandSend(HardwareCommands.DoorStatus, new byte[] { 1, 0 });

            Assert.Equal(HardwareCommands.ResponseCmd, NextAtBoard().Command);
            Assert.False(status.IsClosed);
            Assert.True(status.IsLocked);
        }
    }
}
