namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PluginListPanel
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginListPanel));
            this.m_valueLabel = new System.Windows.Forms.Label();
            this.m_list = new System.Windows.Forms.ListView();
            this.m_add = new System.Windows.Forms.Button();
            this.m_edit = new System.Windows.Forms.Button();
            this.m_remove = new System.Windows.Forms.Button();
            this.m_moveUp = new System.Windows.Forms.Button();
            this.m_moveDown = new System.Windows.Forms.Button();
            this.m_tablePanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_listPanel = new System.Windows.Forms.Panel();
            this.m_selectionPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_selectionLabel = new System.Windows.Forms.Label();
            this.m_selection = new System.Windows.Forms.ComboBox();
            this.m_tablePanel.SuspendLayout();
            this.m_listPanel.SuspendLayout();
            this.m_selectionPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_valueLabel
            // 
            resources.ApplyResources(this.m_valueLabel, "m_valueLabel");
            this.m_valueLabel.Name = "m_valueLabel";
            // 
            // m_list
            // 
            resources.ApplyResources(this.m_list, "m_list");
            this.m_list.FullRowSelect = true;
            this.m_list.HideSelection = false;
            this.m_list.Name = "m_list";
            this.m_list.UseCompatibleStateImageBehavior = false;
            this.m_list.View = System.Windows.Forms.View.Details;
            this.m_list.ItemActivate += new System.EventHandler(this.Edit_Click);
            this.m_list.SelectedIndexChanged += new System.EventHandler(this.List_SelectedIndexChanged);
            this.m_list.EnabledChanged += new System.EventHandler(this.ListEnabledChanged);
            // 
            // m_add
            // 
            resources.ApplyResources(this.m_add, "m_add");
            this.m_add.Name = "m_add";
            this.m_add.UseVisualStyleBackColor = true;
            this.m_add.Click += new System.EventHandler(this.Add_Click);
            // 
            // m_edit
            // 
            resources.ApplyResources(this.m_edit, "m_edit");
            this.m_edit.Name = "m_edit";
            this.m_edit.UseVisualStyleBackColor = true;
            this.m_edit.Click += new System.EventHandler(this.Edit_Click);
            // 
            // m_remove
            // 
            resources.ApplyResources(this.m_remove, "m_remove");
            this.m_remove.Name = "m_remove";
            this.m_remove.UseVisualStyleBackColor = true;
            this.m_remove.Click += new System.EventHandler(this.Remove_Click);
            // 
            // m_moveUp
            // 
            resources.ApplyResources(this.m_moveUp, "m_moveUp");
            this.m_moveUp.Name = "m_moveUp";
            this.m_moveUp.UseVisualStyleBackColor = true;
            this.m_moveUp.Click += new System.EventHandler(this.MoveUp_Click);
            // 
            // m_moveDown
            // 
            resources.ApplyResources(this.m_moveDown, "m_moveDown");
            this.m_moveDown.Name = "m_moveDown";
            this.m_moveDown.UseVisualStyleBackColor = true;
            this.m_moveDown.Click += new System.EventHandler(this.MoveDown_Click);
            // 
            // m_tablePanel
            // 
            resources.ApplyResources(this.m_tablePanel, "m_tablePanel");
            this.m_tablePanel.Controls.Add(this.m_listPanel, 0, 1);
            this.m_tablePanel.Controls.Add(this.m_selectionPanel, 0, 0);
            this.m_tablePanel.Name = "m_tablePanel";
            // 
            // m_listPanel
            // 
            resources.ApplyResources(this.m_listPanel, "m_listPanel");
            this.m_listPanel.Controls.Add(this.m_list);
            this.m_listPanel.Controls.Add(this.m_moveDown);
            this.m_listPanel.Controls.Add(this.m_moveUp);
            this.m_listPanel.Controls.Add(this.m_add);
            this.m_listPanel.Controls.Add(this.m_remove);
            this.m_listPanel.Controls.Add(this.m_edit);
            this.m_listPanel.Controls.Add(this.m_valueLabel);
            this.m_listPanel.Name = "m_listPanel";
            // 
            // m_selectionPanel
            // 
            resources.ApplyResources(this.m_selectionPanel, "m_selectionPanel");
            this.m_selectionPanel.Controls.Add(this.m_selectionLabel, 0, 0);
            this.m_selectionPanel.Controls.Add(this.m_selection, 1, 0);
            this.m_selectionPanel.Name = "m_selectionPanel";
            // 
            // m_selectionLabel
            // 
            resources.ApplyResources(this.m_selectionLabel, "m_selectionLabel");
            this.m_selectionLabel.Name = "m_selectionLabel";
            // 
            // m_selection
            // 
            this.m_selection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_selection.FormattingEnabled = true;
            resources.ApplyResources(this.m_selection, "m_selection");
            this.m_selection.Name = "m_selection";
            this.m_selection.SelectedIndexChanged += new System.EventHandler(this.Selection_SelectedIndexChanged);
            // 
            // PluginListPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tablePanel);
            this.Name = "PluginListPanel";
            this.m_tablePanel.ResumeLayout(false);
            this.m_tablePanel.PerformLayout();
            this.m_listPanel.ResumeLayout(false);
            this.m_listPanel.PerformLayout();
            this.m_selectionPanel.ResumeLayout(false);
            this.m_selectionPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label m_valueLabel;
        private System.Windows.Forms.ListView m_list;
        private System.Windows.Forms.Button m_add;
        private System.Windows.Forms.Button m_edit;
        private System.Windows.Forms.Button m_remove;
        private System.Windows.Forms.Button m_moveUp;
        private System.Windows.Forms.Button m_moveDown;
        private System.Windows.Forms.TableLayoutPanel m_tablePanel;
        private System.Windows.Forms.Panel m_listPanel;
        private System.Windows.Forms.TableLayoutPanel m_selectionPanel;
        private System.Windows.Forms.Label m_selectionLabel;
        private System.Windows.Forms.ComboBox m_selection;
    }
}
