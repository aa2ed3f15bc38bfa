using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the AuditTrailCategory table.
	/// </summary>
	[Table("AuditTrailCategory")]
	[UniqueConstraint((int)AuditTrailCategory.ProductID, (int)AuditTrailCategory.CategoryID)]
	[PrimaryConstraint((int)AuditTrailCategory.UniqueID)]
	public enum AuditTrailCategory : int
	{
		/// <summary>
		/// Referenced 32bit integer object id from the sysobjects table corresponding to the
		/// category table for this category.
		/// </summary>
		[Column(SqlDbType.Int, false, true)]
		UniqueID = 0,

		/// <summary>
		/// References the product identifier for the product that this category belongs to.
		/// </summary>
		[Column(SqlDbType.SmallInt, false, false, typeof(AuditTrailProduct), (int)AuditTrailProduct.ProductID)]
		ProductID,

		/// <summary>
		/// The value used as the lookup for this table for an individual category.
		/// </summary>
		[Column(SqlDbType.SmallInt)]
		CategoryID,

		/// <summary>
		/// The token name of this category as it is used in code.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxProductTokenNameLength)]
		Category,
	}
}
