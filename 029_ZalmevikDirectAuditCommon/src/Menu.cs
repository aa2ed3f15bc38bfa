namespace Zalmevik.DirectAudit.Common
{
	using System;

    /// <summary>
    /// Delegate to handle the Menu's click event.
    /// </summary>
	public delegate void MenuEventHandler();

    /// <summary>
    /// The Menu class stores all menu related informations.
    /// </summary>
	public class Menu
	{
		string m_name;
		string m_description;
		bool m_visible;
		bool m_enabled;
		bool m_checked;
		MenuCollection m_subMenus;
		MenuEventHandler m_handler;
		bool m_isSeparator;

        /// <summary>
        /// Construct function.
        /// </summary>
        /// <param name="name">Required, menu name.</param>
        /// <param name="description">Required, menu description.</param>
        /// <param name="handler">Required, the event listener for the menu.</param>
		public Menu(string name, string description, MenuEventHandler handler)
		{
			m_name = name;
			m_description = description;
			m_handler = handler;
			m_enabled = true;
			m_visible = true;
			m_subMenus = new MenuCollection();
		}

		public string Description
		{
			get { return m_description; }
			set { m_description = value; }
		}

		public string Name
		{
			get { return m_name; }
		}

		public bool Visible
		{
			get { return m_visible; }
			set { m_visible = value; }
		}

		public bool Enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		public bool Checked
		{
			get { return m_checked; }
			set { m_checked = value; }
		}

		public MenuEventHandler Handler
		{
			get { return m_handler; }
			set { m_handler = value; }
		}

		public MenuCollection Submenus
		{
			get { return m_subMenus; }
		}

        /// <summary>
        /// Define a menu separator. If separator is used, then don't define
        /// the menu name, description, handler.
        /// </summary>
		public static Menu Separator
		{
			// Each read returns a new instance with its own unique name, so several separators
			// can share the same collection.
			get { return new Menu(Guid.NewGuid().ToString(), string.Empty, null) { m_isSeparator = true}; }
		}

		public bool IsSeparator
		{
			get { return m_isSeparator; }
		}
	}
}
