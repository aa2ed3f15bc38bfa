/*
 * Wraps one audit role row in the gateway database, keyed by id, along with the role's access
 * entries and its members. Role fields load lazily: the first property read or write calls
 * LoadData, which runs AuditRoleGet once and caches the row, while the full constructor starts out
 * already loaded. Commit reads the stored row again, writes the cached fields through
 * AuditRoleUpdate, and then reports each changed field to the audit trail as a success or a
 * failure. SetPermission, AddMember and RemoveMember each call their own stored procedure and
 * report to the audit trail in the same way. The nested collections list access entries and
 * members by running list procedures for the role id.
 */
extern alias audit;
extern alias gateway;
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Security.AccessControl;
using System.ServiceProcess;
using System.Web.UI;
using System.Security.Cryptography.X509Certificates;

using Zalmevik.Garratia;
using audit::Zalmevik.DirectAudit.AuditDatabase;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using StoredProcedures = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using GatewayDatabase = gateway::Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.Logic.Properties;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// Represents audit permissions.
    /// </summary>
    public class AuditRole
    {
        /// <summary>
        /// Maximum allow length of role name
        /// </summary>
        public const int NameMaxLen = 128;
        /// <summary>
        /// Maximum allow length of role description
        /// </summary>
        public const int DescriptionMaxLen = 255;
        /// <summary>
        /// Full permissions for audit role ACE
        /// </summary>
        public static readonly AuditRoleRight FullPermission = GetFullPermission();
        /// <summary>
        /// Full permissions for audit trail right.
        /// </summary>
        public static readonly AuditTrailRight FullAuditTrailPermission = GetFullAuditTrailPermission();

        /// <summary>
        /// Combines every value declared in AuditRoleRight with bitwise OR, so the result holds
        /// each named flag. With members 1, 2 and 4, for example, the result goes 0, 1, 3, 7. A
        /// member that combines others adds no new bits, and a new enum member is included without
        /// editing this method.
        /// </summary>
        private static AuditRoleRight GetFullPermission()
        {
            AuditRoleRight permission = 0;
            foreach (AuditRoleRight right in Enum.GetValues(typeof(AuditRoleRight)))
            {
                permission |= right;
            }
            return permission;
        }

        /// <summary>
        /// Runs the same OR over every AuditTrailRight value. It backs FullAuditTrailPermission,
        /// which is computed once when the type is initialised.
        /// </summary>
        private static AuditTrailRight GetFullAuditTrailPermission()
        {
            AuditTrailRight right = 0;
            foreach (AuditTrailRight auditRight in Enum.GetValues(typeof(AuditTrailRight)))
            {
                right |= auditRight;
            }
            return right;
        }

        #region Private fields
        /// <summary>
        /// Both constructors set these from the installation. m_install supplies the name passed to
        /// every audit trail notification and the manage flag. m_connection supplies the connection
        /// string for each procedure call.
        /// </summary>
        private Installation m_install;
        private Connection m_connection;

        /// <summary>
        /// The id alone is enough to fetch the row. It is fixed at construction, and reading Id
        /// doesn't load anything.
        /// </summary>
        private int m_id;
        private string m_name;
        private string m_description;
        private string m_definition;
        /// <summary>
        /// No property exposes the parent role id. LoadData reads it, and Commit passes it back
        /// unchanged to AuditRoleUpdate.
        /// </summary>
        private int m_parentId;
        private AuditTrailRight m_accessRight;
        private bool m_isPredefined;
        /// <summary>
        /// True once the row fields hold data, either from the full constructor or from a LoadData
        /// that found the row. It stays false after a failed load, so the next access queries
        /// again.
        /// </summary>
        private bool m_loaded;

        /// <summary>
        /// Null until UserAccessRights first queries the rights for this role. After that, the
        /// cached value is reused for the life of the object.
        /// </summary>
        private AuditRoleRight? m_userRights = null;

        #endregion Private fields
        
        #region Constructors

        /// <summary>
        /// Constructor - With installation & ID
        /// </summary>
        /// <param name="install">An <see cref="Installation"/> object</param>
        /// <param name="id">The id for the audit role</param>
        public AuditRole(
            Installation install,
            int id)
        {
            // This constructor leaves m_loaded false. The row is fetched on first use of a data
            // property, so a missing id shows up only then, as ObjectNotFoundException.
            m_install = install;
            m_connection = install.Connection;
            m_id = id;
        }

        /// <summary>
        /// Constructor - With installation & ID,
        /// and other member fields
        /// </summary>
        public AuditRole(
            Installation install,
            int id,
            string name,
            string description,
            string definition,
            AuditTrailRight accessRight,
            bool isPredefined, 
            int parentId
            )
        {
            m_install = install;
            m_connection = install.Connection;
            m_id = id;
            m_name = name;
            m_description = description;
            m_definition = definition;
            m_accessRight = accessRight;
            m_isPredefined = isPredefined;
            m_parentId = parentId;

            // Marking the object loaded means the values passed in are taken as the row's contents
            // and no AuditRoleGet runs. Commit still re-reads the stored row to decide which
            // fields changed.
            m_loaded = true;
        }

        #endregion Constructors

        #region General Data
        /// <summary>
        /// Id of the Audit Role.
        /// </summary>
        public int Id
        {
            get
            {
                return m_id;
            }
        }

        /// <summary>
        /// Name for audit permission.
        /// </summary>
        public string Name
        {
            get
            {
                // Each getter loads the row first. The first read of any field issues a single
                // AuditRoleGet, and later reads use the cache.
                LoadData();
                return m_name;
            }
            set
            {
                // The setter loads before assigning. Without that, a later getter would run
                // LoadData and overwrite the new value with the stored one. Assignments stay local
                // until Commit.
                LoadData();
                m_name = value;
            }
        }

        /// <summary>
        /// Description for audit permission.
        /// </summary>
        public string Description
        {
            get
            {
                LoadData();
                return m_description;
            }
            set
            {
                LoadData();
                m_description = value;
            }
        }

        /// <summary>
        /// Definition for permission.
        /// </summary>
        public string Definition
        {
            get
            {
                LoadData();
                return m_definition;
            }
            set
            {
                LoadData();
                m_definition = value;
            }
        }

        /// <summary>
        /// Permission for audit trail data access.
        /// </summary>
        public AuditTrailRight AccessRight
        {
            get
            {
                LoadData();
                return m_accessRight;
            }
            set
            {
                LoadData();
                m_accessRight = value;
            }
        }

        /// <summary>
        /// Indicates if permission is predefined.
        /// </summary>
        public bool IsPredefined
        {
            get
            {
                // Read-only here, and Commit doesn't send it to the update procedure.
                LoadData();
                return m_isPredefined;
            }
        }

        /// <summary>
        /// Fetches the role row by id only when nothing is cached. The procedure's Count tells
        /// whether a row exists. Above zero, every column is copied into the fields and the object
        /// is marked loaded. At zero, ObjectNotFoundException is thrown; it is not a SqlException,
        /// so it passes out of the catch below to the caller.
        /// </summary>
        private void LoadData()
        {
            if (!m_loaded)
            {

                try
                {
                    Log.Verbose("GatewayDatabase.AuditRoleGet: {0} {1}", m_connection.ConnectionString, m_id);
                    GatewayDatabase.StoredProcedures.AuditRoleGet.Output output = StoredProcedure<
                            StoredProcedures.AuditRoleGet,
                            StoredProcedures.AuditRoleGet.Input,
                            StoredProcedures.AuditRoleGet.Output,
                            StoredProcedures.AuditRoleGet.Variables
                        >.ExecuteNonQuery(
                                m_connection.ConnectionString,
                                new StoredProcedures.AuditRoleGet.Input(m_id)
                            );
                    Log.Verbose("GatewayDatabase.AuditRoleGet result: {0} {1} {2} {3} {4} {5} {6}", output.Count, output.Name, output.Description, output.Definition, output.AccessRight, output.IsPredefined, output.ParentAuditRoleId);

                    if (output.Count > 0)
                    {
                        // Set only on success, so a missing row or a database error leaves the
                        // object unloaded and the next access retries.
                        m_loaded = true;
                        m_name = output.Name;
                        m_description = output.Description;
                        m_definition = output.Definition;
                        // The column is an int. Casting keeps every bit, including bits that have
                        // no named flag.
                        m_accessRight = (AuditTrailRight)output.AccessRight;
                        m_isPredefined = output.IsPredefined;
                        m_parentId = output.ParentAuditRoleId;
                    }
                    else
                    {
                        throw new ObjectNotFoundException(Resources.ERROR_AUDIT_ROLE_NOT_FOUND);
                    }
                }
                catch (SqlException sqlException)
                {
                    // Logs the failure, then hands the SQL error to ExceptionHandler. If the
                    // handler returns instead of throwing, the fields keep their old values and
                    // m_loaded stays false.
                    Log.Error("Failed to get audit role by id {2}. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, sqlException.Message, m_id);

                    ExceptionHandler.HandleSqlException(sqlException);
                }
            }
        }

        /// <summary>
        /// Commit changes of audit role.
        /// </summary>
        public void Commit()
        {
            // Starts as an empty Output so the failure reporting can compare against it even when
            // the first procedure call fails. In that case, every cached field that differs from
            // an empty Output is reported as a failed change.
            StoredProcedures.AuditRoleGet.Output existingRoleData = new StoredProcedures.AuditRoleGet.Output();

            try
            {
                Log.Verbose("GatewayDatabase.AuditRoleUpdate: {0} {1} {2} {3} {4} {5}",
                    m_connection.ConnectionString, m_id, m_name, m_description, m_definition,
                    m_accessRight);
                // Reads the stored row before updating it so the differences can be reported
                // afterwards. The cached fields are not refreshed from this result.
                existingRoleData = StoredProcedure<
                        StoredProcedures.AuditRoleGet,
                        StoredProcedures.AuditRoleGet.Input,
                        StoredProcedures.AuditRoleGet.Output,
                        StoredProcedures.AuditRoleGet.Variables
                    >.ExecuteNonQuery(
                            m_connection.ConnectionString,
                            new StoredProcedures.AuditRoleGet.Input(m_id)
                        );

                // Sends the cached fields as they stand, without calling LoadData; reading or
                // setting a property beforehand is what fills them from the row.
                StoredProcedures.AuditRoleUpdate.Output output = StoredProcedure<
                        StoredProcedures.AuditRoleUpdate,
                        StoredProcedures.AuditRoleUpdate.Input,
                        StoredProcedures.AuditRoleUpdate.Output,
                        StoredProcedures.AuditRoleUpdate.Variables
                    >.ExecuteNonQuery(
                            m_connection.ConnectionString,
                            new StoredProcedures.AuditRoleUpdate.Input(
                                m_id,
                                m_name,
                                m_description,
                                m_definition,
                                (int)m_accessRight,
                                m_parentId
                            )
                        );
                Log.Verbose("GatewayDatabase.AuditRoleUpdate result: {0}", output.Count);

                // A Count of zero means no row matched the id. The DirectAuditException thrown
                // here is caught by the general catch below, which reports the failure and
                // rethrows.
                if (output.Count == 0)
                {
                    throw new DirectAuditException(Resources.ERROR_AUDIT_ROLE_NOT_FOUND);
                }
                else
                {
                    // Notify changes to audit trail
                    if (String.Equals(existingRoleData.Name, m_name) == false )
                    {
                        // Writes one notification per changed field, each comparing the pre-update
                        // row with the cached value. A name change reports the new name both as
                        // the role and as the value.
                        AuditTrail.NotifyAuditRoleUpdateSucceeded(
                            m_install.Name,
                            m_name,
                            "Name",
                            m_name,
                            "set for"
                            );
                    }

                    if (String.Equals(existingRoleData.Description, m_description) == false)
                    {
                        AuditTrail.NotifyAuditRoleUpdateSucceeded(
                            m_install.Name,
                            m_name,
                            "Description",
                            m_description,
                            "set for"
                            );
                    }

                    if (String.Equals(existingRoleData.Definition, m_definition) == false)
                    {
                        // The Definition field is reported under the label Access.
                        AuditTrail.NotifyAuditRoleUpdateSucceeded(
                            m_install.Name,
                            m_name,
                            "Access",
                            m_definition,
                            "set for"
                            );
                    }

                    if (existingRoleData.AccessRight != (int)m_accessRight)
                    {
                        AuditTrail.NotifyAuditRoleUpdateSucceeded(
                            m_install.Name,
                            m_name,
                            "Privilege",
                            m_accessRight == 0 ? "<none>" : m_accessRight.ToString(),
                            "set for"
                            );
                    }
                }
            }
            catch (SqlException sqlException)
            {
                // On the SQL path, logs the error, reports each differing field as a failed change
                // with AuditTrail's formatted SQL message, and then hands the exception to
                // ExceptionHandler rather than rethrowing it here.
                Log.Error("Failed to update audit role '{2}'. (id={3}, connection={0}) Reason: {1}",
                    m_connection.ConnectionString, sqlException.Message, m_name, m_id);
                NotifyAuditRoleUpdateFailed(sqlException, existingRoleData);
                ExceptionHandler.HandleSqlException(sqlException);
            }
            catch (Exception e)
            {
                // Any other exception is reported the same way and rethrown with its stack intact.
                // This includes the not-found DirectAuditException above and anything thrown while
                // writing a success notification.
                NotifyAuditRoleUpdateFailed(e, existingRoleData);
                throw;
            }
        }

        /// <summary>
        /// Mirrors the success notifications: the same four comparisons against existingRoleData
        /// decide which fields are reported, each with the error text. SqlExceptions go through
        /// AuditTrail.GetExceptionMessage; other exceptions use Message.
        /// </summary>
        void NotifyAuditRoleUpdateFailed(
            Exception e,
            StoredProcedures.AuditRoleGet.Output existingRoleData
            )
        {
            if (String.Equals(existingRoleData.Name, m_name) == false )
            {
                AuditTrail.NotifyAuditRoleUpdateFailed(
                    m_install.Name,
                    m_name,
                    "Name",
                    m_name,
                    "set for",
                    e is SqlException ? AuditTrail.GetExceptionMessage(e as SqlException) : e.Message
                    );
            }

            if (String.Equals(existingRoleData.Description, m_description) == false)
            {
                AuditTrail.NotifyAuditRoleUpdateFailed(
                    m_install.Name,
                    m_name,
                    "Description",
                    m_description,
                    "set for",
                    e is SqlException ? AuditTrail.GetExceptionMessage(e as SqlException) : e.Message
                    );
            }

            if (String.Equals(existingRoleData.Definition, m_definition) == false)
            {
                AuditTrail.NotifyAuditRoleUpdateFailed(
                    m_install.Name,
                    m_name,
                    "Access",
                    m_definition,
                    "set for",
                    e is SqlException ? AuditTrail.GetExceptionMessage(e as SqlException) : e.Message
                    );
            }

            if (existingRoleData.AccessRight != (int)m_accessRight)
            {
                AuditTrail.NotifyAuditRoleUpdateFailed(
                    m_install.Name,
                    m_name,
                    "Privilege",
                    m_accessRight == 0 ? "<none>" : m_accessRight.ToString(),
                    "set for",
                    e is SqlException ? AuditTrail.GetExceptionMessage(e as SqlException) : e.Message
                    );
            }
        }

        #endregion General Data

        #region Security

        /// <summary>
        /// Indicates if we can manage the membership of audit permission.
        /// </summary>
        public bool AllowChangeMembership
        {
            get
            {
                // Granted either by the installation-wide manage flag or by the named right on
                // this role. Only when the flag is false does the right check run, and it may
                // query the database once through UserAccessRights.
                return AllowManage || CheckAccessRight(AuditRoleRight.ChangeDefinition);
            }
        }

        /// <summary>
        /// Indicates if we can manage the definition of audit permission.
        /// </summary>
        public bool AllowChangeDefinition
        {
            get
            {
                return AllowManage || CheckAccessRight(AuditRoleRight.ChangeDefinition);
            }
        }

        /// <summary>
        /// Indicates if we can change the permissions of audit permission.
        /// </summary>
        public bool AllowChangePermission
        {
            get
            {
                return AllowManage || CheckAccessRight(AuditRoleRight.ChangePermission);
            }
        }

        /// <summary>
        /// Indicates if we has Manage Audit Role right for audit permission.
        /// </summary>
        public bool AllowManage
        {
            get
            {
                // Comes from the installation, not from this role, so it is the same for every
                // role object on that installation.
                return m_install.AllowManageAuditRole;
            }
        }

        /// <summary>
        /// Indicates the permissions to the audit role.
        /// </summary>
        public AuditRoleRight UserAccessRights
        {
            get
            {
                // On first read, runs GetAuditRolePermission with this role's id and caches the
                // result cast to AuditRoleRight. Later reads don't refresh it, and neither does a
                // later SetPermission on this object.
                if (m_userRights == null)
                {
                    try
                    {
                        Log.Verbose("GatewayDatabase.GetAuditRolePermission: {0}", m_connection.ConnectionString);
                        StoredProcedures.GetAuditRolePermission.Output output = StoredProcedure<
                                StoredProcedures.GetAuditRolePermission,
                                StoredProcedures.GetAuditRolePermission.Input,
                                StoredProcedures.GetAuditRolePermission.Output,
                                StoredProcedures.GetAuditRolePermission.Variables
                            >.ExecuteNonQuery(
                                    m_connection.ConnectionString,
                                    new StoredProcedures.GetAuditRolePermission.Input(m_id)
                                );
                        Log.Verbose("GatewayDatabase.GetAuditRolePermission result: {0}", output.AccessRight);

                        m_userRights = (AuditRoleRight)output.AccessRight;
                    } 
                    catch(SqlException sqlException)
                    {
                        Log.Error("Failed to get audit role permission. (connection={0}) Reason: {1}",
                            m_connection.ConnectionString, sqlException.Message);

                        ExceptionHandler.HandleSqlException(sqlException);
                    }

                }
                return m_userRights.Value;
            }
        }

        /// <summary>
        /// True only when every bit in rights is also set in the user's rights. With user rights
        /// 0b0101, asking for 0b0100 masks to 0b0100, which equals rights, so true; asking for
        /// 0b0110 masks to 0b0100, so false. Asking for zero is always true.
        /// </summary>
        bool CheckAccessRight(AuditRoleRight rights)
        {
            if ((this.UserAccessRights & rights) != rights)
            {
                return false;
            }
            return true;
        }

        #region ACE collection container

        /// <summary>
        /// Lists the role's access entries. Its EnumerableBase overrides run
        /// AuditRolePermissionList for the stored role id and turn each returned row into an
        /// AccessControlEntry, whose Trustee is built from the SID bytes and type.
        /// </summary>
        class AccessControlCollection : EnumerableBase<AccessControlEntry, StoredProcedures.AuditRolePermissionList.Output>
        {
            private Connection m_connection;
            private int m_roleId;


            /// <summary>
            /// Holds only the connection and the role id; no query runs here.
            /// </summary>
            internal AccessControlCollection(Connection connection, int setId)
            {
                m_connection = connection;
                m_roleId = setId;
            }


            protected override AccessControlEntry CreateItem(StoredProcedures.AuditRolePermissionList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AuditRolePermissionList: {0} {1} {2}",
                    Convert.ToBase64String(itemData.TrusteeSid),
                    itemData.TrusteeType,
                    itemData.AccessRight);
                // TrusteeType comes back as an int and is cast to the enum, and the Trustee is
                // built from the raw SID bytes.
                Trustee trustee = new Trustee(itemData.TrusteeSid, (TrusteeType)itemData.TrusteeType);
                Log.Verbose("Trustee: {0} {1}", trustee.Name, trustee.Sid.ToString());
                return new AccessControlEntry(trustee, itemData.AccessRight);
            }
            
            /// <summary>
            /// On a SqlException, logs the error and gives it to ExceptionHandler. If the handler
            /// returns, this method returns null.
            /// </summary>
            protected override IEnumerable<StoredProcedures.AuditRolePermissionList.Output> GetInternalCollection()
            {
                IEnumerable<StoredProcedures.AuditRolePermissionList.Output> enumerable = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditRolePermissionList: {0} {1}",
                        m_connection.ConnectionString, m_roleId);
                    enumerable = StoredProcedure<
                            StoredProcedures.AuditRolePermissionList,
                            StoredProcedures.AuditRolePermissionList.Input,
                            StoredProcedures.AuditRolePermissionList.Output,
                            StoredProcedures.AuditRolePermissionList.Variables
                        >.Execute(
                                m_connection.ConnectionString,
                                new StoredProcedures.AuditRolePermissionList.Input(m_roleId)
                            );
                }
                catch (SqlException sqlException)
                {
                    Log.Error("Failed to list audit role aces. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, sqlException.Message);

                    ExceptionHandler.HandleSqlException(sqlException);
                }
                return enumerable;
            }

            /// <summary>
            /// MoveNext is wrapped separately because a SqlException can also surface while
            /// advancing the returned enumerator. After a handled error this returns false.
            /// </summary>
            protected override bool MoveInternalCollection(IEnumerator<StoredProcedures.AuditRolePermissionList.Output> enumerator)
            {
                bool ret = false;
                try
                {
                    ret = enumerator.MoveNext();
                }
                catch (SqlException sqlException)
                {
                    Log.Error("Failed to list audit role aces. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, sqlException.Message);

                    ExceptionHandler.HandleSqlException(sqlException);
                }
                return ret;
            }

        }

        #endregion ACE collection container

        #region Permission ACE
        /// <summary>
        /// Access control list of this audit role
        /// </summary>
        public IEnumerable<AccessControlEntry> Permissions
        {
            get
            {
                // Returns a new collection on every read; nothing is cached on the role object.
                return new AccessControlCollection(m_connection, m_id);
            }
        }
        
        /// <summary>
        /// Sets the access control list for this audit role.
        /// </summary>
        /// <param name="aces"></param>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public void SetPermission(AccessControlEntry[] aces)
        {
            // Builds two views of aces. The AceEntry list keeps order and duplicates and becomes
            // the new access list. The map from trustee name to rights text is used only for audit
            // trail messages, and because it is keyed by name, two entries with the same trustee
            // name yield a single notification carrying the later entry's rights. An empty array
            // still runs the procedure, with an empty list, and sends no notifications.
            List<gateway::Zalmevik.DirectAudit.GatewayDatabase.AceEntry> internalList = new List<gateway::Zalmevik.DirectAudit.GatewayDatabase.AceEntry>();
            Dictionary<string, string> auditTrailParameters = new Dictionary<string, string>();

            foreach (AccessControlEntry entry in aces)
            {
                Log.Verbose("AceEntry: {0} {1} {2} {3}", entry.Trustee.Name, entry.Trustee.Sid.ToString(), entry.Trustee.Type, entry.AccessRights);
                internalList.Add(new gateway::Zalmevik.DirectAudit.GatewayDatabase.AceEntry(entry.Trustee.SidBytes, (int)entry.Trustee.Type, entry.Trustee.Name, entry.AccessRights));
                // The rights are formatted through AuditRoleRight's ToString for the message only;
                // the list keeps the raw AccessRights value.
                auditTrailParameters[entry.Trustee.Name] = ((AuditRoleRight)entry.AccessRights).ToString();
            }
            // Serializes the entries as one AceEntry array with BinaryFormatter, and passes the
            // stream's buffer to the procedure as a single binary parameter.
            MemoryStream stream = new MemoryStream();
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, internalList.ToArray());

            try
            {
                Log.Verbose("GatewayDatabase.AuditRolePermissionSet: {0} {1}", m_connection.ConnectionString, Id);
                StoredProcedures.AuditRolePermissionSet.Output output = StoredProcedure<
                        StoredProcedures.AuditRolePermissionSet,
                        StoredProcedures.AuditRolePermissionSet.Input,
                        StoredProcedures.AuditRolePermissionSet.Output,
                        StoredProcedures.AuditRolePermissionSet.Variables
                    >.ExecuteNonQuery(
                            m_connection.ConnectionString,
                            new StoredProcedures.AuditRolePermissionSet.Input(Id, stream.GetBuffer())
                        );
                // Count is logged but not checked, so notifications follow whenever the procedure
                // returns without an exception.
                Log.Verbose("GatewayDatabase.AuditRolePermissionSet result: {0}", output.Count);

                // Notify change to audit trail
                foreach (string key in auditTrailParameters.Keys)
                {
                    // this.Name may trigger LoadData, so a notification can still fail after the
                    // access list was written. That exception goes to the general catch, which
                    // reports every trustee as failed.
                    AuditTrail.NotifyAuditRolePermissionsUpdateSucceeded(
                        m_install.Name,
                        this.Name,
                        key,
                        auditTrailParameters[key]
                        );
                }
            }
            catch(SqlException sqlException)
            {
                Log.Error("Failed to set audit role permission. (connection={0}) Reason: {1}",
                    m_connection.ConnectionString, sqlException.Message);

                // Reports one failed notification per trustee name, then hands the SQL error to
                // ExceptionHandler.
                NotifyAuditRolePermissionsUpdateFailed(sqlException, auditTrailParameters);

                ExceptionHandler.HandleSqlException(sqlException);
            }
            catch (Exception e)
            {
                NotifyAuditRolePermissionsUpdateFailed(e, auditTrailParameters);
                throw;
            }
        }

        /// <summary>
        /// Reports each trustee in the map as a failed permission update with the error text.
        /// SqlExceptions are formatted by AuditTrail.GetExceptionMessage; other exceptions use
        /// Message.
        /// </summary>
        void NotifyAuditRolePermissionsUpdateFailed(
            Exception e,
            Dictionary<string, string> auditTrailParameters
            )
        {
            foreach (string key in auditTrailParameters.Keys)
            {
                AuditTrail.NotifyAuditRolePermissionsUpdateFailed(
                    m_install.Name,
                    this.Name,
                    key,
                    auditTrailParameters[key],
                    e is SqlException ? AuditTrail.GetExceptionMessage(e as SqlException) : e.Message
                    );
            }
        }
        #endregion PermissionACE

        #endregion Security

        #region Members
        /// <summary>
        /// Follows the same pattern as AccessControlCollection, but runs AuditRoleAssignmentList
        /// and yields only the Trustee for each row, without any access rights.
        /// </summary>
        class MemberCollection : EnumerableBase<Trustee, StoredProcedures.AuditRoleAssignmentList.Output>
        {
            private Connection m_connection;
            private int m_roleId;

            internal MemberCollection(Connection connection, int roleId)
            {
                m_connection = connection;
                m_roleId = roleId;
            }

            protected override Trustee CreateItem(StoredProcedures.AuditRoleAssignmentList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AuditRoleAssignmentList: {0} {1}",
                    Convert.ToBase64String(itemData.TrusteeSid),
                    itemData.TrusteeType);
                Trustee trustee = new Trustee(itemData.TrusteeSid, (TrusteeType)itemData.TrusteeType);
                Log.Verbose("Trustee: {0} {1}", trustee.Name, trustee.Sid.ToString());
                return trustee;
            }

            protected override IEnumerable<StoredProcedures.AuditRoleAssignmentList.Output> GetInternalCollection()
            {
                IEnumerable<StoredProcedures.AuditRoleAssignmentList.Output> enumerable = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditRoleAssignmentList: {0} {1}",
                        m_connection.ConnectionString, m_roleId);
                    enumerable = StoredProcedure<
                            StoredProcedures.AuditRoleAssignmentList,
                            StoredProcedures.AuditRoleAssignmentList.Input,
                            StoredProcedures.AuditRoleAssignmentList.Output,
                            StoredProcedures.AuditRoleAssignmentList.Variables
                        >.Execute(
                                m_connection.ConnectionString,
                                new StoredProcedures.AuditRoleAssignmentList.Input(m_roleId)
                            );
                }
                catch (SqlException sqlException)
                {
                    Log.Error("Failed to list audit role members. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, sqlException.Message);

                    ExceptionHandler.HandleSqlException(sqlException);
                }
                return enumerable;
            }

            /// <summary>
            /// Catches SQL errors raised while advancing the enumerator. A handled error returns
            /// false.
            /// </summary>
            protected override bool MoveInternalCollection(IEnumerator<StoredProcedures.AuditRoleAssignmentList.Output> enumerator)
            {
                bool ret = false;
                try
                {
                    ret = enumerator.MoveNext();
                }
                catch (SqlException sqlException)
                {
                    Log.Error("Failed to list audit role members. (connection={0}) Reason: {1}",
                        m_connection.ConnectionString, sqlException.Message);

                    ExceptionHandler.HandleSqlException(sqlException);
                }
                return ret;
            }

        }

        /// <summary>
        /// Members of audit role. 
        /// </summary>
        public IEnumerable<Trustee> Members
        {
            get
            {
                // Returns a new collection on every read; members are not cached on the role
                // object.
                return new MemberCollection(m_connection, m_id);
            }
        }

        /// <summary>
        /// Add new member to this audit role.
        /// </summary>
        /// <param name="trustee">Trustee to add to the role.</param>
        public void AddMember(Trustee trustee)
        {
            // The null check sits outside the try, so a null trustee throws ArgumentNullException
            // without writing any audit trail entry.
            if (trustee == null)
            {
                throw new ArgumentNullException("trustee");
            }
            try
            {
                Log.Verbose("Add member: {0} {1}", trustee.Name, trustee.Sid.ToString());
                Log.Verbose("GatewayDatabase.AuditRoleAssignmentAdd: {0} {1} {2} {3}",
                    m_connection.ConnectionString, m_id,
                    Convert.ToBase64String(trustee.SidBytes),
                    trustee.Type);
                // Sends the role id, the trustee's SID bytes and its type as an int. The trustee
                // name is used only for logging and notifications.
                StoredProcedures.AuditRoleAssignmentAdd.Output output = StoredProcedure<
                        StoredProcedures.AuditRoleAssignmentAdd,
                        StoredProcedures.AuditRoleAssignmentAdd.Input,
                        StoredProcedures.AuditRoleAssignmentAdd.Output,
                        StoredProcedures.AuditRoleAssignmentAdd.Variables
                    >.ExecuteNonQuery(
                            m_connection.ConnectionString,
                            new StoredProcedures.AuditRoleAssignmentAdd.Input(m_id, trustee.SidBytes, (int)trustee.Type)
                        );
                // As in SetPermission, Count is logged but not checked before the success
                // notification is written.
                Log.Verbose("GatewayDatabase.AuditRoleAssignmentAdd result: {0}", output.Count);

                // Notify change to audit trail
                AuditTrail.NotifyAuditRoleAssignMemberSucceeded(
                    m_install.Name,
                    this.Name,
                    trustee.Name
                    );
            }
            catch (SqlException sqlException)
            {
                Log.Error("Failed to add member to audit role. (connection={0}) Reason: {1}",
                    m_connection.ConnectionString, sqlException);

                // Reports the failed assignment to the audit trail, then hands the exception to
                // ExceptionHandler.
                NotifyAuditRoleAssignMemberFailed(trustee, sqlException);

                ExceptionHandler.HandleSqlException(sqlException);
            }
            catch (Exception e)
            {
                // Other errors, including one thrown while writing the success notification, are
                // reported as a failed assignment and rethrown.
                NotifyAuditRoleAssignMemberFailed(trustee, e);
                throw;
            }
        }

        /// <summary>
        /// Shared by both catch blocks of AddMember. SqlExceptions use AuditTrail's formatted
        /// message; other exceptions use their Message.
        /// </summary>
        private void NotifyAuditRoleAssignMemberFailed(Trustee trustee, Exception e)
        {
            AuditTrail.NotifyAuditRoleAssignMemberFailed(
                m_install.Name,
                this.Name,
                trustee.Name,
                e is SqlException ? AuditTrail.GetExceptionMessage(e as SqlException) : e.Message
                );
        }

        /// <summary>
        /// Remove member form the set.
        /// </summary>
        /// <param name="trustee">Trustee want to remove.</param>
        public void RemoveMember(Trustee trustee)
        {
            if (trustee == null)
            {
                throw new ArgumentNullException("trustee");
            }
            try
            {
                Log.Verbose("GatewayDatabase.AuditRoleAssignmentRemove: {0} {1} {2}", m_connection.ConnectionString, m_id,
                    Convert.ToBase64String(trustee.SidBytes));
                // Removal is keyed by role id and SID bytes only; the trustee type is not sent.
                StoredProcedures.AuditRoleAssignmentRemove.Output output = StoredProcedure<
                        StoredProcedures.AuditRoleAssignmentRemove,
                        StoredProcedures.AuditRoleAssignmentRemove.Input,
                        StoredProcedures.AuditRoleAssignmentRemove.Output,
                        StoredProcedures.AuditRoleAssignmentRemove.Variables
                    >.ExecuteNonQuery(
                            m_connection.ConnectionString,
                            new StoredProcedures.AuditRoleAssignmentRemove.Input(m_id, trustee.SidBytes)
                        );
                Log.Verbose("GatewayDatabase.AuditRoleAssignmentRemove result: {0}", output.Count);

                // Notify change to audit trail
                AuditTrail.NotifyAuditRoleRemoveMemberSucceeded(
                    m_install.Name,
                    this.Name,
                    trustee.Name
                    );
            }
            catch (SqlException sqlException)
            {
                Log.Error("Failed to remove member from audit role. (connection={0}) Reason: {1}",
                    m_connection.ConnectionString, sqlException.Message);

                // Reports the failed removal to the audit trail before ExceptionHandler deals with
                // the SQL error.
                NotifyAuditRoleRemoveMemberFailed(trustee, sqlException);

                ExceptionHandler.HandleSqlException(sqlException);
            }
            catch (Exception e)
            {
                NotifyAuditRoleRemoveMemberFailed(trustee, e);
                throw;
            }
        }

        /// <summary>
        /// Same shape as NotifyAuditRoleAssignMemberFailed, but writes the entry for a failed
        /// removal.
        /// </summary>
        void NotifyAuditRoleRemoveMemberFailed(Trustee trustee, Exception e)
        {
            AuditTrail.NotifyAuditRoleRemoveMemberFailed(
                m_install.Name,
                this.Name,
                trustee.Name,
                e is SqlException ? AuditTrail.GetExceptionMessage(e as SqlException) : e.Message
                );
        }

        #endregion Members
    }
}
