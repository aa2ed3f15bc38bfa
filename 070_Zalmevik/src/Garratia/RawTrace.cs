/*
 * Trace sink taking an event type, two operation ids, the calling method, and a format string with
 * its arguments.
 */
namespace Zalmevik.Garratia
{
	public delegate void RawTrace(TracingEventType tracingEventType, object globalOperationId, object operationId, System.Reflection.MethodBase method, string format, params object[] args);
}
