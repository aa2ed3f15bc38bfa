/*
 * Makes the stored scope names of one audit store equal to a serialized list of names. It
 * deserializes the buffer, loads all scope rows through AuditStoreScopeList, and keeps the names
 * belonging to this store. It then removes names absent from the new list with
 * AuditStoreScopeRemove, and afterwards adds the missing ones with AuditStoreScopeAdd. Count is
 * the number of remove and add calls made; for example, stored {A, B} and new {B, C} remove A, add
 * C and give 2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.ReportingDatabase.Tables;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
	public class AuditStoreScopeSet : ReportingStoredProcedure<AuditStoreScopeSet, AuditStoreScopeSet.Input, AuditStoreScopeSet.Output, AuditStoreScopeSet.Variables>
	{
		public struct Input
		{
			[InputMapping(0)]
			public int AuditStoreId;
			[InputMapping(1)]
			public byte[] ScopeBuffer;

			public Input(int auditStoreId, byte[] scopeBuffer)
			{
				AuditStoreId = auditStoreId;
				ScopeBuffer = scopeBuffer;
			}
		}

		public struct Output
		{
			[OutputMapping(2, SqlDbType.Int)]
			public int Count;
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
			AuditStoreId,
			[Variable(Direction.Input)]
			ScopeBuffer,

			[Variable(Direction.Output)]
			Count
		}

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
		public static void StoredProcedure(string clientVersion, int auditStoreId, byte[] scopeBuffer, out int count)
		{
			CheckVersion(clientVersion);

			// count is an out parameter and must be assigned before returning; each change made
			// below adds one.
			count = 0;

			List<string> existingScopes = new List<string>();
			List<string> newScopes = new List<string>();

			// Deserializing scope.
			string[] value = (string[])DeserializeBuffer(scopeBuffer);
			// A null result leaves newScopes empty, so every stored scope of this store is
			// removed.
			if (value != null)
				newScopes.AddRange(value);

			AuditStoreScopeList.Input input = new AuditStoreScopeList.Input();

			// Loading scopes.
			var output = AuditStoreScopeList.Execute("context connection=true", input);

			// Filtering scopes by audit store id.
			foreach (AuditStoreScopeList.Output row in output)
			{
				// Filtering happens here because AuditStoreScopeList returns rows for every audit
				// store.
				if (row.AuditStoreId == auditStoreId)
					existingScopes.Add(row.Name);
			}

			// Deleting old scopes.
			foreach (string scopeName in existingScopes)
			{
				// List.Contains compares strings ordinally and case-sensitively, so names that
				// differ only in case count as different scopes.
				if (!newScopes.Contains(scopeName))
				{
					AuditStoreScopeRemove.Input scopeRemoveInput = new AuditStoreScopeRemove.Input(auditStoreId, scopeName);

					// The context connection runs the nested call inside the caller's own SQL
					// Server session.
					AuditStoreScopeRemove.ExecuteNonQuery("context connection=true", scopeRemoveInput);

					count++;
				}
			}

			// Create new scopes.
			foreach (string scopeName in newScopes)
			{
				if (!existingScopes.Contains(scopeName))
				{
					AuditStoreScopeAdd.Input scopeAddInput = new AuditStoreScopeAdd.Input(auditStoreId, scopeName);

					AuditStoreScopeAdd.ExecuteNonQuery("context connection=true", scopeAddInput);

					count++;
				}
			}
		}
	}
}
