using System;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;

namespace Zalmevik.Garratia.DirectoryServices
{
	/// <summary>
	/// Ace implements IAccessRule.
	/// </summary>
	/// <remarks>
	/// Access Control Entry contains Access Right for certain trustee. This
	/// class wraps System.DirectoryServices.ActiveDirectoryAccessRule to
	/// provide access to access right information.
	/// </remarks>
	internal class Ace : IAccessRule
	{
		private ActiveDirectoryAccessRule m_ace;
		private bool m_calculatedScope;
		private AccessScope m_scope;

		private Ace()
		{
		}

		protected internal static Ace GetInstance ( ActiveDirectoryAccessRule ace )
		{
			var myAce = new Ace();
			myAce.m_ace = ace;
			myAce.m_calculatedScope = false;
			myAce.m_scope = 0;
			return myAce;
		}

		public bool IsInherited
		{
			get { return m_ace.IsInherited; }
		}

		public AccessControlType AccessControlType
		{
			get { return m_ace.AccessControlType; }
		}

		public ActiveDirectoryRights ActiveDirectoryRights
		{
			get { return m_ace.ActiveDirectoryRights; }
		}

		public IdentityReference IdentityReference
		{
			get { return m_ace.IdentityReference; }
		}

		public InheritanceFlags InheritanceFlags
		{
			get { return m_ace.InheritanceFlags; }
		}

		public ActiveDirectorySecurityInheritance InheritanceType
		{
			get { return m_ace.InheritanceType; }
		}

		public Guid InheritedObjectType
		{
			get { return m_ace.InheritedObjectType; }
		}

		public ObjectAceFlags ObjectFlags
		{
			get { return m_ace.ObjectFlags; }
		}

		public Guid ObjectType
		{
			get { return m_ace.ObjectType; }
		}

		public PropagationFlags PropagationFlags
		{
			get { return m_ace.PropagationFlags; }
		}

		public override bool Equals ( object obj )
		{
			if ( obj is Ace )
				return m_ace.Equals ( ( ( Ace ) obj ).m_ace );
			return base.Equals ( obj );
		}

		public override int GetHashCode ()
		{
			return m_ace.GetHashCode ();
		}

		public static explicit operator ActiveDirectoryAccessRule ( Ace ace )
		{
			return ace.ToActiveDirectoryAccessRule ();
		}

		public ActiveDirectoryAccessRule ToActiveDirectoryAccessRule ()
		{
			return m_ace;
		}

		/// <summary>
		/// Using Inheritance Type, Inheritance Flags and Propagation Flags calculates Scope property
		/// </summary>
		void CalculateScope ()
		{
			// The scope is computed once and cached; m_scope is only ever ORed into here.
			if ( m_calculatedScope == true )
				return;

			bool thisObject = false;
			bool immediateChildren = false;
			bool allChildren = false;

			// Sets the starting scope from the inheritance type; the flags below can narrow it
			// further. For example, All with NoPropagateInherit ends as Object|ImmediateChildren,
			// and Descendents alone gives ImmediateChildren|AllChildren.
			switch ( InheritanceType )
			{
				case ActiveDirectorySecurityInheritance.All:
					thisObject = true;
					immediateChildren = true;
					allChildren = true;
					break;
				case ActiveDirectorySecurityInheritance.SelfAndChildren:
					thisObject = true;
					immediateChildren = true;
					break;
				case ActiveDirectorySecurityInheritance.None:
					thisObject = true;
					break;
				case ActiveDirectorySecurityInheritance.Children:
					immediateChildren = true;
					break;
				case ActiveDirectorySecurityInheritance.Descendents:
					immediateChildren = true;
					allChildren = true;
					break;
			}

			//  Examine Inheritance Flags and adjust
			if ( InheritanceFlags == InheritanceFlags.None )
			{
				immediateChildren = false;
				allChildren = false;
			}
			else
			{
				//  Examine Propagation Flags and adjust
				if ( ( ( uint ) PropagationFlags & ( uint ) PropagationFlags.NoPropagateInherit ) > 0 )
					allChildren = false;
				// InheritOnly removes the object itself, leaving only child scopes.
				if ( ( ( uint ) PropagationFlags & ( uint ) PropagationFlags.InheritOnly ) > 0 )
					thisObject = false;
			}

			m_scope |= thisObject ? AccessScope.ThisObjectOnly : 0;
			m_scope |= immediateChildren ? AccessScope.Children : 0;
			m_scope |= allChildren ? AccessScope.DescendentsOfChildren : 0;

			m_calculatedScope = true;
		}

