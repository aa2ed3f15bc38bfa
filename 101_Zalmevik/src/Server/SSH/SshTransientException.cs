/*
 * Marker exception that the SSH retry policy's detection strategy treats as transient.
 */
using System;

namespace Zalmevik.Server.SSH
{
    internal class SshTransientException : Exception
    {
        public SshTransientException()
        {
        }
    }
}
