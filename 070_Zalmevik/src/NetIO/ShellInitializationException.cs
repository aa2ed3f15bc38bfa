/*
 * Exception for failures while bringing up a remote shell; its three constructors pass straight
 * through to ZalmevikException.
 */
using System;
using Zalmevik.Garratia;

namespace Zalmevik.NetIO
{
    [Serializable]
    public class ShellInitializationException : ZalmevikException
    {
        public ShellInitializationException()
        {
        }
        public ShellInitializationException(string message) : base(message)
        {
        }
        public ShellInitializationException(string message, Exception inner) : base(message,inner)
        {
        }
    }
}
