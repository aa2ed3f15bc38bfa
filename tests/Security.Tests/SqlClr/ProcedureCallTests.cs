extern alias audit;
extern alias gateway;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

using Fw = audit::Zalmevik.DirectAudit.Common.SqlClr;
using AuditSP = audit::Zalmevik.DirectAudit.AuditDatabase.StoredProcedures;
using GatewaySP = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

namespace Security.Tests.SqlClr
{
    /// <summary>
    /// Reaches the framework's own steps of StoredProcedure&lt;P,...&gt;.Execute/ExecuteNonQuery
    /// around the call to SQL Server (not on this machine): the command it builds from the Input
    /// struct, and the Output it maps back from the OUTPUT values or the result columns.
    /// </summary>
    public class ClientCall<P, I, O, V> : Fw.StoredProcedure<P, I, O, V>
        where I : struct
        where O : struct
        where V : struct
    {
        public static SqlCommand Command(I input)
        {
            return CreateCommand(new SqlConnection(), input);
        }

        public static O Outputs(params object[] values)
        {
            return CreateVariableOutput(values);
        }

        public static string Columns
        {
            get { return AllColumns; }
        }
    }

    public class GatewayCall<P, I, O, V> : gateway::Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<P, I, O, V>
        where I : struct
        where O : struct
        where V : struct
    {
        public static SqlCommand Command(I input)
        {
            return CreateCommand(new SqlConnection(), input);
        }
    }

    public class ProcedureCallTests
    {
        private static List<string> Describe(SqlCommand command)
        {
            return command.Parameters.Cast<SqlParameter>()
                .Select(p => string.Format("{0} {1} {2} {3}", p.ParameterName, p.Direction, p.SqlDbType, p.Value))
                .ToList();
        }

        /// <summary>
        /// 031 (AuditStoreDatabase) calls
        /// StoredProcedure&lt;DatabaseAccountAdd, ...&gt;.ExecuteNonQuery(connection, new Input(userName, isWindowsAuthentication)).
        /// </summary>
        [Fact]
        public void ClientCallBuildsTheProcedureCommandAndMapsTheOutputBack()
        {
            SqlCommand command = ClientCall<AuditSP.DatabaseAccountAdd, AuditSP.DatabaseAccountAdd.Input, AuditSP.DatabaseAccountAdd.Output, AuditSP.DatabaseAccountAdd.Variables>
                .Command(new AuditSP.DatabaseAccountAdd.Input(@"DOMAIN\collector", true));

            Assert.Equal(CommandType.StoredProcedure, command.CommandType);
            Assert.Equal("DatabaseAccountAdd", command.CommandText);
            Assert.Equal(new[]
            {
                "@clientVersion Input NVarChar 19.216.0.0",
                @"@username Input NVarChar DOMAIN\collector",
                "@isWindowsAuthentication Input Bit True",
                "@count Output Int ",
            }, Describe(command));

            // SQL Server sets @count; ExecuteNonQuery hands the OUTPUT values to the mapping.
            AuditSP.DatabaseAccountAdd.Output output = ClientCall<AuditSP.DatabaseAccountAdd, AuditSP.DatabaseAccountAdd.Input, AuditSP.DatabaseAccountAdd.Output, AuditSP.DatabaseAccountAdd.Variables>
                .Outputs(1);
            Assert.Equal(1, output.Count);
        }

        /// <summary>
        /// The management database's AuditTrailEventDefUpdate: each Input field goes to its own
        /// argument, the event name to @eventName.
        /// </summary>
        [Fact]
        public void GatewayEventDefinitionUpdateMapsEachInputToItsOwnArgument()
        {
            SqlCommand command = GatewayCall<GatewaySP.AuditTrailEventDefUpdate, GatewaySP.AuditTrailEventDefUpdate.Input, GatewaySP.AuditTrailEventDefUpdate.Output, GatewaySP.AuditTrailEventDefUpdate.Variables>
                .Command(new GatewaySP.AuditTrailEventDefUpdate.Input("Zalmevik Suite", "Zalmevik", "5.0", "dzdo", 2, "Ticket read", 1, 1, "<formats/>", "<parameters/>"));

            Assert.Equal(new[]
            {
                "@clientVersion Input NVarChar 19.216.0.0",
                "@productName Input NVarChar Zalmevik Suite",
                "@productVendor Input NVarChar Zalmevik",
                "@productVersion Input NVarChar 5.0",
                "@category Input NVarChar dzdo",
                "@eventID Input Int 2",
                "@eventName Input NVarChar Ticket read",
                "@level Input SmallInt 1",
                "@parameterCount Input SmallInt 1",
                "@eventFormatStrings Input NVarChar <formats/>",
                "@eventParameters Input NVarChar <parameters/>",
                "@status Output SmallInt ",
            }, Describe(command));
        }

