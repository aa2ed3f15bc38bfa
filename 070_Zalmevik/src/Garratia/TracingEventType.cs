/*
 * Single trace bits from 1 to 32; each one is also a bit of the matching LoggingLevel mask, for
 * example Warning 4 inside 0x7.
 */
namespace Zalmevik.Garratia
{
	public enum TracingEventType
	{
		Critical = 1,
		Error = 2,
		Warning = 4,
		Information = 8,
		Verbose = 16,
		Trace = 32
	}
}
