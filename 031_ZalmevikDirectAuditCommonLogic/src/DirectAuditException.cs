using System;
using System.Runtime.Serialization;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Logic
{
	// ------------------------------------------------------------------
	/// <summary>
	/// Exception specific to this assembly.
	/// </summary>
	// ------------------------------------------------------------------
	[Serializable]
	public class DirectAuditException : ZalmevikException
	{
		// ---------------------------------------------------
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public DirectAuditException()
			: base()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Error message.</param>
		public DirectAuditException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Error message.</param>
		/// <param name="inner">Inner Exception.</param>
		public DirectAuditException(string message, Exception inner)
			: base(message, inner)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		protected DirectAuditException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion
		// ---------------------------------------------------
	}

	/// <summary>
	/// Exception class for Impersonation 
	/// </summary>
	[Serializable]
	public class ImpersonateException : DirectAuditException
	{
		// ---------------------------------------------------
		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public ImpersonateException()
			: base()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Error message.</param>
		public ImpersonateException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Error message.</param>
		/// <param name="inner">Inner Exception.</param>
		public ImpersonateException(string message, Exception inner)
			: base(message, inner)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		protected ImpersonateException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion
		// ---------------------------------------------------
	}

    // ------------------------------------------------------------------
    /// <summary>
    /// Exception for when the Zalmevik Audit and Monitor database has mismatched schema.
    /// </summary>
    // ------------------------------------------------------------------
    [Serializable]
    public class DatabaseSchemaException : DirectAuditException
    {
        // ---------------------------------------------------
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public DatabaseSchemaException()
            : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Error message.</param>
        public DatabaseSchemaException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Error message.</param>
        /// <param name="inner">Inner Exception.</param>
        public DatabaseSchemaException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        protected DatabaseSchemaException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
        // ---------------------------------------------------
    }

	/// <summary>
    /// Exception class when Audit and Monitor server is incompatible
	/// </summary>
	[Serializable]
    public class IncompatibleServerException : DirectAuditException
	{
		// ---------------------------------------------------
		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
        public IncompatibleServerException()
			: base()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Error message.</param>
        public IncompatibleServerException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Error message.</param>
		/// <param name="inner">Inner Exception.</param>
        public IncompatibleServerException(string message, Exception inner)
			: base(message, inner)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        protected IncompatibleServerException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion
		// ---------------------------------------------------
    }

    /// <summary>
    /// Exception class thrown when creation of database fails
    /// </summary>
    [Serializable]
    public class DatabaseCreationException : DirectAuditException
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public DatabaseCreationException()
            : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Error message.</param>
        public DatabaseCreationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Error message.</param>
        /// <param name="inner">Inner Exception.</param>
        public DatabaseCreationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        protected DatabaseCreationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
