namespace Zalmevik.DirectAudit.Common.Controls
{
    public partial class ServerList
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Create the component container.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
