using System.Collections.Generic;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;

namespace Zalmevik.DirectAudit.Common.Wizards.EnableReporting
{
    /// <summary>
    /// ReportingConfigurationData only included data we need by far.
    /// </summary>
    public class ReportingConfigurationData
    {
        // Reporting operation mode.
        public ReportingOperationMode Mode { get; set; }

        // Reporting server
        public ImpersonateConnectionInfo ReportingServer { get; set; }

        // List of audit stores and operations information:
        //      Audit store ids
        //      Reporting enabled status
        public IEnumerable<ReportingDataSource> AuditStores { get; set; }

        // Reporting engine to attach too.
        public string ReportingEngine { get; set; }
        
        // If user choose to generate setupreport script the value will be set to true and not to prompt for credentials
        public bool IsGenerateScript { get; set; }

        // Location of the generated script
        public string ScriptLocation { get; set; }

        // Sync schedule
        public int SyncSchedule { get; set; }

        // Sync interval
        public int SyncInterval { get; set; }

        // Sync interval unit
        public ReportingSyncIntervalUnitType SyncIntervalUnit { get; set; }
    }
}
