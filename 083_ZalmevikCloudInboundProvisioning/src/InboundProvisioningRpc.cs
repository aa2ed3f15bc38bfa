/*
 * Provisions Active Directory user accounts: finding a candidate, creating, updating with rename
 * or move, deleting, and assigning groups. Create, update, delete and group assignment each have a
 * preview variant that passes isPreview to a shared helper. Each helper opens an SPHelperContext
 * from the admin credentials, read-only when previewing, and clears AdminPassword from the
 * parameter. It then resolves directory objects and fills a result with Status, Substatus and, on
 * exceptions, the error text. Create and update build their attribute changes through
 * ComputeChangedProperties, limited to PropertiesToSet. Group assignment skips groups the user
 * already belongs to and stops looking up groups once a time threshold passes.
 */
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.InboundProvisioning.Interfaces;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Text;

namespace Zalmevik.Cloud.InboundProvisioning.Plugin
{
    /// <summary>
    /// Every public method returns a result object built by its helper, and each helper catches
    /// both SPHelperException and Exception around its directory work, turning them into Failed
    /// with a substatus, ErrorMessage and ExceptionString. The preview variants reuse the same
    /// helpers with isPreview true. Lookups and policy checks therefore run the same way, and only
    /// the write calls (AddUser, ModifyUser, ModifyUserDn, DeleteUser, AddToGroup) are skipped.
    /// </summary>
    public class InboundProvisioningRpc : CloudOnlyRpcController, IInboundProvision
    {
        #region Find, Update, Create
        /// <summary>
        /// Shared by all instances. Most messages go out at debug level; missing users, a missing
        /// manager, failed deletes and refused renames or moves are logged as warnings.
        /// </summary>
        private static readonly ILog s_logger = LogManager.GetLogger("InboundProvisioningRpc");

        /// <summary>
        /// Bit mask for the disable flag in userAccountControl. ComputeUserAccountControl sets or
        /// clears only this bit: 512 | 2 = 514 disables, and 514 &amp; ~2 = 512 enables.
        /// </summary>
        private const int UF_ACCOUNTDISABLE = 2;
        /// <summary>
        /// Written as the whole userAccountControl value when a user is created, or when an
        /// existing entry has no userAccountControl attribute.
        /// </summary>
        private const int UF_NORMAL_ACCOUNT = 512;

        /// <summary>
        /// Finds an existing user through DetermineUser on a context that is always read-only,
        /// whatever the caller intends. On a match it returns that user's guid and DN.
        /// </summary>
        public ProvisionUserResult FindCandidate(ProvisionUserParam userParam)
        {
            // Status starts as Failed, so any path that does not set it reports
            // failure.
            ProvisionUserResult provisionUserResult = CreateProvisionUserResult(userParam);

            // Find the user. 
            try
            {
                // The context is disposed at the end of the using block. GetSPHelperContext has
                // already nulled AdminPassword on userParam by the time this line completes.
                using (SPHelperContext context = GetSPHelperContext(userParam, true))
                {
                    // Null when UserDeterminationMethods is null or when no listed method finds a
                    // user.
                    SerializedDirectoryEntry user = DetermineUser(context, userParam);

                    if (user != null)
                    {
                        // The guid of the found entry is reported, not the ADUserId from the
                        // request, which is only used in the log lines below.
                        provisionUserResult.ADUserId = user.Guid.ToString();
                        // Only the first distinguishedName value is taken; the indexing assumes
                        // the entry carries that attribute.
                        provisionUserResult.UserDn = user.Properties["distinguishedName"][0];
                        provisionUserResult.Status = ProvisionUserStatusCode.Succeeded;
                    }
                    else
                    {
                        // Finding no candidate is reported as Failed with no
                        // substatus, unlike the not-found substatus set by the catch blocks.
                        provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                    }
                }
            }
            catch (SPHelperException epex)
            {
                // SPHelperException carries a StatusCode that GetProvisionUserSubstatusCode maps
                // to a specific substatus such as InvalidCredential. Any other code falls back to
                // UserNotFound.
                s_logger.DebugFormat("FindCandidate: Failed to find candidate of guid {0}, dn: {1} due to SPHelperException: {2}"
                    , userParam.ADUserId, userParam.ExpectedUserDn, epex);
                provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                provisionUserResult.Substatus = GetProvisionUserSubstatusCode(epex, ProvisionUserSubstatusCode.UserNotFound);
                // ErrorMessage is preferred when the exception supplies one; otherwise the plain
                // exception message is used.
                provisionUserResult.ErrorMessage = epex.ErrorMessage ?? epex.Message;
                provisionUserResult.ExceptionString = epex.ToString();
            }
            catch (Exception ex)
            {
                // Any other exception is reported with the fixed UserNotFound substatus and the
                // exception's own message and full text.
                s_logger.DebugFormat("FindCandiate: Failed to find candidate of guid {0}, dn: {1} due to exception: {2}"
                    , userParam.ADUserId, userParam.ExpectedUserDn, ex);
                provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                provisionUserResult.Substatus = ProvisionUserSubstatusCode.UserNotFound;
                provisionUserResult.ErrorMessage = ex.Message;
                provisionUserResult.ExceptionString = ex.ToString();
            }

            return provisionUserResult;
        }

        /// <summary>
        /// Runs the full update path on a read-only context. Attribute changes, domain checks and
        /// rename or move rules are all evaluated, but nothing is written, and success reports
        /// WillModifyUser.
        /// </summary>
        public ProvisionUserResult PreviewUpdateUser(ProvisionUserParam userParam)
        {
            return UpdateUserHelper(userParam, true);
        }

        /// <summary>
        /// Writes attribute changes and any rename or move. Success reports UserModified.
        /// </summary>
        public ProvisionUserResult UpdateUser(ProvisionUserParam userParam)
        {
            return UpdateUserHelper(userParam, false);
        }

        /// <summary>
        /// Steps run in a fixed order: resolve the user by ADUserId, refuse a cross-domain target
        /// unless allowed, compute the changed attributes, write them, then rename or move. Because
        /// ModifyUser runs before RenameOrMoveUser, a refused or failed rename leaves the attribute
        /// changes already written while the result reports Failed.
        /// </summary>
        private ProvisionUserResult UpdateUserHelper(ProvisionUserParam userParam, bool isPreview)
        {
            // Starts as Failed, so the early returns below only need to add a substatus.
            ProvisionUserResult provisionUserResult = CreateProvisionUserResult(userParam);

            // Modify the specified user. If there are no properties to modify
            // then there's no need to call ldap modify.
            try
            {
                // Copied before the lookup so the result carries the requested id even when the
                // user is missing or an exception is caught.
                provisionUserResult.ADUserId = userParam.ADUserId;

                // Look up the user based on the ADUserId.
                using (SPHelperContext context = GetSPHelperContext(userParam, isPreview))
                {
                    // Unlike FindCandidate, the user is located only by guid. ExpectedUserDn
                    // appears only in the log messages.
                    SerializedDirectoryEntry user = SPHelper.GetObjectByGuid(context, userParam.ADUserId);
                    if (user == null)
                    {
                        s_logger.WarnFormat("ProvisionUser: User with ADUserId {0} not found", userParam.ADUserId);
                        // A missing user fails without an ErrorMessage; only the substatus tells
                        // the caller why.
                        provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                        provisionUserResult.Substatus = ProvisionUserSubstatusCode.UserNotFound;
                        return provisionUserResult;
                    }

                    // The current DN drives the domain comparison below. It stays in the result as
                    // UserDn unless RenameOrMoveUser replaces it with the new DN.
                    string userDn = user.Properties["distinguishedName"][0];
                    string currentDomain = ADUtility.DomainFromDN(userDn);

                    string newParentDn = userParam.ContainerDn;

                    // Domain of the target container. It is compared with the user's current
                    // domain using the same DomainFromDN helper, so both sides are derived the
                    // same way.
                    string newParentDnDomain = ADUtility.DomainFromDN(newParentDn);

                    // Set before the cross-domain check so even a refusal reports where the user
                    // currently is.
                    provisionUserResult.UserDn = userDn;

                    // User to modify may not be in the same domain as the container specified to provision to.
                    if (!userParam.AllowCrossDomainUser && (String.Compare(currentDomain, newParentDnDomain, StringComparison.OrdinalIgnoreCase) != 0))
                    {
                        // Refused before any attribute is computed, so nothing reaches the
                        // directory when the domains differ and AllowCrossDomainUser is false. The
                        // comparison ignores case, so differently cased DC components count as the
                        // same domain.
                        string errMsg = String.Format(
                            "Unable to modify cross domain user of guid {0}, dn: {1}, containerDn: {2}",
                            provisionUserResult.ADUserId, userDn, newParentDn);
                        s_logger.DebugFormat("ModifyUser: {0}", errMsg);

                        provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                        // Distinct from CrossDomainUserMoveNotAllowed, which RenameOrMoveUser sets
                        // when AllowDomainMove is false.
                        provisionUserResult.Substatus = ProvisionUserSubstatusCode.CrossDomainUserNotAllowed;
                        provisionUserResult.ErrorMessage = errMsg;
                        return provisionUserResult;
                    }

                    // Passing the existing entry makes the computation compare against its current
                    // values and leave cn out. A cn change can then only come about through
                    // RenameOrMoveUser. A missing manager throws from inside this call.
                    Dictionary<string, List<object>> properties = ComputeChangedProperties(context, userParam, provisionUserResult, user);

                    // Check whether there are attributes to change
                    if (properties.Count == 0)
                    {
                        //Remember that we don't set the status in case we have to perform rename or move.
                        s_logger.DebugFormat("Nothing changed for user {0}", userDn);
                    }
                    else
                    {
                        // In preview the dictionary is discarded, and the intended changes remain
                        // visible only through the change records already added to the result.
                        if (isPreview)
                        {
                            s_logger.DebugFormat("Preview modified user of guid {0}, dn: {1}", provisionUserResult.ADUserId, userDn);
                            // Remember not to set the status yet in case we have to perform rename or move.
                        }
                        else
                        {
                            // All changed attributes go out in one call against the current DN.
                            // The call comes before any rename, so the DN used here is still
                            // valid.
                            SPHelper.ModifyUser(context, currentDomain, userDn, properties);
                            s_logger.DebugFormat("Modified user of guid {0}, dn: {1}", provisionUserResult.ADUserId, userDn);
                            // Remember not to set the status yet in case we have to perform rename or move.
                        }
                    }

                    // Do rename and move immediately.
                    if (RenameOrMoveUser(context, userParam, isPreview, user, ref provisionUserResult) == false)
                    {
                        // RenameOrMoveUser has already filled Status, Substatus and ErrorMessage
                        // when it refuses; they are returned unchanged.
                        s_logger.Debug($"Failed to rename or move user. DN: {provisionUserResult.UserDn}, status: {provisionUserResult.Status} - {provisionUserResult.Substatus} : {provisionUserResult.ErrorMessage} ");
                        return provisionUserResult;
                    }

                    // status update from here on.
                    // Set to success now.
                    provisionUserResult.Status = ProvisionUserStatusCode.Succeeded;
                    // Success is reported even when no attribute and no DN changed. The substatus
                    // does not tell a no-op apart from a real modification; the change records on
                    // the result do.
                    provisionUserResult.Substatus = isPreview ? ProvisionUserSubstatusCode.WillModifyUser : ProvisionUserSubstatusCode.UserModified;
                }
            }
            catch (SPHelperException epex)
            {
                s_logger.DebugFormat("UpdateUserHelper: Failed to update user of guid {0}, dn: {1} due to SPHelperException: {2}",
                    userParam.ADUserId, userParam.ExpectedUserDn, epex);
                provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                // Status codes without a specific mapping fall back to UnableToModifyUser.
                provisionUserResult.Substatus = GetProvisionUserSubstatusCode(epex, ProvisionUserSubstatusCode.UnableToModifyUser);
                provisionUserResult.ErrorMessage = epex.ErrorMessage ?? epex.Message;
                provisionUserResult.ExceptionString = epex.ToString();
            }
            catch (Exception ex)
            {
                // This catch also receives the InvalidOperationException that
                // ComputeChangedProperties throws when ManagerUserId names no object, so a bad
                // manager fails the whole update.
                s_logger.DebugFormat("UpdateUserHelper: Failed to update user of guid {0}, dn: {1} due to exception: {2}",
                    userParam.ADUserId, userParam.ExpectedUserDn, ex);
                provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                provisionUserResult.Substatus = ProvisionUserSubstatusCode.UnableToModifyUser;
                provisionUserResult.ErrorMessage = ex.Message;
                provisionUserResult.ExceptionString = ex.ToString();
            }

            return provisionUserResult;
        }

