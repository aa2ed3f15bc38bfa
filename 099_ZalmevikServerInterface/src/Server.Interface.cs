using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Garratia;
using Zalmevik.Dravonex.Core.Net;
using Zalmevik.Dravonex.Core.WindowsApi;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System;
using System.Collections;
using System.Collections.Generic;

namespace Zalmevik.Server.Interface
{
    public class ProbingResult
    {
        public List<DataEntity> Results { get; set; }
        public List<string> LogEntries { get; set; }
        public List<LogEntry> LogEntryList { get; set; }
        /// <summary>
        /// The lists are printed through the ListToString extension, and all three go into one
        /// string, so logging a result shows its results and both log forms together.
        /// </summary>
        public override string ToString() => $"(Results={Results.ListToString()}, LogEntries={LogEntries.ListToString()}, LogEntryList={LogEntryList.ListToString()})";
    }

    /// <summary>
    /// Paging state for a discovery search that is split into several calls. The result types
    /// derive from this class too, so SearchId, PageSize, TimeoutSeconds and Continues travel back
    /// to the caller with each page and can be sent again to ask for the next one.
    /// </summary>
    [Serializable]
    public class PagedSearchArgument
    {
        public string SearchId { get; set; }
        public int PageSize { get; set; }
        public int TimeoutSeconds { get; set; }
        public bool Continues { get; set; }

        /// <summary>
        /// Protected so that derived arguments can put the shared paging fields first in their own
        /// ToString, as DiscoverResourcesArgument does.
        /// </summary>
        protected string ToMemberList() => $"SearchId='{SearchId.NoneIfNull()}', PageSize={PageSize}, TimeoutSeconds={TimeoutSeconds}, Continues={Continues}";
        public override string ToString() => $"({ToMemberList()})";
    }

    /// <summary>
    /// Arguments for a paged resource search. It carries credentials, so its ToString never prints
    /// Password.
    /// </summary>
    [Serializable]
    public class DiscoverResourcesArgument : PagedSearchArgument
    {
        public string Server { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string[] OUs { get; set; }
        public string[] Groups { get; set; }
        /// <summary>
        /// Nullable so that "no limit" (null) differs from zero days. ToString prints null as
        /// &lt;null&gt;.
        /// </summary>
        public int? LastCheckinDays { get; set; }
        public string LdapFilter { get; set; }

        /// <summary>
        /// Password is always written as &lt;hidden&gt;, so this string can go to logs. Keep it
        /// that way when adding fields.
        /// </summary>
        public override string ToString() =>
            $"({ToMemberList()}, Server={Server.NoneIfNull()}, UserName={UserName.NoneIfNull()}, Password={"<hidden>"}, " +
            $"OUs={OUs.ListToString()}, Groups={Groups.ListToString()}, LastCheckinDays={LastCheckinDays?.ToString() ?? "<null>"}, LdapFilter={LdapFilter.NoneIfNull()})";
    }

    /// <summary>
    /// One page of discovered resources. It derives from PagedSearchArgument so the paging state
    /// comes back with the page. A failure can be carried in Exception instead of being thrown
    /// across the call.
    /// </summary>
    [Serializable]
    public class DiscoverResourcesResult : PagedSearchArgument
    {
        public DiscoveredResource[] Results { get; set; }
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Arguments for a paged account search. Unlike DiscoverResourcesArgument it has no ToString
    /// override of its own, so the inherited one prints only the paging fields and no credentials.
    /// </summary>
    [Serializable]
    public class DiscoverAccountsArgument : PagedSearchArgument
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string[] OUs { get; set; }
        public string[] Groups { get; set; }
        /// <summary>
        /// Nullable: null sets no filter, which differs from a value of zero days.
        /// </summary>
        public int? ExcludePasswordChangedWithinDays { get; set; }
    }

    /// <summary>
    /// One page of discovered accounts, with the paging state inherited from PagedSearchArgument.
    /// </summary>
    [Serializable]
    public class DiscoverAccountsResult : PagedSearchArgument
    {
        public DiscoveredAccount[] Results { get; set; }
    }

    public class DiscoveredResource
    {
        public string Name { get; set; }
        public string Fqdn { get; set; }
        public string Description { get; set; }
        public string DistinguishedName { get; set; }
        public string UniqueId { get; set; }
        public string Forest { get; set; }
        public string Domain { get; set; }
        public string[] IPAddresses { get; set; }
        public string DnsHostName { get; set; }
        public string[] DnsAliases { get; set; }
        public string OperatingSystemName { get; set; }
        public string MachineName { get; set; }
    }

    public class DiscoveredAccount
    {
        public string Name { get; set; }
        public string UserPrincipalName { get; set; }
        public string SamAccountName { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsLocked { get; set; }
        public bool PasswordCannotChange { get; set; }
        /// <summary>
        /// Both dates are nullable, so an account with no recorded value can be told apart from one
        /// with a real date.
        /// </summary>
        public DateTime? PasswordLastSet { get; set; }
        public DateTime? PasswordExpiryDate { get; set; }
        public DiscoveredAccountType Type { get; set; }

        public string DomainName { get; set; }
        public string DomainUniqueId { get; set; }
        public string UniqueId { get; set; }
    }

    [Serializable]
    public class WindowsScheduledTask
    {
        public bool IsEnabled { get; set; }
        public bool IsActive { get; set; }
        public string DisplayName { get; set; }
        public string Path { get; set; }
        public string PrincipalId { get; set; }
        public string UserId { get; set; }
        public string GroupId { get; set; }
        /// <summary>
        /// This is a flags enum, but a task holds one logon type here.
        /// </summary>
        public WindowsScheduledTaskLogonType LogonType { get; set; }

        public override string ToString() => $"(DisplayName = {DisplayName.NoneIfNull()}, IsEnabled = {IsEnabled}, IsActive = {IsActive}, Path = {Path.NoneIfNull()}, PrincipalId = {PrincipalId.NoneIfNull()}, UserId = {UserId.NoneIfNull()}, GroupId = {GroupId.NoneIfNull()}, LogonType = {LogonType})";
    }

    public class Connection
    {
        public string Server;
        public string Domain;
        public string User;
        public string Password;
        /// <summary>
        /// Any number of proxies may be listed. ToString joins them with commas.
        /// </summary>
        public IEnumerable<string> Proxies;

