/*
 * Log severities numbered from zero in declaration order, so VerboseDebug is 4.
 */
namespace FreeRDP
{
    public enum LogLevel : int
    {
        Debug,
        Info,
        Warning,
        Error,
        VerboseDebug
    }
}
