/*
 * Shows an icon beside a flat, auto-sizing button; callers set the text, image and tooltip and
 * hook clicks only through these methods.
 */
namespace Zalmevik.Cloud.Mobile
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class MessageDisplay : UserControl
    {
        public MessageDisplay()
        {
            InitializeComponent();
        }

        public void SetText(string text)
        {
            m_button.Text = text;
        }

        public void SetIcon(Image image)
        {
            m_icon.Image = image;
        }

        public void SetTooltip(string text)
        {
            m_tip.SetToolTip(m_button, text);
        }

        /// <summary>
        /// Hides the inherited Click and passes handlers straight to the button, so handlers added
        /// here hear only button clicks, not clicks on the icon.
        /// </summary>
        public new event EventHandler Click
        {
            add { m_button.Click += value; }
            remove { m_button.Click -= value; }
        }
    }
}
