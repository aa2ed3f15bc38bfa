using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Auth.Center.Properties;

namespace Zalmevik.DirectAuthorize.Auth.Center
{
    /// <summary>
    /// Model of a role definition right, shown by the right's property pages (General, Match
    /// Criteria, Run As).
    /// </summary>
    internal class RightModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Every text shows the loading text until InitializeData runs; the optional rows start
        /// hidden.
        /// </summary>
        public RightModel()
        {
            Name = Resources.DzInfoLoading;
            RightType = Resources.DzInfoLoading;
            Description = Resources.DzInfoLoading;
            Priority = Resources.DzInfoLoading;
            RunAsUser = Resources.DzInfoLoading;
            Authentication = Resources.DzInfoLoading;
        }

        public void InitializeData(RoleDefinitionRightDisplayInfo item, IEnumerable<RightDefinitionCriteriaDisplayInfo> criteriaItems)
        {
            Name = item.RightReference;
            CanonicalName = item.CanonicalName;
            RightType = GetRightType(item.RightType);
            Description = string.IsNullOrEmpty(item.Description) ? Resources.DzInfoNone : item.Description;
            Priority = item.Priority.ToString(System.Globalization.CultureInfo.CurrentCulture);

            ShowApplication = item.ShowApplication;
            Application = string.IsNullOrEmpty(item.Application) ? Resources.DzInfoNone : item.Application;
            Paths = (item.Paths == null || item.Paths.Length == 0) ? Resources.DzInfoPathStandardSystemPath : string.Join(System.Environment.NewLine, item.Paths);
            Arguments = item.Arguments == null ? Resources.DzInfoArgumentsAny : (item.Arguments.Length == 0 ? Resources.DzInfoArgumentNotPermitted : item.Arguments);
            MatchCase = item.MatchCase ? Resources.DzInfoYes : Resources.DzInfoNo;

            var groups = item.AdditionalGroups ?? new string[0];
            switch (item.AccountType)
            {
                case ElevatedAccountType.Self:
                    RunAsUser = groups.Length == 0 ? Resources.DzInfoRunAsSelf :
                        groups.Length == 1 ? Resources.DzInfoRunAsSelfWithGroup : Resources.DzInfoRunAsSelfWithGroups;
                    break;
                case ElevatedAccountType.ServiceAccount:
                    RunAsUser = string.IsNullOrEmpty(item.ServiceAccount) ? Resources.DzInfoRunAsUnknown : item.ServiceAccount;
                    break;
                default:
                    RunAsUser = Resources.DzInfoRunAsUnknown;
                    break;
            }
            ShowRunAsUser = true;
            RunAsGroup = groups.Length == 1 ? groups[0] : null;
            ShowRunAsGroup = groups.Length == 1;
            RunAsGroups = groups.Length > 1 ? groups : null;
            ShowRunAsGroups = groups.Length > 1;

            Authentication = ConsoleWriter.GetAuthType(item.AuthRequired);
            HasCriteria = criteriaItems != null && criteriaItems.Any();
        }

        private static string GetRightType(RightType rightType)
        {
            switch (rightType)
            {
                case Agent.Common.RightType.Application:
                case Agent.Common.RightType.DeleTest:
                    return Resources.DzInfoRightTypeApplication;
                case Agent.Common.RightType.Desktop:
                    return Resources.DzInfoRightTypeDesktop;
                case Agent.Common.RightType.Network:
                    return Resources.DzInfoRightTypeNetworkAccess;
                default:
                    return Resources.DzInfoUnknown;
            }
        }

        public string Name { get => m_name; set => ChangeProperty(ref m_name, value, @"Name"); }
        public string CanonicalName { get => m_canonicalName; set => ChangeProperty(ref m_canonicalName, value, @"CanonicalName"); }
        public string RightType { get => m_rightType; set => ChangeProperty(ref m_rightType, value, @"RightType"); }
        public string Description { get => m_description; set => ChangeProperty(ref m_description, value, @"Description"); }
        public string Priority { get => m_priority; set => ChangeProperty(ref m_priority, value, @"Priority"); }
        public bool ShowApplication { get => m_showApplication; set => ChangeProperty(ref m_showApplication, value, @"ShowApplication"); }
        public string Application { get => m_application; set => ChangeProperty(ref m_application, value, @"Application"); }
        public string Paths { get => m_paths; set => ChangeProperty(ref m_paths, value, @"Paths"); }
        public string Arguments { get => m_arguments; set => ChangeProperty(ref m_arguments, value, @"Arguments"); }
        public string MatchCase { get => m_matchCase; set => ChangeProperty(ref m_matchCase, value, @"MatchCase"); }
        public bool ShowRunAsUser { get => m_showRunAsUser; set => ChangeProperty(ref m_showRunAsUser, value, @"ShowRunAsUser"); }
        public string RunAsUser { get => m_runAsUser; set => ChangeProperty(ref m_runAsUser, value, @"RunAsUser"); }
        public bool ShowRunAsGroup { get => m_showRunAsGroup; set => ChangeProperty(ref m_showRunAsGroup, value, @"ShowRunAsGroup"); }
        public string RunAsGroup { get => m_runAsGroup; set => ChangeProperty(ref m_runAsGroup, value, @"RunAsGroup"); }
        public bool ShowRunAsGroups { get => m_showRunAsGroups; set => ChangeProperty(ref m_showRunAsGroups, value, @"ShowRunAsGroups"); }
        public string[] RunAsGroups { get => m_runAsGroups; set => ChangeProperty(ref m_runAsGroups, value, @"RunAsGroups"); }
        public string Authentication { get => m_authentication; set => ChangeProperty(ref m_authentication, value, @"Authentication"); }
        public bool HasCriteria { get => m_hasCriteria; set => ChangeProperty(ref m_hasCriteria, value, @"HasCriteria"); }

        private void ChangeProperty<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private string m_name;
        private string m_canonicalName;
        private string m_rightType;
        private string m_description;
        private string m_priority;
        private bool m_showApplication;
        private string m_application;
        private string m_paths;
        private string m_arguments;
        private string m_matchCase;
        private bool m_showRunAsUser;
        private string m_runAsUser;
        private bool m_showRunAsGroup;
        private string m_runAsGroup;
        private bool m_showRunAsGroups;
        private string[] m_runAsGroups;
        private string m_authentication;
        private bool m_hasCriteria;
    }
}