        public override string ToString()
        {
            return $"(Server='{Server ?? "<none>"}', Domain='{Domain ?? "<none>"}', User='{User ?? "<none>"}', Password='{"<hidden>"}', " +
                   $"Proxies='{(Proxies == null ? "<none>" : string.Join(",", Proxies))}')";
        }
    }

    public class ZoneRole
    {
        public string Name;
        public string Description;
        public ZoneRoleType Type;
        public string ZoneDn;
        public string ZoneDescription;
        public string ParentZoneDn;

        public override string ToString()
        {
            return $"(Name='{Name ?? "<none>"}', Description='{Description ?? "<none>"}', " +
                   $"Type='{Type}, ZoneDn='{ZoneDn ?? "<none>"}', ZoneDescription='{ZoneDescription ?? "<none>"}', ParentZoneDn='{ParentZoneDn ?? "<none>"}')";
        }
    }

    public class RoleAssignment
    {
        public string RoleName;
        public string RoleZoneDn;
        public string ScopeName;
        public ScopeType ScopeType;
        public string Principal;
        /// <summary>
        /// Start and end times are nullable. ToString prints a missing bound as
        /// &lt;unspecified&gt;.
        /// </summary>
        public DateTime? StartTime;
        public DateTime? EndTime;

        public override string ToString()
        {
            return $"(RoleName='{RoleName ?? "<none>"}', RoleZoneDn='{RoleZoneDn ?? "<none>"}', ScopeName='{ScopeName ?? "<none>"}', ScopeType={ScopeType}, " +
                   $"Principal='{Principal ?? "<none>"}', StartTime={(StartTime.HasValue ? StartTime.Value.ToString() : "<unspecified>")}, " +
                   $"EndTime={(EndTime.HasValue ? EndTime.Value.ToString() : "<unspecified>")})";
        }
    }

    /// <summary>
    /// A serialisable copy of an HTTP response, built on the connector and returned to the cloud.
    /// The body is held as a string in Content, not as bytes.
    /// </summary>
    [Serializable]
    public class HttpForwardResponse
    {
        public string CharacterSet { get; set; }
        public string ContentEncoding { get; set; }
        public long ContentLength { get; set; }
        public string ContentType { get; set; }
        /// <summary>
        /// Headers are held as one string value per name.
        /// </summary>
        public Dictionary<string, string> Headers { get; set; }
        public bool IsFromCache { get; set; }
        public bool IsMutuallyAuthenticated { get; set; }
        public DateTime LastModified { get; set; }
        public string Method { get; set; }
        public string ProtocolVersion { get; set; }
        public string ResponseUri { get; set; }
        public string Server { get; set; }
        public int StatusCode { get; set; }
        public string StatusDescription { get; set; }
        public bool SupportHeaders { get; set; }
        public string Content { get; set; }
    }

    /// <summary>
    /// The reply to a forwarded UDP request. Payload holds the raw bytes, and Info holds the
    /// details keyed by UdpResponseInfo, such as Address and Port.
    /// </summary>
    public class UdpForwardResponse
    {
        public byte[] Payload { get; set; }
        public DataEntity Info { get; set; }
    }

    public class ResourceInfo
    {
        public string Id;
        public string Name;
        public string Description;
        public string Fqdn;
        public string Prompt;

        /// <summary>
        /// Prompt is not printed.
        /// </summary>
        public override string ToString() => $"(Id={Id ?? "<null>"}, Name={Name ?? "<null>"}, Description={Description ?? "<null>"}, Fqdn={Fqdn ?? "<null>"})";
    }

    public class AccountInfo
    {
        /// <summary>
        /// Bit flags, so one account can allow several kinds of access at once. For example, Login
        /// | FileTransfer = 3. None (0) means no bit is set.
        /// </summary>
        [Flags]
        public enum NativeAccess
        {
            None = 0,
            Login = 1 << 0,
            FileTransfer = 1 << 1,
            Workflow = 1 << 2
        }

        public string Id;
        public string Name;
        public string Description;
        public string CredentialType;
        public string CredentialDesc;
        public NativeAccess Access;
        public string Prompt;
        /// <summary>
        /// Access and Prompt are not included in this string.
        /// </summary>
        public override string ToString() => $"AccountInfo: (Id={Id ?? "<null>"}, Name={Name ?? "<null>"}, Description={Description ?? "<null>"}, CredentialType={CredentialType ?? "<null>"}, CredentialDesc={CredentialDesc ?? "<null>"})";
    }

    public class UserLocalizationData
    {
        public string Uuid;
        public string Name;
        public string Culture;
        public Dictionary<string, string> LocData;
    }

    /// <summary>
    /// Result of a password change or set, carrying the native status through WindowsStatus.
    /// </summary>
    public class SetPasswordResult : WindowsStatus
    {
        public SetPasswordResult(SafeNativeMethods.NtStatus status) : base(status)
        {
        }

        /// <summary>
        /// Only the NT status of the given status is passed to the base. No inner exception is
        /// taken over from it.
        /// </summary>
        public SetPasswordResult(WindowsStatus status) : base(status.NTStatus)
        {
        }

        public SetPasswordResult(Exception e) : base(e) { }

        /// <summary>
        /// Json.NET matches these parameter names to the NTStatus and InnerException members,
        /// case-insensitively, when it rebuilds the object. Renaming the parameters breaks
        /// deserialization.
        /// </summary>
        [JsonConstructor]
        public SetPasswordResult(SafeNativeMethods.NtStatus NTStatus, Exception InnerException) : base(NTStatus, InnerException) { }
    }

    /// <summary>
    /// Result of an existence or credential check. Exists is the base Success value.
    /// </summary>
    public class CheckExistsResult : WindowsStatus
    {
        public CheckExistsResult(SafeNativeMethods.NtStatus status) : base(status)
        {
        }

        /// <summary>
        /// Chains to the NtStatus constructor of this class, so only the status code is kept.
        /// </summary>
        public CheckExistsResult(WindowsStatus status) : this(status.NTStatus)
        {
        }

        public CheckExistsResult(Exception e) : base(e) { }

        // result is true if this is a CheckExists call and it succeeded, false if an error code returned
        public bool Exists { get { return Success; } }

        /// <summary>
        /// Parameter names must match the serialised member names so that Json.NET can call this
        /// constructor.
        /// </summary>
        [JsonConstructor]
        public CheckExistsResult(SafeNativeMethods.NtStatus NTStatus, Exception InnerException) : base(NTStatus, InnerException) { }
    }

