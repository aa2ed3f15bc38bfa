/*
 * Lets the agent configuration wizard pick the maximum recorded color quality from a drop-down
 * list. The constructor fills the list with one ColorDepthItem per ColorDepthType value. On load,
 * the page locks the list when policy fixes the maximum format, then preselects the item that
 * matches AgentSettings.MaxFormat, and that selection fills the note text through the change
 * handler. Other wizard code reads the choice through ColorDepth.
 */
using System;
using System.Windows.Forms;

using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Configuration.Properties;
using Zalmevik.DirectAudit.Wash.WashContract;

namespace Zalmevik.DirectAudit.Configuration.Wizards.ConfigureAgent
{
    public partial class ColorDepthPage : WizardPage
    {
        public ColorDepthPage()
        {
            InitializeComponent();

            // Enum.GetValues returns the values ordered by their underlying numbers, so the items
            // appear in that order and the list starts with nothing selected.
            foreach (ColorDepthType type in Enum.GetValues(typeof(ColorDepthType)))
            {
                m_colorDepth.Items.Add(new ColorDepthItem(type));
            }
        }

        internal ColorDepthType ColorDepth
        {
            // Only valid once an item is selected: with no selection SelectedItem is null and the
            // cast result cannot be dereferenced.
            get { return ((ColorDepthItem)m_colorDepth.SelectedItem).Type; }
        }

        private void m_colorDepth_SelectedIndexChanged(object sender, EventArgs e)
        {
            ColorDepthItem item = (ColorDepthItem)m_colorDepth.SelectedItem;
            // Any choice other than NativeColor shares the single non-native note.
            m_notes.Text = (item.Type == ColorDepthType.NativeColor) ? Properties.Resources.AGENT_CONFIG_COLOR_NATIVE : Properties.Resources.AGENT_CONFIG_COLOR_NON_NATIVE;
        }

        private void ColorDepthPage_Load(object sender, EventArgs e)
        {
            // When setting disabled from group policy, don't let user change configuration
            if (AgentSettings.IsMaxFormatGPConfiged)
            {
                m_colorDepth.Enabled = false;
            }

            CaptureContract.PixelFormat format = Zalmevik.DirectAudit.Common.Logic.AgentSettings.MaxFormat;
            // Maps the stored pixel format to an item. Both BPPGray16 and BPPRGB555 map to
            // Depth16Bit. A format with no match leaves the list, and the notes, unset.
            foreach (ColorDepthItem item in m_colorDepth.Items)
            {
                if ((format == CaptureContract.PixelFormat.BPPNative && item.Type == ColorDepthType.NativeColor) ||
                    (format == CaptureContract.PixelFormat.BPPIndexed8 && item.Type == ColorDepthType.Depth8Bit) ||
                    (format == CaptureContract.PixelFormat.BPPGray16 && item.Type == ColorDepthType.Depth16Bit) ||
                    (format == CaptureContract.PixelFormat.BPPRGB555 && item.Type == ColorDepthType.Depth16Bit) ||
                    (format == CaptureContract.PixelFormat.BPPARGB32 && item.Type == ColorDepthType.Depth32Bit))
                {
                    // Assigning SelectedItem raises SelectedIndexChanged, which updates m_notes
                    // even when the list is disabled.
                    m_colorDepth.SelectedItem = item;
                    break;
                }
            }
        }


        internal class ColorDepthItem
        {
            ColorDepthType m_type;

            public ColorDepthItem(ColorDepthType type)
            {
                m_type = type;
            }

            public ColorDepthType Type
            {
                get { return m_type; }
            }

            /// <summary>
            /// The drop-down shows this text for each item; a type with no case here shows as an
            /// empty string.
            /// </summary>
            public override string ToString()
            {
                string typeString = string.Empty;
                switch (m_type)
                {
                    case ColorDepthType.NativeColor:
                        typeString = Properties.Resources.AGENT_COLOR_NATIVE;
                        break;
                    case ColorDepthType.Depth8Bit:
                        typeString = Properties.Resources.AGENT_COLOR_8BPP;
                        break;
                    case ColorDepthType.Depth16Bit:
                        typeString = Properties.Resources.AGENT_COLOR_16BPP;
                        break;
                    case ColorDepthType.Depth32Bit:
                        typeString = Properties.Resources.AGENT_COLOR_32BPP;
                        break;
                    default:
                        break;
                }
                return typeString;
            }
        }

    }
}
