/*
 * Turns the next occurrence of an EventHandlerWithAccumulation event into a Task. The constructor
 * subscribes a handler that completes a TaskCompletionSource with the sender and args and then
 * unsubscribes itself. With a positive timeout, Task is instead a wrapper that races that source
 * against a delay and faults when the delay wins. Dispose unsubscribes for the case where the
 * event never came.
 */
using System;
using System.Threading.Tasks;

namespace NorraTo.Domain.Models
{
    /// <summary>
    /// Событие, которое одно и потом отписывается для асинхроннго ожидания
    /// </summary>
    /// <typeparam name="TSender"></typeparam>
    /// <typeparam name="TEventArgs"></typeparam>
    public class EventAwaiter<TSender, TEventArgs> : IDisposable
    {
        /// <summary>
        /// Only the first event sets the result; TrySetResult ignores any later one.
        /// </summary>
        readonly TaskCompletionSource<EventAwaiterResult> _eventArrived = new TaskCompletionSource<EventAwaiterResult>();
        readonly Action<EventHandlerWithAccumulation<TSender, TEventArgs>.EventHandlerWithAccumulationDelegate> _unsubscribe;


        public EventAwaiter(Action<EventHandlerWithAccumulation<TSender, TEventArgs>.EventHandlerWithAccumulationDelegate> subscribe, Action<EventHandlerWithAccumulation<TSender, TEventArgs>.EventHandlerWithAccumulationDelegate> unsubscribe, int timeoutMs = 0)
        {
            // Subscribing here rather than on await means an event raised right after construction
            // is still caught.
            subscribe.Invoke(Subscription);
            _unsubscribe = unsubscribe;

            if (timeoutMs > 0)
            {
                Task = LimitAwait(timeoutMs);
            }
            else
            {
                Task = _eventArrived.Task;
            }
        }

        public Task<EventAwaiterResult> Task { get; private set; }

        /// <summary>
        /// Each read of this property creates a new delegate, so unsubscribing relies on delegate
        /// equality rather than on reference identity.
        /// </summary>
        EventHandlerWithAccumulation<TSender, TEventArgs>.EventHandlerWithAccumulationDelegate Subscription => (TSender s, TEventArgs e) =>
        {
            _eventArrived.TrySetResult(new EventAwaiterResult
            {
                Sender = s,
                Args = e
            });
            _unsubscribe.Invoke(Subscription);
        };

        public void Dispose()
        {
            _unsubscribe.Invoke(Subscription);
        }

        /// <summary>
        /// Example: with 10000 ms and no event, the delay finishes first, the source is still
        /// incomplete, and TimeoutException is thrown. The handler stays attached until Dispose.
        /// </summary>
        async Task<EventAwaiterResult> LimitAwait(int timeoutMs)
        {
            await System.Threading.Tasks.Task.WhenAny(_eventArrived.Task, Delay(timeoutMs));
            if (!_eventArrived.Task.IsCompleted)
                throw new TimeoutException("Event was not raised in given time limit");
            return _eventArrived.Task.Result;
        }

        /// <summary>
        /// Returns null only so that its type matches the event task for WhenAny.
        /// </summary>
        async Task<EventAwaiterResult> Delay(int ms)
        {
            await System.Threading.Tasks.Task.Delay(ms);
            return null;
        }

        public class EventAwaiterResult
        {
            public TSender Sender { get; set; }
            public TEventArgs Args { get; set; }
        }
    }
}
