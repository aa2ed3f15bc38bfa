extern alias gateway;
namespace Zalmevik.DirectAudit.Common.Wizards.ExportDatabaseTrace
{
	/// <summary>
	/// A delegate that can do exports from a different assembly (common so that SqlClr DLL does not load the entire Policy CFW).
	/// </summary>
	public delegate void ExportTraceDelegate(string traceFile, System.DateTime fromDateTime, System.DateTime toDateTime, System.Collections.Generic.IList<string> sessionLoginNames, System.Collections.Generic.IList<string> hostNames, gateway::Zalmevik.DirectAudit.GatewayDatabase.IDataReaderExporter dataReaderExporter);
}
