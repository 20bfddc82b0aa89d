namespace IXVEVO.JamServices.Libraries.Wpp
{
    using System;

    /// <summary>
    /// InstrumentationFactory
    /// </summary>
    internal class InstrumentationFactory
    {
        /// <summary>
        /// Gets or sets the tracer support.
        /// </summary>
        /// <value>
        /// The tracer support.
        /// </value>
        public static ITracerSupport TracerSupport { get; set; }

        /// <summary>
        /// Creates the specified tracer type.
        /// </summary>
        /// <param name="tracerType">Type of the tracer.</param>
        /// <returns>Tracer.</returns>
        public static Tracer CreateTracer(Type tracerType)
        {
            // TracerSupport is read at creation time, so it must be set before any static field
            // that creates a tracer is initialised.
            return new Tracer(tracerType.Name, TracerSupport);
        }
    }
}