		/// <summary>
		/// AccessRights portion of the Access Control Entry
		/// </summary>
		public Access Access
		{
		    get
		    {
                Access accesses = Access.None;
                // GenericAll reports FullControl alone; the individual flags are not added in that
                // case.
                if ((m_ace.ActiveDirectoryRights & ActiveDirectoryRights.GenericAll) == ActiveDirectoryRights.GenericAll)
                {
                    accesses |= Access.FullControl;
                }
                else
                {
                    // GenericRead and ReadProperty both report as ReadProperty, so the result
                    // cannot tell them apart.
                    if ((m_ace.ActiveDirectoryRights & ActiveDirectoryRights.GenericRead) == ActiveDirectoryRights.GenericRead)
                        accesses |= Access.ReadProperty;

                    if ((m_ace.ActiveDirectoryRights & ActiveDirectoryRights.ReadProperty) == ActiveDirectoryRights.ReadProperty)
                        accesses |= Access.ReadProperty;

                    if ((m_ace.ActiveDirectoryRights & ActiveDirectoryRights.GenericWrite) == ActiveDirectoryRights.GenericWrite)
                        accesses |= Access.WriteProperty;

                    if ((m_ace.ActiveDirectoryRights & ActiveDirectoryRights.WriteProperty) == ActiveDirectoryRights.WriteProperty)
                        accesses |= Access.WriteProperty;

                    if ((m_ace.ActiveDirectoryRights & ActiveDirectoryRights.Self) == ActiveDirectoryRights.Self)
                        accesses |= Access.ValidatedWrite;

                    if ((m_ace.ActiveDirectoryRights & ActiveDirectoryRights.CreateChild) == ActiveDirectoryRights.CreateChild)
                        accesses |= Access.CreateChild;

                    if ((m_ace.ActiveDirectoryRights & ActiveDirectoryRights.Delete) == ActiveDirectoryRights.Delete)
                        accesses |= Access.Delete;

                    if ((m_ace.ActiveDirectoryRights & ActiveDirectoryRights.DeleteChild) == ActiveDirectoryRights.DeleteChild)
                        accesses |= Access.DeleteChild;

                    if ((m_ace.ActiveDirectoryRights & ActiveDirectoryRights.DeleteTree) == ActiveDirectoryRights.DeleteTree)
                        accesses |= Access.DeleteTree;

                    if ((m_ace.ActiveDirectoryRights & ActiveDirectoryRights.ExtendedRight) == ActiveDirectoryRights.ExtendedRight)
                    {
                        // Extended rights are identified by ObjectType. An empty ObjectType means
                        // every extended right, so all four known ones are reported.
                        if (m_ace.ObjectType.Equals(ExtendedRight.ChangePassword.Guid))
                            accesses |= Access.ChangePassword;
                        else if (m_ace.ObjectType.Equals(ExtendedRight.ReceiveAs.Guid))
                            accesses |= Access.ReceiveAs;
                        else if (m_ace.ObjectType.Equals(ExtendedRight.ResetPassword.Guid))
                            accesses |= Access.ResetPassword;
                        else if (m_ace.ObjectType.Equals(ExtendedRight.SendAs.Guid))
                            accesses |= Access.SendAs;
                        else if (m_ace.ObjectType.Equals(Guid.Empty))
                            accesses |= Access.ResetPassword | Access.ChangePassword | Access.SendAs | Access.ReceiveAs;
                        else
                        {
                            // Unknown extended rights add nothing to the result and are only
                            // logged.
                            Log.Verbose("Unrecognized Extended Right with AccessRight '{0}'", m_ace.ActiveDirectoryRights.ToString());
                            Log.Verbose("Unrecognized Extended Right with ObjectType '{0}'", m_ace.ObjectType.ToString());
                        }
                    }

                    if ((m_ace.ActiveDirectoryRights & ActiveDirectoryRights.WriteDacl) == ActiveDirectoryRights.WriteDacl)
                        accesses |= Access.ModifyPermission;
                }

                return accesses;
            }
		}

		/// <summary>
		/// Attribute that this ACE applies to
		/// </summary>
		public AttributeType Attribute
		{
			get
			{
				// ObjectType is read both as an attribute and as a child class; which reading
				// applies depends on the rights in the ACE.
				return AttributeType.Get(m_ace.ObjectType);
			}
		}

