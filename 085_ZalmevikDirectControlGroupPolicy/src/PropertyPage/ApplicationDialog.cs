/*
 * Edits one application rule in a list: an allow or deny choice plus either a package name or a
 * signature, kept in one of two text boxes. Initialize fills in default data keys, then registers
 * list columns and data keys with the base PluginListItemDialog, so its call order matters: the
 * key properties must be set before it runs. The stored value always travels through m_value.
 * ParseEncodedValue copies it out to the active box, and ValidateData copies the active box back
 * into m_value before checking for duplicates.
 */
using System;
using System.Collections.Generic;
using static System.Linq.Enumerable;

using System.ComponentModel;
using System.Windows.Forms;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    /// <summary>
    /// Dialog box for editing item within package dialog.
    /// </summary>
    public class ApplicationDialog : PluginListItemDialog
    {
        #region Data Keys
        /// <summary>
        /// The same strings appear as literals in Initialize's Register call, so changing these
        /// constants alone does not change what is stored under AllowKey.
        /// </summary>
        public const string DATA_VALUE_ALLOW_TRUE = "1";
        public const string DATA_VALUE_ALLOW_FALSE = "0";

        /// <summary>
        /// Stored under TypeKey: NAME marks a package name and SIG a signature, in the same order
        /// as the option buttons passed with them in Initialize.
        /// </summary>
        public const string DATA_VALUE_TYPE_NAME = "NAME";
        public const string DATA_VALUE_TYPE_SIG = "SIG";

        #endregion

        /// <summary>
        /// Data key of allow flag.
        /// </summary>
        public string AllowKey { get; set; }

        /// <summary>
        /// Data key of package name.
        /// </summary>
        public string ValueKey { get; set; }

        /// <summary>
        /// Data key of application type.
        /// </summary>
        public string TypeKey { get; set; }

        /// <summary>
        /// Display values of the allow and deny options.
        /// </summary>
        public IList<string> AllowDisplayValues { get; set; }

        public ApplicationDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialize method, register mapping information
        /// </summary>
        public void Initialize()
        {
            // Each default applies only when the caller left the key null, so custom key names
            // must be set before Initialize runs; setting them afterwards has no effect on what
            // was registered.
            AllowKey = AllowKey ?? "Allow";
            ValueKey = ValueKey ?? "Value";
            TypeKey = TypeKey ?? "Type";

            // Index 0 is the allow text and index 1 the deny text, matching the order of m_allow
            // and m_deny passed to RegisterColumn below.
            AllowDisplayValues = AllowDisplayValues ?? new string[] { m_allow.Text, m_deny.Text };

            // The package column is bound to m_value, not to m_name or m_signature, so the list
            // shows whichever of the two was copied into m_value by ValidateData.
            RegisterColumn(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_APPLICATION_COLUMN_PACKAGE, m_value);
            RegisterColumn(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_APPLICATION_COLUMN_ALLOW, new[] { m_allow, m_deny }, AllowDisplayValues);

            Register(ValueKey, m_value, "");
            // The value and control arrays are parallel, so element i of one pairs with element i
            // of the other: "1" with m_allow and "0" with m_deny, and for the type, NAME with
            // m_nameOption and SIG with m_signatureOption.
            Register(AllowKey, new[] { "1", "0" }, new[] { m_allow, m_deny }, 0);
            Register(TypeKey, new[] { DATA_VALUE_TYPE_NAME, DATA_VALUE_TYPE_SIG }, new[] { m_nameOption, m_signatureOption }, 0);
        }


        /// <summary>
        /// Window title
        /// </summary>
        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>
        /// Update the display text to the original value when making a change.
        /// </summary>
        /// <param name="encodedValue">Original value</param>
        protected override void ParseEncodedValue(string encodedValue)
        {
            // The base call runs first so the type option and m_value already hold the stored
            // item. For example, a stored type SIG with value "abc" puts "abc" in the signature
            // box and clears the name box.
            base.ParseEncodedValue(encodedValue);

            // If neither option ends up checked, both boxes keep whatever text they already had.
            if (m_nameOption.Checked)
            {
                m_name.Text = m_value.Text;
                m_signature.Text = "";
            }

            if (m_signatureOption.Checked)
            {
                m_signature.Text = m_value.Text;
                m_name.Text = "";
            }
        }

        /// <summary>
        /// Verify the validity of the information entered by the dialog.
        /// </summary>
        /// <returns>true if validation is passed.</returns>
        protected override bool ValidateData()
        {
            // Test if package name is empty
            if (m_nameOption.Checked && m_name.Text.Length == 0)
            {
                Focus(m_name);
                MessageBox.ShowError(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_APP_VALIDATE_NAME_EMPTY);
                return false;
            }

            // This runs only after the empty check, so an empty name gets the empty-name message
            // rather than the invalid-format one.
            if (m_nameOption.Checked && !IsValidPackageNameWithWildcard(m_name.Text))
            {
                Focus(m_name);
                MessageBox.ShowError(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_APPLICATION_VALIDATE_PACKAGE_INVALID);
                return false;
            }

            // A signature is only checked for being non-empty; unlike a name, it gets no format
            // check.
            if (m_signatureOption.Checked && m_signature.Text.Length == 0) {
                Focus(m_signature);
                MessageBox.ShowError(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_APP_VALIDATE_SIGNATURE_EMPTY);
                return false;
            }

            // m_value is updated here even if a duplicate check below then fails, so after a
            // rejected attempt it holds the latest input.
            if (m_nameOption.Checked)
            {
                m_value.Text = m_name.Text;
            }
            else
            {
                m_value.Text = m_signature.Text;                
            }

            // Determine duplicate of package name
            if (m_nameOption.Checked && GetListItems().Any(i => !ReferenceEquals(i, ListItem) && string.Equals(i.Text, m_name.Text, StringComparison.CurrentCulture)))
            {
                // Another row's first-column text matched the name. The comparison is
                // culture-aware and case-sensitive, and ReferenceEquals skips the row being
                // edited, so saving an unchanged item is not treated as a duplicate of itself.
                Focus(m_name);
                MessageBox.ShowError(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_APPLICATION_VALIDATE_PACKAGE_DUPLICATE);
                return false;
            }

            // Determine duplicate of application signature
            if (m_signatureOption.Checked && GetListItems().Any(i => !ReferenceEquals(i, ListItem) && string.Equals(i.Text, m_signature.Text, StringComparison.CurrentCulture)))
            {
                // The check compares against the same first-column text as names, so a signature
                // equal to an existing package name's text is also rejected.
                Focus(m_signature);
                MessageBox.ShowError(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_APPLICATION_VALIDATE_APPLICATION_SIGNATURE_DUPLICATE);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The value set in radio button
        /// </summary>
        /// <returns></returns>
        private string radioChoice() {
            if (m_allow.Checked) {
                return "Allow";
            }
            else if (m_deny.Checked) {
                return "Disallow";
            }
            return "";
        }

        /// <summary>
        /// By switching the checked status of the radio button, the corresponding input box is activated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PackageTypeCheckedChanged(object sender, EventArgs e)
        {
            // Both options' CheckedChanged events call this handler, so after a switch the enabled
            // state matches whichever option ended up checked.
            m_name.Enabled = m_nameOption.Checked;
            m_signature.Enabled = m_signatureOption.Checked; ;
        }

        #region Designer generated code

        private IContainer components;
        private TextBox m_name;
        private RadioButton m_allow;
        private RadioButton m_deny;
        private Label m_allowDenyLabel;
        private RadioButton m_nameOption;
        private RadioButton m_signatureOption;
        private TextBox m_signature;
        private Panel m_allowPanel;
        private Panel m_packagePanel;
        private TextBox m_value;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout, captions and sizes come from the form's resources; m_value sits inside
        /// m_packagePanel alongside the name and signature inputs.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ApplicationDialog));
            this.m_name = new TextBox();
            this.m_allow = new RadioButton();
            this.m_deny = new RadioButton();
            this.m_allowDenyLabel = new Label();
            this.m_nameOption = new RadioButton();
            this.m_signatureOption = new RadioButton();
            this.m_signature = new TextBox();
            this.m_allowPanel = new Panel();
            this.m_packagePanel = new Panel();
            this.m_value = new TextBox();
            this.m_allowPanel.SuspendLayout();
            this.m_packagePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_name
            // 
            resources.ApplyResources(this.m_name, "m_name");
            this.m_name.Name = "m_name";
            // 
            // m_allow
            // 
            resources.ApplyResources(this.m_allow, "m_allow");
            this.m_allow.Name = "m_allow";
            this.m_allow.TabStop = true;
            this.m_allow.UseVisualStyleBackColor = true;
            // 
            // m_deny
            // 
            resources.ApplyResources(this.m_deny, "m_deny");
            this.m_deny.Name = "m_deny";
            this.m_deny.TabStop = true;
            this.m_deny.UseVisualStyleBackColor = true;
            // 
            // m_allowDenyLabel
            // 
            resources.ApplyResources(this.m_allowDenyLabel, "m_allowDenyLabel");
            this.m_allowDenyLabel.Name = "m_allowDenyLabel";
            // 
            // m_nameOption
            // 
            resources.ApplyResources(this.m_nameOption, "m_nameOption");
            this.m_nameOption.Name = "m_nameOption";
            this.m_nameOption.TabStop = true;
            this.m_nameOption.UseVisualStyleBackColor = true;
            this.m_nameOption.CheckedChanged += new EventHandler(this.PackageTypeCheckedChanged);
            // 
            // m_signatureOption
            // 
            resources.ApplyResources(this.m_signatureOption, "m_signatureOption");
            this.m_signatureOption.Name = "m_signatureOption";
            this.m_signatureOption.TabStop = true;
            this.m_signatureOption.UseVisualStyleBackColor = true;
            this.m_signatureOption.CheckedChanged += new EventHandler(this.PackageTypeCheckedChanged);
            // 
            // m_signature
            // 
            resources.ApplyResources(this.m_signature, "m_signature");
            this.m_signature.Name = "m_signature";
            // 
            // m_allowPanel
            // 
            this.m_allowPanel.Controls.Add(this.m_allow);
            this.m_allowPanel.Controls.Add(this.m_deny);
            this.m_allowPanel.Controls.Add(this.m_allowDenyLabel);
            resources.ApplyResources(this.m_allowPanel, "m_allowPanel");
            this.m_allowPanel.Name = "m_allowPanel";
            // 
            // m_packagePanel
            // 
            this.m_packagePanel.Controls.Add(this.m_signature);
            this.m_packagePanel.Controls.Add(this.m_name);
            this.m_packagePanel.Controls.Add(this.m_nameOption);
            this.m_packagePanel.Controls.Add(this.m_signatureOption);
            this.m_packagePanel.Controls.Add(this.m_value);
            resources.ApplyResources(this.m_packagePanel, "m_packagePanel");
            this.m_packagePanel.Name = "m_packagePanel";
            // 
            // m_value
            // 
            resources.ApplyResources(this.m_value, "m_value");
            this.m_value.Name = "m_value";
            // 
            // ApplicationDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_allowPanel);
            this.Controls.Add(this.m_packagePanel);
            this.Name = "ApplicationDialog";
            this.Controls.SetChildIndex(this.m_packagePanel, 0);
            this.Controls.SetChildIndex(this.m_allowPanel, 0);
            this.m_allowPanel.ResumeLayout(false);
            this.m_allowPanel.PerformLayout();
            this.m_packagePanel.ResumeLayout(false);
            this.m_packagePanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
