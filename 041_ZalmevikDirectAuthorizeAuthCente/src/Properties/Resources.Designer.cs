namespace Zalmevik.DirectAuthorize.Auth.Center.Properties {

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zalmevik.DirectAuthorize.Auth.Center.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string __SUITE_NAME_ABOUT {
            get {
                return ResourceManager.GetString("__SUITE_NAME_ABOUT", resourceCulture);
            }
        }

        internal static string DefinitionSettingsText {
            get {
                return ResourceManager.GetString("DefinitionSettingsText", resourceCulture);
            }
        }
        
        internal static string DzInfoAll {
            get {
                return ResourceManager.GetString("DzInfoAll", resourceCulture);
            }
        }
        
        internal static string DzInfoArgumentNotPermitted {
            get {
                return ResourceManager.GetString("DzInfoArgumentNotPermitted", resourceCulture);
            }
        }
        
        internal static string DzInfoArgumentsAny {
            get {
                return ResourceManager.GetString("DzInfoArgumentsAny", resourceCulture);
            }
        }
        
        internal static string DzInfoAuditAvailable {
            get {
                return ResourceManager.GetString("DzInfoAuditAvailable", resourceCulture);
            }
        }
        
        internal static string DzInfoAuditLoading {
            get {
                return ResourceManager.GetString("DzInfoAuditLoading", resourceCulture);
            }
        }
        
        internal static string DzInfoAuditNA {
            get {
                return ResourceManager.GetString("DzInfoAuditNA", resourceCulture);
            }
        }
        
        internal static string DzInfoAuditNotAvailable {
            get {
                return ResourceManager.GetString("DzInfoAuditNotAvailable", resourceCulture);
            }
        }
        
        internal static string DzInfoAuditNotRequired {
            get {
                return ResourceManager.GetString("DzInfoAuditNotRequired", resourceCulture);
            }
        }
        
        internal static string DzInfoAuditRequested {
            get {
                return ResourceManager.GetString("DzInfoAuditRequested", resourceCulture);
            }
        }
        
        internal static string DzInfoAuditRequired {
            get {
                return ResourceManager.GetString("DzInfoAuditRequired", resourceCulture);
            }
        }
        
        internal static string DzInfoCustom {
            get {
                return ResourceManager.GetString("DzInfoCustom", resourceCulture);
            }
        }
        
        internal static string DzInfoFileOwnerTypeLocalGroup {
            get {
                return ResourceManager.GetString("DzInfoFileOwnerTypeLocalGroup", resourceCulture);
            }
        }
        
        internal static string DzInfoFileOwnerTypeLocalUser {
            get {
                return ResourceManager.GetString("DzInfoFileOwnerTypeLocalUser", resourceCulture);
            }
        }
        
        internal static string DzInfoFileTypeBat {
            get {
                return ResourceManager.GetString("DzInfoFileTypeBat", resourceCulture);
            }
        }
        
        internal static string DzInfoFileTypeCmd {
            get {
                return ResourceManager.GetString("DzInfoFileTypeCmd", resourceCulture);
            }
        }
        
        internal static string DzInfoFileTypeCom {
            get {
                return ResourceManager.GetString("DzInfoFileTypeCom", resourceCulture);
            }
        }
        
        internal static string DzInfoFileTypeCpl {
            get {
                return ResourceManager.GetString("DzInfoFileTypeCpl", resourceCulture);
            }
        }
        
        internal static string DzInfoFileTypeExe {
            get {
                return ResourceManager.GetString("DzInfoFileTypeExe", resourceCulture);
            }
        }
        
        internal static string DzInfoFileTypeMsc {
            get {
                return ResourceManager.GetString("DzInfoFileTypeMsc", resourceCulture);
            }
        }
        
        internal static string DzInfoFileTypeMsi {
            get {
                return ResourceManager.GetString("DzInfoFileTypeMsi", resourceCulture);
            }
        }
        
        internal static string DzInfoFileTypeMsp {
            get {
                return ResourceManager.GetString("DzInfoFileTypeMsp", resourceCulture);
            }
        }
        
        internal static string DzInfoFileTypePs1 {
            get {
                return ResourceManager.GetString("DzInfoFileTypePs1", resourceCulture);
            }
        }
        
        internal static string DzInfoFileTypeUnknown {
            get {
                return ResourceManager.GetString("DzInfoFileTypeUnknown", resourceCulture);
            }
        }
        
        internal static string DzInfoFileTypeVbs {
            get {
                return ResourceManager.GetString("DzInfoFileTypeVbs", resourceCulture);
            }
        }
        
        internal static string DzInfoFileTypeWsf {
            get {
                return ResourceManager.GetString("DzInfoFileTypeWsf", resourceCulture);
            }
        }
        
        internal static string DzInfoImmediate {
            get {
                return ResourceManager.GetString("DzInfoImmediate", resourceCulture);
            }
        }
        
        internal static string DzInfoLoading {
            get {
                return ResourceManager.GetString("DzInfoLoading", resourceCulture);
            }
        }
        
        internal static string DzInfoLocationComputer {
            get {
                return ResourceManager.GetString("DzInfoLocationComputer", resourceCulture);
            }
        }
        
        internal static string DzInfoLocationComputerRole {
            get {
                return ResourceManager.GetString("DzInfoLocationComputerRole", resourceCulture);
            }
        }
        
        internal static string DzInfoLoginConsole {
            get {
                return ResourceManager.GetString("DzInfoLoginConsole", resourceCulture);
            }
        }
        
        internal static string DzInfoLoginConsoleRemote {
            get {
                return ResourceManager.GetString("DzInfoLoginConsoleRemote", resourceCulture);
            }
        }
        
        internal static string DzInfoLoginPsRemote {
            get {
                return ResourceManager.GetString("DzInfoLoginPsRemote", resourceCulture);
            }
        }
        
        internal static string DzInfoLoginRemote {
            get {
                return ResourceManager.GetString("DzInfoLoginRemote", resourceCulture);
            }
        }
        
        internal static string DzInfoMatchContains {
            get {
                return ResourceManager.GetString("DzInfoMatchContains", resourceCulture);
            }
        }
        
        internal static string DzInfoMatchContainsSensitive {
            get {
                return ResourceManager.GetString("DzInfoMatchContainsSensitive", resourceCulture);
            }
        }
        
        internal static string DzInfoMatchEarlierThanOrEqualTo {
            get {
                return ResourceManager.GetString("DzInfoMatchEarlierThanOrEqualTo", resourceCulture);
            }
        }
        
        internal static string DzInfoMatchEndsWith {
            get {
                return ResourceManager.GetString("DzInfoMatchEndsWith", resourceCulture);
            }
        }
        
        internal static string DzInfoMatchEquals {
            get {
                return ResourceManager.GetString("DzInfoMatchEquals", resourceCulture);
            }
        }
        
        internal static string DzInfoMatchEqualsSensitive {
            get {
                return ResourceManager.GetString("DzInfoMatchEqualsSensitive", resourceCulture);
            }
        }
        
        internal static string DzInfoMatchIs {
            get {
                return ResourceManager.GetString("DzInfoMatchIs", resourceCulture);
            }
        }
        
        internal static string DzInfoMatchLaterThanOrEqualTo {
            get {
                return ResourceManager.GetString("DzInfoMatchLaterThanOrEqualTo", resourceCulture);
            }
        }
        
        internal static string DzInfoMatchStartsWith {
            get {
                return ResourceManager.GetString("DzInfoMatchStartsWith", resourceCulture);
            }
        }
        
        internal static string DzInfoNever {
            get {
                return ResourceManager.GetString("DzInfoNever", resourceCulture);
            }
        }
        
        internal static string DzInfoNo {
            get {
                return ResourceManager.GetString("DzInfoNo", resourceCulture);
            }
        }
        
        internal static string DzInfoNoDescription {
            get {
                return ResourceManager.GetString("DzInfoNoDescription", resourceCulture);
            }
        }
        
        internal static string DzInfoNone {
            get {
                return ResourceManager.GetString("DzInfoNone", resourceCulture);
            }
        }
        
        internal static string DzInfoPathStandardSystemPath {
            get {
                return ResourceManager.GetString("DzInfoPathStandardSystemPath", resourceCulture);
            }
        }
        
        internal static string DzInfoRightTypeApplication {
            get {
                return ResourceManager.GetString("DzInfoRightTypeApplication", resourceCulture);
            }
        }
        
        internal static string DzInfoRightTypeDesktop {
            get {
                return ResourceManager.GetString("DzInfoRightTypeDesktop", resourceCulture);
            }
        }
        
        internal static string DzInfoRightTypeNetworkAccess {
            get {
                return ResourceManager.GetString("DzInfoRightTypeNetworkAccess", resourceCulture);
            }
        }
        
        internal static string DzInfoRunAsSelf {
            get {
                return ResourceManager.GetString("DzInfoRunAsSelf", resourceCulture);
            }
        }
        
        internal static string DzInfoRunAsSelfWithGroup {
            get {
                return ResourceManager.GetString("DzInfoRunAsSelfWithGroup", resourceCulture);
            }
        }
        
        internal static string DzInfoRunAsSelfWithGroups {
            get {
                return ResourceManager.GetString("DzInfoRunAsSelfWithGroups", resourceCulture);
            }
        }
        
        internal static string DzInfoRunAsUnknown {
            get {
                return ResourceManager.GetString("DzInfoRunAsUnknown", resourceCulture);
            }
        }
        
        internal static string DzInfoScopeTypeComputer {
            get {
                return ResourceManager.GetString("DzInfoScopeTypeComputer", resourceCulture);
            }
        }
        
        internal static string DzInfoScopeTypeComputerRole {
            get {
                return ResourceManager.GetString("DzInfoScopeTypeComputerRole", resourceCulture);
            }
        }
        
        internal static string DzInfoScopeTypeUnknown {
            get {
                return ResourceManager.GetString("DzInfoScopeTypeUnknown", resourceCulture);
            }
        }
        
        internal static string DzInfoScopeTypeZone {
            get {
                return ResourceManager.GetString("DzInfoScopeTypeZone", resourceCulture);
            }
        }
        
        internal static string DzInfoSessionAuditing {
            get {
                return ResourceManager.GetString("DzInfoSessionAuditing", resourceCulture);
            }
        }
        
        internal static string DzInfoSessionNotAuditing {
            get {
                return ResourceManager.GetString("DzInfoSessionNotAuditing", resourceCulture);
            }
        }
        
        internal static string DzInfoStatusActive {
            get {
                return ResourceManager.GetString("DzInfoStatusActive", resourceCulture);
            }
        }
        
        internal static string DzInfoStatusInactive {
            get {
                return ResourceManager.GetString("DzInfoStatusInactive", resourceCulture);
            }
        }
        
        internal static string DzInfoUnknown {
            get {
                return ResourceManager.GetString("DzInfoUnknown", resourceCulture);
            }
        }
        
        internal static string DzInfoYes {
            get {
                return ResourceManager.GetString("DzInfoYes", resourceCulture);
            }
        }
        
        internal static string ErrorCannotFindRoleDefinition {
            get {
                return ResourceManager.GetString("ErrorCannotFindRoleDefinition", resourceCulture);
            }
        }
        
        internal static string ErrorLoadDzInfoFailed {
            get {
                return ResourceManager.GetString("ErrorLoadDzInfoFailed", resourceCulture);
            }
        }
        
        internal static string ErrorLoadDzInfoNotJoined {
            get {
                return ResourceManager.GetString("ErrorLoadDzInfoNotJoined", resourceCulture);
            }
        }
        
        internal static string MenuAssignmentProperties {
            get {
                return ResourceManager.GetString("MenuAssignmentProperties", resourceCulture);
            }
        }
        
        internal static string MenuProperties {
            get {
                return ResourceManager.GetString("MenuProperties", resourceCulture);
            }
        }
        
        internal static string MenuRoleProperties {
            get {
                return ResourceManager.GetString("MenuRoleProperties", resourceCulture);
            }
        }
    }
}
