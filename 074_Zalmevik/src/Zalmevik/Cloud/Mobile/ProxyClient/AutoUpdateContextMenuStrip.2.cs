namespace Zalmevik.Cloud.Mobile.ProxyClient
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// This class include the context menu on icon tray.
    /// </summary>
    internal class AutoUpdateContextMenuStrip : ContextMenuStrip
    {
        /// <summary>
        /// Items are looked up by these names with a case-sensitive comparison in SetItemVisible.
        /// Each name must stay unique and match the Name given in the constructor.
        /// </summary>
        private const String CONTEXT_MENU_ITEM_CHECK_FOR_UPDATE_NAME = "m_checkForUpdate";
        private const String CONTEXT_MENU_ITEM_CANCEL_NAME = "m_cancel";
        private const String CONTEXT_MENU_ITEM_DETAILS_NAME = "m_details";
        private const String CONTEXT_MENU_ITEM_APPLY_UPDATE_NAME = "m_applyUpdate";
        private const String CONTEXT_MENU_ITEM_RETRY_NAME = "m_retry";

        private readonly AutoUpdateModel m_model;
        private readonly UpdateDetailsDialog m_detailDialog;

        /// <summary>
        /// Constructor, do initialization of the menu items.
        /// </summary>
        public AutoUpdateContextMenuStrip(AutoUpdateModel model)
        {
            m_model = model;
            m_model.UpdateStatusChanged += UpdateStatusChanged;
            // The dialog is created once and reused for every Details click.
            m_detailDialog = new UpdateDetailsDialog(model);

            // Until the first status change, only Cancel and Details are shown. After that, every
            // change sets all five items explicitly.
            ToolStripItem item;

            // Cancel button: Enabled when querying for update or download update package.
            item = new ToolStripMenuItem();
            item.Text = Properties.Resources.CONTEXT_MENU_ITEM_CANCEL_TEXT;
            item.Name = CONTEXT_MENU_ITEM_CANCEL_NAME;
            item.Click += Cancel_ItemClick;
            item.Visible = true;
            Items.Add(item);

            // Install button: Enabled when there is a package ready to apply.
            item = new ToolStripMenuItem();
            item.Text = Properties.Resources.CONTEXT_MENU_ITEM_APPLY_UPDATE;
            item.Name = CONTEXT_MENU_ITEM_APPLY_UPDATE_NAME;
            item.Click += ApplyUpdate_ItemClick;
            item.Visible = false;
            Items.Add(item);

            // Retry button:
            item = new ToolStripMenuItem();
            item.Text = Properties.Resources.CONTEXT_MENU_ITEM_RETRY;
            item.Name = CONTEXT_MENU_ITEM_RETRY_NAME;
            // Retry uses the same handler as Check for Update, so it starts over from a fresh
            // check.
            item.Click += CheckForUpdate_ItemClick;
            item.Visible = false;
            Items.Add(item);

            // Check for Update button: Enabled when there is no running query and download.
            item = new ToolStripMenuItem();
            item.Text = Properties.Resources.CONTEXT_MENU_ITEM_CHECK_FOR_UPDATE_TEXT;
            item.Name = CONTEXT_MENU_ITEM_CHECK_FOR_UPDATE_NAME;
            item.Click += CheckForUpdate_ItemClick;
            item.Visible = false;
            Items.Add(item);

            // Details button:
            item = new ToolStripMenuItem();
            item.Text = Properties.Resources.CONTEXT_MENU_ITEM_DETAILS_TEXT;
            item.Name = CONTEXT_MENU_ITEM_DETAILS_NAME;
            item.Click += Detail_ItemClick;
            item.Visible = true;
            Items.Add(item);

        }

        private void SetItemVisible(String itemName, Boolean visible)
        {
            // Every item is cast to ToolStripMenuItem. Adding a separator or any other item type
            // to Items would throw InvalidCastException here.
            foreach (ToolStripMenuItem item in Items)
            {
                if (item.Name.Equals(itemName))
                {
                    item.Visible = visible;
                }
            }
        }

        private void CheckForUpdate_ItemClick(object sender, EventArgs e)
        {
            // Exceptions are logged, not rethrown, so none escapes the click event.
            try
            {
                m_model.CheckForUpdateAsync();
            }
            catch (Exception ee)
            {
                Log.Error(String.Format("Fail to check for update: {0}", ee));
            }
        }

        private void Cancel_ItemClick(object sender, EventArgs e)
        {

            try
            {
                m_model.CancelAsync();
            }
            catch (Exception ee)
            {
                Log.Error(String.Format("Fail to cancel update: {0}", ee));
            }
        }

        private void ApplyUpdate_ItemClick(object sender, EventArgs e)
        {
            try
            {
                m_model.ApplyUpdate();
            }
            catch (Exception ee)
            {
                Log.Error(String.Format("Fail to apply update: {0}", ee));
            }
        }

        private void Detail_ItemClick(object sender, EventArgs e)
        {

            // ShowDialog blocks until the dialog closes. A form shown this way is hidden on close,
            // not disposed, so the same instance can be shown again.
            if (!m_detailDialog.Visible)
            {
                m_detailDialog.ShowDialog();
            }
            else
            {
                //If the window is already visible, set focus it
                m_detailDialog.Focus();
            }

        }

        private void UpdateStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                // Model events may arrive on a worker thread, so the update is replayed on the UI
                // thread.
                BeginInvoke(new Action(() => { UpdateStatusChanged(sender, e); }));
                return;
            }

            // Each case sets all five items, so the result never depends on the previous state.
            // Every Status value has a case, and a value without one would leave the menu as it
            // was.
            switch (m_model.UpdateStatus)
            {
                case AutoUpdateModel.Status.Idle:
                case AutoUpdateModel.Status.UpdateFound:
                    SetItemVisible(CONTEXT_MENU_ITEM_CANCEL_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_APPLY_UPDATE_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_RETRY_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_CHECK_FOR_UPDATE_NAME, true);
                    SetItemVisible(CONTEXT_MENU_ITEM_DETAILS_NAME, false);
                    break;

                case AutoUpdateModel.Status.Error:
                    SetItemVisible(CONTEXT_MENU_ITEM_CANCEL_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_APPLY_UPDATE_NAME, false);
                    // Retry takes the place of Check for Update while in Error.
                    SetItemVisible(CONTEXT_MENU_ITEM_RETRY_NAME, true);
                    SetItemVisible(CONTEXT_MENU_ITEM_CHECK_FOR_UPDATE_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_DETAILS_NAME, true);
                    break;

                case AutoUpdateModel.Status.ReadyToApply:
                    SetItemVisible(CONTEXT_MENU_ITEM_CANCEL_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_APPLY_UPDATE_NAME, true);
                    SetItemVisible(CONTEXT_MENU_ITEM_RETRY_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_CHECK_FOR_UPDATE_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_DETAILS_NAME, true);
                    break;

                case AutoUpdateModel.Status.Checking:
                case AutoUpdateModel.Status.Downloading:
                    SetItemVisible(CONTEXT_MENU_ITEM_CANCEL_NAME, true);
                    SetItemVisible(CONTEXT_MENU_ITEM_APPLY_UPDATE_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_RETRY_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_CHECK_FOR_UPDATE_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_DETAILS_NAME, true);
                    break;

                case AutoUpdateModel.Status.NoUpdateAvailable:
                    SetItemVisible(CONTEXT_MENU_ITEM_CANCEL_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_APPLY_UPDATE_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_RETRY_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_CHECK_FOR_UPDATE_NAME, true);
                    SetItemVisible(CONTEXT_MENU_ITEM_DETAILS_NAME, false);
                    break;

                // Nothing is offered while applying or after finishing. CustomUpdateUI restarts
                // the application on UpdateFinished.
                case AutoUpdateModel.Status.Updating:
                case AutoUpdateModel.Status.UpdateFinished:
                    SetItemVisible(CONTEXT_MENU_ITEM_CANCEL_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_APPLY_UPDATE_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_RETRY_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_CHECK_FOR_UPDATE_NAME, false);
                    SetItemVisible(CONTEXT_MENU_ITEM_DETAILS_NAME, false);
                    break;
            }

        }

    }
}
