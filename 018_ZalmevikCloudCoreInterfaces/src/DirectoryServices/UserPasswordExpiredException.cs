/*
 * Exception for an expired password that holds no data beyond what its base type provides.
 */
namespace Zalmevik.Cloud.Core.Interfaces.DirectoryServices
{
    public class UserPasswordExpiredException : DirectoryServiceException
    {
        public UserPasswordExpiredException() { }
    }
}
