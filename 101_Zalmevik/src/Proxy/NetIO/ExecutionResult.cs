/*
 * Holds a command's status code and output text, filled in by NetIOBase.
 */
namespace Zalmevik.Proxy.NetIO
{
	public class ExecutionResult
	{
		public int Status;

		public string Output;
	}
}
