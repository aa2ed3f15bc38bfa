/*
 * Serves the proxy's smaller remote calls: an Active Directory health report, certificate checks,
 * a fixed interface version, a latency echo and a group membership test. MeasureUpload and
 * MeasureDownload share one static slot guarded by a lock, so whatever one caller uploads is what
 * every later download returns, across all ADProxy instances.
 */
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using System;
using System.Collections.Concurrent;

namespace Zalmevik.Cloud.Core.ADProxy
{
    public partial class ADProxy
    {
        /// <summary>
        /// Status is always set; Reason and Exception are added only when non-blank, so a healthy
        /// result usually carries just Status under "AdInfo".
        /// </summary>
        public DataEntity HealthCheck(DataEntity options)
        {
            DataEntity response = new DataEntity();
            var result  = ADHelper.HealthCheck();

            DataEntity adInfo = new DataEntity();
            adInfo.Set("Status", result.Status.ToString()) ;
            if (!string.IsNullOrWhiteSpace(result.Reason))
            {
                adInfo.Set("Reason", result.Reason);
            }
            if (!string.IsNullOrWhiteSpace(result.Exception))
            {
                adInfo.Set("Exception", result.Exception);
            }

            response.Set("AdInfo", adInfo) ;
            return response;
        }

        public CertValidationResult ValidateCertificate(CertValidationRequest request)
        {
            // The raw bytes are parsed into an X509Certificate2 and Verify() checks its chain
            // against the local machine's policy; bytes that don't parse make the constructor
            // throw instead of returning false.
            return new CertValidationResult() { Validated = new System.Security.Cryptography.X509Certificates.X509Certificate2(request.Cert).Verify() };
        }

        public string IADProxyVersion()
        {
            return "3";
        }

        /// <summary>
        /// Shared by all instances; it stays null until the first non-null upload.
        /// </summary>
        private static MeasureStatsData m_measureData = null;
        private static System.Object m_measureLock = new System.Object();
        public MeasureStatsData MeasureStats(MeasureStatsData statsData)
        {
            // Echoes the same object back so the caller can time the round trip.
            if (statsData != null) { m_logger.DebugFormat("MeasureStats(): byte length: {0}", statsData.EchoBytes != null ? statsData.EchoBytes.Length.ToString() : "EchoBytes are null"); }
            return statsData;
        }
        public bool MeasureUpload(MeasureStatsData statsData)
        {
            // A null upload leaves the stored data untouched yet still reports true.
            if (statsData != null)
            {
                m_logger.DebugFormat("MeasureStats(): byte length: {0}", statsData.EchoBytes != null ? statsData.EchoBytes.Length.ToString() : "EchoBytes are null");
                lock (m_measureLock)
                {
                    m_measureData = statsData;
                }
            }
            return true;
        }
        public MeasureStatsData MeasureDownload()
        {
            lock (m_measureLock)
            {
                return m_measureData;
            }
        }

        public bool UserInGroup(string user, string group)
        {
            m_logger.DebugFormat("UserInGroup({0}, {1})", user, group);
            try
            {
                // Any exception is logged and turned into false, so a failed lookup looks the same
                // as "not a member".
                return ADHelper.UserInGroup(user, group);
            }

            catch (Exception e)
            {
                m_logger.ErrorFormat("UserInGroup({0}, {1}) Exception: {2}", user, group, e);
            }

            return false;
        }
    }
}
