using System;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// How a database version differs from the version this console expects. Direction and size
    /// are combined as flags (see DatabaseVersion.GetDifferenceType).
    /// </summary>
    [Flags]
    public enum DatabaseVersionDifferenceType
    {
        Empty = 0,
        None = 0x1,
        Older = 0x2,
        Newer = 0x4,
        Breaking = 0x8,
        NonBreaking = 0x10,
        Unknown = 0x20,
        Unsupported = 0x40,
        Generation = 0x80,
        DatabaseVersionMismatchAssembly = 0x100,
        NonBreakingAndOlder = NonBreaking | Older,
    }

    /// <summary>
    /// Kinds of database whose version is checked.
    /// </summary>
    public enum VersionDatabaseType
    {
        DirectAudit,
        AuditServer,
        AuditStoreDatabase,
        Reporting,
        V1DirectAudit,
    }

    /// <summary>
    /// SQL Server securable classes (sys.fn_my_permissions).
    /// </summary>
    public enum SqlSecurableClass
    {
        Server,
        Database,
        Schema,
        User,
        Object,
        Role,
    }

    /// <summary>
    /// SQL Server permissions the pre-flight checks ask for.
    /// </summary>
    public enum SqlPermissionType
    {
        AuthenticateServer,
        ExternalAccessAssembly,
        CreateAnyDatabase,
        CreateTable,
        CreateRole,
        CreateFullTextCatalog,
        AlterAnyLogin,
        AlterAnyUser,
        AlterAnyLinkedServer,
        AlterSettings,
        Alter,
        Control,
        Execute,
        Select,
        Insert,
        Update,
        Delete,
        References,
    }

    /// <summary>
    /// SQL Server fixed server roles.
    /// </summary>
    public enum SqlServerRole
    {
        SysAdmin,
        ServerAdmin,
        SetupAdmin,
        SecurityAdmin,
        ProcessAdmin,
        DBCreator,
        DiskAdmin,
        BulkAdmin,
    }

    /// <summary>
    /// SQL Server fixed database roles.
    /// </summary>
    public enum SqlDatabaseRole
    {
        Owner,
        DBOwner,
        AccessAdmin,
        SecurityAdmin,
        DdlAdmin,
        BackupOperator,
        DataReader,
        DataWriter,
        DenyDataReader,
        DenyDataWriter,
    }
}

namespace Zalmevik.DirectAudit.Common.Logic.Api
{
    /// <summary>
    /// Licence types a licence key decrypts to (NotDefined: the key is not valid).
    /// </summary>
    public enum LicenseType
    {
        NotDefined = 0,
        WindowsServer,
        WindowsWorkstation,
        UnixServer,
        UnixWorkstation,
        InstallEval,
        SpecificEval,
        LimitedInstallEval,
        LimitedSpecificEval,
    }

    /// <summary>
    /// What a trusted-computer entry names.
    /// </summary>
    public enum TrustedComputerType
    {
        Computer,
        Group,
    }
}
