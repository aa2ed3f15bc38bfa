using Zalmevik.Dravonex.Data;
using System;
using System.Collections.Generic;
using System.Dynamic;


namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// IADProxy interface
    /// </summary>
    public interface IADProxy
    {
        /// <summary>
        /// This is the health check function used by CoreProxy to periodically see if the corresponding connector is functioning
        /// </summary>
        /// <returns></returns>
        bool Ping();

        /// <summary>
        /// This is the health check function used by CoreProxy to periodically see if the corresponding connector is functioning
        /// </summary>
        /// <param name="reserved"></param>
        /// <returns></returns>
        DataEntity HealthCheck(DataEntity reserved);

        /// <summary>
        /// This function gets the version number of the connector
        /// </summary>
        /// <returns></returns>
        string IADProxyVersion();

        /// <summary>
        /// This functionality is designed to measure the speed of the serialization and connectivity.
        /// </summary>
        /// <param name="statsData"></param>
        /// <returns></returns>
        MeasureStatsData MeasureStats(MeasureStatsData statsData);
        /// <summary>
        /// Measures the upload speed.
        /// </summary>
        /// <param name="statsData"></param>
        /// <returns></returns>
        bool MeasureUpload(MeasureStatsData statsData);

        /// <summary>
        /// Measures the download speed.
        /// </summary>
        /// <returns></returns>
        MeasureStatsData MeasureDownload();
        /// <summary>
        /// Runs powershell and returns a parsed response
        /// </summary>
        /// <param name="name"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        List<ExpandoObject> RunPowershell(string name, IDictionary<string, object> args);

        /// <summary>
        /// Pulls the connector logs and sends them to the PullLogData method on the SourceProxyCapable endpoint.
        /// The connector (IADProxy) uses the values of maxBlockInMegs and perLineDateCheck to determine which 
        /// portion of the log file to return in an attempt to get the most critical data to the customer in the 
        /// 1MB SignalR transmit requirement with the smallest amount of processing.
        /// </summary>
        /// <param name="id">A String Key for the log files that will be passed in as a directory name for the connector indentification - ie C:\CPSupport\id</param>
        /// <param name="startDate">Determines the "oldest" log files that ought to be included.</param>
        /// <param name="endDate">Determines the "newest" log files that ought to be included. Many times this will be the current date.</param>
        /// <param name="maxBlockInMegs">The maximum size of the max block that will be sent to signalr by the connector</param>
        /// <param name="perLineDateCheck">Determines if the dateTime interval check is per line of per file.</param>
        /// <returns>True upon successful execution and the logs are returned to the customer.</returns>
        bool PullLogs(string id, DateTime startDate, DateTime endDate, int maxBlockInMegs, bool perLineDateCheck);

        /// <summary>
        /// Cancel method.
        /// </summary>
        /// <returns></returns>
        string PullLogsCancel();

        /// <summary>
        /// Reconnect Service Bus cloud pipe
        /// </summary>
        void ReconnectServiceBus();

        /// <summary>
        /// This checks group membership on the connector side.
        /// </summary>
        bool UserInGroup(string user, string group);
        /// <summary>
        /// DCAMINT-23960 - Cert Enroll: change the call flow of Cert Enroll
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        CertValidationResult ValidateCertificate(CertValidationRequest request);
    }
}
