using Zalmevik.Garratia.Windows;
using Zalmevik.Cloud.Mobile.Properties;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Threading;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.Cloud.Mobile.View
{
    /// <summary>
    /// Dialog for creating an Active Directory group
    /// </summary>
    public partial class CreateADGroupDialog : BaseForm
    {
        private CancellationTokenSource m_cancelTokenSource;
        
        public CreateADGroupDialog()
        {
            InitializeComponent();
        }

        public string CreatedGroupName { get; private set; }
        public string CreatedGroupSid { get; private set; }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            CancelCreateGroup();
            base.OnFormClosing(e);
        }

        private void UpdateOKButton()
        {
            m_okButton.Enabled = m_cancelTokenSource == null
                              && !string.IsNullOrWhiteSpace(m_container.Text)
                              && !string.IsNullOrWhiteSpace(m_groupName.Text)
                              && !string.IsNullOrWhiteSpace(m_groupName2K.Text);
        }

        private void UpdateRunning()
        {
            var running = m_cancelTokenSource != null;
            UseWaitCursor = running;
            m_container.Enabled = !running;
            m_browseButton.Enabled = !running;
            m_groupName.Enabled = !running;
            m_groupName2K.Enabled = !running;
            m_scopeLayout.Enabled = !running;
            UpdateOKButton();
        }

        private void CancelCreateGroup()
        {
            if (m_cancelTokenSource != null)
            {
                m_cancelTokenSource.Cancel();
                m_cancelTokenSource.Dispose();
                m_cancelTokenSource = null;
            }
        }

        private void StartCreateGroup()
        {
            if (m_cancelTokenSource != null)
            {
                m_cancelTokenSource.Cancel();
                m_cancelTokenSource.Dispose();
            }

            m_cancelTokenSource = new CancellationTokenSource();
            GroupType groupType = default(GroupType);

            if (m_domainLocalOption.Checked)
                groupType = GroupType.DomainLocal;

            if (m_globalOption.Checked)
                groupType = GroupType.Global;

            if (m_universalOption.Checked)
                groupType = GroupType.Universal;

            var createGroup = new Worker
            {
                CancelToken = m_cancelTokenSource.Token,
                ContainerDN = m_container.Text, GroupName = m_groupName.Text, GroupName2K = m_groupName2K.Text,
                GroupType = groupType
            };
            createGroup
                    .StartNew(m_cancelTokenSource.Token)
                    .ContinueWith(TaskCompleted, TaskScheduler.FromCurrentSynchronizationContext());

            UpdateRunning();
        }
        private void TaskCompleted(Task<WorkerResult> task)
        {
            if (!task.IsCanceled)
            {
                if (task.IsFaulted)
                {
                    MessageBox.ShowError(task.Exception.InnerException.Message);
                    if (m_cancelTokenSource != null)
                    {
                        m_cancelTokenSource.Dispose();
                        m_cancelTokenSource = null;
                    }
                }
                else
                {
                    if (task.Result != null)
                    {
                        CreatedGroupName = task.Result.GroupName;
                        CreatedGroupSid = task.Result.GroupSid;
                    }
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }

            UpdateRunning();
        }

        private void m_container_TextChanged(object sender, EventArgs e)
        {
            UpdateOKButton();
        }

        private void m_groupName2K_KeyPress(object sender, KeyPressEventArgs e)
        {
            ValidationEvents.GroupSamAccountNameKeyPressHandler(sender, e);
        }

        private void m_groupName_TextChanged(object sender, EventArgs e)
        {
            m_groupName2K.Text = m_groupName.Text;
            UpdateOKButton();
        }

        private void m_groupName2K_TextChanged(object sender, EventArgs e)
        {
            UpdateOKButton();
        }

        private void m_browseButton_Click(object sender, EventArgs e)
        {
            using (var directoryService = ADForest.CreateInstance())
            using (var dlg = new DomainBrowser(directoryService,
                    DomainBrowser.BrowserScope.EntireDirectory,
                    false,
                    true,
                    ClassType.OU, ClassType.Container)
                )
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    m_container.Text = dlg.SelectedEntry.CanonicalName.ToString();
                }
            }
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            StartCreateGroup();
        }

        class Worker
        {
            public CancellationToken CancelToken { get; set; }
            public string ContainerDN { get; set; }
            public string GroupName { get; set; }
            public string GroupName2K { get; set; }
            public GroupType GroupType { get; set; }

            public Task<WorkerResult> StartNew(CancellationToken cancelToken)
            {
                var task = Task.Factory.StartNew<WorkerResult>(Runner, cancelToken);
                task.ContinueWith(t => t.Result);
                return task;
            }

            static bool CheckIfGroupSamAccountNameValid(string samAccount)
            {
                var valid = false;
                var regRule = new Regex(@"^[^/\\\[\]:;|=,\+\*\?<>""]+$");
                var maxAccountNameLength = 256;
                if (!String.IsNullOrEmpty(samAccount) && !samAccount.EndsWith(".") &&
                    samAccount.Length <= maxAccountNameLength && regRule.Match(samAccount).Success)
                {
                    valid = true;
                }

                return valid;
            }
            void ValidateContainer(DirectoryObject containerObject)
            {
                // Try see if we have permission to create a group
                if (containerObject == null || !containerObject.IsExists)
                {
                    throw new ZalmevikException(Resx.FormatString(() => Resources.ERROR_CREATE_GROUP_CONTAINER_INVALID, ContainerDN));
                }
                if (!CheckIfGroupSamAccountNameValid(GroupName2K))
                {
                    throw new ZalmevikException(Resx.FormatString(() => Resources.ERROR_CREATE_GROUP_SAM_ACCOUNT_NAME_INVALID,GroupName2K));
                }
                CancelToken.ThrowIfCancellationRequested();

                if (!containerObject.CanCreateChild(ClassType.Group))
                {
                    throw new UnauthorizedAccessException();
                }

                CancelToken.ThrowIfCancellationRequested();
            }

            void ValidateGroupName(DirectoryObject containerObject)
            {
                using (var results = containerObject.Find(SearchScope.OneLevel, SearchFilter.EqualityMatch(AttributeType.Rdn, GroupName)))
                {
                    var groupObject = results.GetOne();
                    if (groupObject != null)
                    {
                        throw new ZalmevikException(Resx.FormatString(() => Resources.ERROR_CREATE_GROUP_NAME_ALREADY_EXISTS, GroupName, ContainerDN));
                    }
                }
                CancelToken.ThrowIfCancellationRequested();

                using (var results = containerObject.DirectoryService.Find(SearchFilter.EqualityMatch(AttributeType.SamAccountName, GroupName2K)))
                {
                    var groupObject = results.GetOne();
                    if (groupObject != null)
                    {
                        throw new ZalmevikException(Resx.GetString(() => Resources.ERROR_CREATE_GROUP_ACCOUNT_NAME_EXISTS));
                    }
                }
                CancelToken.ThrowIfCancellationRequested();
            }

            WorkerResult Runner()
            {
                using (var forest = ADForest.CreateInstance())
                using (var containerObject = forest.GetDirectoryObject(CanonicalName.Get(ContainerDN)))
                {
                    ValidateContainer(containerObject);
                    ValidateGroupName(containerObject);
                    CancelToken.ThrowIfCancellationRequested();

                    var groupObject = containerObject.CreateChild(GroupName, ClassType.Group);
                    groupObject.Properties[AttributeType.SamAccountName].Set(GroupName2K);
                    groupObject.Properties[AttributeType.DisplayName].Set(GroupName);
                    groupObject.Properties[AttributeType.GroupType].Set((GroupType)((int)GroupType + Int32.MinValue));
                    groupObject.Commit();

                    using (var directoryEntry = groupObject.DirectoryEntry)
                    {
                        string groupName = null;
                        string groupSid = null;

                        EnrollmentGroupHelper.RetrieveGroupInfo(directoryEntry.Path,
                            name => groupName = name,
                            sid => groupSid = sid);

                        return new WorkerResult()
                        {
                            GroupName = groupName,
                            GroupSid = groupSid
                        };
                    }
                }
            }
        }

        class WorkerResult
        {
            public string GroupName { get; set; }
            public string GroupSid { get; set; }
        }
    }
}
