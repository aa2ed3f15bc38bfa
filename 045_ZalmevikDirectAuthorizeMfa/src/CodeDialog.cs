/*
 * Shows a modal prompt that runs two requests toward one outcome. When the form is shown, a
 * background worker runs a pending request that receives the shared token source. Pressing Next,
 * or Enter, marks the code path as running, starts a second worker with the entered code and
 * cancels that source. A ManualResetEventSlim, set only by the pending worker's completion
 * handler, holds the code worker back until then. Each handler reports by setting Response or
 * Exception, then DialogResult OK or Abort, which closes the dialog.
 */
using System;
using System.Windows.Forms;
using System.Security;
using System.ComponentModel;
using System.Threading;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;

namespace Zalmevik.DirectAuthorize.Mfa
{
    using Func = System.Func<CancellationTokenSource, Response>;

    public class CodeDialog : Form
    {
        /// <summary>
        /// Set only together with DialogResult.OK, so it stays null when the dialog is cancelled or
        /// aborts.
        /// </summary>
        public Response Response { get; private set; }

        public Exception Exception { get; private set; }
        
        BackgroundWorker m_pendingWorker;
        BackgroundWorker m_codeWorker;
        Func m_pendingRequest;
        Func<SecureString, Response> m_codeRequest;
        /// <summary>
        /// Written only by NextBtn_Click on the UI thread, and read by the pending completion
        /// handler, which also runs there.
        /// </summary>
        bool codeRunning = false;
        CancellationTokenSource m_source;
        /// <summary>
        /// Created unsignalled each time the form is shown, and set once the pending worker has
        /// completed, which releases the code worker.
        /// </summary>
        ManualResetEventSlim m_mres;

        protected System.Windows.Forms.Button m_cancelBtn;
        protected System.Windows.Forms.TableLayoutPanel m_tableLayoutPanel;
        protected System.Windows.Forms.Button m_nextBtn;
        private System.Windows.Forms.TextBox m_textBox;
        private System.Windows.Forms.Label m_label;
        private System.Windows.Forms.Label m_codeLabel;
        private System.ComponentModel.IContainer components = null;

