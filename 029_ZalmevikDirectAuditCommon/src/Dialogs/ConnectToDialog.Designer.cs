namespace Zalmevik.DirectAudit.Common.Dialogs
{
    partial class ConnectToDialog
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectToDialog));
            this.label1 = new System.Windows.Forms.Label();
            this.m_forest = new System.Windows.Forms.TextBox();
            this.m_browseButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_installList = new Zalmevik.DirectAudit.Common.Controls.InstallationList();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_forest
            // 
            resources.ApplyResources(this.m_forest, "m_forest");
            this.m_forest.Name = "m_forest";
            this.m_forest.ReadOnly = true;
            this.m_forest.TabStop = false;
            // 
            // m_browseButton
            // 
            resources.ApplyResources(this.m_browseButton, "m_browseButton");
            this.m_browseButton.Name = "m_browseButton";
            this.m_browseButton.UseVisualStyleBackColor = true;
            this.m_browseButton.Click += new System.EventHandler(this.m_browseButton_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_okButton
            // 
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // m_installList
            // 
            resources.ApplyResources(this.m_installList, "m_installList");
            this.m_installList.Name = "m_installList";
            this.m_installList.DoubleClick += new System.EventHandler(this.m_installList_DoubleClick);
            this.m_installList.ItemSelectionChanged += new System.EventHandler(this.m_installList_ItemSelectionChanged);
            this.m_installList.LoadCompleted += new System.EventHandler<Zalmevik.DirectAudit.Common.Controls.LoadCompletedEventArgs>(this.m_installList_LoadCompleted);
            // 
            // ConnectToDialog
            // 
            this.AcceptButton = this.m_okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.m_installList);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_browseButton);
            this.Controls.Add(this.m_forest);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectToDialog";
            this.Load += new System.EventHandler(this.ConnectToDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.ConnectToDialog_HelpRequested);
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_forest;
        private System.Windows.Forms.Button m_browseButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_cancelButton;
        private Zalmevik.DirectAudit.Common.Controls.InstallationList m_installList;
    }
}
