/*
 * Looks up a base audit-trail event by product name, category name and event number. It returns
 * whether the event exists, its declared parameter count, its unique id and a comma-separated list
 * of its parameter type codes. The stored procedure first runs one parameterised SELECT over the
 * context connection that fills output variables, and reads three of them back. It then uses the
 * unique id in a second query whose rows are joined into the type list. The Input and Output
 * structs and the Variables enum describe the same arguments for the shared stored-procedure base
 * class, and AuditTrailEventAdd passes this Input to ExecuteNonQuery and reads this Output back.
 */
using System.Data;
using System.Data.SqlClient;
using System.Text;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditTrailBaseEventGet : AuditDatabaseStoredProcedure<AuditTrailBaseEventGet, AuditTrailBaseEventGet.Input, AuditTrailBaseEventGet.Output, AuditTrailBaseEventGet.Variables>
    {
        /// <summary>
        /// Lookup key; the three fields carry the same values as the procedure's product, category
        /// and eventID arguments.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)] public string Product;
            [InputMapping(1)] public string Category;
            [InputMapping(2)] public int EventID;

            public Input(string product, string category, int eventID)
            {
                Product = product;
                Category = category;
                EventID = eventID;
            }
        }

        /// <summary>
        /// Results of the lookup; Found is the row count, so 0 means no matching event.
        /// </summary>
        public struct Output
        {
            [OutputMapping(3, System.Data.SqlDbType.SmallInt)]
            public short Found;

            [OutputMapping(4, System.Data.SqlDbType.SmallInt)]
            public short ParametersCount;

            [OutputMapping(5, System.Data.SqlDbType.BigInt)]
            public long UniqueEventID;

            [OutputMapping(6, System.Data.SqlDbType.VarChar, 1024)]
            public string ParameterTypes;
        }

        /// <summary>
        /// Names every procedure variable with its direction, the first three as inputs and the
        /// rest as outputs; members such as Found are used to read output values back from the
        /// command.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Product,
            [Variable(Direction.Input)]
            Category,
            [Variable(Direction.Input)]
            EventID,
            [Variable(Direction.Output)]
            Found,
            [Variable(Direction.Output)]
            ParametersCount,
            [Variable(Direction.Output)]
            UniqueEventID,
            [Variable(Direction.Output)]
            ParameterTypes
        }

        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditTrailBaseEventGet")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector")]
        public static void StoredProcedure(string clientVersion, string product, string category, int eventID, out short found, out short parameterCount, out long uniqueEventID, out string parameterTypes)
        {
            CheckVersion(clientVersion);

            // Outputs are preset so a caller sees zero counts, id 0 and an empty type list if no
            // row matches.
            found = 0;
            parameterCount = 0;
            uniqueEventID = 0;
            parameterTypes = "";
            // The SELECT assigns variables instead of returning rows, and @@ROWCOUNT read right
            // after it records how many rows matched; 0 leaves the preset zeros in place and 1 is
            // the normal hit.
            string sql = @" SELECT  @ParametersCount  =  [BaseAuditTrailEvent].[ParameterCount]  ,  @UniqueEventID  =  [BaseAuditTrailEvent].[Id]   FROM    [AuditTrailCategory] ,  [AuditTrailProduct] ,  [BaseAuditTrailEvent]    WHERE   [AuditTrailProduct].[ProductID]  =  [AuditTrailCategory].[ProductID]   AND   [AuditTrailCategory].[UniqueID]  =  [BaseAuditTrailEvent].[CategoryID]   AND   [BaseAuditTrailEvent].[EventID]  =  @EventID   AND   [AuditTrailProduct].[Name]  =  @Product   AND   [AuditTrailCategory].[Category]  =  @Category  ; SET   @Found  =@@ROWCOUNT ";
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();
                using (SqlCommand command = CreateCommand(connection, sql))
                {
                    command.Parameters.AddRange(new SqlParameter[] {
                        InputParameter("@Product", typeof(string),  product),
                        InputParameter("@Category", typeof(string),  category),
                        InputParameter("@EventID", typeof(int),  eventID),
                        OutputParameter("@Found", SqlDbType.SmallInt,  0),
                        OutputParameter("@ParametersCount", SqlDbType.SmallInt,  0),
                        OutputParameter("@UniqueEventID", SqlDbType.BigInt,  0),
                        OutputParameter("@ParameterTypes", SqlDbType.VarChar,  1024)
});

                    // Executing through the pipe runs the batch; the output parameters hold their
                    // values only after this call, so the reads below must follow it.
                    SqlContext.Pipe.ExecuteAndSend(command);
                    // Only Found, ParametersCount and UniqueEventID are read back here;
                    // parameterTypes is filled from the second query instead.
                    SqlHelper.GetValue(command, Variables.Found, ref found);
                    SqlHelper.GetValue(command, Variables.ParametersCount, ref parameterCount);
                    SqlHelper.GetValue(command, Variables.UniqueEventID, ref uniqueEventID);
                }

                // Lists the type of each parameter of the found event, ordered by the Parameter
                // column, so each code's place in the result follows that order; when nothing
                // matched, uniqueEventID is still 0 at this point.
                sql = Build(new object[] { "SELECT", Tables.AuditParameter.ParameterType, " FROM ", typeof(Tables.AuditParameter), " WHERE ", Tables.AuditParameter.AuditEventID, "=", uniqueEventID , " ORDER BY ", Tables.AuditParameter.Parameter });
                using (SqlCommand cmd = CreateCommand(connection, sql))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        StringBuilder strBuilder = new StringBuilder();
                        // Commas go only between codes: types 7, 10 and 15 produce "7,10,15", and
                        // no rows leave the string empty.
                        bool first = true;
                        while (reader.Read())
                        {
                            if (first)
                            {
                                first = false;
                            }
                            else
                            {
                                strBuilder.Append(',');
                            }
                            // GetInt16 reads the column as a 16-bit value, so ParameterType must
                            // be stored as smallint for this read to succeed.
                            int parameterType = reader.GetInt16(0);
                            strBuilder.Append(parameterType.ToString());
                        }

                        parameterTypes = strBuilder.ToString();
                    }
                }
            }
        }
    }
}
