using System;
using System.Diagnostics;
using System.Net;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditTrail;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Wrapper.Common
{
    /// <summary>
    /// Audit trail events of the DirectAuthorize wrappers (Windows features, installed programs,
    /// network adapters), sent through the audit trail library of the suite.
    /// </summary>
    public static class DzWrappersAuditTrail
    {
        private const string Product = "Zalmevik Suite";
        private const string Category = "DirectAuthorize - Windows";

        private static readonly object s_lock = new object();
        private static bool s_loaded;

        public enum OpTypeFeature
        {
            Install,
            Uninstall
        }

        public enum OpTypeProgram
        {
            Uninstall,
            Repair,
            Change
        }

        public enum OpTypeAdapter
        {
            Modify,
            UpdateSettings
        }

        /// <summary>
        /// Event ids: success and failure of each operation kind
        /// </summary>
        private enum EventId
        {
            FeatureOperationSuccess = 60,
            FeatureOperationFailure = 61,
            ProgramOperationSuccess = 62,
            ProgramOperationFailure = 63,
            AdapterOperationSuccess = 64,
            AdapterOperationFailure = 65
        }

        public static void UnLoad()
        {
            lock (s_lock)
            {
                if (!s_loaded)
                    return;
                AuditTrailEventsLibrary.Unload();
                s_loaded = false;
            }
        }

        private static int Send(EventId eventId, params object[] parameters)
        {
            try
            {
                lock (s_lock)
                {
                    if (!s_loaded)
                        s_loaded = AuditTrailEventsLibrary.Load();
                }
                using (WindowsIdentity user = WindowsIdentity.GetCurrent())
                {
                    int ret = AuditTrailEventsLibrary.CreateEvent(Product, Category, (int)eventId, DateTime.UtcNow,
                        Dns.GetHostName().ToLower(), user.Name, user.User != null ? user.User.ToString() : null,
                        Process.GetCurrentProcess().SessionId.ToString(), parameters);
                    if (ret != AuditTrailResult.Success)
                        Log.Warning("Audit trail event {0} returned {1}", eventId, ret);
                    return ret;
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Unable to send audit trail event {0}: {1}", eventId, ex.Message);
                return AuditTrailResult.Failed;
            }
        }

        public class FeatureOperation
        {
            public int Success(OpTypeFeature opType, string featureName)
            {
                return Send(EventId.FeatureOperationSuccess, opType.ToString(), featureName ?? string.Empty);
            }

            public int Failure(OpTypeFeature opType, string featureName, string errorMsg)
            {
                return Send(EventId.FeatureOperationFailure, opType.ToString(), featureName ?? string.Empty, errorMsg ?? string.Empty);
            }
        }

        public class ProgramOperation
        {
            public int Success(OpTypeProgram opType, string programName)
            {
                return Send(EventId.ProgramOperationSuccess, opType.ToString(), programName ?? string.Empty);
            }

            public int Failure(OpTypeProgram opType, string programName, string errorMsg)
            {
                return Send(EventId.ProgramOperationFailure, opType.ToString(), programName ?? string.Empty, errorMsg ?? string.Empty);
            }
        }

        public class AdapterOperation
        {
            public int Success(OpTypeAdapter opType, string adapterName)
            {
                return Send(EventId.AdapterOperationSuccess, opType.ToString(), adapterName ?? string.Empty);
            }

            public int Failure(OpTypeAdapter opType, string adapterName, string errorMsg)
            {
                return Send(EventId.AdapterOperationFailure, opType.ToString(), adapterName ?? string.Empty, errorMsg ?? string.Empty);
            }
        }
    }
}
