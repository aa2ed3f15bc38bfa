/*
 * Edits an enrollment group by choosing a group and a device container. The nested Model is bound
 * through the designer's binding source to the two text boxes and to the OK button's Enabled
 * state. The button handlers only forward to the model, and the model's ConfirmPrompt and
 * MessagePrompt events come back here to be shown as message boxes. On OK the dialog closes only
 * if Model.Validate succeeds. Callers then read GroupName, GroupSid and DeviceContainer, which may
 * have been changed by that validation.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.Windows;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.iOS.Proxy;
using Zalmevik.Cloud.Mobile.Model;
using Properties = Zalmevik.Cloud.Mobile.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.Cloud.Mobile
{
    partial class EnrollmentGroupDialog : BaseForm
    {
        private readonly Model m_model;

        public EnrollmentGroupDialog(Collection<EnrollmentGroup> currentGroups, string proxyId, EnrollmentGroup group = null)
        {
            InitializeComponent();
            m_model = new Model(currentGroups, proxyId, group);
            // The model must be created after InitializeComponent. This line swaps the design-time
            // type for the live instance, so the bindings to GroupName, DeviceContainer and
            // IsValid read and write this model.
            m_bindingSource.DataSource = m_model;            
            m_model.ConfirmPrompt += ModelConfirmPrompt;
            m_model.MessagePrompt += ModelMessagePrompt;
        }

        /// <summary>
        /// These values are meant to be read after the dialog returns OK. By then Validate has
        /// resolved the SID and normalised the container DN.
        /// </summary>
        public string GroupName {  get { return m_model.GroupName; } }
        public string GroupSid { get { return m_model.GroupSid; } }
        public string DeviceContainer { get { return m_model.DeviceContainer; } }        

        private void ModelConfirmPrompt(object sender, ConfirmPromptEventArgs e)
        {
            // An unrecognised prompt type shows nothing and leaves the result at No, so it is
            // cancelled.
            var result = DialogResult.No;
            switch (e.Type)
            {
                case ConfirmPromptEventArgs.ConfirmType.Warning:
                    result = MessageBox.ShowWarningQuestion(e.Message);
                    break;
                case ConfirmPromptEventArgs.ConfirmType.Question:
                    result = MessageBox.ShowQuestion(e.Message);
                    break;
            }

            // Every answer other than Yes marks the event as cancelled for the model.
            if (result != DialogResult.Yes) e.Cancel = true;
        }

        private void ModelMessagePrompt(object sender, MessagePromptEventArgs e)
        {
            // Message types not listed here are ignored without showing anything.
            switch (e.Type)
            {
                case MessagePromptEventArgs.MessageType.Information:
                    MessageBox.ShowInformation(e.Message);
                    break;
                case MessagePromptEventArgs.MessageType.Warning:
                    MessageBox.ShowWarning(e.Message);
                    break;
                case MessagePromptEventArgs.MessageType.Error:
                    MessageBox.ShowError(e.Message);
                    break;
            }
        }

        private void ContainerBrowseButtonClick(object sender, EventArgs e)
        {
            m_model.BrowseContainer(this);
        }

        private void GroupCreateButtonClick(object sender, EventArgs e)
        {
            m_model.CreateGroup(this);            
        }

        private void GroupBrowseButtonClick(object sender, EventArgs e)
        {
            m_model.BrowseGroup(this);
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            // On failure Validate has already reported the problem, and the dialog stays open for
            // correction.
            if (m_model.Validate())
                DialogResult = DialogResult.OK;
        }

        #region Model
        
        /// <summary>
        /// Keeps the editable state of the dialog and runs the directory checks behind the OK
        /// button.
        /// </summary>
        private class Model : ViewModel
        {
            private readonly Collection<EnrollmentGroup> m_currentGroups;
            private readonly string m_proxyId;
            /// <summary>
            /// Holds the group being edited, or a blank one for a new entry. Its SID exempts the
            /// group from the duplicate check against itself.
            /// </summary>
            private readonly EnrollmentGroup m_oldGroup;
            private string m_deviceContainer;
            private string m_groupName;
            private string m_groupSid;

            public Model(Collection<EnrollmentGroup> currentGroups, string proxyId, EnrollmentGroup oldGroup)
            {
                m_currentGroups = currentGroups;
                m_proxyId = proxyId;
                // With a null group all three fields start with a blank EnrollmentGroup's values,
                // so IsValid is false until both fields are filled.
                m_oldGroup = oldGroup ?? new EnrollmentGroup();
                m_groupName = m_oldGroup.GroupName;
                m_deviceContainer = m_oldGroup.Container;
                m_groupSid = m_oldGroup.GroupSid;
            }

            public string DeviceContainer
            {
                get { return m_deviceContainer; }
                set { ChangeProperty(ref m_deviceContainer, value, "DeviceContainer", "IsValid"); }
            }

            public string GroupName
            {
                get { return m_groupName; }
                set
                {
                    ChangeProperty(ref m_groupName, value, "GroupName", "IsValid");
                    // Any change of name discards the SID, so Validate resolves it again. A SID
                    // supplied together with a name must be set after the name, or it is wiped.
                    GroupSid = null;
                }
            }

            public string GroupSid
            {
                get { return m_groupSid; }
                set { ChangeProperty(ref m_groupSid, value, "GroupSid", "IsValid"); }
            }

            /// <summary>
            /// This only checks that both fields are non-empty. Whitespace passes here but is
            /// rejected by Validate.
            /// </summary>
            public bool IsValid { get { return !String.IsNullOrEmpty(DeviceContainer) && !String.IsNullOrEmpty(GroupName); } }

            public void BrowseContainer(IWin32Window owner)
            {
                var container = EnrollmentGroupHelper.BrowseDeviceContainer(this, owner, m_proxyId);
                // A null or empty result from browsing leaves the current container unchanged.
                if (!String.IsNullOrEmpty(container))
                    DeviceContainer = container;
            }

            public void CreateGroup(IWin32Window owner)
            {
                EnrollmentGroupHelper.CreateGroup(this, owner, name => { GroupName = name; }, sid => { GroupSid = sid; });
            }

            public void BrowseGroup(IWin32Window owner)
            {
                EnrollmentGroupHelper.BrowseGroup(this, owner, name => { GroupName = name; }, sid => { GroupSid = sid; });
            }

            public bool Validate()
            {
                try
                {
                    if (String.IsNullOrWhiteSpace(DeviceContainer))
                        throw new ZalmevikException(Resx.GetString(() => Properties.Resources.ERROR_DEVICE_CONTAINER_EMPTY));
                    if (String.IsNullOrWhiteSpace(GroupName))
                        throw new ZalmevikException(Resx.GetString(() => Properties.Resources.ERROR_JOINED_GROUP_EMPTY));

                    // The SID is null only when the name was typed or changed after the last pick,
                    // so it is looked up from the name.
                    if (GroupSid == null) GroupSid = EnrollmentGroupHelper.GetGroupSid(GroupName);

                    // The duplicate check is skipped when the SID equals the edited group's own
                    // SID. For example, reopening an existing group without changing it does not
                    // clash with its own entry in m_currentGroups.
                    if (!String.Equals(m_oldGroup.GroupSid, GroupSid, StringComparison.OrdinalIgnoreCase) &&
                        m_currentGroups.Any(g => String.Equals(g.GroupSid, GroupSid, StringComparison.OrdinalIgnoreCase)))
                        throw new ZalmevikException(Resx.GetString(() => Properties.Resources.ERROR_JOINED_GROUP_EXISTS));

                    if (!EnrollmentGroupHelper.IsGroupExists(GroupSid))
                        throw new ZalmevikException(Resx.GetString(() => Properties.Resources.ERROR_JOINED_GROUP_INVALID));

                    // The domain taken from the container's DN must match one of the current
                    // forest's domains, compared case-insensitively.
                    var containerDomain = ADUtility.DomainFromDN(DeviceContainer);
                    if (!iOSSettings.CurrentForestDomains.Any(d => containerDomain.Equals(d, StringComparison.OrdinalIgnoreCase)))
                        throw new ZalmevikException(Resx.GetString(() => Properties.Resources.ERROR_DEVICE_CONTAINER_NOT_SAME_FOREST));

                    using (var forest = ADForest.CreateInstance())
                    {
                        var sids = InternalProxyClient.GetComputerSids(m_proxyId);
                        using (var container = forest.GetDirectoryObject(DistinguishedName.Get(DeviceContainer)))
                        {
                            // A false result returns without raising an error here. Any message is
                            // left to the helper.
                            if (!EnrollmentGroupHelper.ValidateDeviceContainer(this, container, false, sids, DeviceContainer))
                                return false;

                            var dn = container.DN.ToString();
                            // The DN read back from the directory replaces the typed text when the
                            // strings differ, and the binding shows the corrected form.
                            if (!String.Equals(DeviceContainer, dn))
                                DeviceContainer = dn; // Update DeviceContainer to a correct format.
                        }
                    }
                }
                catch (TranslationException)
                {
                    // A TranslationException from any of the checks above is shown as the
                    // canonical-name error, not with its own text.
                    OnErrorMessage(Resx.GetString(() => Properties.Resources.ERROR_CANONICAL_NAME_INVALID));
                    return false;
                }
                catch (ZalmevikException e)
                {
                    OnErrorMessage(e.Message);
                    return false;
                }
                catch (Exception e)
                {
                    // Unexpected failures are also logged in full before their message is shown.
                    ProxyClient.Log.Error("Error occurred in Validate: {0}", e);
                    OnErrorMessage(e.Message);
                    return false;
                }

                // True only when every check passed. GroupSid and DeviceContainer may have been
                // updated along the way.
                return true;
            }
        }

        #endregion
    }
}
