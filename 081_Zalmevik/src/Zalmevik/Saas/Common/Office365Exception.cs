using System;
using System.Runtime.Serialization;

namespace Zalmevik.Saas.Common
{
    /// <summary>
    /// The exception that is thrown when an Office365 PowerShell error occurs.
    /// </summary>
    [Serializable]
    public class Office365Exception : Exception
    {
        private string m_errorSource;
        private string m_errorId;
        private string m_fullyQualifiedErrorId;
        private void ParsefullyQualifiedErrorId()
        {
            if (false == string.IsNullOrEmpty(m_fullyQualifiedErrorId))
            {
                var parts = m_fullyQualifiedErrorId.Split(',');
                // Splits the id on commas. An id with no comma leaves ErrorSource unset.
                ErrorId = parts[0];
                if (parts.Length > 1)
                    ErrorSource = parts[1];
            }
        }

        public string FullyQualifiedErrorId
        {
            get { return m_fullyQualifiedErrorId; }
            internal set
            {
                m_fullyQualifiedErrorId = value;
            }
        }

        public string ErrorId
        {
            get { return m_errorId; }
            internal set
            {
                m_errorId = value;
            }
        }

        public string ErrorSource
        {
            get { return m_errorSource; }
            internal set
            {
                m_errorSource = value;
            }
        }
        /// <summary>
        /// Initializes a new instance of the Office365Exception class. 
        /// </summary>
        public Office365Exception()
        {
            m_fullyQualifiedErrorId = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the Office365Exception class with information about the exception that is thrown 
        /// when an Office365 PowerShell error occurs. 
        /// </summary>
        public Office365Exception(string fullyQualifiedErrorId, string message)
            : base(message)
        {
            m_fullyQualifiedErrorId = fullyQualifiedErrorId;
            ParsefullyQualifiedErrorId();
        }

        /// <summary>
        /// Initializes a new instance of the Office365Exception class with information about the exception that is thrown 
        /// when an Office365 PowerShell error occurs.
        /// </summary>
        public Office365Exception(string fullyQualifiedErrorId)
        {
            m_fullyQualifiedErrorId = fullyQualifiedErrorId;
            ParsefullyQualifiedErrorId();
        }

        public Office365Exception(string message, Exception innerException)
            : base(message, innerException)
        {
            m_fullyQualifiedErrorId = string.Empty;
            ParsefullyQualifiedErrorId();
        }

        public Office365Exception(string fullyQualifiedErrorId, string message, Exception innerException) : base(message, innerException)
        {
            m_fullyQualifiedErrorId = fullyQualifiedErrorId;
            ParsefullyQualifiedErrorId();
        }
        /// <summary>
        /// Initializes a new instance of the Office365Exception class with information about the exception that is thrown 
        /// when an Office365 PowerShell error occurs. 
        /// </summary>
        protected Office365Exception(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Restores the id saved by GetObjectData, so ErrorId and ErrorSource survive
            // serialization.
            m_fullyQualifiedErrorId = info.GetString("FullyQualifiedErrorId");
            ParsefullyQualifiedErrorId();
        }
    
        /// <summary>
        /// Implements the base Exceptions GetObjectData call for serializing/saving state.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Must use the same key that the serialization constructor reads.
            info.AddValue("FullyQualifiedErrorId", m_fullyQualifiedErrorId);
            base.GetObjectData(info, context);
        }
    }
}
