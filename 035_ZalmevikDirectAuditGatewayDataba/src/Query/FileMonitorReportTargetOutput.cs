/*
 * Typed result of the file monitor report, which FileMonitorReportTargetType.Parse creates through
 * reflection from a QueryRun output.
 */
#region Using directives

using System;

using Zalmevik.DirectAudit.GatewayDatabase.Tables;

#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    public class FileMonitorReportTargetOutput : Output
    {
        #region Constructor

        /// <summary>
        /// Parse looks this constructor up by its (factory, QueryRun.Output) parameter types, so
        /// changing them makes Parse return null.
        /// </summary>
        protected internal FileMonitorReportTargetOutput(
            FileMonitorReportTargetType factory,
            Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(factory, queryOutput)
        { }

        #endregion

        #region Public Properties

        public new FileMonitorReportTargetType OutputFactory
        {
            get { return (FileMonitorReportTargetType)base.OutputFactory; }
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// A new random GUID is produced on every read, so the key never repeats.
        /// </summary>
        protected override string InternalKey
        {
            get { return Guid.NewGuid().ToString(); }
        }

        #endregion
    }
}
