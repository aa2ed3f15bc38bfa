/*
 * Main part of ADProxy: the controller base and IADProxy contract, plus the logger shared by all
 * partial files. Start and Stop do nothing.
 */
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using log4net.Appender;
using log4net.Config;

namespace Zalmevik.Cloud.Core.ADProxy
{
    public partial class ADProxy : CloudOnlyRpcController, IADProxy
    {
        readonly ILog m_logger = LogManager.GetLogger("ADProxy");

        public static void Start()
        {            
        }

        public static void Stop()
        {            
        }
    }
}
