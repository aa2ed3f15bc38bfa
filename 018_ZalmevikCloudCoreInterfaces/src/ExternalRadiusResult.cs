/*
 * Outcomes of external RADIUS authentication. The default value 0 is Unknown, so an unset result
 * never reads as successful.
 */
namespace Zalmevik.Cloud.Core.Interfaces
{
    public enum ExternalRadiusResult
    {
        Unknown = 0,

        AuthenticationSuccessful = 1,

        AuthenticationFailed = 2,

        AuthenticationIncomplete = 3,

        ServerUnreachable = 4
    }
}
