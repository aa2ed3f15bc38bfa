/*
 * Read-only description of one access rule: the rights, the attribute and classes it targets, its
 * scope, whether it allows or denies, and the trustee SID.
 */
using System;
using System.Security.Principal;

namespace Zalmevik.Garratia.DirectoryServices
{
	public interface IAccessRule
	{
		Access Access { get; }

		AttributeType Attribute { get; }

		ClassType ChildClass { get; }

		ClassType ApplyToClass { get; }

		AccessScope Scope { get; }

		AccessType AccessType { get; }

		SecurityIdentifier Trustee { get; }
	}
}
