/*
 * Runs a list of initializer factories strictly one after another. Start copies the list into a
 * queue and calls OnInitializerFinished with nulls to begin. Each step unhooks the finished
 * initializer's status forwarding, records its failure and collects its extra conditions. It then
 * pauses, builds the next initializer and starts it on a background task. Both the initializer's
 * own callback and the task's error callback lead back to the same method. When the queue is
 * empty, InitCompleted reports the combined result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware
{
    internal abstract class AbstractHardwareInitializer : IHardwareInitializerExpanded
    {
        public List<ConditionInfo> AdditionalConditions { get; } = new List<ConditionInfo>();
        
        protected abstract List<Func<IHardwareInitializer>> GetInitTaskList();

        protected AbstractHardwareInitializer(ConditionLocations location)
        {
            mLocation = location;
        }

        public event Action<string> StatusUpdated;

        private readonly ConditionLocations mLocation;
        private Action<ConditionInfo> mCallback;
        private Queue<Func<IHardwareInitializer>> mInitializerQueue;
        /// <summary>
        /// Holds failures in the order they happened; only the first one becomes the reported
        /// result.
        /// </summary>
        private readonly List<ConditionInfo> mInitFailureList = new List<ConditionInfo>();

        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;
            mInitializerQueue = new Queue<Func<IHardwareInitializer>>(GetInitTaskList());
            // Null arguments mean no earlier step, so nothing is unhooked or recorded. An empty
            // task list goes straight to InitCompleted and reports NONE.
            OnInitializerFinished(null, null);
        }

        private void OnInitializerFinished(ConditionInfo result, IHardwareInitializer resultsInitializer)
        {
            if (resultsInitializer != null)
            {
                resultsInitializer.StatusUpdated -= OnInitializerStatusUpdated;
            }

            if (result != null && result.Condition != ConditionCodes.NONE)
            {
                mInitFailureList.Add(result);
            }

            var combined = resultsInitializer as IHardwareInitializerExpanded;
            if (combined != null && combined.AdditionalConditions.Count > 0)
            {
                AdditionalConditions.AddRange(combined.AdditionalConditions);
            }

            if (mInitializerQueue.Count == 0)
            {
                InitCompleted();
            }
            else
            {
                // After a failure the pause is 2000 ms, otherwise 500 ms.
                if (result != null && result.Condition != ConditionCodes.NONE)
                {
                    // Give the hardware some time to release if it failed before
                    Thread.Sleep(2000);
                }
                else
                {
                    Thread.Sleep(500);
                }

                // The factory is called only when its turn comes, so each initializer is built
                // just before it starts.
                var initializer = mInitializerQueue.Dequeue()();
                initializer.StatusUpdated += OnInitializerStatusUpdated;
                ErrorHandlerFactory.BackgroundTaskWithErrorCallback(mLocation,
                    (r) => { OnInitializerFinished(r, initializer); },
                    () =>
                    {
                        initializer.Start((res) => { OnInitializerFinished(res, initializer); });
                    });
            }
        }

        protected virtual void InitCompleted()
        {
            if (mInitFailureList.Count == 0)
            {
                mCallback.Invoke(new ConditionInfo(ConditionCodes.NONE, mLocation));
            }
            else if (mInitFailureList.Count == 1)
            {
                mCallback.Invoke(mInitFailureList[0]);
            }
            else
            {
                // Example: failures A, B and C give a callback with A, while B and C are added to
                // AdditionalConditions.
                var res = mInitFailureList[0];
                AdditionalConditions.AddRange(mInitFailureList.Skip(1));
                mCallback.Invoke(res);
            }
        }

        private void OnInitializerStatusUpdated(string status)
        {
            StatusUpdated?.Invoke(status);
        }
    }
}
