/*
 * Serializable pair of flags: whether pinging is enabled, and an online status.
 */
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [Serializable]
    public sealed class PingResult
    {
        public bool IsPingEnabled
        {
            get;
            set;
        }

        public bool IsOnline
        {
            get;
            set;
        }
    }
}
