/*
 * The contract a policy implements: identity and display metadata, reading its state and setting
 * text from the abstract RegistryKey wrapper, and supplying its property pages.
 */
namespace Zalmevik.DirectControl.GroupPolicy.API
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Resources;

    public interface IPolicy
    {
        string Id { get; }
        string Title { get; }
        string PropertiesTitle { get; }
        string[] Category { get; }
        string KeyName { get; }
        int SortIndex { get; } 
        string LargeIcon { get; }
        string SmallIcon { get; }
        string HelpPage { get; }
        string HelpPath { get; }
 
        /// <summary>
        /// Both readers take the API's own RegistryKey, not the framework type.
        /// </summary>
        PolicyState GetState(RegistryKey regKey);
        string GetSetting(RegistryKey regKey);

        IList GetPropertyPages();  
    }
}
