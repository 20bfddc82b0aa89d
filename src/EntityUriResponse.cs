namespace IXVEVO.JamServices.Libraries.Wpp
{
    using System;

    /// <summary>
    /// This describes the response from entity guid request
    /// </summary>
    public class EntityUriResponse
    {
        /// <summary>
        /// A message describing the response status.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The URI of created entity
        /// </summary>
        public Uri EntityUri { get; set; }

        /// <summary>
        /// The status state.
        /// </summary>
        public EntityUriResponseStatus Status { get; set; } = EntityUriResponseStatus.Failed;
    }
}
