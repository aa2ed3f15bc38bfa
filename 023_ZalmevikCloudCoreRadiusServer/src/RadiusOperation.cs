/*
 * Holds one parsed request or outgoing reply: the command code, identifier, authenticator and
 * attribute list that Protocol reads and writes.
 */
using System.Collections.Generic;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.RadiusServer
{
    internal class RadiusOperation
    {        
        public RadiusCommand Command { get; set; }
        public byte ID { get; set; }
        public byte[] Authenticator { get; set; }
        public List<AVP> Args { get; set; }

        public RadiusOperation(RadiusCommand command, byte id) 
        {
            Command = command;
            ID = id;
            Authenticator = null;
            Args = new List<AVP>();
        }

        /// <summary>
        /// A reply built this way reuses the request's ID, which the client needs to match the
        /// reply to its request.
        /// </summary>
        public RadiusOperation(RadiusCommand command, RadiusOperation request) : this(command, request.ID) { }

        public override string ToString()
        {
            return $"({Command} - ID: {ID} - {Args.Count} args)";
        }
    }
}
