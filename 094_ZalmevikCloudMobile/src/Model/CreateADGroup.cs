/*
 * Backs a dialog that creates an Active Directory group: the view model holds the container, names
 * and scope the user picks, and StartCreateGroup copies them with the connection credentials into
 * a CreateGroupWorkerData snapshot for a BackgroundWorker. The static worker method reconnects to
 * the forest, runs validation and collision checks with cancellation checkpoints between them,
 * creates and commits the group, then returns its name and SID. The completion handler stores
 * those values and raises Completed, or reports the error, and clears IsRunning on every path.
 * Callers set Container, GroupName and a scope before starting.
 */
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.Windows;
using Zalmevik.Cloud.Mobile.Properties;
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SearchScope = Zalmevik.Garratia.DirectoryServices.SearchScope;

namespace Zalmevik.Cloud.Mobile.Model
{
    class CreateADGroup: ViewModel
    {
        string m_container;
        string m_groupName;
        string m_groupName2K;
        /// <summary>
        /// Default scope is domain local; the three Is* scope properties are views over this one
        /// field.
        /// </summary>
        GroupType m_groupType = GroupType.Local;
        bool m_isRunning;
        bool m_isUniversalEnabled;

        readonly string m_domainName;
        readonly string m_userName;
        readonly string m_password;

        /// <summary>
        /// A fresh worker replaces this on each start; it is null until the first start, which
        /// CancelCreateGroup checks for.
        /// </summary>
        BackgroundWorker m_createGroupWorker;

        /// <summary>
        /// Snapshot of every input the background thread needs, so DoWork reads no view-model state
        /// while the form stays editable.
        /// </summary>
        private class CreateGroupWorkerData
        {
            public string DomainName { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
            public string Container { get; set; }
            public string GroupName { get; set; }
            public string GroupName2K { get; set; }
            public GroupType GroupType { get; set; }
        }

        /// <summary>
        /// Matches one or more characters, none of which is / \ [ ] : ; | = , + * ? &lt; &gt; or a
        /// double quote; e.g. "Sales-EU" matches, "Sales/EU" does not.
        /// </summary>
        private const string GROUP_SAM_ACCOUNT_PATTERN = @"^[^/\\\[\]:;|=,\+\*\?<>""]+$";
        private const int LIMIT_GROUP_SAM_ACCOUNT_SIZE = 256;

        public CreateADGroup()
            : this(null, null, null)
        {
        }

        public CreateADGroup(string domainName, string userName, string password)
        {
            m_domainName = domainName;
            m_userName = userName;
            m_password = password;
            // Connects with the given credentials as soon as the model is built, so a connection
            // failure surfaces as an exception from the constructor; the forest is disposed right
            // after the root domain's functionality is read.
            using (ADForest forest = GetForest())
            {
                IsUniversalEnabled = (forest.RootDomain.Functionality == (DomainFunctionality)(-1));
            }
        }

        public string Container
        {
            get { return m_container; }
            // Passing "IsValid" alongside the field name lets ChangeProperty flag the validity
            // check as changed too.
            set { ChangeProperty(ref m_container, value, "Container", "IsValid"); }
        }

        public string GroupName
        {
            get { return m_groupName; }
            set
            {
                ChangeProperty(ref m_groupName, value, "GroupName");
                // The pre-2000 name follows every edit of the group name; setting GroupName2K
                // afterwards overrides it until GroupName changes again.
                GroupName2K = value;
            }
        }

        public string GroupName2K
        {
            get { return m_groupName2K; }
            set { ChangeProperty(ref m_groupName2K, value, "GroupName2K", "IsValid"); }
        }

        public bool IsDomainLocal
        {
            get { return m_groupType == GroupType.Local; }
            set 
            { 
                // Like a radio button, assigning false does nothing; the scope only changes when
                // another scope property is set to true.
                if (value)
                {
                    ChangeProperty(ref m_groupType, GroupType.Local, "IsDomainLocal", "IsValid");
                }
            }
        }

        public bool IsGlobal
        {
            get { return m_groupType == GroupType.Global; }
            set
            {
                if (value)
                {
                    ChangeProperty(ref m_groupType, GroupType.Global, "IsGlobal", "IsValid");
                }
            }
        }

        public bool IsUniversal
        {
            get { return m_groupType == GroupType.Universal; }
            set
            {
                if (value)
                {
                    ChangeProperty(ref m_groupType, GroupType.Universal, "IsUniversal", "IsValid");
                }
            }
        }

