using System;
using System.Linq;
using System.Management.Automation;

using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
    /// <summary>
    /// Warning message returned from a commit operation.
    /// Some commands (e.g. Add-WindowsFeature) can return multiple lines, so we concatenate 
    /// them into one single string.
    /// </summary>
    public class CommitWarning
    {
        public CommitWarning(String messages)
        {
            Messages = messages;
        }
        public String Messages { get; private set; }
    };

    /// <summary>
    /// Error message returned from a commit operation.
    /// Some commands (e.g. Add-WindowsFeature) can return multiple lines, so we concatenate 
    /// them into one single string.
    /// </summary>
    public class CommitError
    {
        public CommitError(String messages)
        {
            Messages = messages;
        }
        public String Messages { get; private set; }
    };

    /// <summary>
    /// EventArgs to call for CommitProgressChanged
    /// </summary>
    public class CommitProgressChangedEventArgs : EventArgs
    {
        public CommitProgressChangedEventArgs(int percent, string desc)
        {
            Percent = percent;
            Description = desc;
        }

        /// <summary>
        /// Only the activity is kept from the progress record; PercentComplete is passed through as
        /// is, and PowerShell uses -1 when progress is unknown.
        /// </summary>
        public CommitProgressChangedEventArgs(ProgressRecord pr)
        {
            Percent = pr.PercentComplete;
            Description = string.Format("{0}", pr.Activity);
        }

        public int Percent { get; private set; }

        public String Description { get; private set; }
    }

    /// <summary>
    /// The numeric order matters because raw ints from PowerShell are cast straight to this enum.
    /// </summary>
    public enum CommitFeatureMessageType
    {
        Info,
        Warning,
        Error
    };
}
