/*
 * Enrollment channels; Web through Enrolled take implicit values 1 to 9 in declaration order.
 */
namespace Zalmevik.Cloud.iOS.Interfaces
{
    public enum EnrollmentType
    {
        Unknown = 0,
        Web,
        App,
        Bulk,
        Agent,
        Dep,
        MacAgent,
        WinAgent,
        OSXBulk,
        Enrolled
    }
}
