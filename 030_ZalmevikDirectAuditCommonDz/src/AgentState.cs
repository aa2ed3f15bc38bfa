/*
 * Byte-valued agent states. WdadClient casts a stored setting to this enum and compares the
 * numeric order, so renumbering or reordering the values changes its checks.
 */
namespace Zalmevik.DirectAudit.Common.Dz
{
    enum AgentState : byte
    {
        Unknown = 0x00,
        Stopped = 0x01,
        Initializing = 0x02,
        DeterminingInstallation = 0x03,
        InstallationNotConfigured = 0x04,
        DeterminingAuditStore = 0x05,
        AgentNotInAuditStoreScope = 0x06,
        CollectorNotConnected = 0x07,
        SpoolPartitionFull = 0x08,
        Running = 0x09,
        Initialized = 0x0a,
        AwaitingCertificate = 0x0b
    }
}
