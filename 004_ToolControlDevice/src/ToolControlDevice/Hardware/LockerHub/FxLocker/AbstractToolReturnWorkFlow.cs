using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    //  A locker hub work flow: its tasks run one after another, each one ends by calling NextTask; a condition other than
    //  success drops the tasks left, AlterTaskList replaces them. When none is left the work flow is completed
    public abstract class AbstractToolReturnWorkFlow
    {
        protected readonly IDeviceInfo mInfo;
        private readonly object mTaskLock = new object();
        private Queue<Action> mTasks = new Queue<Action>();
        private bool mIsCompleted;

        protected AbstractToolReturnWorkFlow(IDeviceInfo info)
        {
            mInfo = info;
        }

        protected abstract List<Action> MakeTaskList();

        //  Whether the work flow first looks for doors left open before it starts
        protected virtual bool CheckForUnexpectedOpenDoorsAtStart => true;

        public void Start()
        {
            lock (mTaskLock)
            {
                mIsCompleted = false;
            }
            List<Action> tasks = MakeTaskList();
            if (CheckForUnexpectedOpenDoorsAtStart)
            {
                tasks.Insert(0, CloseUnexpectedOpenDoors);
            }
            AlterTaskList(tasks);
            NextTask();
        }

        //  A door the board reports open before the work flow starts must be closed first
        private void CloseUnexpectedOpenDoors()
        {
            var doorControl = DoorOperations.GetDoorControl(mInfo);
            if (doorControl == null)
            {
                NextTask();
                return;
            }
            doorControl.SendCommandToDevice(new GetDoorStatesCommand((result, openDoors) =>
            {
                if (result != ConditionCodes.NoError || openDoors == null || openDoors.Count == 0)
                {
                    NextTask();
                    return;
                }
                Log.Write($"{GetType().Name}: doors open at start {string.Join(",", openDoors)}");
                DoorOperations.OpenDoorsAndMonitor(mInfo, openDoors, GUIStrings.CloseDoor, (update, highlighter) =>
                {
                    if (update.OpenDoors != null && update.OpenDoors.Count == 0)
                    {
                        NextTask();
                        return false;
                    }
                    return true;
                }, new List<FxDoorOperationCancelReasons>(), null);
            }));
        }

        //  The door stands open where it should not: the user is told to close it (and do what the message says); once it is
        //  closed the work flow goes on with the condition given, or the callback gets it
        protected void MakeUserCloseDoorThenProceed(int compartmentAddress, string message, ConditionCodes condition, ConditionLocations location,
            ToolControlGUI.Tools.DisplayClasses.ToolDisplay tool = null, Action<ConditionInfo> callback = null)
        {
            Log.Write($"{GetType().Name}: user to close door {compartmentAddress}, then {condition}");
            DoorOperations.OpenDoorAndMonitor(mInfo, compartmentAddress, message, new List<FxDoorOperationCancelReasons>(), result =>
            {
                var conditionInfo = new ConditionInfo(condition, location);
                if (callback != null)
                {
                    callback(conditionInfo);
                }
                else
                {
                    NextTask(conditionInfo);
                }
            }, null, tool);
        }

        protected void AlterTaskList(List<Action> tasks)
        {
            lock (mTaskLock)
            {
                mTasks = new Queue<Action>(tasks ?? new List<Action>());
            }
        }

        protected void NextTask(ConditionInfo condition = null, bool runInBackground = false)
        {
            Action task = null;
            lock (mTaskLock)
            {
                if (mIsCompleted)
                {
                    return;
                }
                if (condition != null && condition.Condition != ConditionCodes.Success)
                {
                    Log.Write($"{GetType().Name} ends: {condition.DevInfo()}");
                    mTasks.Clear();
                }
                if (mTasks.Count > 0)
                {
                    task = mTasks.Dequeue();
                }
                else
                {
                    mIsCompleted = true;
                }
            }

            if (task == null)
            {
                OnWorkFlowCompleted();
            }
            else if (runInBackground)
            {
                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolReturnWorkFlow_NextTask, mInfo, task,
                    () => NextTask(new ConditionInfo(ConditionCodes.GeneralExceptionFromApp, ConditionLocations.ToolReturnWorkFlow_NextTask)));
            }
            else
            {
                task();
            }
        }

        //  The tasks not yet run, as a list to change and hand to AlterTaskList
        protected List<Action> GetCurrentTaskList()
        {
            lock (mTaskLock)
            {
                return mTasks.ToList();
            }
        }

        //  A service operation failed (its error was shown): the work flow ends with its condition
        protected void ServiceExceptionHandler(ConditionCodes condition, ConditionLocations location)
        {
            Log.Write($"{GetType().Name}: service operation failed at {location}: {condition}");
            NextTask(new ConditionInfo(condition, location));
        }

        //  The error callback of a task's background work: the error was shown, the work flow ends
        protected void GeneralTaskLaunchErrorHandler()
        {
            NextTask(new ConditionInfo(ConditionCodes.GeneralExceptionFromApp, ConditionLocations.ToolReturnWorkFlow_GeneralTaskLaunchError));
        }

        protected virtual void OnWorkFlowCompleted()
        {
            Log.Write($"{GetType().Name} completed");
        }

        //  Shows the session summary made with (declareEmptyCallback: the user goes on, endingCallback: the user ends the session)
        //  and, off the UI thread, waits until it closes. Ending the session drops the tasks left and logs the employee out
        protected void LaunchSummaryScreenAndWait(Func<(Func<bool> declareEmptyCallback, Action endingCallback), AbstractOverlayVM> summaryFactory)
        {
            var closed = new ManualResetEventSlim();
            AbstractOverlayVM summary = summaryFactory((
                () =>
                {
                    closed.Set();
                    return true;
                },
                () =>
                {
                    AlterTaskList(null);
                    closed.Set();
                    (mInfo.HardwareLayer as ISmartDeviceStateManager)?.LogOutCommand?.Execute(null);
                }));
            summary.Launch();
            if (SynchronizationContext.Current != ThreadHelper.UIContext)
            {
                closed.Wait();
            }
        }
    }
}
