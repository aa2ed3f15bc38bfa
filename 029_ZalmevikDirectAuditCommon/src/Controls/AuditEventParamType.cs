/*
 * Names the kinds of value an audit event parameter can hold.
 */
namespace Zalmevik.DirectAudit.Common.Controls
{
	#region Global Constants
	internal enum AuditEventParamType
	{
		UShort,
		UInt,
		ULong,
		Short ,
		Int,
		Long,
		Double,
		String,
		Byte,
		Char,
		Guid,
		/// <summary>
		/// Pinned to 15, so the values 11 to 14 are left unused.
		/// </summary>
		StringArray = 0xF,
	};
	#endregion
}
