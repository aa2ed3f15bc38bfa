/*
 * Typed result of the command detail report, which CommandDetailReportTargetType.Parse builds
 * through reflection from a QueryRun output.
 */
#region Using directives

using System;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    public class CommandDetailReportTargetOutput : Output
    {
        #region Constructor

        /// <summary>
        /// Parse finds this constructor by its (factory, QueryRun.Output) parameter types, so
        /// changing them makes Parse return null.
        /// </summary>
        protected internal CommandDetailReportTargetOutput(
            CommandDetailReportTargetType factory,
            Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(factory, queryOutput)
        { }

        #endregion

        #region Public Properties

        public new CommandDetailReportTargetType OutputFactory
        {
            get { return (CommandDetailReportTargetType)base.OutputFactory; }
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Each read returns a new random GUID, so the key is never stable across reads.
        /// </summary>
        protected override string InternalKey
        {
            get { return Guid.NewGuid().ToString(); }
        }

        #endregion
    }
}
