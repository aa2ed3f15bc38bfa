/*
 * Thin public entry points over SAPAseHelper: Init reports whether the SAP ASE provider can be
 * loaded, and the account methods pass their arguments straight through.
 */
using Zalmevik.Server.Interface;

namespace Zalmevik.Server.SAPAse
{
    public static class SAPAseClientUtility
    {
        public static bool Init()
        {
            return ServiceManager.CheckExternalDependencies();
        }

        public static bool CheckAccount(string username, string password, string host, int port)
        {
            // True only when the returned status equals STATUS_SUCCESS, so a wrong password or a
            // missing syslogins row gives false; exceptions that are not AseException still
            // propagate out of CheckUserAccount.
            return SAPAseHelper.CheckUserAccount(username, password, host, port).NTStatus == Zalmevik.Dravonex.Core.WindowsApi.Interop.SafeNativeMethods.NtStatus.STATUS_SUCCESS;
        }

        public static void AddAccount(string adminUsername, string adminPassword, string username, string password, string host, int port)
        {
            SAPAseHelper.AddUserAccount(adminUsername, adminPassword, username, password, host, port);
        }

        public static void DeleteAccount(string adminUsername, string adminPassword, string username, string host, int port)
        {
            SAPAseHelper.DeleteUserAccount(adminUsername, adminPassword, username, host, port);
        }
    }
}
