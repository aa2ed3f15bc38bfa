extern alias gateway;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Logic.Api;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Zalmevik.DirectAudit.Common.Dialogs
{
    /// <summary>
    /// The AQL builder's add/edit criteria dialog. It offers the visible predicate keywords that
    /// every selected target type has, shows the criteria control that fits the keyword's
    /// factory, and on OK hands back the control's filter.
    /// </summary>
    public class AddCriteria : Form
    {
        private IDictionary<string, CriteriaBase> m_criteriaCtrls = new Dictionary<string, CriteriaBase>();
        private IDictionary<string, PredicateFactory> m_factories = new Dictionary<string, PredicateFactory>();
        private IList<TargetType> m_targetTypes;
        private Filter m_initFilter;
        private Connection m_connection;
        private IList<string> m_allowedAuditStores;
        private bool m_addGroupCriteria;
        private Filter m_filter;

        private Label label1;
        private ComboBox m_attrBox;
        private GroupBox m_criteriaGroupbox;
        private TableLayoutPanel m_criteriaTableLayoutPanel;
        private Label m_decription;
        private Button m_btnOK;
        private Button m_btnCancel;

        /// <summary>
        /// The filter the user built; null until OK is pressed.
        /// </summary>
        public Filter Filter
        {
            get { return m_filter; }
        }

        /// <summary>
        /// filter is null to add a criterion, or the criterion to edit.
        /// </summary>
        public AddCriteria(IList<TargetType> targetTypes, Filter filter, Connection connection, IList<string> allowedAuditStores, bool addGroupCriteria)
        {
            m_targetTypes = targetTypes;
            m_initFilter = filter;
            m_connection = connection;
            m_allowedAuditStores = allowedAuditStores;
            m_addGroupCriteria = addGroupCriteria;
            InitializeComponent();
        }

        private void AddCriteria_Load(object sender, EventArgs e)
        {
            Plugins plugins = new Plugins();
            // A keyword is offered only if every selected type has it. The factory of the first
            // type builds the predicate, as the builder's audit store restriction does.
            IDictionary<string, int> counts = new Dictionary<string, int>();
            foreach (TargetType type in m_targetTypes)
            {
                foreach (string key in plugins.GetPredicateFactoryKeys(type))
                {
                    int count;
                    counts.TryGetValue(key, out count);
                    counts[key] = count + 1;
                }
            }
            foreach (string key in plugins.GetPredicateFactoryKeys(m_targetTypes[0]))
            {
                if (counts[key] < m_targetTypes.Count)
                {
                    continue;
                }
                if (!m_addGroupCriteria && string.Equals(key, Keywords.Group, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // "event" + keyword is the event-column variant of a session keyword (the parser
                // switches to it for audit-event queries), so only the session keyword is offered.
                if (key.StartsWith("event", StringComparison.OrdinalIgnoreCase) && counts.ContainsKey(key.Substring(5)))
                {
                    continue;
                }
                PredicateFactory factory = plugins.CreatePredicateFactory(m_targetTypes[0].Keyword, key);
                if (factory == null || !factory.IsVisible || m_factories.ContainsKey(factory.KeywordDisplay))
                {
                    continue;
                }
                CriteriaBase ctrl = CreateCriteriaControl(factory);
                if (ctrl == null)
                {
                    continue;
                }
                ctrl.Dock = DockStyle.Fill;
                m_criteriaCtrls.Add(factory.KeywordDisplay, ctrl);
                m_factories.Add(factory.KeywordDisplay, factory);
                m_attrBox.Items.Add(factory.KeywordDisplay);
            }

            if (m_attrBox.Items.Count > 0)
            {
                m_attrBox.SelectedIndex = 0;
            }

            // Editing: select the filter's keyword and load the filter into its control.
            Predicate predicate = m_initFilter == null ? null : AqlBuilder.GetPredicateFromFilter(m_initFilter);
            if (predicate != null)
            {
                foreach (KeyValuePair<string, PredicateFactory> pair in m_factories)
                {
                    if (string.Equals(pair.Value.Keyword, predicate.Factory.Keyword, StringComparison.OrdinalIgnoreCase))
                    {
                        m_attrBox.SelectedItem = pair.Key;
                        m_criteriaCtrls[pair.Key].SetFilter(m_initFilter);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The control that edits a predicate of this factory's kind. Commands get the string
        /// control that suggests the audited commands; a restricted audit store cannot be negated.
        /// </summary>
        private CriteriaBase CreateCriteriaControl(PredicateFactory factory)
        {
            if (factory is StringPredicateFactory)
            {
                if (string.Equals(factory.Keyword, Keywords.Command, StringComparison.OrdinalIgnoreCase) && m_connection != null)
                {
                    return new AutoCompletionCommandStringCriteria((StringPredicateFactory)factory, m_connection);
                }
                bool hideNegation = string.Equals(factory.Keyword, Keywords.AuditStore, StringComparison.OrdinalIgnoreCase)
                    && m_allowedAuditStores != null && m_allowedAuditStores.Count > 0;
                return new StringCriteria((StringPredicateFactory)factory, hideNegation);
            }
            if (factory is NumberPredicateFactory)
            {
                return new NumberCriteria((NumberPredicateFactory)factory);
            }
            if (factory is EnumPredicateFactory)
            {
                return new EnumCriteria((EnumPredicateFactory)factory);
            }
            if (factory is DateTimePredicateFactory)
            {
                return new TimeCriteria((DateTimePredicateFactory)factory);
            }
            return null;
        }

        private void m_attrBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selected = m_attrBox.Text;
            m_decription.Text = m_factories[selected].KeywordDescription;
            // As in AddAlertCriteria, the control is kept when another keyword is picked, so its
            // values survive switching.
            m_criteriaTableLayoutPanel.Controls.Clear();
            m_criteriaTableLayoutPanel.Controls.Add(m_criteriaCtrls[selected], 0, 0);
            m_criteriaTableLayoutPanel.Controls.Add(m_decription, 0, 1);
        }

        private void m_btnOK_Click(object sender, EventArgs e)
        {
            if (m_attrBox.SelectedIndex < 0)
            {
                return;
            }
            CriteriaBase ctrl = m_criteriaCtrls[m_attrBox.Text];
            // The dialog stays open while the control's input is not valid.
            if (ctrl.ValidateCriteria())
            {
                m_filter = ctrl.GetFilter();
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void InitializeComponent()
        {
            label1 = new Label();
            m_attrBox = new ComboBox();
            m_criteriaGroupbox = new GroupBox();
            m_criteriaTableLayoutPanel = new TableLayoutPanel();
            m_decription = new Label();
            m_btnOK = new Button();
            m_btnCancel = new Button();
            m_criteriaGroupbox.SuspendLayout();
            m_criteriaTableLayoutPanel.SuspendLayout();
            SuspendLayout();

            label1.AutoSize = true;
            label1.Location = new Point(12, 15);
            label1.Name = "label1";
            label1.Text = "&Attribute:";

            m_attrBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_attrBox.Location = new Point(90, 12);
            m_attrBox.Name = "m_attrBox";
            m_attrBox.Size = new Size(330, 21);
            m_attrBox.SelectedIndexChanged += new EventHandler(m_attrBox_SelectedIndexChanged);

            m_criteriaGroupbox.Controls.Add(m_criteriaTableLayoutPanel);
            m_criteriaGroupbox.Location = new Point(12, 45);
            m_criteriaGroupbox.Name = "m_criteriaGroupbox";
            m_criteriaGroupbox.Size = new Size(408, 250);
            m_criteriaGroupbox.TabStop = false;
            m_criteriaGroupbox.Text = "Criteria";

            m_criteriaTableLayoutPanel.ColumnCount = 1;
            m_criteriaTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            m_criteriaTableLayoutPanel.RowCount = 2;
            m_criteriaTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            m_criteriaTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            m_criteriaTableLayoutPanel.Controls.Add(m_decription, 0, 1);
            m_criteriaTableLayoutPanel.Dock = DockStyle.Fill;
            m_criteriaTableLayoutPanel.Name = "m_criteriaTableLayoutPanel";

            m_decription.AutoSize = true;
            m_decription.MaximumSize = new Size(390, 0);
            m_decription.Name = "m_decription";

            m_btnOK.Location = new Point(264, 305);
            m_btnOK.Name = "m_btnOK";
            m_btnOK.Size = new Size(75, 23);
            m_btnOK.Text = "OK";
            m_btnOK.UseVisualStyleBackColor = true;
            m_btnOK.Click += new EventHandler(m_btnOK_Click);

            m_btnCancel.DialogResult = DialogResult.Cancel;
            m_btnCancel.Location = new Point(345, 305);
            m_btnCancel.Name = "m_btnCancel";
            m_btnCancel.Size = new Size(75, 23);
            m_btnCancel.Text = "Cancel";
            m_btnCancel.UseVisualStyleBackColor = true;

            AcceptButton = m_btnOK;
            CancelButton = m_btnCancel;
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(432, 340);
            Controls.Add(m_btnCancel);
            Controls.Add(m_btnOK);
            Controls.Add(m_criteriaGroupbox);
            Controls.Add(m_attrBox);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AddCriteria";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Add Criteria";
            Load += new EventHandler(AddCriteria_Load);
            m_criteriaGroupbox.ResumeLayout(false);
            m_criteriaTableLayoutPanel.ResumeLayout(false);
            m_criteriaTableLayoutPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
