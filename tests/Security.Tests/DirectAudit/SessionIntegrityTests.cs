using System;
using Xunit;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;

namespace Security.Tests.DirectAudit
{
    /// <summary>
    /// The status the audit store's SessionDataIntegrityStatusGet returns for a session
    /// (5 = a missing thumbprint) becomes the message the consoles show.
    /// </summary>
    public class SessionIntegrityTests
    {
        [Fact]
        public void MissingThumbprintNamesSourceAndDatabase_EmptySourceBecomesNA()
        {
            string message = SessionHelper.GetSessionDataIntegrityCheckErrorMessage(5, "", "AuditStore1");
            Assert.Contains("missing thumbprint: <N/A>, AuditStore1", message);
        }

        [Theory]
        [InlineData(-1)]
        [InlineData(0)]
        public void PassedOrUnknownCheckHasNoMessage(int status)
        {
            Assert.Null(SessionHelper.GetSessionDataIntegrityCheckErrorMessage(status, "src", "db"));
        }

        [Fact]
        public void StatusOutsideTheProcedureRangeThrows()
        {
            Assert.Throws<InvalidOperationException>(() => SessionHelper.GetSessionDataIntegrityCheckErrorMessage(8, "src", "db"));
        }
    }
}
