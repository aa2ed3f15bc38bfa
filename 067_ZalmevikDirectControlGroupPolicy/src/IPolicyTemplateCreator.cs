namespace Zalmevik.DirectControl.GroupPolicy.API
{
    /// <summary>
    /// Helper utility to write policy template.
    /// </summary>
    public interface IPolicyTemplateCreator
    {
        /// <summary>
        /// Add a policy template.
        /// </summary>
        /// <param name="categories">
        /// The policy category. Note that immediate category (i.e.: the last category in "categories") should be defined in ADMX template file, otherwise the template will not take effect.
        /// </param>
        /// <param name="policyTitle">
        /// The policy title.
        /// </param>
        /// <param name="keyName">
        /// The policy registry key name.
        /// </param>
        /// <param name="explainText">
        /// The ExplainText of the policy, used to give the description of the policy.
        /// </param>
        /// <param name="policyValueName">
        /// The policy value name for generating preview text, if the policy has parts.
        /// </param>
        /// <returns>
        /// An object implements IPolicyPartTemplateGenerator, used to add policy part template(s) to current policy.
        /// </returns>
        IPolicyPartTemplateGenerator AddPolicy(string[] categories, string policyTitle, string keyName, string explainText, string policyValueName = null );
    }
}