        /// <summary>
        /// Performs the same property computation as CreateUser, including the manager lookup, but
        /// never calls AddUser. The reported ADUserId is the string form of Guid.Empty.
        /// </summary>
        public ProvisionUserResult PreviewCreateUser(ProvisionUserParam userParam)
        {
            return CreateUserHelper(userParam, true);
        }

        public ProvisionUserResult CreateUser(ProvisionUserParam userParam)
        {
            return CreateUserHelper(userParam, false);
        }

        /// <summary>
        /// Three outcomes share one property computation: skipped creation, preview, or a real
        /// AddUser. Properties are computed first in every case. A missing manager therefore fails
        /// the call with UnableToAddUser even when IgnoreUserCreation is set or when previewing.
        /// </summary>
        private ProvisionUserResult CreateUserHelper(ProvisionUserParam userParam, bool isPreview)
        {
            ProvisionUserResult provisionUserResult = CreateProvisionUserResult(userParam);

            try
            {
                // Read-only only in preview; the IgnoreUserCreation path binds writable but never
                // writes.
                using (SPHelperContext context = GetSPHelperContext(userParam, isPreview))
                {
                    // Add the specified user to AD.
                    string userCn = userParam.Cn;
                    string parentDn = userParam.ContainerDn;
                    // AddUser is directed at the domain of the target container.
                    string parentDnDomain = ADUtility.DomainFromDN(parentDn);
                    // Built without escaping Cn and used only for the skip and preview results; a
                    // real add replaces it with the DN the directory returns. Example: Cn "Test
                    // User" with ContainerDn "OU=Staff,DC=corp,DC=example" gives "CN=Test
                    // User,OU=Staff,DC=corp,DC=example".
                    string userDn = $"CN={userCn},{parentDn}";

                    // Extract the attributes to set from userProvisioning and prepare the 
                    // dictionary of attributes to be set.
                    Dictionary<string, List<object>> properties = ComputeChangedProperties(context, userParam, provisionUserResult, null);

                    // Check to see that we need to add the user to AD!
                    if (userParam.IgnoreUserCreation)
                    {
                        // If the IgnoreUserCreation flag is set, we ignore the attempt to create a new user.
                        provisionUserResult.ADUserId = Guid.Empty.ToString(); // objectGUID not applicable, we didn't create the user.
                        // The unescaped DN built above is reported as is.
                        provisionUserResult.UserDn = userDn;
                        // Reported as Succeeded with UserCreationSkipped; no directory write
                        // happens, and the computed properties are discarded.
                        provisionUserResult.Status = ProvisionUserStatusCode.Succeeded;
                        provisionUserResult.Substatus = ProvisionUserSubstatusCode.UserCreationSkipped;
                        s_logger.DebugFormat("Skipped creating user of DN {0} due to IgnoreUserCreation flag", userDn);
                    }
                    else if (isPreview)
                    {
                        // Preview succeeds once the property computation succeeds; AddUser is not
                        // attempted.
                        provisionUserResult.ADUserId = Guid.Empty.ToString();
                        provisionUserResult.UserDn = userDn;
                        provisionUserResult.Status = ProvisionUserStatusCode.Succeeded;
                        provisionUserResult.Substatus = ProvisionUserSubstatusCode.WillAddUser;
                        s_logger.DebugFormat("Preview added user of guid {0}, dn: {1}", provisionUserResult.ADUserId, userDn);
                    }
                    else
                    {
                        // Normal case where we would be adding the new user to AD and return appropriate responses.
                        SerializedDirectoryEntry user = SPHelper.AddUser(context, parentDnDomain, parentDn, properties);
                        // The DN returned by the directory replaces the locally built one, so the
                        // result reflects the name actually created.
                        userDn = user.Properties["distinguishedName"][0];
                        // Records the new guid-to-DN pair in ADObjectDnCache immediately after
                        // creation.
                        ADObjectDnCache.SetObjectGuidToDnMapEntry(user.Guid.ToString(), userDn);

                        provisionUserResult.UserDn = userDn;
                        // The guid comes from the created entry, not from the request.
                        provisionUserResult.ADUserId = user.Guid.ToString();

                        provisionUserResult.Status = ProvisionUserStatusCode.Succeeded;
                        provisionUserResult.Substatus = ProvisionUserSubstatusCode.UserAdded;

                        s_logger.DebugFormat("Added user of guid {0}, dn: {1}", provisionUserResult.ADUserId, userDn);
                    }
                }
            }
            catch (SPHelperException epex)
            {
                s_logger.DebugFormat("CreateUserHelper: Failed to create user of guid {0}, dn: {1} due to SPHelperException: {2}"
                    , userParam.ADUserId, userParam.ExpectedUserDn, epex);
                provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                // Status codes without a specific mapping fall back to UnableToAddUser.
                provisionUserResult.Substatus = GetProvisionUserSubstatusCode(epex, ProvisionUserSubstatusCode.UnableToAddUser);
                provisionUserResult.ErrorMessage = epex.ErrorMessage ?? epex.Message;
                provisionUserResult.ExceptionString = epex.ToString();
            }
            catch (Exception ex)
            {
                s_logger.DebugFormat("CreateUserHelper: Failed to create user of guid {0}, dn: {1} due to exception: {2}"
                    , userParam.ADUserId, userParam.ExpectedUserDn, ex);
                provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                provisionUserResult.Substatus = ProvisionUserSubstatusCode.UnableToAddUser;
                provisionUserResult.ErrorMessage = ex.Message;
                provisionUserResult.ExceptionString = ex.ToString();
            }

            return provisionUserResult;
        }
        #endregion

        #region Helper
        /// <summary>
        /// Used by find, update and create. The result starts as Failed with the request's
        /// RequestId, so any return path that sets no status still reports failure.
        /// </summary>
        private ProvisionUserResult CreateProvisionUserResult(ProvisionUserParam userParam)
        {
            ProvisionUserResult userResult = new ProvisionUserResult();
            userResult.RequestId = userParam.RequestId;
            userResult.Status = ProvisionUserStatusCode.Failed;

            return userResult;
        }
        #endregion

        #region Deprovision
        /// <summary>
        /// Deletes the user named by ADUserId; the Cn and ContainerDn fields play no part in the
        /// decision.
        /// </summary>
        public ProvisionUserResult DeprovisionUser(ProvisionUserParam provisionUserParam)
        {
            return DeprovisionUserHelper(provisionUserParam, false);
        }

        /// <summary>
        /// Resolves the user and reports WillDeleteUser without deleting.
        /// </summary>
        public ProvisionUserResult PreviewDeprovisionUser(ProvisionUserParam provisionUserParam)
        {
            return DeprovisionUserHelper(provisionUserParam, true);
        }

