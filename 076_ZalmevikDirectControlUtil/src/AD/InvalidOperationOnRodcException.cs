/*
 * Declares a serializable ApplicationException subtype carrying no state beyond the base message
 * and inner exception, with the standard constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Zalmevik.DirectControl.Util.AD
{
    [Serializable]
        public class InvalidOperationOnRodcException : ApplicationException
        {
            public InvalidOperationOnRodcException()
            { }
            public InvalidOperationOnRodcException(string message)
                : base(message)
            { }
            public InvalidOperationOnRodcException(string message, Exception inner)
                : base(message, inner)
            { }
		#region Deserialization constructor
		/// <summary>
		/// Rebuilds an instance during deserialization; only base exception data is restored
		/// because the class adds no fields.
		/// </summary>
		protected InvalidOperationOnRodcException(
			SerializationInfo info,
			StreamingContext context) : base(info, context) { }
		#endregion
    }
}
