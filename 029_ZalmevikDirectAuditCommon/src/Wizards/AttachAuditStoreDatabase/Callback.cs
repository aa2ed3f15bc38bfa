namespace Zalmevik.DirectAudit.Common.Wizards.AttachAuditStoreDatabase
{
    /// <summary>
    /// Callback for attach audit store database wizard.
    /// </summary>
    public delegate void Callback(AddAuditStoreDatabase.DatabaseData data);
}
