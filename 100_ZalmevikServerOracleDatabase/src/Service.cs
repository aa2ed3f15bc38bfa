/*
 * Serves the Oracle account operations of IOracleDatabaseCloudToProxy as calls on a
 * CloudOnlyRpcController. Each call passes its arguments unchanged to OracleDatabaseHelper and
 * returns the helper's result.
 */
using log4net;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Interface;

namespace Zalmevik.Server.OracleDatabase
{
    public class Service : CloudOnlyRpcController, IOracleDatabaseCloudToProxy
    {
        private static ILog s_logger = LogManager.GetLogger("Server.OracleDatabase.Service");
 
        public SetPasswordResult OracleDatabaseChangePassword(string accountToChange, string currentPassword, string newPassword, string host, int port, string service)
        {
            return OracleDatabaseHelper.ChangePassword(accountToChange, currentPassword, newPassword, host, port, service);
        }

        public SetPasswordResult OracleDatabaseSetPassword(string adminUserName, string adminUserPassword, string accountToChange, string newPassword, string host, int port, string service)
        {
            // The helper's SetPassword ignores its arguments and returns ERROR_NOT_SUPPORTED, so
            // this call never changes a password.
            return OracleDatabaseHelper.SetPassword(adminUserName, adminUserPassword, accountToChange, newPassword, host, port, service);
        }

        public CheckExistsResult OracleDatabaseCheckUserAccount(string username, string password, string host, int port, string service)
        {
            // Invalid characters in the username or password reach the caller as a thrown
            // ArgumentException, not as a result.
            return OracleDatabaseHelper.CheckUserAccount(username, password, host, port, service);
        }
    }
}
