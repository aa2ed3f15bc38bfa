using System;
using System.Runtime.InteropServices;

namespace Zalmevik.Garratia.Windows
{
    /// <summary>
    /// Searching scope for ObjectPicker
    /// </summary>
    public class Scope
    {
        #region Properties
        /// <summary>
        /// Gets or sets the scope type of the object to search.
        /// </summary>
        public ObjectPickerScopeType Types
        {
            // The defaults are EnterpriseDomain, DefaultFilterUsers, Users for both modes and no
            // downlevel filter. The native-only and mixed-only filters start at zero.
            get { return m_types; }
            set { m_types = value; }
        }

        /// <summary>
        /// Gets or sets the scope of the object
        /// </summary>
        public ObjectPickerScopeFlag Flags
        {
            get { return m_flags; }
            set { m_flags = value; }
        }

        /// <summary>
        /// Gets or sets the filter to apply in both native and mixed mode.
        /// </summary>
        public ObjectPickerUplevelFilter UpLevelFilters
        {
            get { return m_upLevelFilters; }
            set { m_upLevelFilters = value; }
        }

        /// <summary>
        /// Gets or sets the filter to apply in native mode.
        /// </summary>
        public ObjectPickerUplevelFilter UpLevelFiltersNativeMode
        {
            get {return m_upLevelFiltersNativeMode;}
            set {m_upLevelFiltersNativeMode = value;}
        }

        /// <summary>
        /// Gets or sets the filter to apply in mix mode.
        /// </summary>
        public ObjectPickerUplevelFilter UpLevelFiltersMixedMode
        {
            get {return m_upLevelFiltersMixedMode;}
            set {m_upLevelFiltersMixedMode = value;}
        }

        /// <summary>
        /// Gets or sets the filter to apply for computer object.
        /// </summary>
        public ObjectPickerDownlevelFilter DownLevelFilters
        {
            get { return m_downLevelFilters; }
            set { m_downLevelFilters = value; }
        }

        /// <summary>
        /// ADSPath
        /// </summary>
        public string ADsPath
        {
            get { return m_adsPath; }
            set { m_adsPath = value; }
        }

        /// <summary>
        /// Gets or sets the DomainController to use.
        /// </summary>
        public string DomainController
        {
            get { return m_domainController; }
            set { m_domainController = value; }
        }
        #endregion // Properties

        #region Internal property
        /// <summary>
        /// Gets the native representation of scope.
        /// </summary>
        internal ObjectPicker.DSOP_SCOPE_INIT_INFO Value
        {
            // Each read builds a new struct, so later property changes do not affect a value
            // already taken.
            get {
                ObjectPicker.DSOP_SCOPE_INIT_INFO val = new ObjectPicker.DSOP_SCOPE_INIT_INFO();
                // The object picker checks cbSize against the native layout, so this must be the
                // marshaled size of the struct.
                val.cbSize = (uint)Marshal.SizeOf(typeof(ObjectPicker.DSOP_SCOPE_INIT_INFO));

                // The flag enums are cast straight to their bit fields, so combined values pass
                // through unchanged.
                val.flType = (uint)Types;
                val.flScope = (uint)Flags;

                // The picker combines flBothModes with the field for the domain's current mode. A
                // filter wanted in both modes belongs here rather than in both mode-only fields.
                val.FilterFlags.Uplevel.flBothModes = (uint)UpLevelFilters;
                val.FilterFlags.Uplevel.flMixedModeOnly = (uint)UpLevelFiltersMixedMode;
                val.FilterFlags.Uplevel.flNativeModeOnly = (uint)UpLevelFiltersNativeMode;

                val.FilterFlags.flDownlevel = (uint)DownLevelFilters;

                val.pwzADsPath = ADsPath;
                val.pwzDcName = DomainController;
    
                // hr is an output that the picker fills for this scope. It is zeroed on input.
                val.hr = 0;

                return val; 
            }
        }
        #endregion // Internal property

        #region Variables
        ObjectPickerScopeType m_types = ObjectPickerScopeType.EnterpriseDomain;
        ObjectPickerScopeFlag m_flags = ObjectPickerScopeFlag.DefaultFilterUsers;
        ObjectPickerUplevelFilter m_upLevelFilters = ObjectPickerUplevelFilter.Users;
        ObjectPickerDownlevelFilter m_downLevelFilters = ObjectPickerDownlevelFilter.None;
        ObjectPickerUplevelFilter m_upLevelFiltersNativeMode;
        ObjectPickerUplevelFilter m_upLevelFiltersMixedMode;
        string m_adsPath;
        string m_domainController;
        #endregion
    }
}
