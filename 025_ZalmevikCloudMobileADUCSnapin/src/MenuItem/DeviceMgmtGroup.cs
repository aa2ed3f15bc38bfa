/*
 * Builds the device-management context menu for a selection of managed computers and defines
 * several of the actions it can hold. DeviceMgmtGroup tests the selection with lazily evaluated
 * predicates and adds a sub-item when every selected device matches; for the SSO flavor, one
 * matching device is enough. QuavilorKnoxContainerGroup picks between two sets of sub-items the
 * same way. Each action keeps the selection it was built with. When invoked, it configures a
 * ProxyCommandRunner with a title and result messages, may first collect input from a modal
 * dialog, and sends one proxy call per device, keyed by DeviceUDID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Dialogs;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Resources = Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties.Resources;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    /// <summary>
    /// Menu group whose own Invoke does nothing; its sub-items are fixed once, in the constructor,
    /// from the selection as it is at that moment.
    /// </summary>
    class DeviceMgmtGroup : ContextMenuItem
    {
        public DeviceMgmtGroup(IEnumerable<Computer> selectedItems)
        {
            // Each Lazy defers its scan of selectedItems until a branch reads Value, so predicates
            // that are never reached never enumerate the selection. On an empty selection every
            // All-based predicate is true, so both isOSX and isNotOSX hold.
            var isOSX = new Lazy<bool>(()=>selectedItems.All(c=>c.IsOSX));
            var isNotOSX = new Lazy<bool>(()=>selectedItems.All(c=>!c.IsOSX));
            var isKnox = new Lazy<bool>(() => selectedItems.All(c => c.DeviceFlavor.HasFlag(Computer.Flavor.QuavilorKnox)));
            var isSafe = new Lazy<bool>(()=>selectedItems.All(c=>c.DeviceFlavor.HasFlag(Computer.Flavor.QuavilorSafe)));
            // Requires every device's SafeSdkMajorVersion to be above 3, so 4 passes and 3 fails.
            // It is read only inside the Safe/Knox branch, and it decides only whether
            // QuavilorSafeLockout is added.
            var safeSupportPowerOff = new Lazy<bool>(() => selectedItems.All(c=>c.SafeSdkMajorVersion > 3));
            // Uses Any rather than All, so a single SSO-flavored device in the selection leaves
            // the whole group without sub-items.
            var isSSO = new Lazy<bool>(() => selectedItems.Any(c => c.DeviceFlavor.HasFlag(Computer.Flavor.ZalmevikSSO)));
            // Compares the string EnrollmentType against the enum member's name. isNotEnrolled is
            // the per-device opposite, so a mixed selection satisfies neither and gets neither
            // RemoveProfile nor Unenroll.
            var isEnrolled = new Lazy<bool>(() => selectedItems.All(c => c.EnrollmentType == EnrollmentType.Enrolled.ToString()));
            var isNotEnrolled = new Lazy<bool>(()=>selectedItems.All(c=>c.EnrollmentType != EnrollmentType.Enrolled.ToString())); 
            // An exact, case-sensitive match with "Android"; any other spelling fails.
            var isAndroid = new Lazy<bool>(() => selectedItems.All(c => string.Equals(c.OS, "Android"))); 
            // Needs OS exactly "iOS" and a parsed major version of at least 7. For example, "7.1"
            // gives 7 and passes, and "6.1.3" gives 6 and fails. A bare "7" does not parse as a
            // Version, which needs at least major.minor, so it falls back to 0 and fails.
            var isSupportLogDumbIOS = new Lazy<bool>(()=>selectedItems.All(c=>string.Equals(c.OS, "iOS") && ParseMajorVersion(c.OSVersion, 0) >= 7));

            // Every sub-item is gated by this check, so when it fails the group is left empty.
            if (!isSSO.Value)
            {
                if (isEnrolled.Value)
                    SubItems.Add(new RemoveProfile(selectedItems));
                if (isNotEnrolled.Value)
                    SubItems.Add(new Unenroll(selectedItems));
                // The two platform sets are decided independently: a selection mixing macOS and
                // other devices gets neither set, while an empty selection gets both.
                if (isNotOSX.Value)
                {
                    SubItems.Add(new RemoteWipe(selectedItems));
                    SubItems.Add(new RemoteLock(selectedItems));
                    SubItems.Add(new RemoteUnlock(selectedItems));
                }
                if (isOSX.Value)
                {
                    SubItems.Add(new OSXRemoteLock(selectedItems));
                    SubItems.Add(new OSXRemoteWipe(selectedItems));
                }
                // These two items are added for any selection without SSO devices, whatever the
                // platform, enrollment or flavor.
                SubItems.Add(new CheckAndUpdatePolicy(selectedItems));
                SubItems.Add(new ReinstallProfile(selectedItems));
                // isSafe and isKnox each require every device to carry that one flag. A selection
                // where some devices are Safe-only and others Knox-only satisfies neither, and
                // gets none of these items.
                if (isSafe.Value || isKnox.Value)
                {
                    SubItems.Add(new QuavilorSafePasswordChange(selectedItems));
                    if (safeSupportPowerOff.Value)
                        SubItems.Add(new QuavilorSafeLockout(selectedItems));
                    SubItems.Add(new QuavilorSafePowerOff(selectedItems));
                    SubItems.Add(new QuavilorSafeReboot(selectedItems));
                    // The audit-log item needs every device to be Knox, which is stricter than the
                    // enclosing Safe-or-Knox test.
                    if (isKnox.Value)
                    {
                        SubItems.Add(new QuavilorKnoxFetchAuditLog(selectedItems));
                    }
                }

                // Either every device is Android or every device is iOS 7 or later; a mix of
                // Android and qualifying iOS devices passes neither test.
                if (isAndroid.Value || isSupportLogDumbIOS.Value)
                {
                    SubItems.Add(new FetchDeviceLog(selectedItems));
                }

            }
        }

        public override string Name => Resources.MENUITEM_DEVICE_MGMT_GROUP;

        public override string Desc => Resources.MENUDESC_DEVICE_MGMT_GROUP;

        /// <summary>
        /// Left empty because the group only hosts its sub-items.
        /// </summary>
        public override void Invoke()
        {

        }

        /// <summary>
        /// Returns the Major part when Version.TryParse succeeds, otherwise defValue; it reads no
        /// instance state.
        /// </summary>
        private int ParseMajorVersion(string input, int defValue)
        {
            Version version;
            if (Version.TryParse(input, out version))
                return version.Major;
            return defValue;
        }
    }

    /// <summary>
    /// The group's title and its sub-items depend on whether every selected device has the
    /// QuavilorSSO flavor.
    /// </summary>
    class QuavilorKnoxContainerGroup : ContextMenuItem
    {
        private readonly string m_name;

        public QuavilorKnoxContainerGroup(IEnumerable<Computer> selectedItems)
        {
            // All returns true on an empty selection, so an empty selection takes the SSO branch.
            // Name returns the m_name chosen here, while Desc is the same in both branches.
            var supportSsez = new Lazy<bool>(() => selectedItems.All(c => c.DeviceFlavor.HasFlag(Computer.Flavor.QuavilorSSO)));
            if (supportSsez.Value)
            {
                m_name = Resources.MENUITEM_KNOX_SSO_GROUP;
                SubItems.Add(new QuavilorSsoEnable(selectedItems));
                SubItems.Add(new QuavilorSsoDisable(selectedItems));
            }
            else
            {
                m_name = Resources.MENUITEM_KNOX_CONTAINER_GROUP;
                SubItems.Add(new QuavilorKnoxCreateContainer(selectedItems));
                SubItems.Add(new QuavilorKnoxRemoveContainer(selectedItems));
                SubItems.Add(new QuavilorKnoxLockContainer(selectedItems));
                SubItems.Add(new QuavilorKnoxUnlockContainer(selectedItems));
                SubItems.Add(new QuavilorKnoxReAuthentication(selectedItems));
                SubItems.Add(new QuavilorKnoxResetContainerPassword(selectedItems));
            }

        }

        public override string Name => m_name;

        public override string Desc => Resources.MENUDESC_KNOX_CONTAINER_GROUP;

        public override void Invoke()
        {
        }
    }

    class OSXRemoteLock : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;

        public OSXRemoteLock(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_OSX_REMOTE_LOCK;

        public override string Desc => Resources.MENUDESC_REMOTE_LOCK;

        public override void Invoke()
        {
            Invoke(m_selectedItems);
        }

        /// <summary>
        /// Static so the action can run for any set of computers; the instance Invoke just forwards
        /// its stored selection.
        /// </summary>
        public static void Invoke(IEnumerable<Computer> computers)
        {
            // No ConfirmMessage is set here, unlike the power-off and container-password actions;
            // the passcode dialog is the only prompt this method opens.
            var runner = new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_REMOTE_LOCK,
                SuccessMessage = Resources.INFO_REMOTE_LOCK_ONE,
                SuccessManyMessage = Resources.INFO_REMOTE_LOCK_ALL,
                FailMessage = Resources.ERROR_REMOTE_LOCK_ONE,
                FailManyMessage = Resources.ERROR_REMOTE_LOCK_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_REMOTE_LOCK_WITH_REASON,
                ErrorMessage = Resources.ERROR_REMOTE_LOCK_ONE,
                ErrorMessageMultiple = Resources.ERROR_REMOTE_LOCK
            };

            // The run happens inside the using block, so the lambda reads dialog.Passcode before
            // the dialog is disposed. Any result other than OK sends nothing.
            using (var dialog = new OSXRemotePasscodeDialog(Resources.TITLE_REMOTE_LOCK))
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The lambda is called once per computer, with the channel Run supplies, and
                    // sends the same passcode to every device.
                    runner.Run<IiOSInternalProxy>(
                        computers, (channel, computer) => channel.LockOSXDevice(computer.DeviceUDID, dialog.Passcode)
                        );
                }
            }
        }
    }

    class OSXRemoteWipe : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;

        public OSXRemoteWipe(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_REMOTE_WIPE;

        public override string Desc => Resources.MENUDESC_REMOTE_WIPE;

        public override void Invoke()
        {
            Invoke(m_selectedItems);
        }

        public static void Invoke(IEnumerable<Computer> computers)
        {
            var runner = new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_REMOTE_WIPE,
                SuccessMessage = Resources.INFO_REMOTE_WIPE_ONE,
                SuccessManyMessage = Resources.INFO_REMOTE_WIPE_ALL,
                FailMessage = Resources.ERROR_REMOTE_WIPE_ONE,
                FailManyMessage = Resources.ERROR_REMOTE_WIPE_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_REMOTE_WIPE_WITH_REASON,
                ErrorMessage = Resources.ERROR_REMOTE_WIPE_ONE,
                ErrorMessageMultiple = Resources.ERROR_REMOTE_WIPE
            };

            // Same flow as the lock action: a passcode dialog gates the run, and each device gets
            // WipeOSXDevice with that one passcode.
            using (var dialog = new OSXRemotePasscodeDialog(Resources.TITLE_REMOTE_WIPE))
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    runner.Run<IiOSInternalProxy>(
                        computers, (channel, computer) => channel.WipeOSXDevice(computer.DeviceUDID, dialog.Passcode)
                        );
                }
            }
        }

    }

    class QuavilorKnoxResetContainerPassword : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;
        public QuavilorKnoxResetContainerPassword(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_KNOX_RESETCONTAINERPASSWORD;

        public override string Desc => Resources.MENUDESC_KNOX_RESETCONTAINERPASSWORD;

        public override void Invoke()
        {
            Invoke(m_selectedItems);
        }

        public static void Invoke(IEnumerable<Computer> computers)
        {
            // No dialog is shown; both confirm messages use the same resource, so one device and
            // many get the same prompt text.
            var runner = new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_KNOX_RESETCONTAINERPASSWORD,
                ConfirmMessage = Resources.ASK_KNOX_RESETCONTAINERPASSWORD,
                ConfirmManyMessage = Resources.ASK_KNOX_RESETCONTAINERPASSWORD,
                SuccessMessage = Resources.INFO_KNOX_RESETCONTAINERPASSWORD_ONE,
                SuccessManyMessage = Resources.INFO_KNOX_RESETCONTAINERPASSWORD_ALL,
                FailMessage = Resources.ERROR_KNOX_RESETCONTAINERPASSWORD_ONE,
                FailManyMessage = Resources.ERROR_KNOX_RESETCONTAINERPASSWORD_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_KNOX_RESETCONTAINERPASSWORD_WITH_REASON,
                ErrorMessage = Resources.ERROR_KNOX_RESETCONTAINERPASSWORD_ONE,
                ErrorMessageMultiple = Resources.ERROR_KNOX_RESETCONTAINERPASSWORD
            };

            // Only the device UDID is sent; no password value is passed from this side.
            runner.Run<IiOSInternalProxy>(
                computers, (channel, computer) => channel.KnoxResetContainerPassword(computer.DeviceUDID)
                );
        }
    }

    /// <summary>
    /// Unlike the other actions here, there is no static Invoke, so it only runs on the selection
    /// it was constructed with.
    /// </summary>
    class QuavilorSafeLockout : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;

        public QuavilorSafeLockout(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_SAFE_LOCKOUT;

        public override string Desc => Resources.MENUDESC_SAFE_LOCKOUT;

        public override void Invoke()
        {
            var runner = new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_SAFE_LOCKOUT,
                SuccessMessage = Resources.INFO_SAFE_LOCKOUT_ONE,
                SuccessManyMessage = Resources.INFO_SAFE_LOCKOUT_ALL,
                FailMessage = Resources.ERROR_SAFE_LOCKOUT_ONE,
                FailManyMessage = Resources.ERROR_SAFE_LOCKOUT_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_SAFE_LOCKOUT_WITH_REASON,
                ErrorMessage = Resources.ERROR_SAFE_LOCKOUT_ONE,
                ErrorMessageMultiple = Resources.ERROR_SAFE_LOCKOUT
            };

            // The dialog collects a password, a message and phone numbers, and each device
            // receives all three unchanged.
            using (var dialog = new QuavilorSafeLockoutDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    runner.Run<IiOSInternalProxy>(
                        m_selectedItems,
                        (channel, computer) => channel.Lockout(computer.DeviceUDID, dialog.Password, dialog.Message, dialog.Phones)
                        );
                }
            }
        }
    }

    class QuavilorSafePowerOff : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;

        public QuavilorSafePowerOff(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_SAFE_POWER_OFF;

        public override string Desc => Resources.MENUDESC_SAFE_POWER_OFF;

        public override void Invoke()
        {
            // Separate single and multiple confirm messages are set here, and no dialog precedes
            // the run.
            var runner = new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_SAFE_POWER_OFF,
                ConfirmMessage = Resources.ASK_POWSER_OFF_ONE,
                ConfirmManyMessage = Resources.ASK_POWER_OFF_MULTIPLE,
                SuccessMessage = Resources.INFO_SAFE_POWER_OFF_ONE,
                SuccessManyMessage = Resources.INFO_SAFE_POWER_OFF_ALL,
                FailMessage = Resources.ERROR_SAFE_POWER_OFF_ONE,
                FailManyMessage = Resources.ERROR_SAFE_POWER_OFF_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_SAFE_POWER_OFF_WITH_REASON,
                ErrorMessage = Resources.ERROR_SAFE_POWER_OFF_ONE,
                ErrorMessageMultiple = Resources.ERROR_SAFE_POWER_OFF
            };

            // Sends PowerOff with only the UDID for each selected device.
            runner.Run<IiOSInternalProxy>(
                m_selectedItems,
                (channel, computer) => channel.PowerOff(computer.DeviceUDID)
            );
        }
    }
}
