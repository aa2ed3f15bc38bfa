/*
 * Maps the SystemProperty table, keyed by Name, with a sql_variant Value and an unbounded NVarChar
 * Hugevalue. SystemPropertyItem is a separate enum that has no table attribute. It tags each named
 * setting with a Property attribute carrying a SQL type and, where given, a length. Its member
 * names are NVarChar-sized strings, which fits the 128-character Name column.
 */
using System;

using System.Data;
using System.Data.SqlClient;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	[Table( "SystemProperty" )]
	[PrimaryConstraint( (int) SystemProperty.Name )]
	public enum SystemProperty
	{
		[Column( SqlDbType.NVarChar, 128 )]
		Name,
		/// <summary>
		/// SqlDbType.Variant is sql_variant, so one column can hold values of different base types:
		/// integers, strings, dates, GUIDs or binary.
		/// </summary>
		[Column( SqlDbType.Variant, true )]
		Value,
		/// <summary>
		/// A -1 length is the SqlClient convention for a max-length value, so this can hold text
		/// longer than Value can.
		/// </summary>
		[Column( SqlDbType.NVarChar, -1, true )]
		Hugevalue,
	}

	/// <summary>
	/// Uses Property rather than Column, and no Table or View attribute, so its members describe
	/// typed settings rather than columns of a view.
	/// </summary>
	public enum SystemPropertyItem
	{
		[Property( SqlDbType.UniqueIdentifier )]
		SystemId,
		[Property( SqlDbType.NVarChar, 64 )]
		SystemName,
		[Property( SqlDbType.NVarChar, 64 )]
		SystemVersion,
		[Property( SqlDbType.DateTime )]
		LastUpdateTime,
		[Property( SqlDbType.NVarChar, 128)]
		UserName,
		[Property( SqlDbType.NVarChar, 128 )]
		Password,
		[Property( SqlDbType.Bit )]
		IsWindowsAuthentication,
		[Property( SqlDbType.NVarChar, 128 )]
		DisplayName,
		[Property( SqlDbType.VarBinary, 85 )]
		Administrator,
		[Property( SqlDbType.NVarChar, 255 )]
		ReportingDatabaseServer,
		[Property( SqlDbType.NVarChar, 255 )]
		ReportingDatabaseName,
		[Property( SqlDbType.NVarChar, 255 )]
		ReportingEngine,
		[Property( SqlDbType.Int )]
		AlertProcessingInterval,
		[Property( SqlDbType.Int )]
		AlertProcessingIntervalUnit,
		[Property( SqlDbType.Int )]
		ReportingSyncInterval,
		[Property( SqlDbType.Int )]
		ReportingSyncIntervalUnit,
		[Property( SqlDbType.Int )]
		ReportingSyncSchedule,
		/// <summary>
		/// PopupMessage and PopupImage use the -1 length, unlike the file-path items beside them,
		/// which are capped at 512.
		/// </summary>
		[Property( SqlDbType.NVarChar, -1 )]
		PopupMessage,
		[Property( SqlDbType.NVarChar, 512 )]
		PopupMessageFile,
		[Property( SqlDbType.NVarChar, 512 )]
		PopupImageFile,
		[Property( SqlDbType.NVarChar, -1 )]
		PopupImage,
		[Property( SqlDbType.Bit )]
		PopupEnabled,
		[Property( SqlDbType.Bit )]
		DisableVideoAudit,
		[Property( SqlDbType.Bit )]
		DisableReviewingOwnSession,
		[Property( SqlDbType.Bit )]
		DisableDeletingOwnSession,
		[Property( SqlDbType.NVarChar, 255 )]
		AuditManagementServer
	}
}