		/// <summary>
		/// Class of chld objects that this ACE applies to
		/// </summary>
		public ClassType ChildClass
		{
			get
			{
				return ClassType.Get(m_ace.ObjectType);
			}
		}

		/// <summary>
		/// Class of creating objects to which this ACE applies to
		/// </summary>
		public ClassType ApplyToClass
		{
			get
			{
				return ClassType.Get(m_ace.InheritedObjectType);
			}
		}

		/// <summary>
		/// Scope
		/// </summary>
		public AccessScope Scope
		{
			get
			{
				if (false == m_calculatedScope)
					CalculateScope();

				return m_scope;
			}
		}

		/// <summary>
		/// Access Type (Allow/Deny)
		/// </summary>
		public AccessType AccessType
		{
			get
			{
				// Any type other than Deny is reported as Allow.
				if (m_ace.AccessControlType != AccessControlType.Deny)
					return AccessType.Allow;

				return AccessType.Deny;
			}
		}

		/// <summary>
		/// Trustee
		/// </summary>
		public SecurityIdentifier Trustee
		{
			get
			{
				// Translate can throw when the identity cannot be mapped to a SID.
				return (SecurityIdentifier)m_ace.IdentityReference.Translate(typeof(SecurityIdentifier));
			}
		}
	}

	/// <summary>
	/// Object access query
	/// </summary>
	/// <remarks>
	/// Class contains SID, token groups and access required bits.
	/// The code perform access check based upon this information.
	/// </remarks>
	internal class AccessQuery
	{
		private SecurityIdentifier[] m_sids;

		private Ace[] m_aces = null;

		private AccessRight m_right;

		// To be filled in with object's DirectoryServices.
		private SecurityIdentifier m_selfSid = null;
		private SecurityIdentifier m_ownerSid = null;
		private Guid m_objectClassType;

		internal AccessQuery ()
		{
		}

		/// <summary>
		/// Create the query using the AccessRights
		/// </summary>
		/// <param name="rights">object's AccessRight</param>
		/// <returns>object's <see cref="Garratia.DirectoryServices.AccessQuery"/></returns>
		public static AccessQuery Get ( params AccessRight[] rights )
		{
			AccessQuery instance = new AccessQuery ();
			return instance.SetAccessRight ( rights );
		}

		/// <summary>
		/// Create query containing multiple sub queries join by 'AND' relation
		/// </summary>
		/// <param name="queries">object's sub<see cref="Garratia.DirectoryServices.AccessQuery"/></param>
		/// <returns>
		/// object's <see cref="Zalmevik.Garratia.DirectoryServices.AccessQuery"/>
		/// </returns>
		public static AccessQuery And ( params AccessQuery[] queries )
		{
			// Null sub-queries are rejected up front, because IsAllowed would otherwise fail later
			// during evaluation.
			if ( Array.Exists ( queries, ( AccessQuery aq ) => { return aq == null; } ) )
				throw new ArgumentException ( "AccessQuery cannot be null." );

			CompoundQuery query = new CompoundQuery ();
			query.m_subQueries.AddRange ( queries );
			query.m_relationDlg = query.AndDelegate;

			return query;
		}

		/// <summary>
		/// Create query containing multiple sub queries join by 'OR' relation
		/// </summary>
		/// <param name="queries">object's sub<see cref="Garratia.DirectoryServices.AccessQuery"/></param>
		/// <returns>
		/// object's <see cref="Zalmevik.Garratia.DirectoryServices.AccessQuery"/>
		/// </returns>
		public static AccessQuery Or ( params AccessQuery[] queries )
		{
			if ( Array.Exists ( queries, ( AccessQuery aq ) => { return aq == null; } ) )
				throw new ArgumentException ( "AccessQuery cannot be null." );

			CompoundQuery query = new CompoundQuery ();
			query.m_subQueries.AddRange ( queries );
			query.m_relationDlg = query.OrDelegate;

			return query;
		}

