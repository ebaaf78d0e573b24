using System;
using System.Linq;
using System.Threading;

using Microsoft.ComplexEventProcessing;
using Microsoft.ComplexEventProcessing.Adapters;

namespace StreamInsight.Samples.InputAdapters.DataSimulator
{
    /// <summary>
    /// Represents an edge input adapter that can simulate live data and
    /// produce it independent of any external input. This input adapter, when
    /// instantiated, will produce events at a pace set by the configured
    /// event interval.
    /// </summary>
    /// <typeparam name="TPayload">
    /// The Type of each object that will be wrapped in an event and produced
    /// by this adapter.
    /// </typeparam>
    public class SimulatedDataEdgeInput<TPayload> :
        TypedEdgeInputAdapter<TPayload>
    {
        // Instantiation config data
        private SimulatedDataInputConfig _config;

        // EdgeEvent specific members
        private EdgeType _edgeType = EdgeType.Start;

        // Holders for the start time and paired payload. This is a really
        // hackey way of assuring that the same payload is passed with each
        // Start and End event. If you have a better way to tie events and
        // their pairs, say... by providing a unique ID, then the need for
        // this goes away.
        private DateTimeOffset _startTime = new DateTimeOffset();
        // This keeps the payload of the last Start edge, so the matching End edge carries the
        // same object, also when the End is only enqueued after a Resume.
        private TPayload _payloadObject = default(TPayload);

        public SimulatedDataEdgeInput(SimulatedDataInputConfig config)
        {
            _config = config;
        }

        public override void Resume()
        {
            ProduceEvents();
        }

        public override void Start()
        {
            // See var declaration for description
            _edgeType = EdgeType.Start;

            ProduceEvents();
        }

        private void ProduceEvents()
        {
            // Prepare an insertable event
            EdgeEvent<TPayload> insert = null;
            EnqueueOperationResult result = EnqueueOperationResult.Full;

            // The loop alternates Start and End edges, one per pass, so each pair is EventInterval
            // milliseconds apart. For example, 1000 gives a Start, then its End one second later.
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
                insert = this.CreateInsertEvent(_edgeType);

                // A null event leaves _edgeType unchanged, so the same kind of edge is asked for
                // again.
                if (null == insert)
                {
                    continue;   // on the next iteration, we may see AdapterState.Stopping
                }

                // Fill out values for the event
                if (EdgeType.Start == _edgeType)
                {
                    // The Start edge carries only a start time. The End edge below reuses this
                    // start time to close the same event.
                    insert.StartTime = DateTime.Now;

                    // Create a new payload object
                    insert.Payload = (TPayload)Activator.CreateInstance(typeof(TPayload));

                    if (insert.Payload is IRandomInit)
                    (insert.Payload as IRandomInit).Init();

                    // Save the start time and payload
                    _payloadObject = insert.Payload;
                    // This must be stored before the toggle, because the End edge reads _startTime
                    // and _payloadObject on the next pass.
                    _startTime = insert.StartTime;

                    // Toggle the insert type
                    _edgeType = EdgeType.End;
                }
                else
                {
                    // Put our saved start time back..
                    insert.StartTime = _startTime;

                    // Create their duration
                    insert.EndTime = DateTime.Now;

                    // Restore the payload object
                    insert.Payload = _payloadObject;

                    // Toggle the insert type
                    _edgeType = EdgeType.Start;
                }


                // Enqueue it to STREAMINSIGHT
                result = this.Enqueue(ref insert);

                // When the queue is full, the edge is released and _edgeType is set back to its
                // kind, so Resume makes that edge again. A rejected End then still closes its
                // Start with the saved values.
                if (EnqueueOperationResult.Full == result)
                {
                    _edgeType = insert.EdgeType;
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
