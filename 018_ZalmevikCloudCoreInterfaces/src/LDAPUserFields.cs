/*
 * Four manager attribute names, nested in an otherwise empty class.
 */
namespace Zalmevik.Cloud.Core.Interfaces
{
    public class LDAPUserFields
    {
        public enum ManagerAttributes { DisplayName, Name, EmailAddress, Uuid };
    }
}
