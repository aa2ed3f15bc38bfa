/*
 * A menu item that can hold a tree of child items. Each Menu has a description, visible, enabled
 * and checked flags, an optional tag, and a dictionary of children keyed by caller-chosen strings.
 * Every constructor chains to the description-only one, so children start empty, enabled and
 * visible start true, and checked starts false.
 */
using System;
using System.Collections.Generic;


namespace Zalmevik.Garratia.Windows.MMCLib
{

	public class Menu
	{
		private string m_description = "";

		public Menu(string description)
		{
			m_menus = new Dictionary<string,Menu>();
			m_enabled = true;
			m_visible = true;
			m_description = description;
		}
		public Menu(string description, CommandHandler handler) : this(description)
		{
			// Wraps the parameterless CommandHandler in an EventHandler that ignores its sender
			// and args, so Invoke has a single calling path.
			m_handler = delegate(Object sender, EventArgs args) { handler(); };
		}

		public Menu(string description, EventHandler handler) : this(description)
		{
			m_handler = handler;
		}

		public string Description
		{
			get { return(m_description); }
			set { m_description = value; }
		}
		
		public void Invoke()
		{
			// A Menu built with only a description has no handler, so Invoke does nothing for it.
			if (m_handler != null) {
				m_handler(this, System.EventArgs.Empty);
			}
		}


		private EventHandler m_handler;

		private bool m_visible;
		public bool Visible {
			get { return m_visible; }
			set { m_visible = value; }
		}

		private bool m_enabled;

		public bool Enabled {
			get { return m_enabled; }
			set { m_enabled = value; }
		}
		
		private bool m_checked;

		public bool Checked {
			get { return m_checked; }
			set {
				m_checked = value;
			}
		}
		
		private object m_tag;

		public object Tag {
			get { return m_tag; }
			set { m_tag = value; }
		}

		private Dictionary<string,Menu> m_menus;

		/// <summary>
		/// Only a getter is provided, so callers add and remove child items directly in this live
		/// dictionary.
		/// </summary>
		public Dictionary<string,Menu> Menus {
			get { return m_menus; }
		}

	}
}
