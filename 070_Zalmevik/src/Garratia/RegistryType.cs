/*
 * Selects the 32-bit or 64-bit registry view; Key32 is 0 and Key64 is 1.
 */
namespace Zalmevik.Garratia
{
    public enum RegistryType
    {
        Key32,
        Key64
    }
}