        /// <summary>
        /// Rejects a null ADUserId before binding. It then resolves the user by guid, derives the
        /// domain from the found DN and deletes by that DN. Preview stops right after the lookup.
        /// The context is built inline with the same steps as GetSPHelperContext: a
        /// domain-to-server map, ReadOnly from isPreview, and the password cleared afterwards.
        /// </summary>
        private ProvisionUserResult DeprovisionUserHelper(ProvisionUserParam provisionUserParam, bool isPreview)
        {
            // The parameter is serialized through GetObjectToLog on every call whatever the log
            // level, because arguments are evaluated before DebugFormat runs.
            s_logger.DebugFormat("DeprovisionUser: RequestId={0}, ADUserId={1}, Domain={2}, Server={3}, ContainerDn={4}, AdminUserName={5}: {6}",
                provisionUserParam.RequestId, provisionUserParam.ADUserId, provisionUserParam.Domain, provisionUserParam.Server, provisionUserParam.ContainerDn,
                provisionUserParam.AdminUserName,
                JsonConvert.SerializeObject(provisionUserParam.GetObjectToLog()) // Calling it in the condition check won't perform so well.
            );

            // Status is not preset here, unlike CreateProvisionUserResult; each return path below
            // and both catch blocks set it explicitly.
            ProvisionUserResult provisionUserResult = new ProvisionUserResult
            {
                RequestId = provisionUserParam.RequestId,
                ADUserId = provisionUserParam.ADUserId
            };

            // Checked before any credential is used, so a null id fails without a bind.
            if (provisionUserParam.ADUserId == null)
            {
                s_logger.WarnFormat("DeprovisionUser: ADUserId cannot be null");
                provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                provisionUserResult.Substatus = ProvisionUserSubstatusCode.InvalidADUserId;
                return provisionUserResult;
            }

            // Stays null when Domain is null. Otherwise it maps that one domain to a
            // single-element list holding Server, which may itself be null.
            Dictionary<string, List<string>> domainServersDict = null;
            if (provisionUserParam.Domain != null)
            {
                domainServersDict = new Dictionary<string, List<string>>();
                domainServersDict.Add(provisionUserParam.Domain, new List<string>() { provisionUserParam.Server }); // SPHelper will translate this to GetOption_DomainControlName on domain.
            }

            // Declared outside the try so both catch blocks can log the DN; it stays null when the
            // failure happens before the user is found.
            string userDn = null;
            try
            {
                using (SPHelperContext context = SPHelper.GetSPHelperContext(provisionUserParam.AdminUserName, provisionUserParam.AdminPassword, domainServersDict))
                {
                    // Set before any lookup, so the whole preview runs on a read-only context.
                    context.ReadOnly = isPreview;
                    // After this, a second use of the same parameter object would carry a null
                    // password.
                    provisionUserParam.AdminPassword = null; // Don't need it anymore.

                    // Get domain name and dn of the user to be deleted
                    SerializedDirectoryEntry user = SPHelper.GetObjectByGuid(context, provisionUserParam.ADUserId);
                    if (user == null)
                    {
                        s_logger.WarnFormat("DeprovisionUser: User with ADUserId {0} not found in container {1}"
                            , provisionUserParam.ADUserId, provisionUserParam.ContainerDn);
                        provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                        // The log names ContainerDn, but the lookup is by guid only; the container
                        // is not used to search.
                        provisionUserResult.Substatus = ProvisionUserSubstatusCode.UserNotFound;
                        return provisionUserResult;
                    }

                    userDn = user.Properties["distinguishedName"][0];
                    // Set as soon as it is known, so preview, failed deletes and exceptions after
                    // this point all report the DN.
                    provisionUserResult.UserDn = userDn;

                    if (isPreview)
                    {
                        // Preview does not check whether the delete would be permitted; it only
                        // confirms the object exists.
                        s_logger.DebugFormat("DeprovisionUser: Preview deleted user of guid {0}, dn: {1}", provisionUserResult.ADUserId, userDn);
                        provisionUserResult.Status = ProvisionUserStatusCode.Succeeded;
                        provisionUserResult.Substatus = ProvisionUserSubstatusCode.WillDeleteUser;
                        return provisionUserResult;
                    }

                    // Call ldap DELETE to delete the user.
                    string domain = ADUtility.DomainFromDN(userDn);
                    // The domain comes from the user's found DN, not from the Domain parameter. A
                    // false return is reported as UnableToDeleteUser with no ErrorMessage.
                    if (!SPHelper.DeleteUser(context, domain, userDn))
                    {
                        s_logger.WarnFormat("DeprovisionUser: Unable to delete user with ADUserId {0}"
                            , provisionUserParam.ADUserId);
                        provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                        provisionUserResult.Substatus = ProvisionUserSubstatusCode.UnableToDeleteUser;
                        return provisionUserResult;
                    }

                    // Reached only after DeleteUser returned true.
                    s_logger.DebugFormat("DeprovisionUser: Deleted user of guid {0}, dn: {1}", provisionUserResult.ADUserId, userDn);
                    provisionUserResult.Status = ProvisionUserStatusCode.Succeeded;
                    provisionUserResult.Substatus = ProvisionUserSubstatusCode.UserDeleted;
                }
            }
            catch (SPHelperException epex)
            {
                s_logger.DebugFormat("DeprovisionUser: Failed to delete user of guid {0}, dn: {1} due to SPHelperException: {2}",
                    provisionUserResult.ADUserId, userDn, epex);
                provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                // Status codes without a specific mapping fall back to UnableToDeleteUser.
                provisionUserResult.Substatus = GetProvisionUserSubstatusCode(epex, ProvisionUserSubstatusCode.UnableToDeleteUser);
                provisionUserResult.ErrorMessage = epex.ErrorMessage ?? epex.Message;
                provisionUserResult.ExceptionString = epex.ToString();
            }
            catch (Exception ex)
            {
                s_logger.DebugFormat("DeprovisionUser: Failed to delete user of guid {0}, dn: {1} due to exception: {2}",
                    provisionUserResult.ADUserId, userDn, ex);
                provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                provisionUserResult.Substatus = ProvisionUserSubstatusCode.UnableToDeleteUser;
                provisionUserResult.ErrorMessage = ex.Message;
                provisionUserResult.ExceptionString = ex.ToString();
            }

            return provisionUserResult;
        }
        #endregion

        #region AssignUserGroup
        /// <summary>
        /// Adds the user to each group in ADGroupIds that does not already contain it.
        /// </summary>
        public AssignUserGroupsResult AssignUserGroups(AssignUserGroupsParam assignUserGroupsParam)
        {
            return AssignUserGroupsHelper(assignUserGroupsParam, false);
        }

        /// <summary>
        /// Reports what AssignUserGroups would do, without adding members; it also accepts one
        /// specific id literal for a user that does not exist.
        /// </summary>
        public AssignUserGroupsResult PreviewAssignUserGroups(AssignUserGroupsParam assignUserGroupsParam)
        {
            return AssignUserGroupsHelper(assignUserGroupsParam, true);
        }

        // 1. Bind with the admin credential from the parameters.
        // 2. Determine group membership from user.tokenGroups, user.memberOf, user.primaryGroupID or group.member.
        // 3. If already a member, skip.
        // 4. Otherwise add the user to the group.
        private AssignUserGroupsResult AssignUserGroupsHelper(AssignUserGroupsParam assignUserGroupsParam, bool isPreview)
        {
            // Same argument-logging pattern as DeprovisionUserHelper. GroupDomain, when set,
            // restricts which groups may be assigned.
            s_logger.DebugFormat("AssignUserGroups: RequestId={0}, ADUserId={1}, Domain={2}, Server={3}, AdminUserName={4}, GroupDomain={5}: {6}",
                assignUserGroupsParam.RequestId, assignUserGroupsParam.ADUserId, assignUserGroupsParam.Domain, assignUserGroupsParam.Server,
                assignUserGroupsParam.AdminUserName, assignUserGroupsParam.GroupDomain,
                JsonConvert.SerializeObject(assignUserGroupsParam.GetObjectToLog()) // Calling it in the condition check won't perform so well.
            );

            // Status is left unset here. The null-id check, the missing-user paths, the group
            // loops and the catch blocks set it, except when ADGroupIds is null, because both
            // group helpers then return without touching it.
            AssignUserGroupsResult assignUserGroupsResult = new AssignUserGroupsResult
            {
                RequestId = assignUserGroupsParam.RequestId,
                ADUserId = assignUserGroupsParam.ADUserId
            };

            // Rejected before any bind, exactly as in DeprovisionUserHelper.
            if (assignUserGroupsParam.ADUserId == null)
            {
                s_logger.WarnFormat("AssignUserGroups: ADUserId cannot be null");
                assignUserGroupsResult.Status = ProvisionUserStatusCode.Failed;
                assignUserGroupsResult.Substatus = ProvisionUserSubstatusCode.InvalidADUserId;
                return assignUserGroupsResult; ;
            }

            // Same one-domain, one-server map as the other helpers; null when Domain is null.
            Dictionary<string, List<string>> domainServersDict = null;
            if (assignUserGroupsParam.Domain != null)
            {
                domainServersDict = new Dictionary<string, List<string>>();
                domainServersDict.Add(assignUserGroupsParam.Domain, new List<string>() { assignUserGroupsParam.Server }); // SPHelper will translate this to GetOption_DomainControlName on domain.
            }
            string userDn = null;
            try
            {
                using (SPHelperContext context = SPHelper.GetSPHelperContext(assignUserGroupsParam.AdminUserName, assignUserGroupsParam.AdminPassword, domainServersDict))
                {
                    // Preview makes the context read-only; AssignUserToGroup also skips AddToGroup
                    // in that mode.
                    context.ReadOnly = isPreview;
                    assignUserGroupsParam.AdminPassword = null; // Don't need it anymore.

                    SerializedDirectoryEntry user = null;
                    // A guid that resolves to nothing is normally a failure; only preview with the
                    // exact id literal below takes the new-user path.
                    user = SPHelper.GetObjectByGuid(context, assignUserGroupsParam.ADUserId);

                    if (user == null)
                    {
                        // There is no entry to inspect in that case, so membership checks are
                        // skipped and only each group's existence and domain are verified.
                        if (isPreview && assignUserGroupsParam.ADUserId == "00000000-0000-0000-0000-000000000000")
                        {
                            AssignNewUserGroupsInPreviewMode(context, assignUserGroupsParam, assignUserGroupsResult);
                            s_logger.DebugFormat("Preview assigned groups for new user: Status={0}, Substatus={1}",
                                assignUserGroupsResult.Status, assignUserGroupsResult.Substatus);
                            return assignUserGroupsResult;
                        }
                        // Outside that special case, a missing user fails with UserNotFound and no
                        // per-group records.
                        s_logger.WarnFormat("AssignUserGroups: User with ADUserId {0} not found", assignUserGroupsParam.ADUserId);
                        assignUserGroupsResult.Status = ProvisionUserStatusCode.Failed;
                        assignUserGroupsResult.Substatus = ProvisionUserSubstatusCode.UserNotFound;
                        return assignUserGroupsResult;
                    }

                    userDn = user.Properties["distinguishedName"][0];
                    // Set before the group loop so the DN is reported even if an exception
                    // interrupts it.
                    assignUserGroupsResult.UserDn = userDn;

                    // Status and Substatus are set inside this call from the per-group tally.
                    AssignUserGroups(context, assignUserGroupsParam, assignUserGroupsResult, isPreview, user);
                    s_logger.DebugFormat("Assigned groups for user guid {0}, dn {1}: Status={2}, Substatus={3}",
                        assignUserGroupsResult.ADUserId, userDn, assignUserGroupsResult.Status, assignUserGroupsResult.Substatus);
                }
            }
            catch (SPHelperException epex)
            {
                s_logger.DebugFormat("AssignUserGroups: Failed to assign groups for user guid {0}, dn {1} due to SPHelperException: {2}",
                    assignUserGroupsResult.ADUserId, userDn, epex);
                assignUserGroupsResult.Status = ProvisionUserStatusCode.Failed;
                // Status codes without a specific mapping fall back to UnableToAssignGroups.
                assignUserGroupsResult.Substatus = GetProvisionUserSubstatusCode(epex, ProvisionUserSubstatusCode.UnableToAssignGroups);
                assignUserGroupsResult.ErrorMessage = epex.ErrorMessage ?? epex.Message;
                assignUserGroupsResult.ExceptionString = epex.ToString();
            }
            catch (Exception ex)
            {
                s_logger.DebugFormat("AssignUserGroups: Failed to assign groups for user guid {0}, dn {1} due to exception: {2}",
                    assignUserGroupsResult.ADUserId, userDn, ex);
                assignUserGroupsResult.Status = ProvisionUserStatusCode.Failed;
                assignUserGroupsResult.Substatus = ProvisionUserSubstatusCode.UnableToAssignGroups;
                assignUserGroupsResult.ErrorMessage = ex.Message;
                assignUserGroupsResult.ExceptionString = ex.ToString();
            }

            return assignUserGroupsResult;
        }
        
