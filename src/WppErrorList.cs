using System.Collections.Generic;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    /// <summary>
    /// The relay's error body, e.g. {"wppErrors":[{"code":"AVDBD101404"}]}.
    /// </summary>
    internal class WppErrorList
    {
        public List<WppError> WppErrors { get; set; }
    }
}
