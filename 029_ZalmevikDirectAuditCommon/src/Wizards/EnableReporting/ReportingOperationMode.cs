/*
 * Two reporting modes, configure and disable, with the values 0 and 1.
 */
namespace Zalmevik.DirectAudit.Common.Wizards.EnableReporting
{
    public enum ReportingOperationMode
    {
        ConfigureReporting = 0,
        DisableReporting = 1,
    }
}
