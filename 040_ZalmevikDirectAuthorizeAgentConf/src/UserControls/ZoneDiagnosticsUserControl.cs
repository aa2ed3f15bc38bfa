/*
 * Shows a short description above a Diagnostics button that opens DiagnosticsForm as a modal
 * dialog. If building or showing the form throws, the exception is logged and its message is shown
 * to the user, so the error does not escape the click handler.
 */
using System;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;

namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
    /// <summary>
    /// User control for zone diagnostics.
    /// </summary>
    public class ZoneDiagnosticsUserControl : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ZoneDiagnosticsUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Diagnostics button click event.
        /// </summary>
        private void DiagnosticsButtonClick(object sender, EventArgs e)
        {
            // Show the diagnostics form
            Cursor.Current = Cursors.AppStarting;
            // The AppStarting cursor gives feedback while the form is being built.
            try
            {
                // ShowDialog does not dispose a modal form when it closes, so the using block
                // releases it once the dialog returns.
                using (DiagnosticsForm form = new DiagnosticsForm())
                {
                    form.ShowDialog();
                }
            }
            catch(Exception ex)
            {
                // The log receives the whole exception, while the user sees only ex.Message.
                Zalmevik.Garratia.Log.Error("Show agent diagnostics error: {0}", ex);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(ex.Message);
            }
        }

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        private void InitializeComponent()
        {
            m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
            m_diagnosticsButton = new System.Windows.Forms.Button();
            m_diagnosticsDescriptionLabel = new System.Windows.Forms.Label();
            m_mainLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mainLayout
            // 
            m_mainLayout.AutoSize = true;
            m_mainLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            m_mainLayout.ColumnCount = 1;
            m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            m_mainLayout.Controls.Add(m_diagnosticsButton, 0, 1);
            m_mainLayout.Controls.Add(m_diagnosticsDescriptionLabel, 0, 0);
            m_mainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            m_mainLayout.Location = new System.Drawing.Point(0, 0);
            m_mainLayout.Name = "m_mainLayout";
            m_mainLayout.RowCount = 2;
            m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            m_mainLayout.Size = new System.Drawing.Size(400, 60);
            m_mainLayout.TabIndex = 0;
            // 
            // m_diagnosticsButton
            // 
            m_diagnosticsButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            m_diagnosticsButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            m_diagnosticsButton.Location = new System.Drawing.Point(317, 35);
            m_diagnosticsButton.Name = "m_diagnosticsButton";
            m_diagnosticsButton.Size = new System.Drawing.Size(80, 23);
            m_diagnosticsButton.TabIndex = 2;
            m_diagnosticsButton.Text = "&Diagnostics...";
            m_diagnosticsButton.UseVisualStyleBackColor = true;
            m_diagnosticsButton.Click += new System.EventHandler(DiagnosticsButtonClick);
            // 
            // m_diagnosticsDescriptionLabel
            // 
            m_diagnosticsDescriptionLabel.AutoSize = true;
            m_diagnosticsDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            m_diagnosticsDescriptionLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            m_diagnosticsDescriptionLabel.Location = new System.Drawing.Point(3, 3);
            m_diagnosticsDescriptionLabel.Margin = new System.Windows.Forms.Padding(3);
            m_diagnosticsDescriptionLabel.MaximumSize = new System.Drawing.Size(394, 0);
            m_diagnosticsDescriptionLabel.Name = "m_diagnosticsDescriptionLabel";
            m_diagnosticsDescriptionLabel.Size = new System.Drawing.Size(394, 26);
            m_diagnosticsDescriptionLabel.TabIndex = 1;
            m_diagnosticsDescriptionLabel.Text = "You can run diagnostics to determine if the system is configured correctly and communication with the required components is working.";
            // 
            // ZoneDiagnosticsUserControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            Controls.Add(m_mainLayout);
            Name = "ZoneDiagnosticsUserControl";
            Size = new System.Drawing.Size(400, 60);
            m_mainLayout.ResumeLayout(false);
            m_mainLayout.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        private System.Windows.Forms.TableLayoutPanel m_mainLayout;
        private System.Windows.Forms.Label m_diagnosticsDescriptionLabel;
        private System.Windows.Forms.Button m_diagnosticsButton;
        private System.ComponentModel.IContainer components = null;
    }
}
