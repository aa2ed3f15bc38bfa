using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// The echoed bytes set the payload size for a measurement round trip.
    /// </summary>
    [Serializable]
    public sealed class MeasureStatsData
    {
        /// <summary>
        /// Byte array as much as one wants serialized back
        /// </summary>
        public byte[] EchoBytes
        {
            get;
            set;
        }
    }
}
