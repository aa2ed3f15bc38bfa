using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Agent.Common;

using Log = Zalmevik.Garratia.Log;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Static cache of directory bindings for the local forest and the forests it trusts. Readers
    /// work on reference-counted clones of the forest collection, so Reload and Refresh can swap
    /// forests in while other threads still use the old ones.
    /// </summary>
    public static class BindingCache
    {
        /// <summary>
        /// Read-only view of a cached forest that callers get inside ForeachForest and UsingForest.
        /// It is only valid during the callback, while the forest is scoped and locked.
        /// </summary>
        public interface IADForest
        {
            string Name { get; }
            ADForest AdForest { get; }
        }
        /// <summary>
        /// A cached forest with its domain bindings. Its lifetime follows a manual reference count,
        /// and the last Decrement releases the domains, the ADForest and the global catalog
        /// binding.
        /// </summary>
        private class Forest : IADForest
        {
            /// <summary>
            /// Reference count. It starts at 1 for whoever creates the forest. Each collection or
            /// scope that holds the forest adds one more.
            /// </summary>
            private int m_count;
            public string Name { get; set; }
            public bool IsConnected { get; set; }
            public bool CanAuthenticate { get; set; }  //forest are always connected, but we may not can authenticate.
            public ADForest AdForest { get; set; }
            public DirectoryEntry ForestBinding { get; set; }
            public Dictionary<string, Domain> Domains { get; private set; }
            public override string ToString()
            {
                return Name;
            }

            /// <summary>
            /// Takes ownership of the given domains and points each one's Owner back here, so
            /// lookups that start from a domain can reach the forest's AdForest and connection
            /// flags. A null map gives a forest with no domains.
            /// </summary>
            public Forest(Dictionary<string, Domain> domain)
            {
                // Start with an initial reference count of 1
                System.Threading.Interlocked.Exchange(ref m_count, 1);

                // Setup domains
                Domains = new Dictionary<string, Domain>();
                if (domain != null)
                {
                    foreach(KeyValuePair<string, Domain> pair in domain)
                    {
                        Domains[pair.Key] = pair.Value;
                        pair.Value.Owner = this;
                    }
                }
            }

            public void Increment()
            {
                System.Threading.Interlocked.Increment(ref m_count);
            }

            /// <summary>
            /// When the count reaches zero, the forest disposes itself. Calling this more times
            /// than Increment would take the count below zero, and the forest would never be
            /// disposed again.
            /// </summary>
            public void Decrement()
            {
                if (System.Threading.Interlocked.Decrement(ref m_count) == 0)
                {
                    Dispose();
                }
            }

            /// <summary>
            /// Runs once, when the count reaches zero. Each resource is released in its own try
            /// block, so one failing dispose does not stop the others.
            /// </summary>
            private void Dispose()
            {                
                Log.Verbose("Unable to dispose forest object {0}", AdForest);

                // Clean up domains
                if ( Domains != null )
                {
                    foreach( Domain domain in Domains.Values )
                    {
                        try
                        {
                            domain.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Log.Verbose("Unable to dispose domain {0} in Forest {1}: {2}", 
                                domain.Name, AdForest, ex );
                        }
                    }

                    Domains.Clear();
                }

                // Clean up the AD forest object
                if (AdForest != null)
                {
                    try
                    {
                        AdForest.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose("Unable to dispose Forest {0}: {1}", AdForest, ex );
                    }                    
                    AdForest = null;
                }

                // Clean up the forest binding
                if (ForestBinding != null)
                {
                    try
                    {
                        ForestBinding.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose("Unable to dispose forest binding {1}: {2}",
                            AdForest, ex);
                    }
                    ForestBinding = null;
                }
            }
        }

        /// <summary>
        /// Holds a reference to the forest and its monitor lock for the length of a using block.
        /// This keeps the forest alive, and stops other scoped users from running at the same time,
        /// even if the forest is replaced in the cache meanwhile.
        /// </summary>
        private class ForestScope : IDisposable
        {                       
            // Scoping class for the Forest
            public Forest Forest { get; private set; }
            private bool m_isDisposed = false;

            public ForestScope(Forest forest)
            {
                Forest = forest;

                // Keep the instance alive while its being used in this block
                Forest.Increment();

                // Lock the forest binding instance while its being used in this block
                System.Threading.Monitor.Enter(Forest);
            }

            public void Dispose()
            {
                Dispose(true);                
                GC.SuppressFinalize(this);
            }

            ~ForestScope()
            {
                Dispose(false);
            }

            /// <summary>
            /// The lock and the reference are released only on an explicit Dispose. A scope that is
            /// left to the finalizer keeps its reference, and its monitor is never exited.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!m_isDisposed)
                {
                    if (disposing)
                    {
                        // Unlock the forest binding instance
                        System.Threading.Monitor.Exit(Forest);

                        // Unlock the instance
                        Forest.Decrement();
                    }
                    m_isDisposed = true;
                }
            }
        }

        /// <summary>
        /// A name-keyed set of forests that owns one reference to each. Disposing it, or replacing
        /// its contents, gives those references back.
        /// </summary>
        private class ForestCollection : IEnumerable<Forest>, IDisposable
        {
            // Dispose of the object
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            ~ForestCollection()
            {
                Dispose(false);
            }
            protected virtual void Dispose(bool disposing)
            {
                if (!m_isDisposed)
                {
                    if (disposing)
                    {
                        DisposeForest();
                    }
                    m_isDisposed = true;
                }
            }

            public IEnumerator<Forest> GetEnumerator()
            {
                return m_forests.Values.GetEnumerator();
            }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Makes a snapshot that takes its own reference on every forest, under the given lock
            /// when one is passed. The snapshot can then be enumerated outside the lock, and the
            /// forests stay alive until it is disposed.
            /// </summary>
            public ForestCollection Clone(object locker)
            {
                ForestCollection collection = new ForestCollection();
                if (locker != null)
                {
                    System.Threading.Monitor.Enter(locker);
                }
                try
                {
                    foreach (KeyValuePair<string, Forest> pair in m_forests)
                    {
                        // Clone the binding
                        collection.m_forests.Add(pair.Key, pair.Value);
                        pair.Value.Increment();
                    }
                }
                finally
                {
                    if (locker != null)
                    {
                        System.Threading.Monitor.Exit(locker);
                    }
                }
                return collection;
            }
            public Forest Get(string name)
            {
                Forest forest = null;                   
                return m_forests.TryGetValue(name, out forest)? forest : null;
            }
            /// <summary>
            /// Gives up every reference held here before adding the new ones. Forests that are
            /// still cloned elsewhere survive until those clones are disposed.
            /// </summary>
            public void Replace(IEnumerable<Forest> newForests)
            {
                DisposeForest();
                Add(newForests);
            }
            /// <summary>
            /// Adds or overwrites forests by name. For a name already present, the old forest loses
            /// this collection's reference. The new one gains a reference, so the caller still has
            /// to release its own.
            /// </summary>
            public void Add(IEnumerable<Forest> newForests)
            {
                // Setup forests
                foreach (Forest forest in newForests)
                {
                     // Always dispose the old one first
                    Forest oldForest;
                    if (m_forests.TryGetValue(forest.Name, out oldForest))
                    {
                        oldForest.Decrement();
                    }

                    // Replace with the newly connected one
                    m_forests[forest.Name] = forest;
                    forest.Increment();
                }
            }
            private void DisposeForest()
            {
                // Dispose forests
                foreach (KeyValuePair<string, Forest> pair in m_forests)
                {
                    pair.Value.Decrement();
                }
                m_forests.Clear();
            }

            private Dictionary<string, Forest> m_forests = new Dictionary<string, Forest>();
            private bool m_isDisposed = false;
        }

        /// <summary>
        /// The bindings for one domain. IsConnected is true only when both the serverless binding
        /// and the server binding succeeded.
        /// </summary>
        private class Domain : IDisposable
        {
            public Forest Owner { get; set; }
            public string Name { get; set; }
            public string NetBiosName { get; set; }
            public bool IsConnected { get; set; }
            public DirectoryEntry ServerBinding { get; set; }
            public DirectoryEntry ServerlessBinding { get; set; }
            public override string ToString()
            {
                return Name;
            }
            private void ThrowIfDisposed()
            {
                if (m_isDisposed)
                    throw new ObjectDisposedException("Domain");
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            ~Domain()
            {
                Dispose(false);
            }
            /// <summary>
            /// Only the bindings are released here. Owner is left as it is, because the forest that
            /// owns the domain controls its lifetime.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!m_isDisposed)
                {
                    if (disposing)
                    {
                        // Dispose the server binding
                        if (ServerBinding != null)
                            ServerBinding.Dispose();
                        ServerBinding = null;

                        // Dispose the serverless binding
                        if (ServerlessBinding != null)
                            ServerlessBinding.Dispose();
                        ServerlessBinding = null;
                    }
                    m_isDisposed = true;
                }
            }
            private bool m_isDisposed = false;
        }
        
        private static DirectoryEntry m_defaultBinding = null;
        private static string m_localForestName;
        private static readonly ForestCollection m_forests = new ForestCollection();
        /// <summary>
        /// DNS host name of the server the local forest connected to on the last Reload. It is null
        /// until Reload gets that far.
        /// </summary>
        public static string m_curDcName = null;
        /// <summary>
        /// Runs the action against the first cached domain whose name matches, ignoring case. It
        /// throws DisconnectedException if that domain is marked disconnected, and a plain
        /// Exception if no domain matches.
        /// </summary>
        public static void UsingDomain(string domainName,
            Action<ADDomain> action)
        {
            ThrowIfNotInitialized();

            // Find the domain
            foreach (BindingCache.Domain domain in FindDomain(domainName))
            {
                try
                {
                    if (!domain.IsConnected)
                    {
                        throw new DisconnectedException(SafeFormat.Format(
                            "Domain {0} is not connected", domainName));
                    }

                    // Get the domain and use it
                    ADDomain adDomain = GetAdDomain(domain);
                    if (adDomain != null)
                    {
                        // Return right after the first match, because FindDomain yields at most
                        // one domain.
                        action(adDomain);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // A disconnect found while the action runs marks the domain disconnected, so
                    // that the next Refresh rebinds its forest.
                    if (ExceptionHandler.IsDisconnectedException(ex))
                    {
                        domain.IsConnected = false;
                        throw new DisconnectedException(ex.Message, ex);
                    }
                    throw;
                }
            }
            throw new Exception(SafeFormat.Format("No such domain {0}", domainName));
        }

        /// <summary>
        /// Runs the action against the forest that owns the named domain. An empty or null name
        /// means the local forest. The forest stays scoped and locked while the action runs.
        /// </summary>
        public static void UsingForest(string forestDomainName, Action<string, IADForest> action)
        {
            ThrowIfNotInitialized();

            lock (m_mutex)
            {
                // We allow either the forest name or a domain short/long name
                if (String.IsNullOrEmpty(forestDomainName))
                {
                    // m_localForestName is written by Reload under the same mutex, so it is read
                    // under the lock.
                    forestDomainName = m_localForestName;
                }
            }

            // Find the forest scope by looking up the forest name
            foreach (BindingCache.Domain domain in FindDomain(forestDomainName))
            {
                // Make sure he's connected
                if (!domain.Owner.IsConnected)
                {
                    throw new DisconnectedException(SafeFormat.Format(
                        "Forest {0} is not connected", domain.Owner.Name));
                }

                // Setup the action
                using (ForestScope scope = new ForestScope(domain.Owner) )
                {
                    try
                    {
                        // Setup for the searcher
                        action(scope.Forest.Name, scope.Forest);
                        return;
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionHandler.IsDisconnectedException(ex))
                        {
                            // Marks the whole forest disconnected, so that later loops skip it and
                            // Refresh reloads it.
                            scope.Forest.IsConnected = false;
                            Log.Verbose("Forest {0} is now disconnected", scope.Forest);
                            throw new DisconnectedException(ex.Message, ex);
                        }
                        throw;
                    }
                }
            }
            throw new Exception(SafeFormat.Format("No such domain {0}", forestDomainName));
        }

        /// <summary>
        /// Runs the action on every connected forest. Disconnect failures mark the forest and are
        /// logged. Any other exception from the action is swallowed, and the loop goes on.
        /// </summary>
        public static void ForeachForest(Action<string, IADForest> action)
        {
            foreach (BindingCache.Forest jf in
                LoopForests(false))
            {
                try
                {
                    action(jf.Name, jf);
                }
                catch (Exception ex)
                {
                    if ( ExceptionHandler.IsDisconnectedException(ex) )
                    {
                        jf.IsConnected = false;
                        Log.Verbose("Forest {0} is now disconnected", jf);
                    }
                }
            }
        }

        /// <summary>
        /// Same as the action overload, except that a true result from func stops the loop early.
        /// Disposing the iterator early releases the current forest's scope and the snapshot.
        /// </summary>
        public static void ForeachForest(Func<string, IADForest, bool> func)
        {
            foreach (BindingCache.Forest jf in
                LoopForests(false))
            {
                try
                {
                    bool ret = func(jf.Name, jf);
                    if ( ret )
                        break;
                }
                catch (Exception ex)
                {
                    if (ExceptionHandler.IsDisconnectedException(ex))
                    {
                        jf.IsConnected = false;
                        Log.Verbose("Forest {0} is now disconnected", jf);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the action on each connected domain of the given forest. Domains that AdForest does
        /// not return are skipped. A failure for one domain never stops the others.
        /// </summary>
        public static void ForeachDomain(IADForest forest, Action<ADDomain> action)
        {
            // Setup the action
            foreach (BindingCache.Domain domain in LoopDomains(forest, false))
            {
                ADDomain adDomain = GetAdDomain(domain);

                // Skip the provider if the domain can't be found
                if (adDomain == null)
                {
                    Log.Verbose("Skipping domain {0} because it is not cached", domain.Name);
                    continue;
                }

                try
                {
                    action(adDomain);
                }
                catch (Exception ex)
                {
                    if (ExceptionHandler.IsDisconnectedException(ex))
                    {
                        domain.IsConnected = false;
                    }
                    else
                    {
                        Log.Verbose("Problem processing for domain {0}: {1}", domain, ex);
                    }
                }
            }
        }
        /// <summary>
        /// Same as ForeachDomain, but it covers the domains of every connected forest: the local
        /// forest and the trusted ones.
        /// </summary>
        public static void ForeachTrustedDomain(Action<ADDomain> action)
        {
            // Setup the action
            foreach (BindingCache.Domain domain in LoopDomains(false))
            {
                ADDomain adDomain = GetAdDomain(domain);

                // Skip the provider if the domain can't be found
                if (adDomain == null)
                {
                    Log.Verbose("Skipping domain {0} because it is not cached", domain.Name);
                    continue;
                }

                try
                {
                    action(adDomain);
                }
                catch (Exception ex)
                {
                    if (ExceptionHandler.IsDisconnectedException(ex) )
                    {
                        domain.IsConnected = false;
                    }
                    else
                    {
                        Log.Verbose("Problem processing for domain {0}: {1}", domain, ex);
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the whole cache: it binds RootDSE, the local forest and every forest in its
        /// trusts, then swaps them in under the mutex. If the local forest cannot be reached, it
        /// throws and the previous cache is left untouched.
        /// </summary>
        public static void Reload()
        {
            Log.Verbose("Reloading binding cache");

            // Setup the default binding
            DirectoryEntry defaultBinding = null;
            try
            {
                // A failed default binding is not fatal. m_defaultBinding is then set to null on
                // the swap below.
                defaultBinding = DirectoryEntryHelper.GetDirectoryEntry("LDAP://RootDSE", 
                    null, null, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);
                TryBindDirectoryEntry(defaultBinding);
                Log.Verbose("Bound to default ldap ({0})", "LDAP://RootDSE");
            }
            catch (Exception ex)
            {
                Log.Verbose("Unable to connect to default LDAP: {0}", ex.Message);
                if (defaultBinding != null)
                {
                    defaultBinding.Dispose();
                    defaultBinding = null;
                }
            }

            // A failure to connect here goes straight to the caller, before any cache state has
            // changed.
            ADForest adForest = ADForest.CreateInstance();
            adForest.Connect();

            // Setup the local forest
            string forestName = Convert.ToString(adForest);            
            Log.Verbose("Connected to {0} ({1})", forestName, adForest.ServerHostName);
            m_curDcName = adForest.ServerHostName;
            // Setup the current forests
            BindingCache.Forest localForest = null;
            try
            {
                localForest = ReloadForest(forestName, adForest);
            }
            catch (System.Exception)
            {
                // ReloadForest did not hand back a forest, so nothing owns adForest, and it is
                // released here.
                adForest.Dispose();
                throw;
            }

            // Update the list of forests
            List<BindingCache.Forest> forests = new List<Forest>();
            ForestCollection oldForests = null;
            DirectoryEntry oldDefaultBinding = null;
            try
            {
                // Safe to add since there's no chance for reuse
                forests.Add(localForest);

                // Make sure we are connected to the local forest
                if (!localForest.IsConnected)
                {
                    throw new ZalmevikException(string.Format("Failed to connect to the local forest: {0}", forestName));
                }

                // Scan the local forest for trusts
                try
                {                    
                    // Each trust target gets an entry even when it cannot be reached. A
                    // placeholder marked disconnected keeps the name in the cache, so that Refresh
                    // tries to reload it by name.
                    foreach (ADForestTrustRelation tr in adForest.TrustRelations)
                    {       
                        // Get the forest, but take care to mark it as disconnected
                        // if its unreachable
                        Forest forest = null;
                        ADForest taAdForest = null;
                        try
                        {
                            taAdForest = ADForest.CreateInstance(tr.TargetName);
                            forest = ReloadForest(tr.TargetName, taAdForest);
                        }
                        catch (Exception ex)
                        {
                            // This may fail if there is a firewall or network dropped packets
                            Log.Verbose("Unable to reload forest {0}: {1}", tr.TargetName, ex);
                            // The placeholder has no domains and no AdForest. IsConnected false
                            // keeps it out of the loops that skip disconnected forests.
                            forest = new Forest(null)
                            {
                                Name = tr.TargetName,
                                IsConnected = false
                            };
                            if (taAdForest != null)
                            {
                                taAdForest.Dispose();
                            }
                        }                        
                        forests.Add(forest);                    
                    }
                }
                catch (Exception ex)
                {
                    // This may fail if there is a firewall or network dropped packets
                    Log.Verbose("Unable to reload forest trusts: {0}", ex);
                }
                
                // Lock the list while its being updated
                lock (m_mutex)
                {
                    // Clone the old forests so we can defer cleanup
                    oldForests = m_forests.Clone(null);

                    // Replace the forests
                    m_forests.Replace(forests);

                    // Clone the old default binding and replace so we can defer cleanup
                    oldDefaultBinding = m_defaultBinding;
                    m_defaultBinding = defaultBinding;
                    m_localForestName = forestName;
                    m_initialized = true;
                    // The clone takes a reference on each forest for the status log, so that
                    // logging does not depend on the collection's own references.
                    using (BindingCache.ForestCollection clonedForests = m_forests.Clone(null))
                    {
                        foreach (BindingCache.Forest jf in clonedForests)
                        {
                            Log.Verbose(jf.IsConnected ?
                                "Forest {0} is connected" :
                                "Forest {0} is not connected", jf.Name);
                            
                            foreach (BindingCache.Domain domain in jf.Domains.Values)
                            {
                                Log.Verbose(domain.IsConnected ?
                                    "Domain {0} is connected" :
                                    "Domain {0} is not connected", domain.Name);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Release our reference to the forest collection.  We use a finally
                // to ensure this happens in the event of an exception.  Since we
                // started with a reference count of 1, we should remember to call
                // Decrement() on all forests which added to the forests list.
                foreach (BindingCache.Forest jf in forests)
                {
                    // Each forest in the list came in with the count of 1 it was created with, and
                    // Replace added one. Releasing ours here leaves the cache as the only owner,
                    // or disposes the forest if the swap never happened.
                    jf.Decrement();
                }

                // Release our reference to the old forests
                if (oldForests != null)
                {
                    oldForests.Dispose();
                }

                // Release our reference to the old default binding
                if (oldDefaultBinding != null)
                {
                    oldDefaultBinding.Dispose();
                }
            }
        }

        /// <summary>
        /// Reloads every forest that is disconnected, or that has a disconnected domain, and
        /// replaces it in the cache by name. Forests that are fully connected are left alone.
        /// </summary>
        public static void Refresh()
        {
            ThrowIfNotInitialized();
            
            Log.Verbose("Attempting to reconnect any disconnected bindings");

            List<Forest> newForests = new List<Forest>();
            try
            {
                // The snapshot lets the slow reconnect work run outside the mutex. Concurrent
                // readers keep using the current forests until the swap.
                using (ForestCollection forests = m_forests.Clone(m_mutex))
                {
                    foreach (BindingCache.Forest jf in forests)
                    {
                        bool isForestConnected = true;

                        // Check the forest
                        if( !jf.IsConnected )
                        {
                            isForestConnected = false;
                        }
                        else
                        {
                            // Check the domains
                            foreach (BindingCache.Domain domain in jf.Domains.Values)
                            {
                                if (!domain.IsConnected)
                                {
                                    isForestConnected = false;
                                    break;
                                }
                            }
                        }

                        if ( isForestConnected )
                        {
                            Log.Verbose("Forest {0} and its domains are all still connected", jf.Name);
                            continue;
                        }

                        Log.Verbose("Forest {0} or one of its domains is not connected", jf.Name);
                        ADForest adForest = null;
                        Forest newForest = null;
                        try
                        {
                            // The only way to get new information is on a clean load of the forest.
                            // So, using the originally stored objects won't suffice.
                            adForest = ADForest.CreateInstance(jf.Name);
                            adForest.Connect();

                            newForest = ReloadForest(jf.Name, adForest);
                            newForests.Add(newForest);
                            Log.Verbose("Established new forest binding for {0}", jf.Name);
                        }
                        catch (Exception ex)
                        {                            
                            // This may fail if there is a firewall or network dropped packets
                            Log.Verbose("Unable to establish new forest binding for {0}: {1}", jf.Name, ex);
                            if (adForest != null)
                            {
                                adForest.Dispose();
                            }
                            // Only reached when something after ReloadForest threw. The forest
                            // then holds a reference on adForest, which is released through
                            // Decrement.
                            if (newForest != null)
                            {
                                newForest.Decrement();
                            }
                        }
                    }
                }

                // Check if no bindings
                if (!newForests.Any())
                {
                    Log.Verbose("All bindings are already connected");
                    return;
                }

                // Add in the forests
                lock (m_mutex)
                {
                    // Add in the forests
                    foreach (Forest newForest in newForests)
                    {
                        // A forest that is not in the cache anymore, for example after a
                        // concurrent Reload, is still added by the Add call below.
                        Forest oldforest = m_forests.Get( newForest.Name );
                        if (oldforest == null)
                        {
                            Log.Verbose("Forest {0} is newly detected", newForest.Name);
                            continue;
                        }

                        // Log the forest status                        
                        if(newForest.IsConnected)
                            if (oldforest.IsConnected)
                                Log.Verbose("Forest {0} is still connected", oldforest.Name);
                            else 
                                Log.Verbose("Forest {0} is now connected", oldforest.Name);
                        else if (oldforest.IsConnected)
                            Log.Verbose("Forest {0} is now disconnected", oldforest.Name);
                        else
                            Log.Verbose("Forest {0} is still disconnected", oldforest.Name);

                        // Log any newly scanned domains
                        foreach (BindingCache.Domain newDomain in newForest.Domains.Values)
                        {
                            if (!oldforest.Domains.ContainsKey( newDomain.Name ))
                                if (newDomain.IsConnected)
                                    Log.Verbose("Domain {0} is newly detected connected domain", newDomain.Name);
                                else
                                    Log.Verbose("Domain {0} is newly detected disconnected domain", newDomain.Name);
                        }

                        // Log the domain status
                        foreach (BindingCache.Domain oldDomain in oldforest.Domains.Values)
                        {
                            BindingCache.Domain newDomain;
                            if (!newForest.Domains.TryGetValue(oldDomain.Name, out newDomain))
                                Log.Verbose("Domain {0} is no longer valid", oldDomain.Name);
                            else if (newDomain.IsConnected)
                                if (oldDomain.IsConnected)
                                    Log.Verbose("Domain {0} is still connected", oldDomain.Name);
                                else
                                    Log.Verbose("Domain {0} is now connected", oldDomain.Name);
                            else if (oldDomain.IsConnected)
                                Log.Verbose("Domain {0} is now disconnected", oldDomain.Name);
                            else
                                Log.Verbose("Domain {0} is still disconnected", oldDomain.Name);
                        }
                    }

                    // Add the new forests last so we can use the old forests for status
                    m_forests.Add(newForests);
                }
            }
            finally
            {
                // Release our reference to the forest collection.  We use a finally
                // to ensure this happens in the event of an exception.  Since we
                // started with a reference count of 1, we should remember to call
                // Decrement() on all forests which added to the forests list.
                foreach (BindingCache.Forest jf in newForests)
                {
                    jf.Decrement();
                }
            }
        }

        /// <summary>
        /// Returns true only when both the domain and its owning forest are marked connected.
        /// Unknown domains, and a cache that has not been initialized, give false.
        /// </summary>
        public static bool IsDomainConnected(string domainName)
        {
            if (!IsInitialized())
                return false;

            // Find the domain object
            foreach(BindingCache.Domain domain in FindDomain(domainName))
            {
                return domain.Owner.IsConnected && domain.IsConnected;
            }

            // Unable to find the domain
            return false;
        }
        /// <summary>
        /// Answers whether the forest that holds the principal's domain can authenticate. It
        /// matches the DNS name or the NetBIOS name. If the domain cannot be looked up, the answer
        /// is true. If no cached domain matches, the answer is false.
        /// </summary>
        public static bool CanAuthenticateWithPrincipalDomain(IRoleProvider roleProvider, System.Security.Principal.SecurityIdentifier principalSid)
        {
            if (!IsInitialized())
                return false;

            if (roleProvider == null || principalSid == null)
            {
                return false;
            }

            string domain = null;
            try
            {
                domain = roleProvider.LookupAccountSid(principalSid).Domain;
            }
            catch (Exception e)
            {
                Log.Verbose("Failed to determine domain of principal {0}. {1}", principalSid.Value, e.Message);
                return true;
            }

            // Disconnected forests and domains are included, because the answer comes from
            // CanAuthenticate and not from IsConnected.
            foreach ( BindingCache.Domain d in LoopDomains(true))
            {
                if (String.Equals(domain, d.Name, StringComparison.OrdinalIgnoreCase) ||
                    String.Equals(domain, d.NetBiosName, StringComparison.OrdinalIgnoreCase))
                {
                    return d.Owner.CanAuthenticate;
                }
            }
            
            return false;
        }
        /// <summary>
        /// Tells only whether the name is cached, connected or not. It does not check whether the
        /// cache has been initialized; an empty cache just gives false.
        /// </summary>
        public static bool IsDomainExisting(string domainName)
        {
            foreach (BindingCache.Domain domain in FindDomain(domainName))
            {
                return true;
            }
            return false;
        }       
        /// <summary>
        /// Maps a NetBIOS name to the DNS name of a cached domain. It throws if that domain is
        /// disconnected, and returns null if no domain matches. Domains that never bound have no
        /// NetBIOS name, so they are never matched.
        /// </summary>
        public static string GetDomainByNetBiosName(string netbios)
        {
            foreach (BindingCache.Domain domain in LoopDomains(true))
            {
                if (String.Equals(domain.NetBiosName, netbios, StringComparison.OrdinalIgnoreCase))
                {
                    if (!domain.IsConnected) throw new DisconnectedException(SafeFormat.Format("Domain {0} is not connected", domain.Name));
                    return domain.Name;
                }
            }
            return null;
        }
        public static bool IsInitialized()
        {
            lock (m_mutex)
            {
                return m_initialized;
            }
        }
        /// <summary>
        /// A disconnected forest with CanAuthenticate false does not count against the result. Any
        /// disconnected domain does.
        /// </summary>
        public static bool AreAllBindingsConnected()
        {
            if (!IsInitialized())
                return false;

            foreach (BindingCache.Forest forest in LoopForests(true))
            {                
                if (!forest.IsConnected && forest.CanAuthenticate)
                {
                    return false;
                }
                foreach (BindingCache.Domain domain in forest.Domains.Values)
                {
                    if (!domain.IsConnected)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static void ThrowIfNotInitialized()
        {
            if (!IsInitialized())
            {
                throw new DisconnectedException("Binding are not initialized");
            }
        }

        /// <summary>
        /// Builds a forest with one reference, owned by the caller. It binds the global catalog
        /// first. Only if that works does it bind each domain, so a forest that cannot be reached
        /// comes back with no domains and IsConnected false.
        /// </summary>
        private static Forest ReloadForest(string forestName, ADForest adForest)
        {
            Log.Verbose("Reloading binding cache for forest {0}", forestName);
            DirectoryEntry gcBinding = null;
            bool gcBound = false;
            Dictionary<string, Domain> domains = new Dictionary<string, Domain>();
            bool isForestConnected = true;
            try
            {
                // Bind to the global catalog for the forest
                gcBinding = CreateForestBinding(forestName);
                string gcServerName = GetServerName(gcBinding);
                Log.Verbose("Bound to Global Catalog {0} ({1})", forestName, gcServerName);
                gcBound = true;

                // Later queries through adForest go to the global catalog server that just
                // answered.
                adForest.DefaultGlobalCatalog = gcServerName;
            }
            catch (Exception ex)
            {
                Log.Verbose("Unable to bind to Global Catalog for forest {0}: {1}", forestName, ex);

                // Only mark the forest as unable to authenticate on logon failure
                System.Runtime.InteropServices.COMException cex = ex as System.Runtime.InteropServices.COMException;
                // CanAuthenticate is cleared only for this one COM error code. Every other binding
                // failure leaves the forest marked as able to authenticate.
                if (cex != null && cex.ErrorCode == -2147023570)
                {
                    isForestConnected = false;
                }
            }

            // If gc is not reachable, don't query for domains
            if (!gcBound)
            {
                if (gcBinding != null)
                {
                    gcBinding.Dispose();
                    gcBinding = null;
                }
            }
            else
            {
                // Bind to all the domains in the forest too
                foreach (ADDomain adDomain in adForest.Domains)
                {
                    string domainName = Convert.ToString(adDomain);
                    Log.Verbose("Reloading binding cache for domain {0}", domainName);
                    DirectoryEntry serverless = null;
                    DirectoryEntry server = null;
                    bool isServerlessBound = false;
                    bool isServerBound = false;

                    try
                    {
                        serverless = CreateServerlessBinding(Convert.ToString(adDomain));
                        isServerlessBound = true;
                        Log.Verbose("Bound to domain {0} ({1})", adDomain, GetServerName(serverless));
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose("Unable to serverless-bind to domain {0}: {1}", adDomain, ex);
                    }
                    // The server binding is tried only after the serverless binding works. The
                    // domain counts as connected only when both work.
                    if (isServerlessBound)
                    {
                        try
                        {
                            server = CreateServerBinding(adDomain);
                            isServerBound = true;
                            Log.Verbose("Bound to domain {0} ({1})", adDomain, server.Path);
                        }
                        catch (Exception ex)
                        {
                            Log.Verbose("Unable to server-bind to domain {0}: {1}", adDomain, ex);
                        }
                    }

                    // Try to determine the netbios name if bindings succeeded
                    string netBiosName = null;
                    if ( isServerlessBound && isServerBound)
                    {
                        isServerlessBound = true;
                        netBiosName = DirectAuthorize.Common.DcName.GetNetBiosName(domainName);
                    }
                    else
                    {
                        // A half-bound domain keeps neither binding. It is stored disconnected,
                        // with no NetBIOS name.
                        isServerlessBound = false;
                        if (serverless != null)
                        {
                            serverless.Dispose();
                            serverless = null;
                        }
                        if (server != null)
                        {
                            server.Dispose();
                            server = null;
                        }
                    }
                    
                    domains[domainName] = new Domain()
                    {
                        Name = domainName,
                        NetBiosName = netBiosName,
                        ServerBinding = server,
                        ServerlessBinding = serverless,
                        IsConnected = isServerlessBound
                    };
                }
            }

            // Save the forest
            Forest forest = new Forest(domains)
            {
                Name = forestName,
                IsConnected = gcBound,
                AdForest = adForest,
                ForestBinding = gcBinding,
                CanAuthenticate = isForestConnected
            };
            return forest;
        }
        /// <summary>
        /// Yields at most one domain: the first one, across all forests, whose DNS name matches
        /// ignoring case. The snapshot and the forest scope stay held until the caller ends or
        /// disposes the enumeration.
        /// </summary>
        private static IEnumerable<Domain> FindDomain(string domainName)
        {
            using (ForestCollection forests = m_forests.Clone(m_mutex))
            {
                foreach (BindingCache.Forest forest in forests)
                {
                    using (ForestScope scope = new ForestScope(forest))
                    {
                        foreach (BindingCache.Domain domain in forest.Domains.Values)
                        {
                            if (String.Equals(domain.Name, domainName, StringComparison.OrdinalIgnoreCase))
                            {
                                yield return domain;
                                yield break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each forest is yielded inside a scope, so the caller's loop body runs with that forest
        /// locked and referenced. The caller should finish, or dispose, the enumeration so that the
        /// locks are released.
        /// </summary>
        private static IEnumerable<Forest> LoopForests(bool withDisconnected)
        {
            // Loop through the forests
            using (ForestCollection forests = m_forests.Clone(m_mutex))
            {
                foreach (BindingCache.Forest forest in forests)
                {
                    //Skip discconnected Forest in doamin search
                    if ( !withDisconnected && !forest.IsConnected )
                    {
                        Log.Verbose("Skipping forest {0} because it isn't connected", forest);
                        continue;
                    }

                    // Setup scope
                    using (ForestScope scope = new ForestScope(forest))
                    {                        
                        yield return forest;
                    }
                }
            }
        }
        private static IEnumerable<Domain> LoopDomains(bool withDisconnected )
        {
            // Loop through the forests
            foreach (BindingCache.Forest forest in LoopForests(withDisconnected))
            {
                foreach (BindingCache.Domain domain in LoopDomains(forest, withDisconnected))
                {
                    yield return domain;
                }
            }
        }
        /// <summary>
        /// Views that are not a Forest from this cache yield nothing.
        /// </summary>
        private static IEnumerable<Domain> LoopDomains(IADForest forest, bool withDisconnected)
        {
            Forest concrete = forest as Forest;
            if (concrete == null)
                yield break;

            foreach (KeyValuePair<string, Domain> pair in concrete.Domains)
            {
                if (!withDisconnected && !pair.Value.IsConnected)
                {
                    // Skipping domains
                    Log.Verbose("Skipping domain {0} because it isn't connected", pair.Value);
                    continue;
                }
                yield return pair.Value;
            }
        }
        /// <summary>
        /// Looks the domain up again in the owning forest's ADForest by its cached DNS name.
        /// </summary>
        private static ADDomain GetAdDomain(BindingCache.Domain domain)
        {
            // Look it up
            return domain.Owner.AdForest.Domains[domain.Name];
        }
        private static DirectoryEntry CreateForestBinding(string forestName)
        {
            // Create the binding
            string path = SafeFormat.Format("GC://{0}/RootDSE", forestName);
            Log.Verbose("Attempting binding to {0}", path);

            DirectoryEntry de = DirectoryEntryHelper.GetDirectoryEntry(path, null, null,
                AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);
            TryBindDirectoryEntry(de);
            return de;
        }

        private static DirectoryEntry CreateServerlessBinding(string domainName)
        {
            // Create the binding
            string path = SafeFormat.Format("LDAP://{0}/RootDSE", domainName);
            Log.Verbose("Attempting serverless binding to {0}", path);

            DirectoryEntry de = DirectoryEntryHelper.GetDirectoryEntry(path, null, null,
                AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);
            TryBindDirectoryEntry(de);
            return de;
        }
        private static DirectoryEntry CreateServerBinding(ADDomain adDomain)
        {
            // Create the binding
            string path = adDomain.DirectoryObject.DirectoryEntry.Path;
            Log.Verbose("Attempting server binding to {0}", path);

            DirectoryEntry de = DirectoryEntryHelper.GetDirectoryEntry(path, null, null,
                AuthenticationTypes.Secure | AuthenticationTypes.ServerBind);
            TryBindDirectoryEntry(de);
            return de;
        }
        /// <summary>
        /// The dnsHostName value may come back as an array. Only the first entry is used.
        /// </summary>
        private static string GetServerName(DirectoryEntry rootDse)
        {
            string serverName;
            object rawNames = rootDse.Properties[AttributeType.DnsHostName.AttributeName].Value;
            if (rawNames == null)
                throw new Exception(SafeFormat.Format("{0} is missing dnsHostName attribute", rootDse.Path));

            // Check what type we got back
            if (rawNames.GetType().IsArray)
                serverName = ((object[])rawNames)[0].ToString();
            else
                serverName = rawNames.ToString();
            return serverName;
        }
        /// <summary>
        /// Reading NativeObject makes DirectoryEntry bind right away, so an unreachable or refused
        /// server throws here instead of at first use.
        /// </summary>
        public static void TryBindDirectoryEntry(DirectoryEntry de)
        {
            // Examine to see if we can successfully bind to the DirectoryEntry
            object nativeObject = de.NativeObject;
            Log.Verbose("Successfully bound to DirectoryEntry: {0}", de.Path);
        }

        /// <summary>
        /// Reports every cached forest and its domains, disconnected ones included. Each forest is
        /// scoped while its entry is built. An empty report comes back when the cache holds no
        /// forests.
        /// </summary>
        public static BindingDiagnostics GetDiagnostics()
        {
            List<ForestDiagnostics> forestDiagnostics = new List<ForestDiagnostics>();
            foreach (var forest in LoopForests(true))
            {
                List<DomainDiagnostics> domainDiagnostics = new List<DomainDiagnostics>();
                foreach (var domain in forest.Domains.Values)
                {
                    domainDiagnostics.Add(new DomainDiagnostics()
                    {
                        DomainName = domain.Name,
                        NetBiosName = domain.NetBiosName,
                        IsConnected = domain.IsConnected
                    });
                }
                forestDiagnostics.Add(new ForestDiagnostics()
                {
                    ForestName = forest.Name,
                    IsConnected = forest.IsConnected,
                    CanAuthenticate = forest.CanAuthenticate,
                    DomainDiagnostics = domainDiagnostics
                });
            }

            return new BindingDiagnostics()
            {
                ForestDiagnostics = forestDiagnostics
            };
        }

        // Static variables
        private static readonly object m_mutex = new object();
        /// <summary>
        /// Set to true by the first Reload that succeeds. It is never set back to false, so a
        /// failed Reload afterwards leaves the earlier cache in place.
        /// </summary>
        private static bool m_initialized = false;
    }
}