        private void m_pendingWorker_DoWork(object sender,DoWorkEventArgs e)
        {
            e.Result = m_pendingRequest(m_source);
        }
        private void m_worker_RunPendingWorkerCompleted(object sender,RunWorkerCompletedEventArgs e)
        {
            this.UseWaitCursor = false;

            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    this.Exception = e.Error;

                    DialogResult = System.Windows.Forms.DialogResult.Abort;
                }
                else
                {
                    if (!codeRunning)
                    {
                        // A Response closes the dialog with OK, and any other non-null object
                        // aborts. A null result sets nothing, so the dialog stays open and still
                        // accepts a code.
                        var res = e.Result as Response;
                        if (res != null)
                        {
                            Response = res;

                            DialogResult = System.Windows.Forms.DialogResult.OK;
                        }
                        else if (e.Result != null)
                        {
                            this.Exception = new Exception("Unknown result type");

                            DialogResult = System.Windows.Forms.DialogResult.Abort;
                        }
                    }
                }
            }
            // Set on every path through this handler, including errors and skipped results, so a
            // code worker blocked on it can resume.
            m_mres.Set();
        }
       private void m_codeWorker_DoWork(object sender,DoWorkEventArgs e)
        {
            // Waits on the worker thread until the pending completion handler has run, so the code
            // request starts only after the pending request has returned.
            m_mres.Wait();
            // A null argument yields an empty SecureString rather than an error, so the code
            // request is still called.
            SecureString sstring = new SecureString();
            var dialogString = e.Argument as string;
            if (dialogString != null)
            {
                foreach (char c in dialogString)
                    sstring.AppendChar(c);
            }
            e.Result = m_codeRequest(sstring);
        }
        private void m_worker_RunCodeWorkerCompleted(object sender,RunWorkerCompletedEventArgs e)
        {
            this.UseWaitCursor = false;

            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    this.Exception = e.Error;

                    DialogResult = System.Windows.Forms.DialogResult.Abort;
                }
                else
                {
                    var res = e.Result as Response;
                    if (res != null)
                    {
                        Response = res;

                        DialogResult = System.Windows.Forms.DialogResult.OK;
                    }
                    else if (e.Result != null)
                    {
                        this.Exception = new Exception("Unknown result type");

                        DialogResult = System.Windows.Forms.DialogResult.Abort;
                    }
                }
            }
        }

        internal CodeDialog(string text, Func pendingRequest,Func<SecureString, Response> codeRequest, string title,CancellationTokenSource source)
        {
            InitializeComponent();

            // A null or blank title keeps the title set by InitializeComponent.
            if (!String.IsNullOrWhiteSpace(title))
            {
                this.Text = title;
            }

            m_label.Text = text;
            m_pendingRequest = pendingRequest;
            m_codeRequest = codeRequest;
            m_source = source;

            this.Shown += CodeDialog_Shown;
        }

        private void CodeDialog_Shown(object sender,EventArgs e)
        {
            // Start the initial worker that we're creating.
            m_pendingWorker = new BackgroundWorker();
            m_pendingWorker.DoWork += m_pendingWorker_DoWork;
            m_pendingWorker.RunWorkerCompleted += m_worker_RunPendingWorkerCompleted;
            m_mres = new ManualResetEventSlim(false);
            m_pendingWorker.RunWorkerAsync();
        }

        private void NextBtn_Click(object sender,EventArgs e)
        {
            this.UseWaitCursor = true;

            m_codeWorker = new BackgroundWorker();
            m_codeWorker.DoWork += m_codeWorker_DoWork;
            m_codeWorker.RunWorkerCompleted += m_worker_RunCodeWorkerCompleted;

            // Disabling Next, Cancel and the text box blocks a second submission, and a Cancel
            // result, while the code worker runs.
            m_nextBtn.Enabled = m_cancelBtn.Enabled = m_textBox.Enabled = false;
            // Set here on the UI thread, before the pending request is cancelled, so the pending
            // completion handler (also on the UI thread) always skips its result and the code
            // request's answer is the one reported.
            codeRunning = true;
            // The text is trimmed first, so " 123456 " is sent as "123456".
            m_codeWorker.RunWorkerAsync(m_textBox.Text.Trim());
            // This is the source the pending request received in m_pendingWorker_DoWork. The code
            // worker stays blocked until that request returns and its handler runs.
            m_source.Cancel();
        }   // nextBtn_Click


        #region Controlled Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // m_mres stays null if the form is disposed without ever being shown.
                if (m_mres != null)
                {
                    m_mres.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Cancel carries DialogResult.Cancel, which closes the dialog without setting Response or
        /// Exception. AcceptButton routes Enter to NextBtn_Click.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CodeDialog));
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_cancelBtn = new System.Windows.Forms.Button();
            this.m_nextBtn = new System.Windows.Forms.Button();
            this.m_textBox = new System.Windows.Forms.TextBox();
            this.m_label = new System.Windows.Forms.Label();
            this.m_codeLabel = new System.Windows.Forms.Label();
            this.m_tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tableLayoutPanel
            // 
            this.m_tableLayoutPanel.Anchor = ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.m_tableLayoutPanel.ColumnCount = 3;
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 143F));
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 143F));
            this.m_tableLayoutPanel.Controls.Add(this.m_cancelBtn, 2, 6);
            this.m_tableLayoutPanel.Controls.Add(this.m_nextBtn, 1, 6);
            this.m_tableLayoutPanel.Controls.Add(this.m_textBox, 0, 4);
            this.m_tableLayoutPanel.Controls.Add(this.m_label, 0, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_codeLabel, 0, 2);
            this.m_tableLayoutPanel.Location = new System.Drawing.Point(15, 15);
            this.m_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            this.m_tableLayoutPanel.RowCount = 7;
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 37F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 9F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.m_tableLayoutPanel.Size = new System.Drawing.Size(608, 276);
            this.m_tableLayoutPanel.TabIndex = 0;
            // 
            // m_cancelBtn
            // 
            this.m_cancelBtn.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.m_cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelBtn.Location = new System.Drawing.Point(471, 227);
            this.m_cancelBtn.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.m_cancelBtn.Name = "m_cancelBtn";
            this.m_cancelBtn.Size = new System.Drawing.Size(131, 42);
            this.m_cancelBtn.TabIndex = 2;
            this.m_cancelBtn.Text = "Cancel";
            this.m_cancelBtn.UseVisualStyleBackColor = true;
            // 
            // m_nextBtn
            // 
            this.m_nextBtn.Location = new System.Drawing.Point(328, 227);
            this.m_nextBtn.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.m_nextBtn.Name = "m_nextBtn";
            this.m_nextBtn.Size = new System.Drawing.Size(130, 42);
            this.m_nextBtn.TabIndex = 1;
            this.m_nextBtn.Text = "Next";
            this.m_nextBtn.UseVisualStyleBackColor = true;
            this.m_nextBtn.Click += new System.EventHandler(this.NextBtn_Click);
            // 
            // m_textBox
            // 
            this.m_tableLayoutPanel.SetColumnSpan(this.m_textBox, 2);
            this.m_textBox.Location = new System.Drawing.Point(11, 127);
            this.m_textBox.Margin = new System.Windows.Forms.Padding(11, 6, 6, 6);
            this.m_textBox.Name = "m_textBox";
            this.m_textBox.Size = new System.Drawing.Size(446, 29);
            this.m_textBox.TabIndex = 0;
            // 
            // m_label
            // 
            this.m_label.AutoSize = true;
            this.m_tableLayoutPanel.SetColumnSpan(this.m_label, 3);
            this.m_label.Location = new System.Drawing.Point(6, 0);
            this.m_label.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.m_label.Name = "m_label";
            this.m_label.Size = new System.Drawing.Size(571, 50);
            this.m_label.TabIndex = 3;
            this.m_label.Text = "Sending a text to mobile phone ending... 5200. Enter the code or click the link in the message to proceed with authentication.";
            this.m_label.UseMnemonic = false;
            // 
            // m_codeLabel
            // 
            this.m_codeLabel.AutoSize = true;
            this.m_tableLayoutPanel.SetColumnSpan(this.m_codeLabel, 3);
            this.m_codeLabel.Location = new System.Drawing.Point(6, 87);
            this.m_codeLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.m_codeLabel.Name = "m_codeLabel";
            this.m_codeLabel.Size = new System.Drawing.Size(212, 25);
            this.m_codeLabel.TabIndex = 4;
            this.m_codeLabel.Text = "Enter Verification Code";
            this.m_codeLabel.UseMnemonic = false;
            // 
            // CodeDialog
            // 
            this.AcceptButton = this.m_nextBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 24F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(638, 306);
            this.Controls.Add(this.m_tableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = System.Windows.Forms.ImeMode.On;
            this.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(662, 370);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(662, 370);
            this.Name = "CodeDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Zalmevik Multi-factor Authentication";
            this.TopMost = true;
            this.m_tableLayoutPanel.ResumeLayout(false);
            this.m_tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
   }
}
