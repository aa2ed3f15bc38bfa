/*
 * A dialog for entering or editing one IPv4 address and subnet mask. Two text boxes and the OK
 * button's Enabled state are bound through a BindingSource to an IPv4AddressDialogModel. On OK,
 * the model validates its input, and then the entered IP is checked as a parsed IPAddress against
 * the existing list to reject duplicates. DialogResult is set to OK only when the IP or mask
 * differs from the values being edited. After the dialog closes, callers read IpModel to get the
 * result.
 */
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Wrapper.Common;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Helpers;
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;
using Cfw = Zalmevik.Garratia;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv4
{
    #region IPv4AddressDialog Class
    /// <summary>
    /// IPv4 Address dialog
    /// </summary>
    public class IPv4AddressDialog : Form
    {
        private SortableBindingList<Ipv4IpModel> m_existedModels;
        private IPv4AddressDialogModel m_model;
        /// <summary>
        /// These hold the original IP and mask when editing and stay null when adding. That null
        /// case chooses the duplicate-check branch and makes change detection report a change.
        /// </summary>
        private string m_editedIp;
        private string m_editedMask;
        #region Controls
        private Label m_lbIpAddress;
        private Label m_lbSubnetMask;
        private TextBox m_tbIpAddress;
        private TextBox m_tbSubnetMask;
        private Button m_btCancel;
        private Button m_btOK;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="existedModels">existed models</param>
        /// <param name="editedIpModel">The editted Ipv4IpModel object</param>
        public IPv4AddressDialog(SortableBindingList<Ipv4IpModel> existedModels, Ipv4IpModel editedIpModel = null)
        {
            InitializeComponent();
            m_existedModels = existedModels;
            if (editedIpModel != null)
            {
                m_editedIp = editedIpModel.IP;
                m_editedMask = editedIpModel.Mask;
            }

            m_model = new IPv4AddressDialogModel(editedIpModel);
            // This is set after InitializeComponent so the bindings created there attach to this
            // model instance.
            m_bindingSource.DataSource = m_model;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Get the setting result on dialog
        /// </summary>
        public Ipv4IpModel IpModel
        {
            get
            {
                // A new Ipv4IpModel is built from the current model values on every read, so
                // repeated reads give separate objects.
                Ipv4Object tempObject = new Ipv4Object(m_model.IP, m_model.Mask);
                return Ipv4IpModel.Create(tempObject);
            }
        }
        #endregion

        #region UI Events
        /// <summary>
        /// Event handler of m_btCancel click.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void m_btCancel_Click(object sender, EventArgs e)
        {
            // The designer also gives this button DialogResult.Cancel and makes it the form's
            // CancelButton.
            Close();
        }

        /// <summary>
        /// Event handler of m_btOK click.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void m_btOK_Click(object sender, EventArgs e)
        {
            try
            {
                string content = string.Empty;
                if (m_model.IsValid(out content))
                {
                    bool isChanged = false;

                    // Duplicates are compared as addresses returned by Helplers.ConvertToIPAddress
                    // rather than as raw strings.
                    IPAddress inputedIp = Helplers.ConvertToIPAddress(m_model.IP);
                    if (!string.IsNullOrEmpty(m_editedIp))
                    {
                        IPAddress editedIp = Helplers.ConvertToIPAddress(m_editedIp);
                        foreach (Ipv4IpModel model in m_existedModels)
                        {
                            IPAddress existedIp = Helplers.ConvertToIPAddress(model.IP);
                            if ((!existedIp.Equals(editedIp)) && (existedIp.Equals(inputedIp)))
                            {
                                MessageBox.ShowWarning(string.Format(Properties.Resources.WarningIpAlreadyExisted, m_model.IP));
                                return;
                            }
                        }
                    }
                    else
                    {
                        foreach (Ipv4IpModel model in m_existedModels)
                        {
                            IPAddress existedIp = Helplers.ConvertToIPAddress(model.IP);
                            if (existedIp.Equals(inputedIp))
                            {
                                MessageBox.ShowWarning(string.Format(Properties.Resources.WarningIpAlreadyExisted, m_model.IP));
                                return;
                            }
                        }
                    }

                    // When adding, m_editedIp is null, so Equals returns false and the entry
                    // always counts as changed.
                    if (!m_model.IP.Equals(m_editedIp))
                    {
                        isChanged = true;
                    }
                    isChanged |= string.IsNullOrEmpty(m_editedMask) || (!m_editedMask.Equals(m_model.Mask));
                    if (isChanged)
                    {
                        this.DialogResult = DialogResult.OK;
                    }

                    // The dialog closes even when nothing changed, but without DialogResult.OK, so
                    // the caller can tell an unchanged edit from a real one.
                    Close();
                }
                else
                {
                    MessageBox.ShowWarning(content);
                }
            }
            catch (Exception exc)
            {
                // Any exception from conversion or validation is logged and shown as a warning,
                // and the dialog stays open.
                Cfw.Log.Warning("Warning message: {0}, details: {1}", exc.Message, e);
                MessageBox.ShowWarning(exc.Message);
            }
        }

        #endregion
        #region Class Overrides
        /// <summary>
        /// Override to dispose the components.
        /// </summary>
        /// <param name="disposing">true for dispose the components</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the BindingSource created in InitializeComponent, so disposing it
            // releases the binding.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        private IContainer components = null;
        private BindingSource m_bindingSource;

        /// <summary>
        /// The text bindings use OnPropertyChanged, so each keystroke updates the model. The OK
        /// button's Enabled binding uses Never, so it only reads EnableOkButton from the model.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.m_lbIpAddress = new Label();
            this.m_lbSubnetMask = new Label();
            this.m_tbIpAddress = new TextBox();
            this.m_bindingSource = new BindingSource(this.components);
            this.m_tbSubnetMask = new TextBox();
            this.m_btCancel = new Button();
            this.m_btOK = new Button();
            ((ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // m_lbIpAddress
            // 
            this.m_lbIpAddress.AutoSize = true;
            this.m_lbIpAddress.Location = new System.Drawing.Point(12, 15);
            this.m_lbIpAddress.Name = "m_lbIpAddress";
            this.m_lbIpAddress.Size = new System.Drawing.Size(60, 13);
            this.m_lbIpAddress.TabIndex = 0;
            this.m_lbIpAddress.Text = "&IP address:";
            // 
            // m_lbSubnetMask
            // 
            this.m_lbSubnetMask.AutoSize = true;
            this.m_lbSubnetMask.Location = new System.Drawing.Point(12, 41);
            this.m_lbSubnetMask.Name = "m_lbSubnetMask";
            this.m_lbSubnetMask.Size = new System.Drawing.Size(72, 13);
            this.m_lbSubnetMask.TabIndex = 2;
            this.m_lbSubnetMask.Text = "&Subnet mask:";
            // 
            // m_tbIpAddress
            // 
            this.m_tbIpAddress.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "IP", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_tbIpAddress.Location = new System.Drawing.Point(90, 12);
            this.m_tbIpAddress.Name = "m_tbIpAddress";
            this.m_tbIpAddress.Size = new System.Drawing.Size(167, 20);
            this.m_tbIpAddress.TabIndex = 1;
            // 
            // m_tbSubnetMask
            // 
            this.m_tbSubnetMask.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Mask", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_tbSubnetMask.Location = new System.Drawing.Point(90, 38);
            this.m_tbSubnetMask.Name = "m_tbSubnetMask";
            this.m_tbSubnetMask.Size = new System.Drawing.Size(167, 20);
            this.m_tbSubnetMask.TabIndex = 3;
            // 
            // m_btCancel
            // 
            this.m_btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btCancel.Location = new System.Drawing.Point(182, 64);
            this.m_btCancel.Name = "m_btCancel";
            this.m_btCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btCancel.TabIndex = 5;
            this.m_btCancel.Text = "Cancel";
            this.m_btCancel.UseVisualStyleBackColor = true;
            this.m_btCancel.Click += new System.EventHandler(this.m_btCancel_Click);
            // 
            // m_btOK
            // 
            this.m_btOK.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "EnableOkButton", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_btOK.Location = new System.Drawing.Point(101, 64);
            this.m_btOK.Name = "m_btOK";
            this.m_btOK.Size = new System.Drawing.Size(75, 23);
            this.m_btOK.TabIndex = 4;
            this.m_btOK.Text = "OK";
            this.m_btOK.UseVisualStyleBackColor = true;
            this.m_btOK.Click += new System.EventHandler(this.m_btOK_Click);
            // 
            // IPv4AddressDialog
            // 
            this.AcceptButton = this.m_btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btCancel;
            this.ClientSize = new System.Drawing.Size(269, 99);
            this.Controls.Add(this.m_btOK);
            this.Controls.Add(this.m_btCancel);
            this.Controls.Add(this.m_tbSubnetMask);
            this.Controls.Add(this.m_tbIpAddress);
            this.Controls.Add(this.m_lbSubnetMask);
            this.Controls.Add(this.m_lbIpAddress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IPv4AddressDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "TCP/IP Address";
            ((ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
    #endregion
}
