/*
 * Holds a process-wide static switch that each GpeInformation reads when it is constructed.
 */
namespace Zalmevik.DirectControl.GroupPolicy.API
{
    public class GpIsolation
    {
        public static bool Enabled;
    }
}
