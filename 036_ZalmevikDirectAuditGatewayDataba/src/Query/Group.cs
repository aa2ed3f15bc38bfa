using System;
using System.Collections.Generic;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Extends OutPut, defines a group.
    /// </summary>
    public abstract class Group : Output
    {
        /// <summary>
        /// GroupStatisticData Enumeration Information.
        /// </summary>
        private enum GroupStatisticData
        {
            /// <summary>
            /// List of AuditStoreId's
            /// </summary>
            AuditStoreIdList,
        };

        /// <summary>
        /// Creates a new instance of Group class and assigns GroupFactory for this group.
        /// </summary>
        /// <param name="groupFactory">The GroupFactory that created this group.</param>
        /// <param name="queryOutput">The QueryOutput of this group.</param>
        protected internal Group(GroupFactory groupFactory, 
            Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        /// <summary>
        /// The group factory that created this group.
        /// </summary>
        public GroupFactory OutputFactory
        {
            get
            {
                return (GroupFactory)base.OutputFactory;
            }
        }

        /// <summary>
        /// Merge one group with another to accumulate group count.
        /// </summary>
        /// <param name="merge">The group to merge with this group.</param>
        public virtual void Merge(Group merge)
        {
            // Only groups of identical runtime type are combined; any other merge is silently
            // ignored.
            bool merged = (merge.GetType() == this.GetType());

            if (merged)
            {
                // get the property names for enumeration
                // enums are parallel with values from StoredProcedures
                foreach (GroupStatistic enum_name in Enum.GetValues(typeof(GroupStatistic)))
                {
                    // TotalAuditStores is skipped here because it counts distinct stores, not a
                    // sum.
                    if (enum_name != GroupStatistic.TotalAuditStores)
                    {
                        object type = this[enum_name];
                        // A DBNull statistic is neither int nor long and is left unchanged.
                        if (type is int)
                        {
                            this[enum_name] = (int)this[enum_name] + (int)merge[enum_name];
                        }
                        else if (type is long)
                        {
                            this[enum_name] = (long)this[enum_name] + (long)merge[enum_name];
                        }
                    }
                }

                // On the first merge the list is seeded with this group's own store id, so the
                // first distinct foreign store makes the count 2.
                if (this[GroupStatisticData.AuditStoreIdList] == DBNull.Value)
                {
                    List<int> storeIdList = new List<int>();
                    storeIdList.Add((int)this[GatewayDatabase.Tables.Session.AuditStoreId]);
                    this[GroupStatisticData.AuditStoreIdList] = storeIdList;
                }

                List<int> sotreIdList = this[GroupStatisticData.AuditStoreIdList] as List<int>;
                int thisStoreId = (int)merge[GatewayDatabase.Tables.Session.AuditStoreId];
                // A store already in the list adds nothing, so merging the same store twice does
                // not inflate the store count.
                if (!sotreIdList.Contains(thisStoreId))
                {
                    sotreIdList.Add(thisStoreId);
                    int count = (int)merge[GroupStatistic.TotalSessions];
                    // A store with no sessions is recorded in the list but not counted.
                    if (count > 0)
                    {
                        Enum enumc = GroupStatistic.TotalAuditStores;
                        if (this[enumc] == DBNull.Value)
                        {
                            // Example: this group from store 1 merged with one from store 5 with 3
                            // sessions gives 2 stores; a later store 7 gives 3.
                            this[enumc] = 2;
                        }
                        else
                        {
                            this[enumc] = (int)this[enumc] + 1;
                        }
                    }
                }
            }
        }
    }
}
