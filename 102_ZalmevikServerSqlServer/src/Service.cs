/*
 * Exposes SQL Server login operations as an RPC controller implementing ISqlServerCloudToProxy.
 * Each method hands its arguments straight to SQLServerHelper and returns its result unchanged.
 * Failures therefore come back as NT status results, except non-SQL exceptions from the account
 * check, which propagate.
 */
using Zalmevik.Server.Interface;
using Zalmevik.Dravonex.Core.WindowsApi;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.Server.SqlServer
{
    public class Service : CloudOnlyRpcController, ISqlServerCloudToProxy
    {
        private static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger("Server.SqlServer.Service");

        public SetPasswordResult SQLServerChangePassword(
            string accountToChange, string currentPassword, string newPassword, string host, string instance, int port)
        {
            return SQLServerHelper.ChangePassword(accountToChange, currentPassword, newPassword, host, instance, port);
        }

        /// <summary>
        /// Always answers STATUS_ERROR_NOT_SUPPORTED, because the helper neither connects nor uses
        /// these arguments.
        /// </summary>
        public SetPasswordResult SQLServerSetPassword(
            string adminUserName, string adminUserPassword, string accountToChange, string newPassword, string host, string instance, int port)
        {
            return SQLServerHelper.SetPassword(adminUserName, adminUserPassword, accountToChange, newPassword, host, instance, port);
        }

        public CheckExistsResult SQLServerCheckUserAccount(string username, string password, string host, string instance, int port)
        {
            return SQLServerHelper.CheckUserAccount(username, password, host, instance, port);
        }
    }
}
