/*
 * Prints what an account may do on this computer: its effective roles, login rights, role
 * assignments, role definitions with their rights and application criteria, general agent
 * information, and auditing state. Main turns up to two arguments into an optional SamName and a
 * verbose flag, then constructs Program, whose constructor subscribes to a DisplayInfoController
 * and runs it. Each DisplayInfoReported event carries one info object, which the handler tests
 * against each known info type and writes as a formatted block through the shared ConsoleWriter.
 * The order and nesting of the output therefore follow the order in which the controller raises
 * events: count events print a heading, and item events print indented details beneath it. Static
 * helpers turn enums and flags into display text.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Info
{
    /// <summary>
    /// Holds the one ConsoleWriter used by the event handler. The constructor performs the whole
    /// controller run, so an instance is only used while that run is in progress.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Exit codes returned by Main: SUCCESS on a completed run or an explicit /h request, ERROR
        /// on bad arguments or a ZalmevikException.
        /// </summary>
        private const Int32 SUCCESS = 0;
        private const Int32 ERROR = 1;

        #region Fields

        /// <summary>
        /// These labels are printed before each value, and the same constants feed the GetMaxLength
        /// calls that set the value column for a block. Renaming a label can therefore shift the
        /// alignment of every row in the blocks that use it.
        /// </summary>
        const string StatusText = "Status";
        const string CanonicalNameText = "AD Name";
        const string AuditLevelText = "Audit Level";

        // vars
        const string AccountText = "Account";
        const string ScopeText = "Scope";
        const string ComputerText = "Computer";
        const string ComputerRoleText = "Computer Role";
        const string RoleGroupText = "Role Group";
        const string DescriptionText = "Description";
        const string ZoneText = "Zone";
        const string LocalRoleText = "Local Role";
        const string NetworkRoleText = "Network Role";
        const string EffectiveText = "Effective";
        const string ExpiresText = "Expires";
        const string MayLoginText = "Login Permitted";
        const string RescueRightText = "Rescue Right";
        const string MfaRequiredText = "Require MFA";
        const string AvailableHoursText = "Available Hours";
        const string RightTypeText = "Type";
        const string PriorityText = "Priority";
        const string RunAsText = "Run As";
        const string ApplicationText = "Application";
        const string PathText = "Path";
        const string ArgumentsText = "Arguments";
        const string MatchCaseText = "Match Case";
            
        // criteria
        const string FileTypeText = "File Type";
        /// <summary>
        /// Labels for the application-criteria block. Each is written only when the matching Show
        /// flag on the criteria object is set.
        /// </summary>
        const string FileNameText = "File Name";
        const string MatchWholeText = "Match Whole String";
        const string CompanyNameText = "Company Name";
        const string FileDescriptionText = "File Description";
        const string FileVersionText = "File Version";
        const string ProductNameText = "Product Name";
        const string ProductVersionText = "Product Version";
        const string FileHashText = "File Hash";
        const string FileOwnerText = "File Owner";
        const string PublisherText = "Publisher";
        const string SerialNumberText = "Volume Serial Number";
        const string RequireAdminText = "Require Administrator";
        const string AuthenticationText = "Require Authentication";

        // general
        const string VersionText = "Product";
        /// <summary>
        /// Labels for the general-information block. They are measured together, so its rows share
        /// a single value column.
        /// </summary>
        const string JoinedDomainText = "Domain";
        const string ZoneCanonicalNameText = "Zone";
        const string AgentStateText = "Agent State";
        const string DateTimeText = "Time";

        /// <summary>
        /// Every block in the handler writes through this single instance, so the indent levels
        /// passed to WriteLine and WriteValue are all interpreted by the same writer.
        /// </summary>
        readonly ConsoleWriter m_output = new ConsoleWriter(Console.Out, 80, 3);
        #endregion
        /// <summary>
        /// An entry point to this application. 
        /// If the number of arguments or their values are not correct then an usage string is printed.
        /// </summary>
        /// <param name="args">The command line parameters. An optional user name can be specified.</param>
        /// <returns>The status of the execution (0 and 1 for success and failure respectively)</returns>
        static Int32 Main(string[] args)
        {
            // The forest's domain filters are copied from the agent settings before the controller
            // is created, so directory lookups made during the run see them.
            Log.LoggingLevel = LoggingLevel.All;
            ADForest.IgnoredDomains = AgentSettings.IgnoredDomains;
            ADForest.AllowedDomains = AgentSettings.AllowedDomains;

            // Registered before argument parsing, so any exception other than ZalmevikException is
            // at least printed to the console; the runtime still ends the process afterwards.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            SamName samName;
            bool verbose;
            switch (args.Length)
            {
            case 0:
                samName = null;
                verbose = false;
                break;
            case 1:
                // VerboseArg and HelpArg must be tested before OptionArgs, because "/v" and "/h"
                // also start with '/' and would otherwise be rejected as unknown options.
                if (VerboseArg(args[0]))
                {
                    samName = null;
                    verbose = true;
                }
                else if (HelpArg(args[0]))
                {
                    ShowUsage();
                    // Help was asked for, so the usage text ends the run with the success code
                    // rather than ERROR.
                    return SUCCESS;
                }
                else if (OptionArgs(args[0]))
                {
                    // Any other argument starting with '/', such as "/x", is an unrecognised
                    // option and ends the run with usage and ERROR.
                    ShowUsage();
                    return ERROR;
                }
                else
                {
                    try
                    {
                        // An empty-string argument gives a null samName, the same as passing no
                        // user at all.
                        samName = string.IsNullOrEmpty(args[0]) ? null : new SamName(args[0]);
                        verbose = false;
                    }
                    catch (Exception e)
                    {
                        // Only the SamName constructor can throw here. Its message is printed
                        // ahead of the usage text so the user sees why the name was rejected.
                        Console.WriteLine("{0}", e.Message);
                        ShowUsage();
                        return ERROR;
                    }
                }
                break;
            case 2:
                // With two arguments the first must be /v (compared case-insensitively). "dzinfo
                // user1 /v" therefore lands here and is rejected.
                if (!VerboseArg(args[0]))
                {
                    ShowUsage();
                    return ERROR;
                }
                else if (HelpArg(args[0]))
                {
                    ShowUsage();
                    return ERROR;
                }
                else if (OptionArgs(args[1]))
                {
                    ShowUsage();
                    return ERROR;
                }
                else
                {
                    try
                    {
                        samName = string.IsNullOrEmpty(args[1]) ? null : new SamName(args[1]);
                        verbose = true;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("{0}", e.Message);
                        ShowUsage();
                        return ERROR;
                    }
                }
                break;
                // Three or more arguments are never valid.
                default:
                    ShowUsage();
                    return ERROR;
            }

            try
            {
                // The constructor does all the work by running the controller synchronously. Only
                // ZalmevikException is turned into an ERROR exit; other exceptions reach the
                // unhandled-exception handler.
                new Program(samName, verbose);
            }
            catch (ZalmevikException e)
            {
                Console.WriteLine(e.Message);
                return ERROR;
            }

            // Reached only after the controller run has returned without throwing.
            return SUCCESS;
        }

        /// <summary>
        /// Creates the Program class and uses it to execute the specified command.
        /// </summary>
        /// <param name="samName">The account</param>
        /// <param name="verbose">The verbose flag</param>
        public Program(SamName samName, bool verbose)
        {
            var controller = new DisplayInfoController();
            // The lambda captures verbose, so the instance handler receives the flag on every
            // event without keeping it in a field.
            controller.DisplayInfoReported += (s, e) => DisplayInfoReported(verbose, e);
            // The private CancellationToken below never throws, so this run cannot be cancelled
            // and continues until the controller returns.
            controller.Run(new CancellationToken(), samName);
        }

        /// <summary>
        /// Process DisplayInfoReported event from the controller to display information in correct format.
        /// </summary>
        /// <param name="verbose">Whether to display information in verbose mode.</param>
        /// <param name="e">The information to be displayed.</param>
        void DisplayInfoReported(bool verbose, DisplayInfoReportedEventArgs e)
        {
            // Each 'as' cast yields null unless e.Info is of that type. The if blocks below are
            // independent and each tests its own variable, so an event prints only the blocks
            // whose type test succeeds.
            var effectiveRoleCount = e.Info as EffectiveRoleCountDisplayInfo;
            var effectiveRole = e.Info as EffectiveRoleDisplayInfo;
            var login = e.Info as LoginDisplayInfo;
            var roleAssignmentCount = e.Info as RoleAssignmentCountDisplayInfo;
            var roleAssignment = e.Info as RoleAssignmentDisplayInfo;
            var roleDefinitionCount = e.Info as RoleDefinitionCountDisplayInfo;
            var roleDefinition = e.Info as RoleDefinitionDisplayInfo;
            var roleDefinitionRightCount = e.Info as RoleDefinitionRightCountDisplayInfo;
            var roleDefinitionRight = e.Info as RoleDefinitionRightDisplayInfo;
            var rightDefinitionCriteriaCount = e.Info as RightDefinitionCriteriaCountDisplayInfo;
            var rightDefinitionCriteria = e.Info as RightDefinitionCriteriaDisplayInfo;
            var general = e.Info as GeneralDisplayInfo;
            var auditing = e.Info as AuditingDisplayInfo;
            var auditSessionCount = e.Info as AuditSessionCountDisplayInfo;
            var auditSession = e.Info as AuditSessionDisplayInfo;
            var auditSessionDesktop = e.Info as AuditSessionDesktopDisplayInfo;

            // Count events only print the heading, plus "None" and a blank line when the count is
            // zero. The items themselves arrive later as separate events and are printed one level
            // deeper.
            if (effectiveRoleCount != null)
            {
                m_output.WriteLine("Effective roles for {0}:", effectiveRoleCount.SamName);
                if (effectiveRoleCount.Count == 0)
                {
                    m_output.WriteLine(1, "None");
                    m_output.WriteLine();
                }
            }

            if (effectiveRole != null)
            {
                // The value column is computed from the same labels this block writes, so the Zone
                // and Status values line up under each other.
                var statusWidth = ConsoleWriter.GetMaxLength(new[]
                    {StatusText, ZoneText});

                m_output.WriteLine(1, "{0}", effectiveRole.RoleReference);
                m_output.WriteValue(2, statusWidth, ZoneText,
                    ConsoleWriter.NoneIfNullOrEmpty(effectiveRole.ZoneDistinguishedName));
                m_output.WriteValue(2, statusWidth, StatusText, GetStatus(effectiveRole.IsActive));
                m_output.WriteLine();
            }

            if (login != null)
            {
                // A login kind counts as permitted whenever its LogonType is anything other than
                // NotSet. That result decides whether the audit level below can be shown as N/A.
                var consolePermitted = login.ConsoleLoginType != LogonType.NotSet;
                m_output.WriteLine("Effective Login Rights for {0}:", login.SamName);
                m_output.WriteLine(1, "Console Login: {0}", GetPermitted(login.ConsoleLoginType));
                // For example, if console login is NotSet and audit is not required,
                // GetEffectiveAuditLevel returns "N/A". If audit is required, "Audit required" is
                // shown even though login is not permitted.
                m_output.WriteLine(2, "Audit Level: {0}", GetEffectiveAuditLevel(
                    login.ConsoleAuditRequested, login.ConsoleAuditRequired, consolePermitted));
                m_output.WriteLine();

                var remotePermitted = login.RemoteLoginType != LogonType.NotSet;
                m_output.WriteLine(1, "Remote Login: {0}", GetPermitted(login.RemoteLoginType));
                m_output.WriteLine(2, "Audit Level: {0}", GetEffectiveAuditLevel(
                    login.RemoteAuditRequested, login.RemoteAuditRequired, remotePermitted));
                m_output.WriteLine();

                var psRemotePermitted = login.PsRemoteLoginType != LogonType.NotSet;
                m_output.WriteLine(1, "PowerShell Remote Access: {0}", GetPermitted(login.PsRemoteLoginType));
                m_output.WriteLine(2, "Audit Level: {0}", GetEffectiveAuditLevel(
                    login.PsRemoteAuditRequested, login.PsRemoteAuditRequired, psRemotePermitted));
                m_output.WriteLine();
            }

            if (roleAssignmentCount != null)
            {
                m_output.WriteLine("Role Assignments for {0}:", roleAssignmentCount.SamName);
                if (roleAssignmentCount.Count == 0)
                {
                    m_output.WriteLine(1, "None");
                    m_output.WriteLine();
                }
            }
            if (roleAssignment != null)
            {
                // The width list covers every label this block can write, including the rows that
                // appear only in verbose mode or only for some scopes.
                var width = ConsoleWriter.GetMaxLength(new[]
                {
                    CanonicalNameText, StatusText, AccountText, ScopeText, ComputerText, ComputerRoleText,
                    RoleGroupText, DescriptionText, ZoneText, LocalRoleText, NetworkRoleText, EffectiveText, ExpiresText
                });
                
                m_output.WriteLine(1, "{0}", roleAssignment.RoleReference);
                
                // Canonical names appear only with /v, as the usage text promises.
                if (verbose) m_output.WriteValue(2, width, CanonicalNameText, ConsoleWriter.NoneIfNullOrEmpty(roleAssignment.CanonicalName));
                
                m_output.WriteValue(2, width, StatusText, GetStatus(roleAssignment.IsActive));
                // A null account name is shown as "None".
                m_output.WriteValue(2, width, AccountText, roleAssignment.SamName ?? "None");
                m_output.WriteValue(2, width, ScopeText, GetScopeType(roleAssignment.ScopeType));
                // Only the Computer and ComputerRole scopes add extra rows: Computer adds the
                // computer name, and ComputerRole adds the computer role and its role group. Zone
                // and any other scope add nothing here.
                switch (roleAssignment.ScopeType)
                {
                    case ScopeType.Computer:
                        m_output.WriteValue(2, width, ComputerText, ConsoleWriter.NoneIfNullOrEmpty(roleAssignment.Computer));
                        break;
                    case ScopeType.ComputerRole:
                        m_output.WriteValue(2, width, ComputerRoleText, ConsoleWriter.NoneIfNullOrEmpty(roleAssignment.ComputerRole));
                        m_output.WriteValue(2, width, RoleGroupText, ConsoleWriter.NoneIfNullOrEmpty(roleAssignment.RoleUpn));
                        break;
                }
                // Unlike the role-definition block, an empty description omits the row entirely
                // instead of printing "None".
                if (!string.IsNullOrEmpty(roleAssignment.Description))
                    m_output.WriteValue(2, width, DescriptionText, roleAssignment.Description);

                m_output.WriteValue(2, width, ZoneText, ConsoleWriter.NoneIfNullOrEmpty(roleAssignment.ZoneCanonicalName));

                m_output.WriteValue(2, width, LocalRoleText, ConsoleWriter.GetYesNo(roleAssignment.IsLocalAssignment));
                
                m_output.WriteValue(2, width, NetworkRoleText, ConsoleWriter.GetYesNo(roleAssignment.IsNetworkAssignment));
                
                // A null effective time means "Immediate" and a null expiration means "Never".
                // Both non-null values are converted to local time by GetDateTime.
                m_output.WriteValue(2, width, EffectiveText, GetDateTime(roleAssignment.EffectiveDateTime, "Immediate"));
                
                m_output.WriteValue(2, width, ExpiresText, GetDateTime(roleAssignment.ExpirationDateTime, "Never"));
                
                m_output.WriteLine();
            }

            if (roleDefinitionCount != null)
            {
                m_output.WriteLine("Role Definitions:");
                if (roleDefinitionCount.Count == 0)
                {
                    m_output.WriteLine(1, "None");
                    m_output.WriteLine();
                }
            }
            // This block ends without a blank line, so a "Rights:" heading from a following count
            // event sits directly under the role's details.
            if (roleDefinition != null)
            {
                var width = ConsoleWriter.GetMaxLength(new[]
                {
                    StatusText, DescriptionText, ZoneText,
                    MayLoginText, AuditLevelText, RescueRightText, CanonicalNameText, AvailableHoursText
                });
                
                m_output.WriteLine(1, "{0}", roleDefinition.RoleReference);
                if (verbose) m_output.WriteValue(2, width, CanonicalNameText, ConsoleWriter.NoneIfNullOrEmpty(roleDefinition.CanonicalName));
                m_output.WriteValue(2, width, StatusText, GetStatus(roleDefinition.IsActive));
                m_output.WriteValue(2, width, DescriptionText, ConsoleWriter.NoneIfNullOrEmpty(roleDefinition.Description));
                m_output.WriteValue(2, width, ZoneText, ConsoleWriter.NoneIfNullOrEmpty(roleDefinition.ZoneDistinguishedName));
                m_output.WriteValue(2, width, MayLoginText, ConsoleWriter.GetLogonType(roleDefinition.LoginType));
                m_output.WriteValue(2, width, AuditLevelText, GetAuditLevel(roleDefinition.AuditRequested, roleDefinition.AuditRequired));
                m_output.WriteValue(2, width, RescueRightText, ConsoleWriter.GetYesNo(roleDefinition.RescueRight));
                m_output.WriteValue(2, width, MfaRequiredText, ConsoleWriter.GetYesNo(roleDefinition.MfaRequired));
                // A null AvailableHours is passed through as null; otherwise it is wrapped in a
                // TimeMap before WriteAvailableHours formats it.
                m_output.WriteAvailableHours(2, width, AvailableHoursText, roleDefinition.AvailableHours == null ? null : new TimeMap(roleDefinition.AvailableHours));
            }

            if (roleDefinitionRightCount != null)
            {
                // Indent levels express nesting: rights headings sit at 2 under a role, right
                // details at 4, and application criteria at 5 and 6 below a right.
                m_output.WriteLine(2, "Rights:");
                if (roleDefinitionRightCount.Count == 0)
                {
                    m_output.WriteLine(3, "None");
                    m_output.WriteLine();
                }
            }
            if (roleDefinitionRight != null)
            {
                var width = ConsoleWriter.GetMaxLength(new[]
                {
                    RightTypeText, DescriptionText, CanonicalNameText, PriorityText, RunAsText, ApplicationText,
                    PathText, ArgumentsText, MatchCaseText, AuthenticationText
                });

                m_output.WriteLine(3, "{0}", roleDefinitionRight.RightReference);
                // Unlike the other verbose canonical-name rows, this value is not passed through
                // NoneIfNullOrEmpty.
                if (verbose) m_output.WriteValue(4, width, CanonicalNameText, roleDefinitionRight.CanonicalName);
                m_output.WriteValue(4, width, RightTypeText, GetRightType(roleDefinitionRight.RightType));
                m_output.WriteValue(4, width, DescriptionText, ConsoleWriter.NoneIfNullOrEmpty(roleDefinitionRight.Description));
                m_output.WriteValue(4, width, PriorityText, roleDefinitionRight.Priority);
                // GetRunAs builds text such as "Self with additional groups A, B" or returns the
                // service account name, depending on the account type.
                m_output.WriteValue(4, width, RunAsText, GetRunAs(roleDefinitionRight.AccountType, roleDefinitionRight.ServiceAccount, roleDefinitionRight.AdditionalGroups));
                // Application, path, arguments and match-case rows are written only when the right
                // reports ShowApplication.
                if (roleDefinitionRight.ShowApplication)
                {
                    m_output.WriteValue(4, width, ApplicationText, ConsoleWriter.NoneIfNullOrEmpty(roleDefinitionRight.Application));
                    m_output.WritePath(4, width, PathText, roleDefinitionRight.Paths);
                    m_output.WriteArguments(4, width, ArgumentsText, roleDefinitionRight.Arguments);
                    m_output.WriteValue(4, width, MatchCaseText, ConsoleWriter.GetYesNo(roleDefinitionRight.MatchCase));
                }

                // AuthRequired is tested as flags. None, Password or Mfa alone prints a single
                // row. Mfa combined with Password prints two rows, MFA first under the label and
                // then Password under an empty label, so it reads as a continuation. Any other
                // combination prints no authentication row.
                if (roleDefinitionRight.AuthRequired == AuthenticationType.None ||
                    roleDefinitionRight.AuthRequired == AuthenticationType.Password ||
                    roleDefinitionRight.AuthRequired == AuthenticationType.Mfa)
                {
                    m_output.WriteValue(4, width, AuthenticationText, 
                        ConsoleWriter.GetAuthType(roleDefinitionRight.AuthRequired));
                } else if (roleDefinitionRight.AuthRequired == (AuthenticationType.Mfa | AuthenticationType.Password))
                {
                    m_output.WriteValue(4, width, AuthenticationText, 
                        ConsoleWriter.GetAuthType(AuthenticationType.Mfa));
                    m_output.WriteValue(4, width, string.Empty, 
                        ConsoleWriter.GetAuthType(AuthenticationType.Password));
                }
                m_output.WriteLine();
            }

            if (rightDefinitionCriteriaCount != null)
            {
                m_output.WriteLine(4, "Application Criteria:");
                if (rightDefinitionCriteriaCount.Count == 0)
                {
                    m_output.WriteLine(5, "None");
                    m_output.WriteLine();
                }
            }
            if (rightDefinitionCriteria != null)
            {
                var width = ConsoleWriter.GetMaxLength(new[]
                {
                    FileTypeText, FileNameText, PathText, ArgumentsText, MatchCaseText, MatchWholeText, CompanyNameText,
                    FileDescriptionText, FileVersionText, ProductNameText, ProductVersionText, FileHashText, FileOwnerText, 
                    PublisherText, SerialNumberText, RequireAdminText
                });

                // Each criterion is headed by its description, or "<No description>" when that is
                // null or empty.
                m_output.WriteLine(5, "{0}", GetDescription(rightDefinitionCriteria.Description));
                m_output.WriteValue(6, width, FileTypeText, GetFileType(rightDefinitionCriteria.FileType));
                // Each Show flag gates its own rows, so a criterion lists only the fields that its
                // flags select.
                if (rightDefinitionCriteria.ShowFile)
                {
                    m_output.WriteValue(6, width, FileNameText, rightDefinitionCriteria.FileName);
                    m_output.WritePath(6, width, PathText, rightDefinitionCriteria.Paths);
                }
                if (rightDefinitionCriteria.ShowArguments)
                {
                    // Here NoneIfNullOrEmpty is called as an extension on Arguments rather than
                    // through ConsoleWriter.
                    m_output.WriteValue(6, width, ArgumentsText, rightDefinitionCriteria.Arguments.NoneIfNullOrEmpty());
                    m_output.WriteValue(6, width, MatchCaseText, ConsoleWriter.GetYesNo(rightDefinitionCriteria.MatchCase));
                    m_output.WriteValue(6, width, MatchWholeText, ConsoleWriter.GetYesNo(rightDefinitionCriteria.MatchWholeString));
                }
                if (rightDefinitionCriteria.ShowCompanyName)
                {
                    // GetProperty combines the match type and the value. For example, Contains
                    // with "setup" is printed as "contains 'setup'".
                    m_output.WriteValue(6, width, CompanyNameText, 
                        GetProperty(rightDefinitionCriteria.CompanyNameMatchType, rightDefinitionCriteria.CompanyName));
                }
                if (rightDefinitionCriteria.ShowFileDescription)
                {
                    m_output.WriteValue(6, width, FileDescriptionText, 
                        GetProperty(rightDefinitionCriteria.FileDescriptionMatchType, rightDefinitionCriteria.FileDescription));
                }
                if (rightDefinitionCriteria.ShowFileVersion)
                {
                    m_output.WriteValue(6, width, FileVersionText, 
                        GetProperty(rightDefinitionCriteria.FileVersionMatchType, rightDefinitionCriteria.FileVersion));
                }
                if (rightDefinitionCriteria.ShowProductName)
                {
                    m_output.WriteValue(6, width, ProductNameText, 
                        GetProperty(rightDefinitionCriteria.ProductNameMatchType, rightDefinitionCriteria.ProductName));
                }
                if (rightDefinitionCriteria.ShowProductVersion)
                {
                    m_output.WriteValue(6, width, ProductVersionText, 
                        GetProperty(rightDefinitionCriteria.ProductVersionMatchType, rightDefinitionCriteria.ProductVersion));
                }
                if (rightDefinitionCriteria.ShowFileHash)
                {
                    m_output.WriteValue(6, width, FileHashText, rightDefinitionCriteria.FileHash);
                }
                if (rightDefinitionCriteria.ShowFileOwner)
                {
                    // GetFileOwner appends "(local group)" or "(local user)" to local owners,
                    // while domain owners are shown as they are.
                    m_output.WriteValue(6, width, FileOwnerText, 
                        GetFileOwner(rightDefinitionCriteria.FileOwnerType, rightDefinitionCriteria.FileOwner));
                }
                if (rightDefinitionCriteria.ShowPublisher)
                {
                    m_output.WriteValue(6, width, PublisherText, 
                        GetProperty(rightDefinitionCriteria.PublisherMatchType, rightDefinitionCriteria.Publisher));
                }
                if (rightDefinitionCriteria.ShowSerialNumber)
                {
                    m_output.WriteValue(6, width, SerialNumberText, 
                        GetProperty(rightDefinitionCriteria.SerialNumberMatchType, rightDefinitionCriteria.SerialNumber));
                }
                if (rightDefinitionCriteria.ShowRequireAdministrator)
                {
                    m_output.WriteValue(6, width, RequireAdminText, 
                        ConsoleWriter.GetYesNo(rightDefinitionCriteria.RequireAdministrator));
                }
                m_output.WriteLine();
            }

            if (general != null)
            {
                var width = ConsoleWriter.GetMaxLength(new[]
                {
                    VersionText, ComputerText, JoinedDomainText, ZoneText, AgentStateText, DateTimeText
                });
                
                m_output.WriteLine("General Information:");
                // The version shown is that of this executing assembly, read through the
                // GetAssemblyVersion extension.
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var versionString = assembly.GetAssemblyVersion();
                // The product row is the suite name from resources followed by the version in
                // parentheses.
                var name = string.Concat(Properties.Resources.__SUITE_NAME_ABOUT, " (", versionString, ")");
                m_output.WriteValue(1, width, VersionText, ConsoleWriter.NoneIfNullOrEmpty(name));
                m_output.WriteValue(1, width, ComputerText, ConsoleWriter.NoneIfNullOrEmpty(general.Computer));
                m_output.WriteValue(1, width, JoinedDomainText, ConsoleWriter.NoneIfNullOrEmpty(general.JoinedDomain));
                m_output.WriteValue(1, width, ZoneText, ConsoleWriter.NoneIfNullOrEmpty(general.ZoneCanonicalName));
                m_output.WriteValue(1, width, AgentStateText, general.AgentState);
                // Local time is printed to the millisecond, then the "K" specifier on a local
                // DateTime appends the UTC offset after a space.
                m_output.WriteValue(1, width, DateTimeText,
                    DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff") + DateTime.Now.ToString(" K"));
                m_output.WriteLine();
            }
#region Auditing
            // When the count is zero, "User is not logged in." replaces the session list. No blank
            // line follows it.
            if (auditSessionCount != null)
            {
                m_output.WriteLine("Auditing for {0}:", auditSessionCount.SamName);
                if (auditSessionCount.Count == 0)
                {
                    m_output.WriteLine(1, "User is not logged in.");
                }
            }

            // The layout depends on whether privilege desktops are supported. If they are, each
            // session gets a heading with its desktops listed beneath it; if not, each desktop
            // event prints one line keyed by its session ID.
            if (Zalmevik.DirectAuthorize.Common.Desktop.IsPrivilegeDesktopSupported())
            {
                if (auditSession != null)
                {
                    m_output.WriteLine(1, "Session ID {0}:", auditSession.SessionId);
                    m_output.WriteLine(2, "Desktops:");
                    if (auditSession.DesktopCount == 0)
                    {
                        m_output.WriteLine(3, "None");
                        m_output.WriteLine();
                    }
                }
                    if (auditSessionDesktop != null)
                    {
                        // A desktop is reported as "Currently auditing." only when AuditNow and
                        // IsAuditingAvailable are both true.
                        m_output.WriteLine(3, "{0}: {1}",
                            auditSessionDesktop.DesktopName, (auditSessionDesktop.AuditNow && auditSessionDesktop.IsAuditingAvailable) ? "Currently auditing." : "Not currently auditing.");
                    }
                }
            else
            {
                if (auditSessionDesktop != null)
                {
                    m_output.WriteLine(1, "Session ID {0}: {1}", auditSessionDesktop.SessionId, (auditSessionDesktop.AuditNow && auditSessionDesktop.IsAuditingAvailable) ? "Currently auditing." : "Not currently auditing.");
                }
            }

            if (auditing != null)
            {
                m_output.WriteLine();
                // This closing line is separated from the session output above it by a blank line.
                m_output.WriteLine(auditing.IsAuditingAvailable
                    ? "Auditing is available on this computer."
                    : "Auditing is not available on this computer.");
            }
#endregion
        }
#region helpers

#region usage

        private static bool OptionArgs(string arg)
        {
            // Any argument starting with '/' is treated as an option. Main checks /v and /h before
            // this so that they are not rejected.
            return arg.StartsWith("/", StringComparison.Ordinal);
        }

        private static bool VerboseArg(string arg)
        {
            // The comparison ignores case, so "/V" also selects verbose mode.
            return string.Equals(arg, "/v", StringComparison.OrdinalIgnoreCase);
        }

        private static bool HelpArg(string arg)
        {
            return string.Equals(arg, "/h", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Displays the usage information about this program on Console.Out.
        /// </summary>
        static void ShowUsage()
        {
            // The text is printed verbatim. Its examples follow the argument forms accepted by the
            // switch in Main.
            Console.WriteLine(@"Usage: dzinfo [/v] [user] [/h]

   user   Specify the user to display, in form userName, userName@domain or domain\userName.
          If not specified, the current user is used.

   /v     Verbose mode.
          If /v is specified, canonical names for assignments, roles and rights are also displayed.
    
   /h     Display usage

Examples:
   dzinfo
   dzinfo /v
   dzinfo user1
   dzinfo user1@domain1.com
   dzinfo DOMAIN1\user1
   dzinfo /v user1
   dzinfo /v user1@domain.com
   dzinfo /v DOMAIN1\user1");
        }

#endregion

        private static string GetStatus(bool status)
        {
            return status ? "Active" : "Inactive";
        }

        private static string GetEffectiveAuditLevel(bool requested, bool required, bool permitted)
        {
            // N/A is shown only when the login kind is neither permitted nor audit-required. A
            // required audit is reported even when login is not permitted.
            if (!permitted && !required)
                return "N/A";

            return GetAuditLevel(requested, required);
        }
        
        private static string GetAuditLevel(bool requested, bool required)
        {
            // Required takes precedence over requested, so both set gives "Audit required".
            return required
                ? "Audit required"
                : requested
                    ? "Audit if possible"
                    : "Audit not requested/required";
        }

        private static string GetPermitted(LogonType logonType)
        {
            return logonType == LogonType.NotSet ? "Not permitted" : "Permitted";
        }

        private static string GetScopeType(ScopeType scopeType)
        {
            switch (scopeType)
            {
                case ScopeType.Computer:
                    // The Computer case reuses the ComputerText label constant, so both return the
                    // same text.
                    return ComputerText;
                case ScopeType.ComputerRole:
                    return "Computer role";
                case ScopeType.Zone:
                    return "Zone";
                default:
                    return "Unknown";
            }
        }

        private static string GetRightType(RightType rightType)
        {
            switch (rightType)
            {
                case RightType.Application:
                    return ApplicationText;
                case RightType.Desktop:
                    return "Desktop";
                case RightType.Network:
                    return "Network Access";
                default:
                    // Any right type not listed gives an empty string, leaving the Type value
                    // blank.
                    return string.Empty;
            }
        }

        private static string GetRunAs(ElevatedAccountType accountType, string serviceAccount, string[] additionalGroups)
        {
            // For a user account with groups ["A", "B", "C"] the result is "Self with additional
            // groups A, B, C"; with one group it is "Self with additional group A"; with null or
            // no groups it is just "Self". A service account returns its name unchanged, and any
            // other type gives "unknown".
            switch (accountType)
            {
                case ElevatedAccountType.UserAccount:
                    var result = new StringBuilder("Self");
                    if (additionalGroups != null && additionalGroups.Length > 0)
                    {
                        if (additionalGroups.Length == 1)
                            result.Append(" with additional group ").Append(additionalGroups[0]);
                        else
                        {
                            result.Append(" with additional groups ");
                            for (var n = 0; n < additionalGroups.Length; n++)
                            {
                                result.Append(additionalGroups[n]);
                                // The separator is appended only between items, so no trailing
                                // comma follows the last group.
                                if (n < additionalGroups.Length - 1)
                                    result.Append(", ");
                            }
                        }
                    }
                    return result.ToString();
                case ElevatedAccountType.ServiceAccount:
                    return serviceAccount;
            }
            return "unknown";
        }

        private static string GetDateTime(DateTime? dateTime, string defaultValue)
        {
            // Non-null values are converted to local time and formatted with the default ToString,
            // so their format follows the current culture.
            return dateTime == null ? defaultValue : dateTime.Value.ToLocalTime().ToString();
        }

        private static string GetDescription(string description)
        {
            return string.IsNullOrEmpty(description) ? "<No description>" : description;
        }
        
        private static string GetFileType(FileType fileType)
        {
            // Maps each known file type to its extension text in upper case. Any other value gives
            // "Unknown".
            switch (fileType)
            {
                case FileType.Batch:
                    return "BAT";
                case FileType.Command:
                    return "CMD";
                case FileType.Com:
                    return "COM";
                case FileType.ControlPanelExtension:
                    return "CPL";
                case FileType.Exe:
                    return "EXE";
                case FileType.Msc:
                    return "MSC";
                case FileType.Msi:
                    return "MSI";
                case FileType.Msp:
                    return "MSP";
                case FileType.PowerShell:
                    return "PS1";
                case FileType.Vbs:
                    return "VBS";
                case FileType.WindowsScript:
                    return "WSF";
                default:
                    return "Unknown";
            }
        }

        private static string GetProperty(MatchType matchType, string value)
        {
            // Each known match type wraps the value in quotes after a phrase. Any other match type
            // returns the bare value without quotes.
            switch (matchType)
            {
                case MatchType.Equals:
                    return SafeFormat.Format("equals '{0}'", value);
                case MatchType.EqualsCaseSensitive:
                    return SafeFormat.Format("equals '{0}' (case-sensitive)", value);
                case MatchType.Contains:
                    return SafeFormat.Format("contains '{0}'", value);
                case MatchType.ContainsCaseSensitive:
                    return SafeFormat.Format("contains '{0}' (case-sensitive)", value);
                case MatchType.EarlierThanOrEqualTo:
                    return SafeFormat.Format("earlier than or equal to '{0}'", value);
                case MatchType.LaterThanOrEqualTo:
                    return SafeFormat.Format("later than or equal to '{0}'", value);
                case MatchType.StartsWith:
                    return SafeFormat.Format("starts with '{0}'", value);
                case MatchType.EndsWith:
                    return SafeFormat.Format("ends with '{0}'", value);
                default:
                    return value;
            }
        }

        private static string GetFileOwner(FileOwnerType fileOwnerType, string value)
        {
            // Domain accounts and unknown owner types are shown as given, and local owners get a
            // suffix naming their kind.
            switch (fileOwnerType)
            {
                case FileOwnerType.DomainAccountOrGroup:
                    return value;
                case FileOwnerType.LocalGroup:
                    return SafeFormat.Format("{0} (local group)", value);
                case FileOwnerType.LocalUser:
                    return SafeFormat.Format("{0} (local user)", value);
                default:
                    return value;
            }
        }
#endregion
        /// <summary>
        /// Reports an unhandled exception on the console.
        /// </summary>
        /// <param name="sender">An AppDomain</param>
        /// <param name="e">An unhandled exception</param>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject can be null, so that case gets its own message instead of formatting
            // a null object.
            if (e.ExceptionObject == null)
            {
                Console.WriteLine(@"Caught unhandled null exception");
            }
            else
            {
                Console.WriteLine(@"Caught unhandled exception: {0}", e.ExceptionObject);
            }
        }

        /// <summary>
        /// Create a void cancellation token.
        /// </summary>
        private class CancellationToken : ICancellationToken
        {
            /// <summary>
            /// Never throws, so the controller's cancellation checks always let the run continue.
            /// </summary>
            public void ThrowIfCancellationRequested()
            {
                // Do nothing.
            }
        }
    }
}