		/// <summary>
		/// Sets the access right to query, expanding property sets
		/// </summary>
		public virtual AccessQuery SetAccessRight ( params AccessRight[] rights )
		{
			if ( Array.Exists ( rights, ( AccessRight ar ) => { return ar == null; } ) )
				throw new ArgumentException ( "AccessRight cannot be null." );

			// Several rights are merged into one AND right. A single right is used as-is, and an
			// empty array fails at rights[0].
			AccessRight right = rights.Length > 1 ? AccessRight.And ( rights ) : rights[0];

			m_right = right;

			// Manage special AccessRight for property set expansion
			List<AccessQuery> rightQuery = new List<AccessQuery> ();
			// The access is allowed only on the property set belonging to the right guid.
			// The same read attribute case does not have the situation mentioned above because the code is already
			// breaked the compound AccessRight into individual element in the AccessRight constructor.

			for ( int i = 0; i < right.Rights.Length; i++ )
			{
				// A right aimed at a property set can also be satisfied by ACEs that grant each
				// member attribute individually, so an expanded alternative query is built for it.
				if ( IsGuidAPropertySet ( right.ObjectTypes[i] ) )
				{
					var curDirRight = right.Rights[i];
					var curObjTypeGuid = right.ObjectTypes[i];
					var curInhrObjTypeGuid = right.InheritedObjectTypes[i];
					var curScope = right.Scopes[i];

					// Expand the PropertySet AccessRights
					AccessRight expandedRights = AccessRight.ExpandPropertySet ( curDirRight, curObjTypeGuid, curInhrObjTypeGuid, curScope );

					// Query
					AccessQuery psQuery = new AccessQuery ();

					psQuery.m_right = expandedRights;
					psQuery.m_selfSid = m_selfSid;
					psQuery.m_ownerSid = m_ownerSid;
					psQuery.m_objectClassType = m_objectClassType;
					psQuery.SetAce ( m_aces );
					rightQuery.Add ( psQuery );
				}
			}

			// If we expand the AccessRight
			if ( rightQuery.Count > 0 )
			{
				var listQuery = new List<AccessQuery> () { this };
				listQuery.AddRange ( rightQuery.ToArray () );
				// The result is this query OR each expansion, so either the set-level grant or the
				// expanded per-attribute grants can satisfy the request. The caller must use the
				// returned query, not this instance.
				AccessQuery queryExpandedPSetRight = AccessQuery.Or ( listQuery.ToArray () );

				// Copies the identities and ACEs known at this moment into the compound query and
				// its sub-queries.
				queryExpandedPSetRight.ForPrincipals ( m_sids );

				// Reset the Aces (cannot do it in SetAccessRight or ForPrincipals because we
				// do the rightOr operation after we have set the aces.
				queryExpandedPSetRight.SetAce ( m_aces );

				return queryExpandedPSetRight;
			}

			return this;
		}

		private static NativeMethods.GENERIC_MAPPING GenericRights
		{
			get
			{
				NativeMethods.GENERIC_MAPPING genericMapRights = new NativeMethods.GENERIC_MAPPING {
					GenericRead =	( uint ) ( ActiveDirectoryRights.ListChildren |
											   ActiveDirectoryRights.ListObject |
											   ActiveDirectoryRights.ReadControl |
											   ActiveDirectoryRights.ReadProperty ),
					GenericWrite =	( uint ) ( ActiveDirectoryRights.Self | 	// This is used for validate-write
											   ActiveDirectoryRights.ReadControl |
											   ActiveDirectoryRights.WriteProperty ),
					GenericExecute =( uint ) ( ActiveDirectoryRights.ReadControl |
											   ActiveDirectoryRights.ListChildren ),
					GenericAll =	( uint ) ( ActiveDirectoryRights.CreateChild |
											   ActiveDirectoryRights.DeleteChild |
											   ActiveDirectoryRights.Delete |
											   ActiveDirectoryRights.ListChildren |
											   ActiveDirectoryRights.ListObject |
											   ActiveDirectoryRights.ReadControl |
											   ActiveDirectoryRights.ReadProperty |
											   ActiveDirectoryRights.Self |
											   ActiveDirectoryRights.WriteProperty |
											   ActiveDirectoryRights.WriteDacl |
											   ActiveDirectoryRights.WriteOwner |
											   ActiveDirectoryRights.DeleteTree |
											   ActiveDirectoryRights.ExtendedRight )
				};

				return genericMapRights;
			}
		}

		[Obsolete ("Use SecurityIdentifier instead", false)]
		internal virtual AccessQuery ForPrincipals ( Sid[] sids )
		{
			List<SecurityIdentifier> securityIds = new List<SecurityIdentifier> ();
			foreach ( Sid sid in sids )
			{
				// Each legacy Sid is converted through its string form, which must be valid SDDL
				// SID syntax.
				securityIds.Add ( new SecurityIdentifier ( sid.ToString () ) );
			}
			m_sids = securityIds.ToArray ();
			return this;
		}

