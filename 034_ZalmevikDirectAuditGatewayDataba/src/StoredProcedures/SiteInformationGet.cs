/*
 * Reads the site and forest text stored in the Zalmevik.SiteAndForest extended property. A single
 * batch selects the value into SiteAndForest and records @@ROWCOUNT in Count. The value is copied
 * out only when exactly one row was found; otherwise the caller receives an empty string and a
 * count of 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Principal;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class SiteInformationGet : GatewayStoredProcedure<SiteInformationGet, SiteInformationGet.Input, SiteInformationGet.Output, SiteInformationGet.Variables>
    {
        public struct Output
        {
            [OutputMapping((int)Variables.SiteAndForest, SqlDbType.NVarChar, 255)]
            public string SiteAndForest;

            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            SiteAndForest,

            [Variable(Direction.Output)]
            Count

        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out string siteAndForest, out int count)
        {
            CheckVersion(clientVersion);

            // Defaults are set first so the out values hold empty results if the property is
            // missing or the query fails.
            siteAndForest = string.Empty;
            count = 0;

            var procedureSql = Build(
                $"SELECT",
                Variables.SiteAndForest,
                "= CONVERT(NVARCHAR(255), value) FROM sys.extended_properties WHERE name =", QuoteCharUnicode("Zalmevik.SiteAndForest"),
                $"SET", Variables.Count, "=@@ROWCOUNT"
            );

            try
            {
                using (var cmd = CreateCommand(procedureSql))
                {
                    cmd.Parameters.AddRange(Parameters(new Input()));
                    SqlContext.Pipe.ExecuteAndSend(cmd);

                    SqlHelper.GetValue(cmd, Variables.Count, ref count);

                    // Any count other than 1 leaves siteAndForest as the empty string.
                    if (count == 1)
                    {
                        SqlHelper.GetValue(cmd, Variables.SiteAndForest, ref siteAndForest);
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // SQL errors are passed to RaiseError rather than leaving the method as a raw
                // SqlException.
                RaiseError(sqlEx);
            }
        }
        public struct Input { }
    }
}
