/*
 * Kinds of directory entity, with User as the default value 0.
 */
namespace Zalmevik.Cloud.Core.Interfaces.DirectoryServices
{
    public enum EntityTypes
    {
        User = 0,
        Group = 1
    }
}
