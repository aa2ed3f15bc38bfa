/*
 * Lists each feature of an IdentityPlatformModel with its status, enables Details when the
 * selected feature has detail, and, on a joined machine, offers a choice of authentication source
 * that is written to AgentSettings.MfaSource. UpdateFeaturesUI is the single refresh path: it runs
 * on model assignment, on selection change and after each detail dialog. The model's IsBusy
 * changes disable Details or recompute it.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
    using System.Windows.Forms;
    public partial class IdentityPlatformFeatureUserControl : UserControl
    {
        /// <summary>
        /// Maps the integer stored in AgentSettings.MfaSource to display text; the combo handler
        /// looks the text back up, so combo items must equal these values.
        /// </summary>
        Dictionary<int, string> MfaSourceMap = null;
        public IdentityPlatformFeatureUserControl()
        {
            InitializeComponent();

            MfaSourceMap = new Dictionary<int, string>();
            MfaSourceMap.Add(0, "Multi-factor authentication");
            MfaSourceMap.Add(1, "RADIUS authentication");
        }

        IdentityPlatformModel m_PlatformModel = null;
        internal IdentityPlatformModel PlatformModel
        {
            get => m_PlatformModel;
            // Unsubscribes from the previous model before subscribing to the new one, so events
            // are not handled twice; the value must not be null, as both the subscription and the
            // refresh dereference it.
            set
            {
                if (m_PlatformModel != null)
                {
                    m_PlatformModel.PropertyChanged -= ModelPropertyChanged;
                }
                m_PlatformModel = value;
                m_PlatformModel.PropertyChanged += ModelPropertyChanged;
                UpdateFeaturesUI();
            }
        }

        private bool IsAlternativeMFAFromGP
        {
            get
            {
                return RegistryReader.MachineValueExists(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.MFA_SOURCE, true);
            }
        }

        private void UpdateFeaturesUI()
        {
            // Rows are keyed by feature name and updated in place, so repeated refreshes never
            // duplicate them.
            foreach (var feature in m_PlatformModel.Features)
            {
                if (!listView1.Items.ContainsKey(feature.Key))
                {
                    listView1.Items.Add(feature.Key, feature.Key, "");
                }
                // SubItems[0] is the item's own text, so the status lives at index 1.
                if (listView1.Items[feature.Key].SubItems.Count <= 1)
                    listView1.Items[feature.Key].SubItems.Add("");
                listView1.Items[feature.Key].SubItems[1].Text = feature.Value;
            }

            if (m_PlatformModel.IsJoined)
            {
                m_MfaSourceLabel.Visible = m_MfaSources.Visible = true;
                // Locked case: the combo holds one disabled entry, the stored source, or the
                // default when the source setting is disabled.
                if (IsAlternativeMFAFromGP || !AgentSettings.MfaSourceEnabled)
                {
                    m_MfaSources.Items.Clear();
                    m_MfaSources.Items.Add(
                        MfaSourceMap[AgentSettings.MfaSourceEnabled ?
                            AgentSettings.MfaSource : RegistrySchema.Agent.MFA_SOURCE_DEFAULT]);
                    m_MfaSources.SelectedIndex = 0;
                    m_MfaSources.Enabled = false;
                }
                else
                {
                    int curSource = AgentSettings.MfaSource;
                    m_MfaSources.Items.Clear();
                    // Offers every feature whose status is not "Disabled". Example: stored source
                    // 1 with only "Multi-factor authentication" enabled finds no match, so index 0
                    // stays selected.
                    m_MfaSources.Items.AddRange((from feature in m_PlatformModel.Features
                                                 where feature.Value != "Disabled"
                                                 select feature.Key).ToArray()
                                                );
                    // Setting SelectedIndex raises the combo's SelectedIndexChanged, which writes
                    // the shown source back to AgentSettings.MfaSource.
                    if (m_MfaSources.Items.Count > 0)
                        m_MfaSources.SelectedIndex = 0;
                    for (int i = 0; i < m_MfaSources.Items.Count; i++)
                    {
                        if (m_MfaSources.Items[i].ToString() == MfaSourceMap[curSource])
                        {
                            m_MfaSources.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
            else
            {
                m_MfaSourceLabel.Visible = m_MfaSources.Visible = false;
            }

            UpdateDetailButton();
        }

        /// <summary>
        /// Details is enabled only when a row is selected and the model reports detail for its key.
        /// </summary>
        private void UpdateDetailButton()
        {
            if (this.listView1.SelectedItems.Count > 0)
            {
                string keyName = this.listView1.SelectedItems[0].Name;
                this.m_detailsButton.Enabled = m_PlatformModel.HasDetail(keyName);
            }
            else
            {
                this.m_detailsButton.Enabled = false;
            }

        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs evt)
        {
            // Only IsBusy matters: Details is disabled while busy and recomputed once the model is
            // idle.
            if (evt.PropertyName == "IsBusy")
            {
                if (m_PlatformModel.IsBusy)
                {
                    this.m_detailsButton.Enabled = false;
                }
                else
                {
                    UpdateDetailButton();
                }
            }
        }

        private void m_detailsButton_Click(object sender, EventArgs e)
        {
            if (this.listView1.SelectedItems.Count > 0)
            {
                string keyName = this.listView1.SelectedItems[0].Name;
                m_PlatformModel.ShowDetailDialog(keyName);
                // Refreshes after the modal dialog returns so rows and the source choice reflect
                // the model's current state.
                UpdateFeaturesUI();
            }
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Rebuilds the combo as well, so each selection change also rewrites
            // AgentSettings.MfaSource.
            UpdateFeaturesUI();
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // First throws if the selected text is not a value of MfaSourceMap.
            AgentSettings.MfaSource = (from pair in MfaSourceMap
                                       where pair.Value == m_MfaSources.SelectedItem.ToString()
                                       select pair.Key).First();
        }

        private void listView1_ItemActivate(object sender, EventArgs e)
        {
            if (this.listView1.SelectedItems.Count > 0)
            {
                string keyName = this.listView1.SelectedItems[0].Name;
                // Activation checks HasDetail itself, since it does not go through the Details
                // button's enabled state.
                if(m_PlatformModel.HasDetail(keyName))
                {
                    m_PlatformModel.ShowDetailDialog(keyName);
                    UpdateFeaturesUI();
                }
            }
        }
    }
}
