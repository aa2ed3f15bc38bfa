using static Zalmevik.Dravonex.Core.WindowsApi.Interop;

namespace Zalmevik.Dravonex.Core.WindowsApi
{
	/// <summary>
	/// Wrapper to provide a robust resultant object returned from an operation encapsulating both success and failure data.
	/// </summary>
	public class WindowsStatus
	{
		#region Static

		/// <summary>
		/// Gets the result given a provided status.
		/// </summary>
		/// <param name="ntStatus">Status to factor</param>
		/// <returns>The resultant status</returns>
		public static WindowsStatus Create(SafeNativeMethods.NtStatus ntStatus)
		{
			return new WindowsStatus(ntStatus);
		}
		#endregion
		#region Constructors

		protected WindowsStatus(SafeNativeMethods.NtStatus status)
		{
			NTStatus = status;
		}

		/// <summary>
		/// An exception-only result is recorded as UnknownError, so Success is false for it.
		/// </summary>
		protected WindowsStatus(System.Exception e) : this(SafeNativeMethods.NtStatus.UnknownError)
		{
			InnerException = e;
		}

		protected WindowsStatus(SafeNativeMethods.NtStatus NTStatus, System.Exception InnerException)
		{
			this.NTStatus = NTStatus;
			this.InnerException = InnerException;
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Overridden, returns the NT Status
		/// </summary>
		public override string ToString()
		{
			string NetException = NTStatus.ToString();
			if(InnerException != null)
			{
				// Only the exception type is appended, not its message, e.g. "UnknownError:
				// System.IO.IOException".
				NetException += string.Format(": {0}", InnerException.GetType());
			}

			return NetException;
		}

		/// <summary>
		/// Operator equal
		/// </summary>
		/// <param name="x">First object to compare</param>
		/// <param name="y">Second object to compare</param>
		/// <returns>True if two objects are equal</returns>
		public static bool operator==(WindowsStatus x, WindowsStatus y)
		{
			// ReferenceEquals is used so null checks do not recurse back into this operator.
			if(ReferenceEquals(x, y))
				return true;
			
			// If either is null, but not both it cannot be equal, if both are null at this
			// point they're both references to the same thing and will already equal
			if(ReferenceEquals(x, null) || ReferenceEquals(y, null))
				return false;
			
			// Only the status code is compared, so two results with the same status but different
			// inner exceptions are equal.
			return x.NTStatus == y.NTStatus;
		}

		/// <summary>
		/// Operator not equal
		/// </summary>
		/// <param name="x">First object to compare</param>
		/// <param name="y">Second object to compare</param>
		/// <returns>true if two objects are not equal</returns>
		public static bool operator!=(WindowsStatus x, WindowsStatus y)
		{
			return !(x == y);
		}

		/// <summary>
		/// Returns the hash code
		/// </summary>
		/// <returns>Hash code</returns>
		public override int GetHashCode()
		{
			// Hashes only the status code to stay consistent with the equality operator, which
			// ignores InnerException.
			return NTStatus.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified object equals this
		/// </summary>
		/// <param name="obj">Object to compare with</param>
		/// <returns>True if the object is equal to this, false otherwise</returns>
		public override bool Equals(object obj)
		{
			// A non-WindowsStatus argument becomes null here, and since this is never null the
			// comparison then returns false.
			return this == obj as WindowsStatus;
		}
		#endregion

		#region Members
		public SafeNativeMethods.NtStatus NTStatus { get; private set; }
		public System.Exception InnerException { get; private set; }

		/// <summary>
		/// This helper method is to make it simple and convenient to check whether or not an operation succeeded.
		/// Taking it into account some operations output a STATUS rather than an HResult this makes it easy to stay
		/// consistent as this is a bool which represents success using 0, HResults are handled via a derived 
		/// <see cref="HResultStatus"/>
		/// </summary>
		public virtual bool Success => NTStatus == SafeNativeMethods.NtStatus.Success;
		#endregion
	}
}
