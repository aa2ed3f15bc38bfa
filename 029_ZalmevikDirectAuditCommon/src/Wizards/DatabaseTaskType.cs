namespace Zalmevik.DirectAudit.Common.Wizards
{
    /// <summary>
    /// Show message box from wizard.
    /// </summary>
    public delegate void AddDatabaseShowMessageBox(string message);

    /// <summary>
    /// Database task type, used by add database wizard.
    /// </summary>
    public enum DatabaseTaskType
    {
        /// <summary>
        /// create database
        /// </summary>
        CreateDatabase,

        /// <summary>
        /// Insert schema
        /// </summary>
        InsertSchema,

        /// <summary>
        /// Add database
        /// </summary>
        AddDatabase
    }
}
