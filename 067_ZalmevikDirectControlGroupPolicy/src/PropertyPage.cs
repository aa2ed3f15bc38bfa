using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Zalmevik.DirectControl.GroupPolicy.API
{
    /// <summary>
    /// Property page
    /// </summary>
    public class PropertyPage : UserControl
    {
        /// <summary>
        /// Changed event, raised when value change
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Title string of the user control
        /// </summary>
        public virtual string Title
        {
            get
            {
                // Returns null unless a page overrides it.
                return null;
            }
        }

        /// <summary>
        /// Raise changed event
        /// </summary>
        public void RaiseChanged()
        {
            // Checked against null because there may be no subscribers.
            if (Changed != null)
            {
                Changed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Load data
        /// </summary>
        /// <param name="regKey">Registry key</param>
        public virtual void LoadData(RegistryKey regKey)
        {
        }

        /// <summary>
        /// Apply data
        /// </summary>
        /// <param name="regKey">Registry key</param>
        public virtual void ApplyData(RegistryKey regKey)
        {
        }

        /// <summary>
        /// Validate data
        /// </summary>
        /// <param name="regKey">Registry key</param>
        /// <returns>
        /// False if invalid, true otherwise
        /// </returns>
        public virtual bool ValidateData(RegistryKey regKey)
        {
            // By default every page is valid, so Apply proceeds unless a page overrides this.
            return true;
        }
    }
}
