/*
 * Looks up one base audit event by product name, category name and event ID, and returns whether
 * it exists, how many parameters it takes, its row Id and a comma-separated list of its parameter
 * type codes. A first batch on the context connection joins AuditTrailProduct, AuditTrailCategory
 * and BaseAuditTrailEvent into T-SQL output variables. A second query reads the event's
 * AuditParameter rows in Parameter order. The Variables enum and the Input and Output structs map
 * the same values onto ordinals, so AuditTrailEventAdd can call this lookup through the generic
 * StoredProcedure path and read the result as fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditTrailBaseEventGet : AuditDatabaseStoredProcedure<AuditTrailBaseEventGet, AuditTrailBaseEventGet.Input, AuditTrailBaseEventGet.Output, AuditTrailBaseEventGet.Variables>
    {
        [SqlProcedure(Name = "AuditTrailBaseEventGet")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector")]
        public static void StoredProcedure(string clientVersion, string product, string category, int eventID, out short found, out short parameterCount, out long uniqueEventID, out string parameterTypes)
        {
            CheckVersion(clientVersion);

            // These zeros stand when nothing matches, because the output parameters below also
            // start at 0 and the SELECT assigns no variable when it returns no rows.
            found = 0;
            parameterCount = 0;
            uniqueEventID = 0;

            //See if the base event exists, and get needed information
            string sqlString =
                " SELECT " +
                " @ParametersCount " + " = " + "[BaseAuditTrailEvent]" + "." + "[ParameterCount]" + " ," +
                " @UniqueEventID " + " = " + "[BaseAuditTrailEvent]" + "." + "[Id]" +
                " FROM " +
                "[AuditTrailCategory]" + " ," +
                "[AuditTrailProduct]" + " ," +
                "[BaseAuditTrailEvent]" +
                " WHERE " +
                "[AuditTrailProduct]" + "." + "[ProductID]" + " " + " = " + " " + "[AuditTrailCategory]" + "." + "[ProductID]" + " " + " " +
                " AND " +
                "[AuditTrailCategory]" + "." + "[UniqueID]" + " " + " = " + " " + "[BaseAuditTrailEvent]" + "." + "[CategoryID]" + " " + " " +
                " AND " +
                "[BaseAuditTrailEvent]" + "." + "[EventID]" + " " + " = " + " " + "@EventID" + " " + " " +
                " AND " +
                "[AuditTrailProduct]" + "." + "[Name]" + " " + " = " + " " + "@Product" + " " + " " +
                " AND " +
                "[AuditTrailCategory]" + "." + "[Category]" + " " + " = " + " " + "@Category" + " " + " " +
                " ; " +
                " SET " + "  " + "@Found" + " = " + "@@ROWCOUNT" +
                " ";
            // @@ROWCOUNT is read right after the SELECT, so @Found holds the number of matching
            // rows; with two matches Found is 2, and the variables keep the values from the last
            // row assigned.
            using (SqlConnection conn = new SqlConnection("context connection=true"))
            {
                conn.Open();

                using (SqlCommand cmd = CreateCommand(conn, sqlString))
                {

                    cmd.Parameters.AddRange(new[]
                    {
                        InputParameter("@Product", typeof(string), product),
                        InputParameter("@Category", typeof(string), category),
                        InputParameter("@EventID", typeof(int), eventID),
                        OutputParameter("@Found", SqlDbType.SmallInt, 0),
                        OutputParameter("@ParametersCount", SqlDbType.SmallInt, 0),
                        OutputParameter("@UniqueEventID", SqlDbType.BigInt, 0),
                        OutputParameter("@ParameterTypes", SqlDbType.VarChar, 1024)
                    });

                    // ExecuteAndSend runs the batch and forwards any messages to the calling
                    // client. The output parameter values can only be read after this call.
                    SqlContext.Pipe.ExecuteAndSend(cmd);

                    SqlHelper.GetValue(cmd, Variables.Found, ref found);
                    SqlHelper.GetValue(cmd, Variables.ParametersCount, ref parameterCount);
                    SqlHelper.GetValue(cmd, Variables.UniqueEventID, ref uniqueEventID);
                }

                // uniqueEventID is written into the text as a plain number. When no base event
                // matched it is still 0, and the query runs against AuditEventID 0.
                sqlString = string.Format(
                    " SELECT " +
                    "[AuditParameter]" + "." + "[ParameterType]" +
                    " FROM " +
                    " [AuditParameter]" +
                    " WHERE " +
                    "[AuditParameter]" + "." + "[AuditEventID]" + " " + " = " + " " + "{0}" + " " + " " +
                    " ORDER BY " +
                    "[AuditParameter]" + "." + "[Parameter]" +
                    " ", uniqueEventID);

                using (SqlCommand cmd = CreateCommand(conn, sqlString))
                {
                    // Ordering by Parameter keeps each code at its parameter's position; rows
                    // typed 3, 1, 3 give "3,1,3", and no rows give an empty string.
                    using (var dataReader = cmd.ExecuteReader())
                    {
                        StringBuilder concat = new StringBuilder();
                        var firstResult = true;
                        while (dataReader.Read())
                        {
                            if (firstResult)
                                firstResult = false;
                            else
                                concat.Append(',');
                            // GetInt16 expects a smallint column and throws if the stored type
                            // differs.
                            var type = dataReader.GetInt16(0);
                            concat.Append(type.ToString());
                        }
                        parameterTypes = concat.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// The ordinal of each member is the index that the InputMapping and OutputMapping
        /// attributes below cast to int, tying each struct field to a procedure parameter and its
        /// direction.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)] Product,
            [Variable(Direction.Input)] Category,
            [Variable(Direction.Input)] EventID,
            [Variable(Direction.Output)] Found,
            [Variable(Direction.Output)] ParametersCount,
            [Variable(Direction.Output)] UniqueEventID,
            [Variable(Direction.Output)] ParameterTypes
        };

        /// <summary>
        /// Arguments for calling this lookup through the generic StoredProcedure machinery, as
        /// AuditTrailEventAdd does; clientVersion is not part of it.
        /// </summary>
        public struct Input
        {
            [InputMapping((int) Variables.Product)]
            public string Product;

            [InputMapping((int) Variables.Category)]
            public string Category;

            [InputMapping((int) Variables.EventID)]
            public int EventID;

            public Input(string product, string category, int eventID)
            {
                Product = product;
                Category = category;
                EventID = eventID;
            }
        }

        /// <summary>
        /// AuditTrailEventAdd treats Found 0 as an undefined event, compares ParametersCount with
        /// the supplied values, uses UniqueEventID as the new event's Id and splits ParameterTypes
        /// on commas.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int) Variables.Found, SqlDbType.SmallInt)]
            public Int16 Found;

            [OutputMapping((int) Variables.ParametersCount, SqlDbType.SmallInt)]
            public Int16 ParametersCount;

            [OutputMapping((int) Variables.UniqueEventID, SqlDbType.BigInt)]
            public Int64 UniqueEventID;

            [OutputMapping((int) Variables.ParameterTypes, SqlDbType.VarChar, 1024)]
            public string ParameterTypes;
        }
    }
}
