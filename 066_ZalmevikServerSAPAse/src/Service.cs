/*
 * RPC controller that exposes the SAP ASE password and account operations to cloud callers through
 * ISAPAseCloudToProxy. Each method forwards its arguments unchanged to SAPAseHelper and returns
 * that result, so ASE failures arrive as status-bearing results; only non-ASE errors during an
 * account check propagate as exceptions.
 */
using Zalmevik.Cloud.Core.ProxyLib;
using C2P = Zalmevik.Server.Interface.ISAPAseCloudToProxy;
using Zalmevik.Server.Interface;
using log4net;


namespace Zalmevik.Server.SAPAse
{
    public class Service : CloudOnlyRpcController, Zalmevik.Server.Interface.ISAPAseCloudToProxy
    {
        static ILog s_logger = LogManager.GetLogger("Server.SAPAse.Service");

        public  Zalmevik.Server.Interface.SetPasswordResult SAPAseChangePassword(string accountToChange, string currentPassword, string newPassword, string host, int port)
        {
            return SAPAseHelper.ChangePassword(accountToChange, currentPassword, newPassword, host, port);
        }

        public  Zalmevik.Server.Interface.SetPasswordResult SAPAseSetPassword(string adminUserName, string adminUserPassword, string accountToChange, string newPassword, string host, int port)
        {
            // Always yields STATUS_NOT_SUPPORTED; the admin credentials and other arguments go
            // unused.
            return SAPAseHelper.SetPassword(adminUserName, adminUserPassword, accountToChange, newPassword, host, port);
        }

        public  Zalmevik.Server.Interface.CheckExistsResult SAPAseCheckUserAccount(string username, string password, string host, int port)
        {
            return SAPAseHelper.CheckUserAccount(username, password, host, port);
        }
    } // class Service
} // namespace Zalmevik.Server.SAPAse
