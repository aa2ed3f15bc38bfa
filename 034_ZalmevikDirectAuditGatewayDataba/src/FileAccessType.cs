/*
 * Bit-flag values for file access kinds; All is -1, setting every bit.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase {
    public enum FileAccessType {
        All = -1,
        None = 0x00,
        Read = 0x01,
        Write = 0x02,
        Execute = 0x04,
        ChangeAttribute = 0x08
    }
}
