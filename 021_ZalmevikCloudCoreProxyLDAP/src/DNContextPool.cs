using System;
using System.Collections.Concurrent;
using System.DirectoryServices.Protocols;
using System.Runtime.CompilerServices;
using Zalmevik.Cloud.Core.Interfaces;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel.LintBall;

namespace Zalmevik.Cloud.Core.ProxyLDAP
{
    /// <summary>
    /// Keeps one queue of idle connections per directory, keyed by DirectoryServiceUuid. A
    /// connection is either rented out or in a queue, never both.
    /// </summary>
    class DNContextPool
    {
        private static ConcurrentDictionary<string, ConcurrentQueue<NonPooledDNContext>> s_ldapPools = new ConcurrentDictionary<string, ConcurrentQueue<NonPooledDNContext>>();
        private static readonly ILog s_logger = LogManager.GetLogger("DNContextPool");
        private static readonly string LINT_NAME = nameof(DNContextPool);

        public static NonPooledDNContext RentContext(LDAPConfigV2 dsConfig)
        {
            NonPooledDNContext rental = null;

            return Build(LINT_NAME)
                .Get("RentContext")
                .Drop(() =>
                {
                    // The check and the insert are separate steps, so two renters can both create
                    // a queue and one replaces the other; connections returned to the replaced
                    // queue are then lost to the pool.
                    if (!s_ldapPools.ContainsKey(dsConfig.DirectoryServiceUuid))
                    {
                        s_ldapPools[dsConfig.DirectoryServiceUuid] = new ConcurrentQueue<NonPooledDNContext>();
                    }

                    //	Get a reference to the specific pool that has connections to this particular Directory Service.
                    ConcurrentQueue<NonPooledDNContext> thePool = s_ldapPools[dsConfig.DirectoryServiceUuid];

                    // Keeps dequeuing until a connection passes the test or the queue is empty;
                    // each failed connection is closed, so a server restart empties the queue one
                    // connection at a time.
                    while (rental == null && thePool.Count > 0)
                    {
                        Build(LINT_NAME)
                            .Get("PreRentalInspection")
                            .Drop(() =>
                            {
                                // Another thread can empty the queue between the Count check and
                                // this call, which is why a failed dequeue is only logged.
                                if (thePool.TryDequeue(out rental))
                                {
                                    //	First, perform a test on the connection to make sure it is in fact still
                                    //	valid (e.g. the remote DS hasn't gone down and then back up).
                                    if (Settings.IsPooledLdapConnectedTestEnabled)
                                    {
                                        if (TestConnectionBeforeRental(rental))
                                        {
                                            s_logger.Debug($"Returning tested LDAP connection (connection number {rental.ConnectionNumber}) to {dsConfig.DirectoryServiceUuid}");
                                            return;
                                        }
                                        else
                                        {
                                            s_logger.Debug($"Discarding/closing previously-working LDAP context for {dsConfig.DirectoryServiceUuid}.");
                                            rental.Dispose();
                                            rental = null;
                                        }
                                    }
                                }
                                else
                                {
                                    s_logger.Debug($"LDAP pool is empty for {dsConfig.DirectoryServiceUuid}");
                                }
                            });
                    }

                    //
                    //	IMPORTANT: It is not desirable to hog the pool while this potentially lengthy process is happening.
                    //

                    // If no usable pooled connection was found, we should create a new connection.
                    if (rental == null)
                    {
                        // Opening the connection happens outside any queue operation, so other
                        // renters and releasers are not held up while it connects.
                        Build(LINT_NAME)
                            .Get("OpenNewConnection")
                            .Drop(() =>
                            {
                                s_logger.Debug($"Opening new LDAP connection to DS {dsConfig.DirectoryServiceUuid}");
                                rental = new NonPooledDNContext(dsConfig);
                                s_logger.Debug($"Connection number is {rental.ConnectionNumber}.");
                            });
                    }

                    return rental;
                });
        }

        /// <summary>
        /// Same as releasing with knownBroken false: the connection goes back to its queue if there
        /// is room.
        /// </summary>
        public static void ReleaseContext(NonPooledDNContext context)
        {
            ReleaseContext(context, false);
        }

        /// <summary>
        /// Releases a DN'swers Context back to the connection pool or closes it if it was knownBroken
        /// or if the pool is full.
        /// </summary>
        /// <param name="context">The context to release.</param>
        /// <param name="knownBroken">Whether we know this connection is broken, i.e. we encountered
        ///     an LDAP query error that indicates network failure or similar.</param>
        public static void ReleaseContext(NonPooledDNContext context, bool knownBroken)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (context.Config == null)
            {
                throw new ArgumentNullException($"{nameof(context)}.{nameof(context.Config)}");
            }