		internal virtual AccessQuery ForPrincipals ( SecurityIdentifier[] sids )
		{
			m_sids = sids;
			return this;
		}

		internal virtual AccessQuery OnObject ( DirectoryObject entry )
		{
			// The object SID is optional. Without it, SELF ACEs are never applied.
			if ( entry.Properties.ContainsKey ( AttributeType.ObjectSid ) && entry.Properties[AttributeType.ObjectSid] != null )
				m_selfSid = ( SecurityIdentifier ) entry.Properties[AttributeType.ObjectSid];

			m_ownerSid = entry.ObjectSecurity.GetOwner ();
			m_objectClassType = entry.ClassType.SchemaGuid;

			Ace[] aces = LoadAcesFromDirectoryObject ( entry );
			SetAce ( aces );
			return this;
		}

		internal void SetAce ( Ace[] aces )
		{
			m_aces = aces;
		}

		private static Ace[] LoadAcesFromDirectoryObject ( DirectoryObject entry )
		{
			List<Ace> aces = new List<Ace> ();
			// Only rules that are Ace instances are kept; any other IAccessRule implementation is
			// dropped.
			foreach ( IAccessRule ace in entry.ObjectSecurity.GetAccessRules () )
			{
				Ace aceLocal = ace as Ace;
				if ( aceLocal != null )
				{
					aces.Add ( aceLocal );
				}
			}
			return aces.ToArray ();
		}

		protected static Ace[] GetEffectiveAces ( Ace[] aces, SecurityIdentifier selfSid, SecurityIdentifier[] sids, AccessScope[] scopes )
		{
			List<Ace> accessControlEntrys = new List<Ace> ();

			// Remove SIDs that have no access
			string[] stringSIDs = Array.ConvertAll<SecurityIdentifier, string>(sids, (SecurityIdentifier sid) => { return sid.ToString(); });
			foreach ( Ace a in aces )
			{
				if ( Array.Exists ( stringSIDs, a.Trustee.ToString ().Equals ) )
					accessControlEntrys.Add ( a );
				else if ( selfSid != null && a.Trustee.IsWellKnown ( WellKnownSidType.SelfSid ) )
				{
					if ( Array.Exists ( stringSIDs, selfSid.ToString ().Equals ) )
					{
						accessControlEntrys.Add ( a );
					}
				}
			}
			aces = accessControlEntrys.ToArray ();
			accessControlEntrys.Clear ();

			// Remove ACEs that don't match by scopes

			AccessScope scope = AccessScope.None;
			// The requested scopes are merged into one mask. An ACE survives if it overlaps any of
			// them; exact per-right scope matching happens later in AccessCheck.
			foreach ( AccessScope aceScope in scopes )
				scope |= aceScope;

			foreach ( Ace a in aces )
			{
				// Contains relies on Ace.Equals, which compares the wrapped rules, so duplicate
				// rules are kept once.
				if ( ( a.Scope & scope ) != AccessScope.None && false == accessControlEntrys.Contains ( a ) )
					accessControlEntrys.Add ( a );
			}

			return accessControlEntrys.ToArray ();
		}

		/// <summary>
		/// Convert security descriptor to a canonical form:
		///   All non-inherited permissions are placed before all inherited entries
		///   Within each of these groups, access-denied permissions are placed before access-allowed permissions.
		/// </summary>
		/// <param name="acesToSort">An array of aces to be sorted</param>
		protected static Ace[] MakeCanonical ( Ace[] acesToSort )
		{
			// Sorts a copy, leaving the caller's array untouched.
			Ace[] aces = new Ace[acesToSort.Length];
			acesToSort.CopyTo ( aces, 0 );
			// Sorts into the order explicit deny, explicit allow, inherited deny, inherited allow.
			// Array.Sort is not stable, so entries within one group may come out in any relative
			// order. Every ACE is either Allow or Deny, so the final else branch is not reached
			// for such entries.
			Array.Sort ( aces, (ace1, ace2) => {
				int orderValueForAce1 = 0;
				if ( ace2.IsInherited && ace2.AccessControlType == AccessControlType.Allow )
				{
					orderValueForAce1 = ace1.IsInherited && ace1.AccessControlType == AccessControlType.Allow ? 0 : -1;
				}
				else if ( ace2.IsInherited && ace2.AccessControlType == AccessControlType.Deny )
				{
					orderValueForAce1 = ace1.IsInherited && ace1.AccessControlType == AccessControlType.Allow ? 1 : ( ace1.IsInherited && ace1.AccessControlType == AccessControlType.Deny ) ? 0 : -1;
				}
				else if ( !ace2.IsInherited && ace2.AccessControlType == AccessControlType.Allow )
				{
					orderValueForAce1 = ace1.IsInherited ? 1 : ( !ace1.IsInherited && ace1.AccessControlType == AccessControlType.Allow ) ? 0 : -1;
				}
				else if ( !ace2.IsInherited && ace2.AccessControlType == AccessControlType.Deny )
				{
					orderValueForAce1 = ( !ace1.IsInherited && ace1.AccessControlType == AccessControlType.Deny ) ? 0 : 1;
				}
				else
				{
					throw new NotImplementedException ( "Fail to sort ace into canonical order." );
				}

				return orderValueForAce1;
			} );
			return aces;
		}

