namespace Zalmevik.Cloud.iOS.Interfaces
{
    /// <summary>
    /// Unknown is -1 so that it stays outside the valid 0 to 2 range.
    /// </summary>
    public enum ActiveSyncServerDefaultAccessLevel
    {
        /// <summary>
        /// Unknown fail
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Allow Change Setting
        /// </summary>
        Allow = 0,

        /// <summary>
        /// Block Change Setting
        /// </summary>
        Block = 1,

        /// <summary>
        /// Send to Quarantine
        /// Quarantine is a feature in Exchange Server 2007 SP2,
        /// The Quarantine Feature is disabled by default,
        /// when we use this function, admin's need to create the quarantine 
        /// mailbox which program had defined.
        /// </summary>
        Quarantine = 2
    }
}
