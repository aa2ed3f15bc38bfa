using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the AuditTrailProduct table.
	/// </summary>
	[Table("AuditTrailProduct")]
	[PrimaryConstraint((int)AuditTrailProduct.ProductID)]
	public enum AuditTrailProduct : int
	{
		/// <summary>
		/// Unique Product ID.
		/// </summary>
		[Column(SqlDbType.SmallInt, false, true)]
		ProductID = 0,

		/// <summary>
		/// Product Name.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxProductTokenNameLength)]
		Name,

		/// <summary>
		/// The product vendor.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxProductTokenNameLength, true)]
		Vendor,

		/// <summary>
		/// The version of the product.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxProductTokenNameLength, true)]
		Version,
	}
}
