/*
 * Logging levels are cumulative masks: each level adds one bit to the level below it. For example,
 * Warning 0x7 holds Critical 0x1 and Error's extra bit 0x2, so a Critical bit test passes for
 * every level except Off.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Authentication;
using System.Security.Authentication.ExtendedProtection;
using System.Security.Principal;

namespace Zalmevik.Garratia
{
    [Flags]
    public enum LoggingLevel
    {
        Off = 0,
        Critical = 0x1,
        Error = 0x3,
        Warning = 0x7,
        Information = 0x0F,
        Verbose = 0x1F,
        Trace = 0x3F,
        All = Trace,
        // Older names of the same levels, still used by callers.
        DefaultError = Error,
        Warn = Warning,
        Event = Information,
        Info = Information,
        Debug = Verbose,
        Raw = Trace,
        Informational = Information,
        ALL = All
    }

    public enum DBQ_FIFO_MODE
    {
        live,
        orphan,
        First = live,
        ReadOnly = orphan
    }
}
