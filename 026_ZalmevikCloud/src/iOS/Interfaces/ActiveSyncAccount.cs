/*
 * Serializable account record with its allowed and blocked ActiveSync id lists; neither list is
 * initialized, so both start null.
 */
using System;
using System.Collections.Generic;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    [Serializable]
    public class ActiveSyncAccount
    {
        public string Account { get; set; }

        public List<string> AllowedActiveSyncIds { get; set; }

        public List<string> BlockedActiveSyncIds { get; set; }
    }
}