    /// <summary>
    /// One registry value read from a remote host. Value is an object because its type depends on
    /// ValueKind.
    /// </summary>
    public class WinRegistryResult
    {
        public RegistryValueKind ValueKind { get; set; }
        public object Value { get; set; }
    }

    public enum AccountUnlockFields { AccountUnlocked, IsAccountLocked, LockoutTime, Exception }
    public enum AuditState { None, DA, NotStarted, Started, Enabled, Disabled, Available, NotAvailable }

    /// <summary>
    /// Bit flags, so methods can be combined, for example UserPassword | SshKey = 5. There is no
    /// member for zero, so an empty combination has no name.
    /// </summary>
    [Flags]
    public enum AuthMethod
    {
        UserPassword = 1 << 0,
        SshCertificate = 1 << 1,
        SshKey = 1 << 2,
        Kerberos = 1 << 3,
        X509Certificate = 1 << 4
    }

    public enum CredentialFields { Type, UserName, Password, Region, AccessKey, AccessSecret, Name }
    public enum CredentialType { Undefined, UserNamePassword, Ec2 }
    public enum DatabaseExceptionField { ErrorCode, PasswordChangeInProgress, RollbackStatus, ChangeApplied, ErrorNumber, Number, InProgress }
    public enum DesktopAppAccountType { None, ADCredential, AlternativeAccount, SetByUser, SharedAccount }
    public enum DiscoveredAccountType { Unknown, System, Domain, Local }

    /// <summary>
    /// Flags: Server | Workstation = 3 selects both kinds, and None (0) selects neither.
    /// </summary>
    [Flags]
    public enum DiscoveryComputerType
    {
        None = 0,
        Server = 1 << 0,
        Workstation = 1 << 1
    }

    /// <summary>
    /// Flags, so one filter can cover several OS types. Unknown is 0, so HasFlag(Unknown) is true
    /// for every value, and testing for it needs an equality check instead.
    /// </summary>
    [Flags]
    public enum DiscoveryOSType
    {
        Unknown = 0,
        Windows = 1 << 0,
        UnixWithCDC = 1 << 1,
        IBMi = 1 << 2,
        HpNonStopOS = 1 << 3,
        CiscoIOS = 1 << 4,
        CiscoNXOS = 1 << 5,
        JuniperJunos = 1 << 6,
        CheckPointGaia = 1 << 7,
        PaloAltoNetworksPANOS = 1 << 8,
        F5NetworksBIGIP = 1 << 9,
        CiscoAsyncOS = 1 << 10
    }

    public interface IActiveDirectoryCloudToPV
    {
        /// <summary>
        /// Sets a new password for a specified domain account
        /// </summary>
        /// <param name="domain">The domain that contains the account</param>
        /// <param name="accountToChange">The domain account that the password should be changed for</param>
        /// <param name="currentPassword">Current user password</param>
        /// <param name="newPassword">The new password that the account should have</param>
        /// <returns>SetPasswordResult containing the native status code for setting the account password</returns>
        SetPasswordResult WindowsChangeDomainAccountPassword(string domain, string accountToChange, string currentPassword, string newPassword);

        /// <summary>
        /// Sets a new password for a specified domain account using administrative credentials.
        /// </summary>
        /// <param name="domain">The domain that contains the account</param>
        /// <param name="adminUserName">The administrative user name for the domain</param>
        /// <param name="adminUserPassword">The administrative user password for the domain</param>
        /// <param name="accountToChange">The domain account that the password should be changed for</param>
        /// <param name="newPassword">The new password that the account should have</param>
        /// <returns>SetPasswordResult containing the native status code for setting the account password</returns>
        SetPasswordResult WindowsSetDomainAccountPassword(string domain, string adminUserName, string adminUserPassword, string accountToChange, string newPassword);

        /// <summary>
        /// Confirms that the domain account with the given credentials exists.
        /// </summary>
        /// <param name="domain">The domain of the account</param>
        /// <param name="username">The domain account username to check</param>
        /// <param name="password">The domain account password</param>
        /// <returns>True if the account exists; false otherwise</returns>
        CheckExistsResult WindowsCheckDomainAccount(string domain, string username, string password);

        /// <summary>
        /// Returns the specified attributes for an account.
        /// </summary>
        /// <param name="domain"> The domain where the account resides</param>
        /// <param name="username"> The user account name</param>
        /// <param name="password"> The account password</param>
        /// <param name="attributes"> The attributes to be returned</param>
        /// <returns>Attributes specified in the request: Name don't specify the optional Value</returns>
        DataEntity WindowsGetDomainAccountAttributes(string domain, string username, string password, List<string> attributes);
    }

    public interface ICloudToPV
    {
        /// <summary>
        /// Sets a new password for a specified local account
        /// </summary>
        /// <param name="targetMachine">The machine to execute the request on</param>
        /// <param name="accountToChange">The account that the password should be changed for</param>
        /// <param name="currentPassword">Current user password</param>
        /// <param name="newPassword">The new password that the account should have</param>
        /// <returns>SetPasswordResult containing the native status code for setting the account password</returns>
        SetPasswordResult WindowsChangeLocalAccountPassword(string targetMachine, string accountToChange, string currentPassword, string newPassword);

        /// <summary>
        /// Sets a new password for a specified local account using administrative credentials.
        /// </summary>
        /// <param name="targetMachine">The machine to execute the request on</param>
        /// <param name="adminUserName">The administrative user name for the machine</param>
        /// <param name="adminUserPassword">The administrative user password for the machine</param>
        /// <param name="accountToChange">The account that the password should be changed for</param>
        /// <param name="newPassword">The new password that the account should have</param>
        /// <returns>SetPasswordResult containing the native status code for setting the account password</returns>
        SetPasswordResult WindowsSetLocalAccountPassword(string targetMachine, string adminUserName, string adminUserPassword, string accountToChange, string newPassword);

        /// <summary>
        /// Confirms that a specified host is reachable and exists in DNS;
        /// optionally checks whether the machine exists.
        /// </summary>
        /// <param name="host">The machine to try to connect to</param> 
        /// <param name="ports">The list of ports to check</param> 
        /// <returns>CheckExistsResult containing the native status code for checking the account existence</returns>
        CheckExistsResult CheckMachineExists(string host, params TcpPort[] ports);

