/*
 * Serializable link between a server URI, a mailbox and a device, with the access state kept as a
 * plain int.
 */
using System;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    [Serializable]
    public class ActiveSyncServerDevice
    {
        public string Uri { get; set; }

        public string MailBoxId { get; set; }

        public string DeviceId { get; set; }

        public int AccessState { get; set; }
    }
}