		/// <summary>
		/// Check whether objectTypeFromAce is the same with objectTypeNeeded from right bit.
		/// This function only check whether the first Guid is able to grant "permission" that concealed by the other Guid.
		/// </summary>
		/// <param name="objectTypeFromAce"> objectType info from querying Ace</param>
		/// <param name="objectTypeNeeded"> objectType info recorded in right bit</param>
		/// <returns></returns>
		internal static Boolean IsObjectTypeMatch ( Guid objectTypeFromAce, Guid objectTypeNeeded )
		{
			Boolean isMatch = false;

			// An empty object type on the ACE means the ACE applies to all types, so it matches
			// anything.
			if ( objectTypeFromAce == Guid.Empty )
			{
				// We check "All" at first because it is a very common case
				isMatch = true;
			}
			else if ( ( objectTypeFromAce == objectTypeNeeded ) )
			{
				isMatch = true;
			}
			else if ( IsGuidAPropertySet ( objectTypeFromAce ) && IsGuidContainedInPropertySet ( objectTypeFromAce, objectTypeNeeded ) )
			{
				isMatch = true;
			}
			else
			{
				isMatch = false;
			}

			return isMatch;
		}

		/// <summary>
		/// Check whether the guid denotes a property set
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		internal static Boolean IsGuidAPropertySet ( Guid guid )
		{
			// The empty GUID is excluded first, so "all" is never treated as a property set.
			return ( guid != Guid.Empty &&
						AttributeSet.Get ( guid ) != null );
		}

		/// <summary>
		/// Check whether the attrGuid denotes an attribute that is contained in setGuid
		/// </summary>
		/// <param name="setGuid"></param>
		/// <param name="attrGuid"></param>
		/// <returns></returns>
		internal static Boolean IsGuidContainedInPropertySet ( Guid setGuid, Guid attrGuid )
		{
			AttributeSet dirAttrSet = AttributeSet.Get ( setGuid );
			AttributeType dirAttr = AttributeType.Get ( attrGuid );
			// Called only after IsGuidAPropertySet succeeds, so dirAttrSet is not null on that
			// path.
			return dirAttrSet.Contains ( dirAttr );
		}

		/// <summary>
		/// Access requested
		/// </summary>
		public virtual AccessRight Right
		{
			get
			{
                return m_right;
            }
		}

		/// <summary>
		/// helper to read sids
		/// </summary>
		public SecurityIdentifier[] Sids
		{
			get
			{
				return m_sids;
			}
		}

		// The delegate added to enable 'compound queries'.
		internal delegate Boolean Relation ();

