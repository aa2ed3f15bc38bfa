namespace Zalmevik.DirectAudit.Common.Wizards.AddManagementDatabase
{
    /// <summary>
    /// Callback for the Add management database wizard.
    /// </summary>
    public delegate void Callback(DatabaseData data);
}
