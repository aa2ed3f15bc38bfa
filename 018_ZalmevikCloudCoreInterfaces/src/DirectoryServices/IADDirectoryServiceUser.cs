using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.Interfaces.DirectoryServices
{
    /// <summary>
    /// Extension members for the AD Directory Service User.
    /// </summary>
    public interface IADDirectoryServiceUser
        : IDirectoryServiceUser
    {
        /// <summary>
        /// Commits any changes made to this user.
        /// </summary>
        /// <param name="username">Username to commit as.</param>
        /// <param name="password">Password to commit with.</param>
        void Commit(string username, string password);

        /// <summary>
        /// Determines editable properties for the given user.
        /// </summary>
        /// <param name="propertiesToCheck">List of properties, these properties should match
        /// the DirectoryServiceLDAPUser properties.</param>
        /// <param name="username">Username to commit with.</param>
        /// <param name="password">Password to commit with.</param>
        /// <returns>Returns properties whether they are editable or not.</returns>
        Dictionary<string, bool> CanEditProperties(IEnumerable<string> propertiesToCheck, string username, string password);

        /// <summary>
        /// Names of the attributes that can be modified.
        /// </summary>
        List<string> ModifiableAttributeStrings { get; }

        /// <summary>
        /// Names of the attributes that cannot be modified.
        /// </summary>
        List<string> NonModifiableAttributeStrings { get; }
    }
}
