using System.Collections.Generic;


namespace Zalmevik.Cloud.Core.Interfaces.DirectoryServices
{
    /// <summary>
    /// IDirectory service group represents a group in a directory service.
    /// </summary>
    public interface IDirectoryServiceGroup : IDirectoryServiceEntity
    {
        /// <summary>
        /// Gets the members of this group. This may include users or other groups.
        /// The enumeration only returns those entities which are members of this group and will
        /// not list users which are members of each group in the case of groups containing groups. For that
        /// information, see EffectiveMembers.
        /// </summary>
        IEnumerable<IDirectoryServiceEntity> Members { get; }

        /// <summary>
        /// Gets the EffectiveMembers of this group. The EffectiveMembers list consists of both the members of this group, but
        /// also users found who are members of groups that are members of this group.
        /// </summary>
        IEnumerable<IDirectoryServiceEntity> EffectiveMembers { get; }

        /// <summary>
        /// Gets all members of this group in a less memory intensive way when compared with GetMembers API.
        /// </summary>
        /// <returns>All direct member uuids of this group.</returns>
        IEnumerable<string> GetMemberUuids();
    }
}
