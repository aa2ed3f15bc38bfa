/*
 * Typed result of the privileged activity report, which PrivilegedActivityReportTargetType.Parse
 * builds through reflection from a QueryRun output.
 */
#region Using directives

using System;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    public class PrivilegedActivityReportTargetOutput : Output
    {
        #region Constructor

        /// <summary>
        /// Parse looks this constructor up by its (factory, QueryRun.Output) parameter types, so
        /// changing them makes Parse return null.
        /// </summary>
        protected internal PrivilegedActivityReportTargetOutput(
            PrivilegedActivityReportTargetType factory,
            Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(factory, queryOutput)
        { }

        #endregion

        #region Public Properties

        public new PrivilegedActivityReportTargetType OutputFactory
        {
            get { return (PrivilegedActivityReportTargetType)base.OutputFactory; }
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Each read yields a new random GUID, so the key is never stable.
        /// </summary>
        protected override string InternalKey
        {
            get { return Guid.NewGuid().ToString(); }
        }

        #endregion
    }
}