        /// <summary>
        /// Confirms that a DNS machine entry exists
        /// </summary>
        /// <param name="host">The machine to look for in DNS</param> 
        /// <param name="ports">The list of ports to check</param> 
        /// <returns>CheckExistsResult containing the native status code for checking the account existence</returns>
        CheckExistsResult CheckServiceExists(string host, params TcpPort[] ports);

        /// <summary>
        /// Confirms that the local account with the given credentials exists on the given host
        /// (previously WindowsCheckLocalAccount)
        /// </summary>
        /// <param name="userNameToCheck">The account to check the credentials of</param>
        /// <param name="userNameToCheckPassword">The password of the account being checked</param>
        /// <param name="host">The machine to execute the account check on</param>
        /// <returns>CheckExistsResult containing the native status code for checking the account existence</returns>
        CheckExistsResult WindowsCheckUserAccountOnMachine(string userNameToCheck, string userNameToCheckPassword, string host, string loginName = null, string loginPassword = null);

        /// <summary>
        /// Confirms that the local account with the given credentials exists on the given host
        /// (previously WindowsCheckLocalAccountV2) 
        /// </summary>

        CheckExistsResult WindowsCheckUserAccountOnMachineV2(string userName, string password, string host, bool testEmptyPassword);

        /// <summary>
        /// Confirms that the local account with the given credentials exists on the given host directly through TCP transport, no IPC$ was used.
        /// </summary>
        /// <param name="host"> The machine of which the account is local</param>
        /// <param name="runAsUser"> The user used to run this operation</param>
        /// <param name="runAsPassword"> The password of the user used to run this operation</param>
        /// <param name="userName"> The account to check the credentials of</param>
        /// <param name="password"> The password of the account being checked</param>
        /// <returns></returns>
        CheckExistsResult WindowsCheckUserAccountOnMachineTCP(string host, string runAsUser, string runAsPassword, string userName, string password);

        /// <summary>
        /// Takes a host name and candidate ports, and returns a list of ints.
        /// </summary>
        List<int> PortProbe(string name, int[] ports);
        void SetPVConfig(ServerProxyConfig config);

        /// <summary>
        /// Sets enable SSH Service or not, according current policy
        /// </summary>
        /// <param name="proxyId">proxy Id of current Proxy machine</param>
        /// <param name="nativeSSHPort">native port number for ssh service</param>
        /// <param name="isEnabled">should enable SSH Service or not</param>
        void SetSSHServiceState(string proxyId, int nativeSSHPort, bool isEnabled);

        /// <summary>
        /// Sets enable RDP Service or not, according current policy
        /// </summary>
        /// <param name="proxyId">proxy Id of current Proxy machine</param>
        /// <param name="rdpNativePort">native port number for RDP service</param>
        /// <param name="isEnabled">true if service is expected to be running</param>
        void SetRDPServiceState(string proxyId, int rdpNativePort, bool isEnabled);

        /// <summary>
        /// Sets the SSH banner for non-interactive sessions (file transfer) and sessions where the client has not sent a welcome message yet.
        /// </summary>
        /// <param name="banner">SSH banner</param>
        void SetSshBanner(string banner);

        /// <summary>
        /// The session is named by its GUID in string form.
        /// </summary>
        void TerminateSession(string sessionGuid);

        void PushAuditInfo(AuditInfo auditInfo);

        /// <summary>
        /// Gets the stats.
        /// </summary>
        /// <returns></returns>
        ServerStats GetStats();

        /// <summary>
        /// Sets a new password for a specified local account, based on a working admin credential
        /// (works over the TCP transport)
        /// </summary>
        /// <param name="server">The machine to execute the request on</param>
        /// <param name="runAsUser">The user that wil execute the command</param>
        /// <param name="runAsPassword">The password of the user that will execute the command</param>
        /// <param name="user">The account that the password should be changed for</param>
        /// <param name="oldPassword">Current user password</param>
        /// <param name="newPassword">The new password that the account should have</param>
        /// <returns>SetPasswordResult containing the native status code for setting the account password</returns>
        SetPasswordResult WindowsChangeLocalAccountPasswordTCP(string server, string runAsUser, string runAsPassword, string user, string oldPassword, string newPassword);

        /// <summary>
        /// Removes a user's cached localization data
        /// </summary>
        /// <param name="userUuid">Account uuid to clear cache for</param>
        void ClearLocalizationCacheForUser(string userUuid);
    }

    /// <summary>
    /// Discovery calls the cloud makes to a connector. A paged search is opened and continued with
    /// the Paged methods and released with the matching Close method.
    /// </summary>
    public interface IDiscoveryCloudToProxy
    {
        /// <summary>
        /// Returns a long, so very large counts do not overflow.
        /// </summary>
        long CountResources(DiscoverResourcesArgument args);
        DiscoverResourcesResult PagedDiscoverResources(DiscoverResourcesArgument args);
        DiscoverSystemsResult PagedDiscoverSystems(DiscoveryBucket bucket);
        /// <summary>
        /// Takes the same argument type as the paged call, so the SearchId of the search to close
        /// goes with it.
        /// </summary>
        void ClosePagedDiscoverResources(DiscoverResourcesArgument args);
        void ClosePagedDiscoverSystems(DiscoveryBucket bucket);
        DiscoveredAccount DiscoverAccount(string username, string password, string host, string accountName);
        ProbingResult ProbeSystems(ProbingBucket bucket);
    }

    public interface IDomainAccountUnlock
    {
        /// <summary>
        /// Unlocks a specified domain account if it's locked
        /// </summary>
        /// <param name="domain">Domain that contains the account to unlock</param>
        /// <param name="admin">Administrator account allowed to unlock the user</param>
        /// <param name="adminPassword">Password of the administrator account</param>
        /// <param name="user">Domain account to unlock if it is locked</param>
        /// <returns>A Zalmevik.Cfw2.Data.DataEntity containing the native status code for unlocking the account</returns>
        DataEntity WindowsUnlockDomainAccountIfNeeded(string domain, string admin, string adminPassword, string user);

