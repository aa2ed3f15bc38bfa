using System;
using System.IO;
using System.Management.Automation;
using System.Reflection;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;

namespace Zalmevik.DirectAuthorize.PowerShell
{
	/// <summary>
	///   <para type="synopsis">Leave from the CDM zone or heartbeat.</para>
	/// </summary>
	/// <example>
	/// <code>PS C:\> Exit-CdmZone</code>
	/// <para>Leave zone.</para>
	/// </example>
	/// <example>
	/// <code>PS C:\> Exit-CdmZone -DomainController xxx</code>
	/// <para>Leave zone with specified domain controller.</para>
	/// </example>
	/// <example>
	/// <code>PS C:\> Exit-CdmZone -Force</code>
	/// <para>Local leave zone regardless whether CDM has contacted with AD or not.</para>
	/// </example>
	/// <example>
	/// <code>PS C:\> Exit-CdmZone -Reboot $True</code>
	/// <para>System will reboot after leaving domain successfully.</para>
	/// </example>
	/// <example>
	/// <code>PS C:\> Exit-CdmZone -RoleAssignments</code>
	/// <para>Remove the computer override and role assignments that assigned for this computer.</para>
	/// </example>
	[Cmdlet(VerbsCommon.Exit, "CdmZone")]
	public class ExitCdmZoneCmdlet : CmdletBase
	{
		#region Parameters

		/// <summary>
		/// The '-DomainController' argument.
		/// </summary>
		[Parameter]
		public string DomainController { get; set; }

		/// <summary>
		/// Gets or sets a value of the Force option.
		/// </summary>
		[Parameter]
		public SwitchParameter Force
		{
			get
			{
				return this.m_force;
			}
			set
			{
				this.m_force = value;
			}
		}

		/// <summary>
		/// The '-Reboot' argument.
		/// </summary>
		[Parameter]
		public bool? Reboot { get; set; }

		/// <summary>
		/// The '-RoleAssignments' argument.
		/// </summary>
		[Parameter]
		public SwitchParameter RoleAssignments
		{
			get
			{
				return this.m_roleAssignments;
			}
			set
			{
				this.m_roleAssignments = value;
			}
		}

		/// <summary>
		/// Gets or sets the domain credential that used to perform leave zone.
		/// </summary>
		[Parameter(ValueFromPipeline = true)]
		[Credential]
		[Alias("User")]
		public PSCredential Credential
		{
			get
			{
				return this.m_credential;
			}
			set
			{
				this.m_credential = value;
			}
		}

		#endregion

		#region Privates

		/// <summary>
		/// Performs local computer leave zone.
		/// </summary>
		private string LeaveZone()
		{
			// Success is the default so that a role-assignment warning, which skips the assignment
			// below, still counts as a completed leave.
			ChangeZoneResult result = ChangeZoneResult.Success;
			try
			{
				// A local leave skips validation against the domain and goes straight to the zone
				// change.
				if (!this.m_changeZone.IsLocalLeave)
				{
					this.m_changeZone.Validate(false, true, null, this.DomainController);
				}
				result = this.m_changeZone.Run(false, true, null, this.DomainController);
			}
			catch (RemoveComputerRoleAssignmentException e)
			{
				this.WriteWarning(e.Message);
			}
			catch (Exception ex)
			{
				this.WriteVerbose(SafeFormat.Format("Cannot leave zone : {0}", ex.Message));
				// Permission and authentication failures return at once with a security error, so
				// they never get the "domain cannot be contacted" message below.
				if (ex is InsufficientPermissionException
					|| ex is Zalmevik.Garratia.DirectoryServices.AuthenticationException
					|| ex is UnauthorizedAccessException
					|| ex is System.ComponentModel.Win32Exception)
				{
					string msg = SafeFormat.Format("Insufficient permission to remove computer under zone {0}.", AgentSettings.ZoneCanonicalName);
					this.WriteError(new ErrorRecord(new ApplicationException(msg), "ApplicationException", ErrorCategory.SecurityError, this.m_changeZone.OldZoneGuid));
					return msg;
				}
				// Any other failure is treated as an unreachable domain, which lets the caller
				// offer a local leave.
				result = ChangeZoneResult.FailedToContactDomain;
			}

			if (ChangeZoneResult.Success != result)
			{
				string msg = SafeFormat.Format("Domain {0} cannot be contacted.", this.m_changeZone.OldZoneGuid.DomainName);
				this.WriteError(new ErrorRecord(new ApplicationException(msg), "ApplicationException", ErrorCategory.ResourceUnavailable, this.m_changeZone.OldZoneGuid.DomainName));
				return msg;
			}

			// Null means success; callers test for a null or empty string rather than a flag.
			return null;
		}

