/*
 * Builds an AQL query string from a WinForms control that has two modes, chosen by whether the
 * initial AqlCommand is a quick-word query: a free-text box with an OR toggle, or a builder made
 * of checked target-type, group-by and order-by lists plus a list of filter criteria. Initialize
 * runs on Load and again from UpdateAql, and fills those lists from the initial command and the
 * Plugins registry. Every user edit passes the same guard (the m_CanModifyGUI flag and the
 * fnCanModify callback) and then raises AqlChanged with a freshly built Aql string. The Aql getter
 * reads back only the list state: checked items, their display order, and the Filter objects kept
 * in criteria item Tags. In quick-word mode a worker thread loads autocomplete suggestions for the
 * text box.
 */
extern alias gateway;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Zalmevik.DirectAudit.Common.Dialogs;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Common.Properties;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.Garratia.Windows;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
namespace Zalmevik.DirectAudit.Common.Controls
{
	/// <summary>
	/// Holds two hosting panels, m_queryTextPanel and m_builderPanel, and shows exactly one of them
	/// after Initialize.
	/// </summary>
	public class AqlBuilder : UserControl
	{
		/// <summary>
		/// Callback consulted before a user edit is kept; returning false makes the handler skip
		/// the edit or revert the UI change it already caused.
		/// </summary>
		public delegate bool CanModify();
		/// <summary>
		/// Source of target types, group-factory keys, order-by keys and predicate factories used
		/// to fill the lists and build the audit-store criterion.
		/// </summary>
		private Plugins m_plugins;
		/// <summary>
		/// Audit stores passed to the criteria dialog and, when m_auditStoreRestricted is set and
		/// the list is non-empty, turned into a fixed exact-match criterion.
		/// </summary>
		private IList<string> m_allowedAuditStores;
		private bool m_auditStoreRestricted;
		/// <summary>
		/// Command that seeds the lists; when null the control opens in builder mode with every
		/// type checked and no initial groups, orders or criteria.
		/// </summary>
		private AqlCommand m_initAql;
		private Connection m_connection;
		/// <summary>
		/// Gates the enabling of edit, remove and move buttons; AllowModify also pushes it onto the
		/// child controls.
		/// </summary>
		private bool m_allowModify = true;
		private AutoCompleteHelper m_AutoCompleteHelper;
		private const string ASCE = "Ascending";
		private const string DESC = "Descending";
		/// <summary>
		/// Passed unchanged to every AddCriteria dialog this control opens.
		/// </summary>
		private bool m_addGroupCriteria;
		/// <summary>
		/// False until the first Initialize completes, so check-state changes made while filling
		/// the lists skip the fnCanModify check.
		/// </summary>
		private bool m_initialized;
		/// <summary>
		/// One-shot suppression flag: when a handler reverts a vetoed change, the revert raises the
		/// same event again, and false makes that next event return at once and reset the flag to
		/// true.
		/// </summary>
		private bool m_CanModifyGUI = true;
		private IContainer components;
		private Label label8;
		private TextBox m_queryText;
		private Label label1;
		private Label label2;
		private Button m_btnMoveupGroup;
		private Button m_btnMovedownGroup;
		private Label label3;
		private Button m_btnAddCriteria;
		private Button m_btnEditCriteria;
		private Button m_btnRemoveCriteria;
		private ListView m_criteriaList;
		private ColumnHeader columnHeader1;
		private Label label4;
		private Button m_btnMoveupOrder;
		private Button m_btnMovedownOrder;
		private ListView m_orderbyList;
		private ColumnHeader m_orderNameColumn;
		private ColumnHeader m_sortOrderColumn;
		private ContextMenuStrip m_roderMenus;
		private ToolStripMenuItem m_orderMenuAsce;
		private ToolStripMenuItem m_orderMenuDesc;
		private ListView m_typeList;
		private ColumnHeader Type;
		private ListView m_groupbyList;
		private ColumnHeader Group;
		private Panel m_typePanel;
		private Panel m_groupByPanel;
		private Panel m_orderByPanel;
		private Panel m_criteriaPanel;
		private Panel m_queryTextPanel;
		private TableLayoutPanel m_builderPanel;
		private CheckBox m_chkOrLogic;
		/// <summary>
		/// In quick-word mode with OR checked, text `foo "bar baz" qux` splits into foo, "bar baz",
		/// qux and becomes `foo OR "bar baz" OR qux`; a single term foo becomes `foo OR ""` so the
		/// result still holds an OR; without OR the trimmed text is used as is.
		/// </summary>
		public string Aql
		{
			get
			{
				if (IsQuickWord)
				{
					string text = "";
					if (m_chkOrLogic.Checked)
					{
						// Each match is either a double-quoted run, ended at the nearest following
						// quote, or a run of non-space characters, so quoted phrases stay one
						// term.
						IEnumerable<string> source = from Match m in Regex.Matches(m_queryText.Text.Trim(), "[\\\"].+?[\\\"]|[^ ]+") select m.Value;
						string[] terms = source.ToArray<string>();
						if (terms.Count<string>() == 1)
						{
							text = terms[0] + " OR \"\"";
						}
						else
						{
							text = string.Join(" OR ", terms);
						}
					}
					else
					{
						text = m_queryText.Text.Trim();
					}
					return string.Format("{0} {1}", AqlRules.AQL_VERSION, text);
				}
				// In builder mode, types A and B, group g and order o ascending with no criteria
				// yield `<version> type= A, B; groupby= g; orderby= o ASC`; each clause is
				// prefixed with a space only when an earlier clause exists, and each non-empty
				// clause is ended with ';'.
				StringBuilder versionClause = new StringBuilder();
				StringBuilder typeClause = new StringBuilder();
				StringBuilder groupByClause = new StringBuilder();
				StringBuilder orderByClause = new StringBuilder();
				versionClause.AppendFormat("{0} ", AqlRules.AQL_VERSION);
				IList<TargetType> selectedTargetTypes = GetSelectedTargetTypes();
				if (selectedTargetTypes.Count > 0)
				{
					typeClause.AppendFormat("{0} ", "type=");
					bool firstType = true;
					foreach (TargetType targetType in selectedTargetTypes)
					{
						typeClause.AppendFormat(firstType ? "{0}" : ", {0}", targetType.Keyword);
						firstType = false;
					}
				}
				IList<string> selectedGroups = GetSelectedGroups();
				if (selectedGroups.Count > 0)
				{
					groupByClause.AppendFormat(((typeClause.Length > 0) ? " {0} " : "{0}"), "groupby=");
					bool firstGroup = true;
					foreach (string groupName in selectedGroups)
					{
						groupByClause.AppendFormat(firstGroup ? "{0}" : ", {0}", groupName);
						firstGroup = false;
					}
				}
				// Order clauses follow the list's current display order, so the move buttons
				// decide sort precedence; each item's Tag holds the direction shown.
				if (m_orderbyList.CheckedItems.Count > 0)
				{
					orderByClause.AppendFormat(((typeClause.Length > 0 || groupByClause.Length > 0) ? " {0} " : "{0}"), "orderby=");
					bool firstOrder = true;
					foreach (ListViewItem listViewItem in m_orderbyList.CheckedItems)
					{
						Order order = (Order)listViewItem.Tag;
						string arg = string.Format(CultureInfo.InvariantCulture, "{0} {1}", new object[]
						{
							order.Keyword,
							order.IsAscending ? "ASC" : "DESC"
						});
						orderByClause.AppendFormat(firstOrder ? "{0}" : ", {0}", arg);
						firstOrder = false;
					}
				}
				if (typeClause.Length > 0)
				{
					typeClause.Append(";");
				}
				if (groupByClause.Length > 0)
				{
					groupByClause.Append(";");
				}
				if (orderByClause.Length > 0)
				{
					orderByClause.Append(";");
				}
				// Filter text starts with a space and follows the last ';'; when there are no
				// criteria, TrimEnd removes the dangling ';' of the last clause.
				return (versionClause.ToString() + typeClause + groupByClause + orderByClause + GetFilterAql()).TrimEnd(new char[]
				{
					';'
				});
			}
		}
		/// <summary>
		/// Shows or hides the whole group-by panel; the getter reads the panel's own Visible value.
		/// </summary>
		public bool GroupByVisible
		{
			get
			{
				return m_groupByPanel.Visible;
			}
			set
			{
				m_groupByPanel.Visible = value;
			}
		}
		/// <summary>
		/// Shows or hides the whole order-by panel, as GroupByVisible does for groups.
		/// </summary>
		public bool OrderByVisible
		{
			get
			{
				return m_orderByPanel.Visible;
			}
			set
			{
				m_orderByPanel.Visible = value;
			}
		}
		/// <summary>
		/// False whenever there is no initial command, so a null command always selects the builder
		/// panel.
		/// </summary>
		public bool IsQuickWord
		{
			get
			{
				return m_initAql != null && m_initAql.IsQuickWord;
			}
		}
		[SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly")]
		public event AqlBuilder.CanModify fnCanModify;
		/// <summary>
		/// Raised through OnAqlChanged with the Aql string built at that moment.
		/// </summary>
		public event EventHandler<AqlChangedEventArgs> AqlChanged;
		public AqlBuilder(AqlCommand initAql, Connection connection) : this(initAql, connection, null, false, false)
		{
		}
		public AqlBuilder(AqlCommand initAql, Connection connection, bool addGroupCriteria) : this(initAql, connection, null, false, addGroupCriteria)
		{
		}
		/// <summary>
		/// Lists are not filled here; that waits for the Load event (DialogLoaded), when child
		/// controls exist. The text box and OR checkbox handlers are attached here rather than in
		/// InitializeComponent.
		/// </summary>
		public AqlBuilder(AqlCommand initAql, Connection connection, IList<string> allowedAuditStores, bool auditStoreRestricted, bool addGroupCriteria)
		{
			m_initAql = initAql;
			m_connection = connection;
			m_allowedAuditStores = allowedAuditStores;
			m_auditStoreRestricted = auditStoreRestricted;
			m_plugins = new Plugins();
			m_allowModify = true;
			m_addGroupCriteria = addGroupCriteria;
			this.InitializeComponent();
			this.m_queryText.TextChanged += new EventHandler(this.txtQuickQuery_TextChanged);
			this.m_chkOrLogic.CheckedChanged += new EventHandler(this.txtQuickQuery_Checked);
		}
		/// <summary>
		/// True when the quick-query box holds any non-whitespace text.
		/// </summary>
		public bool ValidateInputEmptyQuickWord()
		{
			return !string.IsNullOrEmpty(this.m_queryText.Text.Trim());
		}
		/// <summary>
		/// Round-trips the built string through AqlCommand.Parse; returns false when parsing throws
		/// AqlBadFormatException or when a quick-word control produces a non-quick-word command. In
		/// builder mode the parse is skipped and the result is true.
		/// </summary>
		public bool ValidateInputQuickWord()
		{
			bool result = true;
			try
			{
				if (this.IsQuickWord && !AqlCommand.Parse(this.Aql).IsQuickWord)
				{
					result = false;
				}
			}
			catch (AqlBadFormatException)
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Used by AddCriteriaHandler, which refuses to open the criteria dialog with no type
		/// checked.
		/// </summary>
		public bool ValidateSelectedTypes()
		{
			return this.GetSelectedTargetTypes().Count != 0;
		}
		/// <summary>
		/// Renders each criteria Tag through its predicate's ToAql, wrapped in not(...) for a
		/// NotFilter, and joins them as " p1; not(p2)"; an empty list gives an empty string.
		/// </summary>
		private string GetFilterAql()
		{
			IList<string> filterTexts = new List<string>();
			foreach (ListViewItem listViewItem in this.m_criteriaList.Items)
			{
				Filter filter = (Filter)listViewItem.Tag;
				Predicate predicateFromFilter = AqlBuilder.GetPredicateFromFilter(filter);
				filterTexts.Add(string.Format(CultureInfo.InvariantCulture, (filter is NotFilter) ? "not({0})" : "{0}", new object[]
				{
					predicateFromFilter.ToAql(false)
				}));
			}
			StringBuilder filterAql = new StringBuilder();
			bool first = true;
			foreach (string filterText in filterTexts)
			{
				filterAql.AppendFormat(first ? " {0}" : "; {0}", filterText);
				first = false;
			}
			return filterAql.ToString();
		}
		/// <summary>
		/// One TargetType per plugin key, created fresh on each call in the key order the plugins
		/// return.
		/// </summary>
		private IList<TargetType> GetAllTypes()
		{
			IList<TargetType> list = new List<TargetType>();
			foreach (string key in this.m_plugins.GetTargetTypeKeys())
			{
				TargetType item = this.m_plugins.CreateTargetType(key);
				list.Add(item);
			}
			return list;
		}
		/// <summary>
		/// Reads the TargetType stored in each checked item's Tag, in display order.
		/// </summary>
		private IList<TargetType> GetSelectedTargetTypes()
		{
			List<TargetType> list = new List<TargetType>();
			foreach (ListViewItem listViewItem in this.m_typeList.CheckedItems)
			{
				list.Add((TargetType)listViewItem.Tag);
			}
			return list;
		}
		/// <summary>
		/// Group items carry no Tag, so the group keyword is the item Text itself.
		/// </summary>
		private IList<string> GetSelectedGroups()
		{
			List<string> list = new List<string>();
			foreach (ListViewItem listViewItem in this.m_groupbyList.CheckedItems)
			{
				list.Add(listViewItem.Text);
			}
			return list;
		}
		/// <summary>
		/// Builds Aql only when someone has subscribed.
		/// </summary>
		private void OnAqlChanged()
		{
			if (this.AqlChanged != null)
			{
				this.AqlChanged(this, new AqlChangedEventArgs(this.Aql));
			}
		}
		/// <summary>
		/// Load handler; the first Initialize runs here.
		/// </summary>
		private void DialogLoaded(object sender, EventArgs e)
		{
			this.Initialize();
		}
		/// <summary>
		/// If the veto callback refuses, InitQueryText resets the box to the initial command's text
		/// rather than to the previous edit; that assignment raises TextChanged again, and the
		/// cleared flag swallows it.
		/// </summary>
		private void txtQuickQuery_TextChanged(object sender, EventArgs e)
		{
			if (!this.m_CanModifyGUI)
			{
				this.m_CanModifyGUI = true;
				return;
			}
			if (this.m_initialized && this.fnCanModify != null && !this.fnCanModify())
			{
				this.m_CanModifyGUI = false;
				this.InitQueryText();
				return;
			}
			this.OnAqlChanged();
		}
		/// <summary>
		/// A vetoed toggle is undone by flipping Checked back, which raises CheckedChanged once
		/// more and is swallowed by the cleared flag.
		/// </summary>
		private void txtQuickQuery_Checked(object sender, EventArgs e)
		{
			if (!this.m_CanModifyGUI)
			{
				this.m_CanModifyGUI = true;
				return;
			}
			if (this.m_initialized && this.fnCanModify != null && !this.fnCanModify())
			{
				this.m_CanModifyGUI = false;
				this.m_chkOrLogic.Checked = !this.m_chkOrLogic.Checked;
				return;
			}
			this.OnAqlChanged();
		}
		/// <summary>
		/// Clears all four lists before Initialize refills them from the new command; Initialize
		/// ends by raising AqlChanged.
		/// </summary>
		public void UpdateAql(AqlCommand aql)
		{
			this.m_typeList.Items.Clear();
			this.m_groupbyList.Items.Clear();
			this.m_orderbyList.Items.Clear();
			this.m_criteriaList.Items.Clear();
			this.m_initAql = aql;
			this.Initialize();
		}
		/// <summary>
		/// Move-up needs a single selection not at index 0 and move-down a single selection not at
		/// the last index; with 3 items and index 2 selected, up is enabled and down is not.
		/// </summary>
		public void UpdateControlStatus()
		{
			if (this.m_criteriaList.Visible)
			{
				this.m_btnEditCriteria.Enabled = (this.m_allowModify && this.m_criteriaList.SelectedItems.Count == 1);
				this.m_btnRemoveCriteria.Enabled = (this.m_allowModify && this.m_criteriaList.SelectedItems.Count > 0);
			}
			if (this.m_orderbyList.Visible)
			{
				this.m_btnMoveupOrder.Enabled = (this.m_allowModify && this.m_orderbyList.SelectedIndices.Count == 1 && this.m_orderbyList.SelectedIndices[0] > 0);
				this.m_btnMovedownOrder.Enabled = (this.m_allowModify && this.m_orderbyList.SelectedIndices.Count == 1 && this.m_orderbyList.SelectedIndices[0] >= 0 && this.m_orderbyList.SelectedIndices[0] < this.m_orderbyList.Items.Count - 1);
			}
			if (this.m_groupbyList.Visible)
			{
				this.m_btnMoveupGroup.Enabled = (this.m_allowModify && this.m_groupbyList.SelectedIndices.Count == 1 && this.m_groupbyList.SelectedIndices[0] > 0);
				this.m_btnMovedownGroup.Enabled = (this.m_allowModify && this.m_groupbyList.SelectedIndices.Count == 1 && this.m_groupbyList.SelectedIndices[0] >= 0 && this.m_groupbyList.SelectedIndices[0] < this.m_groupbyList.Items.Count - 1);
			}
		}
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void Initialize()
		{
			if (this.IsQuickWord)
			{
				this.m_builderPanel.Visible = false;
				this.m_queryTextPanel.Visible = true;
				this.InitQueryText();
				this.m_chkOrLogic.Checked = this.m_initAql.IsQuickQueryOrLogic;
				// A new helper is created on each Initialize, with an initial capacity for the
				// completion list and an empty plain-string list that the text box later takes
				// suggestions from.
				this.m_AutoCompleteHelper = new AutoCompleteHelper(this.m_connection);
				this.m_AutoCompleteHelper.AutoCompletionDatas = new List<ICompletionData>(1000);
				this.m_AutoCompleteHelper.ListDatas = new List<string>();
				this.LoadAutoCompleteData();
			}
			else
			{
				this.m_builderPanel.Visible = true;
				this.m_queryTextPanel.Visible = false;
				this.InitTypeList();
				this.InitGroupList();
				this.InitOrderList();
				this.InitCriteriaList();
			}
			this.OnAqlChanged();
			this.m_CanModifyGUI = true;
			this.m_initialized = true;
		}
		/// <summary>
		/// Hands the worker thread the connection string and the audit store databases read through
		/// the connection; results arrive through the two handlers below.
		/// </summary>
		private void LoadAutoCompleteData()
		{
			LoadQuickCompletionDataThread loadThread = new LoadQuickCompletionDataThread(this.m_connection.ConnectionString, new AuditStoreDatabasesHelper(this.m_connection).GetAuditStoreDatabases());
			loadThread.ProgressChanged += new EventHandler<WorkerThread<LoadQuickCompletionDataThread.ProgressData, LoadQuickCompletionDataThread.ResultData>.ProgressChangedEventArgs>(this.loadThread_ProgressChanged);
			loadThread.Completed += new EventHandler<WorkerThread<LoadQuickCompletionDataThread.ProgressData, LoadQuickCompletionDataThread.ResultData>.CompletedEventArgs>(this.loadThread_Completed);
			loadThread.Start(this, null);
		}
		/// <summary>
		/// Each progress item with non-empty text becomes a DefaultCompletionData carrying its
		/// priority and is passed to the helper; empty batches and empty texts are skipped.
		/// </summary>
		private void loadThread_ProgressChanged(object sender, WorkerThread<LoadQuickCompletionDataThread.ProgressData, LoadQuickCompletionDataThread.ResultData>.ProgressChangedEventArgs e)
		{
			if (e.ProgressObjects == null || e.ProgressObjects.Count == 0)
			{
				return;
			}
			foreach (LoadQuickCompletionDataThread.ProgressData current in e.ProgressObjects)
			{
				if (!string.IsNullOrEmpty(current.OutputData.Text))
				{
					ICompletionData cpd = new DefaultCompletionData(current.OutputData.Text, current.OutputData.Priority);
					this.m_AutoCompleteHelper.AddProgressDataItem(cpd);
				}
			}
		}
		/// <summary>
		/// Suggestions are attached only when the helper gathered any data and ThreadCompleted
		/// returns true; they come from ListDatas, not from the completion objects.
		/// </summary>
		private void loadThread_Completed(object sender, WorkerThread<LoadQuickCompletionDataThread.ProgressData, LoadQuickCompletionDataThread.ResultData>.CompletedEventArgs e)
		{
			if (this.m_AutoCompleteHelper.AutoCompletionDatas != null && this.m_AutoCompleteHelper.AutoCompletionDatas.Count > 0 && this.m_AutoCompleteHelper.ThreadCompleted())
			{
				this.m_queryText.AutoCompleteMode = AutoCompleteMode.Suggest;
				this.m_queryText.AutoCompleteSource = AutoCompleteSource.CustomSource;
				this.m_queryText.AutoCompleteCustomSource.AddRange(this.m_AutoCompleteHelper.ListDatas.ToArray());
			}
		}
		/// <summary>
		/// With no initial command every type starts checked; otherwise a type is checked only if
		/// the command's TargetTypes contains it.
		/// </summary>
		private void InitTypeList()
		{
			foreach (TargetType targetType in this.GetAllTypes())
			{
				ListViewItem listViewItem = new ListViewItem(targetType.ToString());
				listViewItem.Tag = targetType;
				listViewItem.Checked = this.m_initAql == null || this.m_initAql.TargetTypes.Contains(targetType);
				this.m_typeList.Items.Add(listViewItem);
			}
		}
		/// <summary>
		/// Group keywords come only from the command's first target type because the loop breaks
		/// after one pass. With command groups [b, a] and list [a, b, c], a and b are checked by
		/// case-insensitive name and the list is reordered to b, a, c.
		/// </summary>
		private void InitGroupList()
		{
			if (this.m_initAql != null)
			{
				IList<string> initialGroups = new List<string>();
				foreach (TargetType targetType in this.m_initAql.TargetTypes)
				{
					foreach (GroupFactory groupFactory in targetType.GroupFactories)
					{
						initialGroups.Add(groupFactory.Keyword);
					}
					break;
				}
				foreach (string groupName in initialGroups)
				{
					foreach (ListViewItem listViewItem in this.m_groupbyList.Items)
					{
						if (listViewItem.Text.Equals(groupName, StringComparison.OrdinalIgnoreCase))
						{
							listViewItem.Checked = true;
							break;
						}
					}
				}
				// Checked items listed in command order go first, then every unchecked item in its
				// current order; FindItemInListView returns only checked items.
				ListViewItem[] reorderedItems = new ListViewItem[this.m_groupbyList.Items.Count];
				int nextIndex = 0;
				for (int i = 0; i < initialGroups.Count; i++)
				{
					ListViewItem checkedItem = this.FindItemInListView(this.m_groupbyList.Items, initialGroups[i]);
					if (checkedItem != null)
					{
						reorderedItems[nextIndex++] = checkedItem;
					}
				}
				for (int j = 0; j < this.m_groupbyList.Items.Count; j++)
				{
					ListViewItem otherItem = this.m_groupbyList.Items[j];
					if (!otherItem.Checked)
					{
						reorderedItems[nextIndex++] = otherItem;
					}
				}
				this.m_groupbyList.Items.Clear();
				this.m_groupbyList.Items.AddRange(reorderedItems);
			}
		}
		/// <summary>
		/// Lists every plugin order unchecked with its default direction, then checks the orders of
		/// the command's first target type, takes their direction and Order value, and moves them
		/// to the top in command order. For command orders [time DESC] over list [host, time], the
		/// result is time (Descending, checked), host.
		/// </summary>
		private void InitOrderList()
		{
			this.m_orderbyList.Items.Clear();
			foreach (string key in this.m_plugins.GetOrderByKeys())
			{
				Order? order = this.m_plugins.GetOrder(key);
				if (order.HasValue)
				{
					ListViewItem listViewItem = new ListViewItem(new string[]
					{
						order.Value.Keyword,
						order.Value.IsAscending ? "Ascending" : "Descending"
					});
					listViewItem.Tag = order;
					listViewItem.Checked = false;
					this.m_orderbyList.Items.Add(listViewItem);
				}
			}
			if (this.m_initAql != null)
			{
				IList<Order> initialOrders = new List<Order>();
				foreach (TargetType targetType in this.m_initAql.TargetTypes)
				{
					foreach (Order column in targetType.OrderByColumns)
					{
						initialOrders.Add(column);
					}
					break;
				}
				foreach (Order initialOrder in initialOrders)
				{
					for (int i = 0; i < this.m_orderbyList.Items.Count; i++)
					{
						ListViewItem orderItem = this.m_orderbyList.Items[i];
						Order listedOrder = (Order)orderItem.Tag;
						if (string.Equals(initialOrder.Keyword, listedOrder.Keyword, StringComparison.OrdinalIgnoreCase))
						{
							orderItem.SubItems[1].Text = (initialOrder.IsAscending ? "Ascending" : "Descending");
							orderItem.Tag = initialOrder;
							orderItem.Checked = true;
							break;
						}
					}
				}
				ListViewItem[] reorderedItems = new ListViewItem[this.m_orderbyList.Items.Count];
				int nextIndex = 0;
				for (int j = 0; j < initialOrders.Count; j++)
				{
					ListViewItem checkedItem = this.FindItemInListView(this.m_orderbyList.Items, initialOrders[j].Keyword);
					if (checkedItem != null)
					{
						reorderedItems[nextIndex++] = checkedItem;
					}
				}
				for (int k = 0; k < this.m_orderbyList.Items.Count; k++)
				{
					ListViewItem otherItem = this.m_orderbyList.Items[k];
					if (!otherItem.Checked)
					{
						reorderedItems[nextIndex++] = otherItem;
					}
				}
				this.m_orderbyList.Items.Clear();
				this.m_orderbyList.Items.AddRange(reorderedItems);
			}
		}
		/// <summary>
		/// Returns the first checked item whose Text matches the key case-insensitively, or null;
		/// unchecked matches are ignored.
		/// </summary>
		private ListViewItem FindItemInListView(ListView.ListViewItemCollection items, string key)
		{
			for (int i = 0; i < items.Count; i++)
			{
				ListViewItem listViewItem = items[i];
				if (string.Equals(key, listViewItem.Text, StringComparison.OrdinalIgnoreCase) && listViewItem.Checked)
				{
					return listViewItem;
				}
			}
			return null;
		}
		/// <summary>
		/// Gathers the not-filters and predicates of every target type in the command; a filter is
		/// dropped when an already kept filter of the same kind (both NotFilter or both Predicate)
		/// has the same factory keyword and CanMerge accepts it. Items are added with only a Tag;
		/// UpdateCriteriaList sets their text.
		/// </summary>
		private void InitCriteriaList()
		{
			if (this.m_initAql != null)
			{
				IList<Filter> keptFilters = new List<Filter>();
				foreach (TargetType targetType in this.m_initAql.TargetTypes)
				{
					foreach (List<Filter> filterGroup in Filter.GetNotFiltersAndPredicates(targetType.Filter).Values)
					{
						foreach (Filter filter in filterGroup)
						{
							bool alreadyKept = false;
							foreach (Filter keptFilter in keptFilters)
							{
								if (filter is NotFilter && keptFilter is NotFilter)
								{
									Predicate keptPredicate = AqlBuilder.GetPredicateFromFilter(keptFilter);
									Predicate predicate = AqlBuilder.GetPredicateFromFilter(filter);
									if (keptPredicate.Factory.Keyword == predicate.Factory.Keyword && keptPredicate.CanMerge(predicate))
									{
										alreadyKept = true;
										break;
									}
								}
								else
								{
									if (filter is Predicate && keptFilter is Predicate)
									{
										Predicate keptPredicate = AqlBuilder.GetPredicateFromFilter(keptFilter);
										Predicate predicate = AqlBuilder.GetPredicateFromFilter(filter);
										if (keptPredicate.Factory.Keyword == predicate.Factory.Keyword && keptPredicate.CanMerge(predicate))
										{
											alreadyKept = true;
											break;
										}
									}
								}
							}
							if (!alreadyKept)
							{
								keptFilters.Add(filter);
							}
						}
					}
				}
				foreach (Filter keptFilter in keptFilters)
				{
					ListViewItem listViewItem = new ListViewItem();
					listViewItem.Tag = keptFilter;
					this.m_criteriaList.Items.Add(listViewItem);
				}
			}
			// Adds the restricted audit-store criterion, then regroups and labels every item.
			this.InitRestrictedDatabases();
			this.UpdateCriteriaList();
		}
		/// <summary>
		/// Only the first filter group of the first target type is read. Each filter must hold a
		/// StringPredicate, and its first target string becomes a term; a term with a space and no
		/// surrounding quotes is quoted, so bar baz becomes "bar baz" and the Aql getter's regex
		/// keeps it as one term.
		/// </summary>
		private void InitQueryText()
		{
			foreach (TargetType targetType in this.m_initAql.TargetTypes)
			{
				foreach (List<Filter> filterGroup in Filter.GetNotFiltersAndPredicates(targetType.Filter).Values)
				{
					IList<string> terms = new List<string>();
					foreach (Filter filter in filterGroup)
					{
						string term = (AqlBuilder.GetPredicateFromFilter(filter) as StringPredicate).TargetStrings[0];
						if (term != null && term.Contains(" ") && !term.StartsWith("\"") && !term.EndsWith("\""))
						{
							term = string.Format("\"{0}\"", term);
						}
						terms.Add(term);
					}
					this.m_queryText.Text = string.Join(" ", terms.ToArray());
					return;
				}
			}
		}
		/// <summary>
		/// Builds one exact-match StringPredicate over all allowed stores, using the auditstore
		/// predicate factory of the first checked type.
		/// </summary>
		private void InitRestrictedDatabases()
		{
			if (this.m_auditStoreRestricted && this.m_allowedAuditStores != null && this.m_allowedAuditStores.Count > 0)
			{
				TargetType targetType = this.GetSelectedTargetTypes()[0];
				Filter filter = StringPredicate.Create((StringPredicateFactory)this.m_plugins.CreatePredicateFactory(targetType.Keyword, "auditstore"), StringPredicate.FilterType.ExactMatch, this.m_allowedAuditStores);
				ListViewItem listViewItem = new ListViewItem();
				listViewItem.Tag = filter;
				this.m_criteriaList.Items.Add(listViewItem);
			}
		}
		/// <summary>
		/// Setting the value walks the whole child-control tree through UpdateControl.
		/// </summary>
		public bool AllowModify
		{
			get
			{
				return this.m_allowModify;
			}
			set
			{
				this.m_allowModify = value;
				this.UpdateControl(this);
			}
		}
		/// <summary>
		/// Labels and list views without checkboxes are left unchanged but are still recursed into;
		/// only controls with no children change. Text boxes become read-only instead of disabled,
		/// while all other controls are enabled or disabled.
		/// </summary>
		private void UpdateControl(Control control)
		{
			foreach (Control child in control.Controls)
			{
				if (!(child is Label) && (!(child is ListView) || ((ListView)child).CheckBoxes))
				{
					if (child.Controls.Count <= 0)
					{
						if (child is TextBox)
						{
							((TextBox)child).ReadOnly = !this.m_allowModify;
						}
						else
						{
							child.Enabled = this.m_allowModify;
						}
					}
				}
				this.UpdateControl(child);
			}
		}
		/// <summary>
		/// After the guard, a type change rebuilds the group list to the groups shared by the
		/// checked types and resets the order list.
		/// </summary>
		private void TypeList_ItemCheck(object sender, ItemCheckedEventArgs e)
		{
			if (!this.m_CanModifyGUI)
			{
				this.m_CanModifyGUI = true;
				return;
			}
			if (this.m_initialized && this.fnCanModify != null && !this.fnCanModify())
			{
				this.m_CanModifyGUI = false;
				e.Item.Checked = !e.Item.Checked;
				return;
			}
			this.UpdateGroupByType();
			this.UpdateOrderBy();
			this.OnAqlChanged();
		}
		/// <summary>
		/// Counts how many checked types offer each group key and keeps keys offered by all of
		/// them: types A {x, y} and B {y, z} give counts x=1, y=2, z=1, so only y stays. Groups
		/// that were checked before keep their check by name; with no checked type the list ends
		/// empty.
		/// </summary>
		private void UpdateGroupByType()
		{
			IList<TargetType> selectedTargetTypes = this.GetSelectedTargetTypes();
			IDictionary<string, int> groupCounts = new Dictionary<string, int>();
			List<string> commonGroups = new List<string>();
			foreach (TargetType targetType in selectedTargetTypes)
			{
				using (IEnumerator<string> groupKeys = this.m_plugins.GetGroupFactoryKeys(targetType).GetEnumerator())
				{
					while (groupKeys.MoveNext())
					{
						string groupKey = groupKeys.Current;
						if (!groupCounts.ContainsKey(groupKey))
						{
							groupCounts.Add(groupKey, 1);
						}
						else
						{
							groupCounts[groupKey] += 1;
						}
					}
				}
			}
			foreach (KeyValuePair<string, int> groupCount in groupCounts)
			{
				if (groupCount.Value >= selectedTargetTypes.Count)
				{
					commonGroups.Add(groupCount.Key);
				}
			}
			IList<string> selectedGroups = this.GetSelectedGroups();
			this.m_groupbyList.Items.Clear();
			foreach (string groupName in commonGroups)
			{
				ListViewItem listViewItem = new ListViewItem(groupName);
				listViewItem.Checked = selectedGroups.Contains(groupName);
				this.m_groupbyList.Items.Add(listViewItem);
			}
		}
		/// <summary>
		/// With at least one checked type the list returns to the plugin defaults plus the initial
		/// command's orders, so earlier check and move changes are not carried over; with none the
		/// list stays empty.
		/// </summary>
		private void UpdateOrderBy()
		{
			IList<TargetType> selectedTargetTypes = this.GetSelectedTargetTypes();
			this.m_orderbyList.Items.Clear();
			if (selectedTargetTypes.Count > 0)
			{
				this.InitOrderList();
			}
		}
		/// <summary>
		/// Same enabling rule as the group part of UpdateControlStatus, applied on every selection
		/// change.
		/// </summary>
		private void GroupbyList_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.m_btnMoveupGroup.Enabled = (this.m_allowModify && this.m_groupbyList.SelectedIndices.Count == 1 && this.m_groupbyList.SelectedIndices[0] > 0);
			this.m_btnMovedownGroup.Enabled = (this.m_allowModify && this.m_groupbyList.SelectedIndices.Count == 1 && this.m_groupbyList.SelectedIndices[0] >= 0 && this.m_groupbyList.SelectedIndices[0] < this.m_groupbyList.Items.Count - 1);
		}
		/// <summary>
		/// Applies the shared veto and suppression guard before reporting the change.
		/// </summary>
		private void GroupbyList_ItemCheck(object sender, ItemCheckedEventArgs e)
		{
			if (!this.m_CanModifyGUI)
			{
				this.m_CanModifyGUI = true;
				return;
			}
			if (this.m_initialized && this.fnCanModify != null && !this.fnCanModify())
			{
				this.m_CanModifyGUI = false;
				e.Item.Checked = !e.Item.Checked;
				return;
			}
			this.OnAqlChanged();
		}
		/// <summary>
		/// The veto check comes before any change, so a refusal just returns. The item is replaced
		/// by a new one with the same text and check state, inserted one slot higher, and selected
		/// and focused so it can be moved again.
		/// </summary>
		private void GroupMoveUpHandler(object sender, EventArgs e)
		{
			if (this.m_groupbyList.SelectedIndices.Count == 1)
			{
				int selectedIndex = this.m_groupbyList.SelectedIndices[0];
				if (selectedIndex > 0)
				{
					if (this.m_initialized && this.fnCanModify != null && !this.fnCanModify())
					{
						return;
					}
					string text = this.m_groupbyList.SelectedItems[0].Text;
					bool @checked = this.m_groupbyList.SelectedItems[0].Checked;
					this.m_groupbyList.Items.RemoveAt(selectedIndex);
					ListViewItem listViewItem = new ListViewItem(text);
					listViewItem.Checked = @checked;
					listViewItem.Selected = true;
					this.m_groupbyList.Items.Insert(selectedIndex - 1, listViewItem);
					this.m_groupbyList.Focus();
					listViewItem.Focused = true;
					this.OnAqlChanged();
				}
			}
		}
		/// <summary>
		/// Mirror of GroupMoveUpHandler; the index check lets the last item not move down.
		/// </summary>
		private void GroupMoveDownHandler(object sender, EventArgs e)
		{
			if (this.m_groupbyList.SelectedIndices.Count == 1)
			{
				int selectedIndex = this.m_groupbyList.SelectedIndices[0];
				if (selectedIndex >= 0 && selectedIndex < this.m_groupbyList.Items.Count - 1)
				{
					if (this.m_initialized && this.fnCanModify != null && !this.fnCanModify())
					{
						return;
					}
					string text = this.m_groupbyList.SelectedItems[0].Text;
					bool @checked = this.m_groupbyList.SelectedItems[0].Checked;
					this.m_groupbyList.Items.RemoveAt(selectedIndex);
					ListViewItem listViewItem = new ListViewItem(text);
					listViewItem.Checked = @checked;
					listViewItem.Selected = true;
					this.m_groupbyList.Items.Insert(selectedIndex + 1, listViewItem);
					this.m_groupbyList.Focus();
					listViewItem.Focused = true;
					this.OnAqlChanged();
				}
			}
		}
		/// <summary>
		/// Same enabling rule as the order part of UpdateControlStatus.
		/// </summary>
		private void OrderbyList_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.m_btnMoveupOrder.Enabled = (this.m_allowModify && this.m_orderbyList.SelectedIndices.Count == 1 && this.m_orderbyList.SelectedIndices[0] > 0);
			this.m_btnMovedownOrder.Enabled = (this.m_allowModify && this.m_orderbyList.SelectedIndices.Count == 1 && this.m_orderbyList.SelectedIndices[0] >= 0 && this.m_orderbyList.SelectedIndices[0] < this.m_orderbyList.Items.Count - 1);
		}
		/// <summary>
		/// Applies the shared veto and suppression guard before reporting the change.
		/// </summary>
		private void OrderbyList_ItemCheck(object sender, ItemCheckedEventArgs e)
		{
			if (!this.m_CanModifyGUI)
			{
				this.m_CanModifyGUI = true;
				return;
			}
			if (this.m_initialized && this.fnCanModify != null && !this.fnCanModify())
			{
				this.m_CanModifyGUI = false;
				e.Item.Checked = !e.Item.Checked;
				return;
			}
			this.OnAqlChanged();
		}
		/// <summary>
		/// Like GroupMoveUpHandler, but the new item also keeps the Order Tag so its direction
		/// survives the move.
		/// </summary>
		private void OrderMoveUpHandler(object sender, EventArgs e)
		{
			if (this.m_orderbyList.SelectedIndices.Count == 1)
			{
				int selectedIndex = this.m_orderbyList.SelectedIndices[0];
				if (selectedIndex > 0)
				{
					if (this.m_initialized && this.fnCanModify != null && !this.fnCanModify())
					{
						return;
					}
					Order order = (Order)this.m_orderbyList.SelectedItems[0].Tag;
					bool @checked = this.m_orderbyList.SelectedItems[0].Checked;
					this.m_orderbyList.Items.RemoveAt(selectedIndex);
					ListViewItem listViewItem = new ListViewItem(new string[]
					{
						order.Keyword,
						order.IsAscending ? "Ascending" : "Descending"
					});
					listViewItem.Tag = order;
					listViewItem.Checked = @checked;
					listViewItem.Selected = true;
					this.m_orderbyList.Items.Insert(selectedIndex - 1, listViewItem);
					this.m_orderbyList.Focus();
					listViewItem.Focused = true;
					this.OnAqlChanged();
				}
			}
		}
		/// <summary>
		/// Mirror of OrderMoveUpHandler for moving one slot down.
		/// </summary>
		private void OrderMoveDownHandler(object sender, EventArgs e)
		{
			if (this.m_orderbyList.SelectedIndices.Count == 1)
			{
				int selectedIndex = this.m_orderbyList.SelectedIndices[0];
				if (selectedIndex >= 0 && selectedIndex < this.m_orderbyList.Items.Count - 1)
				{
					if (this.m_initialized && this.fnCanModify != null && !this.fnCanModify())
					{
						return;
					}
					Order order = (Order)this.m_orderbyList.SelectedItems[0].Tag;
					bool @checked = this.m_orderbyList.SelectedItems[0].Checked;
					this.m_orderbyList.Items.RemoveAt(selectedIndex);
					ListViewItem listViewItem = new ListViewItem(new string[]
					{
						order.Keyword,
						order.IsAscending ? "Ascending" : "Descending"
					});
					listViewItem.Tag = order;
					listViewItem.Checked = @checked;
					listViewItem.Selected = true;
					this.m_orderbyList.Items.Insert(selectedIndex + 1, listViewItem);
					this.m_orderbyList.Focus();
					listViewItem.Focused = true;
					this.OnAqlChanged();
				}
			}
		}
		/// <summary>
		/// Opens the direction menu only for exactly one selected item and ticks its current
		/// direction; any other selection cancels the opening.
		/// </summary>
		private void m_roderMenus_Opening(object sender, CancelEventArgs e)
		{
			if (this.m_orderbyList.SelectedItems.Count == 1)
			{
				Order order = (Order)this.m_orderbyList.SelectedItems[0].Tag;
				this.m_orderMenuAsce.Checked = order.IsAscending;
				this.m_orderMenuDesc.Checked = !order.IsAscending;
				return;
			}
			e.Cancel = true;
		}
		/// <summary>
		/// Order is a value type (it is used as Order?), so the changed copy has to be written back
		/// to Tag or the Aql getter would still read the old direction.
		/// </summary>
		private void m_orderMenuAsce_Click(object sender, EventArgs e)
		{
			if (this.m_orderbyList.SelectedItems.Count == 1)
			{
				if (this.m_initialized && this.fnCanModify != null && !this.fnCanModify())
				{
					return;
				}
				ListViewItem listViewItem = this.m_orderbyList.SelectedItems[0];
				Order order = (Order)listViewItem.Tag;
				order.IsAscending = true;
				listViewItem.Tag = order;
				listViewItem.SubItems[1].Text = "Ascending";
				this.OnAqlChanged();
			}
		}
		/// <summary>
		/// Mirror of m_orderMenuAsce_Click that sets descending.
		/// </summary>
		private void m_orderMenuDesc_Click(object sender, EventArgs e)
		{
			if (this.m_orderbyList.SelectedItems.Count == 1)
			{
				if (this.m_initialized && this.fnCanModify != null && !this.fnCanModify())
				{
					return;
				}
				ListViewItem listViewItem = this.m_orderbyList.SelectedItems[0];
				Order order = (Order)listViewItem.Tag;
				order.IsAscending = false;
				listViewItem.Tag = order;
				listViewItem.SubItems[1].Text = "Descending";
				this.OnAqlChanged();
			}
		}
		/// <summary>
		/// In restricted mode, removal is disabled as soon as any selected item is the auditstore
		/// criterion, matched case-insensitively, which keeps the store restriction in the query.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
		private void CriteriaList_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.m_btnEditCriteria.Enabled = (this.m_allowModify && this.m_criteriaList.SelectedItems.Count == 1);
			this.m_btnRemoveCriteria.Enabled = (this.m_allowModify && this.m_criteriaList.SelectedItems.Count > 0);
			if (this.m_auditStoreRestricted)
			{
				foreach (object obj in this.m_criteriaList.SelectedItems)
				{
					Filter filter = (Filter)((ListViewItem)obj).Tag;
					Predicate predicate = filter is NotFilter ? ((Predicate)((NotFilter)filter).Filter) : ((Predicate)filter);
					if (string.Equals(predicate.Factory.Keyword, "auditstore", StringComparison.OrdinalIgnoreCase))
					{
						this.m_btnRemoveCriteria.Enabled = false;
						return;
					}
				}
			}
		}
		/// <summary>
		/// A null filter passes. Rejects, with an error box, a criterion whose display string
		/// starts with "group" when its user-facing text has no '@'.
		/// </summary>
		private bool IsValidGroupCriteria(Filter filter)
		{
			bool result = true;
			if (filter != null)
			{
				Predicate predicateFromFilter = AqlBuilder.GetPredicateFromFilter(filter);
				string text = predicateFromFilter.ToAqlDisplayString(false);
				string displayText = AqlBuilder.ConvertToDisplayString(predicateFromFilter.Factory.Keyword, predicateFromFilter.Factory.KeywordCriteriaDisplay, text);
				if (text.StartsWith("group", StringComparison.OrdinalIgnoreCase) && !displayText.Contains("@"))
				{
					MessageBox.ShowError("Group name must be in UPN format\n\ne.g. group1@company.example");
					result = false;
				}
			}
			return result;
		}
		/// <summary>
		/// Needs at least one checked type; the dialog opens with no existing filter. On OK the
		/// filter is checked by IsValidGroupCriteria, appended, and the list is regrouped before
		/// AqlChanged is raised.
		/// </summary>
		private void AddCriteriaHandler(object sender, EventArgs e)
		{
			if (this.m_initialized && this.fnCanModify != null && !this.fnCanModify())
			{
				return;
			}
			if (this.ValidateSelectedTypes())
			{
				AddCriteria addCriteria = new AddCriteria(this.GetSelectedTargetTypes(), null, this.m_connection, this.m_allowedAuditStores, this.m_addGroupCriteria);
				if (addCriteria.ShowDialog() == DialogResult.OK)
				{
					if (addCriteria.Filter != null)
					{
						Log.Verbose("Where clause: {0}", new object[]
						{
							addCriteria.Filter.GetWhereClause()
						});
					}
					Filter filter = addCriteria.Filter;
					if (!this.IsValidGroupCriteria(filter))
					{
						return;
					}
					ListViewItem listViewItem = new ListViewItem();
					listViewItem.Tag = filter;
					this.m_criteriaList.Items.Add(listViewItem);
					this.UpdateCriteriaList();
					this.OnAqlChanged();
					return;
				}
			}
			else
			{
				MessageBox.ShowWarning(Resources.NO_SESSION_TYPE_SELECTED);
			}
		}
		/// <summary>
		/// Opens the dialog prefilled with the selected filter; on OK with a non-null, valid result
		/// the item is replaced at the same index before regrouping, so a null result leaves the
		/// list as it was.
		/// </summary>
		private void EditCriteriaHandler(object sender, EventArgs e)
		{
			if (this.m_criteriaList.SelectedIndices.Count == 1)
			{
				if (this.m_initialized && this.fnCanModify != null && !this.fnCanModify())
				{
					return;
				}
				int selectedIndex = this.m_criteriaList.SelectedIndices[0];
				Filter filter = (Filter)this.m_criteriaList.Items[selectedIndex].Tag;
				if (filter != null)
				{
					Log.Verbose("Selected filter where clause: {0}", new object[]
					{
						filter.GetWhereClause()
					});
				}
				AddCriteria addCriteria = new AddCriteria(this.GetSelectedTargetTypes(), filter, this.m_connection, this.m_allowedAuditStores, this.m_addGroupCriteria);
				addCriteria.Text = Resources.EDIT_CRITERIA_TITLE;
				if (addCriteria.ShowDialog() == DialogResult.OK)
				{
					Filter editedFilter = addCriteria.Filter;
					if (editedFilter != null)
					{
						if (!this.IsValidGroupCriteria(editedFilter))
						{
							return;
						}
						Log.Verbose("Updated filter where clause: {0}", new object[]
						{
							editedFilter.GetWhereClause()
						});
						ListViewItem listViewItem = new ListViewItem();
						listViewItem.Tag = editedFilter;
						this.m_criteriaList.Items[selectedIndex] = listViewItem;
						this.UpdateCriteriaList();
						this.OnAqlChanged();
					}
				}
			}
		}
		/// <summary>
		/// Item activation edits only while modification is allowed, since it does not go through
		/// the button's enabled state.
		/// </summary>
		private void CriteriaList_ItemActivate(object sender, EventArgs e)
		{
			if (!this.m_allowModify)
			{
				return;
			}
			this.EditCriteriaHandler(sender, e);
		}
		/// <summary>
		/// Removes every selected item; the list is regrouped and AqlChanged raised even when
		/// nothing was selected, but not after a veto.
		/// </summary>
		private void RemoveCriteriaHandler(object sender, EventArgs e)
		{
			if (this.m_criteriaList.SelectedItems.Count > 0)
			{
				if (this.m_initialized && this.fnCanModify != null && !this.fnCanModify())
				{
					return;
				}
				foreach (object obj in this.m_criteriaList.SelectedItems)
				{
					((ListViewItem)obj).Remove();
				}
			}
			this.UpdateCriteriaList();
			this.OnAqlChanged();
		}
		/// <summary>
		/// Rebuilds all items grouped by factory keyword, keeping relative order inside a group;
		/// every item after the first in a group gets an "  or " prefix. Filters user=a, host=h,
		/// user=b show as user=a and "  or user=b" together, with host=h in its own group. Tags
		/// keep the Filter objects that the Aql getter reads.
		/// </summary>
		private void UpdateCriteriaList()
		{
			IList<Filter> filters = new List<Filter>();
			foreach (ListViewItem listViewItem in this.m_criteriaList.Items)
			{
				filters.Add((Filter)listViewItem.Tag);
			}
			IDictionary<string, IList<Filter>> filtersByKeyword = new Dictionary<string, IList<Filter>>();
			foreach (Filter filter in filters)
			{
				string keyword = AqlBuilder.GetPredicateFromFilter(filter).Factory.Keyword;
				if (!filtersByKeyword.ContainsKey(keyword))
				{
					IList<Filter> keywordFilters = new List<Filter>();
					keywordFilters.Add(filter);
					filtersByKeyword.Add(keyword, keywordFilters);
				}
				else
				{
					filtersByKeyword[keyword].Add(filter);
				}
			}
			try
			{
				// ResumeLayout sits in finally so layout resumes even if rendering a filter
				// throws.
				this.m_criteriaList.SuspendLayout();
				this.m_criteriaList.Items.Clear();
				foreach (KeyValuePair<string, IList<Filter>> keywordGroup in filtersByKeyword)
				{
					bool first = true;
					foreach (Filter filter in keywordGroup.Value)
					{
						Predicate predicateFromFilter = AqlBuilder.GetPredicateFromFilter(filter);
						string text = string.Format(CultureInfo.InvariantCulture, (filter is NotFilter) ? "not({0})" : "{0}", new object[]
						{
							predicateFromFilter.ToAqlDisplayString(false)
						});
						if (!first)
						{
							text = string.Format(CultureInfo.InvariantCulture, "  or {0}", new object[]
							{
								text
							});
						}
						ListViewItem criteriaItem = new ListViewItem(AqlBuilder.ConvertToDisplayString(predicateFromFilter.Factory.Keyword, predicateFromFilter.Factory.KeywordCriteriaDisplay, text));
						criteriaItem.Tag = filter;
						this.m_criteriaList.Items.Add(criteriaItem);
						first = false;
					}
				}
			}
			finally
			{
				this.m_criteriaList.ResumeLayout();
			}
		}
		/// <summary>
		/// Unwraps one NotFilter level; a Filter that is neither gives null, and a NotFilter whose
		/// inner filter is not a Predicate throws InvalidCastException.
		/// </summary>
		public static Predicate GetPredicateFromFilter(Filter filter)
		{
			if (filter is NotFilter)
			{
				return (Predicate)((NotFilter)filter).Filter;
			}
			return filter as Predicate;
		}
		/// <summary>
		/// Replaces the first occurrence of keyword with its display label: keyword user, label
		/// User name and text user=bob give User name=bob. If keyword is absent, IndexOf returns -1
		/// and Substring throws ArgumentOutOfRangeException.
		/// </summary>
		public static string ConvertToDisplayString(string keyword, string keywordCriteriaDisplay, string text)
		{
			int keywordIndex = text.IndexOf(keyword);
			return text.Substring(0, keywordIndex) + keywordCriteriaDisplay + text.Substring(keywordIndex + keyword.Length);
		}
		/// <summary>
		/// Releases the designer container, which owns the order context menu.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Builds the child controls and applies localized resources; the builder panel stacks
		/// types, groups, orders and criteria in rows 0 to 3, and Load is wired to DialogLoaded.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(AqlBuilder));
			this.label1 = new Label();
			this.label2 = new Label();
			this.label8 = new Label();
			this.m_queryText = new TextBox();
			this.m_btnMoveupGroup = new Button();
			this.m_btnMovedownGroup = new Button();
			this.label3 = new Label();
			this.m_btnAddCriteria = new Button();
			this.m_btnEditCriteria = new Button();
			this.m_btnRemoveCriteria = new Button();
			this.m_criteriaList = new ListView();
			this.columnHeader1 = new ColumnHeader();
			this.m_criteriaPanel = new Panel();
			this.m_orderByPanel = new Panel();
			this.m_orderbyList = new ListView();
			this.m_orderNameColumn = new ColumnHeader();
			this.m_sortOrderColumn = new ColumnHeader();
			this.m_roderMenus = new ContextMenuStrip(this.components);
			this.m_orderMenuAsce = new ToolStripMenuItem();
			this.m_orderMenuDesc = new ToolStripMenuItem();
			this.m_btnMovedownOrder = new Button();
			this.label4 = new Label();
			this.m_btnMoveupOrder = new Button();
			this.m_queryTextPanel = new Panel();
			this.m_chkOrLogic = new CheckBox();
			this.m_groupByPanel = new Panel();
			this.m_groupbyList = new ListView();
			this.Group = new ColumnHeader();
			this.m_typePanel = new Panel();
			this.m_typeList = new ListView();
			this.Type = new ColumnHeader();
			this.m_builderPanel = new TableLayoutPanel();
			this.m_criteriaPanel.SuspendLayout();
			this.m_orderByPanel.SuspendLayout();
			this.m_roderMenus.SuspendLayout();
			this.m_queryTextPanel.SuspendLayout();
			this.m_groupByPanel.SuspendLayout();
			this.m_typePanel.SuspendLayout();
			this.m_builderPanel.SuspendLayout();
			base.SuspendLayout();
			componentResourceManager.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			componentResourceManager.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			componentResourceManager.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			componentResourceManager.ApplyResources(this.m_queryText, "m_queryText");
			this.m_queryText.Name = "m_queryText";
			componentResourceManager.ApplyResources(this.m_btnMoveupGroup, "m_btnMoveupGroup");
			this.m_btnMoveupGroup.Name = "m_btnMoveupGroup";
			this.m_btnMoveupGroup.UseVisualStyleBackColor = true;
			this.m_btnMoveupGroup.Click += new EventHandler(this.GroupMoveUpHandler);
			componentResourceManager.ApplyResources(this.m_btnMovedownGroup, "m_btnMovedownGroup");
			this.m_btnMovedownGroup.Name = "m_btnMovedownGroup";
			this.m_btnMovedownGroup.UseVisualStyleBackColor = true;
			this.m_btnMovedownGroup.Click += new EventHandler(this.GroupMoveDownHandler);
			componentResourceManager.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			componentResourceManager.ApplyResources(this.m_btnAddCriteria, "m_btnAddCriteria");
			this.m_btnAddCriteria.Name = "m_btnAddCriteria";
			this.m_btnAddCriteria.UseVisualStyleBackColor = true;
			this.m_btnAddCriteria.Click += new EventHandler(this.AddCriteriaHandler);
			componentResourceManager.ApplyResources(this.m_btnEditCriteria, "m_btnEditCriteria");
			this.m_btnEditCriteria.Name = "m_btnEditCriteria";
			this.m_btnEditCriteria.UseVisualStyleBackColor = true;
			this.m_btnEditCriteria.Click += new EventHandler(this.EditCriteriaHandler);
			componentResourceManager.ApplyResources(this.m_btnRemoveCriteria, "m_btnRemoveCriteria");
			this.m_btnRemoveCriteria.Name = "m_btnRemoveCriteria";
			this.m_btnRemoveCriteria.UseVisualStyleBackColor = true;
			this.m_btnRemoveCriteria.Click += new EventHandler(this.RemoveCriteriaHandler);
			componentResourceManager.ApplyResources(this.m_criteriaList, "m_criteriaList");
			this.m_criteriaList.Columns.AddRange(new ColumnHeader[]
			{
				this.columnHeader1
			});
			this.m_criteriaList.FullRowSelect = true;
			this.m_criteriaList.HideSelection = false;
			this.m_criteriaList.Name = "m_criteriaList";
			this.m_criteriaList.UseCompatibleStateImageBehavior = false;
			this.m_criteriaList.View = View.Details;
			this.m_criteriaList.ItemActivate += new EventHandler(this.CriteriaList_ItemActivate);
			this.m_criteriaList.SelectedIndexChanged += new EventHandler(this.CriteriaList_SelectedIndexChanged);
			componentResourceManager.ApplyResources(this.columnHeader1, "columnHeader1");
			componentResourceManager.ApplyResources(this.m_criteriaPanel, "m_criteriaPanel");
			this.m_criteriaPanel.Controls.Add(this.label3);
			this.m_criteriaPanel.Controls.Add(this.m_btnAddCriteria);
			this.m_criteriaPanel.Controls.Add(this.m_btnEditCriteria);
			this.m_criteriaPanel.Controls.Add(this.m_btnRemoveCriteria);
			this.m_criteriaPanel.Controls.Add(this.m_criteriaList);
			this.m_criteriaPanel.Name = "m_criteriaPanel";
			componentResourceManager.ApplyResources(this.m_orderByPanel, "m_orderByPanel");
			this.m_orderByPanel.Controls.Add(this.m_orderbyList);
			this.m_orderByPanel.Controls.Add(this.m_btnMovedownOrder);
			this.m_orderByPanel.Controls.Add(this.label4);
			this.m_orderByPanel.Controls.Add(this.m_btnMoveupOrder);
			this.m_orderByPanel.Name = "m_orderByPanel";
			componentResourceManager.ApplyResources(this.m_orderbyList, "m_orderbyList");
			this.m_orderbyList.CheckBoxes = true;
			this.m_orderbyList.Columns.AddRange(new ColumnHeader[]
			{
				this.m_orderNameColumn,
				this.m_sortOrderColumn
			});
			this.m_orderbyList.ContextMenuStrip = this.m_roderMenus;
			this.m_orderbyList.FullRowSelect = true;
			this.m_orderbyList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.m_orderbyList.HideSelection = false;
			this.m_orderbyList.MultiSelect = false;
			this.m_orderbyList.Name = "m_orderbyList";
			this.m_orderbyList.UseCompatibleStateImageBehavior = false;
			this.m_orderbyList.View = View.Details;
			this.m_orderbyList.ItemChecked += new ItemCheckedEventHandler(this.OrderbyList_ItemCheck);
			this.m_orderbyList.SelectedIndexChanged += new EventHandler(this.OrderbyList_SelectedIndexChanged);
			componentResourceManager.ApplyResources(this.m_orderNameColumn, "m_orderNameColumn");
			componentResourceManager.ApplyResources(this.m_sortOrderColumn, "m_sortOrderColumn");
			this.m_roderMenus.Items.AddRange(new ToolStripItem[]
			{
				this.m_orderMenuAsce,
				this.m_orderMenuDesc
			});
			this.m_roderMenus.Name = "m_roderMenus";
			componentResourceManager.ApplyResources(this.m_roderMenus, "m_roderMenus");
			this.m_roderMenus.Opening += new CancelEventHandler(this.m_roderMenus_Opening);
			this.m_orderMenuAsce.Name = "m_orderMenuAsce";
			componentResourceManager.ApplyResources(this.m_orderMenuAsce, "m_orderMenuAsce");
			this.m_orderMenuAsce.Click += new EventHandler(this.m_orderMenuAsce_Click);
			this.m_orderMenuDesc.Name = "m_orderMenuDesc";
			componentResourceManager.ApplyResources(this.m_orderMenuDesc, "m_orderMenuDesc");
			this.m_orderMenuDesc.Click += new EventHandler(this.m_orderMenuDesc_Click);
			componentResourceManager.ApplyResources(this.m_btnMovedownOrder, "m_btnMovedownOrder");
			this.m_btnMovedownOrder.Name = "m_btnMovedownOrder";
			this.m_btnMovedownOrder.UseVisualStyleBackColor = true;
			this.m_btnMovedownOrder.Click += new EventHandler(this.OrderMoveDownHandler);
			componentResourceManager.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			componentResourceManager.ApplyResources(this.m_btnMoveupOrder, "m_btnMoveupOrder");
			this.m_btnMoveupOrder.Name = "m_btnMoveupOrder";
			this.m_btnMoveupOrder.UseVisualStyleBackColor = true;
			this.m_btnMoveupOrder.Click += new EventHandler(this.OrderMoveUpHandler);
			this.m_queryTextPanel.Controls.Add(this.m_chkOrLogic);
			this.m_queryTextPanel.Controls.Add(this.m_queryText);
			this.m_queryTextPanel.Controls.Add(this.label8);
			componentResourceManager.ApplyResources(this.m_queryTextPanel, "m_queryTextPanel");
			this.m_queryTextPanel.Name = "m_queryTextPanel";
			componentResourceManager.ApplyResources(this.m_chkOrLogic, "m_chkOrLogic");
			this.m_chkOrLogic.Name = "m_chkOrLogic";
			componentResourceManager.ApplyResources(this.m_groupByPanel, "m_groupByPanel");
			this.m_groupByPanel.Controls.Add(this.m_groupbyList);
			this.m_groupByPanel.Controls.Add(this.m_btnMovedownGroup);
			this.m_groupByPanel.Controls.Add(this.m_btnMoveupGroup);
			this.m_groupByPanel.Controls.Add(this.label2);
			this.m_groupByPanel.Name = "m_groupByPanel";
			componentResourceManager.ApplyResources(this.m_groupbyList, "m_groupbyList");
			this.m_groupbyList.CheckBoxes = true;
			this.m_groupbyList.Columns.AddRange(new ColumnHeader[]
			{
				this.Group
			});
			this.m_groupbyList.FullRowSelect = true;
			this.m_groupbyList.HeaderStyle = ColumnHeaderStyle.None;
			this.m_groupbyList.HideSelection = false;
			this.m_groupbyList.MultiSelect = false;
			this.m_groupbyList.Name = "m_groupbyList";
			this.m_groupbyList.UseCompatibleStateImageBehavior = false;
			this.m_groupbyList.View = View.Details;
			this.m_groupbyList.ItemChecked += new ItemCheckedEventHandler(this.GroupbyList_ItemCheck);
			this.m_groupbyList.SelectedIndexChanged += new EventHandler(this.GroupbyList_SelectedIndexChanged);
			componentResourceManager.ApplyResources(this.Group, "Group");
			componentResourceManager.ApplyResources(this.m_typePanel, "m_typePanel");
			this.m_typePanel.Controls.Add(this.m_typeList);
			this.m_typePanel.Controls.Add(this.label1);
			this.m_typePanel.Name = "m_typePanel";
			componentResourceManager.ApplyResources(this.m_typeList, "m_typeList");
			this.m_typeList.CheckBoxes = true;
			this.m_typeList.Columns.AddRange(new ColumnHeader[]
			{
				this.Type
			});
			this.m_typeList.FullRowSelect = true;
			this.m_typeList.HeaderStyle = ColumnHeaderStyle.None;
			this.m_typeList.MultiSelect = false;
			this.m_typeList.Name = "m_typeList";
			this.m_typeList.UseCompatibleStateImageBehavior = false;
			this.m_typeList.View = View.Details;
			this.m_typeList.ItemChecked += new ItemCheckedEventHandler(this.TypeList_ItemCheck);
			componentResourceManager.ApplyResources(this.Type, "Type");
			componentResourceManager.ApplyResources(this.m_builderPanel, "m_builderPanel");
			this.m_builderPanel.Controls.Add(this.m_criteriaPanel, 0, 3);
			this.m_builderPanel.Controls.Add(this.m_orderByPanel, 0, 2);
			this.m_builderPanel.Controls.Add(this.m_groupByPanel, 0, 1);
			this.m_builderPanel.Controls.Add(this.m_typePanel, 0, 0);
			this.m_builderPanel.Name = "m_builderPanel";
			componentResourceManager.ApplyResources(this, "$this");
			base.AutoScaleMode = AutoScaleMode.Font;
			base.Controls.Add(this.m_builderPanel);
			base.Controls.Add(this.m_queryTextPanel);
			base.Name = "AqlBuilder";
			base.Load += new EventHandler(this.DialogLoaded);
			this.m_criteriaPanel.ResumeLayout(false);
			this.m_criteriaPanel.PerformLayout();
			this.m_orderByPanel.ResumeLayout(false);
			this.m_orderByPanel.PerformLayout();
			this.m_roderMenus.ResumeLayout(false);
			this.m_queryTextPanel.ResumeLayout(false);
			this.m_queryTextPanel.PerformLayout();
			this.m_groupByPanel.ResumeLayout(false);
			this.m_groupByPanel.PerformLayout();
			this.m_typePanel.ResumeLayout(false);
			this.m_typePanel.PerformLayout();
			this.m_builderPanel.ResumeLayout(false);
			base.ResumeLayout(false);
		}
	}
}
