/*
 * Where OU management happens: unknown, in the cloud, or in AD.
 */
namespace Zalmevik.Cloud.Core.Interfaces
{
    public enum OuManagementMode
    {
        Unknown = 0,

        CloudOuManagement = 1,

        AdOuManagement = 2
    }
}
