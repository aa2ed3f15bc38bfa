using System;

namespace Zalmevik.DirectAudit.GatewayDatabase {
    /// <summary>
    ///  Type of Computer affinity.  The values in this enumeration are used
    ///  in the database to associate a type of affinity with a computer.
    /// </summary>
    public enum AffinityType : byte
    {
        /// <summary>
        /// A client (machine) that can have relations to Unix and Windows proxies. 
        /// </summary>
        WindowsAndUnix = 0x00,
        
        /// <summary>
        /// A client that can only have a relation to Windows proxies. 
        /// </summary>
        Windows = 0x01,

        /// <summary>
        /// A client that can only have a relation to Unix proxies. 
        /// </summary>
        Unix = 0x02
    };
}