		/// <summary>
		/// Removes the RADIUS settings and, when a tenant URL is configured, unenrolls from it.
		/// Returns false and writes an error if either step throws.
		/// </summary>
		protected bool CleanUp(string tenantUrl)
		{
			ConfigClient configClient = null;
			try
			{
				if (!string.IsNullOrEmpty(tenantUrl))
				{
					this.WriteVerbose("Unenrolling Zalmevik Identity Services Platform...");
				}

				// discard this console opertation in outputs
				Console.Out.Flush();
				// Output written by the config client is sent to a null stream so it does not mix
				// with cmdlet output. The finally block always restores a fresh auto-flushing
				// standard output, even when removal fails.
				Console.SetOut(new StreamWriter(Stream.Null));
				try
				{
					// The working directory is the parent of the folder holding this assembly.
					string psWorkdir = Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName;
					configClient = new ConfigClient(psWorkdir);
					configClient.RemoveRadiusSettings();
					if (!string.IsNullOrEmpty(tenantUrl))
					{
						configClient.Unenroll(new System.Uri(tenantUrl), false);
					}
				}
				finally
				{
					if (configClient != null)
					{
						configClient.Dispose();
					}
					StreamWriter standardOutput = new StreamWriter(Console.OpenStandardOutput());
					standardOutput.AutoFlush = true;
					Console.SetOut(standardOutput);
				}
				return true;
			}
			catch (Exception ex)
			{
				this.WriteError(new ErrorRecord(ex, ex.GetType().ToString(), ErrorCategory.InvalidOperation, tenantUrl));
				return false;
			}
		}

		/// <summary>
		/// Runs the leave and cleanup, and returns true only when both succeed. If a domain leave
		/// fails, the user may retry once as a local leave. A failed local leave ends the loop and
		/// is audited.
		/// </summary>
		private bool PerformLeaveZone(SecurityIdentifier alternateUserSid = null)
		{
			this.m_changeZone.IsLocalLeave = this.Force;
			if (null != alternateUserSid)
			{
				this.m_changeZone.UserSid = alternateUserSid;
				this.m_changeZone.AlternateUser = true;
			}

			// The tenant URL is read before leaving, so cleanup still has it after the zone
			// change.
			string tenantUrl = AgentSettings.ConfiguredTenantUrl;
			bool retryLocalLeave = false;
			this.WriteVerbose("Start performing leave zone operation...");
			string result = string.Empty;
			do
			{
				retryLocalLeave = false;
				result = this.LeaveZone();
				if (string.IsNullOrEmpty(result))
				{
					return this.CleanUp(tenantUrl);
				}
				else if (!this.m_changeZone.IsLocalLeave)
				{
					this.WriteInformation("You can still remove this computer from the zone but");
					this.WriteInformation("the computer zone record will be left in the domain.");
					this.WriteInformation("This record will continue to consume a license from your license pool.");
					this.WriteInformation("You can use Zalmevik Access Manager to remove this record later.\n");
					// This sets IsLocalLeave and the loop condition together. Answering no ends
					// the loop with the failure message in result.
					retryLocalLeave = this.m_changeZone.IsLocalLeave = this.AskYesOrNoQuestion("", "Do you want to local leave zone?");
				}
			}
			while (retryLocalLeave);
			this.WriteImpersonateFailureAuditTrail(result);

			return false;
		}

		/// <summary>
		/// Reports a leave failure to the audit trail. The zone name and domain come from the
		/// directory when possible, otherwise from the stored zone string or "unknown".
		/// </summary>
		private void WriteImpersonateFailureAuditTrail(string msg)
		{
			WindowsIdentity currentIdentity = null;
			DirectoryObject zoneObject = null;
			try
			{
				string zoneCannonicalName = null;
				string domainName = null;
				if (!string.IsNullOrEmpty(AgentSettings.Zone))
				{
					try
					{
						AdGuid zoneGuid = new AdGuid(AgentSettings.Zone);
						using (ADForest forest = ADForest.CreateInstance(string.IsNullOrEmpty(this.DomainController) ? SystemInfo.GetDomainName() : this.DomainController))
						{
							forest.Connect();
							zoneObject = ChangeZone.GetZoneObject(forest, zoneGuid);
							zoneCannonicalName = zoneObject.CanonicalName.ToString();
							domainName = zoneObject.CanonicalName.Domain;
						}
					}
					catch (Exception)
					{
						zoneCannonicalName = AgentSettings.Zone;
						domainName = "unknown";
					}
				}
				else
				{
					zoneCannonicalName = "unknown";
					domainName = "unknown";
				}

				currentIdentity = WindowsIdentity.GetCurrent();
				ClientAudit.SendLeaveFromZoneFailure(currentIdentity.User, zoneCannonicalName, domainName, msg);
			}
			finally
			{
				if (currentIdentity != null)
				{
					currentIdentity.Dispose();
				}
				if (zoneObject != null)
				{
					zoneObject.Dispose();
				}
			}
		}
		#endregion