        /// <summary>
        /// This function checks if a Domain account is locked or not.
        /// </summary>
        /// <param name="domain">Domain that contains the account to unlock</param>
        /// <param name="admin">Administrator account allowed to unlock the user</param>
        /// <param name="adminPassword">Password of the administrator account</param>
        /// <param name="user">Domain account to unlock if it is locked</param>
        /// <returns>A Zalmevik.Cfw2.Data.DataEntity containing information pertinent to the account's lock status</returns>
        DataEntity WindowsIsDomainAccountLocked(string domain, string admin, string adminPassword, string user);
    }

    public interface IDomainAdministrativeAccount
    {
        /// <summary>
        /// Sets a new password for a specified domain account using administrative credentials.
        /// </summary>
        /// <param name="adminDomain">The domain that contains the admin account</param>
        /// <param name="admin">The administrative user name for the domain</param>
        /// <param name="adminPassword">The administrative user password for the domain</param>
        /// <param name="userDomain">The domain that contains the user account</param>
        /// <param name="user">The user account that the password should be changed for</param>
        /// <param name="newPassword">The new password that the account should have</param>
        /// <returns>SetPasswordResult containing the native status code for setting the account password</returns>
        SetPasswordResult WindowsSetDomainAccountPasswordV2(string adminDomain, string admin, string adminPassword, string userDomain, string user, string newPassword);

        /// <summary>
        /// Returns the specified attributes for an account.
        /// </summary>
        /// <param name="adminDomain">The domain that contains the admin account</param>
        /// <param name="adminUserName">The administrative user name for the domain</param>
        /// <param name="adminUserPassword">The administrative user password for the domain</param>
        /// <param name="userDomain">The domain where the account resides</param>
        /// <param name="username">The account to get attributes for</param>
        /// <param name="attributes">The attributes to be returned</param>
        /// <returns>Attributes specified in the request: Name don't specify the optional Value</returns>
        DataEntity WindowsGetDomainAccountAttributesV2(string adminDomain, string adminUserName, string adminUserPassword, string userDomain, string username, List<string> attributes);

        /// <summary>
        /// Unlocks a specified domain account if it's locked
        /// </summary>
        /// <param name="adminDomain">Domain that contains the admin account</param>
        /// <param name="admin">Administrator account allowed to unlock the user</param>
        /// <param name="adminPassword">Password of the administrator account</param>
        /// <param name="userDomain">Domain that contains the user account to unlock</param>
        /// <param name="user">Domain account to unlock if it is locked</param>
        /// <returns>A Zalmevik.Cfw2.Data.DataEntity containing the native status code for unlocking the account</returns>
        DataEntity WindowsUnlockDomainAccountIfNeededV2(string adminDomain, string admin, string adminPassword, string userDomain, string user);

        /// <summary>
        /// This function checks if a Domain account is locked or not.
        /// </summary>
        /// <param name="adminDomain">Domain that contains the admin account</param>
        /// <param name="admin">Administrator account allowed to unlock the user</param>
        /// <param name="adminPassword">Password of the administrator account</param>
        /// <param name="userDomain">Domain that contains the user account to unlock</param>
        /// <param name="user">Domain account to unlock if it is locked</param>
        /// <returns>A Zalmevik.Cfw2.Data.DataEntity containing information pertinent to the account's lock status</returns>
        DataEntity WindowsIsDomainAccountLockedV2(string adminDomain, string admin, string adminPassword, string userDomain, string user);
    }

    public interface IHttpForwardCloudToProxy
    {
        /// <summary>
        /// The body is sent as raw bytes with its content type. Extra headers come as one string
        /// value per name.
        /// </summary>
        HttpForwardResponse Request(string url, string httpMethod, byte[] content, string contentType, Dictionary<string, string> additionalHeaders);
    }

    public interface IOracleDatabaseCloudToProxy
    {
        /// <summary>
        /// Sets the password for an Oracle database account
        /// </summary>
        /// <param name="accountToChange">The account that the password should be changed for</param>
        /// <param name="currentPassword">The password used to connect to the database</param>
        /// <param name="newPassword">The new password that the account should have</param>
        /// <param name="host">The host address of the database server</param>
        /// <param name="port">The port being used for the database connection</param>
        /// <param name="service">The service to use to connect to the database</param>
        /// <returns>SetPasswordResult containing the native status code for setting the account password</returns>
        SetPasswordResult OracleDatabaseChangePassword(string accountToChange, string currentPassword, string newPassword, string host, int port, string service);

        /// <summary>
        /// Sets the password for an Oracle database account using administrative credentials.
        /// </summary>
        /// <param name="adminUserName">Administrative user name used to connect to the database</param>
        /// <param name="adminUserPassword">Administrative user password used to connect to the database</param>
        /// <param name="accountToChange">The account that the password should be changed for</param>
        /// <param name="newPassword">The new password that the account should have</param>
        /// <param name="host">The host address of the database server</param>
        /// <param name="port">The port being used for the database connection</param>
        /// <param name="service">The service to use to connect to the database</param>
        /// <returns>SetPasswordResult containing the native status code for setting the account password</returns>
        SetPasswordResult OracleDatabaseSetPassword(string adminUserName, string adminUserPassword, string accountToChange, string newPassword, string host, int port, string service);

        /// <summary>
        /// Checks a given Oracle database account
        /// </summary>
        /// <param name="username">The account name</param>
        /// <param name="password">The account password</param>
        /// <param name="host">The host address of the database server</param>
        /// <param name="port">The server port being used on the host</param>
        /// <param name="service">The service to use to connect to the database</param>
        /// <returns>CheckExistsReuslt containing the native status code for checking the account existence</returns>
        CheckExistsResult OracleDatabaseCheckUserAccount(string username, string password, string host, int port, string service);
    }

    public interface IPVToCloud
    {
        AuditInfo GetAuditInfo();

        List<ResourceInfo> GetResourcesByHostName(string userName, string hostName);

        List<AccountInfo> GetResourceAccountsByName(string userName, string hostName, string accountName, JumpType? jumpType);

        string GetResourceChallenge(string userName, string resourceId);

        JumpSessionDescription GetDescFromToken(string token);

        JumpSessionDescription GetDescFromParams(string userName, string resourceId, string accountName, JumpType? jumpType);

        JumpSessionDescription GetRdpDescFromToken(string token);

        void LogSessionEvent(DataEntity eventData);

        void LogDisconnectSessionEvent(DataEntity eventData);

        void LogDesktopAppLaunchEvent(DataEntity eventData);

        UserLocalizationData GetLocalizedStringsForUser(string userUuidOrName, List<string> keys);

