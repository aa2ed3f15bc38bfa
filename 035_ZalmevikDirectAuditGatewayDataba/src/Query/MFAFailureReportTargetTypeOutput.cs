/*
 * Typed result of the MFA failure report, which MFAFailureReportTargetType.Parse builds through
 * reflection from a QueryRun output.
 */
#region Using directives

using System;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    public class MFAFailureReportTargetTypeOutput : Output
    {
        #region Constructor

        /// <summary>
        /// Parse locates this constructor by its (factory, QueryRun.Output) parameter types, so
        /// altering them makes Parse return null.
        /// </summary>
        protected internal MFAFailureReportTargetTypeOutput(
            MFAFailureReportTargetType eventFactory,
            Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(eventFactory, queryOutput)
        { }

        #endregion

        #region Public Properties

        public new MFAFailureReportTargetType OutputFactory
        {
            get { return (MFAFailureReportTargetType)base.OutputFactory; }
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Every read generates a new random GUID, so this key is never stable.
        /// </summary>
        protected override string InternalKey
        {
            get { return Guid.NewGuid().ToString(); }
        }

        #endregion
    }
}
