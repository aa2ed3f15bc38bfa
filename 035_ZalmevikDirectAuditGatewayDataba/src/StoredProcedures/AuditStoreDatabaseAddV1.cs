/*
 * Adds one AuditStoreDatabase row for an audit store and returns the new identity and the row
 * count. The entry point checks the client version, the caller's right to manage the store and the
 * requested type. It then builds an INSERT whose VALUES are the batch's own SQL variables, binds
 * those variables from an Input value and runs the batch through SqlContext.Pipe. Id and Count
 * come back through batch variables, and the installation's last-update mark is touched only when
 * a row went in. Input, Output and Variables share one index space, 0 to 8, tying each argument to
 * its SQL variable.
 */
using System;
using System.Data;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseAddV1 : GatewayStoredProcedure<AuditStoreDatabaseAddV1, AuditStoreDatabaseAddV1.Input, AuditStoreDatabaseAddV1.Output, AuditStoreDatabaseAddV1.Variables>
    {

        [global::Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
					string clientVersion,
					int auditStoreId,
					System.Guid guid,
					string name,
					string server,
					string database,
					string additionalConnectionParameters,
					int type,
					out int id,
					out int count
				) {
            CheckVersion(clientVersion);
            
            // Permission is checked against the store named by auditStoreId, the store the new row
            // will belong to.
            if (!CanManageAuditStore(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseAddV1 stored procedure.");
            }
            // A type of 2 is refused with the AuditstoreAPIVersion1 error state, as its message
            // says such databases cannot be attached.
            if(type == 2) { 
							RaiseError(ErrorState.AuditstoreAPIVersion1,"Cannot attach DirectAudit Version 1 database.");
						}
		        
        		// Both outputs start at 0, so Count 0 tells the caller no row was inserted and Id
        		// then carries no identity.
        		id = 0;
            count = 0;
        

            // Build joins the pieces into one batch: INSERT INTO AuditStoreDatabase with seven
            // columns, VALUES from the seven matching variables in the same order, then SET Count
            // = @@ROWCOUNT and SET Id = SCOPE_IDENTITY(). Count must be captured first, because
            // any later statement, the second SET included, resets @@ROWCOUNT. SCOPE_IDENTITY()
            // gives the identity made by this INSERT in this scope, not one made by a trigger. The
            // column list and variable list must keep the same order, or values land in the wrong
            // columns.
            string query = global::Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseAddV1, AuditStoreDatabaseAddV1.Input, AuditStoreDatabaseAddV1.Output, AuditStoreDatabaseAddV1.Variables>.Build(
					"INSERT INTO",
					typeof(global::Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditStoreDatabase),
					"(", global::Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseAddV1, AuditStoreDatabaseAddV1.Input, AuditStoreDatabaseAddV1.Output, AuditStoreDatabaseAddV1.Variables>.List(
						global::Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditStoreDatabase.AuditStoreId,
						global::Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditStoreDatabase.Guid,
						global::Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditStoreDatabase.Name,
						global::Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditStoreDatabase.Server,
						global::Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditStoreDatabase.Database,
						global::Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditStoreDatabase.AdditionalConnectionParameters,
						global::Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditStoreDatabase.Type), ")",
					"VALUES",
					"(", global::Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseAddV1, AuditStoreDatabaseAddV1.Input, AuditStoreDatabaseAddV1.Output, AuditStoreDatabaseAddV1.Variables>.List(
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseAddV1.Variables.AuditStoreId,
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseAddV1.Variables.Guid,
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseAddV1.Variables.Name,
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseAddV1.Variables.Server,
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseAddV1.Variables.Database,
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseAddV1.Variables.AdditionalConnectionParameters,
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseAddV1.Variables.Type), ")",
					"SET", global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseAddV1.Variables.Count,"=@@ROWCOUNT",
					"SET", global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseAddV1.Variables.Id,"=SCOPE_IDENTITY()"
				);

            using (var command = global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseAddV1.CreateCommand(query))
            {
                // The Input value passes through Parameters and then four nested
                // DefineReferenceTableColumn calls before AddRange. Each call names one string
                // variable with its AuditStoreDatabase column, innermost Name, then Server and
                // Database, with AdditionalConnectionParameters outermost. AuditStoreId, Guid and
                // Type get no such call.
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(
					SqlHelper.DefineReferenceTableColumn(
						SqlHelper.DefineReferenceTableColumn(
							SqlHelper.DefineReferenceTableColumn(
                                global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseAddV1.Parameters(
									new AuditStoreDatabaseAddV1.Input(
										auditStoreId,
										guid,
										name,
										server,
										database,
										additionalConnectionParameters,
										type
									)
								),
							 Variables.Name, AuditStoreDatabase.Name), Variables.Server, AuditStoreDatabase.Server), Variables.Database, AuditStoreDatabase.Database), Variables.AdditionalConnectionParameters, AuditStoreDatabase.AdditionalConnectionParameters));

                // ExecuteAndSend runs the batch and sends any results to the caller; the output
                // variables can be read from the command only after it returns.
                SqlContext.Pipe.ExecuteAndSend(command);

                // Id is read only when Count is above 0; otherwise it keeps its 0 default.
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                if (count > 0)
                {
                    SqlHelper.GetValue<int>(command, Variables.Id, ref id);
                }
            }
            // The last-update mark is set after the command is disposed and only when a row was
            // inserted, so a zero-count call leaves it unchanged.
            if (count > 0) {
                SetInstallationLastUpdate();
            }
        }
        
        /// <summary>
        /// InputMapping indices 0 to 6 follow the procedure's parameter order and the first seven
        /// Variables members.
        /// </summary>
        public struct Input
        {
					[global::Zalmevik.DirectAudit.Common.SqlClr.InputMapping(0)]
					public int AuditStoreId;

					[global::Zalmevik.DirectAudit.Common.SqlClr.InputMapping(1)]
					public System.Guid Guid;

					[global::Zalmevik.DirectAudit.Common.SqlClr.InputMapping(2)]
					public string Name;

					[global::Zalmevik.DirectAudit.Common.SqlClr.InputMapping(3)]
					public string Server;

					[global::Zalmevik.DirectAudit.Common.SqlClr.InputMapping(4)]
					public string Database;

					[global::Zalmevik.DirectAudit.Common.SqlClr.InputMapping(5)]
					public string AdditionalConnectionParameters;

					[global::Zalmevik.DirectAudit.Common.SqlClr.InputMapping(6)]
					public int Type;

					public Input(
						int auditStoreId,
						System.Guid guid,
						string name,
						string server,
						string database,
						string additionalConnectionParameters,
						int type
				) { 
						this.AuditStoreId = auditStoreId;
						this.Guid = guid;
						this.Name = name;
						this.Server = server;
						this.Database = database;
						this.AdditionalConnectionParameters = additionalConnectionParameters;
						this.Type = type;
				}
        }

        /// <summary>
        /// OutputMapping indices 7 and 8 continue after the inputs and match the Variables members
        /// Id and Count.
        /// </summary>
        public struct Output
        {
					[global::Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(7, SqlDbType.Int)]
					public int Id;

					[global::Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(8, SqlDbType.Int)]
					public int Count;

        }
        /// <summary>
        /// AuditStoreId = 0 starts the implicit numbering, so the members take 0 to 8; their order
        /// must stay in step with the mapping indices above.
        /// </summary>
        public enum Variables
        {
					[global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     AuditStoreId = 0,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     Guid,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     Name,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     Server,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     Database,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     AdditionalConnectionParameters,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     Type,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)] 
                     Id,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)] 
                     Count
        }
    }
}