		/// <summary>
		/// Determines whether current query is allowed based on AccessRight, Sids and AceRights
		/// </summary>
		/// <returns>bool true if allowed, false otherwise</returns>
		public virtual bool IsAllowed ()
		{
			//when no acl are configured for an object
			//user gets all rights.
			if ( m_aces == null )
				return true;

			if ( m_aces.Length == 0 )
				return false;

			ActiveDirectoryRights[] rights = m_right.Rights;
			Guid[] objectTypes = m_right.ObjectTypes;
			Guid[] inheritedObjectTypes = m_right.InheritedObjectTypes;
			AccessScope[] scopes = m_right.Scopes;

			// Ownership is true when any identity in the token equals the object's owner SID.
			bool ownerShip = Array.Exists ( m_sids, ( tokenGroup ) => { return tokenGroup.Equals ( m_ownerSid ); } );

			ActiveDirectoryRights ownerWriteableRights = ActiveDirectoryRights.ReadControl |
														 ActiveDirectoryRights.WriteOwner |
														 ActiveDirectoryRights.WriteDacl;

			// Aces is read through the property so that a CompoundQuery's sub-queries use the ACEs
			// shared in by SetAce.
			Ace[] effAces = GetEffectiveAces ( Aces, m_selfSid, m_sids, scopes );

			// A non-owner with no applicable ACEs is denied right away. The owner continues so
			// that owner-implied rights can still pass.
			if ( false == ownerShip && effAces.Length == 0 )
				return false;

			Ace[] canonicalAces = MakeCanonical ( effAces );

			bool r_isAllowed = true;
			for ( int i = 0; i < rights.Length; i++ )
			{
				ActiveDirectoryRights curRight = rights[i];
				Guid curObjType = objectTypes[i];
				Guid curInheritObjType = inheritedObjectTypes[i];
				AccessScope curScope = scopes[i];
				// For the owner, any right element that includes ReadControl, WriteOwner or
				// WriteDacl is not checked at all and counts as allowed. Other elements still go
				// through AccessCheck.
				if ( ( false == ownerShip ) || ( ( curRight & ownerWriteableRights ) == 0 ) )
				{
					r_isAllowed = r_isAllowed && AccessCheck ( curRight, m_objectClassType, curObjType, curInheritObjType, curScope, canonicalAces );
				}

				if ( false == r_isAllowed )
				{
					break;
				}
			}

			return r_isAllowed;
		}

		/// <summary>
		/// Decides one right element against ACEs that MakeCanonical has already ordered. Deny
		/// entries are only meaningful here because explicit entries come before inherited ones and
		/// denies come before allows in each group.
		/// </summary>
		private static bool AccessCheck ( ActiveDirectoryRights right, Guid classType, Guid objectType, Guid inheritedObjectType, AccessScope scope, Ace[] aces )
		{
			// Get remaining access mask
			ActiveDirectoryRights remainingRights = right;

			// Keeps one pending scope per bit of the 32-bit mask, so each right is satisfied
			// separately for every scope it was requested on. For example, ReadProperty (0x10) and
			// WriteProperty (0x20) requested on Object set scopes[4] and scopes[5] to Object.
			AccessScope[] scopes = new AccessScope[ 32 ];

			// For each low-order bit that flipped to high, copy corresponding scope
			for ( int i = 0; i < 32; ++i )
			{
				if ( ( ( 1 << i ) & ( int ) remainingRights ) > 0 )
				{
					scopes[i] = scope;
				}
			}

			NativeMethods.GENERIC_MAPPING genericRights = GenericRights;

			bool foundRights = false;

			// Iterate through ACE entries, clearing remaining rights with allow ACEs and
			// stopping processing with deny ACEs
			foreach ( Ace ace in aces )
			{
				// First, we need to map the generic access rights into the real access rights

				uint rights = ( uint ) ace.ActiveDirectoryRights;

				// MapGenericMask swaps the generic bits in the ACE for the specific rights in
				// GenericRights. Without this, an ACE holding only GenericRead would never
				// intersect a requested ReadProperty.
				NativeMethods.MapGenericMask ( ref rights, ref genericRights );

				// Only bits that are still unsatisfied are considered. A deny for a right that an
				// earlier allow already cleared therefore has no effect.
				ActiveDirectoryRights aceRights = ( ActiveDirectoryRights ) ( rights & ( uint ) remainingRights );

				if ( aceRights == 0 )
					continue;

				bool scopeHandled = false;

                for (int i = 0; i < 32; ++i)
                {
                    ActiveDirectoryRights currentRightMask = (ActiveDirectoryRights)(1 << i); // mask now only for one right

                    // Common scope: the queried scope (object, immediate children, all children) masked
                    // by the scope of the ACE.
                    AccessScope commonScope = ace.Scope & scopes[i];

                    var isRightInMask = ((currentRightMask & aceRights) > 0);
                    var isScopeMatched = commonScope > 0;

                    // The ACE's inherited object type may match either the requested inherited
                    // type or the object's own schema class.
                    if (isRightInMask &&
                        isScopeMatched &&
                        IsObjectTypeMatch(ace.ObjectType, objectType) &&
                        (IsObjectTypeMatch(ace.InheritedObjectType, inheritedObjectType) || IsObjectTypeMatch(ace.InheritedObjectType, classType)))
                    {
                        // Deny ACE always denies, but an Allow ACE has to clear rights that it allows
                        if (ace.AccessControlType == AccessControlType.Deny)
                        {
                            // A matching deny ends the check with false, even if other bits were
                            // granted earlier.
                            foundRights = false;
                            scopeHandled = true;
                            break; //if we get a deny in our permissions, there's no reason to continue checking, as deny will always win over allow. Break right here and fail out.
                        }

                        // Removes only the scopes this ACE covers. A right requested on
                        // Object|AllChildren stays pending until both scopes are cleared, possibly
                        // by different ACEs.
                        scopes[i] &= ~commonScope;

                        // If all scopes are clear, clear the corresponding rights
                        if (scopes[i] == 0)
                        {
                            remainingRights &= ~currentRightMask;
                        }

                        if (remainingRights == 0)
                        {
                            scopeHandled = true;
                            foundRights = true;
                            break;//once we've confirmed we have all the rights we're checking, no sense continuing to check ACEs, bail out.
                        }
                    }
                }

				if ( scopeHandled == true )
					break; // this will be true if we've hit a deny or found all the rights we're looking for, no reason to keep checking ACLs
			}

			// Only return true if all rights are cleared and there are no pending scopes
			if ( remainingRights != 0 || Array.Exists ( scopes, sc => ( uint ) sc != 0 ) )
			{
				foundRights = false;
			}

			return foundRights;
		}

