using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using System;

namespace Zalmevik.Server.OracleDatabase
{
    public class ServiceManager : ServiceManagerBase<OracleDatabaseProxy>
    {
        private static ILog m_logger = LogManager.GetLogger($"ServiceManager<{typeof(OracleDatabaseProxy).Name}>");

        public static ServiceManager Instance()
        {
            // Each call returns a new instance rather than a shared singleton.
            return new ServiceManager();
        }

        public override string Name
        {
            get
            {
                return "Zalmevik.Server.OracleDatabase";
            }
        }

        public override bool IsEnabled
        {
            get
            {
                // The base setting is checked first so a disabled service never attempts to load
                // the driver.
                if (!base.IsEnabled)
                {
                    return false;
                }

                // Running the driver check on every read means the property costs a builder
                // construction and a log entry each time.
                return ServiceManager.CheckExternalDependencies();
            }
        }

        /// <summary>
        /// Try to load the .NET driver in the servicemanager to double confirm internal dependencies.
        /// </summary>
        internal static bool CheckExternalDependencies()
        {
            try
            {
                m_logger.Debug("Checking external dependencies. " +
                    "Exception will be thrown if the system does not have the corresponding third party libraries installed. " +
                    "The behavior is expected when customers do not need this feature. " +
                    "Failure to load this plugin will NOT affect other connector plugins.");

                // Note: The OracleConnectionStringBuilder() constructor forces the connection string classes to load, 
                // which will throw a TypeLoadException if this system does not have the dependent Oracle assemblies installed.
                var sampleConnectionString = OracleDatabaseHelper.BuildConnectionString("nil", "nil", "nil", 0, "nil", null);
                m_logger.DebugFormat("Connection string: {0}", sampleConnectionString);
                m_logger.InfoFormat("Loaded Oracle ODP.NET managed driver");
            }
            catch (Exception ex)
            {
                // Any load failure is logged at Info level and reported as false so that a missing
                // driver disables only this plugin.
                m_logger.InfoFormat("Unable to load Oracle ODP.NET managed driver. Exception {0}: {1}", ex.GetType(), ex.Message);
                return false;
            }
            return true;
        }
    }
}