		#region CmdletBase Methods

		protected override void InnerBeginProcessing()
		{
			// The -Force and -RoleAssignments options are mutually exclusive, because role
			// assignments can only be removed through the domain.
			if (this.Force && this.RoleAssignments)
			{
				this.ThrowTerminatingError(
						new ErrorRecord(new ArgumentException("Cannot remove computer overrides and role assignments on local leave"),
										"ArgumentException",
										ErrorCategory.InvalidArgument,
										null));
			}

			if (!Zalmevik.DirectAuthorize.Common.Validation.IsAdministrator())
			{
				this.ThrowTerminatingError(
					new ErrorRecord(new ApplicationException("You do not have local administrative privileges."),
					"ApplicationException",
					ErrorCategory.PermissionDenied,
					null));
			}

			// Init ClientAudit library
			this.WriteVerbose("Initializing audit trail library...");
			Zalmevik.DirectAuthorize.Common.ClientAudit.Load();

			this.WriteVerbose("Configuring leave zone information...");
			this.m_changeZone = new ChangeZone();
			// A missing zone setting leaves OldZoneGuid null, and the check below then terminates
			// the command.
			this.m_changeZone.OldZoneGuid = !string.IsNullOrEmpty(AgentSettings.Zone) ? new AdGuid(AgentSettings.Zone) : null;
			this.m_changeZone.IsForceJoin = this.Force;

			// Not join to any domain
			if (this.m_changeZone.OldZoneGuid == null)
			{
				this.ThrowTerminatingError(
					new ErrorRecord(new ApplicationException("Failed to leave zone.\nReason: Agent has not joined to any zone."),
									"ApplicationException",
									ErrorCategory.InvalidOperation,
									this.m_changeZone.OldZoneGuid), true);
			}

			string tenantUrl = AgentSettings.ConfiguredTenantUrl;
			// The first attempt always goes through the domain. PerformLeaveZone later sets this
			// from -Force.
			this.m_changeZone.IsLocalLeave = false;
			this.m_changeZone.RemoveComputerOverrideAndRoleAssignment = this.RoleAssignments;
		}

		protected override void InnerProcessRecord()
		{
			// The callback receives the SID of the impersonated credential. If impersonation
			// fails, the failure goes to the audit trail instead.
			this.ImpersonateTask(this.Credential, 
				(sid) =>
				{
					if (this.PerformLeaveZone(sid))
					{
						NotifyZoneStatus(ZoneChangeType.Leave);
						this.WriteInformation("Successfully leave zone");
						// Force option is specified and need restart now
						if (this.Force && !this.Reboot.HasValue)
						{
							this.WriteVerbose("Force option is specified and restart option is not, perform restart without prompt.");
							// With -Force and no -Reboot given, the system restarts without
							// prompting.
							this.Reboot = true;
						}

						// If the operation is successful and the reboot flag is not set, prompt user to specify restart status
						if (!this.Reboot.HasValue)
						{
							this.Reboot = this.AskYesOrNoQuestion("You must restart your system to completely remove this service", "Do you want to restart now?");
						}
					}
					else
					{
						// On failure the system never restarts, even if -Reboot $True was passed.
						this.Reboot = false;
					}
				},
				this.WriteImpersonateFailureAuditTrail
			);
		}

		protected override void InnerEndProcessing()
		{
			// Release ClientAudit library
			this.WriteVerbose("Unloading audit trail library...");
			// The audit library is unloaded before any restart is attempted.
			Zalmevik.DirectAuthorize.Common.ClientAudit.Unload();

			// A restart happens only when Reboot is true after processing, whether it was passed
			// in, forced or answered at the prompt.
			if (this.Reboot.HasValue && this.Reboot.Value)
			{
				try
				{
					this.WriteVerbose("Restarting system now...");
					Zalmevik.DirectAuthorize.Common.Install.Restart();
				}
				catch (Exception ex)
				{
					this.WriteError(new ErrorRecord(ex, ex.GetType().ToString(), ErrorCategory.InvalidOperation, null));
				}
			}
		}

		protected override void StopProcessing()
		{
			this.WriteVerbose("Unloading audit trail library...");
			// The audit library loaded in InnerBeginProcessing is also unloaded when the user
			// stops the command.
			Zalmevik.DirectAuthorize.Common.ClientAudit.Unload();

			base.StopProcessing();
		}
		#endregion

		#region Privates

		private SwitchParameter m_force = new SwitchParameter(false);
		private SwitchParameter m_roleAssignments = new SwitchParameter(false);
		private PSCredential m_credential = PSCredential.Empty;
		private ChangeZone m_changeZone;
		#endregion
	}
}
