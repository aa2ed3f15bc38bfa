/*
 * Wraps the SQL Server helper calls for callers that want plain booleans. CheckAccount and
 * ChangePassword read the NT status from the helper's result, mapping STATUS_SUCCESS to true and
 * any other status to false. AddAccount and DeleteAccount return true when the helper returns and
 * otherwise let its exception propagate, so they never return false.
 */
using System;
using Zalmevik.Cloud.Core.ProxyLib;
using System.Data.SqlClient;
using Zalmevik.Server.Interface;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;

namespace Zalmevik.Server.SqlServer
{
    public static class SQLServerClientUtility
    {
        public static bool CheckAccount(string username, string password, string host, string instance, int port)
        {
            const bool result = false;
            // CheckUserAccount rethrows exceptions other than SqlException, so those reach the
            // caller here instead of becoming false.
            var ntStatus = SQLServerHelper.CheckUserAccount(username, password, host, instance, port).NTStatus;
            if (ntStatus == SafeNativeMethods.NtStatus.STATUS_SUCCESS)
            {
                return true;
            }

            return result;
        }

        public static bool ChangePassword(string username, string oldPassword, string newPassword, string host, string instance, int port)
        {
            const bool result = false;
            var ntStatus = SQLServerHelper.ChangePassword(username, oldPassword, newPassword, host, instance, port).NTStatus;
            if (ntStatus == SafeNativeMethods.NtStatus.STATUS_SUCCESS)
            {
                return true;
            }

            return result;
        }

        /// <summary>
        /// The admin credentials open the connection; username and password describe the login to
        /// create.
        /// </summary>
        public static bool AddAccount(string adminUsername, string adminPassword, string username, string password, string host, string instance, int port)
        {
            try
            {
                SQLServerHelper.AddAccount(adminUsername, adminPassword, username, password, host, instance, port);
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static bool DeleteAccount(string adminUsername, string adminPassword, string username, string host, string instance, int port)
        {
            try
            {
                SQLServerHelper.DeleteAccount(adminUsername, adminPassword, username, host, instance, port);
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
