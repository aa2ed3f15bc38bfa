/*
 * Four manager attribute names, with Alias first, nested in an otherwise empty class.
 */
namespace Zalmevik.Cloud.Core.Interfaces
{
    public class ZalmevikUserFields
    {
        public enum ManagerAttributes { Alias, Name, EmailAddress, Uuid };
    }
}
