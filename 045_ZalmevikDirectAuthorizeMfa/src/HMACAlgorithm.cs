/*
 * Names four hash choices, each pinned to an explicit integer value.
 */
namespace Zalmevik.DirectAuthorize.Mfa
{
    public enum HMACAlgorithm
    {
        Sha1 = 0,
        Sha256 = 1,
        Sha512 = 2,
        Md5 = 3
    }
}
