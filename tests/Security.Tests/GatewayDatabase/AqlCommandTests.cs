extern alias gateway;

using System;
using System.Linq;
using Xunit;

using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using QueryRun = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun;
using Session = gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables.Session;

namespace Security.Tests.GatewayDatabase
{
    /// <summary>
    /// The AQL query rules of the management database: an audit role or query statement parsed by
    /// AqlCommand into target types and the WHERE clause QueryRun sends to each audit store.
    /// </summary>
    public class AqlCommandTests
    {
        [Fact]
        public void ValuesOfOneFieldAreOredFieldsAreAndedAndNotNegates()
        {
            AqlCommand command = AqlCommand.Parse("type= wingui; user = \"alice\", \"bob\"; not(machine = \"m1\")");

            TargetType type = command.TargetTypes.Single();
            Assert.Equal("wingui", type.Keyword);
            Assert.Equal(
                "(( [Session].[UserName]  =  N'alice' ) OR ( [Session].[UserName]  =  N'bob' )) AND (NOT ( [Session].[MachineName]  =  N'm1' ))",
                type.Filter.GetWhereClause());
            // The statement is written back the way it was read.
            Assert.Equal("aql1.0 type= wingui; user = \"alice\" , \"bob\"; not(machine = \"m1\")", command.ToString());
        }

        [Theory]
        [InlineData("foo bar", " AND ")]
        [InlineData("foo OR bar", " OR ")]
        public void QuickQueryWordsAreAllRequiredUnlessJoinedByOr(string aql, string join)
        {
            AqlCommand command = AqlCommand.Parse(aql);

            Assert.True(command.IsQuickWord);
            // No type named: every registered target type is searched.
            Assert.Equal(new[] { "shellui", "wingui" }, command.TargetTypes.Select(t => t.Keyword).OrderBy(k => k).ToArray());
            string where = command.TargetTypes.First(t => t.Keyword == "wingui").Filter.GetWhereClause();
            Assert.Contains("( [Session].[MachineName]  LIKE  N'%foo%' ))" + join + "((", where);
        }

        [Fact]
        public void CriterionOnAnUnknownFieldIsRejected()
        {
            Assert.Throws<AqlBadFormatException>(() => AqlCommand.Parse("type= wingui; nosuchfield = \"x\""));
        }

        [Theory]
        [InlineData("type= shellui; type= wingui; filename = \"a\"")]
        [InlineData("type= wingui; type= shellui; filename = \"a\"")]
        public void AnEventCriterionOnAFieldOfOneTypeOnlyIsAcceptedInEitherTypeOrder(string aql)
        {
            // filename is a Unix session field: wingui rejects it, shellui accepts it.
            AqlCommand command = AqlCommand.Parse(aql, true);

            Assert.Equal(new[] { "shellui", "wingui" }, command.TargetTypes.Select(t => t.Keyword).OrderBy(k => k).ToArray());
        }

        [Theory]
        [InlineData("wingui")]
        [InlineData("shellui")]
        public void ASessionWithoutAnAccountShowsItsUserAsTheAccount(string keyword)
        {
            TargetType type = AqlCommand.Parse("type= " + keyword).TargetTypes.Single();
            // A session row as QueryRun reads it: the NULL account column is left out.
            QueryRun.Output row = (QueryRun.Output)Activator.CreateInstance(typeof(QueryRun.Output), true);
            row.SetValue(Session.UserName, "alice");

            Output session = type.Parse(row);

            Assert.Equal("alice", session[TargetType.User]);
            Assert.Equal("alice", session[TargetType.Account]);
        }

        [Fact]
        public void ATimeSpanOverlappingTheEndOfAnotherWidensIt()
        {
            DateTime day = new DateTime(2024, 3, 5);
            DateTimePredicate.DateTimeRange range = DateTimePredicate.DateTimeRange.Empty
                .Or(day.AddHours(10), day.AddHours(12)).Or(day.AddHours(11), day.AddHours(13));

            DateTimePredicate span = range.ToPredicate(null).Single();
            Assert.Equal(day.AddHours(10), span.FirstTime);
            Assert.Equal(day.AddHours(13), span.SecondTime);
        }

        [Fact]
        public void EnumerationPropertiesWithoutKeysCompareEqual()
        {
            Assert.True(new Property("state", PropertyType.Enumeration).Equals(new Property("state", PropertyType.Enumeration)));
        }
    }
}
