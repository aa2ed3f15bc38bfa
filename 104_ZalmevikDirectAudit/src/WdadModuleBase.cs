using System;
using Zalmevik.DirectAudit.Common.Logic;
using System.ServiceProcess;


namespace Zalmevik.DirectAudit
{
    /// <summary> 
    /// Base class that provides the default implementation for IWdadModule.
    /// </summary>
    public abstract class WdadModuleBase : IWdadModule
    {
        /// <summary>
        /// called when the Wdad module starts
        /// </summary>
        public abstract void OnStart();

        /// <summary>
        /// called when the Wdad module stops
        /// </summary>
        public abstract void OnStop();

        /// <summary>
        /// called when a session change occurs
        /// </summary>
        /// <param name="changeDescription">information about the session change</param>
        public virtual void OnSessionChange(SessionChangeDescription changeDescription) { }
        /// <summary>
        /// Null means no override for the session; the base class never returns true or false.
        /// </summary>
        public virtual Nullable<bool> GetSessionAuditOverride(int sessionId)
        {
            return null;
        }

        /// <summary>
        /// A message that will show on the tray icon when the agent has paused video recording due to a disk space issue
        /// </summary>
        public virtual string PausedForDiskSpaceMessage
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// called when the desktop information changes
        /// </summary>
        /// <returns>the reply data</returns>
        public virtual WashSessionMessageData OnDesktopInfoChange(WashSessionMessageData desktopListUpdateRequest)
        {
            // The request is ignored and a fresh reply with default values is returned.
            return new DesktopListUpdateReplyData();
        }

        /// <summary>
        /// called when the NoAudit list has been updated.
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">the event arguments</param>
        public virtual void UpdateAuditedUsers(Object sender, AuditNoAuditListUpdatedEventArgs e) { }

        /// <summary> called when the disk space needs to be checked. the module may have additional work
        /// to do if disk space is low. Ex: pause session video recording</summary>
        public virtual void DiskSpaceCheckUpdate(Object sender, DiskSpaceCheckUpdateEventArgs e) { }

        /// <summary>
        /// called when the videoAudit state has changed
        /// </summary>
        /// <param name="videoAudit">the new videoAudit state</param>
        public virtual void VideoAuditChange(Boolean videoAudit) { }
    }

    /// <summary>
    /// event data for the DiskSpaceCheckUpdateEvent
    /// </summary>
    public class DiskSpaceCheckUpdateEventArgs : EventArgs
    {
        /// <summary> true if the action occurring due to the event should be paused</summary>
        public bool Pause { get; set; }
        /// <summary> message to show to explain why the action should be paused if pause = true</summary>
        public string Message { get; set; }
        /// <summary>
        /// the constructor
        /// </summary>
        /// <param name="pause"> indicates if the intention is to pause the action causing the event (ex: video recording)</param>
        /// <param name="message"> a message to remind the user of why the action is paused, if it is paused </param>
        public DiskSpaceCheckUpdateEventArgs(bool pause, string message)
        {
            // Values are stored as given; a null or empty message is accepted even when pause is
            // true.
            Pause = pause;
            Message = message;
        }
    }

    /// <summary>
    /// event data for the AuditNoAuditListUpdatedEvent
    /// </summary>
    public class AuditNoAuditListUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="helper">AuditedUserHelper</param>
        public AuditNoAuditListUpdatedEventArgs(AuditedUserHelper helper)
        {
            // The helper is stored as given and may be null; the setter lets a handler replace it.
            AuditedUserHelper = helper;
        }

        /// <summary>
        /// The AuditedUserHelper.
        /// </summary>
        public AuditedUserHelper AuditedUserHelper
        {
            get;
            set;
        }
    }

}
