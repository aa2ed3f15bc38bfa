/*
 * Changes or resets local Windows account passwords on a remote host, either over an IPC
 * connection or, in the TCP variant, through a native RPC call. The first three methods put their
 * work in a delegate passed to PasswordChanger.Start. The delegate reports its outcome through
 * SetPasswordChangeResult, and the SetPasswordResult from Start goes back to the caller. The IPC
 * paths open a connection with the supplied credentials, accept a MultipleConnections status as
 * well as success, run the change or set call, and then delete the connection. The last two
 * methods do the same IPC work without PasswordChanger and return the raw WindowsStatus.
 */
using log4net;
using Zalmevik.Dravonex.Core.WindowsApi;
using Zalmevik.Server;
using Zalmevik.Server.Common;
using Zalmevik.Server.Interface;
using LogManager = log4net.LogManager;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;

namespace Zalmevik.PV.Windows
{
    static class ChangeUserPasswordHelper
    {
        internal static SetPasswordResult WindowsChangeLocalAccountPasswordIpc(string host, string accountToChange,
            string currentPassword, string newPassword)
        {
            // The helper's LogonName is used to connect and its UserName for the change call, so
            // the two forms of the name may differ.
            var account = new WindowsAccountHelper(host, accountToChange);
            var changer = new PasswordChanger();

            return changer.Start(delegate(PasswordChanger cha)
            {
                var wsstat = Interop.CreateIPCConnection(host, account.LogonName, currentPassword);
                // MultipleConnections is treated like success, so the change still goes ahead when
                // connecting returns that status.
                if (wsstat.Success || wsstat.NTStatus == SafeNativeMethods.NtStatus.MultipleConnections)
                {
                    // The change is attempted only when StartPasswordChange returns true;
                    // otherwise control falls to the report below.
                    if (changer.StartPasswordChange())
                    {

                        wsstat = Interop.ChangeLocalUserPasswordIpc(host, account.UserName,
                            currentPassword, newPassword);


                        // The result is recorded before the IPC connection is deleted.
                        cha.SetPasswordChangeResult(new SetPasswordResult(wsstat));
                        Interop.DeleteIPCConnection(host);
                        return;
                    }
                }

                // Reached when connecting failed or StartPasswordChange refused; either way wsstat
                // still holds the connection status, and that is what gets reported.
                cha.SetPasswordChangeResult(new SetPasswordResult(wsstat));
                return;
            });
        }

        internal static SetPasswordResult WindowsChangeLocalAccountPasswordTCP(string host, string runAsUser,
                     string runAsPassword, string user, string oldPassword, string newPassword)
        {
            var account = new WindowsAccountHelper(host, user);
            var changer = new PasswordChanger();
            return changer.Start(delegate(PasswordChanger cha)
            {
                var native = new CPSNativeCode();
                // StartPasswordChange is passed to the native call as a callback rather than
                // invoked here, so the native code decides when the change begins; its status
                // becomes the result.
                var nstat = native.RPCUserChangePasswordTCP(cha.StartPasswordChange, host,
                    runAsUser, runAsPassword, account.UserName, oldPassword, newPassword);

                cha.SetPasswordChangeResult(new SetPasswordResult(nstat));
                return;
            });
        }

        internal static SetPasswordResult WindowsSetLocalAccountPasswordIpc(string host,string adminUserName,
            string adminUserPassword, string accountToChange, string newPassword)
        {
            var adminAccount = new WindowsAccountHelper(host, adminUserName);
            var account = new WindowsAccountHelper(host, accountToChange);
            var changer = new PasswordChanger();
            return changer.Start(delegate(PasswordChanger cha)
            {
                // Connects as the administrator rather than as the account being changed, so no
                // current password for that account is needed.
                var wsstat = Interop.CreateIPCConnection(host, adminAccount.LogonName, adminUserPassword);
                if (wsstat.Success || wsstat.NTStatus == SafeNativeMethods.NtStatus.MultipleConnections)
                {
                    // Unlike the change path, nothing gates this call on StartPasswordChange.
                    wsstat = Interop.SetLocalUserPasswordIpc(host, account.UserName, newPassword);

                    Interop.DeleteIPCConnection(host);
                }

                cha.SetPasswordChangeResult(new SetPasswordResult(wsstat));
                return;
            });
        }

        /// <summary>
        /// Same IPC flow as the change above without PasswordChanger: userName is used unchanged
        /// both to connect and to change, and a failed connection's status is returned as it is.
        /// </summary>
        internal static WindowsStatus ChangeLocalAccountPasswordIpc(string host, string userName, string oldPassword, string newPassword)
        {
            var wsstat = Interop.CreateIPCConnection(host, userName, oldPassword);
            if (wsstat.Success || wsstat.NTStatus == SafeNativeMethods.NtStatus.MultipleConnections)
            {
                wsstat = Interop.ChangeLocalUserPasswordIpc(host, userName, oldPassword, newPassword);
                Interop.DeleteIPCConnection(host);
            }
            return wsstat;
        }

        /// <summary>
        /// Administrator counterpart of the method above. It returns the set call's status, or the
        /// connection status if connecting failed.
        /// </summary>
        internal static WindowsStatus SetLocalAccountPasswordIpc(string host, string adminUserName,
            string adminUserPassword, string accountToChange, string newPassword)
        {
            var wsstat = Interop.CreateIPCConnection(host, adminUserName, adminUserPassword);
            if (wsstat.Success || wsstat.NTStatus == SafeNativeMethods.NtStatus.MultipleConnections)
            {
                wsstat = Interop.SetLocalUserPasswordIpc(host, accountToChange, newPassword);
                Interop.DeleteIPCConnection(host);
            }
            return wsstat;
        }
    }
}
