using System.Collections.Generic;
using System.ComponentModel;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Auth.Center.Properties;

namespace Zalmevik.DirectAuthorize.Auth.Center
{
    /// <summary>
    /// Model of one match criterion of an application right, shown by the criterion's General
    /// and Details pages. Each property row shows only when the criterion uses it.
    /// </summary>
    internal class CriteriaModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public CriteriaModel()
        {
            Description = Resources.DzInfoLoading;
            FileType = Resources.DzInfoLoading;
        }

        public void InitializeData(RightDefinitionCriteriaDisplayInfo item)
        {
            Description = GetDescription(item.Description);
            FileType = GetFileType(item.FileType);

            Set(@"File", item.ShowFile, item.FileName);
            Set(@"Paths", item.ShowFile, (item.Paths == null || item.Paths.Length == 0) ? Resources.DzInfoPathStandardSystemPath : string.Join(System.Environment.NewLine, item.Paths));
            Set(@"Arguments", item.ShowArguments, string.IsNullOrEmpty(item.Arguments) ? Resources.DzInfoNone : item.Arguments);
            Set(@"MatchCase", item.ShowArguments, GetYesNo(item.MatchCase));
            Set(@"MatchWholeString", item.ShowArguments, GetYesNo(item.MatchWholeString));

            Set(@"CompanyName", item.ShowCompanyName, GetProperty(item.CompanyNameMatchType, item.CompanyName));
            Set(@"FileDescription", item.ShowFileDescription, GetProperty(item.FileDescriptionMatchType, item.FileDescription));
            Set(@"FileVersion", item.ShowFileVersion, GetProperty(item.FileVersionMatchType, item.FileVersion));
            Set(@"ProductName", item.ShowProductName, GetProperty(item.ProductNameMatchType, item.ProductName));
            Set(@"ProductVersion", item.ShowProductVersion, GetProperty(item.ProductVersionMatchType, item.ProductVersion));
            Set(@"FileHash", item.ShowFileHash, item.FileHash);
            Set(@"FileOwner", item.ShowFileOwner, GetFileOwner(item.FileOwnerType, item.FileOwner));
            Set(@"Publisher", item.ShowPublisher, GetProperty(item.PublisherMatchType, item.Publisher));
            Set(@"SerialNumber", item.ShowSerialNumber, GetProperty(item.SerialNumberMatchType, item.SerialNumber));
            Set(@"RequireAdministrator", item.ShowRequireAdministrator, GetYesNo(item.RequireAdministrator));
        }

        internal static string GetDescription(string description)
        {
            return string.IsNullOrEmpty(description) ? Resources.DzInfoNoDescription : description;
        }

        internal static string GetFileType(FileType fileType)
        {
            switch (fileType)
            {
                case Agent.Common.FileType.Bat: return Resources.DzInfoFileTypeBat;
                case Agent.Common.FileType.Cmd: return Resources.DzInfoFileTypeCmd;
                case Agent.Common.FileType.Com: return Resources.DzInfoFileTypeCom;
                case Agent.Common.FileType.Cpl: return Resources.DzInfoFileTypeCpl;
                case Agent.Common.FileType.Executable: return Resources.DzInfoFileTypeExe;
                case Agent.Common.FileType.Msc: return Resources.DzInfoFileTypeMsc;
                case Agent.Common.FileType.Msi: return Resources.DzInfoFileTypeMsi;
                case Agent.Common.FileType.Msp: return Resources.DzInfoFileTypeMsp;
                case Agent.Common.FileType.Ps: return Resources.DzInfoFileTypePs1;
                case Agent.Common.FileType.Vbs: return Resources.DzInfoFileTypeVbs;
                case Agent.Common.FileType.Wsf: return Resources.DzInfoFileTypeWsf;
                default: return Resources.DzInfoFileTypeUnknown;
            }
        }

        /// <summary>
        /// The match type becomes wording around the value, e.g. Contains with "Tool" gives
        /// "contains 'Tool'". An unlisted match type shows the bare value.
        /// </summary>
        internal static string GetProperty(MatchType matchType, string value)
        {
            switch (matchType)
            {
                case MatchType.Equals: return SafeFormat.Format(Resources.DzInfoMatchEquals, value);
                case MatchType.EqualsCaseSensitive: return SafeFormat.Format(Resources.DzInfoMatchEqualsSensitive, value);
                case MatchType.Contains: return SafeFormat.Format(Resources.DzInfoMatchContains, value);
                case MatchType.ContainsCaseSensitive: return SafeFormat.Format(Resources.DzInfoMatchContainsSensitive, value);
                case MatchType.EarlierThanOrEqualTo: return SafeFormat.Format(Resources.DzInfoMatchEarlierThanOrEqualTo, value);
                case MatchType.LaterThanOrEqualTo: return SafeFormat.Format(Resources.DzInfoMatchLaterThanOrEqualTo, value);
                case MatchType.StartsWith: return SafeFormat.Format(Resources.DzInfoMatchStartsWith, value);
                case MatchType.EndsWith: return SafeFormat.Format(Resources.DzInfoMatchEndsWith, value);
                default: return value;
            }
        }

        private static string GetFileOwner(FileOwnerType fileOwnerType, string value)
        {
            switch (fileOwnerType)
            {
                case FileOwnerType.LocalGroup: return SafeFormat.Format(Resources.DzInfoFileOwnerTypeLocalGroup, value);
                case FileOwnerType.LocalUser: return SafeFormat.Format(Resources.DzInfoFileOwnerTypeLocalUser, value);
                default: return value;
            }
        }

        private static string GetYesNo(bool val)
        {
            return val ? Resources.DzInfoYes : Resources.DzInfoNo;
        }

        /// <summary>
        /// Text of a row by property name; a hidden row has no text.
        /// </summary>
        public string this[string name] => m_values.TryGetValue(name, out var value) ? value : null;

        public bool IsShown(string name) => m_values.ContainsKey(name);

        private void Set(string name, bool show, string value)
        {
            if (show)
                m_values[name] = value;
            else
                m_values.Remove(name);
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public string Description { get => m_description; set { m_description = value; PropertyChanged(this, new PropertyChangedEventArgs(@"Description")); } }
        public string FileType { get => m_fileType; set { m_fileType = value; PropertyChanged(this, new PropertyChangedEventArgs(@"FileType")); } }

        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();
        private string m_description;
        private string m_fileType;
    }
}
