/*
 * Whether a rule grants or refuses access; Allow is 0 and Deny is 1.
 */
namespace Zalmevik.Garratia.DirectoryServices
{
    public enum AccessType
    {
        Allow,
        Deny
    }
}
