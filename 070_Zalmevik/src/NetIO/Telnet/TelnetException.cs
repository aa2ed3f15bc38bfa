/*
 * Exception type for Telnet connection and command failures; it passes the message and inner
 * exception to ZalmevikException and has the protected constructor that deserialization of this
 * Serializable type uses.
 */
using Zalmevik.Garratia;
using Zalmevik.Garratia.Properties;
using System.Runtime.Serialization;
using System;

namespace Zalmevik.NetIO.Telnet 
{
	/// <summary>
	/// Message Class for handling Telnet Exceptions
	/// implements System.Exception  
	/// </summary> 
	[Serializable()]
	public class TelnetException : ZalmevikException
	{
		public TelnetException() { }

		public TelnetException(string message) 
			: base(message) { }

		public TelnetException(string message, Exception inner)
			: base(message, inner) { }
		
		protected TelnetException(SerializationInfo info, StreamingContext context) 
			: base(info, context){}
	}
}
