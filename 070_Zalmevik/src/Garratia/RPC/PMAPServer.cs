using System;
using System.Net.Sockets;

namespace Zalmevik.Garratia.RPC
{
	/// <summary>
    /// Remote procedure call port mapping protocol - version 2.
	/// </summary>
	public class PMAPServer : RPCServer
    {

		#region Public Constant
		/// <summary>
		/// port mapping service listens on this port
		/// </summary>
		public const int PORT = 111;

		/// <summary>
		/// Port mapper // _PMAP_PROG
		/// </summary>
		public const int PROG = 100000;

		/// <summary>
		/// Port mapper version.
        /// </summary>
		public const int VERS = 2;

		#endregion

		#region Public Enumerations

		/// <summary>
		/// Protocol
		/// </summary>
		private enum Protocol : int
		{
			/// <summary>
			/// Unknown
			/// </summary>
			Unknown = 0,
            
			/// <summary>
			/// Transfer Control Protocol
			/// </summary>
			TCP = 6,
            
			/// <summary>
			/// User Datagram Protocol
			/// </summary>
			UDP = 17,
		}

		/// <summary>
		/// Procedures "Return Port Number for a service"
		/// </summary>
		public enum Procedure : int
		{
			/// <summary>
			/// Do nothing.
			/// </summary>
			NULL = 0,

			/// <summary>
			/// Register procedures
			/// </summary>
			SET = 1,

			/// <summary>
			/// Unregister procedures
			/// </summary>
			UNSET = 2,

			/// <summary>
			/// Returns port for service.
			/// </summary>
			GETPORT = 3,

			/// <summary>
			/// Lists all the registered services
			/// </summary>
			DUMP = 4,

			/// <summary>
			/// Allows caller to call another remote procedure.
			/// </summary>
			CALLIT = 5,
		}

        /// <summary>
        /// PMAP map entry
        /// </summary>
        public struct MapEntry
        {
            /// <summary>
            /// Program Number
            /// </summary>
            public int prog;

            /// <summary>
            /// Program Version
            /// </summary>
            public int vers;

            /// <summary>
            /// Protocol
            /// </summary>
            public ProtocolType protocol;

            /// <summary>
            /// Port
            /// </summary>
            public int port;

        };
		#endregion

        #region Constructor
        /// <summary>
		/// Constructor of an PMAP Server on the port mapper port.
		/// </summary>
		/// <param name="host">host address</param>
        public PMAPServer(System.Net.IPAddress host)
			: this(host, ProtocolType.Tcp)
		{	
		}

		/// <summary>
		/// Constructor of an PMAP Server on the port mapper port.
		/// </summary>
		/// <param name="host">host address</param>
		/// <param name="protocol">The protocol.</param>
		public PMAPServer(System.Net.IPAddress host, ProtocolType protocol)
			: base(host, PORT, protocol)
		{	
		}
        #endregion

        #region Public Method
        /// <summary>
        /// Testing the server connection.
        /// </summary>
        public void Null()
        {
            // Sends no arguments, since NULL takes none.
            RPCRequest request = new RPCRequest (PROG, VERS, (int)Procedure.NULL);
            RPCResponse response = Execute(request);

            if (response == null)
            {
                throw new System.ApplicationException("No reply obtained from server.");
            }
            response.ValidateResult();
        }

        /// <summary>
        /// Set the mapping entry (not supported)
        /// </summary>
        /// <param name="prog">program</param>
        /// <param name="vers">version</param>
        /// <param name="prot">TCP/UDP</param>
        /// <param name="port">port number</param>
        /// <returns>Always return false</returns>
        protected bool Set(int prog, int vers, ProtocolType prot, int port)
        {
            // Nothing is sent to the port mapper; always false.
            return false;
        }

        /// <summary>
        /// Unset the mapping entry
        /// </summary>
        /// <param name="prog">program</param>
        /// <param name="vers">version</param>
        /// <param name="prot">TCP/UDP</param>
        /// <param name="port">port number</param>
        /// <returns>Always return false</returns>
        public bool Unset(int prog, int vers, ProtocolType prot, int port)
        {
            // Nothing is sent to the port mapper; always false.
            return false;
        }

        /// <summary>
        /// return port number on which requested service is being provided
        /// </summary>
        /// <param name="prog">program</param>
        /// <param name="vers">version</param>
        /// <param name="prot">TCP/UDP</param>
        /// <returns>port number</returns>
        public int GetPort(int prog, int vers, ProtocolType prot)
        {
            // Stays -1 when there is no reply; the port mapper itself answers 0 for a program it
            // does not know.
            int result = -1;
            RPCRequest request = new RPCRequest(PROG, VERS, (int)Procedure.GETPORT);
            // GETPORT takes a four-integer mapping (program, version, protocol, port); the port is
            // ignored by the server, so 0 is sent.
            request.AddArgument(prog);
            request.AddArgument(vers);
            // ProtocolType.Tcp and Udp are 6 and 17, the same protocol numbers the port mapper
            // expects.
            request.AddArgument((int)prot);
            request.AddArgument(0);

            RPCResponse response = Execute(request);
            if (response != null)
            {
                response.ValidateResult();
                result = response.Results.GetInteger();
            }

            return result;
        }

        /// <summary>
        /// Return all mapping entries
        /// </summary>
        /// <returns>Mapping entries</returns>
        public MapEntry[] Dump()
        {
            MapEntry[] result = null;

            RPCRequest request = new RPCRequest(PROG, VERS, (int)Procedure.DUMP);

            RPCResponse response = Execute(request);
            if (response != null)
            {
                response.ValidateResult();

                System.Collections.ArrayList list = new System.Collections.ArrayList();

                XDRPacket data = response.Results;
                // DUMP returns a linked list: a boolean before each entry and a false one after
                // the last.
                bool isMore = data.GetBoolean();
                while (isMore)
                {
                    MapEntry current = new MapEntry();
                    current.prog = data.GetInteger();
                    current.vers = data.GetInteger();
                    // The protocol number is cast straight to ProtocolType; 6 and 17 map to Tcp
                    // and Udp.
                    current.protocol = (ProtocolType)data.GetInteger();
                    current.port = data.GetInteger();
                    list.Add(current);
                    isMore = data.GetBoolean();
                }

                result = new MapEntry[list.Count];
                for (int i = 0; i < list.Count; i++)
                {
                    result[i] = (MapEntry)list[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Call a remote procedure (indirect call)
        /// </summary>
        /// <param name="prog">program</param>
        /// <param name="vers">version</param>
        /// <param name="proc">procedure</param>
        /// <param name="data">xdr data</param>
        /// <returns>reply</returns>
        public XDRPacket CallIt(int prog, int vers, int proc, XDRPacket data)
        {
            XDRPacket result = null;

            RPCRequest request = new RPCRequest(PROG, VERS, (int)Procedure.CALLIT);
            request.AddArgument(prog);
            request.AddArgument(vers);
            request.AddArgument(proc);
            // CALLIT arguments are opaque data, so the length is written before the packet bytes,
            // which are then padded.
            request.AddArgument((int)data.Length);
            request.AddArgument(data);

            RPCResponse response = Execute(request);
            if (response != null)
            {
                response.ValidateResult();
                XDRPacket results = response.Results;
                // The reply begins with the port the call was forwarded to, then the opaque result
                // of the call.
                results.GetInteger(); // just ignore
                result = results.GetXDRPacket();
            }

            return result;
        }

        #endregion
	}
}
