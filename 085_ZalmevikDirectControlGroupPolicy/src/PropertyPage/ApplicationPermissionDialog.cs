/*
 * Edits one permission rule: a permission picked from a fixed drop-down, allow or deny, and a list
 * of package names with one name per line. Initialize sets default keys and registers with the
 * base dialog, so the list's first column holds the permission and its second column the allow
 * display text. ValidateData relies on that layout. It checks, in order, that the package list is
 * non-empty, that no other row has the same permission and state, that every name is valid, and
 * that no name also appears in a row with the same permission but the opposite state.
 */
using System;
using System.Collections.Generic;
using static System.Linq.Enumerable;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public class ApplicationPermissionDialog : PluginListItemDialog
    {
        public const string DATA_VALUE_ALLOW_TRUE = "1";
        public const string DATA_VALUE_ALLOW_FALSE = "0";

        public string AllowKey { get; set; }

        public string PermissionKey { get; set; }

        public string AppsKey { get; set; }

        public IList<string> AllowDisplayValues { get; set; }

        /// <summary>
        /// Lines are split on CRLF, the line break a multi-line TextBox produces; empty entries are
        /// dropped, so blank lines are ignored.
        /// </summary>
        readonly string[] SEPARATOR = new string[] { "\r\n" };

        public ApplicationPermissionDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialize method, register mapping information
        /// </summary>
        public void Initialize()
        {
            // Defaults apply only to keys still null, so custom key names must be set before this
            // call.
            AllowKey = AllowKey ?? "Allow";
            PermissionKey = PermissionKey ?? "Permission";
            AppsKey = AppsKey ?? "Apps";
            AllowDisplayValues = AllowDisplayValues ?? new string[] { m_allow.Text, m_deny.Text };

            RegisterColumn(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_APPLICATION_COLUMN_PERMISSION, m_permission);
            RegisterColumn(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_APPLICATION_COLUMN_ALLOW, new[] { m_allow, m_deny }, AllowDisplayValues);
            
            Register(AllowKey, new[] { "1", "0" }, new[] { m_allow, m_deny }, 0);
            // The delegate maps a combo index to the text of the item at that index, so the
            // permission is stored as text rather than as a number.
            Register(PermissionKey, new Func<int, string>(i => m_permission.Items[i] as string), m_permission, 0);
            Register(AppsKey, m_apps, "");
        }

        /// <summary>
        /// Window title
        /// </summary>
        public string Title
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        /// <summary>
        /// Verify the validity of the information entered by the dialog.
        /// </summary>
        /// <returns>true if validation is passed.</returns>
        protected override bool ValidateData()
        {
            // Test if package name is empty
            if (m_apps.Text.Length == 0)
            {
                // An empty box is rejected before any splitting, so an empty list never reaches
                // the validity or contradiction checks.
                Focus(m_apps);
                MessageBox.ShowError(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_APP_VALIDATE_NAME_EMPTY);
                return false;
            }

            // Determine duplicate of permission policy
            if (GetListItems().Any(i => !ReferenceEquals(i, ListItem) && string.Equals(i.Text, m_permission.Text, StringComparison.Ordinal) && string.Equals(i.SubItems[1].Text, GetAllowValue(), StringComparison.Ordinal)))
            {
                // Another row has the same permission and the same allow display text, both
                // compared ordinally. For example, with an existing row "X"/"Allow", a new "X" set
                // to allow stops here, while "X" set to deny moves on to the contradiction check.
                Focus(m_permission);
                MessageBox.ShowError(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_APPLICATION_VALIDATE_PERMISSION_STATE_DUPLICATE);
                return false;
            }
            // Test if package names are valid
            if (!IsValidPackageNames(m_apps.Text))
            {
                Focus(m_apps);
                MessageBox.ShowError(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_APPLICATION_VALIDATE_PACKAGES_INVALID);
                return false;
            }

            // Returns the first entered name that also appears in a row with the same permission
            // but the opposite state, or null when there is none.
            string packageName = GetContradictedPackageName(m_apps.Text);

            if (packageName != null)
            {
                Focus(m_apps);
                MessageBox.ShowError(String.Format(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_APPLICATION_VALIDATE_PACKAGES_CONTRADICTED, packageName));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the first row with the same permission and a different allow text is considered.
        /// Its apps entry is read by decoding the row's Tag, and names are matched exactly and
        /// case-sensitively. Example: if that row holds "a\r\nb" and the input is "b\r\nc", the
        /// result is "b".
        /// </summary>
        private string GetContradictedPackageName(string input)
        {
            string result = null;

            var contraditedListItem = this.GetListItems()   //通过已经存在的Allow, Deny权限
                .Where(i => !ReferenceEquals(i, ListItem)
                    && string.Equals(i.Text, m_permission.Text, StringComparison.Ordinal)
                    && !string.Equals(i.SubItems[1].Text, GetAllowValue(), StringComparison.Ordinal))
                .FirstOrDefault();

            if (contraditedListItem != null) //判断是否有已经存在的policy和当前选择的有冲突(冲突主要是第一选择的值作为key不能重复，其次相同名称的package |permission)
            {
                var pair = DecodeValues(contraditedListItem.Tag as string)
                    .Where(i => i.Key.Equals(AppsKey))
                    .FirstOrDefault();

                var input_arr = input.Split(SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                var packages_arr = pair.Value.Split(SEPARATOR, StringSplitOptions.RemoveEmptyEntries);

                foreach (var item in input_arr)
                {
                    if (packages_arr.Any(i => i.Equals(item)))
                    {
                        result = item;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// With a CRLF present, every non-blank line must pass and the first failure stops the
        /// loop; otherwise the whole string is checked as one name. For example, "a\r\n" splits to
        /// just "a".
        /// </summary>
        private bool IsValidPackageNames(string input)
        {
            bool result = true;
            if (input.Contains("\r\n"))
            {
                var packageNames = input.Split(SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
                foreach (var package in packageNames)
                {
                    if (!IsValidPackageNameWithWildcard(package))
                    {
                        result = false;
                        break;
                    }
                }
            }
            else
            {
                result = IsValidPackageNameWithWildcard(input);
            }

            return result;
        }

        /// <summary>
        /// Returns the display text rather than "1" or "0", because the list's second column shows
        /// display text; it returns empty when neither button is checked.
        /// </summary>
        private string GetAllowValue()
        {
            if (m_allow.Checked) { return this.AllowDisplayValues[0]; }
            else if (m_deny.Checked) { return this.AllowDisplayValues[1]; }
            else { return string.Empty; }
        }

        #region Designer generated code

        private IContainer components;
        private Label m_permissionLabel;
        private RadioButton m_allow;
        private RadioButton m_deny;
        private Label m_allowDenyLabel;
        private ComboBox m_permission;
        private Label m_appsLabel;
        private TextBox m_apps;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// DropDownList limits the permission to one of the 130 resource strings. AcceptsReturn
        /// lets Enter add a line in m_apps instead of closing the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ApplicationPermissionDialog));
            this.m_permissionLabel = new Label();
            this.m_allow = new RadioButton();
            this.m_deny = new RadioButton();
            this.m_allowDenyLabel = new Label();
            this.m_permission = new ComboBox();
            this.m_appsLabel = new Label();
            this.m_apps = new TextBox();
            this.SuspendLayout();
            // 
            // m_permissionLabel
            // 
            resources.ApplyResources(this.m_permissionLabel, "m_permissionLabel");
            this.m_permissionLabel.Name = "m_permissionLabel";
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
            // m_permission
            // 
            resources.ApplyResources(this.m_permission, "m_permission");
            this.m_permission.DropDownStyle = ComboBoxStyle.DropDownList;
            this.m_permission.FormattingEnabled = true;
            this.m_permission.Items.AddRange(new object[] {
            resources.GetString("m_permission.Items"),
            resources.GetString("m_permission.Items1"),
            resources.GetString("m_permission.Items2"),
            resources.GetString("m_permission.Items3"),
            resources.GetString("m_permission.Items4"),
            resources.GetString("m_permission.Items5"),
            resources.GetString("m_permission.Items6"),
            resources.GetString("m_permission.Items7"),
            resources.GetString("m_permission.Items8"),
            resources.GetString("m_permission.Items9"),
            resources.GetString("m_permission.Items10"),
            resources.GetString("m_permission.Items11"),
            resources.GetString("m_permission.Items12"),
            resources.GetString("m_permission.Items13"),
            resources.GetString("m_permission.Items14"),
            resources.GetString("m_permission.Items15"),
            resources.GetString("m_permission.Items16"),
            resources.GetString("m_permission.Items17"),
            resources.GetString("m_permission.Items18"),
            resources.GetString("m_permission.Items19"),
            resources.GetString("m_permission.Items20"),
            resources.GetString("m_permission.Items21"),
            resources.GetString("m_permission.Items22"),
            resources.GetString("m_permission.Items23"),
            resources.GetString("m_permission.Items24"),
            resources.GetString("m_permission.Items25"),
            resources.GetString("m_permission.Items26"),
            resources.GetString("m_permission.Items27"),
            resources.GetString("m_permission.Items28"),
            resources.GetString("m_permission.Items29"),
            resources.GetString("m_permission.Items30"),
            resources.GetString("m_permission.Items31"),
            resources.GetString("m_permission.Items32"),
            resources.GetString("m_permission.Items33"),
            resources.GetString("m_permission.Items34"),
            resources.GetString("m_permission.Items35"),
            resources.GetString("m_permission.Items36"),
            resources.GetString("m_permission.Items37"),
            resources.GetString("m_permission.Items38"),
            resources.GetString("m_permission.Items39"),
            resources.GetString("m_permission.Items40"),
            resources.GetString("m_permission.Items41"),
            resources.GetString("m_permission.Items42"),
            resources.GetString("m_permission.Items43"),
            resources.GetString("m_permission.Items44"),
            resources.GetString("m_permission.Items45"),
            resources.GetString("m_permission.Items46"),
            resources.GetString("m_permission.Items47"),
            resources.GetString("m_permission.Items48"),
            resources.GetString("m_permission.Items49"),
            resources.GetString("m_permission.Items50"),
            resources.GetString("m_permission.Items51"),
            resources.GetString("m_permission.Items52"),
            resources.GetString("m_permission.Items53"),
            resources.GetString("m_permission.Items54"),
            resources.GetString("m_permission.Items55"),
            resources.GetString("m_permission.Items56"),
            resources.GetString("m_permission.Items57"),
            resources.GetString("m_permission.Items58"),
            resources.GetString("m_permission.Items59"),
            resources.GetString("m_permission.Items60"),
            resources.GetString("m_permission.Items61"),
            resources.GetString("m_permission.Items62"),
            resources.GetString("m_permission.Items63"),
            resources.GetString("m_permission.Items64"),
            resources.GetString("m_permission.Items65"),
            resources.GetString("m_permission.Items66"),
            resources.GetString("m_permission.Items67"),
            resources.GetString("m_permission.Items68"),
            resources.GetString("m_permission.Items69"),
            resources.GetString("m_permission.Items70"),
            resources.GetString("m_permission.Items71"),
            resources.GetString("m_permission.Items72"),
            resources.GetString("m_permission.Items73"),
            resources.GetString("m_permission.Items74"),
            resources.GetString("m_permission.Items75"),
            resources.GetString("m_permission.Items76"),
            resources.GetString("m_permission.Items77"),
            resources.GetString("m_permission.Items78"),
            resources.GetString("m_permission.Items79"),
            resources.GetString("m_permission.Items80"),
            resources.GetString("m_permission.Items81"),
            resources.GetString("m_permission.Items82"),
            resources.GetString("m_permission.Items83"),
            resources.GetString("m_permission.Items84"),
            resources.GetString("m_permission.Items85"),
            resources.GetString("m_permission.Items86"),
            resources.GetString("m_permission.Items87"),
            resources.GetString("m_permission.Items88"),
            resources.GetString("m_permission.Items89"),
            resources.GetString("m_permission.Items90"),
            resources.GetString("m_permission.Items91"),
            resources.GetString("m_permission.Items92"),
            resources.GetString("m_permission.Items93"),
            resources.GetString("m_permission.Items94"),
            resources.GetString("m_permission.Items95"),
            resources.GetString("m_permission.Items96"),
            resources.GetString("m_permission.Items97"),
            resources.GetString("m_permission.Items98"),
            resources.GetString("m_permission.Items99"),
            resources.GetString("m_permission.Items100"),
            resources.GetString("m_permission.Items101"),
            resources.GetString("m_permission.Items102"),
            resources.GetString("m_permission.Items103"),
            resources.GetString("m_permission.Items104"),
            resources.GetString("m_permission.Items105"),
            resources.GetString("m_permission.Items106"),
            resources.GetString("m_permission.Items107"),
            resources.GetString("m_permission.Items108"),
            resources.GetString("m_permission.Items109"),
            resources.GetString("m_permission.Items110"),
            resources.GetString("m_permission.Items111"),
            resources.GetString("m_permission.Items112"),
            resources.GetString("m_permission.Items113"),
            resources.GetString("m_permission.Items114"),
            resources.GetString("m_permission.Items115"),
            resources.GetString("m_permission.Items116"),
            resources.GetString("m_permission.Items117"),
            resources.GetString("m_permission.Items118"),
            resources.GetString("m_permission.Items119"),
            resources.GetString("m_permission.Items120"),
            resources.GetString("m_permission.Items121"),
            resources.GetString("m_permission.Items122"),
            resources.GetString("m_permission.Items123"),
            resources.GetString("m_permission.Items124"),
            resources.GetString("m_permission.Items125"),
            resources.GetString("m_permission.Items126"),
            resources.GetString("m_permission.Items127"),
            resources.GetString("m_permission.Items128"),
            resources.GetString("m_permission.Items129")});
            this.m_permission.Name = "m_permission";
            // 
            // m_appsLabel
            // 
            resources.ApplyResources(this.m_appsLabel, "m_appsLabel");
            this.m_appsLabel.Name = "m_appsLabel";
            // 
            // m_apps
            // 
            this.m_apps.AcceptsReturn = true;
            resources.ApplyResources(this.m_apps, "m_apps");
            this.m_apps.Name = "m_apps";
            // 
            // ApplicationPermissionDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_apps);
            this.Controls.Add(this.m_permission);
            this.Controls.Add(this.m_deny);
            this.Controls.Add(this.m_allow);
            this.Controls.Add(this.m_allowDenyLabel);
            this.Controls.Add(this.m_appsLabel);
            this.Controls.Add(this.m_permissionLabel);
            this.Name = "ApplicationPermissionDialog";
            this.Controls.SetChildIndex(this.m_permissionLabel, 0);
            this.Controls.SetChildIndex(this.m_appsLabel, 0);
            this.Controls.SetChildIndex(this.m_allowDenyLabel, 0);
            this.Controls.SetChildIndex(this.m_allow, 0);
            this.Controls.SetChildIndex(this.m_deny, 0);
            this.Controls.SetChildIndex(this.m_permission, 0);
            this.Controls.SetChildIndex(this.m_apps, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
