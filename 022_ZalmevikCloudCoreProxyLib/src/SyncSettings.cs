/*
 * Keeps the registry of cloud-synced settings. One map links each trimmed CloudKey to the
 * SyncSettingAttribute instances bound under it, and a second records which keys were registered
 * with each sync direction. FindSyncSettings fills both maps by reflection through AddSetting.
 * SettingsHelper asks GetFromCloudSettings and GetToCloudSettings which keys to pull or push,
 * reads outgoing values through GetSettingsData and writes incoming ones through SetValue. All map
 * access happens under one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.Diagnostics.Contracts;

using log4net;

using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;


namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// A class represents a set of SyncSettingAttributes.
    /// </summary>
    public class SyncSettings
    {
        /// <summary>
        /// Thrown by AddSetting when a second sending attribute (Both or ToCloud) is registered for
        /// a key that already has one.
        /// </summary>
        public class DuplicateKeyException : Exception
        {
            public DuplicateKeyException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// get a SettingsData from  CloudKey.
        /// </summary>
        /// <param name="cloudKey"></param>
        /// <returns></returns>
        public SettingsData GetSettingsData(string cloudKey)
        {
            // Only the first Both or ToCloud attribute under the key supplies the value, and
            // AddSetting allows at most one such entry. Returns null for an unknown key or one
            // with only FromCloud entries. SettingsHelper drops those keys, and any whose Value is
            // null, before sending.
            lock (m_settingsLock)
            {
                List<SyncSettingAttribute> list = null;
                if (m_syncSettings.TryGetValue(cloudKey, out list))
                {
                    foreach (var s in list)
                    {
                        if (s.Direction == SyncSettingAttribute.SyncDirection.Both || s.Direction == SyncSettingAttribute.SyncDirection.ToCloud)
                        {
                            try
                            {
                                var value = s.GetValue();
                                // GetValue already returns the cloud string, so ToString passes it
                                // through; IsSecure is carried over as IsEncrypted.
                                return new SettingsData()
                                {
                                    Value = value != null ? value.ToString() : null,
                                    IsEncrypted = s.IsSecure
                                };
                            }
                            catch (Exception e)
                            {
                                // The key is logged before the exception is rethrown, so a failed
                                // upload names the setting.
                                m_logger.ErrorFormat("GetValue for {0} failed.  Message = {1}", cloudKey, e.Message);
                                throw e;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Shorthand for GetValue and SetValue with the same rules: reads skip FromCloud entries,
        /// writes reach every entry.
        /// </summary>
        public object this[string cloudKey]
        {
            get
            {
                return GetValue(cloudKey);
            }
            set
            {
                SetValue(cloudKey, value);
            }
        }

        /// <summary>
        /// get a value from a CloudKey
        /// </summary>
        /// <param name="cloudKey"></param>
        /// <returns></returns>
        public object GetValue(string cloudKey)
        {
            // Same selection as GetSettingsData, but returns the cloud-form string (or null)
            // without a SettingsData wrapper.
            lock (m_settingsLock)
            {
                List<SyncSettingAttribute> list = null;
                if (m_syncSettings.TryGetValue(cloudKey, out list))
                {
                    foreach (var s in list)
                    {
                        if (s.Direction == SyncSettingAttribute.SyncDirection.Both || s.Direction == SyncSettingAttribute.SyncDirection.ToCloud)
                        {
                            try
                            {
                                return s.GetValue();
                            }
                            catch (Exception e)
                            {
                                m_logger.ErrorFormat("GetValue for {0} failed.  Message = {1}", cloudKey, e.Message);
                                throw e;
                            }

                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Set a value for a CloudKey
        /// </summary>
        /// <param name="cloudKey"></param>
        /// <param name="value"></param>
        public void SetValue(string cloudKey, object value)
        {
            // Writes the value to every attribute under the key, whatever its direction, so one
            // cloud key can feed several members. An unknown key is ignored. If one member throws,
            // the loop stops and earlier members stay updated.
            lock (m_settingsLock)
            {
                List<SyncSettingAttribute> list = null;
                if (m_syncSettings.TryGetValue(cloudKey, out list))
                {
                    foreach (var s in list)
                    {
                        try
                        {
                            s.SetValue(value);
                        }
                        catch (Exception e)
                        {
                            m_logger.ErrorFormat("SetValue for {0} = {1} failed.  Message = {2}", cloudKey, value, e.Message);
                            throw e;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// clear all settings.
        /// </summary>
        public void Clear()
        {
            // Both maps are emptied together so the key lists and direction sets stay consistent;
            // registered members keep their current values.
            lock (m_settingsLock)
            {
                m_syncSettings.Clear();
                m_directionLists.Clear();
            }
        }

        public IEnumerable<string> GetSyncSettings()
        {
            lock (m_settingsLock)
            {
                return m_syncSettings.Keys.ToList();
            }
        }

        /// <summary>
        /// Get a FromCloudSettings
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetFromCloudSettings()
        {
            // Example: keys A (Both), B (FromCloud) and C (ToCloud) give A and B here, and A and C
            // from GetToCloudSettings.
            var setD = GetSyncSettings(SyncSettingAttribute.SyncDirection.Both);
            var setF = GetSyncSettings(SyncSettingAttribute.SyncDirection.FromCloud);
            // Union yields distinct keys; the underlying sets are snapshots.
            return setD.Union(setF);
        }

        /// <summary>
        /// Get ToCloudSettings
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetToCloudSettings()
        {
            var setD = GetSyncSettings(SyncSettingAttribute.SyncDirection.Both);
            var setT = GetSyncSettings(SyncSettingAttribute.SyncDirection.ToCloud);
            return setD.Union(setT);
        }

        /// <summary>
        /// Get settings with a specific syncdirection
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetSyncSettings(SyncSettingAttribute.SyncDirection direction)
        {
            ISet<string> fromSet = null;
            lock (m_settingsLock)
            {
                if (!m_directionLists.TryGetValue(direction, out fromSet))
                {
                    fromSet = new HashSet<string>();
                    // Creates an empty set on first request so later additions go into this
                    // instance.
                    m_directionLists.Add(direction, fromSet);
                }
                // A copy is taken under the lock, so callers can enumerate it while AddSetting or
                // Remove change the set.
                return fromSet.ToList();
            }
        }

        /// <summary>
        /// Call Add for all the static values we've marked with the Sync attribute.
        /// </summary>
        /// <param name="obj"></param>
        public void FindSyncSettings(object obj)
        {
            // Accepts either a Type, which is how a static class can be registered, or an instance
            // whose runtime type is scanned. Null is ignored, and a non-class type such as a
            // struct throws.
            if (obj != null)
            {
                Type type = obj as Type;
                if (type == null)
                {
                    type = obj.GetType();
                }
                if (type.IsClass)
                {
                    // Only public members are returned, both instance and static. An attributed
                    // member that SetSettingMember rejects throws and ends the scan, while members
                    // added before it stay registered.
                    var properties = type.GetProperties();
                    foreach (var property in properties)
                    {
                        var attrs = property.GetCustomAttributes(true);
                        if (attrs.Length > 0)
                        {
                            foreach (var attr in attrs)
                            {
                                var ssa = attr as SyncSettingAttribute;
                                if (ssa != null && !string.IsNullOrWhiteSpace(ssa.CloudKey))
                                {
                                    // Binding must come first, because AddSetting stores only
                                    // attributes that IsValid accepts.
                                    ssa.SetSettingMember(property);
                                    this.AddSetting(ssa);
                                }
                            }
                        }
                    }
                    var fields = type.GetFields();
                    foreach (var field in fields)
                    {
                        var fattrs = field.GetCustomAttributes(true);
                        if (fattrs.Length > 0)
                        {
                            foreach (var attr in fattrs)
                            {
                                var ssa = attr as SyncSettingAttribute;
                                // No CloudKey check is made here, unlike the property loop;
                                // AddSetting skips blank keys itself.
                                if (ssa != null)
                                {
                                    ssa.SetSettingMember(field);
                                    this.AddSetting(ssa);
                                }
                            }
                        }
                    }
                }
                else
                    throw new NotSupportedException("Can only register object classes.");
            }

        }

        /// <summary>
        /// Add a setting attribute under its CloudKey and record its sync direction.
        /// </summary>
        /// <param name="ssa"></param>
        protected void AddSetting(SyncSettingAttribute ssa)
        {
            lock (m_settingsLock)
            {
                if (ssa != null && !string.IsNullOrWhiteSpace(ssa.CloudKey))
                {
                    var cloudKey = ssa.CloudKey.Trim(); // remove white spaces
                    List<SyncSettingAttribute> list = null;
                    if (!m_syncSettings.TryGetValue(cloudKey, out list))
                    {
                        list = new List<SyncSettingAttribute>();
                        m_syncSettings.Add(cloudKey, list);
                    }
                    if (list.Count > 0)
                    {
                        // An attribute that Match finds equal to an existing one (same CloudKey
                        // and equal member) is skipped without error.
                        if (list.Exists(s => ssa.Match(s))) // yeah, no dup's
                            return;
                        // special case, if ssa is FromCloud, we can have same key of ToCloud
                        if (ssa.Direction != SyncSettingAttribute.SyncDirection.FromCloud)
                        {
                            // A key may hold at most one Both or ToCloud entry plus any number of
                            // FromCloud ones. Example: after ToCloud on A.P, a FromCloud on B.Q is
                            // added, but a Both on C.R throws.
                            if (list.Exists(s => s.Direction != SyncSettingAttribute.SyncDirection.FromCloud))
                                throw new DuplicateKeyException("Cannot have more than one of the same key syncing to the cloud. Key = " + cloudKey);
                        }
                    }
                    if (ssa.IsValid())
                    {
                        list.Add(ssa);
                        ISet<string> fromSet = null;
                        if (!m_directionLists.TryGetValue(ssa.Direction, out fromSet))
                        {
                            fromSet = new HashSet<string>();
                            m_directionLists.Add(ssa.Direction, fromSet);
                        }
                        fromSet.Add(ssa.CloudKey);
                    }
                }
            }
        }

        protected void Remove(SyncSettingAttribute ssa)
        {
            // Removes the entry that Match finds and drops the key from the set for this
            // attribute's direction; the key's list stays in the dictionary even when emptied.
            lock (m_settingsLock)
            {
                if (ssa != null && !string.IsNullOrWhiteSpace(ssa.CloudKey))
                {
                    var cloudKey = ssa.CloudKey.Trim(); // remove white spaces
                    List<SyncSettingAttribute> list = null;
                    if (m_syncSettings.TryGetValue(cloudKey, out list))
                    {
                        var cssa = list.Find(s => ssa.Match(s));
                        if (cssa != null)
                            list.Remove(cssa);
                        ISet<string> fromSet = null;
                        if (m_directionLists.TryGetValue(ssa.Direction, out fromSet))
                        {
                            fromSet.Remove(ssa.CloudKey);
                        }
                    }
                }
            }
        }

        // helper function to dump all settings to the console
        public void PrintAllSettings()
        {
            // Dumps each key with every bound member's declaring type, member, direction and
            // current cloud value. AddSetting stores only valid attributes, so Setting is non-null
            // here; a GetValue throw ends the dump.
            Console.WriteLine("PrintAllSettings <start>");
            lock (m_settingsLock)
            {
                foreach (var kvp in m_syncSettings)
                {
                    Console.WriteLine(string.Format("* Cloud Key : {0}\n", kvp.Key));
                    kvp.Value.ForEach(ssa =>
                    {
                        Console.WriteLine(string.Format("\tClass : {0}\n\tSetting : {1}\n\tDirection : {2}\n\tValue : {3}", ssa.Setting.DeclaringType,
                                                                                                             ssa.Setting.ToString(),
                                                                                                             ssa.Direction,
                                                                                                             ssa.GetValue()));
                    });
                    Console.WriteLine("\n");
                }
            }
            Console.WriteLine("PrintAllSettings <end>");
        }

        private Dictionary<string, List<SyncSettingAttribute>> m_syncSettings = new Dictionary<string, List<SyncSettingAttribute>>();
        /// <summary>
        /// Filled by AddSetting, created empty on demand by GetSyncSettings, and read through
        /// GetFromCloudSettings and GetToCloudSettings.
        /// </summary>
        private Dictionary<SyncSettingAttribute.SyncDirection, ISet<string>> m_directionLists = new Dictionary<SyncSettingAttribute.SyncDirection, ISet<string>>();
        private static ILog m_logger = LogManager.GetLogger("SyncSettings");
        /// <summary>
        /// Static, so every SyncSettings instance shares this one lock even though the maps belong
        /// to each instance.
        /// </summary>
        private static object m_settingsLock = new object();
    }
}
