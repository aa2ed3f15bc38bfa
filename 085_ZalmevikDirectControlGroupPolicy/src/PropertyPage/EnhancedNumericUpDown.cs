 /*
  * A NumericUpDown that reports every text edit as a value change, refills empty text with the
  * current Value when its visibility changes, and swallows the comma and period keys, plus the
  * minus key while Maximum is zero or above.
  */
 using System;
 using System.Windows.Forms;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    class EnhancedNumericUpDown : NumericUpDown
    {
        public EnhancedNumericUpDown()
        {
            TextChanged += EnhancedNumericUpDown_TextChanged;
            KeyPress += EnhancedNumericUpDown_KeyPress;
            VisibleChanged += EnhancedNumericUpDown_VisibleChanged;
        }

        private void EnhancedNumericUpDown_VisibleChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Text))
            {
                Text = string.Format("{0}", Value);
            }
        }

        private void EnhancedNumericUpDown_TextChanged(object sender, EventArgs e)
        {
            OnValueChanged(EventArgs.Empty);
        }

        private void EnhancedNumericUpDown_KeyPress(object sender, KeyPressEventArgs e)
        {
            // && binds tighter than ||, so comma and period are always swallowed, while minus is
            // swallowed only when Maximum >= 0.
            if (e.KeyChar == ',' || e.KeyChar == '.' || e.KeyChar == '-' && Maximum >= decimal.Zero)
            {
                e.Handled = true;
            }
        }
    }
}
