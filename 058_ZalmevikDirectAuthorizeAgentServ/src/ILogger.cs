/*
 * Verbose-only logging contract, taking either format arguments or an exception.
 */
using System;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    interface ILogger
    {
        void Verbose(string message, params object[] args);

        void Verbose(string message, Exception ex);
    }
}
