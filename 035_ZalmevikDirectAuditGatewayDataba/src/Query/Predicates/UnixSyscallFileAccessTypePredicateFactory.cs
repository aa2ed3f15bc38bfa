/*
 * Maps the "accesstype" keyword for Unix audit queries to an enum predicate over FileAccessType,
 * stored in the SyscallFilemon.AccessType column. NULL column values are compared as
 * FileAccessType.None. Clone returns a new factory with the base members copied.
 */
using System;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    [PredicateKeyword("accesstype", typeof(UnixAudit), "", "", "", false)]
    public class UnixSyscallFileAccessTypePredicateFactory : EnumPredicateFactory
    {
        /// <summary>
        /// Get the sql column name
        /// </summary>
        internal override Enum DbColumn
        {
            get
            {
                return SyscallFilemon.AccessType;
            }
        }
        public override Type TargetEnum
        {
            get
            {
                return typeof(FileAccessType);
            }
        }
        /// <summary>
        /// Unlike SessionStatus.None, EnumPredicate.Populate does not reject an equals test for
        /// this None value. As a result, "= None" matches both rows that store None and rows whose
        /// column is NULL.
        /// </summary>
        public override object IfNullValue
        {
            get
            {
                return FileAccessType.None;
            }
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns>clone factory</returns>
        public override object Clone()
        {
            var cloneFactory = new UnixSyscallFileAccessTypePredicateFactory();
            CloneBaseMembersTo(cloneFactory);

            return cloneFactory;
        }
    }
}
