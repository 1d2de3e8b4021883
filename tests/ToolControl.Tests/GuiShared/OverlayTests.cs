/*
 * Runs overlay view models and flows against a proxy info object whose event manager queues each
 * launched overlay and activates it. Next takes overlays in launch order, checks their type, and
 * the tests answer them through commands or by publishing scan events. The flows covered are
 * join-service entry, adding an employee at a device backed by a database rig, a background
 * failure's error display, a please-wait failure, timeouts against hard cancels, and a message
 * that clears a selection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Common.EventAggregator;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Device.Employees;
using GuiShared.Events;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControl.Database.Update;
using ToolControl.Tests.Database;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  Overlays as a program shows them: each launched one is taken from OverlayLaunchRequestEvent and activated,
    //  and the test answers it as the user would
    public class OverlayTests
    {
        //  The program's info object: its event manager, a command factory whose error handler just runs the work
        public class Info : DispatchProxy
        {
            /// <summary>
            /// Answers keyed by member name without its four-character accessor prefix, e.g.
            /// "EventManager" for get_EventManager.
            /// </summary>
            public Dictionary<string, object> Values;

            public static IDisplayManagerBase Create(BlockingCollection<AbstractOverlayBaseVM> shown, object embeddedDisplay = null)
            {
                return Create<IDisplayManagerBase>(shown, embeddedDisplay);
            }

            /// <summary>
            /// Extra values in more are kept and the three standard entries are written over them,
            /// so callers add device members such as CurrentEmployee or DbConnectionString.
            /// </summary>
            public static T Create<T>(BlockingCollection<AbstractOverlayBaseVM> shown, object embeddedDisplay = null, Dictionary<string, object> more = null)
                where T : IDisplayManagerBase
            {
                var info = DispatchProxy.Create<T, Info>();
                var values = more ?? new Dictionary<string, object>();
                ((Info)(object)info).Values = values;
                var events = new EventManager();
                // The overlay is added before Activate, so when activating one launches the next,
                // the queue still holds them in launch order.
                events.GetEvent<OverlayLaunchRequestEvent>().Subscribe(o => { shown.Add(o); o.Activate(); }, true);
                values["EventManager"] = events;
                // The location and handler arguments are ignored, so command work runs inline on
                // the caller's thread.
                values["CommandFactory"] = new CommandFactory((action, location, handler) => action());
                values["EmbeddedDisplay"] = embeddedDisplay;
                return info;
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // A found key returns its value; otherwise reference and void returns get null and
                // value types a fresh default, so an unset bool reads false instead of failing to
                // unbox null. Setters map to the same key but store nothing.
                return Values.TryGetValue(method.Name.Substring(4), out var value) || !method.ReturnType.IsValueType || method.ReturnType == typeof(void) ? value : Activator.CreateInstance(method.ReturnType);
            }
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with an empty queue.
        /// </summary>
        private readonly BlockingCollection<AbstractOverlayBaseVM> mShown = new BlockingCollection<AbstractOverlayBaseVM>();

        private T Next<T>() where T : AbstractOverlayBaseVM
        {
            // Waits up to 5 s, since overlays may be launched from background work.
            Assert.True(mShown.TryTake(out var overlay, 5000), $"no {typeof(T).Name} shown");
            return Assert.IsType<T>(overlay);
        }

        [Fact]
        public void JoinServiceInfoEntry_BadgeAndTcpToThisMachine()
        {
            var info = Info.Create(mShown);
            // The completion source carries the callback's pair back to this thread.
            var result = new TaskCompletionSource<(JoinServiceInfo, ConditionInfo)>();
            new DeviceJoinServiceInfoEntryProcess(null, info).Start((join, reason) => result.SetResult((join, reason)));

            // The flow in order: confirm the dialog, answer the scan request with a badge, pick
            // the first layer, then enter host and port on two keyboards.
            Next<DialogOverlayVM>().YesCommand.Execute(null);
            Next<UserScanRequestVM>();
            info.EventManager.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData("B-1234", UserScanSources.HandHeldScanner));
            var layers = Next<DialogMultiButtonVM>();
            layers.SelectCommand.Execute(layers.Items[0]);
            var host = Next<TouchScreenKeyboardOverlayVM>();
            // Accept stays disabled until the host text is entered.
            Assert.False(host.AcceptCommand.CanExecute(null));
            host.Text = "127.0.0.1";
            Assert.True(host.AcceptCommand.CanExecute(null));
            host.AcceptCommand.Execute(null);
            var port = Next<TouchScreenKeyboardOverlayVM>();
            port.Text = "59010";
            port.AcceptCommand.Execute(null);

            Assert.True(result.Task.Wait(15000));
            var (joined, condition) = result.Task.Result;
            Assert.Equal(ConditionCodes.Success, condition.Condition);
            Assert.Equal((AuthenticationCredentialTypes.Badge, "B-1234"), (joined.CredentialType, joined.BadgeCredential));
            Assert.Equal("net.tcp://127.0.0.1:59010", joined.ServiceConnectionParams.DisplayDetails);
        }

        [Fact]
        public void NewBadgeAtTheDevice_OffersTheLocationsWhereTheEmployeeMayGrantAProfile()
        {
            using var rig = new UpdateRig("LH000042");
            var profiles = new ProfileDb(rig.Connection, false);
            // SuperUser is protected and has every permission column granted; Operator has none.
            profiles.Add(new WcfProfile { Id = 1, Name = "SuperUser", Protected = true, Permissions = ProfileDb.PermissionColumns.Select(p => new WcfPermission(p.Permission, true)).ToArray() });
            profiles.Add(new WcfProfile { Id = 2, Name = "Operator", Permissions = new WcfPermission[0] });
            // These two rows are what give employee 1 a profile it may grant, which the location
            // list below depends on.
            rig.Execute("INSERT INTO Employees_Locations_Profiles VALUES (1, 1, 1); INSERT INTO ProfilesGranting VALUES (1, 2)");
            var info = Info.Create<IDeviceInfoBase>(mShown, null, new Dictionary<string, object>
            {
                ["DbConnectionString"] = rig.ConnectionString,
                ["CurrentEmployee"] = new WcfEmployee { Id = 1 },
                ["DeviceLocation"] = new WcfLocation(LocationTypes.LockerHub) { Id = 2 },
                ["EventInfo"] = rig.DeviceEventInfo,
            });
            var finished = false;
            new EmployeeAddAtDeviceVM(info, () => finished = true).Launch();
            // The add view model is itself shown as an overlay before it requests the badge scan.
            Next<EmployeeAddAtDeviceVM>();
            Next<UserScanRequestVM>();
            info.EventManager.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData("NEW-1", UserScanSources.HandHeldScanner));

            var locations = Next<DialogMultiButtonVM>();
            // The choices are the top level and the device's own location, named by the rig's
            // serial number.
            Assert.Equal(new[] { "Top Level", "LH000042" }, locations.Items.Select(i => i.DisplayName));
            locations.SelectCommand.Execute(locations.Items[1]);
            // Choosing a location ends the flow and runs the finish callback synchronously.
            Assert.True(finished);
        }

        [Fact]
        public void BackgroundFailure_ShowsItsCondition_AndClosingTheErrorRunsTheErrorCallback()
        {
            var info = Info.Create(mShown);
            var errorClosed = false;
            // Wait blocks until the failing work has ended; the thrown condition is then shown as
            // an error overlay, and the error callback runs only when that overlay is closed.
            ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ConditionLocations.EmployeeAdd_Save, info,
                () => throw new ToolControlException(new ConditionInfo(ConditionCodes.BadgeNotScanned, ConditionLocations.EmployeeAdd_Badge)),
                () => errorClosed = true).Wait();

            var error = Next<ErrorMessageOverlayVM>();
            Assert.Equal(ConditionCodes.BadgeNotScanned, error.Condition.Condition);
            Assert.False(errorClosed);
            error.CloseCommand.Execute(null);
            Assert.True(errorClosed);
            Assert.True(error.IsFinished);
        }

        //  The locker hub's drop-off and delivery run their service work as (success, promptOnExit, failed): a failing work runs the failed action only
        [Fact]
        public void PleaseWait_FailingWork_RunsTheFailedAction_NotTheSuccess()
        {
            var info = Info.Create(mShown);
            var answers = new BlockingCollection<string>();
            // Arguments are the work, the text, info, the condition location, the success action,
            // promptOnExit false and the failed action.
            new PleaseWaitVM(() => throw new ToolControlException(new ConditionInfo(ConditionCodes.NoTagScanned, ConditionLocations.BadTagError)), "Validating", info,
                ConditionLocations.BadTagError, () => answers.Add("success"), false, () => answers.Add("failed")).Launch();

            Assert.True(answers.TryTake(out var answer, 5000));
            Assert.Equal("failed", answer);
            // The extra 200 ms checks that success is not also run after the failure.
            Assert.False(answers.TryTake(out _, 200));
        }

        [Fact]
        public void Overlays_TimingOut_AnswerTheirCallbacks_ButACancelFromOutsideDoesNot()
        {
            var info = Info.Create(mShown);
            var answers = new BlockingCollection<string>();
            // The last argument gives the message a one-second timeout, like the dialog's
            // timeoutSeconds.
            new MessageOverlayVM("Done", info, () => answers.Add("closed"), 1).Launch();
            new DialogOverlayVM("Again?", info, yes => answers.Add($"dialog {yes}"), timeoutSeconds: 1).Launch();
            var cancelled = new DialogOverlayVM("Keep?", info, yes => answers.Add("cancelled"));
            cancelled.Launch();
            // The third dialog has no timeout and is cancelled from outside, so its callback must
            // never run.
            cancelled.HardCancel();

            Assert.True(answers.TryTake(out var first, 5000));
            Assert.True(answers.TryTake(out var second, 5000));
            // The two timeouts may fire in either order, so the answers are sorted; a timed-out
            // dialog answers false.
            Assert.Equal(new[] { "closed", "dialog False" }, new[] { first, second }.OrderBy(a => a));
            // The message was launched first, so it is the first overlay taken.
            Assert.Equal(OverlayFinishTypes.Timeout, Next<MessageOverlayVM>().FinishType);
            Assert.False(answers.TryTake(out _, 200));
        }

        [Fact]
        public void Message_ClearingASelection_AnswersItsCallback_AlsoWhenCancelledFromOutside()
        {
            var info = Info.Create(mShown);
            var answers = new List<string>();
            // With clearSelectionOnClose the callback runs even on HardCancel, unlike the dialog
            // above.
            var message = new MessageOverlayVM("Locked out", info, () => answers.Add("cleared"), clearSelectionOnClose: true);
            message.Launch();
            message.HardCancel();

            Assert.Equal(new[] { "cleared" }, answers);
        }
    }
}
