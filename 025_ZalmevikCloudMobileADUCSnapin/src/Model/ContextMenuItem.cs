/*
 * Defines the abstract base for context-menu entries: each entry has a name, a description, an
 * enabled flag that starts true, an initially empty list of sub-items and an Invoke to override.
 * The nested ProxyCommandRunner runs a proxy call for each selected computer, either directly or
 * through a confirmation dialog that makes the calls itself. It then summarises the per-device
 * outcomes in a message box or a result-list dialog. Its message properties must be set before
 * Run; single-device formats take the device name as {0}.
 */
using System.Collections.Generic;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.Model
{
	using System.Linq;
	using System.Windows.Forms;
	using Zalmevik.Garratia;
	using Zalmevik.Dravonex.Rpc;
	using Zalmevik.Cloud.Core;
	using Zalmevik.Cloud.Core.Interfaces;
	using Zalmevik.Cloud.Mobile.ADUC.Snapin.Dialogs;
	using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
	using Zalmevik.Cloud.Mobile.ProxyClient;
	using Log = Zalmevik.Cloud.Mobile.ProxyClient.Log;

	abstract class ContextMenuItem
	{
		public abstract string Name { get; }

		public abstract string Desc { get; }

		public abstract void Invoke();

		protected ContextMenuItem()
		{
			// SubItems is created here and its setter is private, so derived items add children to
			// this list rather than replacing it.
			SubItems = new List<ContextMenuItem>();
			IsEnabled = true;
		}

		public bool IsEnabled { get; set; }

		public IList<ContextMenuItem> SubItems { get; private set; }

		protected class ProxyCommandRunner
		{
			public string DialogTitle { get; set; }
			public string SuccessMessage { get; set; }
			public string SuccessManyMessage { get; set; }
			public string FailMessage { get; set; }
			public string FailManyMessage { get; set; }
			public string FailWithDetailsMessage { get; set; }
			public string ErrorMessage { get; set; }
			public string ErrorMessageMultiple { get; set; }
			public string ConfirmMessage { get; set; }
			public string ConfirmManyMessage { get; set; }

			/// <summary>
			/// Calls run once per computer, in order, through a channel for that computer's
			/// CustomerId. Only AuthorizedActionException is recorded as a failed result with its
			/// message; any other exception ends the loop and reaches Run's handlers, and the
			/// results gathered so far are dropped.
			/// </summary>
			private static IEnumerable<DeviceActionResult> RunSilently<T>(IEnumerable<Computer> items, System.Func<T, Computer, AuthorizedActionResult> run) where T : class, IPingable
			{
				List<DeviceActionResult> results = new List<DeviceActionResult>();
				foreach (var item in items)
				{
					try
					{
						InternalProxyClient.ExecuteCall<T>(item.CustomerId, channel => run(channel, item));
						results.Add(new DeviceActionResult {Name = item.Name, Enabled = item.Enabled, Success = true});
					}
					catch (AuthorizedActionException ex)
					{
						results.Add(new DeviceActionResult {Name = item.Name, Enabled = item.Enabled, Success = false, Message = ex.Message});
					}
				}
				return results;
			}

			private IEnumerable<DeviceActionResult> RunWithConfirmation<T>(IEnumerable<Computer> items, System.Func<T, Computer, AuthorizedActionResult> run) where T : class, IPingable
			{
				List<DeviceActionResult> results = new List<DeviceActionResult>();
				System.Exception error;
				// If we are just sending an action to one thing, then people want "device" vs "devices"
				Computer singleComputer = items.Skip(1).Any() ? null : items.First();
				// With exactly one computer, ConfirmMessage is formatted with its name, so "PC1"
				// gives string.Format(ConfirmMessage, "PC1"); with two or more, ConfirmManyMessage
				// is shown unformatted.
				using (ConfirmActionDialog dialog = ConfirmActionDialog.CreateWarning(singleComputer == null ? ConfirmManyMessage : string.Format(ConfirmMessage, singleComputer.Name)))
				{
					dialog.Text = DialogTitle;
					// The dialog fills this same list through ApplyFunc, so after it closes the
					// list holds whatever the dialog ran.
					dialog.Results = results;
					dialog.Items = items;
					dialog.ApplyFunc = (item => InternalProxyClient.ExecuteCall<T>(item.CustomerId, channel => run(channel, item)));
					dialog.ShowDialog();
					// The error is read before the dialog is disposed and rethrown afterwards, so
					// Run's handlers report it.
					error = dialog.Error;
				}

				if (error != null)
				{
					throw error;
				}

				return results;
			}

			#region Actions

			/// <summary>
			/// Method to run actions on the proxy.
			/// </summary>
			/// <typeparam name="T">Proxy interface base type</typeparam>
			/// <param name="items">List of computers which will run the action</param>
			/// <param name="run">Method used to invoke proxy service clients</param>
			public void Run<T>(IEnumerable<Computer> items, System.Func<T, Computer, AuthorizedActionResult> run) where T : class, IPingable
			{
				try
				{
					// A null or empty ConfirmMessage selects the silent path; any other value asks
					// for confirmation first.
					IEnumerable<DeviceActionResult> results = string.IsNullOrEmpty(ConfirmMessage) ? RunSilently(items, run) : RunWithConfirmation(items, run);
					ShowResults(results);
				}
				catch (ZalmevikException ex)
				{
					Log.Error("An error has occurred: {0}", ex);
					ZalmevikException exception = ex;
					// Credential-validation and missing-procedure causes are replaced with
					// resource messages for display; any other ZalmevikException is shown as
					// caught.
					if (ex.InnerException != null)
					{
						if (ex.InnerException is RpcClientCredentialValidationException)
						{
							exception = new ZalmevikException(Resources.PERMISSION_DENIED);
						}
						else if (ex.InnerException is RemoteProcedureNotFoundException)
						{
							exception = new ZalmevikException(Resources.REMOTE_PROCEDURE_NOT_FOUND);
						}
					}
					string message = GetErrorMessage(items, ErrorMessage, ErrorMessageMultiple);
					MessageBoxDialog.ShowError(DialogTitle, message, exception);
				}
				catch (System.Exception ex)
				{
					Log.Error("Error occurred while invoking {0}.\nDetails: {1}", DialogTitle, ex);
					string message = GetErrorMessage(items, ErrorMessage, ErrorMessageMultiple);
					MessageBoxDialog.ShowError(DialogTitle, message, null);
				}
			}

			private void ShowResults(IEnumerable<DeviceActionResult> results)
			{
				// When no results were produced, nothing is shown.
				if (!results.Any())
				{
					return;
				}

				// Two or more results, all successful, give SuccessManyMessage; two or more with
				// any failure open a per-device result dialog. A single success formats
				// SuccessMessage with the name. A single failure uses FailWithDetailsMessage when
				// the result has a message, otherwise FailMessage.
				bool showingSplitView = results.Skip(1).Any();
				bool allSucceeded = results.All(r => r.Success);
				if (showingSplitView && allSucceeded)
				{
					string message = SuccessManyMessage;
					MessageBoxDialog.ShowInformation(DialogTitle, message);
				}
				else if (showingSplitView)
				{
					string message = FailManyMessage;
					using (DeviceActionResultDialog dialog = new DeviceActionResultDialog())
					{
						dialog.Text = DialogTitle;
						dialog.Description = message;
						dialog.InitializeResults(results);
						dialog.ShowDialog();
					}
				}
				else if (allSucceeded)
				{
					var first = results.First();
					string message = string.Format(SuccessMessage, first.Name);
					MessageBoxDialog.ShowInformation(DialogTitle, message);
				}
				else
				{
					var first = results.First();
					string message = string.IsNullOrEmpty(first.Message) ? string.Format(FailMessage, first.Name) : string.Format(FailWithDetailsMessage, first.Name, first.Message);
					MessageBoxDialog.ShowInformation(DialogTitle, message);
				}
			}

			private static string GetErrorMessage(IEnumerable<Computer> computers, string errorMessage, string errorMessageMultiple)
			{
				// Same single-versus-many rule as the confirmation prompt: one computer formats
				// errorMessage with its name, and two or more return errorMessageMultiple.
				Computer singleComputer = computers.Skip(1).Any() ? null : computers.First();
				if (singleComputer != null)
				{
					return string.Format(errorMessage, singleComputer.Name);
				}
				return errorMessageMultiple;
			}

			#endregion
		}
	}
}
