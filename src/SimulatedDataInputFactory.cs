/*
 * Builds the simulated StreamInsight input adapters and declares how their application time
 * advances. Create picks the edge, interval or point adapter by the requested event shape and
 * gives each the same config. DeclareAdvanceTimePolicy turns that config's CtiFrequency into
 * advance-time settings. The class keeps no fields, so Dispose has nothing to release.
 */
using System;

using Microsoft.ComplexEventProcessing;
using Microsoft.ComplexEventProcessing.Adapters;

namespace StreamInsight.Samples.InputAdapters.DataSimulator
{
    /// <summary>
    /// Represents a simulated data input factory that can create an input
    /// adapter that produces data independent of external input.
    /// </summary>
    public class SimulatedDataInputFactory : ITypedInputAdapterFactory<SimulatedDataInputConfig>, IDisposable, ITypedDeclareAdvanceTimePolicy<SimulatedDataInputConfig>
    {
        #region ITypedInputAdapterFactory<SimulatedDataInputConfig> Members

        public InputAdapterBase Create<TPayload>(
            SimulatedDataInputConfig configInfo, EventShape eventShape)
        {
            InputAdapterBase returnedAdapter = null;

            switch (eventShape)
            {
                case EventShape.Edge:
                    returnedAdapter = new SimulatedDataEdgeInput<TPayload>(configInfo);
                    break;
                case EventShape.Interval:
                    returnedAdapter = new SimulatedDataIntervalInput<TPayload>(configInfo);
                    break;
                case EventShape.Point:
                    returnedAdapter = new SimulatedDataPointInput<TPayload>(configInfo);
                    break;
            }

            // Any event shape other than the three cases above leaves returnedAdapter null, and
            // null is returned.
            return returnedAdapter;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // nothing to implement here
        }

        #endregion

        #region ITypedDeclareAdvanceTimePolicy<SimulatedDataInputConfig> Members

        /// <summary>
        /// Application time advances after every CtiFrequency events, so a value of 10 yields one
        /// advance per ten enqueued events, with a zero delay and the Adjust policy.
        /// </summary>
        public AdvanceTimeSettings DeclareAdvanceTimePolicy<TPayload>(SimulatedDataInputConfig configInfo, EventShape eventShape)
        {
            // It's safe to assume a zero-tolerance for late transmission 
            // of events.
            return new AdvanceTimeSettings(
                configInfo.CtiFrequency,
                TimeSpan.FromSeconds(0),
                AdvanceTimePolicy.Adjust);
        }

        #endregion
    }
}
