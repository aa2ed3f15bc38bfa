/*
 * Assembles T-SQL deployment scripts for the reporting database as single strings. Setup scripts
 * start from SQL text embedded as manifest resources in this assembly and fill its
 * composite-format placeholders with caller values. They then append sections that the common
 * SqlScript helpers generate from the executing assembly and a caller-supplied assembly stream.
 * The output contains GO separators, so it suits a tool that splits batches rather than a single
 * command execution. The shorter overloads fix one option and forward to the full ones.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text;

namespace Zalmevik.DirectAudit.ReportingDatabase
{
    public class SqlScripts
    {
        public static string GetSetupServerScript(string database, string dataLocation, string logLocation)
        {
            return GetSetupServerScript(database, dataLocation, logLocation, true);
        }

        public static string GetSetupServerScript(string database, string dataLocation, string logLocation, bool setTrustworthy)
        {
            Assembly asm = Assembly.GetExecutingAssembly();

            StringBuilder sb = new StringBuilder();
            // A missing resource yields a null stream, which makes the StreamReader constructor
            // throw ArgumentNullException.
            using (Stream stream = asm.GetManifestResourceStream("Zalmevik.DirectAudit.ReportingDatabase.Sql.SetupServer.sql"))
            using (StreamReader sr = new StreamReader(stream))
            {
                // The resource text is a composite format string: {0} receives the database name,
                // {1} the data location and {2} the log location. Any literal brace in the SQL
                // must be doubled, or AppendFormat throws FormatException.
                sb.AppendFormat(sr.ReadToEnd(), database, dataLocation, logLocation);
            }

            // When false, the caller gets only the formatted setup text.
            if (setTrustworthy)
            {
                sb.Append(Common.SqlClr.SqlScript.GenerateSetTrustworthyScript(database));
            }
            return sb.ToString();
        }

        public static string GetSetupDatabaseScript(string database, string fullTextLocation, string reportingEngine, Stream assemblyStream)
        {
            return GetSetupDatabaseScript(database, fullTextLocation, reportingEngine, assemblyStream, false);
        }

        public static string GetSetupDatabaseScript(string database, string fullTextLocation, string reportingEngine, Stream assemblyStream, bool skipSchema)
        {
            if (assemblyStream == null)
                throw new ArgumentNullException("assemblyStream");

            Assembly asm = Assembly.GetExecutingAssembly();

            StringBuilder sb = new StringBuilder();
            using (Stream stream = asm.GetManifestResourceStream("Zalmevik.DirectAudit.ReportingDatabase.Sql.SetupDatabase.sql"))
            using (StreamReader sr = new StreamReader(stream))
            {
                // Placeholder {3} receives the name of the current Windows identity of the process
                // building the script, not of whoever later runs it.
                sb.AppendFormat(sr.ReadToEnd(),
                    database,
                    fullTextLocation,
                    reportingEngine,
                    WindowsIdentity.GetCurrent().Name);
            }

            // With skipSchema set, both the generated schema and the owner change are left out,
            // but the view script below is still appended.
            if (!skipSchema)
            {
                sb.Append(Common.SqlClr.SqlScript.GenerateSetupDatabaseScript(asm, assemblyStream, database, Common.SqlClr.InternalDatabaseType.ReportingDatabase));
                // Looks up the login whose SID is 0x01, the built-in sa login, by its current
                // name, so a renamed sa still works, then makes it the database owner. EXECUTE is
                // used because that name is known only at run time. The text has no placeholders,
                // so AppendFormat copies it unchanged.
                sb.AppendFormat(@"

DECLARE @saUser nvarchar(255)
SELECT @saUser = [name] FROM sys.server_principals WHERE [sid]=0x01
EXECUTE('EXEC SP_CHANGEDBOWNER [' + @saUser +']')
GO

");
            }

            using (Stream viewStream = asm.GetManifestResourceStream("Zalmevik.DirectAudit.ReportingDatabase.Sql.SetupViews.sql"))
            using (StreamReader srView = new StreamReader(viewStream))
            {
                // The view script's {0} receives the database name. It is appended last, after any
                // schema and owner change.
                sb.AppendFormat(srView.ReadToEnd(),
                    database);
            }

            return sb.ToString();
        }

        public static string GetUpgradeDatabaseScript(string database, Stream assemblyStream)
        {
            if (assemblyStream == null)
                throw new ArgumentNullException("assemblyStream");

            Assembly asm = Assembly.GetExecutingAssembly();

            StringBuilder sb = new StringBuilder();
            // The GO after USE ends that batch, so the generated upgrade text that follows runs
            // against the named database.
            sb.AppendFormat("USE [{0}] /* Please enter the database name here*/", database).AppendLine();
            sb.AppendLine("GO");
            sb.AppendLine();

            sb.Append(Common.SqlClr.SqlScript.GenerateUpgradeDatabaseScript(asm, assemblyStream, database, false, Common.SqlClr.InternalDatabaseType.ReportingDatabase));

            return sb.ToString();
        }

        public static string GetSetupStoredProcedureScript(string dbName, Stream assemblyStream)
        {
            if (assemblyStream == null)
                throw new ArgumentNullException("assemblyStream");

            Assembly asm = Assembly.GetExecutingAssembly();

            StringBuilder sb = new StringBuilder();
            // Returns only the generated stored procedure section for the named database, with
            // nothing added around it.
            sb.Append(Common.SqlClr.SqlScript.GenerateDatabaseStoredProcedureScript(asm, assemblyStream, dbName, Common.SqlClr.InternalDatabaseType.ReportingDatabase));

            return sb.ToString();
        }

        public static string GetSetupTableScript(string dbName, Stream assemblyStream)
        {
            if (assemblyStream == null)
                throw new ArgumentNullException("assemblyStream");

            Assembly asm = Assembly.GetExecutingAssembly();

            StringBuilder sb = new StringBuilder();
            // Returns only the generated table section, with nothing added around it.
            sb.Append(Common.SqlClr.SqlScript.GenerateDatabaseTableScript(asm, assemblyStream, Common.SqlClr.InternalDatabaseType.ReportingDatabase));

            return sb.ToString();
        }

        public static string GetAssemblySymbolScript(Stream assemblyStream)
        {
            if (assemblyStream == null)
                throw new ArgumentNullException("assemblyStream");

            Assembly asm = Assembly.GetExecutingAssembly();
            // Hands the executing assembly together with the caller's stream to the common
            // generator and returns its text as is.
            return Common.SqlClr.SqlScript.GenerateAssemblySymbolScript(asm, assemblyStream);
        }
    }
}
