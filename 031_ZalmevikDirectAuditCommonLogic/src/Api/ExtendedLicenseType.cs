/*
 * Maps license kinds to fixed integer codes; NotSupported stays 0, the default value.
 */
namespace Zalmevik.DirectAudit.Common.Logic.Api
{
    public enum ExtendedLicenseType
    {
        NotSupported,
        UnixServer = 5398,
        WindowsServer = 5399,
        UnixWorkstation = 5400,
        WindowsWorkstation = 5401
    }
}
