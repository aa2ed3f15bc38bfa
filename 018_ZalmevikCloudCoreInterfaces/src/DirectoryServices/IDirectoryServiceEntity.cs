using System.Collections.Generic;
using Zalmevik.Dravonex.Data;


namespace Zalmevik.Cloud.Core.Interfaces.DirectoryServices
{
    /// <summary>
    /// The object classification for a directory service entity.
    /// </summary>
    public enum ObjectClassification
    {
        /// <summary>
        /// An unknown object type.
        /// </summary>
        Unknown,

        /// <summary>
        /// Active Directory / LDAP user :)
        /// </summary>
        User,

        /// <summary>
        /// Group on this directory service
        /// </summary>
        Group,

        /// <summary>
        /// Contact on this directory service
        /// </summary>
        Contact,

        /// <summary>
        /// Disabled computer account on Active Directory
        /// </summary>
        Resource,

        /// <summary>
        /// All others which are not User or Group. e.g. Resource.
        /// </summary>
        Other,

        /// <summary>
        /// Active Directory / LDAP computer :)
        /// </summary>
        Computer
    }

    /// <summary>
    /// IDirectoryServiceEntity defines the common properties and methods for users and groups.
    /// </summary>
    public interface IDirectoryServiceEntity
    {
        /// <summary>
        /// Gets the distinguished name of the object. This identifies the object's fully qualified pathname in LDAP notation.
        /// </summary>
        string DistinguishedName { get; }

        /// <summary>
        /// Gets the canonical name for the object. This is a version of the distinguished name where delimiters are slashes.
        /// This is used for hierarchy calculations.
        /// </summary>
        string CanonicalName { get; }

        /// <summary>
        /// Gets the directory service's identifier for the object.
        /// </summary>
        string Uuid { get; }

        /// <summary>
        /// Gets the Zalmevik format version of the DN where comma delimiters are changed to backslashes.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Gets the display name for a user or group object.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the description for a user or group object, if available.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the Uuid for the directory service that this object is being managed through.
        /// </summary>
        string DirectoryServiceUuid { get; }

        /// <summary>
        /// Gets a convenient value that allows the caller to determine the type of the object,
        /// e.g., whether the object is a user or a group.
        /// </summary>
        ObjectClassification Classification { get; }

        /// <summary>
        /// Gets the containing groups for this object. If the user is in a group which is
        /// a member of another group, only the original group is returned. Use EffectiveGroups
        /// to get the true containers of this entity.
        /// </summary>
        IEnumerable<IDirectoryServiceGroup> Groups { get; }

        /// <summary>
        /// Gets the EffectiveGroups that contain this entity. Ie., if a user is in an AD group which is a member
        /// of a cloud group, the EffectiveGroups contains both groups.
        /// </summary>
        IEnumerable<IDirectoryServiceGroup> EffectiveGroups { get; }

        /// <summary>
        /// Gets an indexed value from the underlying directory service object this instance represents.
        /// Setting a value will make that value visible from server-side scripting. Building a UserProfile
        /// object results in output attributes being called with the stored value that was set here. For example:
        ///             user["cn"] = { "bob" };
        /// will result in _user._cn returning "bob" in scripts, and the cn parameter being sent as "bob"
        /// for the OutputUserAttribtues server-side script. The multi-values returned are always capable
        /// of enumerating more than one value for that key. If no value exists, an empty IEnumerable is returned.
        /// Calling the SetProperty method, however, will do nothing since the property will not be set in AD.
        /// </summary>
        /// <param name="propertyName">A property name to set. For example, cn, sn, givenName, etc. You can not set properties
        /// here that do not exist in the source directory service. The set method is provided to wire into scripting, and
        /// changing of values after their initial look up should be done with the SetProperty or SetAttribute calls. See
        /// those methods for information on performing attribute operations.
        /// </param>
        /// <returns>The indexed value as an enumerable list of values.</returns>
        IEnumerable<string> this[string propertyName] { get; set; }

        /// <summary>
        /// Gets the enumerable list of property names or attributes available on this object.
        /// These are what get sent as the list available to OutputUserAttributes.
        /// </summary>
        IEnumerable<string> PropertyNames { get; }

        /// <summary>
        /// Commits changes to the directory service. This will always thrown an exception if the
        /// changes can not be committed.
        /// </summary>
        void Commit();

        /// <summary>
        /// Commits changes to the directory service. This will throw an exception to report a
        /// fatal error, but if an error occurs where the directory service allows processing of
        /// further committs in the face of minor errors, the method will return an enumerable list
        /// of errors. Each error contains a property name and an error message indicating why that value
        /// could not be set.
        /// </summary>
        /// <param name="throwOnErrors">When true, the method will throw an exception if there are errors.
        /// Otherwise, the method will commit values it can until it encounters a terminal error that stops all
        /// processing.
        /// </param>
        void Commit(bool throwOnErrors);

        /// <summary>
        /// The name of the directory service this object is from.
        /// </summary>
        string DirectoryServiceName { get; }

        /// <summary>
        /// The instance name of the directory service this object is from. This is a unique name for an instance of
        /// a directory service. Normally, the ServiceName and InternationalizedServiceName are the same thing, but
        /// in some specialized forms, these are different. The ServiceName is an internationalized display string used
        /// to identify the service, while the InstanceName is the actual instance name used for persistence in a data
        /// store. An example when these two strings are different is in Mambo where the service name used to identify
        /// the directory service might be "Default Directory," but the actual instance name might be "SystemDs.cfg." This
        /// is how older directory services were referenced in prior versions of Convoy where applications were limited to
        /// referencing these services by a single name for all user environments.
        /// </summary>
        string DirectoryInstanceName { get; }

        /// <summary>
        /// The that owns the directory service this object belongs to. This will always be the tenant UUID unless the
        /// directory service is part of the foundation tenant in which case it will be null.
        /// </summary>
        string Tenant { get; }
        
        /// <summary>
        /// Get the interface of the directory service
        /// </summary>
        /// <returns>The interface of the directory service</returns>
        IDirectoryService GetDirectoryService();

        /// <summary>
        /// Provides access to a data entity for the directory service root for this object.
        /// </summary>
        string DirectoryServiceRoot { get; }

        /// <summary>
        /// Builds a data entity for use as an input object to user scripts. The data entiy is designed to flatten the properties of this interface and
        /// its attributes into an easy to access form.
        /// </summary>
        DataEntity ToUIDataEntity();
    }
}
