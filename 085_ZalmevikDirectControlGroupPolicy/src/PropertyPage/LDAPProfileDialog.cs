/*
 * Edits one LDAP profile: a name, host, username, SSL flag and an ordered list of search settings.
 * The settings list lives in two forms, the list view on screen and the hidden-from-view
 * m_searchSettings text that the base class saves and loads. ParseEncodedValue turns that text
 * into list rows, and GetEncodedValue writes the rows back into the text before the base encodes
 * it. Adding and editing rows goes through the injected LDAPSearchSettingsDialog, which produces
 * the encoded string for each row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
	public partial class LDAPProfileDialog : PluginListItemDialog
	{
		/// <summary>
		/// Shared child dialog that loads, shows and encodes a single search setting; OnAddClick
		/// skips its work when this is null.
		/// </summary>
		readonly LDAPSearchSettingsDialog	m_dialog;

		public LDAPProfileDialog(LDAPSearchSettingsDialog dialog = null)
		{
			InitializeComponent();

			RegisterColumn(Resources.POLICY_LDAP_COLUMN_NAME, m_name);
			RegisterColumn(Resources.POLICY_LDAP_COLUMN_HOST, m_host);

			RegisterPrimary(VALUE_PROFILE_NAME, m_name, "LDAP");

			Register(VALUE_HOST, m_host, string.Empty);
			Register(VALUE_USERNAME, m_username, string.Empty);
			Register(VALUE_SSL, m_ssl, CheckState.Unchecked);
			Register(VALUE_SEARCH_SETTINGS, m_searchSettings, string.Empty);

			m_dialog = dialog;
			// Edit and Remove start disabled and are enabled only by List_SelectedIndexChanged
			// while a row is selected.
			m_edit.Enabled = m_remove.Enabled = false;
		}

		IEnumerable<ListViewItem> GetItems()
		{
			return m_list.Items.OfType<ListViewItem>();
		}

		public Func<string, string, int> ItemSorter
		{
			get;
			set;
		}

		protected override void ParseEncodedValue(string encodedValue)
		{
			base.ParseEncodedValue(encodedValue);

			// Runs after the base has filled m_searchSettings from the saved value, so the list is
			// rebuilt from freshly loaded text.
			ParseEncodedString();
		}

		void ParseEncodedString()
		{
			string value = m_searchSettings.Text;

			m_list.Items.Clear();

			if (!string.IsNullOrEmpty(value))
			{
				// Empty pieces are dropped, which absorbs the trailing separator GetEncodedValue
				// writes: "a|b|" yields rows "a" and "b".
				string[] values = value.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string s in values)
				{
					UpdateListItem(s);
				}
			}
		}

		protected override string GetEncodedValue(Lazy<Dictionary<string, string>> decryptedValues)
		{
			// The text is rebuilt from the rows in list order before the base reads it, so the row
			// order is what gets saved.
			m_searchSettings.Text = "";
			foreach (ListViewItem item in m_list.Items)
			{
				m_searchSettings.Text += item.Tag.ToString() + separator;
			}

			return base.GetEncodedValue(decryptedValues);
		}

		protected override bool ValidateData()
		{
			if (m_name.Text.Length == 0)
			{
				Focus(m_name);
				MessageBox.ShowError(Resources.POLICY_LDAP_VALIDATE_NAME_EMPTY);
				return false;
			}

			if (m_host.Text.Length == 0)
			{
				Focus(m_host);
				MessageBox.ShowError(Resources.POLICY_LDAP_VALIDATE_HOST_EMPTY);
				return false;
			}

			if (!IsValidDomainNameOrIP(m_host.Text))
			{
				Focus(m_host);
				MessageBox.ShowError(Resources.POLICY_LDAP_VALIDATE_HOST_INVALID);
				return false;
			}

			IEnumerable<ListViewItem> lvitems = GetListItems();
			// Checks every other profile in the parent list, skipping the one being edited, so
			// saving a profile unchanged does not count as a duplicate.
			foreach (ListViewItem item in lvitems.Where(i => i != ListItem))
			{
				var values = DecodeValues(item.Tag as string);

				// The name match is culture-aware and case-sensitive. The host match compares the
				// decoded Host value ordinally, so "Srv" and "srv" are treated as different hosts.
				if (string.Equals(item.Text, m_name.Text, StringComparison.CurrentCulture))
				{
					Focus(m_name);
					MessageBox.ShowError(Resources.POLICY_LDAP_VALIDATE_NAME_DUPLICATE);
					return false;
				}
				else if (values.Where(v => v.Key == VALUE_HOST && v.Value == m_host.Text).Select(v => v.Value).FirstOrDefault() != null)
				{
					Focus(m_host);
					MessageBox.ShowError(Resources.POLICY_LDAP_HOST_DUPLICATE);
					return false;
				}
			}

			if (m_username.Text.Length == 0)
			{
				Focus(m_username);
				MessageBox.ShowError(Resources.POLICY_LDAP_VALIDATE_USERNAME_EMPTY);
				return false;
			}

			if (!string.IsNullOrEmpty(m_username.Text))
			{
				if (!ValidateUserName(m_username.Text))
				{
					Focus(m_username);
					MessageBox.ShowError(string.Format(Resources.POLICY_LDAP_VALIDATE_USERNAME_INVALID, m_username.Text));
					return false;
				}
			}

			return true;
		}

		void UpdateListItem(string encodedString)
		{
			if (!string.IsNullOrEmpty(encodedString))
			{
				// SplitEncodedString must return at least three parts: description, scope and
				// search base, in the column order.
				string[] values = m_dialog.SplitEncodedString(encodedString);

				ListViewItem item = new ListViewItem();
				item.Text = values[0];
				item.SubItems.Add(values[1]);
				item.SubItems.Add(values[2]);
				item.Tag = encodedString;
				m_list.Items.Add(item);
			}
		}

		void UpdateSelectedListItem(ListViewItem lvi)
		{
			// Called only after the child dialog returns OK, so it reads the values the user just
			// confirmed. The row keeps its position in the list.
			string encodedString = m_dialog.GetEncodedString();
			string[] values = m_dialog.SplitEncodedString(encodedString);

			lvi.Text = values[0];
			lvi.SubItems[0].Text = values[0];
			lvi.SubItems[1].Text = values[1];
			lvi.SubItems[2].Text = values[2];
			lvi.Tag = encodedString;
		}

		/// <summary>
		/// Braces must be balanced and must not nest. "{a}{b}" passes; "{{a}}" fails at the second
		/// '{', "a}" fails at the '}', and "{a" fails at the end.
		/// </summary>
		bool ValidateUserName(string text)
		{
			bool open = false;
			foreach (char c in text)
			{
				switch(c)
				{
					case '{' :
						if (open)
						{
							return false;
						}
						open = true;
						break;

					case '}' :
						if (!open)
						{
							return false;
						}
						open = false;
						break;
					
					default :
						break;
				}
			}

			return !open;
		}

		void List_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			bool enabled = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault() != null;
			m_edit.Enabled = m_remove.Enabled = enabled;
		}

		void OnRemoveClick(object sender, System.EventArgs e)
		{
			ListViewItem lvi = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
			if (lvi == null)
			{
				return;
			}

			m_list.SelectedItems[0].Remove();
		}

		void OnEditClick(object sender, System.EventArgs e)
		{
			ListViewItem lvi = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
			if (lvi == null)
			{
				return;
			}

			m_dialog.LoadData(lvi.Tag.ToString());

			DialogResult result = m_dialog.ShowDialog(this);
			if (result == DialogResult.OK)
			{
				UpdateSelectedListItem(m_list.SelectedItems[0]);
			}
		}

		void OnAddClick(object sender, System.EventArgs e)
		{
			if (m_dialog != null)
			{
				m_dialog.LoadData(string.Empty);

				DialogResult result = m_dialog.ShowDialog(this);
				if (result == DialogResult.OK)
				{
					UpdateListItem(m_dialog.GetEncodedString());
				}
			}
		}

		void m_list_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			OnEditClick(sender, e);
		}

		/// <summary>
		/// Compares rows by their string tags using the parent panel's ItemSorter. When no sorter
		/// is set, every pair compares equal.
		/// </summary>
		private class ItemsSorter : IComparer
		{
			private readonly PluginListPanel			m_parent;

			public ItemsSorter(PluginListPanel parent)
			{
				m_parent = parent;
			}

			public int Compare(object x, object y)
			{
				if (m_parent.ItemSorter == null)
				{
					return 0;
				}
				ListViewItem item1 = x as ListViewItem;
				ListViewItem item2 = y as ListViewItem;

				string key1 = item1 == null ? null : item1.Tag as string;
				string key2 = item2 == null ? null : item2.Tag as string;

				// Two null tags count as equal. A null tag sorts before any non-null tag, so a
				// pair of (null, "x") returns -1.
				if (key1 == key2)
				{
					return 0;
				}
				else if (key1 == null)
				{
					return -1;
				}
				else if (key2 == null)
				{
					return 1;
				}

				return m_parent.ItemSorter(key1, key2);
			}
		}

		/// <summary>
		/// Separates encoded search settings in m_searchSettings, so a setting that contains '|'
		/// would load back as several rows.
		/// </summary>
		const char separator								= '|';

		const string VALUE_PROFILE_NAME						= "PayloadDisplayName";
		const string VALUE_HOST								= "Host";
		const string VALUE_USERNAME							= "Username";
		const string VALUE_SSL								= "Ssl";
		const string VALUE_SEARCH_SETTINGS					= "SearchSettings";
	}
}
