/*
 * Decides whether the SAP ASE plugin is usable by combining the base manager's enabled flag with a
 * probe that loads the Sybase provider. Instance builds a new manager on each call rather than
 * returning a shared one, and CheckExternalDependencies is also called directly by
 * SAPAseClientUtility.Init.
 */
using System;
using Zalmevik.Dravonex.ServiceModel.Service;
using log4net;

namespace Zalmevik.Server.SAPAse
{
    public class ServiceManager : Zalmevik.Cloud.Core.ProxyLib.ServiceManagerBase<SAPAseProxy>
    {
        static private ILog m_logger = LogManager.GetLogger("ServiceManager<SAPAseProxy>");

        public static ServiceManager Instance()
        {
            return new ServiceManager();
        }

        public override string Name
        {
            get { return "Zalmevik.Server.SAPAse"; }
        }

        public override bool IsEnabled
        {
            get
            {
                // The base flag is checked first, so the provider probe runs only when the plugin
                // is otherwise enabled.
                if (base.IsEnabled == false)
                    return false;

                return CheckExternalDependencies();
            }
        }

        internal static bool CheckExternalDependencies()
        {
            try
            {
                m_logger.Debug("Checking external dependencies. Exception will be thrown "
                    + "if the system does not have the corresponding third party libraries installed. "
                    + "The behavior is expected when customers do not need this feature. "
                    + "Failure to load this plugin will NOT affect other connector plugins.");
                // Any exception from the probe, such as a missing provider assembly, is caught
                // below and turned into false, so callers never see it.
                SAPAseHelper.TestAseClient();
                m_logger.InfoFormat("Loaded SAP ASE ADO.NET data provider");
            }
            catch (Exception ex)
            {
                m_logger.InfoFormat("Unable to load SAP ASE ADO.NET data provider. Exception {0}: {1}", ex.GetType(), ex.Message);
                return false;
            }
            return true;
        }
    }
}
