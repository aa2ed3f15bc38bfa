/*
 * Exception subclass with no state of its own; each constructor forwards to the matching Exception
 * constructor.
 */
using System;

namespace Zalmevik.Dravonex.Rpc
{
	[Serializable]
	public class RpcClientCredentialValidationException : Exception
	{
		public RpcClientCredentialValidationException() {}
		public RpcClientCredentialValidationException(string message)
		    : base(message) { }
		public RpcClientCredentialValidationException(string message, Exception innerException)
		    : base(message, innerException) { }

		/// <summary>
		/// Needed with the Serializable attribute so formatter-based deserialization can rebuild
		/// the exception; the base class restores all of its state.
		/// </summary>
		protected RpcClientCredentialValidationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		    : base(info, context) { }
	}
}