        [Fact]
        public void ResultColumnsAreNamedByTheirColumnMapping()
        {
            string columns = ClientCall<AuditSP.UnixSessionList, AuditSP.UnixSessionList.Input, AuditSP.UnixSessionList.Output, AuditSP.UnixSessionList.Variables>.Columns;

            Assert.StartsWith("[Session].[SessionId], [Session].[MachineName], [Session].[MachineAddress]", columns);
        }

        /// <summary>
        /// A procedure whose method takes no clientVersion gets none: DatabaseGuidGet(out Guid).
        /// </summary>
        [Fact]
        public void ProcedureWithoutClientVersionGetsNoClientVersionParameter()
        {
            SqlCommand command = ClientCall<AuditSP.DatabaseGuidGet, AuditSP.DatabaseGuidGet.Input, AuditSP.DatabaseGuidGet.Output, AuditSP.DatabaseGuidGet.Variables>
                .Command(new AuditSP.DatabaseGuidGet.Input());

            Assert.Equal(new[] { "@guid Output UniqueIdentifier " }, Describe(command));
            Assert.Contains("DatabaseGuidGet", Fw.ClientVersionParameter.ExcludedStoredProcedures);
        }

        /// <summary>
        /// An agent that reports no uptime (AgentUpdate with a null UpTimeTicks) sends the value as
        /// a database null, so the call does not fail for a missing parameter.
        /// </summary>
        [Fact]
        public void NullNumberInputIsSentAsDatabaseNull()
        {
            SqlCommand command = ClientCall<AuditSP.AgentUpdate, AuditSP.AgentUpdate.Input, AuditSP.AgentUpdate.Output, AuditSP.AgentUpdate.Variables>
                .Command(new AuditSP.AgentUpdate.Input(new byte[] { 1 }, new byte[] { 2 }, "host1", "10.0.0.1", 60, DateTime.UtcNow, null,
                    audit::Zalmevik.DirectAudit.AuditDatabase.AgentState.Running, "ok", audit::Zalmevik.DirectAudit.AuditDatabase.AgentType.Windows));

            Assert.Equal(DBNull.Value, command.Parameters["@upTimeTicks"].Value);
        }

        /// <summary>
        /// AuditTrailEventAdd splits a parameter's value list on ';'; an escaped delimiter at the
        /// very start stays part of the first value.
        /// </summary>
        [Fact]
        public void EscapedDelimiterAtTheStartOfAValueListIsKept()
        {
            Assert.Equal(new[] { ";x", "y" }, AuditSP.AuditTrailUtils.splitStringValues(@"\;x;y", ';'));
        }

