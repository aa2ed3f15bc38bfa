namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Event ids of the "DirectAuthorize - Windows" audit trail category that the client tools send
    /// (same numbering as the server suite's copy of this list).
    /// </summary>
    internal enum AuditEventId
    {
        JoinToZoneSuccess = 21,
        JoinToZoneFailure = 22,
        LeaveFromZoneSuccess = 23,
        LeaveFromZoneFailure = 24,
        AddRoleSuccess = 25,
        AddRoleFailure = 26,
        AddRoleAssignmentSuccess = 27,
        AddRoleAssignmentFailure = 28
    }
}
