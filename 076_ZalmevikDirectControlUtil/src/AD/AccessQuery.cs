/*
 * Decides whether a set of security identifiers holds given Active Directory rights on one
 * directory object by evaluating that object's access rules. A query is built with Get (the
 * rights), ForPrincipals (the SIDs) and OnObject (loads the entry's ACEs and its own objectSid);
 * IsAllowed then filters the ACEs to the principals and requested scopes, sorts them canonically
 * and checks every right bit against them. And and Or wrap queries in a CompoundQuery that
 * forwards principals and ACEs to each subquery and combines their results. Static helpers decide
 * whether an objectClass is a security principal, using hard-coded names, one-level schema
 * flattening and lock-guarded caches shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Zalmevik.DirectControl.Util.AD
{
    /// <summary>
    /// A fluent query object; each setter stores its input and returns a query, so calls chain, but
    /// SetAccessRight may return a different object that must be used from then on.
    /// </summary>
    public class AccessQuery
    {
        /// <summary>
        /// Principals to test; must be set before IsAllowed runs on loaded ACEs, since
        /// GetEffectiveAces converts every entry to a string.
        /// </summary>
        private SecurityIdentifier[] m_sids = null;
        /// <summary>
        /// Null means no object was bound, which IsAllowed treats as allowed; an empty array means
        /// an empty ACL, which is denied.
        /// </summary>
        private AccessQuery.Ace[] m_aces = null;
        private AccessRight m_right = null;
        /// <summary>
        /// The bound object's own SID, used to let ACEs granted to the well-known SELF SID count
        /// when that SID is among the principals.
        /// </summary>
        private SecurityIdentifier m_selfSid = null;
        /// <summary>
        /// Passed to MapGenericMask so generic bits in an ACE's mask are replaced by specific
        /// directory rights before they are compared bit by bit.
        /// </summary>
        private static readonly AccessQuery.Native.GENERIC_MAPPING g_GENERIC_MAPPING =
            new AccessQuery.Native.GENERIC_MAPPING
            {
                GenericRead = 0x00020094,
                GenericWrite = 0x00020028,
                GenericExecute = 0x00020004,
                GenericAll = 0x000F01FF
            };

        /// <summary>
        /// Matched case-insensitively by IsHardCodedSecurityPrincipalClass; any match makes the
        /// object a principal without a schema lookup.
        /// </summary>
        internal static readonly string[] KNOWN_PRINCIPAL_CLASS = { "user", "computer", "group", "securityPrincipal", "foreignSecurityPrincipal", "mSMQMigratedUser", "samDomainBase" };
        /// <summary>
        /// Holds class names that IsSecurityPrincipal proved to be principals beyond
        /// KNOWN_PRINCIPAL_CLASS; read and written only under g_CACHE_PRINCIPAL_LOCK.
        /// </summary>
        private static List<string> NON_PRINCIPAL_CLASS = new List<string>();
        private static object g_CACHE_PRINCIPAL_LOCK = new object();

        /// <summary>
        /// Maps a class name to whether its schema must contain objectSid; both true and false
        /// results are kept, so each class is looked up in the schema once per process.
        /// </summary>
        private static Dictionary<string, bool> SCHEMA_WITH_SID_CACHE = new Dictionary<string, bool>();
        private static object g_CACHE_SCHEMA_WITH_SID_LOCK = new object();

        /// <summary>
        /// Maps a class name to the extra class names found through FLATTEN_ATTRIBUTE on its schema
        /// object.
        /// </summary>
        private static Dictionary<string, string[]> FLATTEN_CLASSES = new Dictionary<string, string[]>();
        private static object g_CACHE_FLATTEN_LOCK = new object();

        internal static readonly string[] FLATTEN_ATTRIBUTE = { "systemAuxiliaryClass", "auxiliaryClass", "subClassOf" };

        internal AccessQuery()
        {
            this.m_sids = null;
            this.m_right = null;
            this.m_aces = null;
        }
        /// <summary>
        /// Entry point for a plain query; principals and the target object are supplied by later
        /// calls.
        /// </summary>
        public static AccessQuery Get(params AccessRight[] rights)
        {
            return new AccessQuery().SetAccessRight(rights);
        }
        /// <summary>
        /// The subqueries are held by reference, so later ForPrincipals, OnObject or SetAce calls
        /// on the result reach every one of them.
        /// </summary>
        public static AccessQuery And(params AccessQuery[] queries)
        {
            if (Array.Exists(queries, aq => aq == null))
            {
                throw new ArgumentException("AccessQuery cannot be null.");
            }
            CompoundQuery result = new CompoundQuery();
            result.m_subQueries.AddRange(queries);
            result.m_relationDlg = new Relation(result.AndDelegate);
            return result;
        }
        public static AccessQuery Or(params AccessQuery[] queries)
        {
            if (Array.Exists<AccessQuery>(queries, aq => aq == null))
            {
                throw new ArgumentException("AccessQuery cannot be null.");
            }
            CompoundQuery result = new CompoundQuery();
            result.m_subQueries.AddRange(queries);
            result.m_relationDlg = new Relation(result.OrDelegate);
            return result;
        }
        /// <summary>
        /// Several rights are merged by AccessRight.And into one right whose Rights, ObjectTypes,
        /// InheritedObjectTypes and Scopes arrays are parallel and indexed together.
        /// </summary>
        public virtual AccessQuery SetAccessRight(params AccessRight[] rights)
        {
            if (Array.Exists(rights, ar => ar == null))
            {
                throw new ArgumentException("AccessRight cannot be null.");
            }

            AccessRight right = rights.Length > 1 ? AccessRight.And(rights) : rights[0];
            this.m_right = right;

            List<AccessQuery> queries = new List<AccessQuery>();
            for (int i = 0; i < right.Rights.Length; ++i)
            {
                // An entry aimed at a property set also gets a query of its own holding the
                // expanded right, which shares this query's self SID and ACE array.
                if (IsGuidAPropertySet(right.ObjectTypes[i]))
                {
                    ActiveDirectoryRights rt = right.Rights[i];
                    Guid objectType = right.ObjectTypes[i];
                    Guid inheritedObjectType = right.InheritedObjectTypes[i];
                    QueryScope scope = right.Scopes[i];
                    AccessRight expanded = AccessRight.ExpandPropertySet(rt, objectType, inheritedObjectType, scope);
                    AccessQuery aq = new AccessQuery();
                    aq.m_right = expanded;
                    aq.m_selfSid = this.m_selfSid;
                    aq.SetAce(this.m_aces);
                    queries.Add(aq);
                }
            }

            // The result is this query ORed with each expanded query, so access is allowed if the
            // property-set right itself passes or any expanded form passes; current principals and
            // ACEs are copied onto the container.
            if (queries.Count > 0)
            {
                List<AccessQuery> components = new List<AccessQuery>();
                components.Add(this);
                components.AddRange(queries.ToArray());
                AccessQuery result = Or(components.ToArray());
                result.ForPrincipals(this.m_sids);
                result.SetAce(this.m_aces);
                return result;
            }
            return this;
        }
        private static AccessQuery.Native.GENERIC_MAPPING GernericRights
        {
            get { return g_GENERIC_MAPPING; }
        }
        public virtual AccessQuery ForPrincipals(SecurityIdentifier[] sids)
        {
            this.m_sids = sids;
            return this;
        }
        /// <summary>
        /// Each string is parsed by the SecurityIdentifier constructor, which throws on a malformed
        /// SID string.
        /// </summary>
        public virtual AccessQuery ForPrincipals(string[] strSids)
        {
            return this.ForPrincipals(Array.ConvertAll<string, SecurityIdentifier>(strSids, strSid => new SecurityIdentifier(strSid)));
        }
        /// <summary>
        /// Reads objectSid first so SELF ACEs can be matched, then loads the entry's access rules;
        /// an entry without objectSid leaves m_selfSid unchanged.
        /// </summary>
        public virtual AccessQuery OnObject(DirectoryEntry entry)
        {
            if (DirectoryEntryEx.GetProperties(entry, "objectSid") != null && DirectoryEntryEx.GetProperties(entry, "objectSid").Value != null)
            {
                byte[] sidBytes = (byte[])DirectoryEntryEx.GetProperties(entry, "objectSid").Value;
                this.m_selfSid = new SecurityIdentifier(sidBytes, 0);
            }
            this.SetAce(LoadAcesFromDirectoryEntry(entry));
            return this;
        }
        /// <summary>
        /// Stores the given array itself; SetAccessRight uses this to share one ACE set among the
        /// expanded queries.
        /// </summary>
        protected void SetAce(AccessQuery.Ace[] aces)
        {
            this.m_aces = aces;
        }
        /// <summary>
        /// Wraps each rule in Ace so its SID and scope are computed once and cached.
        /// </summary>
        internal virtual void SetAce(ActiveDirectoryAccessRule[] aces)
        {
            Converter<ActiveDirectoryAccessRule, AccessQuery.Ace> convert = delegate(ActiveDirectoryAccessRule ace)
            {
                return new AccessQuery.Ace(ace);
            };
            this.m_aces = Array.ConvertAll<ActiveDirectoryAccessRule, AccessQuery.Ace>(aces, convert);
        }
        /// <summary>
        /// Requests both explicit and inherited rules with identities as SecurityIdentifier; rules
        /// that are not ActiveDirectoryAccessRule are dropped.
        /// </summary>
        internal static ActiveDirectoryAccessRule[] LoadAcesFromDirectoryEntry(DirectoryEntry entry)
        {
            List<ActiveDirectoryAccessRule> adars = new List<ActiveDirectoryAccessRule>();
            foreach (AuthorizationRule adar in entry.ObjectSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier)))
            {
				if (adar is ActiveDirectoryAccessRule)
				{
					adars.Add((ActiveDirectoryAccessRule)adar);
				}
			}
            return adars.ToArray();
        }
        /// <summary>
        /// Two passes: first keeps ACEs whose SID string equals a principal's, or SELF ACEs when
        /// the bound object's own SID is among the principals; then keeps those whose scope shares
        /// a bit with the union of the requested scopes, skipping duplicates by Ace.Equals.
        /// </summary>
        protected static AccessQuery.Ace[] GetEffectiveAces(AccessQuery.Ace[] aces, SecurityIdentifier selfSid, SecurityIdentifier[] sids, QueryScope[] scopes)
        {
            List<AccessQuery.Ace> allowedAces = new List<AccessQuery.Ace>();
            string[] strSids = Array.ConvertAll<SecurityIdentifier, string>(sids, sid => sid.ToString());
            foreach (AccessQuery.Ace ace in aces)
            {
                SecurityIdentifier sid = ace.Sid;
                if (Array.Exists<string>(strSids, strSid => strSid.Equals(ace.Sid.ToString())))
                {
                    allowedAces.Add(ace);
                }
                else if (selfSid != null && ace.Sid.IsWellKnown(WellKnownSidType.SelfSid))
                {
                    if (Array.Exists<string>(strSids, strSid => strSid.Equals(selfSid.ToString())))
                    {
                        allowedAces.Add(ace);
                    }
                }
            }
            aces = allowedAces.ToArray();

            allowedAces.Clear();
            // The scopes of all right entries are ORed, so an ACE kept here may still fail the
            // per-entry scope test in AccessCheck.
            QueryScope combinedScope = QueryScope.None;
            foreach(QueryScope scope in scopes)
            {
                combinedScope |= scope;
            }
            foreach (AccessQuery.Ace ace in aces)
            {
                if ((ace.Scope & combinedScope) != QueryScope.None)
                {
                    if (!allowedAces.Contains(ace))
                    {
                        allowedAces.Add(ace);
                    }
                }
            }

            return allowedAces.ToArray();
        }
        /// <summary>
        /// Sorts a copy, leaving the input untouched, into the order explicit deny, explicit allow,
        /// inherited deny, inherited allow; Array.Sort is not stable, so ACEs inside one group may
        /// change order.
        /// </summary>
        protected static AccessQuery.Ace[] MakeCanonical(AccessQuery.Ace[] acesToSort)
        {
            AccessQuery.Ace[] aces = new AccessQuery.Ace[acesToSort.Length];
            acesToSort.CopyTo(aces, 0);
            Array.Sort<AccessQuery.Ace>(aces, delegate (AccessQuery.Ace ace1, AccessQuery.Ace ace2) {
                int retVal = 0;
                // The branches rank ace1 against ace2 by group; -1 puts ace1 first, 1 puts it
                // after, 0 means the same group.
                if (ace2.IsInherited && ace2.AccessControlType == AccessControlType.Allow)
                {
                    retVal = ace1.IsInherited && ace1.AccessControlType == AccessControlType.Allow ? 0 : -1;
                }
                else if (ace2.IsInherited && ace2.AccessControlType == AccessControlType.Deny)
                {
                    retVal = ace1.IsInherited && (ace1.AccessControlType == AccessControlType.Allow)
                        ? 1 : ace1.IsInherited && (ace1.AccessControlType == AccessControlType.Deny)
                        ? 0 : -1;
                }
                else if (!ace2.IsInherited && ace2.AccessControlType == AccessControlType.Allow)
                {
                    retVal = ace1.IsInherited ? 1 : !ace1.IsInherited && ace1.AccessControlType == AccessControlType.Allow ? 0 : -1;
                }
                else if (!ace2.IsInherited && ace2.AccessControlType == AccessControlType.Deny)
                {
                    retVal = !ace1.IsInherited && ace1.AccessControlType == AccessControlType.Deny ? 0 : 1;
                }
                else
                {
                    // Reached only for an ace2 whose type is neither Allow nor Deny.
                    throw new NotImplementedException("Fail to sort ace into canonical order.");
                }
                return retVal;
            });
            return aces;
        }
        /// <summary>
        /// An ACE with an empty object type applies to every object type; otherwise it must name
        /// the needed GUID exactly or be a property set that contains the attribute the needed GUID
        /// resolves to.
        /// </summary>
        internal static bool IsObjectTypeMatch(Guid objectTypeFromAce, Guid objectTypeNeeded)
        {
            bool matched = false;
            if (objectTypeFromAce == Guid.Empty)
            {
                matched = true;
            }
            else if (objectTypeFromAce == objectTypeNeeded)
            {
                matched = true;
            }
            else if (AccessQuery.IsGuidAPropertySet(objectTypeFromAce) && AccessQuery.IsGuidContainedInPropertySet(objectTypeFromAce, objectTypeNeeded))
            {
                matched = true;
            }

            return matched;
        }
        internal static bool IsGuidAPropertySet(Guid guid)
        {
            return (guid != Guid.Empty) && (PropertySet.Get(guid) != null);
        }
        /// <summary>
        /// Resolves the attribute GUID to its schema name and asks the property set whether it
        /// lists that name.
        /// </summary>
        internal static bool IsGuidContainedInPropertySet(Guid setGuid, Guid attrGuid)
        {
            PropertySet ps = PropertySet.Get(setGuid);
            string strAttrName = AdSchemaHelper.GetPropertyName(attrGuid);
            return ps.Contains(strAttrName);
        }
        /// <summary>
        /// Virtual so CompoundQuery can refuse it; IsAllowed reads the right's parallel arrays from
        /// here.
        /// </summary>
        public virtual AccessRight Right
        {
            get { return this.m_right; }
        }
        public SecurityIdentifier[] Sids
        {
            get { return this.m_sids; }
        }
        /// <summary>
        /// Tracks, per requested right bit, the scopes not yet granted. ACEs are walked in
        /// canonical order; for each outstanding bit whose scope and object types match, a deny
        /// returns false at once, while an allow removes the matched scope bits, and the right bit
        /// is dropped once no scope is left. Example: ReadProperty asked with
        /// SelfOnly|ChildrenOnly; an allow covering SelfOnly leaves ChildrenOnly, a later allow
        /// covering ChildrenOnly clears it and the check returns true.
        /// </summary>
        private static bool AccessCheck(ActiveDirectoryRights right, Guid objectType, Guid inheritedObjectType, QueryScope scope, AccessQuery.Ace[] aces)
        {
            ActiveDirectoryRights alreadyReachedRights = right;
            // One scope slot per bit of the 32-bit rights mask; only bits present in the request
            // start with a scope.
            QueryScope[] alreadyReachedScopes = new QueryScope[32];
            for (int i = 0; i < 32; ++i)
            {
                if ((1 << i & (int)alreadyReachedRights) > 0)
                {
                    alreadyReachedScopes[i] = scope;
                }
            }

            bool result = false;
            var gRights = AccessQuery.GernericRights;
            int length = aces.Length;
            for (int j = 0; j < length; j++)
            {
                var ace = aces[j];
                uint rights = (uint)ace.ActiveDirectoryRights;
                // Generic bits in the ACE mask are replaced in place by the specific rights from
                // g_GENERIC_MAPPING before comparison.
                AccessQuery.Native.MapGenericMask(ref rights, ref gRights);
                var commonGrantedRights = (ActiveDirectoryRights)(rights & (int)alreadyReachedRights);
                // ACEs that share no outstanding bit are skipped, so a deny met after a bit was
                // fully granted has no effect on that bit.
                if (commonGrantedRights == 0)
                {
                    continue;
                }
                
                bool check = false;
                for (int k = 0; k < 32; ++k)
                {
                    ActiveDirectoryRights eachRight = (ActiveDirectoryRights)(1 << k);
                    QueryScope commonScope = ace.Scope & alreadyReachedScopes[k];

                    if ((((int)eachRight) & (int)commonGrantedRights) <= 0)
                    {
                        continue;
                    }
                    if (commonScope == QueryScope.None)
                    {
                        continue;
                    }
                    if (!AccessQuery.IsObjectTypeMatch(ace.ObjectType, objectType) || !AccessQuery.IsObjectTypeMatch(ace.InheritedObjectType, inheritedObjectType))
                    {
                        continue;
                    }
                    // Deny is tested before anything is removed, so a matching deny on an
                    // outstanding bit always wins over later allows.
                    if (ace.AccessControlType == AccessControlType.Deny)
                    {
                        result = false;
                        check = true;
                        break;
                    }

                    // Clears only the scope bits this ACE covers; scope bits that were not
                    // requested are ignored.
                    alreadyReachedScopes[k] &= ~commonScope;
                    if (alreadyReachedScopes[k] == QueryScope.None)
                    {
                        alreadyReachedRights &= ~eachRight;
                    }
                    if (alreadyReachedRights == 0)
                    {
                        check = true;
                        result = true;
                        break;
                    }
                }

                if (check)
                {
                    break;
                }
            }

            // Also turns the result false when the ACE list ends with rights or scopes still
            // outstanding, for example an allow covering only SelfOnly when SelfOnly|ChildrenOnly
            // was asked.
            if (alreadyReachedRights != 0 || Array.Exists(alreadyReachedScopes, sc => sc != QueryScope.None))
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Null ACEs mean no object was bound and yield true; an empty ACL or one with no ACE for
        /// these principals and scopes yields false. Every right entry must pass AccessCheck, and
        /// the loop stops at the first failure.
        /// </summary>
        public virtual bool IsAllowed()
        {
            if (this.m_aces == null)
            {
                return true;
            }
            if (this.m_aces.Length == 0)
            {
                return false;
            }
            ActiveDirectoryRights[] tmpRights = this.m_right.Rights;
            Guid[] tmpObjTypes = this.m_right.ObjectTypes;
            Guid[] tmpInheritedObjTypes = this.m_right.InheritedObjectTypes;
            QueryScope[] tmpScopes = this.m_right.Scopes;

            AccessQuery.Ace[] effectiveAces = GetEffectiveAces(this.m_aces, this.m_selfSid, this.m_sids, tmpScopes);
            if (effectiveAces.Length == 0)
            {
                return false;
            }
            AccessQuery.Ace[] canonicalAces = MakeCanonical(effectiveAces);

            bool result = true;
            for (int i = 0; i < tmpRights.Length; ++i)
            {
                ActiveDirectoryRights rights = tmpRights[i];
                Guid objectType = tmpObjTypes[i];
                Guid inheritedObjType = tmpInheritedObjTypes[i];
                QueryScope scope = tmpScopes[i];

                result = result && AccessCheck(rights, objectType, inheritedObjType, scope, canonicalAces);
                
                if (!result)
                {
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Wraps one access rule and lazily caches its SID and its QueryScope, which
        /// GetEffectiveAces and AccessCheck read repeatedly.
        /// </summary>
        protected class Ace
        {
            private ActiveDirectoryAccessRule m_ace;
            private bool m_calculatedScope;
            private QueryScope m_scope;
            private SecurityIdentifier m_sid;
            public Ace(ActiveDirectoryAccessRule ace)
            {
                this.m_ace = ace;
                this.m_calculatedScope = false;
                this.m_scope = QueryScope.None;
            }
            public bool IsInherited
            {
                get { return this.m_ace.IsInherited; }
            }
            public AccessControlType AccessControlType
            {
                get { return this.m_ace.AccessControlType; }
            }
            public ActiveDirectoryRights ActiveDirectoryRights
            {
                get { return this.m_ace.ActiveDirectoryRights; }
            }

            public IdentityReference IdentityReference
            {
                get { return this.m_ace.IdentityReference; }
            }

            public InheritanceFlags InheritanceFlags
            {
                get { return this.m_ace.InheritanceFlags; }
            }

            public ActiveDirectorySecurityInheritance InheritanceType
            {
                get { return this.m_ace.InheritanceType; }
            }

            public Guid InheritedObjectType
            {
                get { return this.m_ace.InheritedObjectType; }
            }

            public ObjectAceFlags ObjectFlags
            {
                get { return this.m_ace.ObjectFlags; }
            }

            public Guid ObjectType
            {
                get { return this.m_ace.ObjectType; }
            }

            public PropagationFlags PropagationFlags
            {
                get { return this.m_ace.PropagationFlags; }
            }

            /// <summary>
            /// Delegates to the wrapped rule's Equals, which List.Contains in GetEffectiveAces uses
            /// to drop duplicates.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is AccessQuery.Ace)
                {
                    return this.m_ace.Equals(((AccessQuery.Ace)obj).m_ace);
                }

                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return this.m_ace.GetHashCode();
            }

            public static explicit operator ActiveDirectoryAccessRule(AccessQuery.Ace ace)
            {
                return ace.ToActiveDirectoryAccessRule();
            }
            public ActiveDirectoryAccessRule ToActiveDirectoryAccessRule()
            {
                return this.m_ace;
            }

            /// <summary>
            /// Translated once and cached; rules loaded by LoadAcesFromDirectoryEntry already carry
            /// SecurityIdentifier identities.
            /// </summary>
            public SecurityIdentifier Sid
            {
                get
                {
                    if (this.m_sid == null)
                    {
                        this.m_sid = IdentityReference.Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
                    }
                    return this.m_sid;
                }
            }

            public QueryScope Scope
            {
                get
                {
                    if (this.m_calculatedScope == false)
                    {
                        this.CalculateScope();
                    }

                    return this.m_scope;
                }
            }
            /// <summary>
            /// Maps the inheritance type to self, child and descendant reach, then narrows it by
            /// the flags: no inheritance flags removes child and descendant, NoPropagateInherit
            /// removes descendant, InheritOnly removes self. Example: None yields only SelfOnly;
            /// Children yields only ChildrenOnly.
            /// </summary>
            private void CalculateScope()
            {
                if (this.m_calculatedScope)
                {
                    return;
                }
                bool self = false;
                bool child = false;
                bool desendent = false;

                switch (this.InheritanceType)
                {
                    case ActiveDirectorySecurityInheritance.All:
                        self = true;
                        child = true;
                        desendent = true;                        
                        break;
                    case ActiveDirectorySecurityInheritance.SelfAndChildren:
                        self = true;
                        child = true;
                        break;
                    case ActiveDirectorySecurityInheritance.None:
                        self = true;
                        break;
                    case ActiveDirectorySecurityInheritance.Children:
                        child = true;
                        break;
                    case ActiveDirectorySecurityInheritance.Descendents:
                        child = true;
                        desendent = true;
                        break;
                    default:
                        break;
                }

                // Child and descendant reach require inheritance flags, whatever the inheritance
                // type says.
                if (this.InheritanceFlags == InheritanceFlags.None)
                {
                    child = false;
                    desendent = false;
                }
                else
                {
                    if ((this.PropagationFlags & PropagationFlags.NoPropagateInherit) > 0)
                    {
                        desendent = false;
                    }
                    if ((this.PropagationFlags & PropagationFlags.InheritOnly) > 0)
                    {
                        self = false;
                    }
                }

                // The flags are ORed into m_scope, which starts at None in the constructor; the
                // cache flag stops a second call from adding to it again.
                this.m_scope |= (self ? QueryScope.SelfOnly : QueryScope.None);
                this.m_scope |= (child ? QueryScope.ChildrenOnly : QueryScope.None);
                this.m_scope |= (desendent ? QueryScope.Subtree : QueryScope.None);
                this.m_calculatedScope = true;
            }
        }
        private static class Native
        {
            /// <summary>
            /// Rewrites accessMask in place, turning generic bits into the specific bits named in
            /// genericMapping.
            /// </summary>
            [DllImport("advapi32", EntryPoint = "MapGenericMask", CallingConvention = CallingConvention.StdCall)]
            internal static extern void MapGenericMask(ref uint accessMask, ref GENERIC_MAPPING genericMapping);

            /// <summary>
            /// The field order is part of the native layout and must stay read, write, execute,
            /// all.
            /// </summary>
            internal struct GENERIC_MAPPING
            {
                internal uint GenericRead;
                internal uint GenericWrite;
                internal uint GenericExecute;
                internal uint GenericAll;
            }
        }
        /// <summary>
        /// Bound by And or Or to AndDelegate or OrDelegate; CompoundQuery.IsAllowed invokes it.
        /// </summary>
        internal delegate bool Relation();

        /// <summary>
        /// Reads the entry's server and every objectClass value, each cast to string, then defers
        /// to the string overload.
        /// </summary>
        internal static bool IsSecurityPrincipal(DirectoryEntry entry)
        {
            String serverDnsName = DirectoryServices.GetServer(entry);
            String[] objectClass = Array.ConvertAll<object, string>((object[])DirectoryEntryEx.GetProperties(entry, "objectClass").Value, obj => (string)obj);
            return IsSecurityPrincipal(serverDnsName, objectClass);
        }

        /// <summary>
        /// Tries the given classes against the hard-coded list, then the flattened classes, then
        /// each flattened class in turn: a cached principal hit returns true, otherwise the cached
        /// or freshly fetched schema answer to whether systemMustContain includes objectSid decides
        /// it. The first true is cached as a principal class and ends the loop.
        /// </summary>
        internal static bool IsSecurityPrincipal(String serverDnsName, params string[] objectClass)
        {
            // A server name without a dot is rejected before any lookup.
            if (!serverDnsName.Contains("."))
            {
                throw new ArgumentException(String.Format("serverDnsName {0} is not a valid DNS name.", serverDnsName));
            }
            Util.Trace.Information("AccessQuery.IsSecurityPrincipa begin...");

            bool result = false;
            result = IsHardCodedSecurityPrincipalClass(objectClass);
            String[] targetClasses = objectClass;

            if (result == false)
            {
                targetClasses = FlattenClasses(serverDnsName, objectClass);
                result = IsHardCodedSecurityPrincipalClass(targetClasses);
            }

            if (result == false)
            {
                Connection con = new Connection(serverDnsName, null, null);
                //Use the flattened objectClass to check whether it's one of securityPrincipal.
                //Here ignore the systemPossibleSuperiors as it will never appear in objectClass on normal object
                foreach (string className in targetClasses)
                {
                    if (IsCachedNonHardcodedPrinipalClass(className))
                    {
                        result = true;
                        break;
                    }
                    else
                    {
                        if (IsCachedSchemaSidRelation(className))
                        {
                            // A cached false leaves result false and moves on to the next class.
                            result = AccessQuery.SCHEMA_WITH_SID_CACHE[className];
                        }
                        else
                        {
                            Util.Trace.Information("objectClass {0} is not a known principal class. Going to check it on schema configuration", className);
                            result = DirectoryServices.IsSupportSchema(className, "systemMustContain", "objectSid", con);
                            CacheSchemaSidRelation(className, result);
                        }
                    }

                    if (result == true)
                    {
                        CacheNonHardcodedPrincipalClass(className);
                        break;
                    }
                }
            }
            Util.Trace.Information("AccessQuery.IsSecurityPrincipa Completed!");

            return result;
        }

        /// <summary>
        /// Each cache lookup and insert takes the same lock; lookup and insert are separate calls,
        /// so two threads may compute the same class, and the insert skips keys that are already
        /// present.
        /// </summary>
        private static bool IsCachedNonHardcodedPrinipalClass(string className)
        {
            bool retVal = false;
            lock (AccessQuery.g_CACHE_PRINCIPAL_LOCK)
            {
                retVal = NON_PRINCIPAL_CLASS.Contains(className);
            }
            return retVal;
        }

        private static void CacheNonHardcodedPrincipalClass(string className)
        {
            lock (AccessQuery.g_CACHE_PRINCIPAL_LOCK)
            {
                if (!NON_PRINCIPAL_CLASS.Contains(className))
                {
                    Util.Trace.Information("CacheNonHardcodedPrincipalClass: Add '{0}' as hardcoded principal class", className);
                    NON_PRINCIPAL_CLASS.Add(className);
                }
            }
        }

        private static bool IsCachedSchemaSidRelation(string className)
        {
            bool retVal = false;
            lock (AccessQuery.g_CACHE_SCHEMA_WITH_SID_LOCK)
            {
                retVal = AccessQuery.SCHEMA_WITH_SID_CACHE.ContainsKey(className);
            }
            return retVal;
        }

        /// <summary>
        /// Only the first result stored for a class is kept; later calls for the same class leave
        /// it unchanged.
        /// </summary>
        private static void CacheSchemaSidRelation(string className, bool withSid)
        {
            lock (AccessQuery.g_CACHE_SCHEMA_WITH_SID_LOCK)
            {
                if (!AccessQuery.SCHEMA_WITH_SID_CACHE.ContainsKey(className))
                {
                    if (withSid)
                    {
                        Util.Trace.Information("CacheSchemaSidRelation: Add '{0}' as hardcoded principal class", className);                        
                    }
                    AccessQuery.SCHEMA_WITH_SID_CACHE.Add(className, withSid);
                }
            }
        }

        /// <summary>
        /// The first class that equals a known principal class, ignoring case, ends the search.
        /// </summary>
        private static bool IsHardCodedSecurityPrincipalClass(string[] objectClass)
        {
            bool result = false;
            foreach (string cls in objectClass)
            {
                if (Array.Exists<string>(KNOWN_PRINCIPAL_CLASS, str => String.Compare(str, cls, true) == 0))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Adds, for each given class, the direct values of systemAuxiliaryClass, auxiliaryClass
        /// and subClassOf; it goes one level deep and does not recurse into the added classes. The
        /// original names come first in the result.
        /// </summary>
        internal static string[] FlattenClasses(String serverDnsName, params string[] objectClass)
        {
            List<string> result = new List<string>(objectClass);
            String[] subClsName = new String[] { };
            Connection con = new Connection(serverDnsName, null, null);

            foreach (string cls in objectClass)
            {
                //Fetch the cached flatten class 
                if (IsCacheFlattenClass(cls))
                {
                    // A cached list is appended as is, without checking what the result already
                    // holds.
                    result.AddRange(AccessQuery.FLATTEN_CLASSES[cls]);
                    continue;
                }

                List<string> subClass = new List<string>();
                using (DirectoryEntry schema = DirectoryServices.GetSchemaObject(cls, con))
                {
                    PropertyCollection pc = schema.Properties;
                    foreach (String attrName in AccessQuery.FLATTEN_ATTRIBUTE)
                    {
                        foreach (String subCls in pc[attrName])
                        {
                            // Names already in the result are left out of the list that is cached,
                            // so a class's cached list reflects the input of the first call that
                            // computed it.
                            if (!result.Contains(subCls))
                            {
                                subClass.Add(subCls);
                            }
                        }
                    }
                }

                subClsName = subClass.ToArray();
                CacheFlattenClass(cls, subClsName);
                result.AddRange(subClsName);
            }

            return result.ToArray();
        }

        private static bool IsCacheFlattenClass(string className)
        {
            bool retVal = false;
            lock (AccessQuery.g_CACHE_FLATTEN_LOCK)
            {
                retVal = AccessQuery.FLATTEN_CLASSES.ContainsKey(className);
            }
            return retVal;
        }

        private static void CacheFlattenClass(string className, string[] subClasses)
        {
            lock (AccessQuery.g_CACHE_FLATTEN_LOCK)
            {
                if (!AccessQuery.FLATTEN_CLASSES.ContainsKey(className))
                {
                    AccessQuery.FLATTEN_CLASSES.Add(className, subClasses);
                }
            }
        }
    }

    /// <summary>
    /// A container that holds no rule of its own; IsAllowed combines its subqueries through the
    /// relation delegate, and setters forward to every subquery.
    /// </summary>
    internal class CompoundQuery : AccessQuery
    {
        internal List<AccessQuery> m_subQueries;
        internal AccessQuery.Relation m_relationDlg;
        internal CompoundQuery()
            : base()
        {
            this.m_subQueries = new List<AccessQuery>();
        }
        public override AccessQuery SetAccessRight(params AccessRight[] rights)
        {
            return base.SetAccessRight(rights);
        }
        /// <summary>
        /// Throws, because the container's answer comes from its subqueries and not from a right.
        /// </summary>
        public override AccessRight Right
        {
            get { throw new NotSupportedException("CompoundQuery is used as AccessQuery container, it should not manipulate AccessRight"); }
        }
        public override bool IsAllowed()
        {
            return m_relationDlg.Invoke();
        }
        public override AccessQuery ForPrincipals(SecurityIdentifier[] sids)
        {
            base.ForPrincipals(sids);
            foreach (AccessQuery query in this.m_subQueries)
            {
                query.ForPrincipals(sids);
            }

            return this;
        }
        /// <summary>
        /// Each subquery reads the entry's objectSid and security again, so one call loads the ACL
        /// once for the container and once per subquery.
        /// </summary>
        public override AccessQuery OnObject(DirectoryEntry entry)
        {
            base.OnObject(entry);
            foreach (AccessQuery query in this.m_subQueries)
            {
                query.OnObject(entry);
            }

            return this;
        }
        /// <summary>
        /// The same rule array is wrapped separately by the container and by each subquery.
        /// </summary>
        internal override void SetAce(ActiveDirectoryAccessRule[] aces)
        {
            base.SetAce(aces);
            foreach (AccessQuery query in this.m_subQueries)
            {
                query.SetAce(aces);
            }
        }
        /// <summary>
        /// Returns a copy, so callers cannot change the container's list.
        /// </summary>
        internal AccessQuery[] SubQueries
        {
            get { return m_subQueries.ToArray(); }
        }
        /// <summary>
        /// Stops at the first denied subquery; an empty list yields true.
        /// </summary>
        internal Boolean AndDelegate()
        {
            foreach (AccessQuery query in this.m_subQueries)
            {
                if (!query.IsAllowed())
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Stops at the first allowed subquery; an empty list yields false.
        /// </summary>
        internal Boolean OrDelegate()
        {
            foreach (AccessQuery query in this.m_subQueries)
            {
                if (query.IsAllowed())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
