using System;

namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// Domain marker.
    /// </summary>
    internal class DomainMarker
    {
        /// <summary>
        /// Name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Flag indicates whether it's domain.
        /// </summary>
        public bool IsDomain { get; set; }
        /// <summary>
        /// Domain controller server.
        /// </summary>
        public string Server { get; set; }
        /// <summary>
        /// USN last changed.
        /// </summary>
        public long UsnChanged { get; set; }
        /// <summary>
        /// Timestamp stored in DB.
        /// </summary>
        public DateTime StoredTimeStamp { get; set; }

        /// <summary>
        /// Costructor.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="isDomain">Flag indicates whether it's domain.</param>
        public DomainMarker(string name, bool isDomain)
        {
            Name = name;
            IsDomain = isDomain;
            Server = null;
            // UsnChanged starts at -1 so that a marker which has never been updated can be told
            // apart from one holding a real update sequence number, which is never negative.
            UsnChanged = -1;
            // DateTime.MinValue works the same way for StoredTimeStamp: it marks that no timestamp
            // has been stored yet.
            StoredTimeStamp = DateTime.MinValue;            
        }
    }
}
