using System;
using System.Linq;
using System.Threading;

using Microsoft.ComplexEventProcessing;
using Microsoft.ComplexEventProcessing.Adapters;

namespace StreamInsight.Samples.InputAdapters.DataSimulator
{
    /// <summary>
    /// Represents a point input adapter that can simulate live data and
    /// produce it independent of any external input. This input adapter, when
    /// instantiated, will produce events at a pace set by the configured
    /// event interval.
    /// </summary>
    /// <typeparam name="TPayload">
    /// The Type of each object that will be wrapped in an event and produced
    /// by this adapter.
    /// </typeparam>
    public class SimulatedDataPointInput<TPayload> :
        TypedPointInputAdapter<TPayload>
    {
        // Instantiation config data
        private SimulatedDataInputConfig _config;

        public SimulatedDataPointInput(SimulatedDataInputConfig config)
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
            PointEvent<TPayload> insert = null;
            // Enqueue overwrites this value before it is read, so the initial Full never causes an
            // exit.
            EnqueueOperationResult result = EnqueueOperationResult.Full;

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

                // A null event makes the loop retry at once without sleeping, until an event is
                // available or a stop is seen.
                if (null == insert)
                {
                    continue;   // on the next iteration, we may see AdapterState.Stopping
                }

                // A point event only needs a start time. The engine takes care of its end.
                insert.StartTime = DateTime.Now;

                // Create a new payload object
                insert.Payload = (TPayload)Activator.CreateInstance(typeof(TPayload));

                // Payloads only get random values when they implement IRandomInit.
                if (insert.Payload is IRandomInit)
                (insert.Payload as IRandomInit).Init();

                // Enqueue it to STREAMINSIGHT
                result = this.Enqueue(ref insert);

                // When the queue is full, the event is released and Ready asks the engine to call
                // Resume. The loop ends without waiting.
                if (EnqueueOperationResult.Full == result)
                {
                    ReleaseEvent(ref insert);
                    Ready();
                    break;
                }

                // Wait our desired interval
                Thread.Sleep(_config.EventInterval);
            }
        }
    }
}
