/*
 * Whether an account exists and, if it does, whether it has a password.
 */
namespace Zalmevik.Cloud.Core.Interfaces
{
    public enum AccountStatus
    {
        Unknown = 0,
        ExistWithPassword = 1,
        ExistWithoutPassword = 2,
        NotExist = 3
    }
}
