/*
 * Three device actions share this file: unlock, lock and wipe. Each class stores the selection
 * given to its constructor, forwards it from the instance Invoke to a static Invoke, and there
 * configures a new ProxyCommandRunner with its own resource strings before calling Run over an
 * IiOSInternalProxy channel. The per-device lambda identifies the device only by DeviceUDID and
 * returns the result of UnlockDevice, LockDevice or WipeDevice. RemoteLock is the one of the three
 * that sets no confirm prompts.
 */
using System.Collections.Generic;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    // Context Menu item remote unlock device
    internal class RemoteUnlock : ContextMenuItem
    {
        /// <summary>
        /// Kept as given and read again on every Invoke, so repeated clicks act on the same
        /// selection object.
        /// </summary>
        private readonly IEnumerable<Computer> m_selectedItems;

        public RemoteUnlock(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_REMOTE_UNLOCK;

        public override string Desc => Resources.MENUDESC_REMOTE_UNLOCK;

        public override void Invoke()
        {
            Invoke(m_selectedItems);
        }

        /// <summary>
        /// Static so callers outside the menu can unlock devices directly; a new runner is built on
        /// each call, so its settings never carry over between calls.
        /// </summary>
        public static void Invoke(IEnumerable<Computer> computers)
        {
            new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_REMOTE_UNLOCK,
                ConfirmMessage = Resources.ASK_UNLOCK_ONE,
                ConfirmManyMessage = Resources.ASK_UNLOCK_MULTIPLE,
                SuccessMessage = Resources.INFO_REMOTE_UNLOCK_ONE,
                SuccessManyMessage = Resources.INFO_REMOTE_UNLOCK_ALL,
                FailMessage = Resources.ERROR_REMOTE_UNLOCK_ONE,
                FailManyMessage = Resources.ERROR_REMOTE_UNLOCK_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_REMOTE_UNLOCK_WITH_REASON,
                ErrorMessage = Resources.ERROR_REMOTE_UNLOCK_ONE,
                ErrorMessageMultiple = Resources.ERROR_REMOTE_UNLOCK
            }
            .Run<IiOSInternalProxy>(computers, (channel, computer) => { return channel.UnlockDevice(computer.DeviceUDID); });
        }
    }

    /// <summary>
    /// Context menu item that locks the selected devices through LockDevice, built the same way as
    /// RemoteUnlock.
    /// </summary>
    internal class RemoteLock : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;

        public RemoteLock(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_REMOTE_LOCK;

        public override string Desc => Resources.MENUDESC_REMOTE_LOCK;

        public override void Invoke()
        {
            Invoke(m_selectedItems);
        }

        public static void Invoke(IEnumerable<Computer> computers)
        {
            // No ConfirmMessage or ConfirmManyMessage is assigned here, whereas unlock and wipe
            // set both.
            new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_REMOTE_LOCK,
                SuccessMessage = Resources.INFO_REMOTE_LOCK_ONE,
                SuccessManyMessage = Resources.INFO_REMOTE_LOCK_ALL,
                FailMessage = Resources.ERROR_REMOTE_LOCK_ONE,
                FailManyMessage = Resources.ERROR_REMOTE_LOCK_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_REMOTE_LOCK_WITH_REASON,
                ErrorMessage = Resources.ERROR_REMOTE_LOCK_ONE,
                ErrorMessageMultiple = Resources.ERROR_REMOTE_LOCK,
            }
            .Run<IiOSInternalProxy>(computers, (channel, computer) => { return channel.LockDevice(computer.DeviceUDID); });
        }
    }

    /// <summary>
    /// Context menu item that wipes the selected devices through WipeDevice, with confirm prompts
    /// for one device and for several.
    /// </summary>
    internal class RemoteWipe : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;

        public RemoteWipe(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_REMOTE_WIPE;

        public override string Desc => Resources.MENUDESC_REMOTE_WIPE;

        public override void Invoke()
        {
            Invoke(m_selectedItems);
        }

        /// <summary>
        /// Static entry point like the other two; the value WipeDevice returns is what the lambda
        /// passes back to Run for each device.
        /// </summary>
        public static void Invoke(IEnumerable<Computer> computers)
        {
            new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_REMOTE_WIPE,
                ConfirmMessage = Resources.ASK_REMOTE_WIPE_ONE,
                ConfirmManyMessage = Resources.ASK_REMOTE_WIPE_MULTIPLE,
                SuccessMessage = Resources.INFO_REMOTE_WIPE_ONE,
                SuccessManyMessage = Resources.INFO_REMOTE_WIPE_ALL,
                FailMessage = Resources.ERROR_REMOTE_WIPE_ONE,
                FailManyMessage = Resources.ERROR_REMOTE_WIPE_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_REMOTE_WIPE_WITH_REASON,
                ErrorMessage = Resources.ERROR_REMOTE_WIPE_ONE,
                ErrorMessageMultiple = Resources.ERROR_REMOTE_WIPE,
            }
            .Run<IiOSInternalProxy>(computers, (channel, computer) => { return channel.WipeDevice(computer.DeviceUDID); });
        }
    }
}
