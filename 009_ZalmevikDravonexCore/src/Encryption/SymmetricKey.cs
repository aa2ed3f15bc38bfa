/*
 * Key material for one key: the id written into headers, the AES key and IV, and Salt, which
 * serves as the HMAC-SHA256 key for version 5.
 */
namespace Zalmevik.Dravonex.Core.Encryption
{
    public class SymmetricKey
    {
        public string KeyId { get; set; }
        public byte[] Key { get; set; }
        public byte[] IV { get; set; }
        public byte[] Salt { get; set; }
    }
}
