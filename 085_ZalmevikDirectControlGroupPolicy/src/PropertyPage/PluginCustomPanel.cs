/*
 * Base for custom plugin panels: the load, store and clear hooks take a registry key and its root
 * and do nothing unless overridden, and subclasses raise Changed through OnChanged, which skips
 * the call when nobody subscribes.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using System;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public class PluginCustomPanel : UserControl
    {
        internal event EventHandler Changed;

        public virtual void LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {

        }

        public virtual void StoreValues(RegistryKey regKey, RegistryKey rootKey)
        {

        }

        public virtual void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {

        }

        protected void OnChanged(object sender, EventArgs e)
        {
            if (Changed != null)
            {
                Changed(sender, e);
            }
        }
    }
}
