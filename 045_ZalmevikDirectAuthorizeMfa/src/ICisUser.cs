/*
 * Describes a user by UPN, UUID and Windows security identifier, with a replaceable HTTP cookie
 * collection.
 */
using System.Net;
using System.Security.Principal;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public interface ICisUser
    {
        string Upn { get; }

        string Uuid { get; }

        SecurityIdentifier Sid { get; }

        CookieCollection Cookies { get; set; }
    }
}
