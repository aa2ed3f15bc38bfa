/*
 * A process-wide static event hub: directory-monitoring code calls the On* methods, and each
 * builds an event-args object and raises the matching static event to whatever handlers are
 * attached. When no handler is attached, nothing happens. There are two groups of events: add,
 * change and remove notifications for users, and object change notifications framed by start and
 * completed events. Each args class carries the affected entries and a Success flag that starts
 * true.
 */
using System;
using System.Collections.Generic;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public static class MessageHub
    {
        #region AD User monitor messages
        /// <summary>
        /// Static events: handlers stay attached for the life of the process until they
        /// unsubscribe, and every subscriber sees every raise.
        /// </summary>
        public static event EventHandler<AdUserChangedEventArgs> ADUserChanged;
        public static event EventHandler<AdUserMonitorEventArgs> ADUserAdded;
        public static event EventHandler<AdUserMonitorEventArgs> ADUserRemoved;

        public static void OnAdUserAdded(object sender, SerializedDirectoryEntry entry)
        {
            ADUserAdded?.Invoke(sender, new AdUserMonitorEventArgs(entry));
        }

        /// <summary>
        /// The args keep a reference to the caller's changedAttributes list, not a copy, so later
        /// edits to that list are seen by any handler that keeps the args.
        /// </summary>
        public static void OnAdUserChanged(object sender, SerializedDirectoryEntry entry, List<string> changedAttributes)
        {
            ADUserChanged?.Invoke(sender, new AdUserChangedEventArgs(entry, changedAttributes));
        }

        public static void OnAdUserRemoved(object sender, SerializedDirectoryEntry entry)
        {
            ADUserRemoved?.Invoke(sender, new AdUserMonitorEventArgs(entry));
        }
        #endregion AD User monitor messages

        #region AD change notification messages
        /// <summary>
        /// Start and completed carry EventArgs.Empty; the three object events between them share
        /// one args type that records which kind of change happened.
        /// </summary>
        public static event EventHandler ADMonitorStart;
        public static event EventHandler<ADObjectChangedEventArgs> ADObjectAdded;
        public static event EventHandler<ADObjectChangedEventArgs> ADObjectChanged;
        public static event EventHandler<ADObjectChangedEventArgs> ADObjectRemoved;
        public static event EventHandler ADMonitorCompleted;

        public static void OnADMonitorStart(object sender)
        {
            ADMonitorStart?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// The args are built only when a handler is attached; OldEntry is null for additions and,
        /// below, for removals.
        /// </summary>
        public static void OnADObjectAdded(object sender, SerializedDirectoryEntry entry)
        {
            if (ADObjectAdded != null)
            {
                var adObjectChangedArgs = new ADObjectChangedEventArgs(ADObjectChangeType.Added, entry, null);
                ADObjectAdded?.Invoke(sender, adObjectChangedArgs);
            }
        }

        /// <summary>
        /// newEntry is the entry after the change and oldEntry the one before; handlers receive
        /// them as NewEntry and OldEntry.
        /// </summary>
        public static void OnADObjectChanged(object sender, SerializedDirectoryEntry newEntry, SerializedDirectoryEntry oldEntry)
        {
            if (ADObjectChanged != null)
            {
                var adObjectChangedArgs = new ADObjectChangedEventArgs(ADObjectChangeType.Changed, newEntry, oldEntry);
                ADObjectChanged?.Invoke(sender, adObjectChangedArgs);
            }
        }
        public static void OnADObjectRemoved(object sender, SerializedDirectoryEntry entry)
        {
            if (ADObjectRemoved != null)
            {
                var adObjectChangedArgs = new ADObjectChangedEventArgs(ADObjectChangeType.Removed, entry, null);
                ADObjectRemoved?.Invoke(sender, adObjectChangedArgs);
            }
        }

        public static void OnADMonitorCompleted(object sender)
        {
            ADMonitorCompleted?.Invoke(sender, EventArgs.Empty);
        }
        #endregion AD change notification messages
    }

    /// <summary>
    /// Canceled starts false, the bool default.
    /// </summary>
    public class CheckStartArgs : EventArgs
    {
        public bool Canceled { get; set; }
    }

    /// <summary>
    /// for AD user monitor
    /// </summary>
    public class AdUserChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Success defaults to true; handlers may set it, but the On* methods above do not read it
        /// back.
        /// </summary>
        public AdUserChangedEventArgs()
        {
            Success = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so Success is true here too; changedAttributes
        /// may be left null.
        /// </summary>
        public AdUserChangedEventArgs(SerializedDirectoryEntry entry, ICollection<string> changedAttributes = null):this()
        {
            Entry = entry;
            ChangedAttributes = changedAttributes;
        }

        public SerializedDirectoryEntry Entry { get; private set; }
        public ICollection<string> ChangedAttributes { get; private set; }
        public bool Success { get; set; }
    }

    /// <summary>
    /// for AD User monitor
    /// </summary>
    public class AdUserMonitorEventArgs : EventArgs
    {
        public AdUserMonitorEventArgs()
        {
            Success = true;
        }

        public AdUserMonitorEventArgs(SerializedDirectoryEntry entry) : this()
        {
            Entry = entry;
        }

        public SerializedDirectoryEntry Entry { get; private set; }

        public bool Success { get; set; }
    }

    /// <summary>
    /// AD Change Notification event args
    /// </summary>
    public class ADObjectChangedEventArgs : EventArgs
    {
        public ADObjectChangedEventArgs()
        {
            Success = true;
        }

        /// <summary>
        /// Takes the change kind along with the entries; the hub passes a null oldEntry except for
        /// Changed.
        /// </summary>
        public ADObjectChangedEventArgs(ADObjectChangeType adObjectChangeType, SerializedDirectoryEntry newEntry, SerializedDirectoryEntry oldEntry) : this()
        {
            ADObjectChangeType = adObjectChangeType;
            NewEntry = newEntry;
            OldEntry = oldEntry;
        }

        public bool Success { get; set; }
        public ADObjectChangeType ADObjectChangeType { get; private set; }
        public SerializedDirectoryEntry NewEntry { get; private set; }
        public SerializedDirectoryEntry OldEntry { get; private set; }

        /// <summary>
        /// Pairs an attribute name with its earlier values; both are fixed at construction.
        /// </summary>
        public class AttributeInfo
        {
            public AttributeInfo(string name, ICollection<string> oldValues)
            {
                Name = name;
                OldValues = oldValues;
            }

            public string Name { get; private set; }
            public ICollection<string> OldValues { get; private set; }
        }
    }

    /// <summary>
    /// Carries only a Success flag, which stays true unless a handler clears it.
    /// </summary>
    public class ADObjectChangeNotificationCompletedEventArgs : EventArgs
    {
        public ADObjectChangeNotificationCompletedEventArgs()
        {
            Success = true;
        }

        public bool Success { get; set; }
    }
}
