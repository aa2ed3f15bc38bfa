/*
 * Typed result of the zone admin report, which ZoneAdminReportTargetType.Parse creates through
 * reflection from a QueryRun output.
 */
#region Using directives

using System;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    public class ZoneAdminReportTargetOutput : Output
    {
        #region Constructor

        /// <summary>
        /// Parse finds this constructor by its (factory, QueryRun.Output) parameter types; changing
        /// them makes Parse return null.
        /// </summary>
        protected internal ZoneAdminReportTargetOutput(
            ZoneAdminReportTargetType factory,
            Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(factory, queryOutput)
        { }

        #endregion

        #region Public Properties

        public new ZoneAdminReportTargetType OutputFactory
        {
            get { return (ZoneAdminReportTargetType)base.OutputFactory; }
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Every read generates a new random GUID, so the key never repeats.
        /// </summary>
        protected override string InternalKey
        {
            get { return Guid.NewGuid().ToString(); }
        }

        #endregion
    }
}
