namespace Zalmevik.DirectAudit.Common.Wizards.AddAuditStoreDatabase
{
    /// <summary>
    /// Callback for the Add audit store database wizard.
    /// </summary>
    public delegate void Callback(DatabaseData data);
}
