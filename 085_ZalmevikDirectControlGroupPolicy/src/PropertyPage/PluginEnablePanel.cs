/*
 * Base panel for policy editors: subclasses override LoadData, ApplyData and ValidateData, and
 * call OnChanged to raise Changed. The defaults load nothing, accept any input and apply the
 * policy by calling SetEnabled with no arguments.
 */
using System;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    using CheckBox = System.Windows.Forms.CheckBox;
    public partial class PluginEnablePanel : UserControl
    {
        public PluginEnablePanel()
        {
            InitializeComponent();
        }

        internal virtual void LoadData(PolicyContext context) { }

        internal virtual void ApplyData(PolicyContext context)
        {
            context.SetEnabled();
        }

        internal virtual bool ValidateData(PolicyContext context)
        {
            return true;
        }

        protected static void SetCheckBox(CheckBox checkbox, bool? state)
        {
            // Null maps to Indeterminate, true to Checked and false to Unchecked.
            checkbox.CheckState = state == null ? CheckState.Indeterminate : (state == true ? CheckState.Checked : CheckState.Unchecked);
        }

        protected static void ResizeComboBox(ComboBox comboBox, int initialWidth, Func<object, string> getValue)
        {
            // Sets the width to initialWidth plus the widest item text measured in the box's font;
            // for items measuring 40 and 75 pixels and an initialWidth of 20 it becomes 95, and an
            // empty list leaves just initialWidth.
            int width = 0;
            foreach (var item in comboBox.Items)
            {
                int itemWidth = TextRenderer.MeasureText(getValue(item), comboBox.Font).Width;
                if (itemWidth > width)
                    width = itemWidth;
            }
            comboBox.Width = initialWidth + width;
        }

        internal event EventHandler Changed;

        protected void OnChanged(object sender, EventArgs e)
        {
            if (Changed != null)
                Changed(sender, e);
        }
    }
}
