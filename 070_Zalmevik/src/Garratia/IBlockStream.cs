/*
 * Stream that moves data in whole byte-array blocks and can read them synchronously or with a
 * Begin/End pair; it also reports the remote principal and address.
 */
using System;

namespace Zalmevik.Garratia
{
	public interface IBlockStream : IDisposable
	{
		byte[] ReadDataBlock();

		IAsyncResult BeginReadBlock(AsyncCallback callback, object state);

		byte[] EndReadBlock(IAsyncResult asyncResult);

		void WriteDataBlock(byte[] block);

		string RemotePrincipal { get; }

		string RemoteAddress { get; }
	}
}
