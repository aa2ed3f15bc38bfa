using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the Desktopinfo table.
	/// </summary>
	[Table("DesktopInfo")]
   [PrimaryConstraint((int)DeskTopInfo.DesktopId)]
   [UniqueConstraint((int)DeskTopInfo.DesktopGuid)]
	public enum DeskTopInfo : int
	{
		/// <summary>
		/// Unique 64bit integer identifier for the desktop.
		/// </summary>
		[Column(SqlDbType.BigInt, false, true)]
		DesktopId = 0,

		/// <summary>
		/// The desktop GUID.
		/// </summary>
      [Column(SqlDbType.UniqueIdentifier, false, false)]
      DesktopGuid,

		/// <summary>
		/// The desktop Name.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxComputerNameLength, false)]
		DesktopName,

		/// <summary>
		/// The role used for this desktop.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxComputerNameLength, true)]
      RoleUsed
	}
}
