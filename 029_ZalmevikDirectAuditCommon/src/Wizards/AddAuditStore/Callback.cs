namespace Zalmevik.DirectAudit.Common.Wizards.AddAuditStore
{
    /// <summary>
    /// Callback for the Add Audit Store wizard.
    /// </summary>
    public delegate void Callback(AddedAuditStoreData data);
}
