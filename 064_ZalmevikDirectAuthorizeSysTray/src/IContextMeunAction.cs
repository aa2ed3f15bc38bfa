namespace Zalmevik.DirectAuthorize.SysTray
{
    /// <summary>
    /// What the tray's context menu asks of the tray (TrayContext).
    /// </summary>
    public interface IContextMeunAction
    {
        void PerformOfflineProfileSetup();

        void PerformClearGracePeriod(bool mfa, bool windowsAuth);

        void PerformTroubleshooting(string toolName);
    }
}