        /// <summary>
        /// Maps the five SPHelper status codes that have a matching substatus one to one; any other
        /// code returns the caller's default. Each operation therefore keeps its own fallback:
        /// UserNotFound for find, and UnableToModifyUser, UnableToAddUser, UnableToDeleteUser or
        /// UnableToAssignGroups elsewhere.
        /// </summary>
        private static ProvisionUserSubstatusCode GetProvisionUserSubstatusCode(SPHelperException epex, ProvisionUserSubstatusCode defaultProvisionUserSubstatusCode)
        {
            switch (epex.StatusCode)
            {
                case SPHelperStatusCode.CannotBindInvalidID:
                    return ProvisionUserSubstatusCode.CannotBindInvalidID;
                case SPHelperStatusCode.CannotBind:
                    return ProvisionUserSubstatusCode.CannotBind;
                case SPHelperStatusCode.InvalidCredential:
                    return ProvisionUserSubstatusCode.InvalidCredential;
                case SPHelperStatusCode.CannotRetrieveObjectLegacyID:
                    return ProvisionUserSubstatusCode.CannotRetrieveObjectLegacyID;
                case SPHelperStatusCode.InsufficientAccessRights:
                    return ProvisionUserSubstatusCode.InsufficientAccessRights;
                default:
                    return defaultProvisionUserSubstatusCode;
            }
        }

        /// <summary>
        /// Shared by find, update and create; callers dispose the returned context through using.
        /// The password is nulled on the parameter after the context is built. Calling this twice
        /// with the same parameter passes a null password the second time.
        /// </summary>
        private SPHelperContext GetSPHelperContext(ProvisionUserParam userParam, bool isReadOnly)
        {
            // Null when Domain is null; otherwise a single-entry map from Domain to a one-element
            // list holding Server.
            Dictionary<string, List<string>> domainServersDict = null;
            if (userParam.Domain != null)
            {
                domainServersDict = new Dictionary<string, List<string>>();
                domainServersDict.Add(userParam.Domain, new List<string>() { userParam.Server }); // SPHelper will translate this to GetOption_DomainControlName on domain.
            }

            SPHelperContext context = SPHelper.GetSPHelperContext(userParam.AdminUserName, userParam.AdminPassword, domainServersDict);

            // Set right after creation, before the caller performs any lookup or write.
            context.ReadOnly = isReadOnly;
            userParam.AdminPassword = null; // Don't need it anymore.
            return context;
        }

