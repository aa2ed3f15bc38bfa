/*
 * Binds an on/off web proxy setting and its address, port, user name and password to the wizard
 * model. InitializeFromModel fills the controls, ModelPropertyChanged copies later model changes
 * into them, and OnNext writes all five values back. Each control edit reports through
 * StateChangedHandler, and the checkbox enables or disables the whole field panel.
 */
using System;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    public partial class WebProxyPage : PageBase
    {
        public override bool IsValid
        {
            get
            {
                // Valid when the proxy is off, or on with a non-empty address; checked with an
                // empty address gives false. Port and credentials are not checked.
                return m_webProxyOption.Checked == false || string.IsNullOrEmpty(m_address.Text) == false;
            }
        }

        private IWebProxyPageModel MyModel
        {
            get
            {
                // Null when the model is not an IWebProxyPageModel, so each model-bound method
                // returns early.
                return Model as IWebProxyPageModel;
            }
        }

        public WebProxyPage()
        {
            InitializeComponent();
        }

        public override void OnNext(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs e)
        {
            base.OnNext(sender, e);
            if (MyModel == null)
                return;
            // All values are stored even with the option unchecked, so the model keeps the last
            // entered address and credentials.
            MyModel.UserEnabled = m_webProxyOption.Checked;
            MyModel.Address = m_address.Text;
            // The designer limits the value to 0 through 65535, so this cast to int cannot
            // overflow.
            MyModel.Port = (int)m_port.Value;
            MyModel.UserName = m_username.Text;
            MyModel.Password = m_password.Text;
        }

        protected override void InitializeFromModel()
        {
            if (MyModel == null)
                return;
            UI.SetValue(m_webProxyOption, MyModel.UserEnabled);
            UI.SetValue(m_address, MyModel.Address);
            UI.SetValue(m_port, MyModel.Port);
            UI.SetValue(m_username, MyModel.UserName);
            UI.SetValue(m_password, MyModel.Password);
        }

        protected override void ModelPropertyChanged(string propertyName)
        {
            if (MyModel == null)
                return;
            MyModel.HandlePropertyChanged(propertyName, m => m.UserEnabled, v => UI.SetValue(m_webProxyOption, v));
            MyModel.HandlePropertyChanged(propertyName, m => m.Address, v => UI.SetValue(m_address, v));
            MyModel.HandlePropertyChanged(propertyName, m => m.Port, v => UI.SetValue(m_port, v));
            MyModel.HandlePropertyChanged(propertyName, m => m.UserName, v => UI.SetValue(m_username, v));
            MyModel.HandlePropertyChanged(propertyName, m => m.Password, v => UI.SetValue(m_password, v));
        }

        private void CheckPortLeave(object sender, EventArgs e)
        {
            // The box's text can be cleared while Value keeps its last number; on leaving, that
            // number is shown again, so cleared text with Value 80 shows 80.
            if (string.IsNullOrEmpty(m_port.Text.Trim()))
            {
                m_port.Text = m_port.Value.ToString();
            }
        }

        private void EscapeKeyPress(object sender, KeyPressEventArgs e)
        {
            // Drops minus signs and decimal separators so only whole non-negative port numbers can
            // be typed.
            if (e.KeyChar == '-' || e.KeyChar == '.' || e.KeyChar == ',')
            {
                e.Handled = true; 
            }
        }

        private void m_webProxyOption_CheckedChanged(object sender, EventArgs e)
        {
            // One Enabled switch on the panel turns all proxy fields on or off together.
            m_webProxyPanel.Enabled = m_webProxyOption.Checked;
            StateChangedHandler(sender, e);
        }

        private void m_address_TextChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void m_port_ValueChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void m_username_TextChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void m_password_TextChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }
    }
}
