// Stand-in for the event-processing engine that loads the adapters, which can't be had here.
// Written from what src/ calls: those types, plus the host side that lets a caller play the
// engine's part (ask an adapter to stop, take its queued events, wait for Ready and resume it).
// No time advancing, no query engine.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.ComplexEventProcessing
{
    public enum EventShape { Point, Interval, Edge }

    public enum EdgeType { Start, End }

    public enum AdvanceTimePolicy { Adjust }

    public class AdvanceTimeSettings
    {
        public AdvanceTimeSettings(uint eventCount, TimeSpan delay, AdvanceTimePolicy policy)
        {
            EventCount = eventCount;
            Delay = delay;
            Policy = policy;
        }

        public uint EventCount { get; }

        public TimeSpan Delay { get; }

        public AdvanceTimePolicy Policy { get; }
    }

    public class PointEvent<TPayload>
    {
        public DateTimeOffset StartTime { get; set; }

        public TPayload Payload { get; set; }
    }

    public class IntervalEvent<TPayload>
    {
        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }

        public TPayload Payload { get; set; }
    }

    public class EdgeEvent<TPayload>
    {
        public EdgeEvent(EdgeType edgeType)
        {
            EdgeType = edgeType;
        }

        public EdgeType EdgeType { get; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }

        public TPayload Payload { get; set; }
    }
}

namespace Microsoft.ComplexEventProcessing.Adapters
{
    public interface ITypedInputAdapterFactory<TConfig>
    {
        InputAdapterBase Create<TPayload>(TConfig configInfo, EventShape eventShape);
    }

    public interface ITypedDeclareAdvanceTimePolicy<TConfig>
    {
        AdvanceTimeSettings DeclareAdvanceTimePolicy<TPayload>(TConfig configInfo, EventShape eventShape);
    }

    public enum EnqueueOperationResult { Success, Full }

    public enum AdapterState { Running, Stopping, Stopped }

    public abstract class InputAdapterBase
    {
        private readonly Queue<object> _queue = new Queue<object>();
        private readonly AutoResetEvent _ready = new AutoResetEvent(false);
        private volatile AdapterState _state = AdapterState.Running;

        public AdapterState AdapterState => _state;

        /// <summary>Host side: how many events the queue holds before Enqueue answers Full.</summary>
        public int QueueCapacity { get; set; } = 16;

        /// <summary>Host side: set each time the adapter calls Ready(); the host then calls Resume().</summary>
        public WaitHandle ReadySignal => _ready;

        public abstract void Start();

        public abstract void Resume();

        /// <summary>Host side: asks the adapter to stop.</summary>
        public void Stop()
        {
            _state = AdapterState.Stopping;
        }

        /// <summary>Host side: takes the oldest queued event, if any.</summary>
        public bool TryDequeue(out object queuedEvent)
        {
            lock (_queue)
            {
                return _queue.TryDequeue(out queuedEvent);
            }
        }

        protected void Stopped()
        {
            _state = AdapterState.Stopped;
        }

        protected void Ready()
        {
            _ready.Set();
        }

        protected EnqueueOperationResult Enqueue<TEvent>(ref TEvent evt) where TEvent : class
        {
            lock (_queue)
            {
                if (_queue.Count >= QueueCapacity)
                {
                    return EnqueueOperationResult.Full;
                }
                _queue.Enqueue(evt);
                return EnqueueOperationResult.Success;
            }
        }

        protected void ReleaseEvent<TEvent>(ref TEvent evt) where TEvent : class
        {
            evt = null;
        }
    }

    public abstract class TypedPointInputAdapter<TPayload> : InputAdapterBase
    {
        protected PointEvent<TPayload> CreateInsertEvent()
        {
            return new PointEvent<TPayload>();
        }
    }

    public abstract class TypedIntervalInputAdapter<TPayload> : InputAdapterBase
    {
        protected IntervalEvent<TPayload> CreateInsertEvent()
        {
            return new IntervalEvent<TPayload>();
        }
    }

    public abstract class TypedEdgeInputAdapter<TPayload> : InputAdapterBase
    {
        protected EdgeEvent<TPayload> CreateInsertEvent(EdgeType edgeType)
        {
            return new EdgeEvent<TPayload>(edgeType);
        }
    }
}
