/*
 * Saves the password of the given credential as the RADIUS pre-shared secret; with -Clear, it
 * saves an empty string instead. Administrator rights are checked before any processing. Console
 * output is discarded during the save and then replaced with a new standard-output writer.
 */
using System;
using System.Management.Automation;
using System.Reflection;
using Zalmevik.DirectAuthorize.Common;
using IO = System.IO;
using Mfa = Zalmevik.DirectAuthorize.Mfa;
using Path = System.IO.Path;

namespace Zalmevik.DirectAuthorize.PowerShell
{
	/// <summary>
	/// &lt;para type="synopsis"&gt;Set or clear the RADIUS pre-shared secret.&lt;/para&gt;
	/// </summary>
	[Cmdlet(VerbsCommon.Set, "RadiusSecret")]
	public class SetRadiusSecret : CmdletBase
	{
		#region Parameters

		/// <summary>
		/// Gets or sets the credential whose password is saved as the RADIUS pre-shared secret.
		/// </summary>
		[Parameter (Position = 0, ValueFromPipeline = true, ParameterSetName="Set")]
		[Credential]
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

		/// <summary>
		/// Mandatory only in the Wipe set, so supplying -Clear selects that set, while Credential
		/// belongs to the Set set.
		/// </summary>
		[Parameter(Position = 0, Mandatory = true, ParameterSetName="Wipe")]
		public SwitchParameter Clear
		{
			get
			{
				return this.m_wipe;
			}
			set
			{
				this.m_wipe = value;
			}
		}

		#endregion

		#region CmdletBase Methods

		protected override void InnerBeginProcessing()
		{
			if (!Zalmevik.DirectAuthorize.Common.Validation.IsAdministrator())
			{
				this.ThrowTerminatingError(
					new ErrorRecord(new ApplicationException("You do not have local administrative privileges."),
					"ApplicationException",
					ErrorCategory.PermissionDenied,
					null));
			}
		}

		protected override void InnerProcessRecord()
		{
			this.WriteVerbose("Setting RADIUS pre-shared secret...");
			try
			{
				// discard this console operation in outputs
				string currentPath = IO.Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName;

				Console.Out.Flush();
				// Output from the save is discarded; the finally block restores standard output
				// even if the save throws.
				Console.SetOut(new IO.StreamWriter(IO.Stream.Null));
				try
				{
					// Clearing is done by saving an empty string as the secret.
					Mfa.AlternativeMFASource.RadiusSettingsModel.SavePreSharedSecret((this.Clear) ? string.Empty : this.Credential.Password.ConvertToString(), currentPath);
				}
				finally
				{
					IO.StreamWriter standardOutput = new IO.StreamWriter(Console.OpenStandardOutput());
					standardOutput.AutoFlush = true;
					Console.SetOut(standardOutput);
				}
				this.WriteInformation((this.Clear)? "Successfully remove RADIUS pre-shared secret" : "Successfully set RADIUS pre-shared secret");

			}
			catch (Exception ex)
			{
				// Failures are reported as non-terminating errors, with the credential as the
				// target object.
				this.WriteError(new ErrorRecord(ex, ex.GetType().ToString(), ErrorCategory.InvalidOperation, this.Credential));
			}
		}
		#endregion

		#region Privates

		private PSCredential m_credential = PSCredential.Empty;
		private SwitchParameter m_wipe = new SwitchParameter(false);
		#endregion

	}
}
