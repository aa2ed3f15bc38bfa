/*
 * Renders the agent's collected diagnostics as indented plain text, with labels and values in
 * aligned columns, on the TextWriter given to the constructor. The main Display method writes its
 * sections in a fixed order: basic agent facts, sessions and their desktops, logons, PowerShell
 * remote sessions, forest and domain reachability, offline MFA (through the second Display
 * overload), MFA with its connectors, any extra MFA text, and local account management. All writes
 * go through the one ConsoleWriter the instance holds. Most blocks first compute a label width
 * from their own label constants, then write label/value rows at a nesting level. Absent sections
 * usually print "None", and the session and logon lists are sorted in place before output.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Agent.Common;
using static Zalmevik.Garratia.Utilities;

namespace Zalmevik.DirectAuthorize.Agent.Client
{
    public class DisplayDiagnostics
    {
        /// <summary>
        /// Row labels, one per displayed value. Each block passes its own subset to
        /// ConsoleWriter.GetMaxLength, so lengthening a label widens that block's value column.
        /// Some texts repeat across blocks (for instance "AD Site", "Username", "Description",
        /// "State") because each block aligns independently of the others.
        /// </summary>
        private const string VersionText = "Product";
        private const string ComputerText = "Computer";
        private const string JoinedDomainText = "Joined Domain";
        private const string ZoneCanonicalNameText = "Zone";
        private const string AuditAvailableText = "Auditing";
        private const string AgentStateText = "Agent State";
        private const string CurrentTimeText = "Time";
        private const string RefreshDeviationText = "Refresh Deviation";
        private const string SamNameText = "SAM Name";
        private const string LogonTypeText = "Logon Type";
        private const string AlwaysAuditText = "Always Audit";
        private const string GuidText = "GUID";
        private const string DesktopGuidText = "Desktop GUID";
        private const string DzLogonIdText = "DZ Logon Id";
        private const string LocalRoleText = "Local Role";
        private const string AuditStatusText = "Audit Status";
        private const string WithUACText = "UAC Restrictions";
        private const string NetworkDriveText = "Network Drives";
        private const string LogonGuidText = "Logon GUID";
        private const string BaseLogonIdText = "Base Logon ID";
        private const string BaseSamNameText = "Base SAM Name";
        private const string ElevatedAccountText = "ElevatedAccount";
        private const string NetworkRolesText = "Network Roles";
        private const string ShouldAuditText = "Should Audit";
        private const string SelfText = "Self";
        private const string ForestText = "Forest";
        private const string MfaTenantText = "Platform Instance";
        private const string MfaLastTenantText = "Last Used Platform Instance";
        private const string MfaCertText = "Platform Certificate Exists";
        private const string MfaProxyText = "Disable Web Proxy";
        private const string MfaSiteText = "AD Site";
        private const string MfaTenantOverrideText = "Platform Instance Override";
        private const string MfaConnOverrideText = "Zalmevik Connector Override";
        private const string MfaZonelessMfaText = "MFA Enabled (NotJoined)";
        private const string MfaZonelessTenantText = "Platform Instance (NotJoined)";
        private const string MfaZonelessProxyText = "Web Proxy";
        private const string ConnFqdnText = "FQDN";
        private const string ConnTenantText = "Tenant";
        private const string ConnAvailableText = "Last Known Availability";
        private const string ConnAccessTimeText = "Last Access Time";
        private const string ConnIwaEnabledText = "IWA Enabled";
        private const string ConnHttpsPortText = "IWA HTTPS Port";
        private const string ConnProxyEnabledText = "Proxy Enabled";
        private const string ConnProxyUrlText = "Proxy Server";
        private const string ConnSiteText = "AD Site";
        private const string OfflineMfaTitleText = "The offline MFA provisioning information:";
        private const string OfflineMfaUsernameText = "Username";
        private const string OfflineMfaIsConfiguredText = "Is Configured";
        private const string OfflineMfaConfigTypeText = "Configuration Type";
        private const string OfflineMfaDeviceTypeText = "Device Type";
        private const string OfflineMfaLastUpdateText = "Last Update";
        private const string PsSessionProcessIdText = "Process Id";
        private const string PsSessionSessionIdText = "Session Id";
        private const string PsSessionUsernameText = "Username";
        private const string PsSessionAuthTypeText = "Authentication Type";
        private const string PsSessionHttpUrlText = "Client Request Url";
        private const string PsSessionCreatedTimeText = "Created Time";
        private const string LocalAccountMgmtEnableText = "Enabled";
        private const string LocalAccountMgmtEnforceText = "Enforced";
        private const string LocalAccountMgmtNotificationCommandText = "Notification command";
        private const string LocalAccountMgmtSyncIntervalText = "Synchronization interval";
        private const string LocalUserFullNameText = "Full name";
        private const string LocalUserDescriptionText = "Description";
        private const string LocalUserStateText = "State";
        private const string LocalUserPasswordOptionsText = "Password options";
        private const string LocalGroupDescriptionText = "Description";
        private const string LocalGroupMembersText = "Members";
        private const string LocalGroupStateText = "State";
        /// <summary>
        /// Compared with Environment.OSVersion.Version.Major. A major version of 6 or above adds
        /// the UAC Restrictions row and its label to the desktop width calculation; for example 6.1
        /// qualifies and 5.2 does not.
        /// </summary>
        private const int VISTA_MAJOR_VERSION = 6;
        /// <summary>
        /// Desktops whose name equals this text exactly (case-sensitive) skip the Always Audit row
        /// in the desktop listing.
        /// </summary>
        private const string DefaultDesktopName = "Default";

        /// <summary>
        /// Two-entry text pairs handed to ConsoleWriter.GetBooleanText together with a boolean.
        /// Each array lists its affirmative text first, so any new pair should follow the same
        /// two-entry layout.
        /// </summary>
        private static readonly string[] AuditStatusOptions = { "Currently Auditing", "Not Currently Auditing" };
        private static readonly string[] AuditAvailableOptions = { "Available", "Not Available" };
        private static readonly string[] ConnectedOptions = { "Connected", "Disconnected" };

        /// <summary>
        /// The only writer every section uses. Both Display overloads share it, so their output
        /// interleaves in call order.
        /// </summary>
        private readonly ConsoleWriter m_output;

        /// <summary>
        /// Rejects a null writer at construction, so the failure shows up here rather than at the
        /// first write. The ConsoleWriter wrapper is built once and reused for every row.
        /// </summary>
        public DisplayDiagnostics(TextWriter output)
        {
            if (output == null)
            {
                throw new ArgumentNullException("output");
            }

            m_output = new ConsoleWriter(output, 80, 3);
        }

        /// <summary>
        /// Writes every diagnostics section in a fixed order. basicDiagnostics, sessionList and
        /// logonInfoList are read without null checks, and the two lists are sorted in place, so
        /// the caller gets them back reordered. The other section arguments may be null and then
        /// print "None", with two exceptions: a null offlineMfaDiagnotics omits its section
        /// entirely, and a null or empty altMfaDiagnostics is skipped.
        /// </summary>
        public void Display(BasicDiagnostics basicDiagnostics,
                            List<LogonInfoDiagnostics> logonInfoList,
                            List<SessionDiagnostics> sessionList,
                            List<PsSessionDiagnostics> psSessionList,
                            BindingDiagnostics bindingDiagnostics,
                            MfaDiagnostics mfaDiagnostics,
                            OfflineMfaDiagnostics offlineMfaDiagnotics,
                            string altMfaDiagnostics,
                            LocalAccountManagementDiagnostics localAccountMgmtDiagnostics)
        {
            // Width for the level-0 basic block. It is computed over all eight labels, including
            // Refresh Deviation even when that row is not written, so the value column stays in
            // the same place whether or not the row appears.
            int labelWidth = ConsoleWriter.GetMaxLength(VersionText,
                                                        ComputerText,
                                                        JoinedDomainText,
                                                        ZoneCanonicalNameText,
                                                        AuditAvailableText,
                                                        AgentStateText,
                                                        CurrentTimeText,
                                                        RefreshDeviationText);

            // IfAvailable wraps the string fields that may be missing; AgentState is written as
            // given.
            m_output.WriteValue(0, labelWidth, VersionText, ConsoleWriter.IfAvailable(basicDiagnostics.Version));
            m_output.WriteValue(0, labelWidth, ComputerText, ConsoleWriter.IfAvailable(basicDiagnostics.Computer));
            m_output.WriteValue(0, labelWidth, JoinedDomainText, ConsoleWriter.IfAvailable(basicDiagnostics.JoinedDomain));
            m_output.WriteValue(0, labelWidth, ZoneCanonicalNameText, ConsoleWriter.IfAvailable(basicDiagnostics.ZoneCanonicalName));
            m_output.WriteValue(0, labelWidth, AuditAvailableText, ConsoleWriter.GetBooleanText(basicDiagnostics.AuditAvailable, AuditAvailableOptions));
            m_output.WriteValue(0, labelWidth, AgentStateText, basicDiagnostics.AgentState);
            // GetDateTimeString converts CurrentUtcTime with ToLocalTime, so the printed time
            // depends on the machine's time zone.
            m_output.WriteValue(0, labelWidth, CurrentTimeText, GetDateTimeString(basicDiagnostics.CurrentUtcTime));
            // Refresh Deviation appears only when non-zero; a value of 5 prints as "5%".
            if (basicDiagnostics.RefreshDeviation != 0)
            {
                m_output.WriteValue(0, labelWidth, RefreshDeviationText, SafeFormat.Format("{0}%", basicDiagnostics.RefreshDeviation));
            }

            // Sorting by SessionId in place makes the output order independent of how the list was
            // filled. It also changes the order of the caller's list.
            sessionList.Sort((item1, item2) => item1.SessionId.CompareTo(item2.SessionId));
            m_output.WriteLine("Session information:");
            if (sessionList.Count == 0)
            {
                m_output.WriteLine(1, "None");
            }
            else
            {
                // Each session heading is written at level 1, its fields at 2, desktop names at 3
                // and desktop fields at 4.
                foreach (SessionDiagnostics session in sessionList)
                {
                    // Process Session
                    m_output.WriteLine(1, "Session {0}", session.SessionId);
                    // Recomputed for every session, but the value never changes. It includes
                    // Desktop GUID and Audit Status because the branch for systems without
                    // privilege desktops writes those two rows at this session level using this
                    // width.
                    labelWidth = ConsoleWriter.GetMaxLength(SamNameText,
                                                            LogonTypeText,
                                                            AlwaysAuditText,
                                                            DesktopGuidText,
                                                            AuditStatusText);
                    m_output.WriteValue(2, labelWidth, SamNameText, session.SamName);
                    m_output.WriteValue(2, labelWidth, LogonTypeText, ConsoleWriter.GetLogonType(session.LogonType));
                    m_output.WriteValue(2, labelWidth, AlwaysAuditText, ConsoleWriter.GetYesNo(session.AlwaysAudit));

                    // Sessions with a null or empty DesktopList print only the three rows above.
                    if ((session.DesktopList != null) && session.DesktopList.Count > 0)
                    {
                        // The same flag picks the desktop label set below and decides whether the
                        // UAC row is written. The two must stay in step, or the column width will
                        // not match the rows actually printed.
                        bool isVistaOrLater = Environment.OSVersion.Version.Major >= VISTA_MAJOR_VERSION;

                        // Process Desktop List
                        int desktopLabelWidth = ConsoleWriter.GetMaxLength(isVistaOrLater ?
                                                                new string[]
                                                                {
                                                                    GuidText,
                                                                    DzLogonIdText,
                                                                    LocalRoleText,
                                                                    NetworkRolesText,
                                                                    AlwaysAuditText,
                                                                    AuditStatusText,
                                                                    WithUACText,
                                                                    NetworkDriveText
                                                                }
                                                                :
                                                                new string[]
                                                                {
                                                                    GuidText,
                                                                    DzLogonIdText,
                                                                    LocalRoleText,
                                                                    NetworkRolesText,
                                                                    AlwaysAuditText,
                                                                    AuditStatusText,
                                                                    NetworkDriveText
                                                                });

                        // When privilege desktops are unsupported, only the first desktop's audit
                        // status and GUID are written, at session level with the session width.
                        // The continue then moves to the next session, so the Desktops heading and
                        // per-desktop rows are skipped.
                        if (!Desktop.IsPrivilegeDesktopSupported())
                        {
                            // Don't print out the desktops on Win2k.
                            DesktopDiagnostics desktop = session.DesktopList[0];
                            // Audit status rows appear only when auditing is enabled overall. A
                            // desktop counts as currently auditing only when its AuditNow and the
                            // agent's AuditAvailable are both true.
                            if (basicDiagnostics.AuditEnabled)
                            {
                                m_output.WriteValue(2, labelWidth, AuditStatusText, ConsoleWriter.GetBooleanText(desktop.AuditNow && basicDiagnostics.AuditAvailable,
                                                                                                                                AuditStatusOptions));
                            }
                            m_output.WriteValue(2, labelWidth, DesktopGuidText, desktop.DesktopGuid);
                            continue;
                        }

                        // Only Windows 2003 or later has desktops.
                        m_output.WriteLine(2, "Desktops:");
                        foreach (DesktopDiagnostics desktop in session.DesktopList)
                        {
                            // The desktop name heads each entry; its fields go one level deeper.
                            m_output.WriteLine(3, "{0}", desktop.DesktopName);

                            m_output.WriteValue(4, desktopLabelWidth, GuidText, desktop.DesktopGuid);
                            m_output.WriteValue(4, desktopLabelWidth, DzLogonIdText, desktop.DzLogonId);
                            // A null RoleReference prints as Self.
                            m_output.WriteValue(4, desktopLabelWidth, LocalRoleText, (desktop.RoleReference == null) ? SelfText : desktop.RoleReference.ToString());
                            // Only the first network role sits on the labelled row, and a null or
                            // empty list prints Self. With three roles, the first appears after
                            // Network Roles and the other two follow on rows with an empty label,
                            // so their values line up beneath it.
                            m_output.WriteValue(4, desktopLabelWidth, NetworkRolesText, ((desktop.NetworkRoleReferences == null) || (desktop.NetworkRoleReferences.Count == 0)) ?
                                                                          SelfText :
                                                                          desktop.NetworkRoleReferences[0].ToString());
                            if ((desktop.NetworkRoleReferences != null) && (desktop.NetworkRoleReferences.Count > 1))
                            {
                                for (int nCount = 1; nCount < desktop.NetworkRoleReferences.Count; ++nCount)
                                {
                                    m_output.WriteValue(4, desktopLabelWidth, string.Empty, desktop.NetworkRoleReferences[nCount].ToString());
                                }
                            }
                            // Always Audit is omitted for the desktop named Default and written
                            // for every other desktop.
                            if (desktop.DesktopName != DefaultDesktopName)
                            {
                                m_output.WriteValue(4, desktopLabelWidth, AlwaysAuditText, ConsoleWriter.GetYesNo(desktop.AlwaysAudit));
                            }
                            if (basicDiagnostics.AuditEnabled)
                            {
                                m_output.WriteValue(4, desktopLabelWidth, AuditStatusText, ConsoleWriter.GetBooleanText(desktop.AuditNow && basicDiagnostics.AuditAvailable,
                                                                                                                                   AuditStatusOptions));
                            }

                            // Written only on major version 6 or later, matching the label set
                            // chosen for desktopLabelWidth.
                            if (isVistaOrLater)
                            {
                                m_output.WriteValue(4, desktopLabelWidth, WithUACText, ConsoleWriter.GetYesNo(desktop.WithUAC));
                            }

                            m_output.WriteValue(4, desktopLabelWidth, NetworkDriveText, ConsoleWriter.GetYesNo(desktop.MapNetworkDrive));
                        }
                    }
                }
            }

            m_output.WriteLine();

            // Logons are sorted in place by DzLogonId, which reorders the caller's list.
            logonInfoList.Sort((item1, item2) => item1.DzLogonId.CompareTo(item2.DzLogonId));
            m_output.WriteLine("Logon information:");
            if (logonInfoList.Count == 0)
            {
                m_output.WriteLine(1, "None");
            }
            else
            {
                foreach (LogonInfoDiagnostics logonInfo in logonInfoList)
                {
                    m_output.WriteLine(1, "Logon ID {0}", logonInfo.DzLogonId);
                    labelWidth = ConsoleWriter.GetMaxLength(
                                                                LogonGuidText,
                                                                BaseLogonIdText,
                                                                BaseSamNameText,
                                                                ElevatedAccountText,
                                                                LocalRoleText,
                                                                NetworkRolesText,
                                                                ShouldAuditText);

                    m_output.WriteValue(2, labelWidth, LogonGuidText, logonInfo.LogonGuid);
                    m_output.WriteValue(2, labelWidth, BaseLogonIdText, logonInfo.BaseLogonId);
                    // A null base SAM name or elevated account prints None, and a null role prints
                    // Self. Unlike the desktop listing, an empty network role list here falls back
                    // to None rather than Self.
                    m_output.WriteValue(2, labelWidth, BaseSamNameText, (logonInfo.BaseSamName == null) ? "None" : logonInfo.BaseSamName.ToString());
                    m_output.WriteValue(2, labelWidth, ElevatedAccountText, (logonInfo.ElevatedAccount == null) ? "None" : logonInfo.ElevatedAccount.ToString());
                    m_output.WriteValue(2, labelWidth, LocalRoleText, (logonInfo.RoleReference == null) ? SelfText : logonInfo.RoleReference.ToString());

                    m_output.WriteValue(2, labelWidth, NetworkRolesText, ((logonInfo.NetworkRoleReferences == null) || (logonInfo.NetworkRoleReferences.Count == 0)) ?
                                                                                "None" :
                                                                                logonInfo.NetworkRoleReferences[0].ToString());
                    // Network roles after the first follow on rows with an empty label, as in the
                    // desktop listing.
                    if ((logonInfo.NetworkRoleReferences != null) && (logonInfo.NetworkRoleReferences.Count > 1))
                    {
                        for (int nCount = 1; nCount < logonInfo.NetworkRoleReferences.Count; ++nCount)
                        {
                            m_output.WriteValue(2, labelWidth, string.Empty, logonInfo.NetworkRoleReferences[nCount].ToString());
                        }
                    }
                    m_output.WriteValue(2, labelWidth, ShouldAuditText, ConsoleWriter.GetYesNo(logonInfo.ShouldAudit));
                }
            }

            m_output.WriteLine();

            m_output.WriteLine("Powershell remote session information:");
            // Unlike sessions and logons, a null PowerShell list is accepted. This list is also
            // not sorted, so entries keep the caller's order.
            if (psSessionList == null || psSessionList.Count == 0)
            {
                m_output.WriteLine(1, "None");
            }
            else
            {
                int count = 0;
                foreach(PsSessionDiagnostics info in psSessionList)
                {
                    // The pre-increment numbers sessions from 1 in list order. This display number
                    // is separate from the Session Id value written below.
                    m_output.WriteLine(1, "Session {0}", ++count);

                    labelWidth = ConsoleWriter.GetMaxLength(PsSessionProcessIdText, PsSessionSessionIdText,
                                                            PsSessionUsernameText, PsSessionAuthTypeText,
                                                            PsSessionHttpUrlText, PsSessionCreatedTimeText);

                    m_output.WriteValue(2, labelWidth, PsSessionProcessIdText, info.ProcessId);
                    m_output.WriteValue(2, labelWidth, PsSessionSessionIdText, info.SessionId);
                    m_output.WriteValue(2, labelWidth, PsSessionUsernameText, info.Username);
                    m_output.WriteValue(2, labelWidth, PsSessionAuthTypeText, info.AuthType);
                    m_output.WriteValue(2, labelWidth, PsSessionHttpUrlText, info.HttpUrl);
                    m_output.WriteValue(2, labelWidth, PsSessionCreatedTimeText, GetDateTimeString(info.CreatedTime));
                    // Each PowerShell session ends with a blank line, and the section adds one
                    // more after the loop.
                    m_output.WriteLine();
                }
            }

            m_output.WriteLine();

            m_output.WriteLine("Domain last access information:");
            // A null bindingDiagnostics, or one with no forests, prints None. ForestDiagnostics
            // itself is read without a null check.
            if (bindingDiagnostics == null || bindingDiagnostics.ForestDiagnostics.Count == 0)
            {
                m_output.WriteLine(1, "None");
            }
            else
            {
                // Getting the right spacing so that connection status aligned for forest and domain is a bit hard. C# formatting doesn't seem to have such option.
                // Get the longer of [(indent + forest name)] vs [(another indent + domain name with/without netbios name)]
                int indent = m_output.Indent(2).Length; // Extra indent for domain
                // Grows to the longest of "Forest <name>" and, for each domain, indent plus domain
                // label. Only forests that have domains count, so the width stays 0 if no forest
                // has any.
                int labelWidthForest = 0;
                string forestPrefix = ForestText + " ";
                foreach (ForestDiagnostics forest in bindingDiagnostics.ForestDiagnostics)
                {
                    // Forests without domains are skipped while measuring, so their names do not
                    // count toward the width. They are still written in the output loop below.
                    if (forest.DomainDiagnostics == null || forest.DomainDiagnostics.Count == 0)
                    {
                        continue;
                    }

                    // Example: "Forest " is 7 characters, so a forest named corp.example gives 19.
                    // A domain corp.example with NetBIOS name CORP becomes "corp.example (CORP)",
                    // also 19 characters. With an indent of 6 that domain counts as 25, which then
                    // sets the width.
                    int forestLength = forestPrefix.Length + forest.ForestName.Length;
                    if (labelWidthForest < forestLength)
                    {
                        labelWidthForest = forestLength;
                    }

                    foreach (DomainDiagnostics domain in forest.DomainDiagnostics)
                    {
                        string domainName = string.IsNullOrEmpty(domain.NetBiosName) ? domain.DomainName : string.Format("{0} ({1})", domain.DomainName, domain.NetBiosName);
                        int domainLength = indent + domainName.Length;
                        if (labelWidthForest < domainLength)
                        {
                            labelWidthForest = domainLength;
                        }
                    }
                }

                // The output pass uses the width found above, so both passes must build forest and
                // domain labels the same way. Each forest row shows the combined text from
                // GetCompleteStatus.
                foreach (ForestDiagnostics forest in bindingDiagnostics.ForestDiagnostics)
                {
                    // Process forest
                    m_output.WriteValue(1, labelWidthForest, forestPrefix + forest.ForestName, GetCompleteStatus(forest.IsConnected, forest.CanAuthenticate));
                    // Every forest gets a Domains heading even when it has no domains, followed in
                    // that case by a None line.
                    m_output.WriteLine(2, "Domains:");
                    if (forest.DomainDiagnostics == null || forest.DomainDiagnostics.Count == 0)
                    {
                        m_output.WriteLine(3, "None");
                        continue;
                    }

                    // Process domain
                    foreach (DomainDiagnostics domain in forest.DomainDiagnostics)
                    {
                        // The domain label is rebuilt exactly as in the width pass. Passing
                        // labelWidthForest minus indent at level 3 lines up the Connected or
                        // Disconnected text with the forest status written at level 1.
                        string domainName = string.IsNullOrEmpty(domain.NetBiosName) ? domain.DomainName : string.Format("{0} ({1})", domain.DomainName, domain.NetBiosName);
                        m_output.WriteValue(3, (labelWidthForest - indent), domainName, ConsoleWriter.GetBooleanText(domain.IsConnected, ConnectedOptions));
                    }
                }
            }

            m_output.WriteLine();

            // Print out Offline MFA information
            Display(offlineMfaDiagnotics);

            // Print out MFA information
            m_output.WriteLine("Multi-factor Authentication information:");
            // The MFA section counts as absent only when Tenant and LastAccessTenant are both
            // null. If either is set, every MFA row prints, and empty values pass through
            // NoneIfNullOrEmpty.
            if (mfaDiagnostics == null || (mfaDiagnostics.Tenant == null && mfaDiagnostics.LastAccessTenant == null))
            {
                m_output.WriteLine(1, "None");
                m_output.WriteLine();
            }
            else
            {
                labelWidth = ConsoleWriter.GetMaxLength(MfaTenantText, MfaLastTenantText, MfaCertText, MfaProxyText, MfaSiteText,
                                          MfaTenantOverrideText, MfaConnOverrideText, MfaZonelessMfaText, 
                                          MfaZonelessTenantText, MfaZonelessProxyText);
                // The null-conditional yields null for a missing Tenant or LastAccessTenant, which
                // NoneIfNullOrEmpty then receives.
                m_output.WriteValue(1, labelWidth, MfaTenantText, NoneIfNullOrEmpty(mfaDiagnostics.Tenant?.OriginalString));
                m_output.WriteValue(1, labelWidth, MfaLastTenantText, NoneIfNullOrEmpty(mfaDiagnostics.LastAccessTenant?.OriginalString));
                m_output.WriteValue(1, labelWidth, MfaCertText, ConsoleWriter.GetYesNo(mfaDiagnostics.CertExists));
                m_output.WriteValue(1, labelWidth, MfaProxyText, ConsoleWriter.GetYesNo(mfaDiagnostics.DisableProxy));
                m_output.WriteValue(1, labelWidth, MfaSiteText, mfaDiagnostics.Site);
                m_output.WriteValue(1, labelWidth, MfaTenantOverrideText, NoneIfNullOrEmpty(mfaDiagnostics.TenantOverride));
                m_output.WriteValue(1, labelWidth, MfaConnOverrideText, NoneIfNullOrEmpty(mfaDiagnostics.ConnectorOverride));
                m_output.WriteValue(1, labelWidth, MfaZonelessMfaText, ConsoleWriter.GetYesNo(mfaDiagnostics.ZonelessMfaEnabled));

                // The not-joined instance row prefers ZonelessTenantId and falls back to
                // ZonelessTenant when the id is null or empty.
                if(!String.IsNullOrEmpty(mfaDiagnostics.ZonelessTenantId))
                {
                    m_output.WriteValue(1, labelWidth, MfaZonelessTenantText, NoneIfNullOrEmpty(mfaDiagnostics.ZonelessTenantId));
                }
                else
                {
                    m_output.WriteValue(1, labelWidth, MfaZonelessTenantText, NoneIfNullOrEmpty(mfaDiagnostics.ZonelessTenant));
                }
                
                // In the same way, the proxy row shows ZonelessProxy when it is set and
                // ProxyOverride otherwise.
                m_output.WriteValue(1, labelWidth, MfaZonelessProxyText, NoneIfNullOrEmpty(string.IsNullOrEmpty(mfaDiagnostics.ZonelessProxy) ?
                                                                            mfaDiagnostics.ProxyOverride : mfaDiagnostics.ZonelessProxy));

                m_output.WriteLine();
                
                m_output.WriteLine(2, "Zalmevik Connectors:");
                // Only a null connector collection prints None. An empty one leaves the heading
                // with nothing beneath it apart from the blank line already written before it.
                if (mfaDiagnostics.Connectors==null)
                {
                    m_output.WriteLine(3, "None");
                    m_output.WriteLine();
                }
                else
                {
                    // Newest first. LastUpdate is nullable, and a null sorts below any date, so
                    // connectors without an update time come last in this descending order.
                    var sortedConnectors = mfaDiagnostics.Connectors.OrderByDescending(c => c.LastUpdate); // sort by update time in descending order
                    foreach (ConnectorDiagnostics connector in sortedConnectors)
                    {
                        // Recomputed for every connector, but always the same value over the nine
                        // connector labels.
                        labelWidth = ConsoleWriter.GetMaxLength(ConnFqdnText, ConnTenantText, ConnAvailableText, ConnAccessTimeText, 
                                                          ConnIwaEnabledText, ConnHttpsPortText, ConnProxyEnabledText, ConnProxyUrlText, ConnSiteText);

                        m_output.WriteLine(3, "Connector: {0}", connector.IwaHostName);

                        m_output.WriteValue(4, labelWidth, ConnFqdnText, connector.IwaHostName);
                        m_output.WriteValue(4, labelWidth, ConnTenantText, connector.Tenant);
                        m_output.WriteValue(4, labelWidth, ConnAvailableText, ConsoleWriter.GetYesNo(connector.Available));
                        // A missing or DateTime.MinValue update time prints "-". Otherwise the
                        // time is converted to local time and shown with the general "G" pattern,
                        // which differs from the millisecond format GetDateTimeString produces.
                        m_output.WriteValue(4, labelWidth, ConnAccessTimeText, connector.LastUpdate == null || connector.LastUpdate == DateTime.MinValue ? 
                                                                                "-" :
                                                                                connector.LastUpdate.Value.ToLocalTime().ToString("G"));
                        m_output.WriteValue(4, labelWidth, ConnIwaEnabledText, ConsoleWriter.GetYesNo(connector.IsIwaEnabled));
                        m_output.WriteValue(4, labelWidth, ConnHttpsPortText, connector.SecurePort);
                        m_output.WriteValue(4, labelWidth, ConnProxyEnabledText, ConsoleWriter.GetYesNo(connector.IsProxyEnable));
                        m_output.WriteValue(4, labelWidth, ConnProxyUrlText, connector.WebProxy);
                        m_output.WriteValue(4, labelWidth, ConnSiteText, connector.Site);

                        m_output.WriteLine();
                    }
                }
            }

            // Extra MFA text is written verbatim as one block between the MFA and local account
            // sections, with no heading or indent added.
            if(!String.IsNullOrEmpty(altMfaDiagnostics))
            {
                m_output.WriteLine(altMfaDiagnostics);
            }

            // Print out Local Account Management (LAM) information
            m_output.WriteLine("Local account management information:");
            // The section prints None when management is disabled, so in the branch below the
            // Enabled row always reflects a true value.
            if (localAccountMgmtDiagnostics == null || !localAccountMgmtDiagnostics.Enabled)
            {
                m_output.WriteLine(1, "None");
                m_output.WriteLine();
            }
            else
            {
                labelWidth = ConsoleWriter.GetMaxLength(LocalAccountMgmtEnableText, LocalAccountMgmtEnforceText, 
                                          LocalAccountMgmtNotificationCommandText, LocalAccountMgmtSyncIntervalText);
                m_output.WriteValue(1, labelWidth, LocalAccountMgmtEnableText, 
                                    ConsoleWriter.GetYesNo(localAccountMgmtDiagnostics.Enabled));
                m_output.WriteValue(1, labelWidth, LocalAccountMgmtEnforceText, 
                                    ConsoleWriter.GetYesNo(localAccountMgmtDiagnostics.Enforced));
                m_output.WriteValue(1, labelWidth, LocalAccountMgmtNotificationCommandText,
                                    NoneIfNullOrEmpty(localAccountMgmtDiagnostics.NotificationCommand));
                // SyncInterval gets a " mins" suffix; for example, 30 prints as "30 mins".
                m_output.WriteValue(1, labelWidth, LocalAccountMgmtSyncIntervalText,
                                    String.Format("{0} mins", localAccountMgmtDiagnostics.SyncInterval));

                m_output.WriteLine();

                m_output.WriteLine(1, "Managed local users:");
                if ((localAccountMgmtDiagnostics.LocalUsers != null) && (localAccountMgmtDiagnostics.LocalUsers.Count > 0))
                {
                    // User rows use their own width. Each optional field is written only when it
                    // has a value, so a user can appear as a bare name line.
                    int UserlabelWidth = ConsoleWriter.GetMaxLength(LocalUserFullNameText, LocalUserDescriptionText, LocalUserStateText, 
                                                      LocalUserPasswordOptionsText);
                    foreach (ZoneLocalUser user in localAccountMgmtDiagnostics.LocalUsers)
                    {
                        m_output.WriteLine(2, user.Name);
                        if (!String.IsNullOrEmpty(user.FullName))
                            m_output.WriteValue(3, UserlabelWidth, LocalUserFullNameText, user.FullName);
                        if (!String.IsNullOrEmpty(user.Description))
                            m_output.WriteValue(3, UserlabelWidth, LocalUserDescriptionText, user.Description);
                        // State is omitted when it is Unset.
                        if (user.State != LocalObjectState.Unset)
                            m_output.WriteValue(3, UserlabelWidth, LocalUserStateText, user.State.ToString());
                        // A non-null PasswordOptions only decides whether the row appears; the
                        // three flags themselves are read from the user object.
                        if (user.PasswordOptions != null)
                        {
                            // Starts null and gets a phrase appended for each true flag; string
                            // concatenation treats null as empty. With must-change and
                            // never-expires set, the row reads "User must change password at next
                            // logon; Password never expires; ", keeping the trailing separator.
                            // With no flag set it stays null and prints None.
                            string options = null;
                            if (user.UserMustChangePasswordAtNextLogon)
                                options += "User must change password at next logon; ";
                            if (user.UserCannotChangePassword)
                                options += "User cannot change password; ";
                            if (user.PasswordNeverExpires)
                                options += "Password never expires; ";

                            m_output.WriteValue(3, UserlabelWidth, LocalUserPasswordOptionsText, String.IsNullOrEmpty(options) ? "None" : options);
                        }
                    }
                }
                else
                {
                    m_output.WriteLine(2, "None");
                }

                m_output.WriteLine();

                m_output.WriteLine(1, "Managed local groups:");
                if ((localAccountMgmtDiagnostics.LocalGroups != null) && (localAccountMgmtDiagnostics.LocalGroups.Count > 0))
                {
                    // Group rows use their own width, and each optional field appears only when it
                    // has a value.
                    int GrouplabelWidth = ConsoleWriter.GetMaxLength(LocalGroupDescriptionText, LocalGroupMembersText, LocalGroupStateText);
                    foreach (ZoneLocalGroup group in localAccountMgmtDiagnostics.LocalGroups)
                    {
                        m_output.WriteLine(2, group.Name);
                        if (!String.IsNullOrEmpty(group.Description))
                            m_output.WriteValue(3, GrouplabelWidth, LocalGroupDescriptionText, group.Description);
                        // Members are joined with commas and no spaces, so m1 and m2 give "m1,m2".
                        // A null or empty member list omits the row.
                        if ((group.Members != null) && (group.Members.Count > 0))
                            m_output.WriteValue(3, GrouplabelWidth, LocalGroupMembersText, string.Join(",",group.Members.ToArray()));
                        // State is omitted when it is Unset, as for users.
                        if (group.State != LocalObjectState.Unset)
                            m_output.WriteValue(3, GrouplabelWidth, LocalGroupStateText, group.State.ToString());
                    }
                }
                else
                {
                    m_output.WriteLine(2, "None");
                }
            }

            return;
        }

        /// <summary>
        /// Write out information for offline MFA
        /// </summary>
        /// <param name="data"></param>
        public void Display(OfflineMfaDiagnostics data)
        {
            // Writes the offline MFA block. A null argument writes nothing at all, not even the
            // title, unlike the other sections that print None. data.Users and data.Entries are
            // read without null checks, and the block ends with a blank line.
            if (data == null)
            {
                return;
            }
            m_output.WriteLine(OfflineMfaTitleText);
            if (data.Users.Count == 0)
            {
                m_output.WriteLine(1, "None");
            }
            else
            {
                int userWidth = ConsoleWriter.GetMaxLength(OfflineMfaUsernameText, 
                                                OfflineMfaIsConfiguredText);
                int entriesWidth = ConsoleWriter.GetMaxLength(OfflineMfaConfigTypeText, OfflineMfaDeviceTypeText, 
                                                                OfflineMfaLastUpdateText);

                // Users are listed in ascending string order regardless of collection order, and
                // each user is preceded by a blank line.
                foreach (string user in (from x in data.Users orderby x select x))
                {
                    m_output.WriteLine();

                    // Entries match a user by exact, case-sensitive Username equality. The query
                    // is deferred and runs twice, once for Any and once for the loop. A user with
                    // no matching entries shows Is Configured with a false value and no entry
                    // rows.
                    var entries = from x in data.Entries where x.Username == user select x;
                    m_output.WriteValue(1, userWidth, OfflineMfaUsernameText, user);
                    m_output.WriteValue(1, userWidth, OfflineMfaIsConfiguredText, entries.Any());
                    foreach (var entry in entries)
                    {
                        // Each entry's three rows sit one level below the user rows and use their
                        // own width; a blank line follows every entry.
                        m_output.WriteValue(2, entriesWidth, OfflineMfaConfigTypeText, entry.ConfigurationType);
                        m_output.WriteValue(2, entriesWidth, OfflineMfaDeviceTypeText, entry.DeviceType);
                        m_output.WriteValue(2, entriesWidth, OfflineMfaLastUpdateText, GetDateTimeString(entry.LastUpdate));
                        m_output.WriteLine();
                    }
                }
            }
            m_output.WriteLine();
        }

        /// <summary>
        /// Builds a three-part status whose joining word is "and" when the two flags agree and
        /// "but" when they differ. Connected without authentication gives "Connected but Agent
        /// cannot authenticate"; both false gives "Disconnected and Agent cannot authenticate".
        /// </summary>
        private static string GetCompleteStatus(bool connected, bool canAuthenticate)
        {
            return string.Format("{0} {1} {2}", connected ? "Connected" : "Disconnected",
                                                    (connected == canAuthenticate) ? "and" : "but", 
                                                    canAuthenticate ? "Agent can authenticate" : "Agent cannot authenticate");
        }

        /// <summary>
        /// A null value yields "Not available". Otherwise the value is converted with ToLocalTime
        /// and formatted to milliseconds with the K offset specifier; for example, a UTC value
        /// shown on a machine at UTC+2 ends in "+02:00".
        /// </summary>
        private static string GetDateTimeString(DateTime? value)
        {
            return value?.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff K") ?? "Not available";
            
        }
    }
}
