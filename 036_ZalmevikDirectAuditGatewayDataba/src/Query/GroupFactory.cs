/*
 * Base for factories that turn a raw stored-procedure row into a Group. Keyword and TargetKeyword
 * read GroupKeywordAttribute from the factory's runtime type, and TargetKeyAttribute from that
 * attribute's Target type, then cache the strings in fields. Parse picks the Group subclass.
 * Twelve known factory types map directly to four group classes. Any other factory falls back to
 * the type named by its GroupOutputAttribute, which is built by reflection. LimitFilterForGroup
 * hands the filter back unchanged unless a subclass overrides it.
 */
using System;
using Zalmevik.DirectAudit.GatewayDatabase;
using System.Reflection;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Groups;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Base class of group factories. It is not thread SAFE.
    /// </summary>
    public abstract class GroupFactory : OutputFactory
    {
        /// <summary>
        /// Cached by TargetKeyword. It stays null when either attribute is absent, so that lookup
        /// repeats on each call.
        /// </summary>
        private string m_targetKeyword;

        /// <summary>
        /// Cached by both Keyword and TargetKeyword, so reading TargetKeyword first also fills
        /// Keyword.
        /// </summary>
        private string m_keyword;

        /// <summary>
        /// Limits filters for a group
        /// </summary>
        /// <param name="plugin">Plugin that group results belong to</param>
        /// <param name="filter">Filter to limit</param>
        /// <param name="group">Group to apply filter to</param>
        /// <returns>Limited filter is returned</returns>
        protected internal virtual Filter LimitFilterForGroup(
            Plugins plugin, Filter filter, Group group)
        {
            // The report groups do not narrow the filter.
            return filter;
        }
        
        /// <summary>
        /// Target keyword
        /// </summary>
        public string TargetKeyword
        {
            get
            {
                // Only a non-null result short-circuits this block. A factory without the
                // attributes pays the reflection cost every time.
                if (m_targetKeyword == null)
                {
                    GroupKeywordAttribute keyword = (GroupKeywordAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(GroupKeywordAttribute));
                    if (keyword != null)
                    {
                        m_keyword = keyword.Keyword;
                        // The second attribute is read from the type named in
                        // GroupKeywordAttribute.Target, not from this factory.
                        TargetKeyAttribute target = (TargetKeyAttribute)Attribute.GetCustomAttribute(keyword.Target, typeof(TargetKeyAttribute));
                        if (target != null)
                        {
                            m_targetKeyword = target.Keyword;
                        }
                    }
                }
                return m_targetKeyword;
            }
        }

        /// <summary>
        /// Output keyword
        /// </summary>
        public string Keyword
        {
            get
            {
                if (m_keyword == null)
                {
                    GroupKeywordAttribute keyword = (GroupKeywordAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(GroupKeywordAttribute));
                    if (keyword != null)
                    {
                        m_keyword = keyword.Keyword;
                    }
                }
                return m_keyword;
            }
        }

        /// <summary>
        /// Parse query output
        /// </summary>
        /// <param name="queryOutput">Query output</param>
        /// <returns>Group</returns>
        public override Output Parse(StoredProcedures.QueryRun.Output queryOutput)
        {
            Group group = null;
            Type typeofthis = this.GetType();
            // These are exact runtime-type comparisons, so a class derived from one of these
            // factories skips this branch and goes to the GroupOutputAttribute path.
            if( typeofthis == typeof(WindowsUserGroupFactory)
                || typeofthis == typeof(UnixUserGroupFactory)
                || typeofthis == typeof(X11UserGroupFactory)
                )
            {
                return new UserGroup((UserGroupFactory)this, queryOutput);
            }
            else if( typeofthis == typeof(WindowsDateGroupFactory) 
                || typeofthis == typeof(UnixDateGroupFactory)
                || typeofthis == typeof(X11DateGroupFactory)
                )
            {
                return new DateGroup((DateGroupFactory)this, queryOutput);
            }
            else if (typeofthis == typeof(WindowsAuditStoreGroupFactory)
                    || typeofthis == typeof(UnixAuditStoreGroupFactory)
                    || typeofthis == typeof(X11AuditStoreGroupFactory)
                )
            {
                return new AuditStoreGroup((AuditStoreGroupFactory)this, queryOutput);
            }
            else if (typeofthis == typeof(WindowsMachineGroupFactory)
                    || typeofthis == typeof(UnixMachineGroupFactory)
                    || typeofthis == typeof(X11MachineGroupFactory)
                )
            {
                return new MachineGroup((MachineGroupFactory)this, queryOutput);
            }
            // This is the fallback for every factory not listed above. Without the attribute,
            // Parse returns null.
            GroupOutputAttribute groupOutputType = Attribute.GetCustomAttribute(typeofthis, typeof(GroupOutputAttribute)) as GroupOutputAttribute;
            if (groupOutputType != null)
            {
                // The binding flags include NonPublic, so protected or internal group constructors
                // are found. The requested signature is (this factory's runtime type,
                // QueryRun.Output), matching the arguments passed on the next lines.
                ConstructorInfo ctor = groupOutputType.Type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeofthis, typeof(StoredProcedures.QueryRun.Output) }, null);
                if (ctor != null)
                {
                    // The "as" cast gives null if the constructed object is not a Group.
                    group = ctor.Invoke(new object[] { this, queryOutput }) as Group;
                }
            }
            // This is null when the attribute is missing, when no matching constructor exists, or
            // when the result is not a Group.
            return group;
        }
    }
}