        void SyncSessionDataWithCloud(string proxyId, ServerStats sessionsData);

        string SignData(string data);

        string GetLocalizedString(string key);
    }

    public interface IProxyGroupCloudToProxy
    {
        List<string> AddressLookup(string host);
    }

    public interface IRdpAuditCloudToProxy
    {
        RdpSessionInfo GetRdpSessionInfo(string installationName, Guid sessionGuid);

        /// <summary>
        /// At most maxFrameSetCount frame sets are asked for, starting from startTimeStamp.
        /// </summary>
        RdpFrameSetList GetRdpFrames(string installationName, Guid sessionGuid, DateTime startTimeStamp, bool backupToSnapshot, int maxFrameSetCount);
    }

    public interface IRdpCloudToProxy
    {
        SessionDetails RdpConnect(JumpSessionDescription desc, string connId);

        /// <summary>
        /// Each batch carries a sequence number, so the receiver can keep the batches in order.
        /// </summary>
        void RdpData(string connId, DataEntity[] data, long sequenceNumber);

        void RdpClose(string connId);

        bool SessionKeepAlive(string connId);

        void WatchSession(string sessionId);
    }

    public interface IRdpProxyToCloud
    {
        /// <summary>
        /// Sends data in the reverse direction with a sequence number. There is a plain form and a
        /// Sync form with the same signature.
        /// </summary>
        void RdpDataToClient(string connId, DataEntity[] data, long sequenceNumber);

        void RdpDataToClientSync(string connId, DataEntity[] data, long sequenceNumber);

        void RdpDisconnect(string connId);
    }

    public interface IRdpRemoteAppCloudToProxy
    {
        /// <summary>
        /// Opens an RDP session to a proxy for App remoting
        /// </summary>
        /// <param name="desc">Description of the target host</param>
        /// <param name="connId">The proxy session ID</param>
        /// <returns>details about the session</returns>
        SessionDetails RdpConnect(JumpSessionDescription desc, string connId);
    }

    public interface IRdpSession
    {
        void Close(string reason);

        void Disconnect();
    }

    public interface IRoboTyperCloudToProxy
    {
        /// <summary>
        /// Requests that the proxy creates an NSH connection which can be used with RTSend, RTExpect and RTClose
        /// </summary>
        /// <param name="connId">A unique ID for this connection (usually a GUID)</param>
        /// <param name="desc">Details of where the connection is to be created, and for whom</param>
        /// <returns></returns>
        string RTConnect(string connId, JumpSessionDescription desc);

        /// <summary>
        /// Sends data to an NSH connection node (which was previously opened on a proxy with RTConnect)
        /// </summary>
        /// <param name="connId">The unique ID for this connection</param>
        /// <param name="data">The command string to send to the unix host</param>
        /// <param name="eat">Whether to eat the command echo (which the remote host will echo back to the SSH stream)</param>
        void RTSend(string connId, string data, bool eat);

        /// <summary>
        /// Waits for text strings to appear in an NSH connection's output stream and returns content read to that point.
        /// </summary>
        /// <param name="connId">The unique ID for this connection</param>
        /// <param name="exprs">Regular expressions to match against the output stream</param>
        /// <param name="truncate">Whether to truncate the output to the result that matched</param>
        /// <param name="readTimeout">The overall timeout</param>
        /// <returns>RTExpectReply instance</returns>
        RTExpectReply RTExpect(string connId, string[] exprs, bool truncate, int readTimeout);

        /// <summary>
        /// Waits for text strings to appear in an NSH connection's output stream and returns content read to that point.
        /// </summary>
        /// <param name="connId">The unique ID for this connection</param>
        /// <param name="exprs">Regular expressions to match against the output stream</param>
        /// <param name="truncate">Whether to truncate the output to the result that matched</param>
        /// <param name="readTimeout">The read timeout</param>
        /// <param name="overallTimeout">The overall timeout</param>
        /// <returns>RTExpectReply instance</returns>
        RTExpectReply RTExpect(string connId, string[] exprs, bool truncate, int readTimeout, int overallTimeout);

        /// <summary>
        /// Ends a connection opened with RTConnect. The same connId must be used for every call on
        /// that connection.
        /// </summary>
        void RTClose(string connId);
    }

    public interface ISAPAseCloudToProxy
    {
        SetPasswordResult SAPAseChangePassword(
            string accountToChange,
            string currentPassword,
            string newPassword,
            string host,
            int port);

        SetPasswordResult SAPAseSetPassword(
            string adminUserName,
            string adminUserPassword,
            string accountToChange,
            string newPassword,
            string host,
            int port);

        CheckExistsResult SAPAseCheckUserAccount(
            string username,
            string password,
            string host,
            int port);
    }

    public interface ISqlServerCloudToProxy
    {
        /// <summary>
        /// Sets a new password for a specified local account
        /// </summary>
        /// <param name="accountToChange">The account that the password should be changed for</param>
        /// <param name="currentPassword">Current user password</param>
        /// <param name="newPassword">The new password that the account should have</param>
        /// <param name="host">The machine to execute the request on</param>
        /// <param name="instance">The instance to log into</param>
        /// <param name="port">The port to use when connecting to the instance</param>
        /// <returns>SetPasswordResult containing the native status code for setting the account password</returns>
        SetPasswordResult SQLServerChangePassword(string accountToChange, string currentPassword, string newPassword, string host, string instance, int port);

        /// <summary>
        /// Sets a new password for a specified local account using administrative credentials.
        /// </summary>
        /// <param name="adminUserName">The administrative user name for the machine</param>
        /// <param name="adminUserPassword">The administrative user password for the machine</param>
        /// <param name="accountToChange">The account that the password should be changed for</param>
        /// <param name="newPassword">The new password that the account should have</param>
        /// <param name="host">The machine to execute the request on</param>
        /// <param name="instance">The instance to log into</param>
        /// <param name="port">The port to use when connecting to the instance</param>
        /// <returns>SetPasswordResult containing the native status code for setting the account password</returns>
        SetPasswordResult SQLServerSetPassword(string adminUserName, string adminUserPassword, string accountToChange, string newPassword, string host, string instance, int port);

