/*
 * Copies files between a local path or stream and a remote path, with a flag for text mode. The
 * longest overloads add a command filter, password, prompt pattern and timeout, and GetFile
 * returns a bool.
 */
using System;
using System.IO;

namespace Zalmevik.NetIO
{
	public interface INetFileTransfer : IDisposable
	{
		void SendFile(string source, string dest, bool text);

		bool GetFile(string source, string dest, bool text);

		void SendFile(Stream stream, string dest, bool text);

		bool GetFile(string source, Stream stream, bool text);

		void SendFile(Stream stream, string dest, bool text, FilterCommandDelegate filterCommandFunc, string password, string promptPattern, int promptTimeout);

        bool GetFile(string source, Stream stream, bool text, FilterCommandDelegate filterCommandFunc, string password, string promptPattern, int promptTimeout);
    }
}
