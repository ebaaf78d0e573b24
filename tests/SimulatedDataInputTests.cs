/*
 * Tests the simulated-data factory and its adapters for each event shape without any extra thread.
 * Run creates an adapter, sets a small queue capacity and calls Start directly on the test thread,
 * relying on Start to return once Enqueue answers Full. Drain then empties the queue into a list.
 * The tests check which adapter type each shape gets, the declared advance-time settings, the
 * timing and payload of queued events, the Ready/Resume handshake, stopping before start, and
 * payloads that lack IRandomInit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.ComplexEventProcessing;
using Microsoft.ComplexEventProcessing.Adapters;
using StreamInsight.Samples.InputAdapters.DataSimulator;
using Xunit;

namespace DataSimulator.Tests
{
    /// <summary>
    /// Init only records that it ran, so a test can tell whether each payload was initialised.
    /// </summary>
    public class RandomPayload : IRandomInit
    {
        public bool Initialised { get; private set; }

        public void Init()
        {
            Initialised = true;
        }
    }

    /// <summary>
    /// Lacks IRandomInit; its initial value of 42 is the marker that the last test expects to
    /// survive unchanged.
    /// </summary>
    public class PlainPayload
    {
        public int Value { get; set; } = 42;
    }

    public class SimulatedDataInputTests
    {
        private const int Capacity = 4;

        /// <summary>
        /// The interval test reads EventInterval as milliseconds, and the policy test compares
        /// CtiFrequency with the declared event count.
        /// </summary>
        private static readonly SimulatedDataInputConfig Config =
            new SimulatedDataInputConfig { CtiFrequency = 5, EventInterval = 2 };

        // Plays the engine's part: creates the adapter through the factory and starts it; Start
        // returns by itself once the queue is full.
        private static InputAdapterBase Run<TPayload>(EventShape shape, int capacity = Capacity)
        {
            InputAdapterBase adapter = new SimulatedDataInputFactory().Create<TPayload>(Config, shape);
            adapter.QueueCapacity = capacity;
            // Start runs on the test thread, so the test only finishes if Start returns after the
            // queue fills.
            adapter.Start();
            return adapter;
        }

        /// <summary>
        /// Entries come out oldest first, so the list keeps enqueue order; the edge test relies on
        /// that order to pair each Start with its End.
        /// </summary>
        private static List<object> Drain(InputAdapterBase adapter)
        {
            var events = new List<object>();
            while (adapter.TryDequeue(out object queued))
            {
                events.Add(queued);
            }
            return events;
        }

        [Fact]
        public void CreateGivesTheAdapterForEachShape()
        {
            var factory = new SimulatedDataInputFactory();
            Assert.IsType<SimulatedDataPointInput<RandomPayload>>(factory.Create<RandomPayload>(Config, EventShape.Point));
            Assert.IsType<SimulatedDataIntervalInput<RandomPayload>>(factory.Create<RandomPayload>(Config, EventShape.Interval));
            Assert.IsType<SimulatedDataEdgeInput<RandomPayload>>(factory.Create<RandomPayload>(Config, EventShape.Edge));
            // An undefined shape value gives null rather than an exception.
            Assert.Null(factory.Create<RandomPayload>(Config, (EventShape)99));
        }

        [Fact]
        public void AdvanceTimePolicyCountsCtiFrequencyEventsWithNoDelay()
        {
            AdvanceTimeSettings settings =
                new SimulatedDataInputFactory().DeclareAdvanceTimePolicy<RandomPayload>(Config, EventShape.Point);
            Assert.Equal(Config.CtiFrequency, settings.EventCount);
            Assert.Equal(TimeSpan.Zero, settings.Delay);
            Assert.Equal(AdvanceTimePolicy.Adjust, settings.Policy);
        }

        [Fact]
        public void PointEventsHaveStartTimeAndInitialisedPayloads()
        {
            var events = Drain(Run<RandomPayload>(EventShape.Point)).Cast<PointEvent<RandomPayload>>().ToList();
            Assert.NotEmpty(events);
            Assert.All(events, e =>
            {
                // A default StartTime would mean the adapter never set it.
                Assert.NotEqual(default, e.StartTime);
                Assert.True(e.Payload.Initialised);
            });
        }

        [Fact]
        public void IntervalEventsLastEventInterval()
        {
            var events = Drain(Run<RandomPayload>(EventShape.Interval)).Cast<IntervalEvent<RandomPayload>>().ToList();
            Assert.NotEmpty(events);
            // With EventInterval 2, each end minus start must be exactly 2 ms.
            Assert.All(events, e => Assert.Equal(TimeSpan.FromMilliseconds(Config.EventInterval), e.EndTime - e.StartTime));
        }

        // With an odd capacity the queue is full when an End edge is enqueued.
        [Theory]
        [InlineData(Capacity)]
        [InlineData(Capacity - 1)]
        public void EdgeEndsCloseTheirStartWithTheSamePayloadAcrossResume(int capacity)
        {
            InputAdapterBase adapter = Run<RandomPayload>(EventShape.Edge, capacity);
            List<object> queued = Drain(adapter);
            adapter.Resume();
            queued.AddRange(Drain(adapter));

            var events = queued.Cast<EdgeEvent<RandomPayload>>().ToList();
            // Start queues capacity events and Resume queues another capacity, 2 × capacity in
            // all. With capacity 3 that is 6, and the first batch ends on a Start edge whose End
            // only arrives after Resume.
            Assert.Equal(2 * capacity, events.Count);
            // Stepping by two pairs each Start with the following End. Both must share StartTime
            // and the same payload instance, and the End may not close before it opened.
            for (int i = 0; i < events.Count; i += 2)
            {
                EdgeEvent<RandomPayload> start = events[i], end = events[i + 1];
                Assert.Equal(EdgeType.Start, start.EdgeType);
                Assert.Equal(EdgeType.End, end.EdgeType);
                Assert.Equal(start.StartTime, end.StartTime);
                Assert.Same(start.Payload, end.Payload);
                Assert.True(end.EndTime >= end.StartTime);
            }
        }

        [Fact]
        public void FullQueueSignalsReadyAndResumeQueuesMore()
        {
            InputAdapterBase adapter = Run<RandomPayload>(EventShape.Point);
            // WaitOne(0) checks, without blocking, that Ready was called while Start filled the
            // queue; because the event auto-resets, the check also consumes the signal.
            Assert.True(adapter.ReadySignal.WaitOne(0));
            Assert.Equal(Capacity, Drain(adapter).Count);

            // Resume also runs on the test thread and must return after it fills the emptied queue
            // once more.
            adapter.Resume();
            Assert.Equal(Capacity, Drain(adapter).Count);
        }

        [Theory]
        [InlineData(EventShape.Point)]
        [InlineData(EventShape.Interval)]
        [InlineData(EventShape.Edge)]
        public void AdapterAskedToStopQueuesNothing(EventShape shape)
        {
            InputAdapterBase adapter = new SimulatedDataInputFactory().Create<RandomPayload>(Config, shape);
            // Stopping before Start leaves the adapter in Stopping, so Start has to move it to
            // Stopped without queuing anything. The default capacity of 16 does not matter here.
            adapter.Stop();
            adapter.Start();
            Assert.Equal(AdapterState.Stopped, adapter.AdapterState);
            Assert.Empty(Drain(adapter));
        }

        [Fact]
        public void PayloadWithoutRandomInitKeepsConstructorValues()
        {
            var events = Drain(Run<PlainPayload>(EventShape.Point)).Cast<PointEvent<PlainPayload>>().ToList();
            Assert.NotEmpty(events);
            // PlainPayload has no Init, so the adapter must leave the 42 from the initializer
            // untouched.
            Assert.All(events, e => Assert.Equal(42, e.Payload.Value));
        }
    }
}
