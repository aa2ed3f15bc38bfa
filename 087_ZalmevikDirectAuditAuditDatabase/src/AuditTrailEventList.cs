/*
 * Sends audit-trail events to the caller as a result set. Each row carries product, category,
 * event time, machine, user, SID, session and a text built by the database function
 * [dbo].[AuditTrailFormat] from the locale's format string and the stored parameters. The
 * procedure defaults the locale and checks that a category filter comes with a product. It then
 * builds the SELECT from table column descriptors with optional product and category conditions,
 * and binds the values through the Input struct, whose fields match the Variables enum.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditTrailEventList : AuditDatabaseStoredProcedure<AuditTrailEventList, AuditTrailEventList.Input, AuditTrailEventList.Output, AuditTrailEventList.Variables>
    {
        /// <summary>
        /// Used whenever the caller passes locale 0.
        /// </summary>
        private const int defaultLocale = 1033;

        public struct Input
        {
            [InputMapping(0)] public int Locale;
            [InputMapping(1)] public string Product;
            [InputMapping(2)] public string Category;

            public Input(
                int locale,
                string product,
                string category)
            {
                this.Locale = locale;
                this.Product = product;
                this.Category = category;
            }
        }

        /// <summary>
        /// Describes each row by source table and column; the last column of the query is the
        /// AuditTrailFormat result built from FormatString and the event's Parameters.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(AuditTrailProduct), 1)] public string ProductName;
            [ColumnMapping(typeof(AuditTrailCategory), 3)] public string CategoryName;
            [ColumnMapping(typeof(AuditTrailEvent), 1)] public DateTime EventTime;
            [ColumnMapping(typeof(AuditTrailEvent), 2)] public string Machine;
            [ColumnMapping(typeof(AuditTrailEvent), 3)] public string Username;
            [ColumnMapping(typeof(AuditTrailEvent), 4)] public byte[] UserSid;
            [ColumnMapping(typeof(AuditTrailEvent), 5)] public Guid SessionID;
            [ColumnMapping(typeof(AuditEventStrings), 2)] public string FormatString;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Locale,
            [Variable(Direction.Input)]
            Product,
            [Variable(Direction.Input)]
            Category,
        }

        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditTrailEventList")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector")]
        public static void StoredProcedure(
            string clientVersion,
            [SqlFacet(IsNullable = true)] int locale,
            [SqlFacet(IsNullable = true)] string product,
            [SqlFacet(IsNullable = true)] string category)
        {
            CheckVersion(clientVersion);

            // A locale of 0 falls back to defaultLocale, so every query filters on some locale.
            if (locale == 0)
            {
                locale = defaultLocale;
            }

            // A category is only meaningful within a product, so a category given without a
            // product is reported through RaiseRequireProductSpecificationException; the category
            // condition below is also added only under a product.
            if (String.IsNullOrEmpty(product) && (!String.IsNullOrEmpty(category)))
            {
                RaiseRequireProductSpecificationException();
            }

            // Events are joined to their base definition, category, product and localised strings;
            // because these are inner joins, an event with no string row for the chosen locale is
            // left out.
            string sql = Build(
                "SELECT",
                List(AuditTrailProduct.Name, AuditTrailCategory.Category, AuditTrailEvent.EventTime, AuditTrailEvent.Machine, AuditTrailEvent.Username, AuditTrailEvent.UserSid, AuditTrailEvent.SessionID),
                ", [dbo].[AuditTrailFormat](",
                List(AuditEventStrings.FormatString, AuditTrailEvent.Parameters),
                ") FROM", typeof(AuditTrailEvent),
                "JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                "JOIN", typeof(AuditEventStrings), "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                "WHERE", AuditEventStrings.LocaleID, "=", Variables.Locale);

            // Filters are appended only for non-empty values. Product "X" with no category adds
            // just the product condition, and with neither given, all products are listed.
            if (!String.IsNullOrEmpty(product))
            {
                sql += Build("AND", AuditTrailProduct.Name, "=", Variables.Product);
                if (!String.IsNullOrEmpty(category))
                {
                    sql += Build("AND", AuditTrailCategory.Category, "=", Variables.Category);
                }
            }

            // Rows come grouped by product, then by category, with the oldest event first.
            sql += Build("ORDER BY", AuditTrailProduct.Name, ",", AuditTrailCategory.Category, ",", AuditTrailEvent.EventTime);

            using (SqlCommand command = CreateCommand(sql))
            {
                // All three values are bound whether or not the product and category conditions
                // were appended.
                command.Parameters.AddRange(Parameters(new Input(locale, product, category)));
                // Runs the query and streams its rows straight to the client through the SQL CLR
                // pipe.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