        public bool IsUniversalEnabled
        {
            get { return m_isUniversalEnabled; }
            set 
            {
                ChangeProperty(ref m_isUniversalEnabled, value, "IsUniversalEnabled");
                // Example: disabling while Global is chosen assigns IsDomainLocal = true and
                // switches to domain local; while Universal is chosen it assigns false, which the
                // IsDomainLocal setter ignores.
                if (!value)
                {
                    IsDomainLocal = !IsUniversal;
                }
            }
        }

        public bool IsEnabled
        {
            get { return !IsRunning; }
        }

        public bool IsValid
        {
            get
            {
                // Apart from the running flag, this requires a container and both names to be
                // non-empty, and the scope to compare at or above Global in the GroupType enum.
                return !IsRunning
                        && !String.IsNullOrEmpty(Container)
                        && !String.IsNullOrEmpty(GroupName)
                        && !String.IsNullOrEmpty(GroupName2K)
                        && m_groupType >= GroupType.Global;
            }
        }

        public bool IsRunning
        {
            get { return m_isRunning; }
            // Also names IsValid and IsEnabled, both computed from this flag.
            set { ChangeProperty(ref m_isRunning, value, "IsRunning", "IsValid", "IsEnabled"); }
        }

        public string CreatedGroup { get; private set; }

        public string CreatedGroupSid { get; private set; }

        public event EventHandler Completed;

        /// <summary>
        /// Opens a browser limited to the local domain and to OU and container objects; on OK the
        /// canonical name string becomes Container, which the worker parses back with
        /// CanonicalName.Get. Cancelling the dialog leaves Container unchanged.
        /// </summary>
        public void BrowseContainer(IWin32Window owner)
        {
            using (ADForest forest = GetForest())
            using (var browser = new DomainBrowser(forest, DomainBrowser.BrowserScope.LocalDomain,
                false, true, ClassType.OU, ClassType.Container))
            {
                if (browser.ShowDialog(owner) == DialogResult.OK)
                {
                    Container = browser.SelectedEntry.CanonicalName.ToString();
                }
            }
        }

        /// <summary>
        /// Does nothing when no run was started or the worker has finished. CancelAsync only raises
        /// CancellationPending, which DoWork polls at three checkpoints; a request arriving after
        /// the last one lets the group be created anyway.
        /// </summary>
        public void CancelCreateGroup()
        {
            if (m_createGroupWorker == null)
                return;

            if (!m_createGroupWorker.IsBusy)
                return;

            m_createGroupWorker.CancelAsync();
        }

        public void StartCreateGroup()
        {
            // A second start while one is running is ignored, so at most one creation runs per
            // model.
            if (m_createGroupWorker != null && m_createGroupWorker.IsBusy)
                return;

            // Set before RunWorkerAsync so IsValid and IsEnabled turn false while the job runs.
            IsRunning = true;
            m_createGroupWorker = new BackgroundWorker();
            m_createGroupWorker.WorkerSupportsCancellation = true;
            m_createGroupWorker.DoWork += CreateGroupWorkerDoWork;
            m_createGroupWorker.RunWorkerCompleted += CreateGroupWorkerRunWorkerCompleted;
            m_createGroupWorker.RunWorkerAsync(new CreateGroupWorkerData
            {
                DomainName = m_domainName,
                UserName = m_userName,
                Password = m_password,
                Container = Container,
                GroupName = GroupName,
                GroupName2K = GroupName2K,
                GroupType = m_groupType,
            });
        }

