using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zalmevik.Cloud.InboundProvisioning.Interfaces
{
    /// <summary>
    /// ProvisionUserParamBase for inbound provisioning.
    /// </summary>
    [Serializable]
    public abstract class ProvisionUserParamBase
    {
        /// <summary>
        /// RequestId is passed to the caller as it is, and it can be used for tracking.
        /// </summary>
        public string RequestId;
        /// <summary>
        /// AdminUserName is UPN format of AD user name with admin right.
        /// </summary>
        public string AdminUserName;
        /// <summary>
        /// AdminPassword is password of AD admin.
        /// </summary>
        public string AdminPassword; // will be cleared before logging

        /// <summary>
        /// The AD user's GUID
        /// </summary>
        public string ADUserId;

        /// <summary>
        /// Fully qualified domain name such as test.local
        /// </summary>
        public string Domain;
        /// <summary>
        /// Domain controller host name.
        /// It can be empty, then this connector finds a DC to access in the domain.
        /// </summary>
        public string Server;
    }

    /// <summary>
    /// ProvisionUserParam for inbound provisioning.
    /// </summary>
    [Serializable]
    public class ProvisionUserParam : ProvisionUserParamBase
    {
        #region Fields of ProvisionUserParam.
        #region Fields of processing control.
        /// <summary>
        /// In DN format, it will be passed to ProvisionUser only when creating a user.
        /// If the user already exists, this value will not be used,
        /// or user will be moved to this container based on AllowXXXMove parameter.
        /// null is not allowed, empty is allowed and the user is created in the domain's default user container.
        /// </summary>
        public string ContainerDn;
        /// <summary>
        /// Passed DN of the user to operate if the user has been created, updated or deleted.
        /// It can be used for a confirmation if the AD user was acutally operated.
        /// </summary>
        public string ExpectedUserDn;
        /// <summary>
        /// Specify whether a provisioned user can be in a domain that this connector is not operating.
        /// If true, UPN format user name like "user@otherdomain.com" can be specified for administrative group assignment.
        /// </summary>
        public bool AllowCrossDomainUser;
        /// <summary>
        /// Methods to find out existing AD user.
        /// If multiple methods are specified, the connector checks those methods in the array order.
        /// If method is specified but where condition (value is null or empty) is not met,
        /// such methods will be skipped.
        /// If user cannot be uniquely identified due to multiple hits, result will be Failed.
        /// </summary>
        public UserDeterminationMethod[] UserDeterminationMethods;
        /// <summary>
        /// It will be matched with a value of userPrincipalName attribute of AD user.
        /// </summary>
        public string Upn;
        /// <summary>
        /// It will be matched with a value of sAMAccountName attribute of AD user.
        /// </summary>
        public string SAMAccountName;
        /// <summary>
        /// It will be matched with a value of employeeID attribute of AD user.
        /// </summary>
        public string EmployeeID;
        /// <summary>
        /// CN allows changing in this updating if the AD value is different.
        /// Do not check rename permission in this connector.
        /// </summary>
        public bool AllowCnChange;
        /// <summary>
        /// Allow moving user's object in the same domain in this updating.
        /// </summary>
        public bool AllowOuMoveInSameDomain;
        /// <summary>
        /// Allow moving user into another domain using ADMT.
        /// Must have an enough right if allowed. If there is a conflict of cn, the user will be renamed.
        /// Cannot move user into AllowCrossDomainUser = False domain.
        /// </summary>
        public bool AllowDomainMove;
        /// <summary>
        /// If a new user is not created due to IgnoreUserCreation is true, UserCreationSkipped will be returned.
        /// </summary>
        public bool IgnoreUserCreation;
        /// <summary>
        /// Expected CN, must be specified.
        /// </summary>
        public string Cn;
        #endregion

        #region Fields of changes to AD.

        /// <summary>
        /// AD value will be modified with this value.
        /// Use global catalog to check uniqueness.
        /// </summary>
        public string DisplayName;
        /// <summary>
        /// AD value will be modified with this value.
        /// Use global catalog to check uniqueness.
        /// </summary>
        public string Mail;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string Title;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string EmployeeType;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string GivenName;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string Sn;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string MiddleName;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string Department;
        /// <summary>
        /// C.
        /// </summary>
        public string C;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string CountryCode;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string Co;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string St;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string PostalCode;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string L;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string StreetAddress;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string PhysicalDeliveryOfficeName;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string TelephoneNumber;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string Mobile;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string Company;
        /// <summary>
        /// AD user ID of the manager.
        /// </summary>
        public string ManagerUserId;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public List<string> CarLicense;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string Comment;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public List<string> DepartmentNumber;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string Description;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string DisplayNamePrintable;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string Division;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string EmployeeNumber;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string FacsimileTelephoneNumber;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public List<string> OtherFacsimileTelephoneNumber;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string GenerationQualifier;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string IpPhone;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string HomePhone;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public List<string> OtherHomePhone;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public List<string> OtherIpPhone;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public List<string> OtherMobile;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public List<string> OtherPager;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public List<string> OtherTelephone;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string HomePostalAddress;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string Pager;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string PersonalTitle;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public List<string> PostOfficeBox;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public List<string> PostalAddress;
        /// <summary>
        /// AD value will be modified with this value.
        /// </summary>
        public string Initials;
        /// <summary>
        /// AD userAccoutControl userDisabled flag will be set accordingly.
        /// </summary>
        public bool Disabled;
        /// <summary>
        /// Only when user is created, and it will be the initial password and also immediate period is set to zero.
        /// To create a user with no password without specifying this parameter, reset password with administration control once proxy user is created.
        /// </summary>
        public string TempPassword; // must be cleared before logging
        /// <summary>
        /// Note that the flag value of passwordNeverExpires must be set to False for this operation to work.
        /// True means password must be changed within this provisioning.
        /// Otherwise nothing happens.
        /// </summary>
        public bool ForcePasswordChange;

        /// <summary>
        /// Only for updating and when user created (user exists before) with Meta.PropertyChanges.
        /// null means all properties.
        /// Validation of property name will not be done.
        /// </summary>
        public List<string> PropertiesToSet;
        #endregion
        #endregion

        #region Methods of ProvisionUserParam.
        /// <summary>
        /// Make a deep copy of this itself, and clear passwords.
        /// </summary>
        /// <returns></returns>
        public ProvisionUserParam GetObjectToLog()
        {
            // When neither password is set there is nothing to hide, so the instance itself is
            // returned rather than a copy; callers must not modify the result, since changes would
            // reach the live request.
            if (this.AdminPassword == null && this.TempPassword == null)
            {
                // The same reference is returned here, so whatever is logged on this path is the
                // object the operation works on.
                return this;
            }
            else
            {
                // The JSON round trip yields an independent object, so overwriting the password
                // fields below leaves the caller's request intact. Only members Json.NET
                // serializes by default are carried over, which here means the public fields.
                var copy = JsonConvert.DeserializeObject<ProvisionUserParam>(JsonConvert.SerializeObject(this));
                // Each password is replaced by a marker that still tells the reader whether a
                // value was supplied, without revealing it. For example, a request with an admin
                // password and no temporary password logs "<cleared>" and "<null>".
                copy.AdminPassword = this.AdminPassword == null ? "<null>" : "<cleared>";
                // Reached when at least one password is set; the other may still be null, which is
                // why both are mapped separately.
                copy.TempPassword = this.TempPassword == null ? "<null>" : "<cleared>";
                return copy;
            }
        }
        #endregion
    }
    #region AssignUserGroupsParam interface for inbound provisioning.
    /// <summary>
    /// AssignUserGroupsParam for inbound provisioning.
    /// </summary>
    public class AssignUserGroupsParam : ProvisionUserParamBase
    {
        #region Fields of AssignUserGroupsParam.
        /// <summary>
        /// The AD Domain contains a group.
        /// </summary>
        public string GroupDomain;
        /// <summary>
        /// AD User ID of group to be added into "member" attribute of group.
        /// </summary>
        public List<string> ADGroupIds;
        #endregion

        /// <summary>
        /// Make a deep copy of this itself, and clear passwords.
        /// </summary>
        /// <returns></returns>
        public AssignUserGroupsParam GetObjectToLog()
        {
            // This request has only the admin password, so a null password means the instance can
            // be logged as it stands and is returned without copying.
            if (this.AdminPassword == null)
            {
                return this;
            }
            else
            {
                // The round trip also makes new lists for ADGroupIds, so the logged copy shares no
                // group list with the live request.
                var copy = JsonConvert.DeserializeObject<AssignUserGroupsParam>(JsonConvert.SerializeObject(this));
                // The null branch cannot be taken here, because a null password already returned
                // above; the result is always "<cleared>".
                copy.AdminPassword = this.AdminPassword == null ? "<null>" : "<cleared>";
                return copy;
            }
        }
    }
    #endregion

    #region ProvisionUserResult interface for inbound provisioning.
    /// <summary>
    /// ProvisionUserResult for inbound provisioning.
    /// </summary>
    [Serializable]
    public class ProvisionUserResult
    {
        #region Parameters for ProvisionUserResult.
        /// <summary>
        /// clone of ProvisionUserParam.RequestId.
        /// </summary>
        public string RequestId;
        /// <summary>
        /// clone of ProvisionUserParam.ADUserId.
        /// </summary>
        public string ADUserId;
        /// <summary>
        /// for checking that specified user was actually created, deleted or modified.
        /// </summary>
        public string UserDn;
        /// <summary>
        /// "Succeeded" or "Skipped" or "Failed" in enum of completion of provisioning.
        /// </summary>
        public ProvisionUserStatusCode Status;
        /// <summary>
        /// in enum, what actual operation resulted.
        /// </summary>
        public ProvisionUserSubstatusCode Substatus;
        /// <summary>
        /// message generated in the connector when substatus is not specified expectedly (like UserNotFound).
        /// </summary>
        public string ErrorMessage;
        /// <summary>
        /// output of Exception.Tostring if error.
        /// </summary>
        public string ExceptionString;
        /// <summary>
        /// Reflect the result of ProvisionUserParam.TempPassword.
        /// </summary>
        public bool TempPasswordSet;
        /// <summary>
        /// Based on the "userAccoutControl" attribute value of AD, if passwordExpired flag is set, true otherwise false.
        /// </summary>
        public bool PasswordNeedToBeChanged;
        /// <summary>
        /// "NoChange" or "DisabledUser" or "EnabledUser" in enum of changes of enabled value.
        /// </summary>
        public UserAccountControlAction UserAccountControlAction;
        /// <summary>
        /// This value can be detailed user access log on Cloud.
        /// </summary>
        public List<ChangedPropertyInfo> ChangedProperties;
        #endregion

        #region Constructor of ProvisionUserResult.
        /// <summary>
        /// Constructor of ProvisionUserResult.
        /// </summary>
        public ProvisionUserResult()
        {
            // The list is created up front so that both RecordProperyChange overloads can append
            // without a null check. A result that records no change still serializes an empty
            // list.
            this.ChangedProperties = new List<ChangedPropertyInfo>();
        }
        #endregion

        #region Methods of ProvisionUserResult.
        /// <summary>
        /// Record a single attribute change.
        /// </summary>
        /// <param name="attributeName"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        public void RecordProperyChange(string attributeName, string oldValue, string newValue)
        {
            // A null old or new value becomes a null list rather than a list holding null. This
            // matches ChangedPropertyInfo, where a null OldValues marks a value set at creation
            // and a null NewValues marks a removal.
            this.ChangedProperties.Add(new ChangedPropertyInfo()
            {
                PropertyName = attributeName,
                OldValues = oldValue != null ? new List<string>() { oldValue } : null,
                NewValues = newValue != null ? new List<string>() { newValue } : null,
            });
        }

        /// <summary>
        /// Record a multiple attribute change.
        /// </summary>
        /// <param name="attributeName"></param>
        /// <param name="oldValues"></param>
        /// <param name="newValues"></param>
        public void RecordProperyChange(string attributeName, List<string> oldValues, List<string> newValues)
        {
            // The caller's lists are stored by reference, not copied. If the caller changes a list
            // after recording it, the recorded change changes too.
            this.ChangedProperties.Add(new ChangedPropertyInfo()
            {
                PropertyName = attributeName,
                OldValues = oldValues,
                NewValues = newValues,
            });
        }
        #endregion
    }
    /// <summary>
    /// information record of result of assigning group.
    /// </summary>
    [Serializable]
    public class GroupAssignInfo
    {
        /// <summary>
        /// Group Guid.
        /// </summary>
        public string GroupGuid;
        /// <summary>
        /// GroupAssignStatusCode
        /// </summary>
        public GroupAssignStatusCode Status;
        /// <summary>
        /// ErrorMessage of processing.
        /// </summary>
        public string ErrorMessage;
        /// <summary>
        /// ExceptionString of error.
        /// </summary>
        public string ExceptionString;

        /// <summary>
        /// Empty constructor of GroupAssignInfo.
        /// </summary>
        public GroupAssignInfo()
        {
        }
        /// <summary>
        /// Constructor of GroupAssignInfo.
        /// </summary>
        /// <param name="groupGuid">Group Guid</param>
        /// <param name="status">GroupAssignStatusCode</param>
        /// <param name="errorMessage">ErrorMessage of processing.</param>
        /// <param name="exceptionString">ExceptionString of error.</param>
        public GroupAssignInfo(string groupGuid, GroupAssignStatusCode status, string errorMessage, string exceptionString)
        {
            // Every field is stored as given, with no check. A null GroupGuid or an empty message
            // passes straight into the result.
            this.GroupGuid = groupGuid;
            this.Status = status;
            this.ErrorMessage = errorMessage;
            this.ExceptionString = exceptionString;
        }

        /// <summary>
        /// Constructor of GroupAssignInfo.
        /// </summary>
        /// <param name="groupGuid">Group Guid</param>
        /// <param name="status">GroupAssignStatusCode</param>
        public GroupAssignInfo(string groupGuid, GroupAssignStatusCode status)
        {
            // The error fields stay null, which is what a success entry or a message-free status
            // should carry.
            this.GroupGuid = groupGuid;
            this.Status = status;
        }
    }
    /// <summary>
    /// Result data of assigning user's groups.
    /// </summary>
    [Serializable]
    public class AssignUserGroupsResult : ProvisionUserResult
    {
        #region Parameters for AssignUserGroupsResult
        /// <summary>
        /// information record of result of assigning group.
        /// </summary>
        public List<GroupAssignInfo> GroupAssignInfos { get; set; }
        #endregion

        /// <summary>
        /// Constructor of AssignUserGroupsResult.
        /// </summary>
        public AssignUserGroupsResult()
        {
            // The list is created here so that RecordGroupsAssignInfo can always append. The
            // inherited ChangedProperties list is created by the base constructor, which runs
            // first.
            this.GroupAssignInfos = new List<GroupAssignInfo>();
        }

        /// <summary>
        /// add group information.
        /// </summary>
        /// <param name="groupAssignInfo">GroupAssignInfos.</param>
        public void RecordGroupsAssignInfo(GroupAssignInfo groupAssignInfo)
        {
            // Entries are kept in the order recorded, and duplicates and null are accepted
            // unchanged.
            this.GroupAssignInfos.Add(groupAssignInfo);
        }
    }
    #endregion

    /// <summary>
    /// information record of changes.
    /// </summary>
    [Serializable]
    public class ChangedPropertyInfo
    {
        /// <summary>
        /// Changed property name of AD attribute.
        /// </summary>
        public string PropertyName;
        /// <summary>
        /// null means new value at creation.
        /// </summary>
        public List<string> OldValues;
        /// <summary>
        /// null means removed.
        /// </summary>
        public List<string> NewValues;
    }

    #region GroupAssignStatusCode code for inbound provisioning.
    /// <summary>
    /// GroupAssignStatusCode for inbound provisioning.
    /// </summary>
    public enum GroupAssignStatusCode
    {
        /// <summary>
        /// generic success.
        /// </summary>
        GroupAssigned,                      // generic success
        /// <summary>
        /// specific case of failure.
        /// </summary>
        GroupNotAssigned,                   // specific case of failure
        /// <summary>
        /// specific case of failure.
        /// </summary>
        GroupNotFound,                      // specific case of failure
        /// <summary>
        /// specific case of failure (no cross domain is supported).
        /// </summary>
        GroupDomainMismatch,                // specific case of failure (no cross domain is supported)
        /// <summary>
        /// specific case of warning.
        /// </summary>
        GroupAlreadyContainsMember,         // specific case of warning
        /// <summary>
        /// only when calculating preview result, not yet determined.
        /// </summary>
        GroupNotYetLookedUp,                // only when calculating preview result, not yet determined
        /// <summary>
        /// only when calculating preview result, not yet determined.
        /// </summary>
        WillAssignGroup                     // only when calculating preview result, not yet determined
    }
    #endregion
    #region ProvisionUserStatusCode, ProvisionUserSubstatusCode, UserAccountControlAction, UserDeterminationMethod code for inbound provisioning.
    /// <summary>
    /// ProvisionUserStatusCode for inbound provisioning.
    /// </summary>
    public enum ProvisionUserStatusCode
    {
        /// <summary>
        /// specified success.
        /// </summary>
        Succeeded,
        /// <summary>
        /// specified success, but no need to change.
        /// </summary>
        Skipped,
        /// <summary>
        /// specified failure.
        /// </summary>
        Failed,
    }
    /// <summary>
    /// ProvisionUserSubstatusCode for inbound provisioning.
    /// </summary>
    public enum ProvisionUserSubstatusCode
    {
        /// <summary>
        /// For Succeeded
        /// </summary>
        UserAdded,                  // WillAddUser is actual success.
        /// <summary>
        /// The plain success codes above correspond one to one with the Will... preview codes
        /// below. A preview should report the Will... form of the code the real operation would
        /// return.
        /// </summary>
        UserModified,               // WillModifyUser is actual success.
        UserDeleted,                // WillDeleteUser is actual success.
        GroupsAssigned,             // WillAssignGroupsToUser is actual success.
        /// <summary>
        /// The preview codes from here on describe an outcome that has been calculated but not
        /// carried out; no change in AD has been made when one of them is returned.
        /// </summary>
        WillAddUser,                // calculated result of Preview.

        WillModifyUser,             // calculated result of Preview.
        WillDeleteUser,             // calculated result of Preview.
        WillAssignGroupsToUser,     // calculated result of Preview.
        /// <summary>
        /// Used with the Skipped status, when IgnoreUserCreation is true and the user was not
        /// found, so no user was created.
        /// </summary>
        UserCreationSkipped,        // For Skipped
        /// <summary>
        /// Like UserCreationSkipped, this code also ties to IgnoreUserCreation. Both belong to the
        /// non-failure part of the list that ends here.
        /// </summary>
        BootstrapSkipped,           // When IgnoreUserCreation is specified.

        /// <summary>
        /// For Failed error of servers' settings mismatch.
        /// </summary>
        NullContainerDn,            // error of servers' settings mismatch.
        /// <summary>
        /// error of servers' settings mismatch.
        /// </summary>
        ContainerNotInDomain,       // error of servers' settings mismatch.
        /// <summary>
        /// error of input data mismatch.
        /// </summary>
        InvalidADUserId,            // error of input data mismatch.
        /// <summary>
        /// error of input data mismatch.
        /// </summary>
        UserNotFound,               // error of input data mismatch.
        /// <summary>
        /// error of input data mismatch.
        /// </summary>
        CrossDomainUserNotAllowed,  // error of input data mismatch.
        /// <summary>
        /// error of construct collision.
        /// </summary>
        UserAlreadyExists,          // error of construct collision.

        /// <summary>
        /// The codes from here down describe the AD side refusing an otherwise well-formed request,
        /// in contrast to the input mismatches above.
        /// </summary>
        InvalidProperty,            // rejected by DirectoryService API.
        /// <summary>
        /// Concerns only the initial TempPassword. If it is returned, TempPasswordSet in the result
        /// should be false.
        /// </summary>
        UnableToSetPassword,        // rejected by AD policy.
        UnableToAddUser,            // rejected by DirectoryService API.
        UnableToModifyUser,         // rejected by DirectoryService API.
        UnableToDeleteUser,         // rejected by DirectoryService API.

        UnableToAssignGroups,       // rejected by DirectoryService API.
        /// <summary>
        /// Results from the supplied AdminUserName and AdminPassword, which are the values
        /// GetObjectToLog hides.
        /// </summary>
        InvalidCredential,          // invalid AdminUserName and/or AdminPassword.
        InsufficientAccessRights,   // DirectoryServices API result.

        /// <summary>
        /// Differs from InvalidProperty in that it concerns the name, such as Cn, rather than other
        /// attribute values.
        /// </summary>
        InvalidName,                // for example, Cn has some invalid character.
        /// <summary>
        /// The three codes that follow map to AllowCnChange, AllowOuMoveInSameDomain and
        /// AllowDomainMove being false while the input would need that change.
        /// </summary>
        UserCnChangeNotAllowed,         // relation between setting and input.
        SameDomainUserOUMoveNotAllowed, // relation between setting and input.
        CrossDomainUserMoveNotAllowed,  // relation between setting and input.
        /// <summary>
        /// Returned when the found AD user disagrees with the request in a way that suggests it may
        /// be a different account, so no change should be applied.
        /// </summary>
        ADUserConflict,                 // suspicious AD attribute mismatch.
        CannotBindInvalidID,            // SPHelper could not bind to the object of the given ID.
        CannotBind,                     // SPHelper could not bind to the domain.
        CannotRetrieveObjectLegacyID    // SPHelper could not read the object's legacy ID.
    }
    /// <summary>
    /// UserAccountControlAction for inbound provisioning.
    /// </summary>
    public enum UserAccountControlAction
    {
        /// <summary>
        /// no change
        /// </summary>
        NoChange,
        /// <summary>
        /// enabled user
        /// </summary>
        EnabledUser,
        /// <summary>
        /// disabled user
        /// </summary>
        DisabledUser
    }
    /// <summary>
    /// Methods to find out existing AD user.
    /// If multiple methods are specified, the connector checks those methods in the array order.
    /// If method is specified but where condition (value is null or empty) is not met,
    /// such methods will be skipped.
    /// If user cannot be uniquely identified due to multiple hits, result will be Failed.
    /// </summary>
    public enum UserDeterminationMethod
    {
        /// <summary>
        /// It will be matched with a value of userPrincipalName attribute of AD user.
        /// </summary>
        Upn,
        /// <summary>
        /// It will be matched with a value of sAMAccountName attribute of AD user.
        /// </summary>
        SAMAccountName,
        /// <summary>
        /// It will be matched with a value of employeeID attribute of AD user.
        /// </summary>
        EmployeeID
    }
    #endregion
}
