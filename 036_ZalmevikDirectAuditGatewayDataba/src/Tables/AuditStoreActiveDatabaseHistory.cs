/*
 * Maps the AuditStoreActiveDatabaseHistory table, one row per store and database Guid with an
 * ActiveTime: Id is the primary key, AuditStoreId references AuditStore.Id, and the pair
 * AuditStoreId and Guid is unique.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using System.Security.Principal;

using Microsoft.Data.Schema.Sql;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.Exceptions;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Columns in the AuditStoreActiveDatabaseHistory table
    /// </summary>
    [Table(nameof(AuditStoreActiveDatabaseHistory))]
    [PrimaryConstraint((int) AuditStoreActiveDatabaseHistory.Id)]
    [UniqueConstraint((int) AuditStoreActiveDatabaseHistory.AuditStoreId, (int) AuditStoreActiveDatabaseHistory.Guid)]
    public enum AuditStoreActiveDatabaseHistory
    {
        [Column(SqlDbType.Int, false, true)]
        Id,
        [Column(SqlDbType.Int, false, false, typeof(AuditStore), (int) AuditStore.Id)]
        AuditStoreId,
        /// <summary>
        /// Because AuditStoreId and Guid together are unique, a Guid appears once per store, so
        /// inserting the same one again for that store fails the constraint rather than adding a
        /// second ActiveTime.
        /// </summary>
        [Column(SqlDbType.UniqueIdentifier, false)]
        Guid,
        [Column(SqlDbType.DateTime, false)]
        ActiveTime
    }
}
