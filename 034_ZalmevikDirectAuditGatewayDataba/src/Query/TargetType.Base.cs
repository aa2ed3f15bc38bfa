/*
 * Defines the display properties a session query target can show, the column layout of an
 * allowed-session table, and the attribute that gives each target type its numeric key and
 * keyword. The static Property fields are shared by all targets, and the TargetType constructor in
 * the other partial part maps some of them to table columns. The enumeration properties carry a
 * value array and a label array that line up by index. TargetKeyAttribute is read lazily through
 * TargetType.Key and TargetType.Keyword, which cache both values on first use.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    using System;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    /// <summary>
    /// The TargetType define what columns are selected by the SQL SELEC.. statement.
    /// </summary>
    public partial class TargetType : OutputFactory, ICloneable
    {
        /// <summary>
        /// These are static readonly, so every TargetType instance shares the same Property
        /// objects; the constructor links User, Machine, StartTime and others to their source
        /// columns with AddProperty.
        /// </summary>
        public static readonly Property User = new Property("User", PropertyType.String, 200, true);
        public static readonly Property Machine = new Property("Machine", PropertyType.String, 150, true);
        public static readonly Property MachineAddress = new Property("Machine Address", PropertyType.String, 130, false);
        public static readonly Property AuditStore = new Property("Audit Store", PropertyType.String, 150, true);
        public static readonly Property StartTime = new Property("Start Time", PropertyType.DateTime, 150, true);
        public static readonly Property EndTime = new Property("End Time", PropertyType.DateTime, 150, true);

        /// <summary>
        /// The value array and the label array pair up by index, so State.InProgress goes with "In
        /// Progress"; add or remove a state at the same position in both arrays.
        /// GatewayDatabase.State is spelled out because inside this class the bare name State
        /// resolves to this field.
        /// </summary>
        public static readonly Property State = new Property(
            "State",
            PropertyType.Enumeration,
            80,
            true,
            new int[] { (int)GatewayDatabase.State.Unknown, (int)GatewayDatabase.State.InProgress, 
                        (int)GatewayDatabase.State.Terminated, (int)GatewayDatabase.State.Disconnected, 
                        (int)GatewayDatabase.State.Completed }, 
            new string[] { "Unknown", "In Progress", "Terminated", "Disconnected", "Completed" } );

        public static readonly Property ClientName = new Property("Client Name", PropertyType.String, 100, true);

        /// <summary>
        /// Same index pairing as State: SessionStatus.KeepForever is at index 4 in both arrays and
        /// shows as "Keep Forever". The constructor maps this property to Status.State, so its
        /// values come from the status table, not the session table.
        /// </summary>
        public static readonly Property ReviewStatus = new Property(
            "Review Status",
            PropertyType.Enumeration,
            150,
            true,
            new int[] { (int)SessionStatus.None, (int)SessionStatus.ToBeReviewed, (int)SessionStatus.Reviewed, 
                        (int)SessionStatus.PendingForAction, (int)SessionStatus.KeepForever, (int)SessionStatus.ToBeDeleted }, 
            new string[] { "None", "To be Reviewed", "Reviewed", "Pending for Action", "Keep Forever", "To be Deleted" } );

        public static readonly Property StatusModifyBy = new Property("Status Modified By", PropertyType.String, 120, true);
        public static readonly Property StatusModifyTime = new Property("Status Modified Time", PropertyType.DateTime, 150, true);
        public static readonly Property Comment = new Property("Comment", PropertyType.String, 200, true);

        public static readonly Property DisplayName = new Property("Display Name", PropertyType.String, 120, true);
        public static readonly Property Account = new Property("Account", PropertyType.String, 120, true);
        public static readonly Property ADUser = new Property("AD User", PropertyType.String, 120, false);
        public static readonly Property Zone = new Property("Zone", PropertyType.String, 120, false);
        public static readonly Property MachinePrincipal = new Property("Machine Principal", PropertyType.String, 120, false);
        public static readonly Property ClientAddress = new Property("Client Address", PropertyType.String, 120, false);
        public static readonly Property UnixUser = new Property("Unix User", PropertyType.String, 120, true);
        public static readonly Property TTYName = new Property("TTY", PropertyType.String, 120, true);
        public static readonly Property IsADUser = new Property("Is AD User", PropertyType.Boolean, 120, false);
        public static readonly Property IsHeadRecord = new Property("Is Head Record", PropertyType.Boolean, 120, false);
        public static readonly Property Size = new Property("Size", PropertyType.Integer, 100, false);
        public static readonly Property SessionId = new Property("Session Id", PropertyType.String, 250, false);
        public static readonly Property AgentConnected = new Property("Agent Connected", PropertyType.Boolean, 120, false);
        public static readonly Property VideoAvailable = new Property("Video Available", PropertyType.Boolean, 120, false);

        /// <summary>
        /// Each member is one column of the allowed-session table, and its Column attribute gives
        /// the SqlDbType and, where present, a length, such as 255 for MachineName.
        /// </summary>
        [Table( "AllowedSession", true)]
        protected enum AllowedSession
        {
            [Column(System.Data.SqlDbType.UniqueIdentifier)]
            Zone,
            [Column(System.Data.SqlDbType.NVarChar, 255)]
            MachineName,
            [Column(System.Data.SqlDbType.BigInt)]
            MachineAddress,
            [Column(System.Data.SqlDbType.NVarChar, 255)]
            MachinePrincipal,
            [Column(System.Data.SqlDbType.UniqueIdentifier)]
            SessionId,
            [Column(System.Data.SqlDbType.DateTime)]
            StartTime,
            [Column(System.Data.SqlDbType.NVarChar, 511)]
            UserName,
            [Column(System.Data.SqlDbType.NVarChar, 50)]
            UnixName,
            [Column(System.Data.SqlDbType.NVarChar, 255)]
            DisplayName,
            [Column(System.Data.SqlDbType.Bit)]
            IsAdUser,
            [Column(System.Data.SqlDbType.VarBinary, 85)]
            AdUserSid,
            [Column(System.Data.SqlDbType.NVarChar, 128)]
            Tty,
            [Column(System.Data.SqlDbType.NVarChar, 255)]
            ClientName,
            [Column(System.Data.SqlDbType.BigInt)]
            ClientAddress,
            [Column(System.Data.SqlDbType.Int)]
            State,
            [Column(System.Data.SqlDbType.DateTime, true)]
            EndTime,
            [Column(System.Data.SqlDbType.NVarChar, -1)]
            Comment,
            [Column(System.Data.SqlDbType.Int)]
            AuditStoreId,
            [Column(System.Data.SqlDbType.NVarChar, 64)]
            AuditStoreName,
            [Column(System.Data.SqlDbType.Int)]
            AuditDatabaseId
        }

        /// <summary>
        /// Being const, these values are compiled into every assembly that references them, so
        /// changing one needs those assemblies rebuilt.
        /// </summary>
        public static class DisplayValue
        {
            public const string REVIEW_STATUS_UNAVAILABLE = "<Unavailable>";
            public const string UNKNOWN_SESSION_DATE_TIME_DISPLAY = "<Unknown>";
        }
    }

    /// <summary>
    /// The TargetKeyAttribute defines the key identity for all target types in the query engine. So far, the data struct
    /// in the query result must have its own identity for all target type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class TargetKeyAttribute : Attribute
    {
        /// <summary>
        /// Set only by the constructor and never changed afterwards. Because the usage is
        /// Inherited, a subclass with no attribute of its own reports its base class's values,
        /// since Attribute.GetCustomAttribute searches ancestors by default.
        /// </summary>
        private int m_key;
        private string m_keyword;

        /// <summary>
        /// The target key attribute constructor.
        /// </summary>
        /// <param name="key">
        /// An integer value for this target type.
        /// </param>
        /// <remarks>
        /// <para>The smaller integer value will be the higher priority if other of factor are the same.</para>
        /// </remarks>
        public TargetKeyAttribute(int key, string keyword)
        {
            this.m_key = key;
            // A null keyword makes TargetType.Keyword look up the attribute again on every read,
            // because that property caches only a non-null keyword.
            this.m_keyword = keyword;
        }

        /// <summary>
        /// Get the key of the target.
        /// </summary>
        public int Key
        {
            get { return m_key; }
        }

        /// <summary>
        /// Get the keyword of the target.
        /// </summary>
        public string Keyword
        {
            get { return m_keyword; }
        }
    }
}
