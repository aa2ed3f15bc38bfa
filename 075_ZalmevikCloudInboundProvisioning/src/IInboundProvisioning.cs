namespace Zalmevik.Cloud.InboundProvisioning.Interfaces
{
    /// <summary>
    /// standard interface of inbound provisioning.
    /// </summary>
    public interface IInboundProvisioning
    {
        /// <summary>
        /// Creates, updates and assigns groups to a user in AD.
        /// </summary>
        /// <param name="provisionUserParam">ProvisionUserParam, an input parameter.</param>
        /// <param name="provisionUserParamForCreate">ProvisionUserParam to use for creating a user alternatively.</param>
        /// <returns>ProvisionUserResult, contains output of calling user API.</returns>
        ProvisionUserResult ProvisionUser(ProvisionUserParam provisionUserParam, ProvisionUserParam provisionUserParamForCreate = null);
        /// <summary>
        /// Deletes a user in AD.
        /// </summary>
        /// <param name="provisionUserParam">Parameter of calling user API.</param>
        /// <returns>Result of calling user API.</returns>
        ProvisionUserResult DeprovisionUser(ProvisionUserParam provisionUserParam);

        /// <summary>
        /// Assign groups to a user (or group) in AD.
        /// </summary>
        /// <param name="assignUserGroupsParam">Parameter of calling user API.</param>
        /// <returns>Result of calling user API.</returns>
        AssignUserGroupsResult AssignUserGroups(AssignUserGroupsParam assignUserGroupsParam);

        /// <summary>
        /// Peform creating, updating and assigning groups to a user in AD.
        /// </summary>
        /// <param name="provisionUserParam">ProvisionUserParam, an input parameter.</param>
        /// <param name="provisionUserParamForCreate">Passed to ProvisionUserParam when creating new user.</param>
        /// <returns>ProvisionUserResult, contains output of calling user API.</returns>
        ProvisionUserResult PreviewProvisionUser(ProvisionUserParam provisionUserParam, ProvisionUserParam provisionUserParamForCreate = null);
        /// <summary>
        /// Peform deleting a user in AD.
        /// </summary>
        /// <param name="provisionUserParam">Parameter of calling user API.</param>
        /// <returns>Result of calling user API.</returns>
        ProvisionUserResult PreviewDeprovisionUser(ProvisionUserParam provisionUserParam);

        /// <summary>
        /// Peform assigning user to groups in AD.
        /// </summary>
        /// <param name="assignUserGroupsParam">Parameter of calling user API.</param>
        /// <returns>Result of calling user API.</returns>
        AssignUserGroupsResult PreviewAssignUserGroups(AssignUserGroupsParam assignUserGroupsParam);
    }

    /// <summary>
    /// standard interface of AD implementation of inbound provisioning.
    /// </summary>
    public interface IInboundProvision
    {
        /// <summary>
        /// Find out matching user based on specified condition such as ADUserId.
        /// </summary>
        /// <param name="userParam">Input parameter.</param>
        /// <returns>The result of execution.</returns>
        ProvisionUserResult FindCandidate(ProvisionUserParam userParam);
        /// <summary>
        /// Find user by key, and modify with specified properties.
        /// </summary>
        /// <param name="userParam">Input parameter.</param>
        /// <returns>The result of execution.</returns>
        ProvisionUserResult UpdateUser(ProvisionUserParam userParam);
        /// <summary>
        /// Create new user.
        /// </summary>
        /// <param name="userParam">Input parameter.</param>
        /// <returns>The result of execution.</returns>
        ProvisionUserResult CreateUser(ProvisionUserParam userParam);
        /// <summary>
        /// Assign groups to a user (or group).
        /// </summary>
        /// <param name="assignUserGroupsParam">Input parameter.</param>
        /// <returns>The result of execution.</returns>
        AssignUserGroupsResult AssignUserGroups(AssignUserGroupsParam assignUserGroupsParam);
        /// <summary>
        /// Deletes a user.
        /// </summary>
        /// <param name="provisionUserParam">Input parameter.</param>
        /// <returns>The result of execution.</returns>
        ProvisionUserResult DeprovisionUser(ProvisionUserParam provisionUserParam);

        /// <summary>
        /// Find user by key, and preview with specified properties.
        /// </summary>
        /// <param name="userParam">Input parameter.</param>
        /// <returns>The result of execution.</returns>
        ProvisionUserResult PreviewUpdateUser(ProvisionUserParam userParam);
        /// <summary>
        /// Preview new user.
        /// </summary>
        /// <param name="userParam">Input parameter.</param>
        /// <returns>The result of execution.</returns>
        ProvisionUserResult PreviewCreateUser(ProvisionUserParam userParam);
        /// <summary>
        /// Preview assigning groups to a user (or group).
        /// </summary>
        /// <param name="assignUserGroupsParam">Input parameter.</param>
        /// <returns>The result of execution.</returns>
        AssignUserGroupsResult PreviewAssignUserGroups(AssignUserGroupsParam assignUserGroupsParam);
        /// <summary>
        /// Preview deleting a user.
        /// </summary>
        /// <param name="provisionUserParam">Input parameter.</param>
        /// <returns>The result of execution.</returns>
        ProvisionUserResult PreviewDeprovisionUser(ProvisionUserParam provisionUserParam);
    }
}
