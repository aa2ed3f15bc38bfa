/*
 * Typed result of the monitored command report, which MonitoredCommandReportTargetType.Parse
 * creates through reflection from a QueryRun output.
 */
#region Using directives

using System;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    public class MonitoredCommandReportTargetOutput : Output
    {
        #region Constructor

        /// <summary>
        /// Parse finds this constructor by its (factory, QueryRun.Output) parameter types; if they
        /// change, Parse returns null.
        /// </summary>
        protected internal MonitoredCommandReportTargetOutput(
            MonitoredCommandReportTargetType factory,
            Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(factory, queryOutput)
        { }

        #endregion

        #region Public Properties

        public new MonitoredCommandReportTargetType OutputFactory
        {
            get { return (MonitoredCommandReportTargetType)base.OutputFactory; }
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// A new random GUID is returned on every read, so no two reads give the same key.
        /// </summary>
        protected override string InternalKey
        {
            get { return Guid.NewGuid().ToString(); }
        }

        #endregion
    }
}
