namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PluginEmailImapPopPanel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginEmailImapPopPanel));
            this.m_inSvrLbl = new System.Windows.Forms.Label();
            this.m_inSvr = new System.Windows.Forms.TextBox();
            this.m_outSvrLbl = new System.Windows.Forms.Label();
            this.m_outSvr = new System.Windows.Forms.TextBox();
            this.m_inPort = new Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.EnhancedNumericUpDown();
            this.m_outPort = new Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.EnhancedNumericUpDown();
            this.m_protocolLbl = new System.Windows.Forms.Label();
            this.m_protocol = new System.Windows.Forms.ComboBox();
            this.m_ssl = new System.Windows.Forms.CheckBox();
            this.m_tls = new System.Windows.Forms.CheckBox();
            this.m_advBtn = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.m_outPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_inPort)).BeginInit();
            this.SuspendLayout();
            // 
            // m_advBtn
            // 
            resources.ApplyResources(this.m_advBtn, "m_advBtn");
            this.m_advBtn.Name = "m_advBtn";
            this.m_advBtn.UseVisualStyleBackColor = true;
            this.m_advBtn.Click += new System.EventHandler(this.AdvancedButton_Click);
            // 
            // m_ssl
            // 
            resources.ApplyResources(this.m_ssl, "m_ssl");
            this.m_ssl.Name = "m_ssl";
            this.m_ssl.UseVisualStyleBackColor = true;
            this.m_ssl.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_tls
            // 
            resources.ApplyResources(this.m_tls, "m_tls");
            this.m_tls.Name = "m_tls";
            this.m_tls.UseVisualStyleBackColor = true;
            this.m_tls.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_protocol
            // 
            this.m_protocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_protocol.FormattingEnabled = true;
            this.m_protocol.Items.AddRange(new object[] {
            resources.GetString("m_protocol.Items"),
            resources.GetString("m_protocol.Items1")});
            resources.ApplyResources(this.m_protocol, "m_protocol");
            this.m_protocol.Name = "m_protocol";
            this.m_protocol.SelectedIndexChanged += new System.EventHandler(this.Protocol_SelectedIndexChanged);
            this.m_protocol.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_outPort
            // 
            resources.ApplyResources(this.m_outPort, "m_outPort");
            this.m_outPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.m_outPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_outPort.Name = "m_outPort";
            this.m_outPort.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
            this.m_outPort.ValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_inPort
            // 
            resources.ApplyResources(this.m_inPort, "m_inPort");
            this.m_inPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.m_inPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_inPort.Name = "m_inPort";
            this.m_inPort.Value = new decimal(new int[] {
            143,
            0,
            0,
            0});
            this.m_inPort.ValueChanged += new System.EventHandler(this.InPort_ValueChanged);
            // 
            // m_inSvr
            // 
            resources.ApplyResources(this.m_inSvr, "m_inSvr");
            this.m_inSvr.Name = "m_inSvr";
            this.m_inSvr.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_outSvr
            // 
            resources.ApplyResources(this.m_outSvr, "m_outSvr");
            this.m_outSvr.Name = "m_outSvr";
            this.m_outSvr.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_protocolLbl
            // 
            resources.ApplyResources(this.m_protocolLbl, "m_protocolLbl");
            this.m_protocolLbl.Name = "m_protocolLbl";
            // 
            // m_inSvrLbl
            // 
            resources.ApplyResources(this.m_inSvrLbl, "m_inSvrLbl");
            this.m_inSvrLbl.Name = "m_inSvrLbl";
            // 
            // m_outSvrLbl
            // 
            resources.ApplyResources(this.m_outSvrLbl, "m_outSvrLbl");
            this.m_outSvrLbl.Name = "m_outSvrLbl";
            // 
            // PluginEmailImapPopPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_advBtn);
            this.Controls.Add(this.m_ssl);
            this.Controls.Add(this.m_tls);
            this.Controls.Add(this.m_protocol);
            this.Controls.Add(this.m_outPort);
            this.Controls.Add(this.m_inPort);
            this.Controls.Add(this.m_inSvr);
            this.Controls.Add(this.m_outSvr);
            this.Controls.Add(this.m_protocolLbl);
            this.Controls.Add(this.m_inSvrLbl);
            this.Controls.Add(this.m_outSvrLbl);
            this.Name = "PluginEmailImapPopPanel";
            ((System.ComponentModel.ISupportInitialize)(this.m_outPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_inPort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label m_inSvrLbl;
        private System.Windows.Forms.TextBox m_inSvr;
        private System.Windows.Forms.Label m_outSvrLbl;
        private System.Windows.Forms.TextBox m_outSvr;
        private EnhancedNumericUpDown m_inPort;
        private EnhancedNumericUpDown m_outPort;
        private System.Windows.Forms.Label m_protocolLbl;
        private System.Windows.Forms.ComboBox m_protocol;
        private System.Windows.Forms.CheckBox m_ssl;
        private System.Windows.Forms.CheckBox m_tls;
        private System.Windows.Forms.Button m_advBtn;
    }
}
