/*
 * Wraps an event so that, between StartAccamulate and disposing the returned stopper, raises are
 * counted and their args stored instead of delivered. When the window closes, a single event fires
 * with the last args if any raise happened. The window flag is switched with Interlocked.Exchange,
 * and opening it twice or closing it twice throws.
 */
using System;
using System.Threading;

namespace NorraTo.Domain.Models
{
    /// <summary>
    /// Обертка над событием, что позволяет его аккумулировать при измнении свойств объекта
    /// </summary>
    /// <typeparam name="TSender"></typeparam>
    /// <typeparam name="TEventArgs"></typeparam>
    public class EventHandlerWithAccumulation<TSender, TEventArgs>
    {
        public delegate void EventHandlerWithAccumulationDelegate(TSender sender, TEventArgs args);
        public event EventHandlerWithAccumulationDelegate Event;

        private readonly TSender _sender;
        /// <summary>
        /// 1 while an accumulation window is open, 0 otherwise.
        /// </summary>
        private int _startAccamulate;
        private int _riseCountCalled;
        private TEventArgs _accumalateEventArg;

        public EventHandlerWithAccumulation(TSender sender)
        {
            _sender = sender;
        }

        public void Raise(TEventArgs args)
        {
            if (_startAccamulate == 1)
            {
                _riseCountCalled++;
                // Repeated raises within one window must carry equal args. EventArgs.Empty always
                // does, so Changed events can be batched freely.
                if (_riseCountCalled > 1 && _accumalateEventArg != null && !_accumalateEventArg.Equals(args))
                    throw new Exception("Dev. Аккумуляция событий с разными аргументами не реализована/не предполагалась");

                _accumalateEventArg = args;
                return;
            }

            Event?.Invoke(_sender, args);
        }

        public EventAccumulationStoper StartAccamulate()
        {
            if (Interlocked.Exchange(ref _startAccamulate, 1) == 1)
                throw new Exception("dev. Уже происходит сбор событий");
            return new EventAccumulationStoper(this);
        }

        internal void StopAccamulate()
        {
            // Count and args are read and cleared before firing, so a handler that raises again is
            // delivered immediately rather than swallowed into a closed window.
            int riseCount = _riseCountCalled;
            TEventArgs arg = _accumalateEventArg;

            int wasAccumulating = Interlocked.Exchange(ref _startAccamulate, 0);
            _riseCountCalled = 0;
            _accumalateEventArg = default(TEventArgs);

            if (wasAccumulating == 0)
                throw new Exception("dev. Уже сброшен сбор событий");

            // Example: three Change calls inside a window produce one event here, and zero calls
            // produce none.
            if (riseCount > 0)
            {
                Event?.Invoke(_sender, arg);
            }
        }

        public class EventAccumulationStoper : IDisposable
        {
            private readonly EventHandlerWithAccumulation<TSender, TEventArgs> _eventAccumulator;
            private bool _stopped;

            public EventAccumulationStoper(EventHandlerWithAccumulation<TSender, TEventArgs> eventAccumulator)
            {
                _eventAccumulator = eventAccumulator ?? throw new ArgumentNullException(nameof(eventAccumulator));
            }

            /// <summary>
            /// _stopped lets Stop and Dispose both run without a second StopAccamulate, which would
            /// throw.
            /// </summary>
            public void Stop()
            {
                if (_stopped) return;
                _stopped = true;
                _eventAccumulator.StopAccamulate();
            }

            public void Dispose()
            {
                Stop();
            }
        }
    }
}
