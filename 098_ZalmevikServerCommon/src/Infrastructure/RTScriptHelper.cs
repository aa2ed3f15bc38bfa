/*
 * Groups four nested enums of argument names, one for connector plugins and three for account
 * actions, each numbered from 0 in declaration order.
 */
namespace Zalmevik.Server.Common.Infrastructure
{
    public static class RTScriptHelper
    {
        public enum ConnectorPluginArgs
        {
            JintIncludeScripts,
            JintParameters,
            /// <summary>
            /// Enum names convert to strings with their exact casing, so multiScript and
            /// sharedDependencies produce lower camel case text, unlike the other members.
            /// </summary>
            multiScript,
            sharedDependencies,
        }

        public enum ChangePasswordArgs
        {
            User,
            OldPassword,
            NewPassword,
            Action,
            Mode,
            UseAdmin,
            AdminUser,
            AdminPassword,
            CommandTimeout,
        }

        public enum CheckAccountArgs
        {
            User,
            Password,
            Action,
            Mode,
            IsAdministrativeAccount,
            IsManaged,
            CredentialType,
            CommandTimeout,
        }

        public enum SwitchAccountArgs
        {
            Username,
            Password,
            Action,
            Mode,
            AutoExecScript,
            AutoExecScriptV2,
            CommandTimeout,
        }
    }
}
