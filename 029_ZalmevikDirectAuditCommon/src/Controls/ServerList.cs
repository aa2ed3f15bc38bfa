using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Dialogs;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit.Common.Controls
{
	/// <summary>
	/// User control to host local sql server instances.
	/// </summary>
	public partial class ServerList : DropDownList
	{
        // Gets or sets to select the default server.
        public string DefaultServerFqdn { get; set; }

        /// <summary>
        /// Initialize server list.
        /// </summary>
		public ServerList()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Dictionary between NetbiosName and DnsName
        /// </summary>
        private Dictionary<string, string> serverNameMap = new Dictionary<string,string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Load server instance from local machine.
        /// </summary>
        /// <param name="provider">Provider.</param>
        public void StartLoad(Zalmevik.DirectAudit.Common.Logic.Api.AD.Provider provider)
        {
            // Disabled until the load completes, so no selection is made while items arrive.
            this.Enabled = false;

            // A new worker is started on each call; it is not kept in a field.
            InitializeThread thread = new InitializeThread();
            thread.ProgressChanged += LoadServerProgressChanged;
            thread.Completed += LoadServerCompleted;
            thread.Start(this, provider);

            this.Cursor = Cursors.WaitCursor;
        }

        /// <summary>
        /// Load server instance completed event handler.
        /// Add default server or select the first server.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event argument.</param>
        private void LoadServerCompleted(object sender, InitializeThread.CompletedEventArgs e)
        {
            // select default server if one is specified, otherwise select first server
            if (this.DefaultServerFqdn != null)
            {
                string serverNetbiosName = null;
                // A default FQDN that matches a found server selects that server's listed name.
                // Otherwise the FQDN itself is added as an item and selected.
                if (serverNameMap.ContainsKey(DefaultServerFqdn))
                {
                    serverNetbiosName = serverNameMap[DefaultServerFqdn];
                }
                else
                {
                    this.AddItem(DefaultServerFqdn);
                    serverNetbiosName = this.DefaultServerFqdn;
                }

                this.SelectItem(serverNetbiosName);
            }

            this.Cursor = Cursors.Default;
            // Re-enabled only here, so the control stays disabled until the load completes.
            this.Enabled = true;
        }

        /// <summary>
        /// Load local sql server instance progress changed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event argument.</param>
        private void LoadServerProgressChanged(object sender, InitializeThread.ProgressChangedEventArgs e)
        {
            foreach (InitializeThread.ProgressData progress in e.ProgressObjects)
            {
                this.AddItem(progress.Server);
                // The first name reported for an FQDN wins; later names with the same FQDN are
                // listed but not mapped.
                if (!serverNameMap.ContainsKey(progress.ServerFdqn))
                    serverNameMap.Add(progress.ServerFdqn, progress.Server);
            }
        }

        /// <summary>
        /// Overriden method to browse for more server
        /// </summary>
        /// <returns>The display server name</returns>
        protected override string BrowseForMore()
        {
            // Empty when the dialog is not confirmed with OK.
            string serverName = string.Empty;
            using (BrowseServerDialog dialog = new BrowseServerDialog())
            {
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    Log.Verbose("Selected server: {0}", dialog.SelectedServer);
                    serverName = dialog.SelectedServer;
                }
            }
            return serverName;
        }

        /// <summary>
        /// Overridden base class dispose
        /// </summary>
        /// <param name="disposing">If true, disposes any disposable objects.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
	}
}
