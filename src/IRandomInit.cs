namespace StreamInsight.Samples.InputAdapters.DataSimulator
{
    /// <summary>
    /// Provides a means (and constraint) for classes to be randomly
    /// instantiated and controlled by the DataSimulator project. 
    /// </summary>
    /// <remarks>
    /// Payload objects are created through their parameterless constructor,
    /// so this interface provides a method to initialize the objects
    /// afterwards.
    /// </remarks>
    public interface IRandomInit
    {
        /// <summary>
        /// Provides a way for the SimulatedDataInput* classes' instance objects
        /// to be initialized with random data after they have been created.
        /// </summary>
        void Init();
    }
}
