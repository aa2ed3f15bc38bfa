using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Zalmevik.Garratia.RPC
{
	/// <summary>
    /// Sun Microsystems Network Information Service - version 2
	/// </summary>
	public class NISServer : RPCServer
	{
		#region Public Constant

		/// <summary>
		/// NIS program ID
		/// </summary>
		public const int PROG = 100004;

		/// <summary>
		/// NIS version number
		/// </summary>
		public const int VERS = 2;

		/// <summary>
		/// User map
		/// </summary>
		public const String USER_MAP = "passwd.byname";

		/// <summary>
		/// Group map
		/// </summary>
		public const String GROUP_MAP = "group.byname";

		/// <summary>
		/// Computer map
		/// </summary>
		public const String COMPUTER_MAP = "hosts.byname";

		#endregion

		#region Public Enum or Structs

		/// <summary>
		/// NIS procedures
		/// </summary>
		public enum Procedure : int
		{
			/// <summary>
			/// Do nothing.
			/// </summary>
			NULL = 0,
			
			/// <summary>
			/// Test whether domain is supported.
			/// </summary>
			DOMAIN = 1,
			
			/// <summary>
			/// As previous, but send no answer.
			/// </summary>
			DOMAIN_NOACK = 2,
			
			/// <summary>
			/// Lookup entry based on key.
			/// </summary>
			MATCH = 3,
			
			/// <summary>
			/// Return the first entry from the underlying dbm map.
			/// </summary>
			FIRST = 4,
			
			/// <summary>
			/// Return the next entry from the underlying dbm map.
			/// </summary>
			NEXT = 5,
			
			/// <summary>
			/// Initiate a map transfer.
			/// </summary>
			XFR = 6,
			
			/// <summary>
			/// Destroy bindings and let the server initiate a rebind.
			/// </summary>
			CLEAR = 7,
			
			/// <summary>
			/// Return an entire map in a stream of replies.
			/// </summary>
			ALL = 8,
			
			/// <summary>
			/// Get the name of the master host.
			/// </summary>
			MASTER = 9,
			
			/// <summary>
			/// Get the order number for a map.
			/// </summary>
			ORDER = 10,
			
			/// <summary>
			/// Get the map nich list.
			/// </summary>
			MAPLIST = 11,
		}

		/// <summary>
		/// NIS response state
		/// </summary>
		public enum State : int
		{
			/// <summary>
			/// Positive values are success codes; negative values are errors, which
			/// ParseResponseAll depends on.
			/// </summary>
			TRUE = 1,
			
			NOMORE = 2,

			FALSE = 0,
			
			/// <summary>
			/// Each negative state has a message in GetErrorMessage.
			/// </summary>
			NOMAP = -1,
			
			NODOM = -2,
			
			NOKEY = -3,
			
			BADOP = -4,
			
			BADDB = -5,
			
			YPERR = -6,
			
			BADARGS = -7,
			
			VERS = -8,
		}

		/// <summary>
		/// NIS XFR state
		/// </summary>
		public enum XFRState : int
		{
			/// <summary>
			/// Returned only as the fixed result of XFR in this code.
			/// </summary>
			YPXFR_SUCC = 1,
			
			YPXFR_AGE = 2,
			
			YPXFR_NOMAP = -1,
			
			YPXFR_NODOM = -2,
			
			YPXFR_RSRC = -3,
			
			YPXFR_RPC = -4,
			
			YPXFR_MADDR = -5,
			
			YPXFR_YPERR = -6,
			
			YPXFR_BADARGS = -7,
			
			YPXFR_DBM = -8,
			
			YPXFR_FILE = -9,
			
			YPXFR_SKEW = -10,
			
			YPXFR_CLEAR = -11,
			
			YPXFR_FORCE = -12,
			
			YPXFR_XFRERR = -13,
			
			YPXFR_REFUSED = -14,
		}

		/// <summary>
		/// Key-value pair
		/// </summary>
		public class KeyVal
		{
			/// <summary>
			/// key
			/// </summary>
			public string key;
			
			/// <summary>
			/// value
			/// </summary>
			public string val;

		}
		#endregion

		#region Private Method

		/// <summary>
		/// Gets a readable message for an NIS error state.
		/// </summary>
		/// <param name="state">NIS state</param>
		/// <returns>error message</returns>
		private static string GetErrorMessage(State state)
		{
			string message = null;
			switch (state)
			{
				case State.NOMAP:
					message = "No such map in domain";
					break;
				case State.NODOM:
					message = "Domain not supported";
					break;
				case State.NOKEY:
					message = "No such key in map";
					break;
				case State.BADOP:
					message = "Invalid operation";
					break;
				case State.BADDB:
					message = "Server data base is bad";
					break;
				case State.YPERR:
					message = "NIS server error";
					break;
				case State.BADARGS:
					message = "Request arguments bad";
					break;
				case State.VERS:
					message = "NIS server version mismatch - server can't supply requested service.";
					break;
				default:
					message = String.Format("Unknown error: {0}", state);
					break;
			}
			return message;
		}

		#endregion

		#region Constructor

		/// <summary>
		/// constructor of an NIS Server.
		/// </summary>
		/// <param name="host">host address</param>
		/// <param name="port">port number</param>
		public NISServer(IPAddress host, int port)
			: this(host, port, ProtocolType.Tcp)
		{
		}

		/// <summary>
		/// constructor of an NIS Server.
		/// </summary>
		/// <param name="host">host address</param>
		/// <param name="port">port number</param>
		/// <param name="protocol">The protocol.</param>
		public NISServer(IPAddress host, int port, ProtocolType protocol)
			:base(host,port,protocol)
		{
		}

		#endregion

		#region Public Method

		#region Protected
		#region NULL: 0
		/// <summary>
		/// Get NULL data to be sent to NIS server.
		/// </summary>
		/// <returns>NULL data in XDR format to be sent to server.</returns>
		public static XDRPacket CreateDataNull()
		{
			// Null is passed to AddArgument, which skips null data, so the NULL call carries no
			// argument bytes.
			return null;
		}

		/// <summary>
		/// Call NIS server NULL function.
		/// </summary>
		public void Null()
		{
			// Unlike most calls here, a missing reply is an error for NULL, since the call exists
			// only to probe the server.
			RPCRequest request = new RPCRequest( NISServer.PROG, NISServer.VERS, (int)Procedure.NULL );
			request.AddArgument(CreateDataNull());
			RPCResponse response = Execute(request);
			if (response == null)
			{
				throw new ApplicationException("No reply obtained from server.");
			}
			response.ValidateResult();
		}
		#endregion

		#region DOMAIN: 1
		/// <summary>
		/// Get Domain data to be sent to NIS server.
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <returns>data in XDR format to be sent to server.</returns>
		public static XDRPacket CreateDataDomain(string domain)
		{
			XDRPacket data = new XDRPacket();
			data.Append(domain);
			return data;
		}

		/// <summary>
		/// Parse the response data in XDR format of DOMAIN call.
		/// </summary>
		/// <param name="response">response data in XDR format</param>
		/// <returns>Domain availability</returns>
		public static bool ParseResponseDomain(XDRPacket response)
		{
			bool result = false;
			if(response != null)
			{
				result = response.GetBoolean();
			}
			return result;
		}

		/// <summary>
		/// Call "domain" function - returns TRUE, when the server serves "domain".
		/// </summary>
		/// <param name="domain">The domain to check</param>
		/// <returns>True if NIS server serves this domain.</returns>
		public bool Domain(string domain)
		{
			bool result = false;

			// A missing reply returns false, so "no answer" and "domain not served" look the same
			// to the caller.
			RPCRequest request = new RPCRequest( NISServer.PROG, NISServer.VERS, (int)Procedure.DOMAIN );
			request.AddArgument(CreateDataDomain(domain));
			RPCResponse response = Execute(request);
			if (response != null)
			{
				response.ValidateResult();
				result = ParseResponseDomain(response.Results);
			}
			return result;
		}
		#endregion

		#region DOMAIN_NOACK: 2
		/// <summary>
		/// Get DOMAIN_NONACK data to be sent to NIS server.
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <returns>data in XDR format to be sent to server.</returns>
		public static XDRPacket CreateDataDomainNonAck(string domain)
		{
			XDRPacket data = new XDRPacket();
			data.Append(domain);
			return data;
		}

		/// <summary>
		/// Parse the response data in XDR format of DOMAIN_NONACK call.
		/// </summary>
		/// <param name="response">response data in XDR format</param>
		/// <returns>Domain availability</returns>
		public static bool ParseResponseDomainNonAck(XDRPacket response)
		{
			bool result = false;
			if(response != null)
			{
				result = response.GetBoolean();
			}
			return result;
		}

		/// <summary>
		/// Call "domain_nonack" function - behaves identical to YPPROC_DOMAIN. 
		/// The server behaves identical to YPPROC_DOMAIN, except that it does
		/// not send any messages back to the client; therefore the client may
		/// not find out when the server is not running and will always behave as
		/// if the server is not serving the domain.
		/// </summary>
		/// <param name="domain">The domain to check</param>
		/// <returns>True if NIS server serves this domain, otherwise false.</returns>
		public bool DomainNonAck(string domain)
		{
			bool result = false;

			RPCRequest request = new RPCRequest( NISServer.PROG, NISServer.VERS, (int)Procedure.DOMAIN_NOACK );
			request.AddArgument(CreateDataDomainNonAck(domain));
			RPCResponse response = Execute(request);
			if (response != null)
			{
				response.ValidateResult();
				result = ParseResponseDomainNonAck(response.Results);
			}
			return result;

		}
		#endregion

		#region MATCH: 3.
		/// <summary>
		/// Get MATCH data to be sent to NIS server.
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <param name="map">map name</param>
		/// <param name="key">key should be looked up</param>
		/// <returns>data in XDR format to be sent to server.</returns>
		public static XDRPacket CreateDataMatch( string domain, string map, string key)
		{
			XDRPacket data = new XDRPacket();
			data.Append(domain);
			data.Append(map);
			data.Append(key);
			return data;
		}

		/// <summary>
		/// Parse the response data in XDR format of MATCH call.
		/// </summary>
		/// <param name="response">response data in XDR format</param>
		/// <returns>Value fetched</returns>
		public static string ParseResponseMatch( XDRPacket response)
		{
			string val=null;
			//YP_FALSE, YP_NOMAP, YP_NODOM, YP_NOKEY, YP_BADOP, YP_BADDB, YP_YPERR, YP_BADARGS, YP_VERS. TRUE

			State state = (State)response.GetInteger();
			if(state == State.TRUE)
			{
				// Only the value is read; any key that follows is left in the packet.
				val = response.GetString();
			}
			else
			{
				throw new ApplicationException("NIS returned state: " + state);
			}
			return val;
		}

		/// <summary>
		/// Call "match" -- you know the key, and want a value
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <param name="map">map name</param>
		/// <param name="key">key should be looked up</param>
		/// <returns>Value fetched</returns>
		public string Match(string domain, string map, string key)
		{
			string val = null;

			RPCRequest request = new RPCRequest( NISServer.PROG, NISServer.VERS, (int)Procedure.MATCH );
			request.AddArgument(CreateDataMatch(domain, map, key));
			RPCResponse response = Execute(request);
			if (response != null)
			{
				response.ValidateResult();
				val = ParseResponseMatch(response.Results);
			}
			return val;		
		}
		#endregion

		#region FIRST: 4.
		/// <summary>
		/// Get FIRST data to be sent to NIS server.
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <param name="map">map name</param>
		/// <returns>data in XDR format to be sent to server.</returns>
		public static XDRPacket CreateDataFirst(string domain, string map)
		{
			XDRPacket data = new XDRPacket();
			data.Append(domain);
			data.Append(map);
			// FIRST takes no key, so an empty string keeps the argument layout the same as MATCH
			// and NEXT.
			data.Append("");
			return data;
		}

		/// <summary>
		/// Parse the response data in XDR format of FIRST call.
		/// </summary>
		/// <param name="response">response data in XDR format</param>
		/// <returns>value of key and value</returns>
		public static KeyVal ParseResponseFirst( XDRPacket response )
		{
			KeyVal keyval = new KeyVal();
			//YP_FALSE, YP_NOMAP, YP_NODOM, YP_NOKEY, YP_BADOP, YP_BADDB, YP_YPERR, YP_BADARGS, YP_VERS. TRUE

			State state = (State)response.GetInteger();
			if(state == State.TRUE)
			{
				// The reply carries the value before the key, so the order of these two reads
				// matters.
				keyval.val = response.GetString();
				keyval.key = response.GetString();
			}
			else
			{
				throw new ApplicationException("NIS returned state: " + state);
			}
			return keyval;
		}

		/// <summary>
		/// Call "first" function - you want to get the first pair in the map.
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <param name="map">map name</param>
		/// <returns>The first key and value of this map</returns>
		public KeyVal First(string domain, string map)
		{
			KeyVal keyval = null;

			RPCRequest request = new RPCRequest( NISServer.PROG, NISServer.VERS, (int)Procedure.FIRST );
			request.AddArgument(CreateDataFirst(domain, map));

			RPCResponse response = Execute(request);
			if (response != null)
			{
				response.ValidateResult();
				keyval = ParseResponseFirst(response.Results);
			}
			return keyval;
		}
		#endregion

		#region NEXT: 5
		/// <summary>
		/// Get NEXT data to be sent to NIS server.
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <param name="map">map name</param>
		/// <param name="key">last key</param>
		/// <returns>data in XDR format to be sent to server.</returns>
		public static XDRPacket CreateDataNext(string domain, string map, string key)
		{
			XDRPacket data = new XDRPacket();
			data.Append(domain);
			data.Append(map);
			data.Append(key);
			return data;
		}

		/// <summary>
		/// Parse the response data in XDR format of NEXT call.
		/// </summary>
		/// <param name="response">response data in XDR format</param>
		/// <returns>value of key and value</returns>
		public static KeyVal ParseResponseNext(XDRPacket response)
		{
			KeyVal keyval = new KeyVal();

			//YP_FALSE, YP_NOMAP, YP_NODOM, YP_NOKEY, YP_BADOP, YP_BADDB, YP_YPERR, YP_BADARGS, YP_VERS. TRUE
			State state = (State)response.GetInteger();
       
			if (state == State.TRUE)
			{
				// Same value-then-key order as FIRST; the end of the map shows up as a NOMORE
				// state, which throws here.
				keyval.val = response.GetString();
				keyval.key = response.GetString();
			}
			else
			{
				throw new ApplicationException("NIS returned state: " + state);
			}
			return keyval;
		}

		/// <summary>
		/// Call "next" function - you know the key, and want the value of the next key.
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <param name="map">map name</param>
		/// <param name="lastKey">last key</param>
		/// <returns>Math key and val</returns>
		public KeyVal Next(string domain, string map, string lastKey)
		{
			KeyVal keyval = null;

			RPCRequest request = new RPCRequest( NISServer.PROG, NISServer.VERS, (int)Procedure.NEXT );
			request.AddArgument(CreateDataNext(domain, map, lastKey));
			RPCResponse response = Execute(request);
			if (response != null)
			{
				response.ValidateResult();
				keyval = ParseResponseNext(response.Results);
			}
			return keyval;
		}
		#endregion

		#region XFR: 6
		/// <summary>
		/// Call "xfr" function - not supported, always reports an NIS error.
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <param name="map">map name</param>
		/// <returns>transfer state</returns>
		XFRState XFR(string domain, string map)
		{
			// No request is sent; callers always get YPXFR_YPERR.
			return XFRState.YPXFR_YPERR;
		}
		#endregion

		#region CLEAR: 7
		/// <summary>
		/// Get CLEAR data to be sent to NIS server.
		/// </summary>
		/// <returns>CLEAR data in XDR format to be sent to server.</returns>
		public static RPCRequest CreateDataClear()
		{
			// Null adds no arguments to the CLEAR request.
			return null;
		}

		/// <summary>
		/// Call "clear" function - destroys server binding on remote host - the
		/// remote host will automatically attempt to rebind to a ypserv
		/// </summary>
		public void Clear()
		{
			RPCRequest request = new RPCRequest( NISServer.PROG, NISServer.VERS, (int)Procedure.CLEAR );
			request.AddArgument(CreateDataClear());
			RPCResponse response = Execute(request);
			if (response == null)
			{
				throw new ApplicationException("No reply obtained from server.");
			}
			response.ValidateResult();
		}
		#endregion

		#region ALL: 8
		/// <summary>
		/// Get ALL data to be sent to NIS server.
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <param name="map">map name</param>
		/// <returns>data in XDR format to be sent to server.</returns>
		public static XDRPacket CreateDataAll(string domain, string map)
		{
			XDRPacket data = new XDRPacket();
			data.Append(domain);
			data.Append(map);
			return data;
		}

		/// <summary>
		/// Parse the response data in XDR format of ALL call.
		/// </summary>
		/// <param name="response">response data in XDR format</param>
		/// <returns>dictionary of key value pair</returns>
		public static Hashtable ParseResponseAll( XDRPacket response)
		{
			Hashtable result=null;

			// The reply is a chain of records, each followed by a boolean saying whether another
			// comes.
			bool go = response.GetBoolean();
			while (go)
			{
				State state = (State)response.GetInteger();
				// Value precedes key in each record; trailing NUL bytes some servers send are
				// trimmed off.
				string val = response.GetString().TrimEnd('\0');
				string key = response.GetString().TrimEnd('\0');
				go = response.GetBoolean();
				// Records with non-negative, non-TRUE states (such as NOMORE) are skipped quietly,
				// and an empty map returns null rather than an empty table.
				if(state == State.TRUE)
				{
					if(result == null)
					{
						result = new Hashtable();
					}
					// Hashtable.Add throws ArgumentException if the server sends the same key
					// twice.
					result.Add(key, val);
				}
				else if(state<0)
				{
					Log.Verbose("YP_ALL() returned: {0}", state);
					throw new ApplicationException(GetErrorMessage(state));
				}
			}

			// Leftover bytes are read as one more status record so that a trailing error state
			// still raises an exception.
			if (response.Position < response.Length)
			{
				State finalState = (State)response.GetInteger();
				response.GetString();
				response.GetString();
				go = response.GetBoolean();
				if(finalState <0)
				{
					Log.Verbose("YP_ALL() returned: {0}", finalState);
					throw new ApplicationException(GetErrorMessage(finalState));
				}
			}
			return result;
		}

		/// <summary>
		/// Call "all" function - or you want the whole map
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <param name="map">map name</param>
		/// <returns>The whole map</returns>
		public Hashtable All(string domain, string map)
		{
			Hashtable data=null;

			RPCRequest request = new RPCRequest( NISServer.PROG, NISServer.VERS, (int)Procedure.ALL );
			request.AddArgument(CreateDataAll(domain, map));
			RPCResponse response = Execute(request);

			if (response != null)
			{
				response.ValidateResult();
				data = ParseResponseAll(response.Results);
			}
			return data;
		}
		#endregion

		#region MASTER: 9
		/// <summary>
		/// Call "master" - not supported.
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <param name="map">map name</param>
		/// <returns>Always null</returns>
		string Master(string domain, string map)
		{
			// Not sent to the server; always null.
			return null;
		}
		#endregion

		#region ORDER: 10
		/// <summary>
		/// Call "order" - not supported.
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <param name="map">map name</param>
		/// <returns>Return zero</returns>
		int Order(string domain, string map)
		{
			// Not sent to the server; always zero.
			return 0;
		}
		#endregion

		#region MAPLIST: 11
		/// <summary>
		/// Get MAPLIST data to be sent to NIS server.
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <returns>data in XDR format to be sent to server.</returns>
		public static XDRPacket CreateDataMapList(string domain)
		{
			XDRPacket data = new XDRPacket();
			data.Append(domain);
			return data;
		}

		/// <summary>
		/// Parse the response data in XDR format of MAPLIST call.
		/// </summary>
		/// <param name="response">response data in XDR format</param>
		/// <returns>map list</returns>
		public static string[] ParseResponseMapList(XDRPacket response)
		{
			ArrayList maplist= new ArrayList();
			State state = (State)response.GetInteger();

			// The state is checked before the list because it comes first in the reply.
			if(state != State.TRUE)
			{
				throw new ApplicationException("Cannot retrieve map list from server: " + state);
			}

			bool go = response.GetBoolean();

			while(go)
			{
				// Each map name is followed by the boolean telling whether another name comes.
				string mapName = response.GetString();
				go = response.GetBoolean();
				maplist.Add(mapName);
			}
			// An empty map list gives a zero-length array, not null.
			return (string[])maplist.ToArray(Type.GetType("System.String"));
		}

		/// <summary>
		/// Call "mapList" - this call parses the "YP_MAPLIST" structure, which is:
		/// typedef struct yp_maplist *ypmaplist;
		/// 
		/// struct yp_maplist {
		///     char *ypml_name;
		///     struct yp_maplist *ypml_next;
		///
		///     so, we fetch all of the maps, and return an String array with
		///      all of the maps in it
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <returns>map list</returns>
		public string[] MapList(string domain)
		{
			string[] maplist=null;

			RPCRequest request = new RPCRequest( NISServer.PROG, NISServer.VERS, (int)Procedure.MAPLIST );
			request.AddArgument(CreateDataMapList(domain));
			RPCResponse response = Execute(request);

			if(response!=null)
			{
				response.ValidateResult();
				maplist = ParseResponseMapList(response.Results);
			}
			return maplist;
		}
		#endregion

		#endregion

		#region Static
		#region Static Method
		/// <summary>
		/// This get a version of NISServer specified by a server IP address.
		/// </summary>
		/// <param name="host">server IP</param>
		/// <returns>A NISServer instance.</returns>
		public static NISServer GetNISServerByServer( IPAddress host )
		{
			return GetNISServerByServer( host, ProtocolType.Tcp );
		}

		/// <summary>
		/// This get a version of NISServer specified by a server IP address.
		/// </summary>
		/// <param name="host">server IP</param>
		/// <param name="protocol">The protocol.</param>
		/// <returns>A NISServer instance.</returns>
		public static NISServer GetNISServerByServer( IPAddress host, ProtocolType protocol )
		{
			PMAPServer pmap = new PMAPServer( host, protocol );
			// GetPort returns -1 when no reply arrives, and that -1 is passed on as the NIS port.
			int port = pmap.GetPort( NISServer.PROG, NISServer.VERS, protocol );
			// The port mapper connection is closed before the NIS server object is made, so both
			// are not held open at once.
			pmap.Disconnect();

			return new NISServer( host, port, protocol );
		}

		/// <summary>
		/// This get a version of NISServer specified by a server hostname.
		/// </summary>
		/// <param name="hostname">server hostname</param>
		/// <returns>A NISServer instance.</returns>
		public static NISServer GetNISServerByServer(string hostname)
		{
			return GetNISServerByServer(hostname, ProtocolType.Tcp);
		}

		/// <summary>
		/// This get a version of NISServer specified by a server hostname.
		/// </summary>
		/// <param name="hostname">server hostname</param>
		/// <param name="protocol">The protocol.</param>
		/// <returns>An NISServer instance.</returns>
		public static NISServer GetNISServerByServer(string hostname, ProtocolType protocol)
		{
			IPHostEntry ipEntry;
			try
			{
				ipEntry = Dns.GetHostEntry(hostname);
			}
			catch (ArgumentNullException)
			{
				// Caught before ArgumentException for the same reason: ArgumentNullException
				// derives from it.
				throw new ApplicationException("Empty nis server.");
			}
			catch (ArgumentOutOfRangeException)
			{
				// Dns.GetHostEntry throws ArgumentOutOfRangeException for names that are too long;
				// this must be caught before ArgumentException, which it derives from.
				throw new ApplicationException("The size of nis server is too long. It cannot be longer than 126 characters.");
			}
			catch (ArgumentException)
			{
				throw new ApplicationException(String.Format("Invalid nis server: {0}.", hostname));
			}
			catch (SocketException e)
			{
				throw new ApplicationException(String.Format("Unknown nis server {0}.\nReason:{1}", hostname, e.Message));
			}
			if (ipEntry.AddressList.Length == 0)
			{
				throw new ApplicationException(String.Format("Cannot resolve host name: {0}", hostname));

			}
			else
			{
				// Only the first resolved address is tried.
				return GetNISServerByServer(ipEntry.AddressList[0], protocol);
			}
		}

		/// <summary>
		/// This get a version of NISServer specified by a domain name.
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <returns>A NISServer instance.</returns>
		public static NISServer GetNISServerByDomain( string domain )
		{
			return GetNISServerByDomain( domain, ProtocolType.Tcp );
		}

		/// <summary>
		/// This get a version of NISServer specified by a domain name.
		/// </summary>
		/// <param name="domain">domain name</param>
		/// <param name="protocol">The protocol.</param>
		/// <returns>An NISServer instance.</returns>
		public static NISServer GetNISServerByDomain( string domain, ProtocolType protocol )
		{			
			NISServer server=null;
			// Broadcasts over UDP so that any port mapper on the local segment can forward the
			// DOMAIN_NOACK call.
			PMAPServer pmap = new PMAPServer( IPAddress.Broadcast, ProtocolType.Udp );

			XDRPacket callRequest = NISServer.CreateDataDomainNonAck(domain);
			// The indirect call goes through CALLIT; a server only answers when it serves the
			// domain, so any reply counts as a match.
			if (NISServer.ParseResponseDomainNonAck( pmap.CallIt(NISServer.PROG, NISServer.VERS, (int)NISServer.Procedure.DOMAIN_NOACK, callRequest)))
			{
				// The answering host is then looked up by its own address, and TCP is used
				// whatever protocol was passed in.
				server = NISServer.GetNISServerByServer( pmap.Server.Address);
			}
			pmap.Disconnect();
			if(server==null)
			{
				throw new ApplicationException(string.Format("Unknown nis domain {0}.", domain));
			}

			return server;
		}
		#endregion
		#endregion
		#endregion
	}
}
