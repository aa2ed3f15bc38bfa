extern alias gateway;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Xml.Schema;
using System.Xml.Serialization;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
	#region LocalQuery

	/// <summary>
	/// This class represents a query in the local databse.
	/// </summary>
	public class LocalQuery : QueryBase
	{
        #region Private fields
        private string m_name;
        private string m_description;
        private string m_aql;
        private AqlCommand m_aqlCommand;
        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="connection">Connection used to operate the local database</param>
	    public LocalQuery(Connection connection, string name, string description, string aql) 
            : base(connection)
        {
            // Each value is logged before it is stored, so the query text appears in the verbose
            // log even if parsing then fails.
            Zalmevik.Garratia.Log.Verbose("Name: {0}", name);
            Zalmevik.Garratia.Log.Verbose("Description: {0}", description);
            Zalmevik.Garratia.Log.Verbose("AQL: {0}", aql);
            
            m_name = name;
            m_description = description;
            m_aql = aql;
            // The command is parsed once here and cached, so AqlCommand never reparses; whatever
            // Parse does with an empty or malformed string surfaces from the constructor.
            m_aqlCommand = AqlCommand.Parse(m_aql);
        }

        /// <summary>
        /// Gets the AqlCommand to the query
        /// </summary>
        public override AqlCommand AqlCommand
        {
            get { return m_aqlCommand; }
        }

        /// <summary>
        /// Gets or sets The Name of the query
        /// </summary>
        public override string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Gets or sets The Description of the query
        /// </summary>
        public override string Description 
        {
            get { return m_description;}
            set { m_description = value; }
        }

        /// <summary>
        /// Gets or sets Aql of the query
        /// </summary>
        public override string Aql 
        {
            get { return m_aql; }
            set
            {
                // Name and Description have no such derived state and take any value, including
                // null, without checks.
                m_aql = value;
                // Reparse on every set so AqlCommand always matches Aql; the text is assigned
                // first, so if Parse throws, Aql holds the new text while AqlCommand keeps the
                // previous command.
                m_aqlCommand = AqlCommand.Parse(m_aql);
            }
        }

        /// <summary>
        /// Gets if user can modify the query.
        /// </summary>
        public override bool AllowModify
        {
            get
            {
                // Ordinary local queries are always modifiable; derived built-in queries override
                // this to return false.
                return true;
            }
        }
    
       /// <summary>
       /// Gets if query name / description / aql is editable
       /// </summary>
        public override bool IsEditable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Saves the query to the underlying storage device (database), if applicable.
        /// </summary>
        public override void Commit()
        {
        }

        /// <summary>
        /// Gets the list of final-login properties for columns of the current query.<br></br>
        /// A session is assumed not started until at least a user login is available.<br></br>
        /// A final-login is the login the user translates to on the target host, this property is desirable.
        /// </summary>
        /// <param name="iPhase">Zero represents the query for the current user.  
        /// A non-zero value represents a query for a user who has been delegated auditing permission for another user.</param>
        /// <param name="commonProperties">When this method returns, contains a collection 
        /// of properties that shall be displayed for all log entry types.</param>
        /// <param name="uncommonProperties">When this method returns, contains a collection 
        /// of properties that shall only be displayed for the specific log entry type.</param>
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<Property> commonProperties, out ICollection<Property> uncommonProperties)
        {
            // Phase handling is left to the base class; zero means the current user, non-zero a
            // user holding delegated auditing permission.
            base.GetOutputPhaseProperties(iPhase, out commonProperties, out uncommonProperties);
        }
        /// <summary>
		/// Runs the query and filters the records based on the privileges of the current user.
		/// </summary>
		/// <param name="auditDatabaseId">The identifier of the audit database being queried.</param>
        /// <param name="expandedGroups">A list of security groups whose membership will be compared with the users in the query results.</param>
	    /// <param name="isAuditRoleQuery">Whether this is an audit role query.</param>
		/// <returns>An enumeration of records for the current user.</returns>
        public override IEnumerable<Output> Run(int auditDatabaseId, IList<Group> expandedGroups, bool isAuditRoleQuery)
        {
            // Privilege filtering and group comparison happen in the base class; this override
            // adds no behaviour of its own.
            return base.Run(auditDatabaseId, expandedGroups, isAuditRoleQuery);
        }
	}
    #endregion

    /// <summary>
    /// This class represents a build-in query in the local databse.
    /// </summary>
    public class GroupbySecurityGroupQuery : LocalQuery
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="connection">Connection used to operate the local database</param>
        public GroupbySecurityGroupQuery(Connection connection, string name, string description, string aql) 
            : base(connection, name, description, aql)
        {
        }

        /// <summary>
        /// Gets if user can modify the query.
        /// </summary>
        public override bool AllowModify
        {
            get
            {
                // The built-in query reports itself read-only, yet the inherited setters still
                // accept changes; these flags are the only thing marking it as not to be altered.
                return false;
            }
        }

        /// <summary>
        /// Gets if query name / description / aql is editable
        /// </summary>
        public override bool IsEditable
        {
            get
            {
                // Kept in step with AllowModify so callers checking either flag treat the built-in
                // query the same way.
                return false;
            }
        }

    }
}
