using System;
using System.Runtime.Serialization;

namespace Zalmevik.Cloud.Core.Interfaces.DirectoryServices {
	#region Exceptions

	/// <summary>
	/// These errors are reserved as relates to Directory Services.
	/// </summary>
	public class DirectoryServiceException : Exception {

		public DirectoryServiceException() {
		}

		/// <summary>
		/// A null innerException records no underlying cause.
		/// </summary>
		public DirectoryServiceException(string reason, Exception innerException = null)
			: base(reason, innerException) {
		}

		/// <summary>
		/// Lets deserialization rebuild the exception; the base restores message and inner cause.
		/// </summary>
		protected DirectoryServiceException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

	}

	#endregion

}
