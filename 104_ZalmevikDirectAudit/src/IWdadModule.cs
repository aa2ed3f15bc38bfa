using System;
using System.ServiceProcess;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit
{
    /// <summary>
    /// The modules wdad loads (see WdadModuleBase for what each member is for).
    /// </summary>
    public interface IWdadModule
    {
        void OnStart();

        void OnStop();

        void OnSessionChange(SessionChangeDescription changeDescription);

        bool? GetSessionAuditOverride(int sessionId);

        string PausedForDiskSpaceMessage { get; }

        WashSessionMessageData OnDesktopInfoChange(WashSessionMessageData desktopListUpdateRequest);

        void UpdateAuditedUsers(Object sender, AuditNoAuditListUpdatedEventArgs e);

        void DiskSpaceCheckUpdate(Object sender, DiskSpaceCheckUpdateEventArgs e);

        void VideoAuditChange(Boolean videoAudit);
    }

    /// <summary>
    /// The kinds of module, one of each is loaded.
    /// </summary>
    public enum ModuleTyes
    {
        EWash,
        EAuditTrail,
    }
}
