/*
 * Reads Win32_NetworkAdapter instances through WMI and yields an IWmiAdapter for each one that has
 * a connection name, a parseable GUID and an interface index. GetAdapters is an iterator, so the
 * WMI query runs only when enumeration starts, and each accepted instance is logged verbosely
 * before it is yielded. GetValue turns loosely typed WMI property values into nullables, so
 * missing or differently typed fields become null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Cfw = Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.Common
{
    internal class WmiAdapters : IEnumWmiAdapters
    {
        public IEnumerable<IWmiAdapter> GetAdapters()
        {
            Cfw.Log.Verbose("Getting adapter list from WMI Win32_NetworkAdapter...");
            var cls = new ManagementClass("Win32_NetworkAdapter");
            var moc = cls.GetInstances();
            foreach (var obj in moc)
            {
                // Reading with "as string" makes a missing or non-string value null instead of
                // throwing.
                var name = obj["NetConnectionID"] as string;
                var desc = obj["Description"] as string;
                var guidstr = obj["GUID"] as string;
                var ifIndex = GetValue<uint>(obj["InterfaceIndex"]);
                var netEnabled = GetValue<bool>(obj["NetEnabled"]);
                var status = GetValue<ushort>(obj["NetConnectionStatus"]);
                // Instances that lack a name, a GUID string or an index are skipped without any
                // log entry.
                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(guidstr) && ifIndex != null)
                {
                    Guid guid;
                    // A GUID that fails to parse is logged as a warning, and only that instance is
                    // skipped.
                    if (!Guid.TryParse(guidstr, out guid))
                    {
                        Cfw.Log.Warning("Invalid GUID '{0}' for interface '{1}'", guidstr, name);
                        continue;
                    }
                    else
                    {
                        Cfw.Log.Verbose("- Name   : {0}", name);
                        Cfw.Log.Verbose("  Desc   : {0}", desc ?? "<null>");
                        Cfw.Log.Verbose("  GUID   : {0}", guid);
                        Cfw.Log.Verbose("  IfIndex: {0}", ifIndex.Value);
                        Cfw.Log.Verbose("  Enabled: {0}", netEnabled != null ? netEnabled.Value.ToString() : "<null>");
                        Cfw.Log.Verbose("  Status : {0}", status != null ? status.Value.ToString() : "<null>");

                        // A status of 7 marks the adapter disconnected and also forces IsEnabled
                        // true. For example, NetEnabled null with status 7 gives IsEnabled true
                        // and IsDisconnected true, while NetEnabled false with status 2 gives both
                        // false.
                        yield return new WmiAdapter
                        {
                            Name = name,
                            Description = desc,
                            Id = guid,
                            InterfaceIndex = ifIndex.Value,
                            IsEnabled = (netEnabled != null && netEnabled.Value) || (status != null && status.Value == 7),
                            IsDisconnected = status != null && status.Value == 7
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Unboxes val only when it holds exactly a T. For example, a boxed ushort 7 with T=ushort
        /// gives 7, while null or a boxed int with T=uint gives null.
        /// </summary>
        private static T? GetValue<T>(object val) where T : struct
        {
            T? ret = null;
            var typedValue = val as T?;
            if (typedValue != null)
            {
                ret = typedValue.Value;
            }

            return ret;
        }
    }
}
