using System;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    /// <summary>
    /// One entity of the list that the relay's WppEntities lookup returns.
    /// </summary>
    internal class WppEntity
    {
        public Uri EntityUri { get; set; }
    }
}
