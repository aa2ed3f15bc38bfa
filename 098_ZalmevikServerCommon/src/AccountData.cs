/*
 * Declares two enums of names: AccountFields, with one member per account field, and
 * AccountCredentialType. Neither sets explicit values, so members count up from 0 in declaration
 * order, and inserting or reordering a member changes the number of every later one.
 */
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Server.Common
{
    public enum AccountFields
    {
        Password,
        OldPassword,
        IsManaged,
        User,
        LastChange,
        LastCleanUp,
        Description,
        Host,
        LastUse,
        DueBack,
        NeedsPasswordReset,
        PasswordResetRetryCount,
        PasswordResetLastError,
        Healthy,
        HealthError,
        AutoExecScript,
        UseWheel,
        KmipId,
        PasswordStorageLocation,
        PendingSecret,
        CurrentSecret,
        NextResetIntervalMinutes,
        LastPasswordChange,
        DomainID,
        DatabaseID,
        DeviceID,
        SamAccountName,
        UserPrincipalName,
        Uuid,
        DiscoveredTime,
        RetrySecret,
        LockoutTime,
        FirstAccountVerifiedTime,
        IsManual,
        Mode,
        LastHealthCheck,
        OwnerId,
        OwnerName,
        IsPrivileged,
        CredentialType,
        CredentialId,
        CredentialIdPending,
        Name,
        ObjectGuid,
        IsAdministrator
    }

    public enum AccountCredentialType
    {
        /// <summary>
        /// Unknown comes first, so it is 0 and is the value that default(AccountCredentialType) and
        /// any uninitialised field of this type hold.
        /// </summary>
        Unknown,
        Password,
        SshKey
    }
}