        /// <summary>
        /// Confirms that the local account with the given credentials exists on the given host
        /// </summary>
        /// <param name="username">The account to check the credentials of</param>
        /// <param name="password">The password of the account being checked</param>
        /// <param name="host">The machine to execute the account check on</param>
        /// <param name="instance">The instance to log into</param>
        /// <param name="port">The port to use when connecting to the instance</param>
        /// <returns>CheckExistsResult containing the native status code for checking the account existence</returns>
        CheckExistsResult SQLServerCheckUserAccount(string username, string password, string host, string instance, int port);
    }

    public interface ISshAuditCloudToProxy
    {
        SshSessionInfo GetSshSessionInfo(string installationName, Guid sessionGuid);

        /// <summary>
        /// Returns at most maxFrameCount frames, starting from startTimeStamp.
        /// </summary>
        SshFrameSet GetSshFrames(string installationName, Guid sessionGuid, DateTime startTimeStamp, bool backupToSnapshot, int maxFrameCount);
    }

    public interface ISshCloudToProxy
    {
        SessionDetails SshConnect(JumpSessionDescription desc, string connId);

        SessionDetails SshSendContinuationResponse(string connId, string response);

        /// <summary>
        /// The seq argument orders the data chunks of one connection.
        /// </summary>
        void SshDataToUnix2(string connId, byte[] data, int seq);

        void SshClose(string connId);

        /// <summary>
        /// The height is given before the width.
        /// </summary>
        void SshResize(string connId, int newHeight, int newWidth);

        bool SshSessionKeepAlive(string connId);

        bool SshHeartBeat(string connId);

        void WatchSession(string sessID);
    }

    public interface ISshExecute
    {
        /// <summary>
        /// Opens SSH execution channel to the given host
        /// </summary>
        /// <param name="desc">session descriptor</param>
        /// <param name="connid">session ID</param>
        void OpenExecuter(JumpSessionDescription desc, string connid);

        /// <summary>
        /// Executes a command on the opened SSH connection
        /// </summary>
        /// <param name="command">command to execute</param>
        /// <param name="connid">session ID</param>
        /// <returns>command execution result</returns>
        SshExecResult Execute(string command, string connid);

        /// <summary>
        /// Closes the SSH connection
        /// </summary>
        /// <param name="connid">session ID</param>
        void Close(string connid);
    }

    public interface ISshProxyToCloud
    {
        /// <summary>
        /// The seq argument orders the chunks sent to the terminal.
        /// </summary>
        void SshDataToTerminal(string connId, byte[] data, int seq);

        void SshHeartBeatToTerminal(string connId);

        void SshDisconnect(string connId, SSHConnectionCloseReason reason);

        void SshDisconnectWithSessionDetails(string connId, SSHConnectionCloseReason reason, SessionDetails sessionDetails);

        [Obsolete("Deprecated. Kept for backward compatibility (it was called from connector - SshJumperChannel to cloud).")]
        void SshDisconnectWithJumpType(string connId, SSHConnectionCloseReason reason, JumpType? customJumpType);
    }

    public interface ISshSession
    {
        void Close(SSHConnectionCloseReason reason);

        void AnnounceClose();

        void AnnounceDisconnect();
    }

    public interface IUdpForwardCloudToProxy
    {
        /// <summary>
        /// The socket options are passed in settings, keyed by UdpClientSettings.
        /// </summary>
        UdpForwardResponse Request(string host, int port, byte[] payload, DataEntity settings);
    }

    public interface IWinRM
    {
        /// <summary>
        /// Runs a Powershell command on a remote WinRM session and returns the result set
        /// </summary>
        /// <param name="desc">JumpSessionDescription containing the following fields
        ///     UserName - the account to use to connect to the remote session
        ///     Password - the password of UserName
        ///     HostName - the machine to execute the command against
        ///     Domain - the domain to authenticate UserName with, null if UserName is a local account
        ///     Port - the port to connect to the remote machine with, use -1 for default:5985
        /// </param>
        /// <param name="script">the PowerShell command to execute</param>
        /// <param name="args">Arguments passed to the PowerShell command in a dictionary named parameters</param>
        /// <returns></returns>
        Hashtable ExecuteScript(JumpSessionDescription desc, string script, Dictionary<string, object> args);
    }

    /// <summary>
    /// Flags, so options can be combined. For example, DoNotExpandEnvironmentNames | View32 = 3.
    /// None (0) keeps the default behaviour.
    /// </summary>
    [Flags]
    public enum WinRegistryOptions
    {
        None = 0,
        DoNotExpandEnvironmentNames = 1 << 0,
        View32 = 1 << 1
    }

    public interface IWinRegistry
    {
        /// <summary>
        /// One result is returned per requested value name. Options change how the values are read.
        /// </summary>
        WinRegistryResult[] GetValues(string user, string password, string host, RegistryHive hive, string keyName, string[] valueNames, WinRegistryOptions options);
    }

    public interface IWinService
    {
        /**
       * Tries to fetch the status of the given service ON THE GIVEN HOST IF IT'S REMOTE.
       *
       * The host name will only be used to check windows service status.
       * The user/pwd is the user used to query the service, while the other two is the service configuration
       * to be retrieved
       */
        DataEntity GetServiceStatus(string user, string password, string host, string service);
        List<DataEntity> GetServices(string user, string password, string host);
        /// <summary>
        /// When sync is true, timeout bounds the wait.
        /// </summary>
        void Stop(string user, string password, string host, string service, bool sync, TimeSpan timeout);
        void Start(string user, string password, string host, string service, bool sync, TimeSpan timeout);
        /// <summary>
        /// Unlike Stop and Start, Restart has no sync flag, only a timeout.
        /// </summary>
        void Restart(string user, string password, string host, string service, TimeSpan timout);
        /// <summary>
        /// The first user and password authorise the call. newUser and newPass become the service's
        /// own credentials.
        /// </summary>
        void SetCreds(string user, string password, string host, string service, string newUser, string newPass);
    }

    public interface IWindowsIISManagementCloudToProxy
    {
        DataEntity StartApplicationPool(string pool, string username, string password, string host, string domain);
        DataEntity RestartApplicationPool(string pool, string username, string password, string host, string domain);
        DataEntity StopApplicationPool(string pool, string username, string password, string host, string domain);
        DataEntity GetApplicationPool(string pool, string username, string password, string host, string domain);
        DataEntity GetApplicationPools(string username, string password, string host, string domain);
        /// <summary>
        /// username and password authorise the call. poolUserName and poolUserPassword become the
        /// pool's identity.
        /// </summary>
        DataEntity SetApplicationPoolCredential(string pool, string username, string password, string host, string domain, string poolUserName, string poolUserPassword);
    }

