using System.Collections.Generic;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// Group membership in the directory
    /// </summary>
    public static class Group
    {
        /// <summary>
        /// Members of the group, and of the groups nested in it, that are of the given class
        /// (each object once)
        /// </summary>
        public static IEnumerable<DirectoryObject> GetMembers(DirectoryObject group, ClassType classType)
        {
            var seen = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            var pending = new Queue<DirectoryObject>();
            pending.Enqueue(group);
            while (pending.Count > 0)
            {
                DirectoryObject current = pending.Dequeue();
                foreach (object value in current.Properties[AttributeType.Member])
                {
                    DistinguishedName dn = value as DistinguishedName ?? DistinguishedName.Get(value.ToString());
                    if (!seen.Add(dn.ToString()))
                        continue;
                    DirectoryObject member = current.DirectoryService.GetDirectoryObject(dn);
                    if (member == null)
                        continue;
                    if (member.ClassType == ClassType.Group)
                        pending.Enqueue(member);
                    if (member.ClassType == classType)
                        yield return member;
                }
            }
        }
    }
}
