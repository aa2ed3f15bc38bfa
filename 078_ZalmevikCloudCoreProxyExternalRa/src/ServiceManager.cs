/*
 * Lifecycle hooks that turn the external RADIUS flag on after the base start and off before the
 * base stop. After Stop, authentication reports failure until the flag is set again.
 */
using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.ProxyExternalRadius
{
    public class ServiceManager : Zalmevik.Cloud.Core.ProxyLib.ServiceManagerBase
    {
        internal static ExternalRadius ServerConnection => s_Server;
        /// <summary>
        /// A single shared instance, exposed through ServerConnection.
        /// </summary>
        private static ExternalRadius s_Server = new ExternalRadius();

        private const string LINT_NAME = "ExternalRadiusService";

        public ServiceManager() : base() { }
        public override string Name => LINT_NAME;

        public override ICollection<string> GetFeatures()
        {
            return new List<string>();
        }

        public override void Start()
        {
            base.Start();
            ExternalRadius.ClientServiceEnabled = true;
        }
        public override void Stop()
        {
            ExternalRadius.ClientServiceEnabled = false;
            base.Stop();
        }
    }
}
