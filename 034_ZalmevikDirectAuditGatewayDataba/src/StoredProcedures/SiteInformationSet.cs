/*
 * Stores the site and forest text in the Zalmevik.SiteAndForest extended property, for callers
 * allowed to manage the site. The batch adds the property on first use and updates it afterwards,
 * so repeated calls overwrite the value rather than fail on a duplicate name. SiteInformationGet
 * reads the same property back.
 */
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class SiteInformationSet : GatewayStoredProcedure<
        SiteInformationSet, SiteInformationSet.Input,
        SiteInformationSet.Output, SiteInformationSet.Variables>
    {
        public struct Input
        {
            [InputMapping((int) Variables.SiteAndForestInformation)]
            public string SiteAndForestInformation;

            public Input(string siteAndForestInformation)
            {
                SiteAndForestInformation = siteAndForestInformation;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SiteAndForestInformation,
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string siteAndForestInformation)
        {
            CheckVersion(clientVersion);
            // The permission check runs before any SQL is built, so refused callers change
            // nothing.
            if (!CanManageSite())
            {
                RaiseUnauthorizedException(
                    $"You have no permission to execute {nameof(SiteInformationSet)} stored procedure.");
            }

            // The IF NOT EXISTS branch is needed because sp_addextendedproperty raises an error
            // when the name already exists, and sp_updateextendedproperty raises one when it does
            // not.
            var procedureSql = Build(
                "IF NOT EXISTS(SELECT value FROM sys.extended_properties WHERE name =", QuoteCharUnicode("Zalmevik.SiteAndForest"), ")",
                "BEGIN",

                "EXEC sp_addextendedproperty @name=", QuoteCharUnicode("Zalmevik.SiteAndForest"), ", @value= @SiteAndForestInformation",

                $"END ELSE BEGIN",

                "EXEC sp_updateextendedproperty @name=", QuoteCharUnicode("Zalmevik.SiteAndForest"), ", @value= @SiteAndForestInformation",

                "END"
            );

            using (var cmd = CreateCommand(procedureSql))
            {
                cmd.Parameters.AddRange(Parameters(new Input(siteAndForestInformation)));
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
        /// <summary>
        /// Empty because the procedure returns nothing to the caller.
        /// </summary>
        public struct Output { }
    }
}
