/*
 * Records one role assignment attempt and renders it two ways: as an audit-trail parameter string
 * and as a readable line. The constructor fixes the process ID and the assigner type, and it
 * passes most text fields through Utilities.NoneIfNullOrEmpty.
 */
using Zalmevik.Garratia;

namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// Role assignment information.
    /// </summary>
    public class RoleAssignmentInfo
    {
        public int    PID;
        public string Assigner;
        public string AssignerSid;
        public string AssignerType;
        public string ResourceName;
        public string ZoneName;
        public string RoleName;
        public string Assignee;
        public bool   Success;

        public RoleAssignmentInfo(string assigner, string assignerSid, string resourceName, string zoneName, string roleName, string assignee, bool success)
        {
            // The Process object is disposed at once, and only its ID is kept.
            using (System.Diagnostics.Process currentProc = System.Diagnostics.Process.GetCurrentProcess())
            {
                PID = currentProc.Id;
            }
            Assigner = Utilities.NoneIfNullOrEmpty(assigner);
            // AssignerSid is stored as given; only ToString passes it through NoneIfNullOrEmpty.
            AssignerSid = assignerSid;
            AssignerType = "CPS";
            ResourceName = Utilities.NoneIfNullOrEmpty(resourceName);
            ZoneName = Utilities.NoneIfNullOrEmpty(zoneName);
            RoleName = Utilities.NoneIfNullOrEmpty(roleName);
            Assignee = Utilities.NoneIfNullOrEmpty(assignee);
            Success = success;
        }

        public string ToParametersString()
        {
            // The SID is not part of this string. Success becomes SUCCESS or FAILED, and the
            // source is always WorkflowEngine.
            return Zalmevik.DirectAudit.AuditTrail.AuditTrailUtil.ConvertToString(PID, "WorkflowEngine", Assigner,
                AssignerType, Success ? "SUCCESS" : "FAILED", ResourceName, ZoneName, RoleName, Assignee);
        }

        public override string ToString()
        {
            return string.Format("PID: {0} Assigner: {1} AssignerSid: {2} AssignerType: {3} ResourceName: {4} ZoneName: {5} RoleName: {6} Assignee: {7} Success: {8}",
                PID, Assigner, Utilities.NoneIfNullOrEmpty(AssignerSid), AssignerType, ResourceName, ZoneName, RoleName, Assignee, Success);
        }
        
    }
}
