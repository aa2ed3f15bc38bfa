/*
 * Groups syscall-command report rows by user name, sorted ascending by that name. The factory
 * binds one string property, "User", to the SyscallCommand.UserName column. Parse builds a
 * CommandDetailReportUserGroup for a query row by reflection, guided by the GroupOutput attribute
 * on the factory. The group's key is the row's UserName value. It is the last grouping level, so
 * nothing is nested below it.
 */
using System;
using System.Reflection;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.DataProcessor.ABBridge;
using Zalmevik.DirectAudit.GatewayDatabase.DataProcessor.Dynamics;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
    // CommandDetailReportUserGroup is a group by user (syscall_command).

    [GroupOutput(typeof(CommandDetailReportUserGroup))]
    public class CommandDetailReportUserGroupFactory : GroupFactory
    {
        /// <summary>
        /// Descriptor for the "User" value shown for each group; the constructor links it to its
        /// database column.
        /// </summary>
        public static readonly Property UserName = new Property("User", PropertyType.String, 300, true, false);

        public CommandDetailReportUserGroupFactory()
        {
            // Binds the User property to SyscallCommand.UserName, so the property is filled from
            // that column of each row.
            this.AddProperty(CommandDetailReportUserGroupFactory.UserName, SyscallCommand.UserName);
        }

        public override string Name
        {
            // this is the display name of report group in UI
            get
            {
                return "User";
            }
        }

        protected internal override Enum[] DbColumns
        {
            get
            {
                // The only column this grouping reads; InternalKey reads the same column from the
                // row.
                return new Enum[] { SyscallCommand.UserName }; // this is the database column.
            }
        }

        protected internal override Enum SortColumn
        {
            get
            {
                return SyscallCommand.UserName; // this is the fields of database row for the sorting.
            }
        }

        /// <summary>
        /// Groups are listed from A to Z by user name.
        /// </summary>
        protected internal override bool IsAscending
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Adds nothing to the base lookup and returns its value unchanged.
        /// </summary>
        public override object GetPropertyValue(Output output, Property property)
        {
            object obj = base.GetPropertyValue(output, property);

            return obj;
        }

        /// <summary>
        /// Returns null when the attribute is missing, when no matching constructor exists, or when
        /// the built object is not a CommandDetailReportUserGroup.
        /// </summary>
        public override Output Parse(StoredProcedures.QueryRun.Output queryOutput)
        {
            Group group = null;
            Type type = GetType();
            // Looks up the attribute on the runtime type, so a subclass is read through its own
            // attribute.
            GroupOutputAttribute attr = Attribute.GetCustomAttribute(type, typeof(GroupOutputAttribute)) as GroupOutputAttribute;

            if (attr != null)
            {
                // Non-public constructors are included because the group constructor is protected
                // internal; the signature must be exactly (factory type, QueryRun.Output).
                ConstructorInfo ctor = attr.Type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                                                                null, new Type[] { type, typeof(StoredProcedures.QueryRun.Output) }, null);

                if (ctor != null)
                {
                    // The "as" cast yields null if the attribute names an unrelated type.
                    group = ctor.Invoke(new object[] { this, queryOutput }) as CommandDetailReportUserGroup;
                }
            }

            return group;
        }

        public override object Clone()
        {
            // A fresh instance re-runs the constructor, so the UserName property binding is
            // rebuilt before the base members are copied across.
            CommandDetailReportUserGroupFactory other = new CommandDetailReportUserGroupFactory();
            CloneBaseMembersTo(other);
            return other;
        }
    }

    // CommandDetailReportUserGroup is group by this.

    public class CommandDetailReportUserGroup : Group
    {
        protected internal CommandDetailReportUserGroup(CommandDetailReportUserGroupFactory groupFactory, StoredProcedures.QueryRun.Output queryOutput)
            : base(groupFactory, queryOutput)
        {
        }

        /// <summary>
        /// Throws when the row's UserName is DBNull; otherwise casts the value to string. For
        /// example, a row whose UserName is "root" gets the key "root".
        /// </summary>
        protected override string InternalKey
        {
            get
            {
                object obj = this[SyscallCommand.UserName];
                if (obj is DBNull)
                {
                    throw new ApplicationException("Missing SyscallCommand.UserName in QueryRun.Output");
                }

                return (string)obj;
            }
        }

        /// <summary>
        /// Null ends the drill-down, because user is the innermost level here.
        /// </summary>
        public override Output GetNextLevel()
        {
            return null;
        }
    }


}
