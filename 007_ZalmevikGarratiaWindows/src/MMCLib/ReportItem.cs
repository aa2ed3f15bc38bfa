/*
 * Building blocks for report views. Column describes one column for items of type Item, and its
 * ValueFunc turns an item into that column's cell text. Icon pairs a small and a large
 * System.Drawing.Icon. ReportItem is the abstract row base: subclasses supply a key and a Clone,
 * and Update raises the Updated event.
 */
using System;

using System.Drawing;
using ReportColumn = System.String;

namespace Zalmevik.Garratia.Windows.MMCLib
{
	public class Column<Item>
	{
		private string m_title;
		public string Title {
			get { return m_title; }
			set { m_title = value; }
		}
		private ColumnHeaderFormat m_format;
		public ColumnHeaderFormat Format {
			get { return m_format; }
			set { m_format = value; }
		}
		private int m_width;
		public int Width {
			get { return m_width; }
			set { m_width = value; }
		}
		private MMC_FILTER_TYPE m_filter;
		public MMC_FILTER_TYPE Filter {
			get { return m_filter; }
			set { m_filter = value; }
		}
		
		/// <summary>
		/// ValueFunc maps one item to its cell text. It stays null when the column is built with
		/// the title-only constructor.
		/// </summary>
		public delegate String ValueFunc(Item node);
		private ValueFunc m_value;
		public ValueFunc Value {
			get { return m_value; }
			set { m_value = value; }
		}
		
		private bool m_visible;
		public bool Visible {
			get { return m_visible; }
			set { m_visible = value; }
		}
		
		/// <summary>
		/// Defaults: left-aligned, 150 wide, string filter, visible.
		/// </summary>
		public Column(string title)
		{
			m_title = title;
			m_format = ColumnHeaderFormat.LEFT;
			m_width = 150;
			m_filter = MMC_FILTER_TYPE.MMC_STRING_FILTER;
			m_visible = true;
		}
		public Column(string title, ValueFunc value) : this (title)
		{
			m_value = value;
		}
	}
	public class Icon
	{
		System.Drawing.Icon m_small;
		public System.Drawing.Icon Small {
			get { return m_small; }
		}
		System.Drawing.Icon m_large;
		public System.Drawing.Icon Large {
			get { return m_large; }
		}
		public Icon(System.Drawing.Icon small, System.Drawing.Icon large)
		{
			m_small = small;
			m_large = large;
		}
	}
	public abstract class ReportItem : ICloneable 
	{
		private Icon m_icon;
		public Icon Icon {
			get { return m_icon; }
			set { m_icon = value; }
		}
		/// <summary>
		/// Subclasses supply the key object and a copy of themselves; ICloneable requires Clone.
		/// </summary>
		public abstract object GetKey();
		public abstract object Clone();

		public event EventHandler Updated;
		public void Update()
		{
			// Subscribers receive this item as sender and a null EventArgs.
			Updated(this, null);
		}
	}
}
