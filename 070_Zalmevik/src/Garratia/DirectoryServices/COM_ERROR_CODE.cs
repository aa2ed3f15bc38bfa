namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// Most of these are HRESULTs, where a 0x8007 prefix wraps a Win32 code. For example,
    /// 0x8007052E carries 0x52E, which is 1326, the raw value of ERROR_LOGON_FAILURE. The four
    /// small members are raw Win32 codes, so match each error against the form it arrives in.
    /// </summary>
    public enum COM_ERROR_CODE
    {
        LDAP_NO_SUCH_OBJECT = unchecked((int)0x80072030),
        LDAP_SERVER_DOWN = unchecked((int)0x8007203A),
        LDAP_LOCAL_ERROR = unchecked((int)0x8007203B),
        LDAP_INVALID_CREDENTIALS = unchecked((int)0x8007052E),
        LDAP_SERVER_UNAVAILABLE = unchecked((int)0x8007200F),
        LDAP_NETWORK_DEVICE_UNAVAILABLE = unchecked((int)0x80070037),
        LDAP_CONNECT_ERROR = unchecked((int)0x800704C9),
        LDAP_BUSY = unchecked((int)0x8007200E),
        LDAP_ALREADY_EXISTS = unchecked((int)0x80071392),
        LDAP_NOT_BOUND = unchecked((int)0x80005009),
        WSAECONNRESET = unchecked((int)0x80072746),
        ERROR_LOGON_FAILURE = 1326,
        ERROR_ACCOUNT_DISABLED = 1331,
        ERROR_LOGON_TYPE_NOT_GRANTED = 1385,
        ERROR_WRONG_TARGET_NAME = 1396,
        NAME_VIOLATION = unchecked((int)0x80072037),
        LDAP_CONSTRAINT_VIOLATION = unchecked((int)0x8007202F),
        LDAP_OPERATIONS_ERROR = unchecked((int)0x80072020),
        DOMAIN_NOT_EXIST = unchecked((int)0x8007054B)
    }
}
