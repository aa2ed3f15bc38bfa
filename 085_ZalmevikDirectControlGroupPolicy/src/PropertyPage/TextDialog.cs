/*
 * Provides a one-field text entry dialog for the value of a plugin list item. The constructor
 * registers the text box both as a list column and as a named field with an optional default
 * value. Properties let the caller set the caption, label, length limit, error texts and an extra
 * validator. ValidateData checks the entry in a fixed order (non-empty, not equal to another list
 * item, then the custom validator), showing the matching error and stopping at the first failure.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;

using System.ComponentModel;
using System.Drawing;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public class TextDialog : PluginListItemDialog
    {
        private string m_errValidatorMsg;
        private Func<string, bool> m_fieldTextValidator;
        private IContainer components;
        private Label m_fieldName;
        private TextBox m_field;
        private TableLayoutPanel m_layout;
        private string m_errMsgDuplicate = "Error: Repeated Entry";
        private string m_errMsgEmpty = "Error: Empty Field";

        public TextDialog(string fieldName = "data", string displayName = null, string defaultValue = null)
            : base()
        {
            this.InitializeComponent();
            // A null displayName falls back to the resource text used for the value column.
            displayName = displayName ?? UI.Properties.Resources.LIST_COLUMN_VALUE;
            this.RegisterColumn(displayName, this.m_field);
            this.Register(fieldName, this.m_field, defaultValue);
        }

        /// <summary>
        /// MaximumLength and MaxLength both read and write the same text box MaxLength.
        /// </summary>
        public Int32 MaximumLength
        {
            get
            {
                return this.m_field.MaxLength;
            }
            set
            {
                this.m_field.MaxLength = value;
            }
        }

        public String Title
        {
            get
            {
                return this.Text;
            }
            set
            {
                Text = value;
            }
        }

        public String FieldName
        {
            get
            {
                return this.m_fieldName.Text;
            }
            set
            {
                this.m_fieldName.Text = value;
            }
        }

        public String ErrMsgDuplicate
        {
            get
            {
                return m_errMsgDuplicate;
            }
            set
            {
                m_errMsgDuplicate = value;
            }
        }

        public String ErrMsgValidator
        {
            get
            {
                return m_errValidatorMsg;
            }
            set
            {
                m_errValidatorMsg = value;
            }
        }

        public String ErrMsgEmpty
        {
            get
            {
                return this.m_errMsgEmpty;
            }
            set
            {
                this.m_errMsgEmpty = value;
            }
        }

        public Int32 MaxLength
        {
            get
            {
                return this.m_field.MaxLength;
            }
            set
            {
                this.m_field.MaxLength = value;
            }
        }

        public Func<string, bool> FieldValidator
        {
            get
            {
                return this.m_fieldTextValidator;
            }
            set
            {
                this.m_fieldTextValidator = value;
            }
        }

        protected override bool ValidateData()
        {
            // Length 0 is the only emptiness test, so a value made only of spaces passes here.
            if (this.m_field.Text.Length == 0)
            {
                this.Focus(this.m_field);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(this.m_errMsgEmpty);
                return false;
            }

            // GetListItems supplies the current list, and the item being edited is skipped so that
            // saving it unchanged does not count as a repeat. The comparison is case-sensitive
            // under the current culture, so "abc" and "ABC" are treated as distinct.
            if (this.GetListItems.Invoke().Any(item => item != this.ListItem && String.Equals(item.Text, this.m_field.Text, StringComparison.CurrentCulture)))
            {
                this.Focus(this.m_field);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(this.m_errMsgDuplicate);
                return false;
            }

            if (this.m_fieldTextValidator != null && !this.m_fieldTextValidator.Invoke(this.m_field.Text))
            {
                // A failing validator with no ErrMsgValidator set rejects without any message, and
                // unlike the earlier checks it does not move focus to the field.
                if (this.m_errValidatorMsg != null)
                {
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(this.m_errValidatorMsg);
                }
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
            this.m_fieldName = new System.Windows.Forms.Label();
            this.m_field = new System.Windows.Forms.TextBox();
            this.m_layout = new System.Windows.Forms.TableLayoutPanel();
            this.m_layout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_fieldName
            // 
            this.m_fieldName.AutoSize = true;
            this.m_fieldName.Location = new System.Drawing.Point(3, 3);
            this.m_fieldName.Name = "m_fieldName";
            this.m_fieldName.Size = new System.Drawing.Size(47, 16);
            this.m_fieldName.TabIndex = 0;
            this.m_fieldName.Text = global::Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.LIST_COLUMN_VALUE;
            // 
            // m_field
            // 
            this.m_field.Location = new System.Drawing.Point(147, 3);
            this.m_field.Name = "m_field";
            this.m_field.Size = new System.Drawing.Size(196, 22);
            this.m_field.TabIndex = 1;
            // 
            // m_layout
            // 
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 28.65285F));
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 71.34715F));
            this.m_layout.Controls.Add(this.m_field, 1, 0);
            this.m_layout.Controls.Add(this.m_fieldName, 0, 0);
            this.m_layout.Location = new System.Drawing.Point(11, 7);
            this.m_layout.Name = "m_layout";
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_layout.Size = new System.Drawing.Size(346, 28);
            this.m_layout.TabIndex = 3;
            // 
            // TextDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_layout);
            this.Name = "TextDialog";
            this.Controls.SetChildIndex(this.m_layout, 0);
            this.m_layout.ResumeLayout(false);
            this.m_layout.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
