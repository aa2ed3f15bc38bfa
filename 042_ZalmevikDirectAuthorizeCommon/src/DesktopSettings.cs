using System;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Settings of role desktops
    /// </summary>
    public static class DesktopSettings
    {
        /// <summary>
        /// Where a desktop setting is read from, in the order a caller chooses
        /// </summary>
        public enum RegistryClassType
        {
            LocalMachinePolicy,
            LocalMachine,
            CurrentUserPolicy,
            CurrentUser
        }

        /// <summary>
        /// How long the tray waits before it creates the automatic privileged desktop
        /// </summary>
        public static TimeSpan AutoDesktopDelay
        {
            get
            {
                int seconds = RegistryReader.GetUserInt(RegistrySchema.Desktop.DESKTOP_KEY,
                    RegistrySchema.Desktop.AUTO_DESKTOP_DELAY, RegistrySchema.Desktop.AUTO_DESKTOP_DELAY_GP,
                    RegistrySchema.Desktop.AUTO_DESKTOP_DELAY_DEFAULT);
                return TimeSpan.FromSeconds(Math.Max(seconds, 0));
            }
        }
    }
}
