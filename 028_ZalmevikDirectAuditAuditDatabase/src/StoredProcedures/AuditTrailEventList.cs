/*
 * Lists recorded audit trail events as text in one locale, optionally narrowed to one product and
 * then to one category in it. Each event is joined through its base event to its category, product
 * and locale-specific format string. The format string and the event's parameters go through the
 * database function AuditTrailFormat, and the results are sent back ordered by product, category
 * and time. The query text is assembled from Build fragments, and its parameters are bound from an
 * Input built from the defaulted arguments.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.AuditDatabase;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditTrailEventList : AuditDatabaseStoredProcedure<AuditTrailEventList,AuditTrailEventList.Input,AuditTrailEventList.Output,AuditTrailEventList.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
		Locale,

            [Variable(Direction.Input)]
		Product,

            [Variable(Direction.Input)]
		Category,
        }

        public struct Input
        {
            [InputMapping(0)]
            public int Locale;
            [InputMapping(1)]
            public string Product;
            [InputMapping(2)]
            public string Category;

            public Input(int locale, string product, string category)
            {
                Locale = locale;
                Product = product;
                Category = category;
            }
        }

        /// <summary>
        /// The fields follow the SELECT column order. The last field receives the eighth column,
        /// which is the AuditTrailFormat result and not the raw format string its mapping names.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(AuditTrailProduct),     AuditTrailProduct.Name)] public string ProductName;
            [ColumnMapping(typeof(AuditTrailCategory),  AuditTrailCategory.Category)] public string CategoryName;
            [ColumnMapping(typeof(AuditTrailEvent),      AuditTrailEvent.EventTime)] public DateTime EventTime;
            [ColumnMapping(typeof(AuditTrailEvent),       AuditTrailEvent.Machine)] public string Machine;
            [ColumnMapping(typeof(AuditTrailEvent),      AuditTrailEvent.Username)] public string Username;
            [ColumnMapping(typeof(AuditTrailEvent),       AuditTrailEvent.UserSid)] public byte[] UserSid;
            [ColumnMapping(typeof(AuditTrailEvent),     AuditTrailEvent.SessionID)] public Guid SessionID;
            [ColumnMapping(typeof(AuditEventStrings), AuditEventStrings.FormatString)] public string FormatString;            
        }


        private const int defaultLocale = 1033;


        [SqlProcedure(Name = "AuditTrailEventList")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector")]
        public static void StoredProcedure(string clientVersion, [SqlFacet(IsNullable = true)] int locale, [SqlFacet(IsNullable = true)] string product, [SqlFacet(IsNullable = true)] string category)
        {
            CheckVersion(clientVersion);

            // A locale of zero is treated as not given and replaced with the default before the
            // query is built.
            if (locale == 0)
            {
                locale = defaultLocale;
            }
            
            // A category name is only meaningful inside a product, so a category given without a
            // product is refused.
            if (string.IsNullOrEmpty(product) && !string.IsNullOrEmpty(category))
            {
                RaiseRequireProductSpecificationException();
            }
            
            // Every join is an inner join, so an event with no format string row in the requested
            // locale is left out of the list, not returned with an empty message.
            string sql = Build(
                "SELECT", List(
                    AuditTrailProduct.Name, 
                    AuditTrailCategory.Category, 
                    AuditTrailEvent.EventTime, 
                    AuditTrailEvent.Machine, 
                    AuditTrailEvent.Username,
                    AuditTrailEvent.UserSid, 
                    AuditTrailEvent.SessionID
                ), 
                    ", [dbo].[AuditTrailFormat](", List(AuditEventStrings.FormatString, AuditTrailEvent.Parameters), ") FROM", typeof(AuditTrailEvent), 
                    "JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                    "JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                    "JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                    "JOIN", typeof(AuditEventStrings), "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                "WHERE", AuditEventStrings.LocaleID, "=", Variables.Locale
            );

            // The category filter is added only inside the product branch. With the check above,
            // that means category filters apply only together with a product filter.
            if (!string.IsNullOrEmpty(product))
            {
                sql += Build("AND", AuditTrailProduct.Name,    "=", Variables.Product);

                if (!string.IsNullOrEmpty(category))
                {
                    sql += Build("AND", AuditTrailCategory.Category, "=", Variables.Category);
                }
            }

            // The ORDER BY is appended last, after any AND filters, so the WHERE clause stays
            // whole.
            sql += Build(
                "ORDER BY", AuditTrailProduct.Name, ",", AuditTrailCategory.Category, ",", AuditTrailEvent.EventTime
            );


            using (SqlCommand command = CreateCommand(sql))
            {
                // The Input carries the defaulted locale, so the query never runs with locale
                // zero.
                command.Parameters.AddRange(Parameters(new Input(locale, product, category)));

                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
