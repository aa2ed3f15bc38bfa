/*
 * Mirrors a COM enumeration of certificate alternative-name kinds; the TypeIdentifier attribute
 * lets this embedded interop type count as equivalent to the library's own type.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace CERTENROLLLib
{
  [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.AlternativeNameType")]
  public enum AlternativeNameType
  {
    XCN_CERT_ALT_NAME_UNKNOWN,
    XCN_CERT_ALT_NAME_OTHER_NAME,
    XCN_CERT_ALT_NAME_RFC822_NAME,
    XCN_CERT_ALT_NAME_DNS_NAME,
    /// <summary>
    /// Explicit values skip 4 and 6, and the values that follow count up from each one, so URL is 7
    /// and USER_PRINCIPLE_NAME is 11.
    /// </summary>
    XCN_CERT_ALT_NAME_DIRECTORY_NAME = 5,
    XCN_CERT_ALT_NAME_URL = 7,
    XCN_CERT_ALT_NAME_IP_ADDRESS,
    XCN_CERT_ALT_NAME_REGISTERED_ID,
    XCN_CERT_ALT_NAME_GUID,
    XCN_CERT_ALT_NAME_USER_PRINCIPLE_NAME,
  }
}
