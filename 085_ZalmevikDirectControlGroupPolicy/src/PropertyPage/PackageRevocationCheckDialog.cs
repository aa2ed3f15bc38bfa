/*
 * Dialog for one list entry that pairs a package name with a revocation check level chosen by
 * three radio buttons. The constructor registers the name text box and the radio group both as
 * list columns and as stored values. ValidateData accepts the entry only for a non-empty name that
 * is well-formed or the wildcard, and unique.
 */
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public class PackageRevocationCheckDialog : PluginListItemDialog
    {
        /// <summary>
        /// The buttons match these strings by position: the button at index i stores
        /// REVOCATION_CHECK_SELECTION[i] and shows REVOCATION_CHECK_VALUES[i] in the list column.
        /// The button arrays below must keep this order.
        /// </summary>
        static readonly string[] REVOCATION_CHECK_SELECTION = new string[] { "0", "1", "2" };
        static readonly string[] REVOCATION_CHECK_VALUES = new string[] {
            "Disabled",
            "Enable CRL check",
            "Enable OCSP and CRL check",
        };

        const string VALUE_PACKAGE_NAME = "PackageName";
        const string VALUE_REVOCATION_CHECK = "RevocationCheck";

        System.ComponentModel.IContainer components;
        System.Windows.Forms.TextBox m_packageName;
        System.Windows.Forms.Label m_packageNameLabel;
        System.Windows.Forms.Label m_revocationCheckLabel;
        System.Windows.Forms.RadioButton m_disable;
        System.Windows.Forms.RadioButton m_crlCheck;
        System.Windows.Forms.RadioButton m_ocspCheck;

        public PackageRevocationCheckDialog()
        {
            InitializeComponent();

            RegisterColumn(Resources.POLICY_APP_REVOCATION_CHECK_COLUMN_PACKAGE_NAME, m_packageName);
            RegisterColumn(
                Resources.POLICY_APP_REVOCATION_CHECK_COLUMN_CHECK_STATUS,
                new RadioButton[] { m_disable, m_crlCheck, m_ocspCheck },
                REVOCATION_CHECK_VALUES);

            Register(VALUE_PACKAGE_NAME, m_packageName, "");
            // The last argument plays the part the empty string plays for the name: index 0, the
            // Disabled entry.
            Register(
                VALUE_REVOCATION_CHECK,
                REVOCATION_CHECK_SELECTION,
                new RadioButton[] { m_disable, m_crlCheck, m_ocspCheck },
                0);
        }

        protected override bool ValidateData()
        {
            if (m_packageName.Text.Length == 0)
            {
                this.Focus(m_packageName);
                MessageBox.ShowError(Resources.POLICY_APP_REVOCATION_CHECK_PACKAGE_NAME_EMPTY);
                return false;
            }

            // The single character "*" is accepted even though it fails IsValidPackageName.
            if (!IsValidPackageName(m_packageName.Text) && !m_packageName.Text.Equals("*"))
            {
                this.Focus(m_packageName);
                MessageBox.ShowError(Resources.POLICY_APP_REVOCATION_CHECK_PACKAGE_NAME_INVALID);
                return false;
            }

            // Compares against every other list entry and skips the one being edited, so saving it
            // unchanged passes. The match is case-sensitive under the current culture, so "App"
            // and "app" may coexist.
            if (this.GetListItems().Any(i => ((i != ListItem) && String.Equals(i.Text, m_packageName.Text, StringComparison.CurrentCulture))))
            {
                this.Focus(m_packageName);
                MessageBox.ShowError(Resources.POLICY_APP_REVOCATION_CHECK_PACKAGE_NAME_DUPLICATE);
                return false;
            }

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(PackageRevocationCheckDialog));
            this.m_packageName = new System.Windows.Forms.TextBox();
            this.m_packageNameLabel = new System.Windows.Forms.Label();
            this.m_revocationCheckLabel = new System.Windows.Forms.Label();
            this.m_disable = new System.Windows.Forms.RadioButton();
            this.m_crlCheck = new System.Windows.Forms.RadioButton();
            this.m_ocspCheck = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // m_packageName
            // 
            resources.ApplyResources(this.m_packageName, "m_packageName");
            this.m_packageName.Name = "m_packageName";
            // 
            // m_packageNameLabel
            // 
            resources.ApplyResources(this.m_packageNameLabel, "m_packageNameLabel");
            this.m_packageNameLabel.Name = "m_packageNameLabel";
            // 
            // m_revocationCheckLabel
            // 
            resources.ApplyResources(this.m_revocationCheckLabel, "m_revocationCheckLabel");
            this.m_revocationCheckLabel.Name = "m_revocationCheckLabel";
            // 
            // m_disable
            // 
            resources.ApplyResources(this.m_disable, "m_disable");
            this.m_disable.Name = "m_disable";
            this.m_disable.TabStop = true;
            this.m_disable.UseVisualStyleBackColor = true;
            // 
            // m_crlCheck
            // 
            resources.ApplyResources(this.m_crlCheck, "m_crlCheck");
            this.m_crlCheck.Name = "m_crlCheck";
            this.m_crlCheck.TabStop = true;
            this.m_crlCheck.UseVisualStyleBackColor = true;
            // 
            // m_ocspCheck
            // 
            resources.ApplyResources(this.m_ocspCheck, "m_ocspCheck");
            this.m_ocspCheck.Name = "m_ocspCheck";
            this.m_ocspCheck.TabStop = true;
            this.m_ocspCheck.UseVisualStyleBackColor = true;
            // 
            // PackageRevocationCheckDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_ocspCheck);
            this.Controls.Add(this.m_crlCheck);
            this.Controls.Add(this.m_disable);
            this.Controls.Add(this.m_revocationCheckLabel);
            this.Controls.Add(this.m_packageName);
            this.Controls.Add(this.m_packageNameLabel);
            this.Name = "PackageRevocationCheckDialog";
            this.Controls.SetChildIndex(this.m_packageNameLabel, 0);
            this.Controls.SetChildIndex(this.m_packageName, 0);
            this.Controls.SetChildIndex(this.m_revocationCheckLabel, 0);
            this.Controls.SetChildIndex(this.m_disable, 0);
            this.Controls.SetChildIndex(this.m_crlCheck, 0);
            this.Controls.SetChildIndex(this.m_ocspCheck, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
