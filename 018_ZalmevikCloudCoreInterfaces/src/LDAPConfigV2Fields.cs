/*
 * Field keys for the V2 LDAP configuration, numbered 0 to 5 without gaps.
 */
namespace Zalmevik.Cloud.Core.Interfaces
{
    public enum LDAPConfigV2Fields
    {
        ServerType = 0,
        UsePagedSearch = 1,
        UniqueIdentifier = 2,
        PropertyToAttributeMap = 3,
        ScriptingPropertyToAttributeMap = 4,
        UseBrokenShadowExpire = 5
    }
}