		protected Ace[] Aces
		{
			get
			{
				return m_aces;
			}
		}

#region private class: CompoundQuery

		// An internal class to implement a 'compound' query resulting from queries containing queries
		// that involve noncanonical DACLs.

		private class CompoundQuery : AccessQuery
		{
            internal List<AccessQuery> m_subQueries;
            internal AccessQuery.Relation m_relationDlg;

			internal CompoundQuery ()
			{
				m_subQueries = new List<AccessQuery> ();
			}

			public override AccessQuery SetAccessRight ( params AccessRight[] rights )
			{
				// A compound query holds sub-queries only; its rights live in those sub-queries.
				throw new NotSupportedException ( "CompounedQuery should be used for AccessQuery containment only." );
			}

			public override AccessRight Right
			{
				get
				{
					throw new NotSupportedException ( "CompoundQuery is used as AccessQuery container, it should not manipulate AccessRight" );
				}
			}

			public override Boolean IsAllowed ()
			{
				return m_relationDlg ();
			}

			internal override AccessQuery ForPrincipals ( SecurityIdentifier[] sids )
			{
				// Sane query is performed by top query but sub queries also requires identities.
				base.ForPrincipals ( sids );
				foreach ( AccessQuery q in m_subQueries )
					q.ForPrincipals ( sids );

				return this;
			}

			internal override AccessQuery OnObject ( DirectoryObject entry )
			{
				// Sane query is performed by top query but sub queries also required to retrieve object's secudity information.
				base.OnObject ( entry );
				// Each sub-query, including nested compound queries, loads the owner, self SID,
				// class type and ACEs from the object.
				foreach ( AccessQuery q in m_subQueries )
					q.OnObject ( entry );

				return this;
			}

			internal AccessQuery[] SubQueries
			{
				get
				{
					return m_subQueries.ToArray ();
				}
			}

			internal Boolean AndDelegate ()
			{
				foreach ( AccessQuery q in m_subQueries )
				{
					// Stops at the first sub-query that is denied; an empty list yields true.
					if ( !q.IsAllowed () )
						return false;
				}
				return true;
			}

			internal Boolean OrDelegate ()
			{
				foreach ( AccessQuery q in m_subQueries )
				{
					// Stops at the first sub-query that is allowed; an empty list yields false.
					if ( q.IsAllowed () )
						return true;
				}
				return false;
			}
		}
#endregion

		private static class NativeMethods
		{
			/// <summary>
			/// Sequential layout is required so the struct matches the native GENERIC_MAPPING
			/// passed by reference.
			/// </summary>
			[StructLayout ( LayoutKind.Sequential )]
			internal struct GENERIC_MAPPING
			{
				// NT's generic read, write, execute, and all access rights.
				internal UInt32 GenericRead;
				internal UInt32 GenericWrite;
				internal UInt32 GenericExecute;
				internal UInt32 GenericAll;
			}

			// Map access right represented as generic rights into right comprised only with standard, object or
			// Active Directory's specific rights.
			[DllImport ( "advapi32", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall )]
			internal static extern void MapGenericMask ( ref UInt32 AccessMask, ref GENERIC_MAPPING GenericMapping );
		}
	}
}