    /// <summary>
    /// Bit flags, so a caller can ask for several logon types at once. For example, Password | S4U
    /// = 3.
    /// </summary>
    [Flags]
    public enum WindowsScheduledTaskLogonType
    {
        None = 0,
        Password = 1 << 0,
        S4U = 1 << 1,
        InteractiveToken = 1 << 2,
        Group = 1 << 3,
        ServiceAccount = 1 << 4,
        InteractiveTokenOrPassword = 1 << 5
    }

    public interface IWindowsScheduleTasksCloudToProxy
    {
        /// <summary>
        /// The types argument is a flags value, so one call can cover several logon types.
        /// </summary>
        DataEntity GetScheduledTasks(string username, string password, string host, string domain, WindowsScheduledTaskLogonType types);
        DataEntity GetScheduledTask(string taskPath, string username, string password, string host, string domain);
        DataEntity EnableTask(string taskPath, string username, string password, string host, string domain);
        DataEntity DisableTask(string taskPath, string username, string password, string host, string domain);
        DataEntity StopTask(string taskPath, string username, string password, string host, string domain);
        /// <summary>
        /// username and password authorise the call. taskUser and taskUserPassword become the
        /// task's run-as account.
        /// </summary>
        DataEntity SetCreds(string taskPath, string username, string password, string host, string domain, string taskUser, string taskUserPassword);
    }

    public interface IZoneRoleWorkflow
    {
        List<ZoneRole> GetAllRoles(Connection conn);
        List<string> GetAllHierarchicalZones(Connection conn);
        List<ZoneRole> GetAllRolesForZone(Connection conn, string zoneKey);
        void CreateAssignment(Connection conn, RoleAssignment assignment);
        void CreateAssignmentWithDN(Connection conn, RoleAssignment assignment);
        /// <summary>
        /// Returns the number of assignments as a long.
        /// </summary>
        long DeleteExpiredAssignments(Connection conn);
        long GetZoneStatusForComputer(Connection conn, string fqdn);
        List<long> GetZoneStatusForComputers(Connection conn, List<string> fqdnList);
        ZoneRole GetRoleByQualifiedName(Connection conn, string qualifiedName);
        string GetComputerZoneDn(Connection conn, string fqdn);
    }

    /// <summary>
    /// Members are numbered by position from 0, so inserting a member anywhere but the end changes
    /// the numbers of all members after it.
    /// </summary>
    public enum JumpType { Ssh, Rdp, Web, XCmd, Vnc, NativeSsh, NativeRdp, FileTransfer, Env, NotSupported, FILE_TRANSFER, RDP, RDP_DIRECT_CONNECT, REMOTEAPP, SSH, SSH_CLI, SSH_DIRECT_CONNECT, SSH_EXEC, SSH_REMOTE_AUTH_FANOUT, SSH_REMOTE_AUTH_PASSTHROUGH, Sftp, SftpTunnel, SshShell, TerminalBroker }
    public enum LoggingLevel { None, Fatal, Error, Warn, Info, Debug }
    public enum PasswordChangeStatus { NotStarted, InProgress, PendingCommit, Success, Failure }
    /// <summary>
    /// The values are set explicitly as 1 and 2, and there is no member for 0.
    /// </summary>
    public enum RdpFrameType { IFrame = 0x1, PFrame = 0x2 }
    /// <summary>
    /// The underlying type is byte, and the numbering starts at 1, so 0 has no name.
    /// </summary>
    public enum RdpPixelFormat : byte { Mapped1Byte = 1, Raw2Byte555 = 2, Raw2Byte565 = 3, Raw4Byte888 = 4 }
    public enum SSHConnectionCloseReason { Normal, Shutdown, Terminate, Disconnected, Error, Terminated, ProxyServerShutdown, AdminSystemShutdown, CLIENT_CLOSE }
    public enum ScopeType { Zone, Computer, ComputerRole }
    /// <summary>
    /// Errors are negative and success is 0, so a value below zero marks a failure.
    /// </summary>
    public enum SessionErrorCode { NoError = 0, ServerQueueFull = -1, SendDataTimedout = -2 }
    public enum SessionEvent {
        EventCaller, AccountId, AccountName, CloudUser, Message, Success, HostID,
        ComputerName, ComputerID, ComputerFQDN, JumpType, SessionGuid, State,
        AuditState, AuditId, DesktopAppId,
        eventType,
        accountId,
        hostId,
        cloudUser,
        message,
        isLoginValid,
        username,
        hostName,
        serviceId,
        serviceUri,
        protocol,
        sessionGuid
    }
    public enum SessionStartState { OK, Error, CredsError, PermissionDenied, PasswordBeingChanged, ConnectorNotFound, STARTED, FAILED_AUTHORIZATION, FAIL_TO_START, Successful, Failure, FailedToStart, AuthenticationFailure, PasswordFailure, PermissionFailure, MfaSuccess, MfaAuthenticationFailure, MfaPermissionDenied, MfaUnknownFailure }
    /// <summary>
    /// Unknown is -1, so default(SessionState) is InProgress (0), not Unknown.
    /// </summary>
    public enum SessionState { Unknown = -1, InProgress = 0, Terminated = 1, Disconnected = 2, Completed = 3, Success, Disconnect, FINISHED }

    /// <summary>
    /// Backed by short. The two defaults are negative, and Black follows on at 0, so White is 7.
    /// </summary>
    public enum SshColor : short
    {
        DefaultBackground = -2,
        DefaultForeground = -1,
        Black,
        Red,
        Green,
        Yellow,
        Blue,
        Magenta,
        Cyan,
        White
    }

    /// <summary>
    /// The values are explicit and 2 is not used. Keep each number as it is when adding members.
    /// </summary>
    public enum SshFrameType { Snapshot = 0, Resize = 1, Output = 3 }
    public enum ThrowBehavior { NoThrow, Throw }
    public enum UdpClientSettings { SendTimeout, ReceiveTimeout, ReceiveBufferSize, Ttl }
    public enum UdpResponseInfo { Address, Port }
    public enum ZoneRoleType { Generic, Windows, Unix, Mixed, PamDelegation, WorkstationRole }
}
