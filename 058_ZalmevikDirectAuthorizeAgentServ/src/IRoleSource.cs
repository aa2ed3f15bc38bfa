using System.Collections.Generic;
using System.Linq;

using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Backing store the role provider reads zones, assignments, assignees, role definitions and
    /// rights from. The batch lookups return one Result per requested key, holding either the value
    /// or an error for that key, so a single failed key does not fail the whole batch. Callers must
    /// check each result. GetZone returns null for a zone handle that does not exist.
    /// GetAllAssignments returns every assignment in one zone, while GetRoleAssignments looks
    /// assignments up by assignee SID across zones. Assignees are looked up within a given zone.
    /// </summary>
    public interface IRoleSource
    {
        /// <summary>
        /// Get a zone from the store.
        /// </summary>
        /// <param name="zoneHandle">zone handle of the zone to retrieve</param>
        /// <returns>the zone, or null if it does not exist</returns>
        Zone GetZone(string zoneHandle);

        /// <summary>
        /// Get assignments for assignees with the given SIDs.
        /// </summary>
        /// <param name="sids">sids to retrieve assignements for</param>
        /// <returns>enumeration containing a result for each given SID. Result contains assignments if successful, or an error otherwise</returns>
        IEnumerable<Result<SerializableSid, RoleAssignmentList>> GetRoleAssignments(IEnumerable<SerializableSid> sids);

        /// <summary>
        /// Get all the assignments within the given zone
        /// </summary>
        /// <param name="zoneHandle">zone containing the assignments</param>
        /// <returns>the set of all assignments within the zone</returns>
        RoleAssignmentList GetAllAssignments(string zoneHandle);

        /// <summary>
        /// Get assignees in the given zone for the given handles.
        /// </summary>
        /// <param name="zoneHandle">zone containing the assignees</param>
        /// <param name="assigneeHandles">handles of the assignees to retrieve</param>
        /// <returns>enumeration containing a result for each given handle. Result contains assignee if successful, or an error otherwise</returns>
        IEnumerable<Result<string, Assignee>> GetAssignees(string zoneHandle, IEnumerable<string> assigneeHandles);

        /// <summary>
        /// Get roles for the given handles.
        /// </summary>
        /// <param name="roleHandles">handles of the roles to retrieve</param>
        /// <returns>enumeration containing a result for each given handle. Result contains role if successful, or an error otherwise</returns>
        IEnumerable<Result<string, RoleDefinition>> GetRoleDefinitions(IEnumerable<string> roleHandles);

        /// <summary>
        /// Get rights for the given handles.
        /// </summary>
        /// <param name="rightHandles">handles of the rights to retrieve</param>
        /// <returns>enumeration containing a result for each given handle. Result contains right if successful, or an error otherwise</returns>
        IEnumerable<Result<string, Right>> GetRights(IEnumerable<string> rightHandles);
    }
}
