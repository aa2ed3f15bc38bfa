/*
 * Tracks the last known set of desktops by Guid and compares each newly reported set against it.
 * Under a lock, UpdateDesktopList copies unseen desktops into the caller's output map and logs
 * removed desktops and changed Audit values. It then adopts the incoming dictionary as the
 * baseline for the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Logic
{
    public class DesktopList
    {
        /// <summary>
        /// Serializes UpdateDesktopList calls so one comparison and replacement cannot interleave
        /// with another; the constructors do not take it.
        /// </summary>
        private readonly object m_lock = new object();

        /// <summary>
        /// All Desktop Info
        /// </summary>
        Dictionary<Guid, DesktopInfo> m_DesktopList = new Dictionary<Guid, DesktopInfo>();

        public DesktopList()
        {
        }

        public DesktopList(Dictionary<Guid, DesktopInfo> dList)
        {
            // Keeps the caller's dictionary object itself as the baseline, so later edits the
            // caller makes to it affect the next comparison.
            this.m_DesktopList = dList;
        }

        /// <summary>
        /// Update Desktops
        /// </summary>
        /// <param name="dList"></param>
        /// <param name="newDesktopList"></param>
        /// <returns></returns>
        public bool UpdateDesktopList(Dictionary<Guid, DesktopInfo> dList, ref Dictionary<Guid, DesktopInfo> newDesktopList)
        {
            lock (this.m_lock)
            {

                // Because the map is passed by ref, a null argument becomes a new empty dictionary
                // that the caller receives back; a non-null map keeps its existing entries.
                if (newDesktopList == null)
                {
                    newDesktopList = new Dictionary<Guid, DesktopInfo>();

                }

                // find out the new desktops
                Log.Verbose("Newly added Desktops  ");

                List<Guid> newDesktops = new List<Guid>();
                // Example: stored {A, B} and incoming {B, C} give new = [C] and deleted = [A], and
                // only B is checked for an Audit change.
                foreach (Guid id in dList.Keys)
                {
                    if (!this.m_DesktopList.ContainsKey(id))
                    {
                        newDesktops.Add(id);
                    }

                }

                foreach (Guid newDesktopId in newDesktops)
                {
                    // The indexer adds or overwrites, so a key already in the caller's map is
                    // replaced by the result of DesktopInfo.Clone.
                    newDesktopList[newDesktopId] = DesktopInfo.Clone(dList[newDesktopId]);
                    Log.Verbose("New desktop {0}, Audit status  {1},Name {2} ", newDesktopId.ToString(), newDesktopList[newDesktopId].Audit, newDesktopList[newDesktopId].Name);

                }
                Log.Verbose("Total number of new desktops {0},  ", newDesktopList.Count);

                //Find Desktop deleted. 
                Log.Verbose("Deleted Desktops");
                List<Guid> deletedDesktops = new List<Guid>();
                foreach (Guid id in this.m_DesktopList.Keys)
                {
                    if (!dList.ContainsKey(id))
                    {
                        deletedDesktops.Add(id);
                    }
                }

                foreach (Guid deletedId in deletedDesktops)
                {
                    Log.Verbose("Deleted Desktop {0},  Name {1} ", deletedId.ToString(), m_DesktopList[deletedId].Name);

                }

                Log.Verbose("Total number of deleted desktops {0},  ", deletedDesktops.Count());

                //Find Audit Status Changed. 
                Log.Verbose("Status changed Desktops");
                foreach (Guid id in this.m_DesktopList.Keys)
                {
                    if (dList.ContainsKey(id))
                    {
                        if (m_DesktopList[id].Audit != dList[id].Audit)
                        {
                            Log.Verbose("Status changed  Desktops {0},  Name {1}, New Audit Status {2} ", id.ToString(), m_DesktopList[id].Name, dList[id].Audit);
                        }
                    }
                }

                // From here the incoming dictionary is the baseline, and deleted ids leave only
                // through this replacement.
                this.m_DesktopList = dList;

            }


            return true;
        }

    }

}
