/*
 * Maps one command string to another string.
 */
namespace Zalmevik.NetIO
{
	public delegate string FilterCommandDelegate(string command);
}
