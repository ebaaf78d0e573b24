using System;
using System.Linq;
using System.Threading;

using Microsoft.ComplexEventProcessing;
using Microsoft.ComplexEventProcessing.Adapters;

namespace StreamInsight.Samples.InputAdapters.DataSimulator
{
    /// <summary>
    /// Represents an interval input adapter that can simulate live data and
    /// produce it independent of any external input. This input adapter, when
    /// instantiated, will produce events at a pace set by the configured
    /// event interval.
    /// </summary>
    /// <typeparam name="TPayload">
    /// The Type of each object that will be wrapped in an event and produced
    /// by this adapter.
    /// </typeparam>
    public class SimulatedDataIntervalInput<TPayload> :
        TypedIntervalInputAdapter<TPayload>
    {
        // Instantiation config data
        private SimulatedDataInputConfig _config;

        public SimulatedDataIntervalInput(SimulatedDataInputConfig config)
        {
            _config = config;
        }

        public override void Resume()
        {
            ProduceEvents();
        }

        public override void Start()
        {
            ProduceEvents();
        }

        private void ProduceEvents()
        {
            // Prepare an insertable event
            IntervalEvent<TPayload> insert = null;
            // Enqueue overwrites this value before it is read, so the initial Full never causes an
            // exit.
            EnqueueOperationResult result = EnqueueOperationResult.Full;

            // Runs until the adapter is stopping or the engine queue is full. A full queue ends
            // the loop, and the engine calls Resume to start it again.
            while (true)
            {
                // If the adapter is stopping, break out of
                // the loop and exit the method.
                if (AdapterState.Stopping == this.AdapterState)
                {
                    this.Stopped();
                    break;
                }

                // Get an event from the server
                insert = this.CreateInsertEvent();

                if (null == insert)
                {
                    // A null event means the engine gave no event. The loop retries at once
                    // without sleeping, so this spins until an event is available or a stop is
                    // seen.
                    continue;   // on the next iteration, we may see AdapterState.Stopping
                }

                // Fill out values for the event
                insert.StartTime = DateTime.Now;
                // Each interval lasts EventInterval milliseconds. For example, 1000 gives events
                // that span one second each.
                insert.EndTime = insert.StartTime + TimeSpan.FromMilliseconds(_config.EventInterval);

                // Create a new payload object
                insert.Payload = (TPayload)Activator.CreateInstance(typeof(TPayload));

                // Payloads only get random values when they implement IRandomInit. Otherwise they
                // keep the values from the parameterless constructor.
                if (insert.Payload is IRandomInit)
                (insert.Payload as IRandomInit).Init();

                // Enqueue it to STREAMINSIGHT
                result = this.Enqueue(ref insert);

                // When the queue is full, the event is released and Ready asks the engine to call
                // Resume later. Leaving the loop here keeps the thread from blocking.
                if (EnqueueOperationResult.Full == result)
                {
                    ReleaseEvent(ref insert);
                    Ready();
                    break;
                }

                // Wait our desired interval
                Thread.Sleep(_config.EventInterval * 2);
            }
        }
    }
}
