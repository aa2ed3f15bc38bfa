/*
 * Describes the audit and session database schema as enums. Each enum carries a Table or View
 * attribute naming the object, and each member is one column whose Column attribute gives its SQL
 * type. Class-level attributes list key, unique, index and full-text columns by casting members to
 * int, so every member's numeric value is part of the description. Implicit values follow
 * declaration order, so inserting or moving a member shifts every later number. Columns that pass
 * typeof(OtherEnum) with one of its members tie themselves to a column of another enum here.
 */
using System;
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
    #region Table Defines

    /// <summary>
    /// Agent numbers its members explicitly from 0 to 11. CollectorSid (1) points at
    /// Collector.CollectorSid, so an agent row names its collector by that SID column.
    /// </summary>
    [Table("Agent")]
    [PrimaryConstraint((int)Agent.AgentSid)]
    public enum Agent
    {
        [Column(SqlDbType.VarBinary, 85)]
        AgentSid = 0,

        [Column(SqlDbType.VarBinary, 85, false, false, typeof(Collector), (int)Collector.CollectorSid)]
        CollectorSid = 1,

        [Column(SqlDbType.NVarChar, 255)]
        AuditMachineName = 2,

        [Column(SqlDbType.NVarChar, 30)]
        IPAddress = 3,

        [Column(SqlDbType.Int)]
        UpdateInterval = 4,

        [Column(SqlDbType.DateTime)]
        StartupTime = 5,

        [Column(SqlDbType.DateTime)]
        LastUpdateTime = 6,

        [Column(SqlDbType.TinyInt)]
        State = 7,

        [Column(SqlDbType.NVarChar, 255)]
        StateDescription = 8,

        [Column(SqlDbType.TinyInt)]
        AgentType = 9,

        /// <summary>
        /// SQL Server sets a timestamp (rowversion) column itself and changes it on every update of
        /// the row. The other RowVersion columns here use the same type.
        /// </summary>
        [Column(SqlDbType.Timestamp)]
        RowVersion = 10,

        [Column(SqlDbType.NVarChar, 255, true)]
        AgentVersion = 11,
    }

    /// <summary>
    /// The unique constraint pairs SessionId (1) with Sequence (3), so one session cannot hold two
    /// arguments with the same sequence number, while Id (0) stays the primary key.
    /// </summary>
    [Table("Argument")]
    [PrimaryConstraint((int)Argument.Id)]
    [UniqueConstraint((int)Argument.SessionId, (int)Argument.Sequence)]
    public enum Argument
    {
        // Denote unique sequence id of the argument
        [Column(SqlDbType.BigInt, false, true)]
        Id = 0,

        // Denotes session id, it has one to many relationship to this table
        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), (int)Session.SessionId)]
        SessionId = 1,

        // Denotes the actual arg begin typed into command window
        [Column(SqlDbType.NVarChar, 128, false)]
        Arg = 2,

        // Order of the arg
        [Column(SqlDbType.Int, false)]
        Sequence = 3
    }

    /// <summary>
    /// Id is both the primary key and a reference to BaseAuditTrailEvent.Id, so there is at most
    /// one row here per base event. The unnamed members that follow take the values LocaleID 1,
    /// FormatString 2 and ShortDescription 3.
    /// </summary>
    [Table("AuditEventStrings")]
    [PrimaryConstraint((int)AuditEventStrings.Id)]
    public enum AuditEventStrings
    {
        [Column(SqlDbType.BigInt, false, false, typeof (BaseAuditTrailEvent), (int) BaseAuditTrailEvent.Id)]
        Id = 0,
        [Column(SqlDbType.Int)]
        LocaleID,
        [Column(SqlDbType.NVarChar, 2048)]
        FormatString,
        [Column(SqlDbType.NVarChar, 511, true)]
        ShortDescription
    }  

    /// <summary>
    /// The primary key spans AuditEventID, Parameter and ParameterType (0, 1, 2), and the separate
    /// index covers only the first two. The same parameter number can therefore appear once per
    /// type for a given event.
    /// </summary>
    [Table("AuditParameter")]
    [PrimaryConstraint((int)AuditParameter.AuditEventID, (int)AuditParameter.Parameter, (int)AuditParameter.ParameterType)]
    [Index((int)AuditParameter.AuditEventID, (int)AuditParameter.Parameter)]
    public enum AuditParameter
    {
        [Column(SqlDbType.BigInt, false, false, typeof (BaseAuditTrailEvent), (int) BaseAuditTrailEvent.Id)]
        AuditEventID = 0,
        [Column(SqlDbType.SmallInt)]
        Parameter = 1,
        [Column(SqlDbType.SmallInt)]
        ParameterType = 2,
        [Column(SqlDbType.NVarChar, 1024, true)]
        Description = 3,
        [Column(SqlDbType.NVarChar, 511, true)]
        Name = 4
    }

    /// <summary>
    /// UniqueID (0) is the key other tables point to, and ProductID refers to
    /// AuditTrailProduct.ProductID. The pair ProductID, CategoryID (1, 2) must be unique, so a
    /// product's category numbers do not repeat.
    /// </summary>
    [Table("AuditTrailCategory")]
    [PrimaryConstraint((int)AuditTrailCategory.UniqueID)]
    [UniqueConstraint((int)AuditTrailCategory.ProductID, (int)AuditTrailCategory.CategoryID)]
    public enum AuditTrailCategory
    {
        [Column(SqlDbType.Int, false, true)]
        UniqueID = 0,
        [Column(SqlDbType.SmallInt, false, false, typeof(AuditTrailProduct), (int)AuditTrailProduct.ProductID)]
        ProductID = 1,
        [Column(SqlDbType.SmallInt)]
        CategoryID = 2,
        [Column(SqlDbType.NVarChar, 511)]
        Category = 3
    }

    /// <summary>
    /// Id refers to BaseAuditTrailEvent.Id without being a key here, so many event rows can share
    /// one base event, while the primary key is UniqueId. Counting on from Id = 0, UniqueId takes
    /// the value 8, which is what the PrimaryConstraint attribute receives.
    /// </summary>
    [Table("AuditTrailEvent")]
    [PrimaryConstraint((int)AuditTrailEvent.UniqueId)]
    public enum AuditTrailEvent
    {
        [Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEvent), (int)BaseAuditTrailEvent.Id)]
        Id = 0,
        [Column(SqlDbType.DateTime)]
        EventTime,
        [Column(SqlDbType.NVarChar, 255)]
        Machine,
        [Column(SqlDbType.NVarChar, 255, true)]
        Username,
        [Column(SqlDbType.VarBinary, 85, true)]
        UserSid,
        [Column(SqlDbType.UniqueIdentifier, true)]
        SessionID,
        [Column(SqlDbType.NVarChar, -1, true)]
        Parameters,
        [Column(SqlDbType.Decimal, 20, true)]
        ProcessSessionId,
        [Column(SqlDbType.BigInt, false, true)]
        UniqueId,
    }    

    /// <summary>
    /// The key combines EventInstanceId, ParameterPosition and SequenceNumber (0, 1, 2), so one
    /// parameter of one event can hold several TextValue rows numbered by SequenceNumber. The index
    /// leads with TextValue (3), which suits lookups that start from a value.
    /// </summary>
    [Table("AuditTrailEventParameterValues")]
    [PrimaryConstraint((int)AuditTrailEventParameterValues.EventInstanceId,
                (int)AuditTrailEventParameterValues.ParameterPosition,
                (int)AuditTrailEventParameterValues.SequenceNumber)]
    [Index((int)AuditTrailEventParameterValues.TextValue, (int)AuditTrailEventParameterValues.EventInstanceId, (int)AuditTrailEventParameterValues.ParameterPosition)]
    public enum AuditTrailEventParameterValues
    {
        /// <summary>
        /// Refers to AuditTrailEvent.UniqueId (8), not AuditTrailEvent.Id, so values belong to a
        /// single event row rather than to a base event definition.
        /// </summary>
        [Column(SqlDbType.BigInt, false, false, typeof(AuditTrailEvent), (int)AuditTrailEvent.UniqueId)]
        EventInstanceId = 0,
        /// <summary>
        /// ParameterPosition and SequenceNumber are TinyInt, which SQL Server limits to 0 through
        /// 255.
        /// </summary>
        [Column(SqlDbType.TinyInt, false)]
        ParameterPosition,
        [Column(SqlDbType.TinyInt, false)]
        SequenceNumber,
        [Column(SqlDbType.NVarChar, 1024, false)]
        TextValue
    }  

    /// <summary>
    /// ProductID (0) is the key that AuditTrailCategory.ProductID points at. Name, Vendor and
    /// Version take the values 1, 2 and 3.
    /// </summary>
    [Table("AuditTrailProduct")]
    [PrimaryConstraint((int)AuditTrailProduct.ProductID)]
    public enum AuditTrailProduct
    {
        [Column(SqlDbType.SmallInt, false, true)]
        ProductID = 0,
        [Column(SqlDbType.NVarChar, 511)]
        Name,
        [Column(SqlDbType.NVarChar, 511, true)]
        Vendor,
        [Column(SqlDbType.NVarChar, 511, true)]
        Version
    }   

    /// <summary>
    /// Every member counts up implicitly, from Id = 0 to AuditEventType = 9.
    /// </summary>
    [Table("BaseAuditEventGroup")]
    [PrimaryConstraint((int)BaseAuditEventGroup.Id)]
    public enum BaseAuditEventGroup
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id = 0,
        [Column(SqlDbType.NVarChar, 256, false)]
        EventGroup,
        [Column(SqlDbType.NVarChar, -1, false)]
        EventGroupDescription,
        [Column(SqlDbType.NVarChar, 511, false, false)]
        Category,
        [Column(SqlDbType.Int, false)]
        EventID,
        [Column(SqlDbType.SmallInt, true)]
        Level,
        [Column(SqlDbType.Bit, false)]
        HasRole,
        [Column(SqlDbType.Int)]
        LocaleID,
        [Column(SqlDbType.Bit, false)]
        Visible,
        [Column(SqlDbType.SmallInt, false)]
        AuditEventType
    }

    /// <summary>
    /// Id (0) is the column that AuditEventStrings, AuditParameter and AuditTrailEvent refer to.
    /// CategoryID (1) points at AuditTrailCategory.UniqueID rather than its CategoryID, and the
    /// pair (CategoryID, EventID) = (1, 2) must be unique, so an event number appears once per
    /// category row.
    /// </summary>
    [Table("BaseAuditTrailEvent")]
    [PrimaryConstraint((int)BaseAuditTrailEvent.Id)]
    [UniqueConstraint((int)BaseAuditTrailEvent.CategoryID, (int)BaseAuditTrailEvent.EventID)]
    public enum BaseAuditTrailEvent
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id = 0,
        [Column(SqlDbType.Int, false, false, typeof(AuditTrailCategory), (int) AuditTrailCategory.UniqueID)]
        CategoryID,
        [Column(SqlDbType.Int)]
        EventID,
        [Column(SqlDbType.SmallInt)]
        Level,
        [Column(SqlDbType.SmallInt)]
        ParameterCount,
        [Column(SqlDbType.NVarChar, 1024, false)]
        EventName
    } 

    /// <summary>
    /// CollectorSid (0) is the key that Agent.CollectorSid refers to. The implicit values run up to
    /// AuditStoreDBVersion = 11, with RowVersion at 9.
    /// </summary>
    [Table("Collector")]
    [PrimaryConstraint((int)Collector.CollectorSid)]
    public enum Collector
    {
        [Column(SqlDbType.VarBinary, 85)]
        CollectorSid = 0,
        [Column(SqlDbType.NVarChar, 255)]
        CollectorName,
        [Column(SqlDbType.NVarChar, 30)]
        IPAddress,
        [Column(SqlDbType.Int)]
        PortNumber,
        [Column(SqlDbType.Int)]
        UpdateInterval,
        [Column(SqlDbType.DateTime)]
        StartupTime,
        [Column(SqlDbType.DateTime)]
        LastUpdateTime,
        [Column(SqlDbType.TinyInt)]
        State,
        [Column(SqlDbType.NVarChar, 255)]
        StateDescription,
        [Column(SqlDbType.Timestamp)]
        RowVersion,
        [Column(SqlDbType.NVarChar, 255, true)]
        CollectorVersion,
        [Column(SqlDbType.NVarChar, 255, true)]
        AuditStoreDBVersion
    }

    /// <summary>
    /// Id (0) is the key and Command (2) is marked for full-text. The pair (SessionId, Sequence) =
    /// (1, 3) must be unique, and the index is on Time (4). TimeStamp (5) is a plain BigInt column,
    /// not a rowversion.
    /// </summary>
    [Table("Command")]
    [PrimaryConstraint((int)Command.Id)]
    [FullTextColumn((int)Command.Command)]
    [UniqueConstraint((int)Command.SessionId,(int)Command.Sequence)]
    [Index((int)Command.Time)]
    public enum Command
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id = 0,
        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), (int)Session.SessionId)]
        SessionId = 1,
        [Column(SqlDbType.NVarChar, 2048, false)]
        Command = 2,
        [Column(SqlDbType.Int, false)]
        Sequence = 3,
        [Column(SqlDbType.DateTime, false)]
        Time = 4,
        [Column(SqlDbType.BigInt, false)]
        TimeStamp = 5,
        [Column(SqlDbType.Bit, true)]
        IsSkipped = 6
    }
    
    /// <summary>
    /// The members have no explicit values, so DesktopId is 0, DesktopGuid 1, DesktopName 2 and
    /// RoleUsed 3. DesktopGuid is kept unique alongside the DesktopId key.
    /// </summary>
    [Table("DesktopInfo")]
    [PrimaryConstraint((int)DeskTopInfo.DesktopId)]
    [UniqueConstraint((int)DeskTopInfo.DesktopGuid)]
    public enum DeskTopInfo
    {
        [Column(SqlDbType.BigInt, false, true)]
        DesktopId,
        [Column(SqlDbType.UniqueIdentifier, false, false)]
        DesktopGuid,
        [Column(SqlDbType.NVarChar, 255, false)]
        DesktopName,
        [Column(SqlDbType.NVarChar, 255, true)]
        RoleUsed
    }

    /// <summary>
    /// After SessionId = 1 the members count on implicitly: Sequence 2, CapturedTime 3, TimeStamp
    /// 4, Type 5, the four size columns 6 to 9, TerminalData 10, Tag 11, LineNumber 12,
    /// IsEnterCommand 13 and IsSkipped 14. The full-text column is therefore 11, and the index
    /// lists 1, 2, 4, 12 and 13.
    /// </summary>
    [Table("RawData")]
    [PrimaryConstraint((int)RawData.Id)]
    [FullTextColumn((int)RawData.Tag)]
    [UniqueConstraint((int)RawData.SessionId, (int)RawData.Sequence)]
    [Index((int)RawData.SessionId,(int)RawData.Sequence,(int)RawData.TimeStamp,(int)RawData.LineNumber,(int)RawData.IsEnterCommand)]
    public enum RawData
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id = 0,
        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), (int)Session.SessionId)]
        SessionId = 1,
        [Column(SqlDbType.Int)]
        Sequence,
        [Column(SqlDbType.DateTime)]
        CapturedTime,
        [Column(SqlDbType.BigInt)]
        TimeStamp,
        [Column(SqlDbType.TinyInt)]
        Type,
        [Column(SqlDbType.Int, true)]
        ScreenWidth,
        [Column(SqlDbType.Int, true)]
        ScreenHeight,
        [Column(SqlDbType.Int, true)]
        PixelWidth,
        [Column(SqlDbType.Int, true)]
        PixelHeight,
        [Column(SqlDbType.VarBinary, -1, true)]
        TerminalData,
        [Column(SqlDbType.NVarChar, -1, true)]
        Tag,
        [Column(SqlDbType.Int, true)]
        LineNumber,
        [Column(SqlDbType.Bit)]
        IsEnterCommand,
        [Column(SqlDbType.Bit, true)]
        IsSkipped
    }

    /// <summary>
    /// Session has two identifiers. The BigInt Id (0) is the primary key, while the
    /// UniqueIdentifier SessionId (5) is unique and is the column that Argument, Command, RawData,
    /// SessionDetail, Snapshot and Status refer to. The Index attribute passes two arrays: {4, 19}
    /// for MachinePrincipal and State, and {5} for SessionId.
    /// </summary>
    [Table("Session")]
    [PrimaryConstraint((int)Session.Id)]
    [UniqueConstraint((int)Session.SessionId)]
    [Index(new int[] { (int)Session.MachinePrincipal, (int)Session.State }, new int[] { (int)Session.SessionId })]
    public enum Session
    {
        // The values are explicit from 0 to 23, so the numbers the attributes above receive do not
        // depend on member order.
        [Column(SqlDbType.BigInt, false, true)]
        Id = 0,
        [Column(SqlDbType.UniqueIdentifier)]
        Zone = 1,
        [Column(SqlDbType.NVarChar, 255)]
        MachineName = 2,
        [Column(SqlDbType.BigInt)]
        MachineAddress = 3,
        [Column(SqlDbType.NVarChar, 255)]
        MachinePrincipal = 4,
        [Column(SqlDbType.UniqueIdentifier)]
        SessionId = 5,
        [Column(SqlDbType.Bit)]
        IsHeadRecord = 6,
        [Column(SqlDbType.VarBinary, 85)]
        AgentSid = 7,
        [Column(SqlDbType.NVarChar, 64, true)]
        TimeZone = 8,
        [Column(SqlDbType.DateTime)]
        StartTime = 9,
        [Column(SqlDbType.BigInt)]
        TimeStampOffset = 10,
        [Column(SqlDbType.NVarChar, 511)]
        UserName = 11,
        [Column(SqlDbType.NVarChar, 50)]
        UnixName = 12,
        [Column(SqlDbType.NVarChar, 255)]
        DisplayName = 13,
        [Column(SqlDbType.Bit)]
        IsAdUser = 14,
        [Column(SqlDbType.VarBinary, 85)]
        AdUserSid = 15,
        [Column(SqlDbType.NVarChar, 128)]
        Tty = 16,
        [Column(SqlDbType.NVarChar, 255)]
        ClientName = 17,
        [Column(SqlDbType.BigInt)]
        ClientAddress = 18,
        [Column(SqlDbType.SmallInt)]
        State = 19,
        [Column(SqlDbType.DateTime, true)]
        EndTime = 20,
        [Column(SqlDbType.TinyInt, false)]
        SessionType = 21,
        [Column(SqlDbType.Bit, true)]
        DiscardMode = 22,
        [Column(SqlDbType.Timestamp)]
        RowVersion = 23
    }

    [Table("SessionDetail")]
    [PrimaryConstraint((int)SessionDetail.Id)]
    [UniqueConstraint((int)SessionDetail.SessionId)]
    [FullTextColumn((int)SessionDetail.Comment)]
    public enum SessionDetail
    {   
        // Identifier of the session detail
        [Column(SqlDbType.BigInt, false, true)]
        Id = 0,
        
        /// <summary>
        /// SessionId (1) is unique in this table, so each session has at most one detail row
        /// holding its comment.
        /// </summary>
        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), (int)Session.SessionId)]
        SessionId = 1,
        
        // User comment
        [Column(SqlDbType.NVarChar, -1)]
        Comment = 2,
        
        // version column
        [Column(SqlDbType.Timestamp)]
        RowVersion = 3
    }

    /// <summary>
    /// Snapshot repeats RawData's first columns, Id, SessionId, Sequence, CapturedTime and
    /// TimeStamp, with the same values 0 to 4, then places TerminalData at 5 rather than 10. The
    /// pair (SessionId, Sequence) = (1, 2) must be unique.
    /// </summary>
    [Table("Snapshot")]
    [PrimaryConstraint((int)Snapshot.Id)]
    [UniqueConstraint((int)Snapshot.SessionId,(int)Snapshot.Sequence)]
    public enum Snapshot
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id = 0,
        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), (int)Session.SessionId)]
        SessionId = 1,
        [Column(SqlDbType.Int)]
        Sequence,
        [Column(SqlDbType.DateTime)]
        CapturedTime,
        [Column(SqlDbType.BigInt)]
        TimeStamp,
        [Column(SqlDbType.VarBinary, -1, true)]
        TerminalData
    }

    /// <summary>
    /// The key is (SessionId, Time) = (0, 3) with no separate Id. A session can have many status
    /// rows over time, but two rows with the same Time would share one key.
    /// </summary>
    [Table("Status")]
    [PrimaryConstraint((int)Status.SessionId, (int)Status.Time)]
    public enum Status
    {
        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), (int)Session.SessionId)]
        SessionId = 0,
        [Column(SqlDbType.NVarChar, 255)]
        Auditor = 1,
        [Column(SqlDbType.TinyInt)]
        State = 2,
        [Column(SqlDbType.DateTime)]
        Time = 3,
        [Column(SqlDbType.NVarChar, -1, true)]
        Comment = 4,
        [Column(SqlDbType.Timestamp)]
        RowVersion = 5
    }

    #endregion

    #region View Defines

    /// <summary>
    /// The view uses the table name Command but numbers its own columns, with Session_Id at 0 and
    /// Id at 4. Its values therefore do not line up with the Command table enum, where Id is 0 and
    /// SessionId is 1.
    /// </summary>
    [View("Command")]
    public enum UCommand
    {
        // The id of the session the command belongs to.
        [Column(SqlDbType.UniqueIdentifier)]
        Session_Id = 0,

        // A whole command that is typed in a terminal
        [Column(SqlDbType.NVarChar, 128)]
        Command = 1,

        // The sequence number of the command.
        [Column(SqlDbType.Int)]
        Sequence = 2,

        // show the time stamp of the beginning of the command
        [Column(SqlDbType.DateTime)]
        Time = 3,

        [Column(SqlDbType.Int)]
        Id = 4
    }
    #endregion
}
