/*
 * Describes a connection endpoint: tenant URI and id, IWA host name, ports, HTTPS and proxy
 * settings, and site. It also keeps a cached DNS resolution of IwaHostName. BeginResolve starts at
 * most one asynchronous lookup at a time and marks it with a ManualResetEvent; EndResolve stores
 * the address list, then signals and drops that event, all under m_resolveLock. Callers start
 * lookups through BeginResolve or by reading ResolvedIPAddress, can wait with DnsResolveWaitAll,
 * and then read the cached results. Serialization writes a leading version number that is checked
 * on read.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
   public class Connector : Serializable, ICloneable
   {
      public System.Uri Tenant;
      public string TenantId;
      public bool IsIwaEnabled;
      public string IwaHostName;
      public uint Port;
      public uint SecurePort;
      public bool IsHttpsEnabled;
      public string WebProxy;
      public bool IsProxyEnable;
      public string Site;

      /// <summary>
      /// Layout number that Serialize writes first; Deserialize rejects only streams that carry a
      /// larger number.
      /// </summary>
      protected const short Version = 3;
      /// <summary>
      /// Guards the three resolve fields below; every access to them, including in Clone, takes
      /// this lock.
      /// </summary>
      private object m_resolveLock = new object();
      private IPAddress[] m_resolvedIPAddress;
      /// <summary>
      /// Non-null only while a lookup is in flight; its presence is what stops BeginResolve from
      /// starting a second one.
      /// </summary>
      private ManualResetEvent m_resolveWaitHandle = null;
      private string m_lastResolvedAddressListString = string.Empty;

      public Guid Guid { get; protected set; }

      /// <summary>
      /// Each read starts a new lookup unless one is pending, but returns the addresses from the
      /// last completed lookup, which are null until a first lookup succeeds.
      /// </summary>
      public IPAddress[] ResolvedIPAddress
      {
         get
         {
            lock (m_resolveLock)
            {
               BeginResolve();
               return m_resolvedIPAddress;
            }
         }
      }

      /// <summary>
      /// If the DNS call throws before going asynchronous, the catch signals and clears the event,
      /// so waiters are released and a later call can try again.
      /// </summary>
      public void BeginResolve()
      {
         try
         {
            lock (m_resolveLock)
            {
               if (m_resolveWaitHandle != null)
               {
                  // another resolve request is still pending
                  return;
               }
               m_resolveWaitHandle = new ManualResetEvent(false);
               Dns.BeginGetHostEntry(IwaHostName, EndResolve, this);
            }
         }
         catch (Exception ex)
         {
            Log.Verbose("Get IP address for {0} returned error: {1}", IwaHostName, ex);
            lock (m_resolveLock)
            {
               if (m_resolveWaitHandle != null)
               {
                  m_resolveWaitHandle.Set();
                  m_resolveWaitHandle = null;
               }
            }
         }
      }

      public string LastResolvedAddressListString
      {
         get
         {
            lock (m_resolveLock)
            {
               return m_lastResolvedAddressListString;
            }
         }
      }

      private void EndResolve(IAsyncResult result)
      {
         try
         {
            IPAddress[] newresolvedIPAddress = System.Net.Dns.EndGetHostEntry(result).AddressList;
            string newAddressListString = string.Join(", ", newresolvedIPAddress.Select(x => x.ToString()).ToArray());

            lock (m_resolveLock)
            {
               if (newAddressListString != m_lastResolvedAddressListString)
               {
                  Log.Verbose("Resolved {0} to {1}.", IwaHostName, newAddressListString);
                  m_resolvedIPAddress = newresolvedIPAddress;
                  m_lastResolvedAddressListString = newAddressListString;
               }
            }
         }
         catch (Exception ex)
         {
            Log.Verbose("Get IP address for {0} returned error: {1}", IwaHostName, ex);
         }
         finally
         {
            lock (m_resolveLock)
            {
               m_resolveWaitHandle.Set();
               m_resolveWaitHandle = null;
            }
         }
      }

      /// <summary>
      /// Snapshot of the pending event, or null when no lookup is running; the event is set and
      /// never reset, so waiting on an old handle returns at once.
      /// </summary>
      public WaitHandle ResolveWaitHandle
      {
         get
         {
            lock (m_resolveLock)
            {
               return m_resolveWaitHandle;
            }
         }
      }

      public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
      {
         simpleBinaryWriter.Write(Version);
         simpleBinaryWriter.Write(Guid);
         simpleBinaryWriter.Write(Tenant);
         simpleBinaryWriter.Write(TenantId);
         simpleBinaryWriter.Write(IsIwaEnabled);
         simpleBinaryWriter.Write(IwaHostName);
         simpleBinaryWriter.Write(Port);
         simpleBinaryWriter.Write(SecurePort);
         simpleBinaryWriter.Write(IsHttpsEnabled);
         simpleBinaryWriter.Write(WebProxy);
         simpleBinaryWriter.Write(IsProxyEnable);
         simpleBinaryWriter.Write(Site);
      }

      /// <summary>
      /// Streams whose version is 3 or lower are read with this layout. Streams that lack the
      /// leading version number are read by the ConnectorLegacyV1 and ConnectorLegacyV2 overrides.
      /// </summary>
      public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
      {
         short version = simpleBinaryReader.ReadInt16();
         if (version > Version)
         {
            throw new IncompatibleVersionException(this, Version, version);
         }
         Guid = simpleBinaryReader.ReadGuid();
         Tenant = simpleBinaryReader.ReadUri();
         TenantId = simpleBinaryReader.ReadString();
         IsIwaEnabled = simpleBinaryReader.ReadBool();
         IwaHostName = simpleBinaryReader.ReadString();
         Port = simpleBinaryReader.ReadUInt32();
         SecurePort = simpleBinaryReader.ReadUInt32();
         IsHttpsEnabled = simpleBinaryReader.ReadBool();
         WebProxy = simpleBinaryReader.ReadString();
         IsProxyEnable = simpleBinaryReader.ReadBool();
         Site = simpleBinaryReader.ReadString();
      }

      public Connector()
      {
      }

      /// <summary>
      /// Guid.Empty is replaced with a fresh Guid; the parameterless constructor leaves Guid empty
      /// until Deserialize or Clone sets it.
      /// </summary>
      public Connector(Guid guid)
      {
         Guid = (guid == Guid.Empty) ? Guid.NewGuid() : guid;
      }

      /// <summary>
      /// Placeholder numbers do not follow text order: Guid is {9} but printed first, and the
      /// resolved addresses are {10}, so new arguments must be appended as {12} onward. Reading
      /// LastResolvedAddressListString here takes the resolve lock.
      /// </summary>
      protected string BaseToString()
      {
         return
            SafeFormat.Format(
               "Guid='{9}', Uri='{0}', IsIwaEnabled='{1}', IwaHostName={2}, Port={3}, SecurePort={4}, IsHttpsEnabled={5}, WebProxy={6}, IsProxyEnable={7}, Site={8}, Resolved IP Address={10}, TenantId={11}",
               Tenant == null ? "<none>" : Tenant.ToString(),
               IsIwaEnabled,
               IwaHostName,
               Port,
               SecurePort,
               IsHttpsEnabled,
               WebProxy,
               IsProxyEnable,
               Site,
               Guid,
               LastResolvedAddressListString,
               TenantId);
      }

      public override string ToString()
      {
         return SafeFormat.Format("({0})", BaseToString());
      }

      /// <summary>
      /// Copies the settings and shares the cached address array by reference, while the clone gets
      /// its own lock and event. If this instance has a lookup pending, the clone starts its own
      /// lookup so that its ResolveWaitHandle can be waited on.
      /// </summary>
      public object Clone()
      {
         lock (m_resolveLock)
         {
            // !!! do not clone m_resolveWaitHandle !!!

            var c = new Connector()
            {
               Guid = this.Guid,
               Tenant = this.Tenant,
               TenantId = this.TenantId,
               IsIwaEnabled = this.IsIwaEnabled,
               IwaHostName = this.IwaHostName,
               Port = this.Port,
               SecurePort = this.SecurePort,
               IsHttpsEnabled = this.IsHttpsEnabled,
               WebProxy = this.WebProxy,
               IsProxyEnable = this.IsProxyEnable,
               Site = this.Site,
               m_resolvedIPAddress = this.m_resolvedIPAddress,
               m_lastResolvedAddressListString = this.m_lastResolvedAddressListString
            };
            if (this.m_resolveWaitHandle != null)
            {
               c.BeginResolve();
            }
            return c;
         }
      }
   }

   public static class ConnectorHelper
   {
      /// <summary>
      /// Waits up to timeout for the lookups pending at call time; connectors with no lookup
      /// running are skipped. If waiting throws, it sleeps for the full timeout instead. No results
      /// are returned; read ResolvedIPAddress or LastResolvedAddressListString afterwards.
      /// </summary>
      public static void DnsResolveWaitAll(this IEnumerable<Connector> connectors, TimeSpan timeout)
      {
         try
         {
            var handles = connectors.Select(x => x.ResolveWaitHandle).Where(x => x != null).ToArray();
            if (handles.Length > 0)
            {
               WaitHandle.WaitAll(handles, (int)timeout.TotalMilliseconds);
            }
         }
         catch
         {
            Thread.Sleep(timeout);
         }
      }
   }
}
