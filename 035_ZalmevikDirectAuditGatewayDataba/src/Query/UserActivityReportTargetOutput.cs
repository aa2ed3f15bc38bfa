/*
 * Typed result object that pairs a UserActivityReportTargetType factory with a QueryRun output and
 * exposes that factory under its concrete type.
 */
#region Using directives

using System;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    public class UserActivityReportTargetOutput : Output
    {
        #region Constructor

        /// <summary>
        /// Passes the factory and query output unchanged to the base Output constructor.
        /// </summary>
        protected internal UserActivityReportTargetOutput(
            UserActivityReportTargetType factory,
            Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(factory, queryOutput)
        { }

        #endregion

        #region Public Properties

        public new UserActivityReportTargetType OutputFactory
        {
            get { return (UserActivityReportTargetType)base.OutputFactory; }
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Returns a new random GUID on each read, never a stable key.
        /// </summary>
        protected override string InternalKey
        {
            get { return Guid.NewGuid().ToString(); }
        }

        #endregion
    }
}
