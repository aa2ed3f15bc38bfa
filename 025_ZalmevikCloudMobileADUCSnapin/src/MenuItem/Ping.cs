/*
 * Adds a context menu entry that pings the selected devices through the internal proxy by their
 * DeviceUDID. The instance Invoke hands the computers captured at construction to the static
 * Invoke. That method sets up a ProxyCommandRunner with the ping texts and runs a delegate that
 * calls PingDevice.
 */
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Mobile.ProxyClient;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.Interfaces;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    class Ping : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;

        public Ping(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_REMOTE_PING;

        public override string Desc => Resources.MENUDESC_REMOTE_PING;

        public override void Invoke()
        {
            Invoke(m_selectedItems);
        }

        /// <summary>
        /// Static, so callers holding a list of computers can ping them without a menu item
        /// instance; only result texts are set here, with no confirmation text.
        /// </summary>
        public static void Invoke(IEnumerable<Computer> computers)
        {
            new ProxyCommandRunner()
            {
                DialogTitle = Resources.TITLE_REMOTE_PING,
                SuccessMessage = Resources.INFO_REMOTE_PING_ONE,
                SuccessManyMessage = Resources.INFO_REMOTE_PING_ALL,
                FailMessage = Resources.ERROR_REMOTE_PING_ONE,
                FailManyMessage = Resources.ERROR_REMOTE_PING_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_REMOTE_PING_WITH_REASON,
                ErrorMessage = Resources.ERROR_REMOTE_PING_ONE,
                ErrorMessageMultiple = Resources.ERROR_REMOTE_PING
            }.Run<IiOSInternalProxy>(computers, (channel, computer) => channel.PingDevice(computer.DeviceUDID));

        }
    }
}
