/*
 * Creates the database-wide encryption pass phrase once, and only for management database
 * administrators. After the version and permission checks, 32 random bytes are formatted as text
 * and passed as a parameter to a batch. That batch adds the Zalmevik.EncryptPassPhrase extended
 * property only if it is absent.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;


using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class EncryptPassPhraseGenerate : GatewayStoredProcedure<EncryptPassPhraseGenerate, EncryptPassPhraseGenerate.Input, EncryptPassPhraseGenerate.Output, EncryptPassPhraseGenerate.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // Callers without the role are stopped by RaiseUnauthorizedException before any key
            // bytes are produced.
            if (!IsManagementDatabaseAdministrator)
            {
                RaiseUnauthorizedException(
                    $"You have no permission to execute {nameof(EncryptPassPhraseGenerate)} stored procedure.");
            }

            //Generate random password for encrypting data in database.
            var bytesKey = new byte[32];
            var rngCsp = new RNGCryptoServiceProvider();
            rngCsp.GetBytes(bytesKey);
            // BitConverter.ToString writes each byte as two hex digits joined by hyphens, so 32
            // bytes give 64 digits plus 31 hyphens, 95 characters in all.
            var encryptPassPhrase = BitConverter.ToString(bytesKey);

            // This script create an extended property named Zalmevik.EncryptPassPhrase to store the randomly generated password
            var procedureSql = Build(
                "IF NOT EXISTS(SELECT value FROM sys.extended_properties WHERE name =", QuoteCharUnicode("Zalmevik.EncryptPassPhrase"), ")",
                "BEGIN",

                "EXEC sp_addextendedproperty @name=", QuoteCharUnicode("Zalmevik.EncryptPassPhrase"), ", @value= @encryptPassPhrase",

                "END" );

            using (var cmd = CreateCommand(procedureSql))
            {

                cmd.Parameters.Add(new SqlParameter("@encryptPassPhrase", encryptPassPhrase) { Direction = ParameterDirection.Input });
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
        public struct Input { }
        public struct Output { }
        public enum Variables { }
    }
}