            Build(LINT_NAME)
                .Get("ReleaseContext")
                .Drop(() =>
                {
                    s_logger.Debug($"LDAP connection number {context.ConnectionNumber} is being returned.");
                    //
                    //	Special case: If we know this connection to be broken, well, don't return it.
                    //	In the future, we may even wish to implement some sort of auto-mitigation for
                    //	this, but for now the first step is to not mess up the shared pool with bad
                    //	connections.
                    //
                    if (knownBroken == true)
                    {
                        Build(LINT_NAME).Get("KnownBroken").Deposit();
                        s_logger.Debug($"Disposing/closing known broken connection to {context.Config.DirectoryServiceUuid}");
                        context.Dispose();
                    }
                    else
                    {
                        ConcurrentQueue<NonPooledDNContext> thePool = null;
                        // The queue can be missing if DrainSinglePool or DrainAllPools removed it
                        // while this connection was rented out. In that case the connection is
                        // closed, not re-pooled.
                        if (s_ldapPools.TryGetValue(context.Config.DirectoryServiceUuid, out thePool))
                        {
                            // The size check and the Enqueue are not atomic, so concurrent
                            // releases can push the queue slightly past MaxLdapPoolSize. Only idle
                            // connections count toward the limit; rented ones do not.
                            if (thePool.Count >= Settings.MaxLdapPoolSize)
                            {
                                Build(LINT_NAME).Get("PoolFull").Deposit();
                                s_logger.Warn($"Too many connections open to LDAP {context.Config.DirectoryServiceUuid} - consider raising the maximum (using registry config {Settings.MAX_LDAP_POOL_SIZE})");

                                // ... just close it.
                                context.Dispose();
                                return;
                            }

                            thePool.Enqueue(context);
                            s_logger.Debug($"Returned connection to LDAP {context.Config.DirectoryServiceUuid} to pool for reuse.  Pool size is now {thePool.Count}");
                        }
                        else
                        {
                            Build(LINT_NAME).Get("UnknownPool").Deposit();
                            s_logger.Debug($"Disposing/closing connection from unknown pool {context.Config.DirectoryServiceUuid}.  This shouldn't happen...");
                            context.Dispose();
                        }
                    }
                });
        }

        /// <summary>
        /// Deletes all the LDAPContexts in the pool associated with a specific directory
        /// service (as identified by dsConfig).
        /// </summary>
        /// <param name="directoryServiceUuid">Uuid for the directory service whoose LDAPContext pool we want to shut down.</param>
        public static void DrainSinglePool(string directoryServiceUuid)
        {
            s_logger.Debug($"Draining LDAP pool {directoryServiceUuid}.");

            ConcurrentQueue<NonPooledDNContext> thePool = null;
            // The queue is removed before being emptied, so new renters get a fresh queue instead
            // of connections that are about to close.
            if (s_ldapPools.TryRemove(directoryServiceUuid, out thePool))
            {
                // Dequeues until TryDequeue fails. Connections rented out at this moment are not
                // closed here; they are closed when they are released to the missing pool.
                for (NonPooledDNContext ldapContext = null; thePool.TryDequeue(out ldapContext);)
                {
                    ldapContext.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes all the LDAP Directory Service pools and the connections therein.
        /// </summary>
        public static void DrainAllPools()
        {
            s_logger.Debug("Draining ALL LDAP pools.");

            // Enumerating the keys of a ConcurrentDictionary is allowed while DrainSinglePool
            // removes entries.
            foreach (string pool in s_ldapPools.Keys)
            {
                DrainSinglePool(pool);
            }
        }

        /// <summary>
        /// Helper function that does a basic query to the LDAP Server to aid in troubleshooting.
        /// </summary>
        /// <param name="ctx">LDAPContext to test.</param>
        /// <returns>True means the server appears to be working right, and the connection is likely still good.
        /// 		 False means the server did not respond as we anticpated and the connection is likely no longer useful.</returns>
        private static bool TestConnectionBeforeRental(NonPooledDNContext ctx)
        {
            return Build(LINT_NAME)
                .Get("ConnectionTest")
                .Drop(() =>
                {
                    try
                    {
                        // We don't actually care about the results of the query; we just want to make sure a basic query works.
                        string filter = string.Format("({0}=00000)", ctx.Config.UniqueIdentifier);

                        Build(LINT_NAME)
                            .Get("SendQuery")
                            .Drop(() =>
                            {
                                ctx.SearchNonPaged(ctx.Config.BaseDN, filter, SearchScope.Subtree);
                            });

                        // If we made it this far, the connecion still works!
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Build(LINT_NAME).Get("ConnectionTestFail").Deposit();
                        s_logger.Debug($"Exception doing pre-rental LDAP connection {ctx.ConnectionNumber} to {ctx.Config.DirectoryServiceUuid}.", ex);
                        return false;
                    }
                });
        }
    }

    /// <summary>
    /// Nothing in these files throws this exception; a full pool closes the returned connection
    /// instead.
    /// </summary>
    public class ContextPoolFullException : Exception
    {
        public ContextPoolFullException()
        {
        }
    }
}
