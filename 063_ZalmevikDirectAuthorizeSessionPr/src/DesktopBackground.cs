using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Zalmevik.DirectAuthorize.Session.Process
{
    /// <summary>
    /// Paints the calling thread's desktop with the wallpaper the user's Control Panel settings
    /// name (HKCU\Control Panel\Desktop\Wallpaper); run on a DesktopThread of that desktop.
    /// </summary>
    static class DesktopBackground
    {
        private const uint SPI_SETDESKWALLPAPER = 0x0014;

        public static void RefreshBackground()
        {
            string wallpaper;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop"))
            {
                wallpaper = key == null ? null : key.GetValue("Wallpaper") as string;
            }
            if (!SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, wallpaper ?? string.Empty, 0))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, string pvParam, uint fWinIni);
    }
}
