using System;
using Zalmevik.Dravonex.Core.KMIP;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using Zalmevik.Kmip;

namespace Zalmevik.Cloud.Core.KmipPlugin
{
    /// <summary>
    /// This is the RPC class for Kmip service.
    /// </summary>
    public class KmipService : CloudOnlyRpcController, IKmip
    {
        private static readonly ILog s_logger = LogManager.GetLogger("KmipService");

        /// <summary>
        /// Start the library with the given config. A missing connection timeout is filled in from the settings.
        /// </summary>
        /// <param name="config">Configuration of the external KMIP server.</param>
        public void Start(SafeNetConfig config)
        {
            // Only a null timeout is replaced, so an explicit value, including zero, is kept. The
            // caller's config object is changed in place and keeps the filled-in value.
            if( config.ConnectionTimeoutMilliSeconds == null )
            {
                config.ConnectionTimeoutMilliSeconds = ProxyLib.Settings.KmipConnectionTimeoutMilliSecs;
            }
            // The config file has to exist before the library is initialised, because InitLibrary
            // reads its settings from this file.
            var configFile = SafeNetConfigGenerator.MakeConfigFile( config );
            s_logger.DebugFormat( "Making config file done. File at {0}. Going to Init library", configFile );
            Session.InitLibrary( configFile );
        }

        /// <summary>
        /// Delete a Managed Object by its name.
        /// </summary>
        /// <param name="name"> Name of the Managed Object.</param>
        public void DeleteManagedObjectByName( string name )
        {
            // Each operation runs inside DoWithSession, and errors are logged before they
            // propagate.
            Session.DoWithSession( sess =>
            {
                try
                {
                    s_logger.DebugFormat( "Deleting managed object by name {0}", name );
                    sess.DeleteMOByName( name );
                    s_logger.DebugFormat( "Deleted managed object by name {0}", name );
                }
                catch( Exception e )
                {
                    s_logger.WarnFormat( "Deleting managed object by name failed. Name: {0}, Error: {1}", name, e );
                    // The bare throw rethrows the original exception with its stack trace, so
                    // callers still see the failure after it has been logged.
                    throw;
                }
            } );
        }

        /// <summary>
        /// Get a Managed Object given its name.
        /// </summary>
        /// <param name="name">Name of the Managed Object.</param>
        /// <returns>Managed Object with the name.</returns>
        public ManagedObject GetManagedObjectByName( string name )
        {
            // The lambda assigns this captured local. It is read only after DoWithSession returns,
            // so a failure inside never reaches the return.
            ManagedObject mo = null;
            Session.DoWithSession( sess =>
            {
                try
                {
                    s_logger.DebugFormat( "Getting managed object by name {0}", name );
                    mo = sess.GetMOByName( name );
                    // If the lookup returns null, reading mo.ID throws here. That exception is
                    // logged and rethrown like any other failure, so a null result is never
                    // returned to the caller.
                    s_logger.DebugFormat( "Fetched managed object by name {0} and its id is {1}", name, mo.ID );
                }
                catch( Exception e )
                {
                    s_logger.WarnFormat( "Getting managed object by name failed. Name: {0}, Error: {1}", name, e );
                    throw;
                }
            } );
            return mo;
        }

        /// <summary>
        /// Store or update a Managed Object in external KMIP server.
        /// </summary>
        /// <param name="mo">Managed Object.</param>
        /// <returns>ID in external KMIP server for the Managed Object.</returns>
        public string StoreManagedObject( ManagedObject mo )
        {
            // This is set inside the session callback and returned afterwards. The same capture
            // pattern is used by the other getters.
            string moId = null;
            Session.DoWithSession( sess =>
            {
                try
                {
                    s_logger.DebugFormat( "Storing managed object with name {0}", mo.Name );
                    // The returned string is the id assigned by the external server, and it is
                    // what this method returns.
                    moId = sess.StoreObject( mo );
                    s_logger.DebugFormat( "Storing managed object with name done. Name: {0}, Id: {1}", mo.Name, mo.ID );
                }
                catch( Exception e )
                {
                    s_logger.WarnFormat( "Storing managed object with name failed. Name: {0}, Error: {1}", mo.Name, e );
                    throw;
                }
            } );
            return moId;
        }

        /// <summary>
        /// Delete managed object from external KMIP server by its ID.
        /// </summary>
        /// <param name="id">ID of managed object.</param>
        public void DeleteManagedObjectById( string id )
        {
            Session.DoWithSession( sess =>
            {
                try
                {
                    s_logger.DebugFormat( "Deleting managed object by Id {0}", id );
                    sess.DeleteMOByID( id );
                    s_logger.DebugFormat( "Deleted managed object by Id {0}", id );
                }
                catch( Exception e )
                {
                    s_logger.WarnFormat( "Deleting managed object by id failed. Name: {0}, id: {1}", id, e );
                    throw;
                }
            } );
        }

        /// <summary>
        /// Get managed object from kmip given its ID.
        /// </summary>
        /// <param name="id"> ID of mananged object.</param>
        /// <returns>Managed Object with the given ID.</returns>
        public ManagedObject GetManagedObjectById( string id )
        {
            ManagedObject mo = null;
            Session.DoWithSession(sess =>
            {
                try
                {
                    s_logger.DebugFormat( "Getting managed object by id {0}", id );
                    mo = sess.GetMOByID( id );
                    // As in the by-name lookup, a null result makes mo.Name throw, and that
                    // exception goes through the warning-and-rethrow path.
                    s_logger.DebugFormat( "Fetched managed object by id {0} and its name is {1}", id , mo.Name);
                }
                catch( Exception e )
                {
                    s_logger.WarnFormat( "Getting managed object by id failed. Id: {0}, Error: {1}", id, e );
                    throw;
                }
            } );
            return mo;
        }
    }
}