        /// <summary>
        /// Decides whether an existing value counts as set before a removal is recorded. A
        /// countryCode of "0" counts as unset, so a request to clear it produces no change, while a
        /// countryCode of "5" is removed. Any other attribute counts as set whenever it is
        /// non-null.
        /// </summary>
        private static bool IsAttributeValueSet(string attributeName, string attributeValue)
        {
            // One-off exception needed for country code.
            if (String.Compare("countryCode", attributeName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Any countryCode other than "0", including null, counts as set.
                return 0 != String.Compare(attributeValue, "0", StringComparison.OrdinalIgnoreCase);
            }

            // Callers reach this only with a non-null existing value, so outside countryCode it
            // always returns true there.
            return attributeValue != null;
        }

        /// <summary>
        /// True for any non-null list, including an empty one, and attributeName is not consulted.
        /// It is only called with a non-null existing list, so removals of multi-value attributes
        /// are always recorded.
        /// </summary>
        private static bool IsMultiValueAttributeValueSet(string attributeName, List<string> attributeValues)
        {
            return attributeValues != null;
        }

        /// <summary>
        /// Compares one single-valued attribute and records at most one dictionary entry and one
        /// change record. Only the first stored value is compared. Absent to value adds, value to
        /// null removes, and value to a different value replaces. Equal values, or absent with a
        /// null request, do nothing.
        /// </summary>
        private static void ComputeChangedProperty(SerializedDirectoryEntry user,
            string attributeName,
            string newValue,
            Dictionary<string, List<object>> properties,
            ProvisionUserParam provisionUserParam,
            ProvisionUserResult provisionUserResult)
        {
            // Don't bother to go on if the service command has specified that the property is one we are not to set.
            if (!provisionUserParam.PropertiesToSet.Contains(attributeName))
            {
                // Attributes missing from PropertiesToSet are never added, changed or cleared,
                // whatever value the request carries.
                return;
            }

            // get the existing value for comparison (to see whether the attribute changed)
            string existingValue = null;
            if (user != null)
            {
                // With no entry, during creation, existingValue stays null, so every non-null
                // requested value becomes an addition.
                existingValue = user.Properties.ContainsKey(attributeName) ? user.Properties[attributeName][0] : null;
            }

            if (existingValue == null)
            {
                // Attribute was not set in DC
                if (newValue != null)
                {
                    // New attribute value needs to be set
                    s_logger.DebugFormat("Added property {0}: {1}", attributeName, newValue);
                    // Dictionary.Add throws on a duplicate key; ComputeChangedProperties passes
                    // each attribute name once, so no collision arises.
                    properties.Add(attributeName, new List<object>() { newValue });
                    provisionUserResult.RecordProperyChange(attributeName, null, newValue);
                }
                // else, nothing to do, leave things alone (null value for an un-set attribute)
            }
            else
            {
                // Attribute was set in DC.

                if (newValue == null)
                {
                    // Remove the existing attribute value. Need to take care as some values can never 
                    // be completely removed from DC eventhough we can set new ones. One example is country code. 
                    if (IsAttributeValueSet(attributeName, existingValue))
                    {
                        s_logger.DebugFormat("Removed property {0}: existingValue={1}", attributeName, existingValue);
                        // A null list marks removal in the dictionary later handed to ModifyUser.
                        properties.Add(attributeName, null);
                        provisionUserResult.RecordProperyChange(attributeName, existingValue, null);
                    }
                    // else, nothing to do since AD thinks the value is not set and we want to remove it too.
                }
                else
                {
                    // Attribute already has a value. We want to modify it with the new value if it is different.
                    if (String.Compare(existingValue, newValue, StringComparison.Ordinal) != 0)
                    {
                        // Ordinal comparison, so a change only in letter case, such as "smith" to
                        // "Smith", is still written.
                        s_logger.DebugFormat("Modified property {0}: {1} ==> {2}", attributeName, existingValue, newValue);
                        properties.Add(attributeName, new List<object>() { newValue });
                        provisionUserResult.RecordProperyChange(attributeName, existingValue, newValue);
                    }
                    // else, the attribute in AD is the same as the service command attribute. Nothing to do.
                }
            }
        }

        /// <summary>
        /// Same decision table as ComputeChangedProperty but over whole lists, with equality
        /// decided by IsMultiValueChanged, which ignores order. New values are copied into a
        /// List&lt;object&gt; before being stored in the dictionary.
        /// </summary>
        private static void ComputeChangedMultiValueProperty(SerializedDirectoryEntry user,
            string attributeName,
            List<string> newValues,
            Dictionary<string, List<object>> properties,
            ProvisionUserParam provisionUserParam,
            ProvisionUserResult provisionUserResult)
        {
            // Don't bother to go on if the service command has specified that the property is one we are not to set.
            if (!provisionUserParam.PropertiesToSet.Contains(attributeName))
            {
                // The PropertiesToSet filter applies here too, so an unlisted multi-value
                // attribute is never touched.
                return;
            }

            // Read the existing value to determine whether we need to change it.
            List<string> existingValues = null;
            if (user != null)
            {
                // Takes the whole stored list, not just its first value; IsMultiValueChanged later
                // sorts this same list in place.
                existingValues = user.Properties.ContainsKey(attributeName) ? user.Properties[attributeName] : null;
            }

            if (existingValues == null)
            {
                // Attribute was not set in DC
                if (newValues != null)
                {
                    // New attribute value needs to be set
                    s_logger.DebugFormat("Added multi-value property {0}: {1}", attributeName, String.Join(",", newValues));
                    // Example: no stored otherMobile and a request of [x, y] adds both values in
                    // the request's order.
                    properties.Add(attributeName, new List<object>(newValues));
                    provisionUserResult.RecordProperyChange(attributeName, null, newValues);
                }
                // else, nothing to do, leave things alone (null value for an un-set attribute)
            }
            else
            {
                // Attribute was set in DC.

                if (newValues == null)
                {
                    // Remove the existing attribute value.
                    if (IsMultiValueAttributeValueSet(attributeName, existingValues))
                    {
                        // Because existingValues is non-null here, a removal is always recorded,
                        // even when the stored list is empty.
                        s_logger.DebugFormat("Removed multi-value property {0}: existingValue={1}", attributeName, String.Join(",", existingValues));
                        properties.Add(attributeName, null);
                        provisionUserResult.RecordProperyChange(attributeName, existingValues, null);
                    }
                    // else, nothing to do since AD thinks the value is not set and we want to remove it too.
                }
                else
                {
                    // Attribute already has a value. We want to modify it with the new value if it is different.
                    if (IsMultiValueChanged(existingValues, newValues))
                    {
                        // Example: stored [b, a] and requested [a, b] sort to the same order and
                        // produce no entry, while [a] and [a, b] differ in count and are replaced.
                        s_logger.DebugFormat("Modified multi-value property {0}: {1} ==> {2}", attributeName, String.Join(",", existingValues), String.Join(",", newValues));
                        // newValues has been sorted by IsMultiValueChanged at this point, so the
                        // written values are in sorted order.
                        properties.Add(attributeName, new List<object>(newValues));
                        provisionUserResult.RecordProperyChange(attributeName, existingValues, newValues);
                    }
                    // else, the attribute in AD is the same as the service command attribute. Nothing to do.
                }
            }
        }

        /// <summary>
        /// Treats the lists as unordered collections that keep duplicates. Different counts mean
        /// changed; otherwise both lists are sorted in place and compared position by position with
        /// ordinal comparison. Example: [a, a, b] and [a, b, b] have equal counts but differ at
        /// index 1.
        /// </summary>
        private static bool IsMultiValueChanged(List<string> existingValues, List<string> newValues)
        {
            // Cheap early exit; sorting is only needed when the counts match.
            if (existingValues.Count != newValues.Count)
            {
                return true;
            }

            existingValues.Sort();
            newValues.Sort();

            for (int i = 0; i < existingValues.Count; i++)
            {
                if (String.Compare(existingValues[i], newValues[i], StringComparison.Ordinal) != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Acts only for a new user. For an existing user a TempPassword is ignored and
        /// TempPasswordSet is left alone. PropertiesToSet is not consulted, so a password given at
        /// creation is always included.
        /// </summary>
        private static void ComputePasswordProperty(SerializedDirectoryEntry user,
            string newPassword,
            bool forcePasswordChange,
            Dictionary<string, List<object>> properties,
            ProvisionUserResult provisionUserResul)
        {

            // The password is only set for a new user.
            if(user == null) 
            {
                // SPHelper.BuildBytePwd produces the byte form stored under unicodePwd.
                byte[] newPasswordInBytes = SPHelper.BuildBytePwd(newPassword);
                properties.Add("unicodePwd", new List<object>() { newPasswordInBytes });
                provisionUserResul.TempPasswordSet = true;

                // ForcePasswordChange takes effect only together with a new password: this block
                // runs only for a new user and only when TempPassword is non-null.
                if (forcePasswordChange)
                {
                    // Force password change (set pwdLastSet to 0)
                    properties.Add("pwdLastSet", new List<object>() { Convert.ToString(0) });
                    provisionUserResul.PasswordNeedToBeChanged = true;
                }
                
            }
        }

        /// <summary>
        /// For a new user, or an existing one without the attribute, the whole value is set to 512
        /// and Disabled is not applied. For an existing value only the disable bit changes, and
        /// UserAccountControlAction is recorded only when the value actually changes. For creation,
        /// PropertiesToSet is not consulted.
        /// </summary>
        private static void ComputeUserAccountControl(SerializedDirectoryEntry user,
            bool disabled,
            Dictionary<string, List<object>> properties,
            ProvisionUserParam provisionUserParam,
            ProvisionUserResult provisionUserResult)
        {
            // Don't bother to go on if we're not to touch userAccountControl attribute.
            // Only do this if existing user, else set attribute as "initial attribute",
            if (user != null && !provisionUserParam.PropertiesToSet.Contains("userAccountControl"))
            {
                return;
            }

            // An existing entry reaches here without the attribute only when PropertiesToSet
            // includes userAccountControl.
            if (user == null || !user.Properties.ContainsKey("userAccountControl"))
            {
                // create userAccountControl attribute with normal account control.
                properties.Add("userAccountControl", new List<object>() { Convert.ToString(UF_NORMAL_ACCOUNT) });
                // This path records no UserAccountControlAction.
                s_logger.DebugFormat("Set UserAccountControl to 512 (NORMAL_ACCOUNT)");
            }
            else
            {
                // compute new userAccountControl attribute.
                int existingUserAccountControl = (int)Convert.ChangeType(user.Properties["userAccountControl"][0], typeof(int));

                // Examples: stored 512 with Disabled true gives 514, which is written. Stored 514
                // with Disabled true stays 514, so nothing is written. Stored 514 with Disabled
                // false gives 512. Other bits in the stored value are kept as they are.
                int newUserAccountControl = disabled
                    ? (existingUserAccountControl | UF_ACCOUNTDISABLE)
                    : (existingUserAccountControl & ~UF_ACCOUNTDISABLE); // Mask away that bit value (~)

                // Only set the attribute if there is a change.
                if (existingUserAccountControl != newUserAccountControl)
                {
                    properties.Add("userAccountControl", new List<object>() { Convert.ToString(newUserAccountControl) });
                    s_logger.DebugFormat("Change UserAccountControl to {0} ({1})", newUserAccountControl, disabled ? "DISABLED" : "ENABLED");
                    // The action reflects the direction of the change and is set only when a write
                    // is queued.
                    provisionUserResult.UserAccountControlAction = disabled
                        ? UserAccountControlAction.DisabledUser
                        : UserAccountControlAction.EnabledUser;
                }
            }
        }

        /// <summary>
        /// Builds the attribute dictionary for both creation (no entry) and update (existing
        /// entry). Each attribute goes through the single- or multi-value comparer; manager,
        /// password and userAccountControl each have a dedicated step. Only real changes are kept,
        /// so an empty dictionary means nothing needs writing. The same calls append change records
        /// to the result.
        /// </summary>
        private static Dictionary<string, List<object>> ComputeChangedProperties(SPHelperContext context,
            ProvisionUserParam provisionUserParam,
            ProvisionUserResult provisionUserResult,
            SerializedDirectoryEntry user)
        {
            // A fresh dictionary per call; callers own it and pass it to AddUser or ModifyUser.
            Dictionary<string, List<object>> properties = new Dictionary<string, List<object>>();

            // Don't touch cn -- it will cause us to not be able to locate the user by DN subsequently when we do a modify.
            // The cn will break the rename/move code below in case we fail later.
            if (user == null)
            {
                // cn only enters the dictionary at creation, and AddUser receives it among the
                // other attributes.
                ComputeChangedProperty(user, "cn", provisionUserParam.Cn, properties, provisionUserParam, provisionUserResult);
            }

            // Each call is a no-op unless the attribute name is in PropertiesToSet. The request
            // thereby controls which of these attributes may change, and a null requested value
            // clears an attribute that is listed.
            ComputeChangedProperty(user, "sAMAccountName", provisionUserParam.SAMAccountName, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "userPrincipalName", provisionUserParam.Upn, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "employeeID", provisionUserParam.EmployeeID, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "displayName", provisionUserParam.DisplayName, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "mail", provisionUserParam.Mail, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "title", provisionUserParam.Title, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "employeeType", provisionUserParam.EmployeeType, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "givenName", provisionUserParam.GivenName, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "sn", provisionUserParam.Sn, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "middleName", provisionUserParam.MiddleName, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "department", provisionUserParam.Department, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "c", provisionUserParam.C, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "countryCode", provisionUserParam.CountryCode, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "co", provisionUserParam.Co, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "st", provisionUserParam.St, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "postalCode", provisionUserParam.PostalCode, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "l", provisionUserParam.L, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "streetAddress", provisionUserParam.StreetAddress, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "physicalDeliveryOfficeName", provisionUserParam.PhysicalDeliveryOfficeName, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "telephoneNumber", provisionUserParam.TelephoneNumber, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "mobile", provisionUserParam.Mobile, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "company", provisionUserParam.Company, properties, provisionUserParam, provisionUserResult);
            // Multi-value attributes such as this one are compared as unordered lists.
            ComputeChangedMultiValueProperty(user, "carLicense", provisionUserParam.CarLicense, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "comment", provisionUserParam.Comment, properties, provisionUserParam, provisionUserResult);
            ComputeChangedMultiValueProperty(user, "departmentNumber", provisionUserParam.DepartmentNumber, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "description", provisionUserParam.Description, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "displayNamePrintable", provisionUserParam.DisplayNamePrintable, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "division", provisionUserParam.Division, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "employeeNumber", provisionUserParam.EmployeeNumber, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "facsimileTelephoneNumber", provisionUserParam.FacsimileTelephoneNumber, properties, provisionUserParam, provisionUserResult);
            ComputeChangedMultiValueProperty(user, "otherFacsimileTelephoneNumber", provisionUserParam.OtherFacsimileTelephoneNumber, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "generationQualifier", provisionUserParam.GenerationQualifier, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "ipPhone", provisionUserParam.IpPhone, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "homePhone", provisionUserParam.HomePhone, properties, provisionUserParam, provisionUserResult);
            ComputeChangedMultiValueProperty(user, "otherHomePhone", provisionUserParam.OtherHomePhone, properties, provisionUserParam, provisionUserResult);
            ComputeChangedMultiValueProperty(user, "otherIpPhone", provisionUserParam.OtherIpPhone, properties, provisionUserParam, provisionUserResult);
            ComputeChangedMultiValueProperty(user, "otherMobile", provisionUserParam.OtherMobile, properties, provisionUserParam, provisionUserResult);
            ComputeChangedMultiValueProperty(user, "otherPager", provisionUserParam.OtherPager, properties, provisionUserParam, provisionUserResult);
            ComputeChangedMultiValueProperty(user, "otherTelephone", provisionUserParam.OtherTelephone, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "homePostalAddress", provisionUserParam.HomePostalAddress, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "pager", provisionUserParam.Pager, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "personalTitle", provisionUserParam.PersonalTitle, properties, provisionUserParam, provisionUserResult);
            ComputeChangedMultiValueProperty(user, "postOfficeBox", provisionUserParam.PostOfficeBox, properties, provisionUserParam, provisionUserResult);
            ComputeChangedMultiValueProperty(user, "postalAddress", provisionUserParam.PostalAddress, properties, provisionUserParam, provisionUserResult);
            ComputeChangedProperty(user, "initials", provisionUserParam.Initials, properties, provisionUserParam, provisionUserResult);

            // Manager needs special work.
            if (provisionUserParam.ManagerUserId != null)
            {
                // The manager is given as a guid and compared and written as the manager's DN.
                SerializedDirectoryEntry managerUser = SPHelper.GetObjectByGuid(context, provisionUserParam.ManagerUserId);
                if (managerUser != null)
                {
                    string managerDn = managerUser.Properties["distinguishedName"][0];
                    s_logger.DebugFormat("Found managerDn {0} using ManagerUserId {1}", managerDn, provisionUserParam.ManagerUserId);
                    // Goes through the same PropertiesToSet filter, so a resolved manager is
                    // ignored unless "manager" is listed; the guid lookup still happens either
                    // way.
                    ComputeChangedProperty(user, "manager", managerDn, properties, provisionUserParam, provisionUserResult);
                }
                else
                {
                    string errMsg = String.Format("Unable to find manager using ManagerUserId {0}", provisionUserParam.ManagerUserId);
                    s_logger.WarnFormat(errMsg);
                    // A missing manager aborts the whole computation rather than skipping the
                    // attribute, and the calling helper reports it through its generic catch.
                    throw new InvalidOperationException(errMsg);
                }
            }
            else
            {
                // No ManagerUserId means clear: an existing manager is removed when "manager" is
                // in PropertiesToSet.
                ComputeChangedProperty(user, "manager", null, properties, provisionUserParam, provisionUserResult);
            }
            

            // Password
            if (provisionUserParam.TempPassword != null)
            {
                // A null TempPassword leaves the password attributes untouched for both creation
                // and update.
                ComputePasswordProperty(user, provisionUserParam.TempPassword, provisionUserParam.ForcePasswordChange, properties, provisionUserResult);
            }


            // Compute UserAccountControl.
            ComputeUserAccountControl(user, provisionUserParam.Disabled, properties, provisionUserParam, provisionUserResult);

            return properties;
        }

        // Used for the special case where the adUserId passed in is empty, which indicates the user account to assign
        // groups for is underteministic (but would have been created). Normally, this would be after a preview operation that also specified
        // deferring group license assignment until after user account creation is completed.
        //
        // We will simply assume that the missing user will exist on the server & not query. We need to return proper assign group results.
        private static void AssignNewUserGroupsInPreviewMode(SPHelperContext context,
            AssignUserGroupsParam assignUserGroupsParam,
            AssignUserGroupsResult assignUserGroupsResult)
        {
            // A null group list returns without setting Status or Substatus.
            if (assignUserGroupsParam.ADGroupIds == null)
            {
                // Nothing to do
                return;
            }

            // Counts groups that passed both checks; the final status requires every listed id to
            // pass.
            int successfullyChecked = 0;
            bool timeThresholdPassed = false;
            // Percentage handed to ProxyOperationContext.TimeThresholdPassed, read from the
            // AD.PercentageTimeThreshold setting with 85 as the default.
            int percentageTimeThreshold = Settings.GetInt("AD.PercentageTimeThreshold", 85);
            foreach (string groupGuid in assignUserGroupsParam.ADGroupIds)
            {
                // Once passed, the threshold stays passed: the OR short-circuits, so later ids are
                // marked GroupNotYetLookedUp without another check or lookup, and the overall
                // result becomes Failed.
                timeThresholdPassed = timeThresholdPassed || ProxyOperationContext.TimeThresholdPassed(percentageTimeThreshold);
                if (timeThresholdPassed)
                {
                    // We time out due to proxy agent connection time out threshold.
                    s_logger.DebugFormat("AssignNewUserGroupsInPreviewMode: timeThresholdPassed. Not yet look up groupGuid {0}", groupGuid);
                    assignUserGroupsResult.RecordGroupsAssignInfo(new GroupAssignInfo(groupGuid, GroupAssignStatusCode.GroupNotYetLookedUp));
                    continue;
                }

                // Only existence and domain are checked here, since there is no user entry to test
                // membership against.
                SerializedDirectoryEntry group = SPHelper.GetObjectByGuid(context, groupGuid);

                if (group == null)
                {
                    string errMsg = String.Format("Group with guid {0} not found. Skip adding user to this group.", groupGuid);
                    s_logger.DebugFormat(errMsg);
                    assignUserGroupsResult.RecordGroupsAssignInfo(new GroupAssignInfo(groupGuid, GroupAssignStatusCode.GroupNotFound, errMsg, null));
                    continue;
                }

                // groupDn falls back to null when the entry has no distinguishedName.
                string groupDn = group.Properties.ContainsKey("distinguishedName") ? group.Properties["distinguishedName"][0] : null;
                string groupDomain = ADUtility.DomainFromDN(groupDn);

                // If the service specified a groupDomain (non-null), then we surely want to validate that each group belongs to that domain.
                if (assignUserGroupsParam.GroupDomain != null && String.Compare(groupDomain, assignUserGroupsParam.GroupDomain, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    // The comparison ignores case, and a null GroupDomain switches the check off.
                    string errMsg = String.Format("Failed to assign user to group {0} ({1}) because the group is NOT in domain {2}",
                        groupDn, groupGuid, assignUserGroupsParam.GroupDomain);
                    s_logger.DebugFormat(errMsg);
                    assignUserGroupsResult.RecordGroupsAssignInfo(new GroupAssignInfo(groupGuid, GroupAssignStatusCode.GroupDomainMismatch, errMsg, null));
                    continue;
                }

                s_logger.DebugFormat("Preview assigned user to group {0} ({1})", groupDn, groupGuid);
                assignUserGroupsResult.RecordGroupsAssignInfo(new GroupAssignInfo(groupGuid, GroupAssignStatusCode.WillAssignGroup));
                // Only groups that reach this point count toward success.
                successfullyChecked++;
            }

            // Example: three ids with one not found gives 2 of 3 and reports Failed with
            // UnableToAssignGroups, though the other two still carry WillAssignGroup records. An
            // empty list gives 0 of 0 and succeeds.
            if (successfullyChecked == assignUserGroupsParam.ADGroupIds.Count)
            {
                assignUserGroupsResult.Status = ProvisionUserStatusCode.Succeeded;
                assignUserGroupsResult.Substatus = ProvisionUserSubstatusCode.WillAssignGroupsToUser;
            }
            else
            {
                assignUserGroupsResult.Status = ProvisionUserStatusCode.Failed;
                assignUserGroupsResult.Substatus = ProvisionUserSubstatusCode.UnableToAssignGroups;
            }
        }

        /// <summary>
        /// Membership is judged from data loaded once up front (tokenGroups SIDs and memberOf DNs)
        /// plus each group's own entry. A group counts as successful when it already contains the
        /// user or when the add, or its preview, succeeds. Lookup failures, domain mismatches,
        /// time-outs and failed adds are recorded per group but not counted.
        /// </summary>
        private static void AssignUserGroups(SPHelperContext context,
            AssignUserGroupsParam assignUserGroupsParam,
            AssignUserGroupsResult assignUserGroupsResult,
            bool isPreview,
            SerializedDirectoryEntry user)
        {
            // A null group list returns without setting Status or Substatus.
            if (assignUserGroupsParam.ADGroupIds == null)
            {
                // Nothing to do
                return;
            }

            // Used to match the group's member values and in the messages.
            string userDn = user.Properties["distinguishedName"][0];

            // If we got to this code, the user exist, let us go on to determine the group assignment.
            int successfullyChecked = 0;

            #region Prepare existing user group information (so as to determine whether to add user to each group).
            // Reads the SIDs from the entry's tokenGroups attribute through ADHelper. A null
            // return leaves the SID set empty, so the first membership test never matches.
            List<SecurityIdentifier> userTokenGroupSids = ADHelper.GetTokenGroupSids(user, assignUserGroupsParam.Server, "tokenGroups");

            // If found, these will be the SIDs of the groups that a user is already a member of so as to avoid unnecessary
            // need to check if the user is already a member of each group.
            HashSet<string> groupGuidsOfUserTokenGroupSids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (userTokenGroupSids != null)
            {
                foreach (SecurityIdentifier userTokenSid in userTokenGroupSids)
                {
                    // Stores SecurityIdentifier.Value strings, which are later looked up with each
                    // group's objectSid string, ignoring case.
                    groupGuidsOfUserTokenGroupSids.Add(userTokenSid.Value);
                }
            }

            // If found, these will be list of group distinguished names that a user is already a member of so as to avoid unnecessary
            // need to check if user is a member of each group, which can be faster.
            HashSet<string> groupDnsOfMemberOf = new HashSet<string>(user.Properties.ContainsKey("memberOf") ? user.Properties["memberOf"] : new List<string>(), StringComparer.OrdinalIgnoreCase);
            #endregion

            bool timeThresholdPassed = false;
            int percentageTimeThreshold = Settings.GetInt("AD.PercentageTimeThreshold", 85);
            foreach (string groupGuid in assignUserGroupsParam.ADGroupIds)
            {
                // Same sticky time-out as the preview path: after the first positive check every
                // remaining id is recorded as GroupNotYetLookedUp.
                timeThresholdPassed = timeThresholdPassed || ProxyOperationContext.TimeThresholdPassed(percentageTimeThreshold);
                if (timeThresholdPassed)
                {
                    // We time out due to proxy agent connection time out threshold.
                    s_logger.DebugFormat("AssignUserGroups: timeThresholdPassed. Not yet look up groupGuid {0}", groupGuid);
                    assignUserGroupsResult.RecordGroupsAssignInfo(new GroupAssignInfo(groupGuid, GroupAssignStatusCode.GroupNotYetLookedUp));
                    continue;
                }

                // Each group is looked up by guid, so every id costs one directory lookup before
                // any membership test.
                SerializedDirectoryEntry group = SPHelper.GetObjectByGuid(context, groupGuid);

                if (group == null)
                {
                    string errMsg = String.Format("Group with guid {0} not found. Skip adding user to this group.",
                        groupGuid);
                    s_logger.DebugFormat(errMsg);
                    // A missing group is recorded with its message and the loop moves on.
                    assignUserGroupsResult.RecordGroupsAssignInfo(new GroupAssignInfo(groupGuid, GroupAssignStatusCode.GroupNotFound, errMsg, null));
                    continue;
                }

                string groupDn = group.Properties.ContainsKey("distinguishedName") ? group.Properties["distinguishedName"][0] : null;
                string groupDomain = ADUtility.DomainFromDN(groupDn);

                // If the service specified a groupDomain (non-null), then we surely want to validate that each group belongs to that domain.
                if (assignUserGroupsParam.GroupDomain != null && String.Compare(groupDomain, assignUserGroupsParam.GroupDomain, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    string errMsg = String.Format("Failed to assign user {0} ({1}) to group {2} ({3}) because the group is NOT in domain {4}",
                        userDn, user.Guid, groupDn, groupGuid, assignUserGroupsParam.GroupDomain);
                    s_logger.DebugFormat(errMsg);
                    // The group's domain must match GroupDomain when one is given; the user's own
                    // domain plays no part in this check.
                    assignUserGroupsResult.RecordGroupsAssignInfo(new GroupAssignInfo(groupGuid, GroupAssignStatusCode.GroupDomainMismatch, errMsg, null));
                    continue;
                }

                // Try to match the user as membership, in following order:
                // 1. try to do a fast match by group.objectSid in user.tokenGroup list.
                // 2. try to do a fast match by group.distinguishedName in user.memberOf list.
                // 3. try to match user.primaryGroupId to the end of group.objectSid.
                // 4. try to match group.member with user.distinguishedName
                // 5. otherwise add the user to the group.
                string groupSid = group.Properties["objectSid"][0];

                // Step 1.
                if (groupGuidsOfUserTokenGroupSids.Contains(groupSid))
                {
                    // tokenGroups can include memberships reached through nested groups, so this
                    // catches indirect membership that memberOf would miss.
                    s_logger.DebugFormat("User {0} ({1}) already in group {2} ({3}) based on tokenGroupSid: {4}", userDn, user.Guid, groupDn, group.Guid, groupSid);
                    assignUserGroupsResult.RecordGroupsAssignInfo(new GroupAssignInfo(groupGuid, GroupAssignStatusCode.GroupAlreadyContainsMember));
                    successfullyChecked++;
                    continue;
                }

                // Step 2.
                else if (groupDnsOfMemberOf.Contains(groupDn))
                {
                    // memberOf holds the user's direct memberships as DNs; comparison ignores
                    // case.
                    s_logger.DebugFormat("User {0} ({1}) already in group {2} ({3}) based on user.memberOf", userDn, user.Guid, groupDn, group.Guid);
                    assignUserGroupsResult.RecordGroupsAssignInfo(new GroupAssignInfo(groupGuid, GroupAssignStatusCode.GroupAlreadyContainsMember));
                    successfullyChecked++;
                    continue;
                }

                // Step 3.
                else if (IsUserInPrimaryGroup(user, group))
                {
                    // Read again only for the log line; IsUserInPrimaryGroup has already confirmed
                    // the attribute exists.
                    string userPrimaryGroupID = user.Properties["primaryGroupID"][0];
                    s_logger.DebugFormat("User {0} ({1}) already in group {2} ({3}) based on PrimaryGroupID {4}, groupSid {5}", userDn, user.Guid, groupDn, group.Guid, userPrimaryGroupID, groupSid);
                    assignUserGroupsResult.RecordGroupsAssignInfo(new GroupAssignInfo(groupGuid, GroupAssignStatusCode.GroupAlreadyContainsMember));
                    successfullyChecked++;
                    continue;
                }

                // Step 4.
                else if (GroupHasMember(group, userDn))
                {
                    // Last check before adding: a linear scan of the group's loaded member values.
                    s_logger.DebugFormat("User {0} ({1}) already in group {2} ({3}) based on group.member", userDn, user.Guid, groupDn, group.Guid);
                    assignUserGroupsResult.RecordGroupsAssignInfo(new GroupAssignInfo(groupGuid, GroupAssignStatusCode.GroupAlreadyContainsMember));
                    successfullyChecked++;
                    continue;
                }
                
                // Step 5.
                else if (AssignUserToGroup(context, assignUserGroupsResult, isPreview, user, group)) 
                {
                    // AssignUserToGroup records its own GroupAssignInfo for both outcomes; only a
                    // true return is counted.
                    successfullyChecked++;
                    continue;
                }
            }

            if (successfullyChecked == assignUserGroupsParam.ADGroupIds.Count)
            {
                assignUserGroupsResult.Status = ProvisionUserStatusCode.Succeeded;
                // Preview and real runs differ only in this success substatus.
                assignUserGroupsResult.Substatus = isPreview ? ProvisionUserSubstatusCode.WillAssignGroupsToUser : ProvisionUserSubstatusCode.GroupsAssigned;
            }
            else
            {
                assignUserGroupsResult.Status = ProvisionUserStatusCode.Failed;
                assignUserGroupsResult.Substatus = ProvisionUserSubstatusCode.UnableToAssignGroups;
            }
        }

        /// <summary>
        /// A primary group is not listed in memberOf, so it is matched through the SID. The user
        /// and group must share a domain, and the group's objectSid must end with "-" plus
        /// primaryGroupID. Example: primaryGroupID "1200" matches a SID ending "-1200" but not one
        /// ending "-11200", because the dash is part of the suffix.
        /// </summary>
        private static bool IsUserInPrimaryGroup(SerializedDirectoryEntry user, SerializedDirectoryEntry group)
        {
            if (!user.Properties.ContainsKey("primaryGroupID"))
            {
                return false;
            }

            string userDn = user.Properties["distinguishedName"][0];
            string userDomain = ADUtility.DomainFromDN(userDn);

            string groupDn = group.Properties.ContainsKey("distinguishedName") ? group.Properties["distinguishedName"][0] : null;
            // A group without distinguishedName gets a null domain, which fails the comparison
            // below unless the user's domain is also null.
            string groupDomain = groupDn == null ? null : ADUtility.DomainFromDN(groupDn);

            if (String.Compare(userDomain, groupDomain, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }

            string userPrimaryGroupID = user.Properties["primaryGroupID"][0];
            string groupSid = group.Properties["objectSid"][0];
            // A plain string suffix test on the SID text; no SID parsing is involved.
            bool isPrimaryGroup = groupSid.EndsWith("-" + userPrimaryGroupID);
            if (!isPrimaryGroup)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks only the member values present on the fetched entry, comparing DNs
        /// case-insensitively; a group without the attribute is treated as having no members.
        /// </summary>
        private static bool GroupHasMember(SerializedDirectoryEntry group, string useDn)
        {
            if (!group.Properties.ContainsKey("member"))
            {
                return false;
            }

            foreach (string member in group.Properties["member"])
            {
                if (String.Compare(useDn, member, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Exceptions raised inside the try are recorded as GroupNotAssigned with their message and
        /// full text, and the method returns false, so the loop in AssignUserGroups moves on to the
        /// next group. The group guid recorded here comes from the fetched entry, not from the
        /// requested id string.
        /// </summary>
        private static bool AssignUserToGroup(SPHelperContext context, AssignUserGroupsResult assignUserGroupsResult, bool isPreview, SerializedDirectoryEntry user, SerializedDirectoryEntry group) 
        {
            string userGuid = user.Guid.ToString();
            string userDn = user.Properties["distinguishedName"][0];
            string groupGuid = group.Guid.ToString();
            // A missing distinguishedName only affects the log text here; the add itself uses the
            // group's guid.
            string groupDn = group.Properties.ContainsKey("distinguishedName") ? group.Properties["distinguishedName"][0] : null;

            try
            {
                if (isPreview)
                {
                    s_logger.DebugFormat("Preview assigned user {0} ({1}) to group {2} ({3})", userDn, userGuid, groupDn, groupGuid);
                    // Preview assumes the add would succeed and records WillAssignGroup.
                    assignUserGroupsResult.RecordGroupsAssignInfo(new GroupAssignInfo(groupGuid, GroupAssignStatusCode.WillAssignGroup));
                }
                else
                {
                    // The membership change is made through the group's guid and the user's DN.
                    SPHelper.AddToGroup(context, group.Guid, userDn);
                    s_logger.DebugFormat("Assigned user {0} ({1}) to group {2} ({3})", userDn, userGuid, groupDn, groupGuid);
                    assignUserGroupsResult.RecordGroupsAssignInfo(new GroupAssignInfo(groupGuid, GroupAssignStatusCode.GroupAssigned));
                }
                // Reached only when no exception occurred, in either mode.
                return true;
            }
            catch (SPHelperException epex)
            {
                s_logger.DebugFormat("Failed to assign user {0} ({1}) to group {2} ({3}) due to SPHelperException: {4}", userDn, userGuid, groupDn, groupGuid, epex);
                assignUserGroupsResult.RecordGroupsAssignInfo(new GroupAssignInfo(
                    groupGuid, GroupAssignStatusCode.GroupNotAssigned,
                    epex.ErrorMessage ?? epex.Message, epex.ToString()));
            }
            catch (Exception ex)
            {
                s_logger.DebugFormat("Failed to assign user {0} ({1}) to group {2} ({3}) due to Exception: {4}", userDn, userGuid, groupDn, groupGuid, ex);
                assignUserGroupsResult.RecordGroupsAssignInfo(new GroupAssignInfo(groupGuid, GroupAssignStatusCode.GroupNotAssigned, ex.Message, ex.ToString()));
            }

            // Reached only after one of the catch blocks has recorded GroupNotAssigned.
            return false;
        }

        /// <summary>
        /// Compares the DN rebuilt from Cn and ContainerDn with the current one. If they differ, it
        /// applies the policy checks, then renames or moves with one ModifyUserDn call. It returns
        /// false only when a policy check refuses, having filled Status, Substatus and
        /// ErrorMessage. Otherwise it updates UserDn, records the cn and distinguishedName changes
        /// and returns true.
        /// </summary>
        private static bool RenameOrMoveUser(SPHelperContext context, ProvisionUserParam provisionUserParam, bool isPreview, SerializedDirectoryEntry user, ref ProvisionUserResult provisionUserResult)
        {
            // Cn is escaped before the RDN is built; for example, Cn "Sales, East" becomes
            // "CN=Sales\, East".
            string newCn = "CN=" + EscapeDnValue(provisionUserParam.Cn);
            string newParentDn = provisionUserParam.ContainerDn;
            string newUserDn = newCn + "," + newParentDn;

            // The stored cn is used only for the error text and the change record; the decision
            // itself compares full DNs.
            string userCn = user.Properties.ContainsKey("cn") ? user.Properties["cn"][0] : null;

            string userDn = user.Properties["distinguishedName"][0];
            // The current domain is also the domain handed to ModifyUserDn.
            string currentDomain = ADUtility.DomainFromDN(userDn);

            string newParentDnDomain = ADUtility.DomainFromDN(newParentDn);

            // The DN is rebuilt as "CN=" plus the escaped Cn plus "," plus ContainerDn. It is compared without
            // regard to case, so a change only in letter case is treated as a no-op and is not
            // renamed.
            if (String.Compare(newUserDn, userDn, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Same user so no-op.
                return true;
            }

            // New user-dn and old user-dn are disjoint
            if (!provisionUserParam.AllowDomainMove)
            {
                // Cross domain move not allowed
                if (String.Compare(currentDomain, newParentDnDomain, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    // With AllowDomainMove false, a target container in another domain is refused
                    // first, before the same-domain rules are consulted.
                    string errMsg = String.Format("Cross domain user move not allowed: domain={0}, newParentDomain={1}", currentDomain, newParentDnDomain);
                    s_logger.WarnFormat("RenameOrMoveUser: {0}", errMsg);
                    provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                    provisionUserResult.Substatus = ProvisionUserSubstatusCode.CrossDomainUserMoveNotAllowed;
                    provisionUserResult.ErrorMessage = errMsg;
                    return false;
                }

                // The OU and CN rules are only evaluated when AllowDomainMove is false, so setting
                // AllowDomainMove lifts all three restrictions. Likewise, AllowCnChange is only
                // consulted when AllowOuMoveInSameDomain is false.
                if (!provisionUserParam.AllowOuMoveInSameDomain)
                {
                    // Moving within the same domain is not allowed.
                    string currentParentDn = ADUtility.GetParentDN(userDn);
                    // Parent DNs are compared ignoring case; for example, a user under OU=A asked
                    // to go to OU=B is refused here.
                    if (String.Compare(currentParentDn, newParentDn, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        string errMsg = String.Format("User OU move in same domain not allowed: currentParentDn={0}, newParentDistinguishedName={1}", currentParentDn, newParentDn);
                        s_logger.WarnFormat("RenameOrMoveUser: {0}", errMsg);
                        provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                        provisionUserResult.Substatus = ProvisionUserSubstatusCode.SameDomainUserOUMoveNotAllowed;
                        provisionUserResult.ErrorMessage = errMsg;
                        return false;
                    }

                    // Reached only when the parent matches but the DN differs, which means the CN
                    // part differs, for example CN=Old versus CN=New under the same OU.
                    if (!provisionUserParam.AllowCnChange)
                    {
                        // Changing the user's CN is not allowed.
                        // This is a little tricky as the CN of a user changes shortly after a move
                        // so this would lead to an inconsistent information. But still at least let us record what
                        //  we see before any thing is done.
                        string errMsg = String.Format("User CN change not allowed: userCn={0}, newCn={1}", userCn, provisionUserParam.Cn);
                        s_logger.WarnFormat("RenameOrMoveUser: {0}", errMsg);
                        provisionUserResult.Status = ProvisionUserStatusCode.Failed;
                        provisionUserResult.Substatus = ProvisionUserSubstatusCode.UserCnChangeNotAllowed;
                        provisionUserResult.ErrorMessage = errMsg;
                        return false;
                    }
                }

            }

            // So we must rename or move the user in AD; report the new user DN.
            provisionUserResult.UserDn = newUserDn;
            // UserDn already holds the new DN at this point, so preview reports where the user
            // would end up.
            if (isPreview)
            {
                s_logger.DebugFormat("Preview renamed or moved user of dn {0} to newDn {1}", userDn, newUserDn);
            }
            else
            {
                // One call covers both rename and move: the new parent and the escaped RDN are
                // passed together, against the user's current domain.
                SPHelper.ModifyUserDn(context, currentDomain, userDn, newParentDn, newCn);
                s_logger.DebugFormat("Renamed or moved user of dn {0} to newDn {1}", userDn, newUserDn);
            }


            // record property change of userCn (cn) and userDn (distinguishedName)
            if (String.Compare(provisionUserParam.Cn, userCn, StringComparison.OrdinalIgnoreCase) != 0)
            {
                // The unescaped Cn is compared with the stored cn ignoring case, so a pure move
                // records only the distinguishedName change.
                provisionUserResult.RecordProperyChange("cn", userCn, provisionUserParam.Cn);
            }
            // Recorded for every rename or move, including previews.
            provisionUserResult.RecordProperyChange("distinguishedName", userDn, newUserDn);

            return true;
        }

        /// <summary>
        /// Prefixes a backslash to each backslash, comma, plus, double quote, angle bracket,
        /// semicolon and equals sign, to a leading '#', and to a leading or trailing space.
        /// Example: " #a,b" becomes "\ #a\,b": the leading space and the comma are escaped, while
        /// '#' at index 1 is left alone. Null and empty input are returned unchanged, so a null Cn
        /// yields "CN=" in the caller.
        /// </summary>
        private static string EscapeDnValue(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                // A one-character value that is a space is both first and last, so it gets a
                // single backslash.
                if ("\\,+\"<>;=".IndexOf(ch) >= 0 || (ch == '#' && i == 0) || (ch == ' ' && (i == 0 || i == value.Length - 1)))
                {
                    sb.Append('\\');
                }
                sb.Append(ch);
            }
            return sb.ToString();
        }

        // Determine an existing user by trying the requested determination methods in order:
        // UserPrincipalName, SAMAccountName or EmployeeID. The first match wins.
        private static SerializedDirectoryEntry DetermineUser(SPHelperContext context, ProvisionUserParam provisionUserParam)
        {
            // Tries the methods in the caller's order and returns the first non-null match, so
            // later methods are not queried. Each lookup is scoped to the parameter's Domain. A
            // method value without a case is skipped, and a null list or no match returns null.
            if (provisionUserParam.UserDeterminationMethods != null)
            {
                // Prefer the strict order to get the result.
                foreach (UserDeterminationMethod determinationMethod in provisionUserParam.UserDeterminationMethods)
                {
                    SerializedDirectoryEntry user;
                    switch (determinationMethod)
                    {
                        case UserDeterminationMethod.Upn:
                            user = SPHelper.GetObjectByUpn(context, provisionUserParam.Domain, provisionUserParam.Upn);
                            if (user != null)
                            {
                                s_logger.DebugFormat("Determined user with upn {0} as an existing user: Path={1}, Guid={2}", provisionUserParam.Upn, user.Path, user.Guid);
                                // Returning here skips the remaining methods even if they would
                                // match a different entry.
                                return user;
                            }
                            break;
                        case UserDeterminationMethod.SAMAccountName:
                            user = SPHelper.GetObjectBySAMAccountName(context, provisionUserParam.Domain, provisionUserParam.SAMAccountName);
                            if (user != null)
                            {
                                s_logger.DebugFormat("Determined user with SAMAccountName {0} as an existing user: Path={1}, Guid={2}", provisionUserParam.SAMAccountName, user.Path, user.Guid);
                                return user;
                            }
                            break;
                        case UserDeterminationMethod.EmployeeID:
                            user = SPHelper.GetObjectByEmployeeID(context, provisionUserParam.Domain, provisionUserParam.EmployeeID);
                            if (user != null)
                            {
                                s_logger.DebugFormat("Determined user with EmployeeID {0} as an existing user: Path={1}, Guid={2}", provisionUserParam.EmployeeID, user.Path, user.Guid);
                                return user;
                            }
                            break;
                    }
                }
            }
            // FindCandidate turns this null into Failed with no substatus.
            return null;
        }
        #endregion
    }
}
