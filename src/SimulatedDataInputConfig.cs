namespace StreamInsight.Samples.InputAdapters.DataSimulator
{
    /// <summary>
    /// This is a value type, so every adapter and the factory each hold their own copy.
    /// EventInterval is a count of milliseconds and is passed straight to Thread.Sleep.
    /// </summary>
    public struct SimulatedDataInputConfig
    {
        /// <summary>
        /// The number of events after which the application time is
        /// advanced.
        /// </summary>
        public uint CtiFrequency { get; set; }

        /// <summary>
        /// The amount of time between event sources need to generate data.
        /// For example, if EventInterval is set to 1000, then aproximately
        /// one event should be produced every one second.
        /// </summary>
        public int EventInterval { get; set; }
    }
}
