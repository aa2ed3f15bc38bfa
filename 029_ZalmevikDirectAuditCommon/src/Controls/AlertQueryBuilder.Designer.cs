namespace Zalmevik.DirectAudit.Common.Controls
{
    partial class AlertQueryBuilder
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlertQueryBuilder));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_btnEditCriteria = new System.Windows.Forms.Button();
            this.m_criteriaList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.m_criteriaPanel = new System.Windows.Forms.Panel();
            this.m_btnRemoveCriteria = new System.Windows.Forms.Button();
            this.m_btnGroupClose = new System.Windows.Forms.Button();
            this.m_btnLogicalOr = new System.Windows.Forms.Button();
            this.m_btnGroupOpen = new System.Windows.Forms.Button();
            this.m_btnLogicalAnd = new System.Windows.Forms.Button();
            this.m_btnAddCriteria = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.Group = new System.Windows.Forms.ColumnHeader();
            this.m_typePanel = new System.Windows.Forms.Panel();
            this.m_typeList = new System.Windows.Forms.ComboBox();
            this.Type = new System.Windows.Forms.ColumnHeader();
            this.m_builderPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_criteriaPanel.SuspendLayout();
            this.m_typePanel.SuspendLayout();
            this.m_builderPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // m_btnEditCriteria
            // 
            resources.ApplyResources(this.m_btnEditCriteria, "m_btnEditCriteria");
            this.m_btnEditCriteria.Name = "m_btnEditCriteria";
            this.m_btnEditCriteria.UseVisualStyleBackColor = true;
            this.m_btnEditCriteria.Click += new System.EventHandler(this.m_btnEditCriteria_Click);
            // 
            // m_criteriaList
            // 
            resources.ApplyResources(this.m_criteriaList, "m_criteriaList");
            this.m_criteriaList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.m_criteriaList.FullRowSelect = true;
            this.m_criteriaList.HideSelection = false;
            this.m_criteriaList.MultiSelect = false;
            this.m_criteriaList.Name = "m_criteriaList";
            this.m_criteriaList.UseCompatibleStateImageBehavior = false;
            this.m_criteriaList.View = System.Windows.Forms.View.Details;
            this.m_criteriaList.SelectedIndexChanged += new System.EventHandler(this.m_criteriaList_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // m_criteriaPanel
            // 
            resources.ApplyResources(this.m_criteriaPanel, "m_criteriaPanel");
            this.m_criteriaPanel.Controls.Add(this.m_btnRemoveCriteria);
            this.m_criteriaPanel.Controls.Add(this.m_btnGroupClose);
            this.m_criteriaPanel.Controls.Add(this.m_btnLogicalOr);
            this.m_criteriaPanel.Controls.Add(this.m_btnGroupOpen);
            this.m_criteriaPanel.Controls.Add(this.m_btnLogicalAnd);
            this.m_criteriaPanel.Controls.Add(this.m_btnAddCriteria);
            this.m_criteriaPanel.Controls.Add(this.label3);
            this.m_criteriaPanel.Controls.Add(this.m_btnEditCriteria);
            this.m_criteriaPanel.Controls.Add(this.m_criteriaList);
            this.m_criteriaPanel.Name = "m_criteriaPanel";
            // 
            // m_btnRemoveCriteria
            // 
            resources.ApplyResources(this.m_btnRemoveCriteria, "m_btnRemoveCriteria");
            this.m_btnRemoveCriteria.Name = "m_btnRemoveCriteria";
            this.m_btnRemoveCriteria.UseVisualStyleBackColor = true;
            this.m_btnRemoveCriteria.Click += new System.EventHandler(this.m_btnRemoveCriteria_Click);
            // 
            // m_btnGroupClose
            // 
            resources.ApplyResources(this.m_btnGroupClose, "m_btnGroupClose");
            this.m_btnGroupClose.Name = "m_btnGroupClose";
            this.m_btnGroupClose.UseVisualStyleBackColor = true;
            this.m_btnGroupClose.Click += new System.EventHandler(this.m_btnGroupClose_Click);
            // 
            // m_btnLogicalOr
            // 
            resources.ApplyResources(this.m_btnLogicalOr, "m_btnLogicalOr");
            this.m_btnLogicalOr.Name = "m_btnLogicalOr";
            this.m_btnLogicalOr.UseVisualStyleBackColor = true;
            this.m_btnLogicalOr.Click += new System.EventHandler(this.m_btnLogicalOr_Click);
            // 
            // m_btnGroupOpen
            // 
            resources.ApplyResources(this.m_btnGroupOpen, "m_btnGroupOpen");
            this.m_btnGroupOpen.Name = "m_btnGroupOpen";
            this.m_btnGroupOpen.UseVisualStyleBackColor = true;
            this.m_btnGroupOpen.Click += new System.EventHandler(this.m_btnGroupOpen_Click);
            // 
            // m_btnLogicalAnd
            // 
            resources.ApplyResources(this.m_btnLogicalAnd, "m_btnLogicalAnd");
            this.m_btnLogicalAnd.Name = "m_btnLogicalAnd";
            this.m_btnLogicalAnd.UseVisualStyleBackColor = true;
            this.m_btnLogicalAnd.Click += new System.EventHandler(this.m_btnLogicalAnd_Click);
            // 
            // m_btnAddCriteria
            // 
            resources.ApplyResources(this.m_btnAddCriteria, "m_btnAddCriteria");
            this.m_btnAddCriteria.Name = "m_btnAddCriteria";
            this.m_btnAddCriteria.UseVisualStyleBackColor = true;
            this.m_btnAddCriteria.Click += new System.EventHandler(this.m_btnAddCriteria_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // Group
            // 
            resources.ApplyResources(this.Group, "Group");
            // 
            // m_typePanel
            // 
            resources.ApplyResources(this.m_typePanel, "m_typePanel");
            this.m_typePanel.Controls.Add(this.m_typeList);
            this.m_typePanel.Controls.Add(this.label1);
            this.m_typePanel.Name = "m_typePanel";
            // 
            // m_typeList
            // 
            resources.ApplyResources(this.m_typeList, "m_typeList");
            this.m_typeList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_typeList.Name = "m_typeList";
            this.m_typeList.SelectedIndexChanged += new System.EventHandler(this.m_typeList_SelectedIndexChanged);
            // 
            // Type
            // 
            resources.ApplyResources(this.Type, "Type");
            // 
            // m_builderPanel
            // 
            resources.ApplyResources(this.m_builderPanel, "m_builderPanel");
            this.m_builderPanel.Controls.Add(this.m_criteriaPanel, 0, 3);
            this.m_builderPanel.Controls.Add(this.m_typePanel, 0, 0);
            this.m_builderPanel.Name = "m_builderPanel";
            // 
            // AlertQueryBuilder
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_builderPanel);
            this.Name = "AlertQueryBuilder";
            this.Load += new System.EventHandler(this.DialogLoaded);
            this.m_criteriaPanel.ResumeLayout(false);
            this.m_criteriaPanel.PerformLayout();
            this.m_typePanel.ResumeLayout(false);
            this.m_typePanel.PerformLayout();
            this.m_builderPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button m_btnEditCriteria;
        private System.Windows.Forms.ListView m_criteriaList;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox m_typeList;

        private System.Windows.Forms.ColumnHeader Type;
        private System.Windows.Forms.ColumnHeader Group;
        private System.Windows.Forms.Panel m_typePanel;
        private System.Windows.Forms.Panel m_criteriaPanel;
        private System.Windows.Forms.TableLayoutPanel m_builderPanel;
        private System.Windows.Forms.Button m_btnAddCriteria;
        private System.Windows.Forms.Button m_btnGroupOpen;
        private System.Windows.Forms.Button m_btnLogicalAnd;
        private System.Windows.Forms.Button m_btnLogicalOr;
        private System.Windows.Forms.Button m_btnGroupClose;
        private System.Windows.Forms.Button m_btnRemoveCriteria;
    }
}
