namespace Zalmevik.DirectAudit.Common
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// MenuCollection to handle menu creation and the default menu.
    /// </summary>
    public class MenuCollection : KeyedCollection<string, Menu>
    {
        string m_default;

        protected override string GetKeyForItem(Menu item)
        {
            return item.Name;
        }

        /// <summary>
        /// The default menu. The value takes effect when double click an item in the result pane.
        /// If the default menu is a sub-item, then the parent menu must be added to the top-level
        /// menu collection as well.
        /// </summary>
        public Menu DefaultMenu
        {
            get
            {
                Menu defaultMenu = null;
                // Returns null when no default is set or when the named menu has since been
                // removed.
                if (!string.IsNullOrEmpty(m_default))
                    if(Contains(m_default))
                        defaultMenu = this[m_default];
                return defaultMenu;
            }
            set
            {
                if (value != null)
                {
                    // Setting a default that is not yet in the collection adds it here, so the
                    // default is always a top-level item.
                    if (!Contains(value))
                    {
                        Add(value);
                    }
                    m_default = value.Name;
                }
                else
                {
                    m_default = null;
                }
            }
        }

        public Menu Add(string name, string description, MenuEventHandler handler)
        {
            Menu menu = new Menu(name, description, handler);
            Add(menu);
            return menu;
        }
    }
}
