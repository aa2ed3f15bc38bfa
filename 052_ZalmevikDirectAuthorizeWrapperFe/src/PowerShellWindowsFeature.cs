/*
 * Turns one object returned by Get-WindowsFeature into an IRawFeature by reading seven named
 * properties into get-only fields. Create is the only way to build one, and it logs each value as
 * it is read. It returns null instead of a partial object when an ArgumentNullException is thrown,
 * and EnumPowerShellWindowsFeatures skips such null entries.
 */
namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
    using System;
    using System.Management.Automation;

    using Zalmevik.Garratia;

    /// <summary>
    /// Raw Windows feature enumerated with PowerShell cmdlets
    /// </summary>
    class PowerShellWindowsFeature : IRawFeature
    {
        #region Public properties
        /// <summary>
        /// Name of the feature
        /// </summary>
        public string Name
        {
            get; private set;
        }

        /// <summary>
        /// Display name of the feature
        /// </summary>
        public string DisplayName
        {
            get; private set;
        }

        /// <summary>
        /// Indicate whether the feature is installed
        /// </summary>
        public bool Installed
        {
            get; private set;
        }

        /// <summary>
        /// Type of the feature
        /// </summary>
        public string FeatureType
        {
            get; private set;
        }

        /// <summary>
        /// Name of parent features
        /// </summary>
        public string Parent
        {
            get; private set;
        }

        /// <summary>
        /// Name of features this feature depends on
        /// </summary>
        public string[] DependsOn
        {
            get; private set;
        }

        /// <summary>
        /// Names of sub features
        /// </summary>
        public string[] SubFeatures
        {
            get; private set;
        }
        #endregion

        /// <summary>
        /// Private, so instances come only from Create, which fills every property before handing
        /// the object out.
        /// </summary>
        private PowerShellWindowsFeature()
        {

        }

        internal static PowerShellWindowsFeature Create(PSObject pso)
        {
            // Assigned only after all seven reads succeed.
            PowerShellWindowsFeature feature = null;
            try
            {
                Log.Verbose("Feature:");
                PowerShellWindowsFeature result = new PowerShellWindowsFeature();
                result.Name = Helpers.GetPsProperty<string>(pso, "Name");
                Log.Verbose("  Name       : {0}", result.Name);
                result.DisplayName = Helpers.GetPsProperty<string>(pso, "DisplayName");
                Log.Verbose("  DisplayName: {0}", result.DisplayName);
                result.Installed = Helpers.GetPsProperty<bool>(pso, "Installed");
                Log.Verbose("  Installed  : {0}", result.Installed);
                result.FeatureType = Helpers.GetPsProperty<string>(pso, "FeatureType");
                Log.Verbose("  FeatureType: {0}", result.FeatureType);
                result.Parent = Helpers.GetPsProperty<string>(pso, "Parent");
                Log.Verbose("  Parent     : {0}", result.Parent);
                // DependsOn and SubFeatures are checked for null before joining: a null value is
                // logged as empty but stored as null, so callers of these properties must handle
                // null.
                result.DependsOn = Helpers.GetPsProperty<string[]>(pso, "DependsOn");
                Log.Verbose("  DependsOn  : {0}", result.DependsOn == null ? string.Empty : string.Join(",", result.DependsOn));
                result.SubFeatures = Helpers.GetPsProperty<string[]>(pso, "SubFeatures");
                Log.Verbose("  SubFeatures: {0}", result.SubFeatures == null ? string.Empty : string.Join(",", result.SubFeatures));
                feature = result;
            }
            catch (ArgumentNullException ex)
            {
                // Only ArgumentNullException is caught here; any other exception passes to the
                // caller.
                Log.Warning("Property {0} does not exist in returned WindowsFeature", ex.ParamName);
            }
            return feature;
        }
    }
}
