/*
 * Defines a serializable exception whose message names the server and which carries one flag;
 * Gc.GetEntry passes true only on the call where the GC lookup first fails, and false on later
 * calls.
 */
using System;
using System.Runtime.Serialization;

namespace Zalmevik.DirectControl.Util.AD
{
    /// <summary>
	/// Exception class indicating no available Global Catalog servers
	/// </summary>
    [Serializable]
	public class NoGcException : ApplicationException
	{
		#region Constructors & destructors
		/// <summary>
		/// Defaults the flag to true.
		/// </summary>
		public NoGcException(string server) : this(server, true)
		{
		}
		public NoGcException(string server, bool firstTime)
			: base("No available GC server for '" + server + "'")
		{
			m_firstTime = firstTime;
		}

		#region Deserialization constructor
		protected NoGcException(
			SerializationInfo info,
			StreamingContext context) : base(info, context)
		{
			// The key must match the one written in GetObjectData, or deserialization throws.
			m_firstTime = (bool)info.GetValue("NoGcException.m_firstTime", typeof(bool));
		}
		override public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("NoGcException.m_firstTime", m_firstTime);
			base.GetObjectData(info, context);
		}
		#endregion
		#endregion

		#region Public properties

		public bool IsFirstException
		{
			get { return m_firstTime; }
		}
		#endregion

		#region Private fields
		bool m_firstTime;
		#endregion
	}
}
