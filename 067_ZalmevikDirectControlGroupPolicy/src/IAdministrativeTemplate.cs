namespace Zalmevik.DirectControl.GroupPolicy.API
{
    /// <summary>
    /// Implement this interface to make your class able to write policy template.
    /// </summary>
    public interface IAdministrativeTemplate
    {
        /// <summary>
        /// Write policies to template.
        /// </summary>
        /// <param name="writer">
        /// Write content to policy template.
        /// </param>
        void WritePolicyTemplate(IPolicyTemplateCreator writer);
    }
}