        /// <summary>
        /// A value ending in a backslash is sent with the backslash escaped ("C:\\"); the
        /// delimiter after it still ends the value.
        /// </summary>
        [Fact]
        public void ValueEndingInAnEscapedBackslashIsSplitAtTheNextDelimiter()
        {
            Assert.Equal(new[] { @"C:\", @"D:\" }, AuditSP.AuditTrailUtils.splitStringValues(@"C:\\;D:\\", ';'));
        }

        /// <summary>
        /// A quoted parameter with no closing quote takes the rest of the string; the parameters
        /// before it keep their values and no later slot is filled again.
        /// </summary>
        [Fact]
        public void UnclosedQuoteTakesTheRestOfTheParameterString()
        {
            Assert.Equal(new[] { "x", "y,z", "" }, AuditSP.AuditTrailUtils.splitString("x,'y,z"));
        }

        [Fact]
        public void MaskedInputNeverReachesTheTrace()
        {
            var trace = new List<string>();
            Fw.SqlHelper.Settings.TraceHandler = trace.Add;
            try
            {
                ClientCall<AuditSP.SqlLoginAdd, AuditSP.SqlLoginAdd.Input, AuditSP.SqlLoginAdd.Output, AuditSP.SqlLoginAdd.Variables>
                    .Command(new AuditSP.SqlLoginAdd.Input("collector1", "Secret#1"));
            }
            finally
            {
                Fw.SqlHelper.Settings.TraceHandler = null;
            }

            Assert.Contains("SqlLoginAdd", trace);
            Assert.Contains("@login = collector1", trace);
            Assert.Contains("@password = ****************", trace);
            Assert.DoesNotContain(trace, line => line.Contains("Secret#1"));
        }

        [Fact]
        public void OutputValuesMustMatchTheMappedOutputs()
        {
            Exception e = Assert.ThrowsAny<Exception>(() =>
                ClientCall<AuditSP.DatabaseAccountAdd, AuditSP.DatabaseAccountAdd.Input, AuditSP.DatabaseAccountAdd.Output, AuditSP.DatabaseAccountAdd.Variables>.Outputs(1, 2));
            Assert.Contains("doesn't match with the number of variables mapped", e.Message);
        }

        // Procedures whose Input/Output/Variables break the mapping rules.
        public class Unmapped : Fw.StoredProcedure<Unmapped, Unmapped.Input, Unmapped.Output, Unmapped.Variables>
        {
            [Fw.StoredProcedure]
            public static void StoredProcedure(string clientVersion, int a, out int b) { b = 0; }
            public struct Input { [Fw.InputMapping(0)] public int A; }
            public struct Output { }
            public enum Variables { [Fw.Variable(Fw.Direction.Input)] A, [Fw.Variable(Fw.Direction.Output)] B }
        }

        public class MappedTwice : Fw.StoredProcedure<MappedTwice, MappedTwice.Input, MappedTwice.Output, MappedTwice.Variables>
        {
            [Fw.StoredProcedure]
            public static void StoredProcedure(string clientVersion, int a) { }
            public struct Input { [Fw.InputMapping(0)] public int A; [Fw.InputMapping(0)] public int AlsoA; }
            public struct Output { }
            public enum Variables { [Fw.Variable(Fw.Direction.Input)] A }
        }

        public class OutputAsInput : Fw.StoredProcedure<OutputAsInput, OutputAsInput.Input, OutputAsInput.Output, OutputAsInput.Variables>
        {
            [Fw.StoredProcedure]
            public static void StoredProcedure(string clientVersion, out int b) { b = 0; }
            public struct Input { [Fw.InputMapping(0)] public int B; }
            public struct Output { }
            public enum Variables { [Fw.Variable(Fw.Direction.Output)] B }
        }

        public class MissingClientVersion : Fw.StoredProcedure<MissingClientVersion, MissingClientVersion.Input, MissingClientVersion.Output, MissingClientVersion.Variables>
        {
            [Fw.StoredProcedure]
            public static void StoredProcedure(int a) { }
            public struct Input { [Fw.InputMapping(0)] public int A; }
            public struct Output { }
            public enum Variables { [Fw.Variable(Fw.Direction.Input)] A }
        }

        public static IEnumerable<object[]> BrokenProcedures()
        {
            yield return new object[] { (Action)(() => ClientCall<Unmapped, Unmapped.Input, Unmapped.Output, Unmapped.Variables>.Command(new Unmapped.Input())), "Variable 'B' is not mapped" };
            yield return new object[] { (Action)(() => ClientCall<MappedTwice, MappedTwice.Input, MappedTwice.Output, MappedTwice.Variables>.Command(new MappedTwice.Input())), "Variable 'A' is already mapped by another field" };
            yield return new object[] { (Action)(() => ClientCall<OutputAsInput, OutputAsInput.Input, OutputAsInput.Output, OutputAsInput.Variables>.Command(new OutputAsInput.Input())), "Variable 'B' is mapped to Input struct.  It should be mapped to Output struct" };
            yield return new object[] { (Action)(() => ClientCall<MissingClientVersion, MissingClientVersion.Input, MissingClientVersion.Output, MissingClientVersion.Variables>.Command(new MissingClientVersion.Input())), "'clientVersion' parameter is missing in the stored procedure 'MissingClientVersion'" };
        }

        [Theory]
        [MemberData(nameof(BrokenProcedures))]
        public void BrokenMappingIsRefusedBeforeTheCall(Action buildCommand, string message)
        {
            Exception e = Assert.ThrowsAny<Exception>(buildCommand);
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void BuildingSqlFromATypeNeedsATableOrView()
        {
            Assert.Equal(" [Session] ", Fw.SqlHelper.Build(typeof(audit::Zalmevik.DirectAudit.AuditDatabase.Tables.Session)));
            Exception e = Assert.ThrowsAny<Exception>(() => Fw.SqlHelper.Build(typeof(AuditSP.DatabaseAccountAdd)));
            Assert.Equal("The type should have either TableAttribute or ViewAttribute defined", e.Message);
        }
    }
}
