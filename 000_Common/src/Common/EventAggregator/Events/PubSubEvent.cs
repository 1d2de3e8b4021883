/*
 * Keeps a locked list of subscriptions and, on each publish, prunes dead ones, copies the live
 * ones out and calls them in subscription order. A subscription holds its delegate strongly when
 * asked to or when the method is static. Otherwise it keeps only the method plus a weak reference
 * to the target, and rebuilds the delegate at each publish, so a collected subscriber simply drops
 * out. Each subscriber's ThreadOption decides whether it runs inline, on a pool task, or posted to
 * the UI context set by the event manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Common.EventAggregator.Events
{
    /// <summary>
    /// An event with a payload. A subscription that is not kept alive holds its subscriber weakly.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        /// <summary>
        /// Touched only under its own lock; dead entries are pruned only by Publish.
        /// </summary>
        private readonly List<Subscription> mSubscriptions = new List<Subscription>();

        public void Subscribe(Action<TPayload> action)
        {
            Subscribe(action, ThreadOption.PublisherThread, false);
        }

        public void Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
        }

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            Subscribe(action, threadOption, false);
        }

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            lock (mSubscriptions)
            {
                mSubscriptions.Add(new Subscription(action, threadOption, keepSubscriberReferenceAlive));
            }
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (mSubscriptions)
            {
                // Removes every matching entry, so a delegate subscribed twice is gone after one
                // call; finding no match is not an error.
                mSubscriptions.RemoveAll(s => s.Matches(action));
            }
        }

        public void Publish(TPayload payload)
        {
            // Targets are gathered under the lock but called after it is released. A handler may
            // then subscribe or unsubscribe without altering the list being walked, and slow
            // handlers do not hold up other threads.
            List<(Action<TPayload> Action, ThreadOption Option)> targets = new List<(Action<TPayload>, ThreadOption)>();
            lock (mSubscriptions)
            {
                mSubscriptions.RemoveAll(s => !s.IsAlive);
                foreach (Subscription subscription in mSubscriptions)
                {
                    // Null when the weak target was collected between the prune above and this
                    // call.
                    Action<TPayload> action = subscription.GetAction();
                    if (action != null)
                    {
                        targets.Add((action, subscription.ThreadOption));
                    }
                }
            }
            foreach (var target in targets)
            {
                switch (target.Option)
                {
                    case ThreadOption.BackgroundThread:
                        // The publisher neither waits for this call nor is told if it fails.
                        Task.Run(() => target.Action(payload));
                        break;
                    // Posts only when a UI context exists and the publisher is off it; on the UI
                    // thread, or with no context, it falls through to a direct call.
                    case ThreadOption.UIThread when UiContext != null && SynchronizationContext.Current != UiContext:
                        UiContext.Post(_ => target.Action(payload), null);
                        break;
                    default:
                        // Runs inline, so an exception here reaches the publisher and skips the
                        // remaining targets.
                        target.Action(payload);
                        break;
                }
            }
        }

        private class Subscription
        {
            private readonly Action<TPayload> mStrongAction;
            private readonly WeakReference mWeakTarget;
            private readonly MethodInfo mMethod;

            public ThreadOption ThreadOption { get; }

            public Subscription(Action<TPayload> action, ThreadOption threadOption, bool keepAlive)
            {
                ThreadOption = threadOption;
                mMethod = action.Method;
                // A static method has no target to hold weakly, so it is kept strongly.
                if (keepAlive || action.Target == null)
                {
                    mStrongAction = action;
                }
                else
                {
                    mWeakTarget = new WeakReference(action.Target);
                }
            }

            public bool IsAlive => mStrongAction != null || mWeakTarget.IsAlive;

            public Action<TPayload> GetAction()
            {
                if (mStrongAction != null)
                {
                    return mStrongAction;
                }
                object target = mWeakTarget.Target;
                // Rebinding the stored method to the live target gives an equivalent delegate
                // without keeping the target reachable.
                return target == null ? null : (Action<TPayload>)mMethod.CreateDelegate(typeof(Action<TPayload>), target);
            }

            public bool Matches(Action<TPayload> action)
            {
                if (mStrongAction != null)
                {
                    return mStrongAction == action;
                }
                // Weak entries match on the same method and the very same target object.
                return mMethod == action.Method && ReferenceEquals(mWeakTarget.Target, action.Target);
            }
        }
    }
}