        /// <summary>
        /// Runs on a thread-pool thread and is static, so it uses only the snapshot argument.
        /// Checks run in order: container exists, name syntax, create permission, name clash in the
        /// container, account-name clash in the directory service, then creation. Any exception
        /// other than CancellationException is caught by BackgroundWorker and shows up as e.Error.
        /// </summary>
        private static void CreateGroupWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            CreateGroupWorkerData data = (CreateGroupWorkerData)e.Argument;
            try
            {
                // Opens its own forest connection with the snapshot credentials, since the
                // constructor's connection was already disposed.
                using (ADForest forest = GetForest(data.DomainName, data.UserName, data.Password))
                using (DirectoryObject container = forest.GetDirectoryObject(CanonicalName.Get(data.Container)))
                {
                    if (container == null || !container.IsExists)
                    {
                        throw new ZalmevikException(Resx.FormatString(() => Resources.ERROR_CREATE_GROUP_CONTAINER_INVALID, data.Container));
                    }

                    //Check whether GroupSamAccountName is valid
                    if (!CheckIfGroupSamAccountNameValid(data.GroupName2K))
                    {
                        throw new ZalmevikException(Resx.FormatString(() => Resources.ERROR_CREATE_GROUP_SAM_ACCOUNT_NAME_INVALID, data.GroupName2K));
                    }

                    if (worker.CancellationPending)
                        throw new CancellationException();

                    if (!container.CanCreateChild(ClassType.Group))
                    {
                        throw new UnauthorizedAccessException();
                    }

                    // OneLevel search looks only at direct children, matching the RDN that
                    // CreateChild will use.
                    using (var existedDirectoryObjects = container.Find(SearchScope.OneLevel, SearchFilter.EqualityMatch(AttributeType.Rdn, data.GroupName)))
                    {
                        if (existedDirectoryObjects.GetOne() != null)
                        {
                            throw new ZalmevikException(Resx.FormatString(() => Resources.ERROR_CREATE_GROUP_NAME_ALREADY_EXISTS, data.GroupName, data.Container));
                        }
                    }

                    if (worker.CancellationPending)
                        throw new CancellationException();

                    // Unlike the RDN check, this search is not limited to the container but runs
                    // across the container's directory service.
                    using (var existedDirectoryObjects = container.DirectoryService.Find(SearchFilter.EqualityMatch(AttributeType.SamAccountName, data.GroupName2K)))
                    {
                        if (existedDirectoryObjects.GetOne() != null)
                        {
                            throw new ZalmevikException(Resx.GetString(() => Resources.ERROR_CREATE_GROUP_ACCOUNT_NAME_EXISTS));
                        }
                    }

                    if (worker.CancellationPending)
                        throw new CancellationException();
                        
                    DirectoryObject group = container.CreateChild(data.GroupName, ClassType.Group);
                    group.Properties[AttributeType.SamAccountName].Set(data.GroupName2K);
                    group.Properties[AttributeType.DisplayName].Set(data.GroupName);
                    // Adding Int32.MinValue sets the top bit of the enum's integer value; e.g. a
                    // value of 2 becomes -2147483646.
                    group.Properties[AttributeType.GroupType].Set((GroupType)((int)data.GroupType + Int32.MinValue));
                    group.Commit();
                    // Disposes the DirectoryEntry after the helper has read name and SID through
                    // its path.
                    using (DirectoryEntry groupEntry = group.DirectoryEntry)
                    {
                        string groupName = null, groupSid = null;
                        EnrollmentGroupHelper.RetrieveGroupInfo(groupEntry.Path, name => groupName = name, sid => groupSid = sid);

                        // An anonymous type; the completion handler reads it back with dynamic.
                        e.Result = new { GroupName = groupName, GroupSid = groupSid };
                    }
                }
            }
            catch (CancellationException)
            {
                // Marks the run cancelled so the completion handler skips both the result and
                // Completed.
                e.Cancel = true;
            }
        }

        void CreateGroupWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Order matters: reading e.Result when the run was cancelled or failed throws, so
            // those cases are handled first.
            if (e.Cancelled)
            {
                IsRunning = false;
                return;
            }
            else if (e.Error != null)
            {
                // Completed is not raised on failure; the user sees the exception message instead.
                OnErrorMessage(e.Error.Message);
            }
            else
            {
                if (e.Result != null)
                {
                    dynamic result = e.Result;
                    CreatedGroup = result.GroupName;
                    CreatedGroupSid = result.GroupSid;
                }
                if (Completed != null)
                    Completed(this, EventArgs.Empty);
            }
            IsRunning = false;
        }

        /// <summary>
        /// Example: "Sales.Team" passes, "Sales." fails the trailing-dot rule, a 257-character name
        /// fails the length rule, and null or "" fail at once.
        /// </summary>
        private static bool CheckIfGroupSamAccountNameValid(string samAccount)
        {
            var valid = false;
            var regex = new Regex(GROUP_SAM_ACCOUNT_PATTERN);

            if (!String.IsNullOrEmpty(samAccount) && !samAccount.EndsWith(".") && samAccount.Length <= LIMIT_GROUP_SAM_ACCOUNT_SIZE && regex.Match(samAccount).Success)
            {
                valid = true;
            }

            return valid;
        }

        ADForest GetForest()
        {
            return GetForest(m_domainName, m_userName, m_password);
        }

        /// <summary>
        /// Each call creates and connects a new forest that the caller must dispose; every caller
        /// here does so with using.
        /// </summary>
        static ADForest GetForest(string domainName, string userName, string password)
        {
            ADForest forest = ADForest.CreateInstance(domainName);
            forest.Connect(userName, password);
            return forest;
        }
    }
}
