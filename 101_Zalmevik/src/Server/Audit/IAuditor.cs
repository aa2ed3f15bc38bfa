namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// Defines the player types.
    /// </summary>
    public enum PlayerType
    {
        /// <summary>
        /// -1 is kept for an unknown player so that 0 stays WindowsPlayer.
        /// </summary>
        Unknown = -1,
        WindowsPlayer = 0,
        UnixPlayer
    }

    /// <summary>
    /// Defines possible audit states.
    /// </summary>
    public enum SessionDataStatus
    {
        /// <summary>
        /// Complete audit capture
        /// </summary>
        DataIsCompleted,

        /// <summary>
        /// Mount for audit data in session cannot be found
        /// </summary>
        SomeDataIsMissing,

        /// <summary>
        /// Relevant agent does not capture for this session
        /// </summary>
        NoDataIsCapturedForThisSessionYet,

        /// <summary>
        /// No data was found in audit database as expected.
        /// </summary>
        DataNotFound,

        /// <summary>
        /// No audit store database found in audit session table.
        /// </summary>
        NoAuditStoreDatabaseAvailable,

        /// <summary>
        /// There are audit store databases available.
        /// </summary>
        MultipleAuditStoreAvailable,

        /// <summary>
        /// Auditing is disabled for that user/computer.
        /// </summary>
        DoNotAudit,

        /// <summary>
        /// Session does not exist in the audit store database.
        /// </summary>
        SessionDoesNotExist,

        /// <summary>
        /// Session is only accessible to the user who initiatedJIT request
        /// </summary>
        SessionAccessProhibited
    }

    /// <summary>
    /// Defines auditor interface for proxy.
    /// </summary>
    public interface IAuditor
    {
        bool IsAuditing { get; }

        string InstallationName { get; }

        /// <summary>
        /// Opens an auditing session for SSH traffic described by the session info.
        /// </summary>
        ISshAuditSession CreateSshSession(AuditSessionInfo auditSessionInfo);

        IRdpAuditSession CreateRdpSession(AuditSessionInfo auditSessionInfo);

        /// <summary>
        /// The success and failure calls record logon and role changes in the audit trail, passing
        /// the error text on failure.
        /// </summary>
        void AuditTrailLogonSuccess(AuditSessionInfo auditSessionInfo);

        void AuditTrailLogonFailure(AuditSessionInfo auditSessionInfo, string failureReason);

        void AuditTrailAddRoleAssignmentToComputerSuccess(RoleAssignmentInfo roleAssignmentInfo);

        void AuditTrailAddRoleAssignmentToComputerFailure(RoleAssignmentInfo roleAssignmentInfo, string error);

        void AuditTrailDeleteRoleAssignmentFromComputerSuccess(RoleAssignmentInfo roleAssignmentInfo);

        void AuditTrailDeleteRoleAssignmentFromComputerFailure(RoleAssignmentInfo roleAssignmentInfo, string error);

        void Stop();
    }

    /// <summary>
    /// Audits SSH session to the audit store.
    /// </summary>
    public interface ISshAuditSession
    {
        AuditSessionInfo AuditSessionInfo { get; }

        string SessionId { get; }
        /// <summary>
        /// Takes the banner text to show at the start of the session.
        /// </summary>
        void Start(string daBanner = null);

        void RecordInput(string input);

        void RecordOutput(string output);

        /// <summary>
        /// Records a change in terminal size.
        /// </summary>
        void Resize(int width, int height);

        void CloseSession();
    }
}
