using System;

namespace IXVEVO.JamServices.Libraries.Wpp
{
    /// <summary>
    /// The text the service uses for an enum value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class WppApiEnumAttribute : Attribute
    {
        public WppApiEnumAttribute(string value)
        {
            this.Value = value;
        }

        public string Value { get; }
    }
}
