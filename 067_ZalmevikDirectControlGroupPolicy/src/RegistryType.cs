/*
 * Registry hive a key belongs to: HKLM or HKCU.
 */
namespace Zalmevik.DirectControl.GroupPolicy.API
{
    public enum RegistryType
    {
        HKLM,
        HKCU
    }
}
