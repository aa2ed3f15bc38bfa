/*
 * Connects the client side to the Oracle account operations. Init reports whether the Oracle
 * driver can be loaded. The account methods pass their arguments straight to OracleDatabaseHelper,
 * which validates them and opens its own connection for each call.
 */
using Zalmevik.Server.Interface;

namespace Zalmevik.Server.OracleDatabase
{
    public static class OracleDatabaseClientUtility
    {
        public static bool Init()
        {
            return ServiceManager.CheckExternalDependencies();
        }

        public static bool CheckAccount(string username, string password, string host, int port, string service)
        {
            var result = OracleDatabaseHelper.CheckUserAccount(username, password, host, port, service);
            // A status of 0 means the login worked and USER_USERS matched the user. Invalid input
            // and non-Oracle errors are thrown by the helper rather than returned as false.
            return result.NTStatus == 0;
        }

        public static void AddAccount(string adminUsername, string adminPassword, string username, string password, string host, int port, string service)
        {
            OracleDatabaseHelper.AddUserAccount(adminUsername, adminPassword, username, password, host, port, service);
        }

        public static void DeleteAccount(string adminUsername, string adminPassword, string username, string host, int port, string service)
        {
            OracleDatabaseHelper.DeleteUserAccount(adminUsername, adminPassword, username, host, port, service);
        }
    }
}
