/*
 * Reads one AuditStoreDatabase row by its Id and returns its columns through out parameters. After
 * the client version check, every output gets an empty default. A fixed SELECT then assigns the
 * row's columns to SQL variables and sets @Count from @@ROWCOUNT, and output parameters sized like
 * the Output struct carry the values back. The columns are copied out only when @Count shows a row
 * was found, so a missing Id yields Count 0 and all defaults.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseGetByIdV1 : GatewayStoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>
    {

        [global::Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
					string clientVersion,
					int id,
					out int auditStoreId,
					out System.Guid guid,
					out string server,
					out string database,
					out string name,
					out int type,
					out string additionalConnectionParameters,
					out int count
				) {
            CheckVersion(clientVersion);
       
        
        		// These defaults are what the caller gets for an unknown Id: Count 0, Guid.Empty,
        		// empty strings and 0 for the integers.
        		count = 0;
            auditStoreId = 0;
            guid = Guid.Empty;
            server = string.Empty;
            database = string.Empty;
            name = string.Empty;
            type = 0;
            additionalConnectionParameters = string.Empty;
        

            // The SELECT assigns variables instead of returning rows, so no result set is sent. If
            // no row matches, the variables stay unassigned and @@ROWCOUNT is 0, which the SET
            // captures straight after the SELECT.
            string query = " SELECT    @AuditStoreId  =  [AuditStoreDatabase].[AuditStoreId]  ,   @Guid  =  [AuditStoreDatabase].[Guid]  ,   @Server  =  [AuditStoreDatabase].[Server]  ,   @Database  =  [AuditStoreDatabase].[Database]  ,   @Name  =  [AuditStoreDatabase].[Name]  ,   @Type  =  [AuditStoreDatabase].[Type]  ,   @AdditionalConnectionParameters  =  [AuditStoreDatabase].[AdditionalConnectionParameters]    FROM  [AuditStoreDatabase]  WHERE  [AuditStoreDatabase].[Id]  =  @Id  SET  @Count  =@@ROWCOUNT ";

            using (var command = global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseGetByIdV1.CreateCommand(query))
            {
                // Only @Id is an input. The other eight are output parameters whose types and
                // sizes (255, 255, 64 and 1024 for the strings, 0 for fixed-size types) repeat the
                // OutputMapping attributes, so a size change must be made in both places.
                command.Parameters.AddRange(
					new SqlParameter[] { 
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseGetByIdV1.InputParameter("@Id",  typeof(int), id),
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseGetByIdV1.OutputParameter("@AuditStoreId", SqlDbType.Int,0),
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseGetByIdV1.OutputParameter("@Guid", SqlDbType.UniqueIdentifier,0),
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseGetByIdV1.OutputParameter("@Server", SqlDbType.NVarChar,255),
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseGetByIdV1.OutputParameter("@Database", SqlDbType.NVarChar,255),
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseGetByIdV1.OutputParameter("@Name", SqlDbType.NVarChar,64),
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseGetByIdV1.OutputParameter("@Type", SqlDbType.Int,0),
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseGetByIdV1.OutputParameter("@AdditionalConnectionParameters", SqlDbType.NVarChar,1024),
						global::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseGetByIdV1.OutputParameter("@Count", SqlDbType.Int,0)
	
					});

                SqlContext.Pipe.ExecuteAndSend(command);

                // Count is read first because it decides whether the other outputs hold a row;
                // with Count 0 they are unassigned, and the defaults above are kept.
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                if (count > 0)
                {
                    SqlHelper.GetValue<int>(command, Variables.AuditStoreId, ref auditStoreId);
                    SqlHelper.GetValue<System.Guid>(command, Variables.Guid, ref guid);
                    SqlHelper.GetValue<string>(command, Variables.Server, ref server);
                    SqlHelper.GetValue<string>(command, Variables.Database, ref database);
                    SqlHelper.GetValue<string>(command, Variables.Name, ref name);
                    SqlHelper.GetValue<int>(command, Variables.Type, ref type);
                    SqlHelper.GetValue<string>(command, Variables.AdditionalConnectionParameters, ref additionalConnectionParameters);
                }
            }
        }
        
        /// <summary>
        /// Holds the single lookup key; InputMapping 0 matches Variables.Id = 0.
        /// </summary>
        public struct Input
        {
					[global::Zalmevik.DirectAudit.Common.SqlClr.InputMapping(0)]
					public int Id;

					public Input(
						int id
				) { 
						this.Id = id;
				}
        }

        /// <summary>
        /// OutputMapping indices 1 to 8 follow the Input's 0 and match the Variables order. Their
        /// SqlDbType and sizes agree with the output parameters built in StoredProcedure.
        /// </summary>
        public struct Output
        {
					[global::Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(1, SqlDbType.Int)]
					public int AuditStoreId;

					[global::Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(2, SqlDbType.UniqueIdentifier)]
					public System.Guid Guid;

					[global::Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(3, SqlDbType.NVarChar, 255)]
					public string Server;

					[global::Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(4, SqlDbType.NVarChar, 255)]
					public string Database;

					[global::Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(5, SqlDbType.NVarChar, 64)]
					public string Name;

					[global::Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(6, SqlDbType.Int)]
					public int Type;

					[global::Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(7, SqlDbType.NVarChar, 1024)]
					public string AdditionalConnectionParameters;

					[global::Zalmevik.DirectAudit.Common.SqlClr.OutputMapping(8, SqlDbType.Int)]
					public int Count;

        }
        /// <summary>
        /// Id = 0 starts the implicit numbering, so AuditStoreId through Count take 1 to 8, the
        /// same indices the Output attributes use.
        /// </summary>
        public enum Variables
        {
					[global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)] 
                     Id = 0,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)] 
                     AuditStoreId,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)] 
                     Guid,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)] 
                     Server,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)] 
                     Database,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)] 
                     Name,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)] 
                     Type,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)] 
                     AdditionalConnectionParameters,
           [global::Zalmevik.DirectAudit.Common.SqlClr.Variable(global::Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)] 
                     Count
        }
    }
}
