extern alias gateway;
using GatewayDatabase = gateway::Zalmevik.DirectAudit.GatewayDatabase;
using System;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// helper class to get event metadata.
    /// </summary>
    public class AuditEventMetaData
    {
        // List all event groups
        // We show this to the users to let them choose when creating an AuditEvent query
        private static List<string> allEventGroups = new List<string>();

        // List all visible event groups.
        // We show this to the users to let them choose when creating an AuditEvent query
        private static List<string> allVisibleEventGroups = new List<string>();
        
        // Event Group to its description mapping
        private static Dictionary<string, string> allEventGroupDescMap = new Dictionary<string, string>();
        /// <summary>
        /// Role value that LoadAllEventRoles excludes, compared without regard to case.
        /// </summary>
        private const string EMPTY_ROLE = "<none>";
        
        // Event Categroy and Event id mapping
        private static Dictionary<string, List<int>> dictAllCategoryEventIds = new Dictionary<string, List<int>>();
        
        // Parameter name and type mapping
        private static Dictionary<string, int> dictAllParams = new Dictionary<string, int>();
        
        // All Roles
        private static List<string> allEventRoles = new List<string>();
        
        // Data caching flag, data is loaded once and then served from the cache
        private static bool DataLoaded = false;

        // Load all data
        private static void LoadAllData(Connection connection, Database[] databases)
        {
            // Locks on the cache list itself. It guards only the one-time load, not readers of the
            // returned collections.
            lock (allEventGroups)
            {
                // Set only after all four loaders return. The group, category and parameter
                // loaders throw when no database answers, so a failed load leaves the flag unset
                // and the next call loads again.
                if (!DataLoaded)
                {
                    // This order matters. LoadAllEventParamsData walks the category keys filled by
                    // LoadAllCategoryEventIds, so it must run after that call.
                    LoadAllEventGroups(connection, databases);
                    LoadAllCategoryEventIds(connection, databases);
                    LoadAllEventParamsData(connection, databases);
                    LoadAllEventRoles(connection, databases);
                    // Later calls ignore their connection and databases and return the first
                    // load's data.
                    DataLoaded = true;
                }
            }
        }
        
        /// <summary>
        /// Get all event category and event id
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="databases">all databases</param>
        /// <returns>all category and event ids</returns>
        public static Dictionary<string, List<int>> GetAllCategoryEventIds(Connection connection, Database[] databases)
        {
            LoadAllData(connection, databases);
            // The live cached dictionary is returned, not a copy. Changes made by a caller affect
            // every later user.
            return dictAllCategoryEventIds;
        }

        /// <summary>
        /// Get all event parameters
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="databases">all databases</param>
        /// <returns></returns>
        public static Dictionary<string, int> GetAllEventParams(Connection connection, Database[] databases)
        {
            LoadAllData(connection, databases);
            return dictAllParams;
        }

        /// <summary>
        /// Get all event roles
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="databases">all databases</param>
        /// <returns></returns>
        public static List<string> GetAllEventRoles(Connection connection, Database[] databases)
        {
            // Clearing and reloading take the same lock as LoadAllData, so concurrent calls
            // cannot mix or duplicate their results in the shared list.
            lock (allEventGroups)
            {
                allEventRoles.Clear();  // load the newest data everytime, instead of cache the old data
                LoadAllEventRoles(connection, databases);
            }
            return allEventRoles;
        }

        /// <summary>
        /// Get all event event groups
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="databases">all databases</param>
        /// <param name="all">show visible event groups only or all</param>
        /// <returns></returns>
        public static List<string> GetAllEventGroups(Connection connection, Database[] databases, bool all)
        {
            LoadAllData(connection, databases);
            if (all)
            {
                // Both lists are the shared cache instances and must be treated as read-only.
                return allEventGroups;
            }
            else
            {
                return allVisibleEventGroups;
            }
        }

        /// <summary>
        /// Get all event group descriptions
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="databases">all databases</param>
        /// <returns></returns>
        public static Dictionary<string, string> GetAllEventGroupDesc(Connection connection, Database[] databases)
        {
            LoadAllData(connection, databases);
            return allEventGroupDescMap;
        }
        
        /// <summary>
        /// Get all event group data, including all and visible groups
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="databases">all databases</param>
        private static void LoadAllEventGroups(Connection connection, Database[] databases)
        {
            try
            {
                ZalmevikException createException = null;
                // Set to false as soon as any database answers. The stored exception is then
                // rethrown only when no database succeeded.
                bool allDatabasesFailed = true;
            
                foreach(var database in databases)
                {
                    try
                    {
                        try
                        {
                            // Passing true lists all event groups. The second call, with false,
                            // lists only the visible ones.
                            IEnumerable<GatewayDatabase.StoredProcedures.AuditEventGetEventGroups.Output> spOutputAll =
                                StoredProcedure<GatewayDatabase.StoredProcedures.AuditEventGetEventGroups,
                                GatewayDatabase.StoredProcedures.AuditEventGetEventGroups.Input,
                                GatewayDatabase.StoredProcedures.AuditEventGetEventGroups.Output,
                                GatewayDatabase.StoredProcedures.AuditEventGetEventGroups.Variables>.Execute(
                                    connection.ConnectionString,
                                    new GatewayDatabase.StoredProcedures.AuditEventGetEventGroups.Input(
                                        database.Id, true));
                            foreach (var cur in spOutputAll)
                            {
                                // Get all event groups info
                                if (!allEventGroups.Contains(cur.EventGroup))
                                {
                                    allEventGroups.Add(cur.EventGroup);
                                }
                                // If several databases describe the same group, the first
                                // description read is kept.
                                if (!allEventGroupDescMap.ContainsKey(cur.EventGroup))
                                {
                                    allEventGroupDescMap.Add(cur.EventGroup, cur.EventGroupDescription);
                                }
                            }
                            // Set after the rows are read; Execute runs the query only as they are read.
                            allDatabasesFailed = false;

                            IEnumerable<GatewayDatabase.StoredProcedures.AuditEventGetEventGroups.Output> spOutput =
                                StoredProcedure<GatewayDatabase.StoredProcedures.AuditEventGetEventGroups,
                                GatewayDatabase.StoredProcedures.AuditEventGetEventGroups.Input,
                                GatewayDatabase.StoredProcedures.AuditEventGetEventGroups.Output,
                                GatewayDatabase.StoredProcedures.AuditEventGetEventGroups.Variables>.Execute(
                                    connection.ConnectionString,
                                    new GatewayDatabase.StoredProcedures.AuditEventGetEventGroups.Input(
                                        database.Id, false));
                            foreach (var cur in spOutput)
                            {
                                // only visible event groups are displayed
                                if (!allVisibleEventGroups.Contains(cur.EventGroup))
                                {
                                    allVisibleEventGroups.Add(cur.EventGroup);
                                }
                            }
                            allDatabasesFailed = false;
                        }
                        // handle sql exception
                        catch (System.Data.SqlClient.SqlException se)
                        {
                            Log.Error("Exception: {0}", se);
                            // Known SQL errors are expected to come back from here as a
                            // ZalmevikException, which the outer catch records so the loop can
                            // move on to the next database.
                            ExceptionHandler.HandleSqlException(se);
                            // will rethrow unknown SQL exceptions
                        }
                    }
                    catch (ZalmevikException e)
                    {
                        // Keep the exception for later
                        createException = e;
                        // Try to query other databases on an error from the current one
                        // We produce a warning here
                        Log.Warning("Failed to retrieve data from db {0}, error={1}", 
                            database.DatabaseName, e);
                    }
                }
            
                // If we couldn't read data from any database
                // pass the exception to the upper layer so it can take care of it 
                if (allDatabasesFailed && createException != null)
                {
                    // The outer catch below logs it and passes it on to the caller.
                    throw createException;
                }
            }
            catch (Exception e)
            {
                Log.Verbose("Exception: {0}", e);
                throw;
            }
        }

        internal static short ConvertLevel(string level)
        {
            // Example: "failed" gives 1, "SUCCEEDED" gives 0, and null, empty or any other text
            // gives -1.
            short iLevel = -1;  //all by default
            if (!string.IsNullOrEmpty(level))
            {
                if (level.Equals("Failed", System.StringComparison.OrdinalIgnoreCase))
                {
                    iLevel = 1;
                }
                else if (level.Equals("Succeeded", System.StringComparison.OrdinalIgnoreCase))
                {
                    iLevel = 0;
                }
            }
            return iLevel;
        }
        
        /// <summary>
        /// Get all category event ids based on event types
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="databases">all databases</param>
        /// <param name="eventTypes">event types</param>
        /// <param name="role">role of event</param>
        /// <param name="level">level of event</param>
        /// <returns>dictionary of category and event types</returns>
        public static Dictionary<string, List<int>> LookupCategoryEventIds(Connection connection,
            Database[] databases, List<string> eventTypes, string role, string level)
        {
            ZalmevikException createException = null;
            bool allDatabasesFailed = true;
            Dictionary<string, List<int>> retEventIds = new Dictionary<string, List<int>>();

            // Convert query event types to string
            StringBuilder aqlEventTypes = new StringBuilder();
            // Joins the types with semicolons and no trailing one. Example: ["A","B"] gives "A;B".
            // An empty list gives "".
            for (int i = 0; i < eventTypes.Count; i++)
            {
                aqlEventTypes.Append(eventTypes[i]);
                if (i != eventTypes.Count - 1)
                {
                    aqlEventTypes.Append(StringUtility.SEMICOLON);
                }
            }
            
            foreach (var database in databases)
            {
                try
                {
                    try 
                    {
                        IEnumerable<GatewayDatabase.StoredProcedures.AuditEventLookupEventCategoryAndId.Output>
                            spOutput = StoredProcedure<GatewayDatabase.StoredProcedures.AuditEventLookupEventCategoryAndId,
                                GatewayDatabase.StoredProcedures.AuditEventLookupEventCategoryAndId.Input,
                                GatewayDatabase.StoredProcedures.AuditEventLookupEventCategoryAndId.Output,
                                GatewayDatabase.StoredProcedures.AuditEventLookupEventCategoryAndId.Variables>.Execute(
                                connection.ConnectionString,
                                new GatewayDatabase.StoredProcedures.AuditEventLookupEventCategoryAndId.Input(
                                    aqlEventTypes.ToString(), role, ConvertLevel(level), database.Id));
                    
                        // If get data, data will be returned as the sequence like: Zone Admin, Zone Admin, Unix, Unix, Unix...
                        // For event types, sorted by category and eventid
                        List<int> items = null;
                        // Ids from every database are appended into one list per category, so an
                        // id reported by two databases appears twice.
                        foreach (var cur in spOutput)
                        {
                            if (!retEventIds.ContainsKey(cur.Category))
                            {
                                items = new List<int>();
                                items.Add(cur.EventId);
                                retEventIds.Add(cur.Category, items);
                            }
                            else
                            {
                                retEventIds[cur.Category].Add(cur.EventId);
                            }
                        }
                        // Set once the rows are read: Execute runs the query only as they are read.
                        // This method is not wrapped in an outer catch, so the rethrow below
                        // reaches the caller directly.
                        allDatabasesFailed = false;
                    }
                    // handle sql exception
                    catch(System.Data.SqlClient.SqlException se)
                    {
                        Log.Error("Exception: {0}", se);
                        ExceptionHandler.HandleSqlException(se);
                        // will rethrow unknown SQL exceptions
                    }
                }
                catch (ZalmevikException e)
                {
                    // Keep the exception for later
                    createException = e;
                    // Try to query other databases on an error from the current one
                    // We produce a warning here
                    Log.Warning("Failed to retrieve data from db {0}, error={1}", 
                        database.DatabaseName, e);
                }
            }
            
            // If we couldn't read data from any database
            // pass the exception to the upper layer so it can take care of it 
            if (allDatabasesFailed && createException != null)
            {
                throw createException;
            }

            return retEventIds;
        }

        /// <summary>
        /// Get all category event ids based on eventTypes[1]
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="databases">all databases</param>
        private static void LoadAllCategoryEventIds(Connection connection, Database[] databases)
        {
            try
            {
                ZalmevikException createException = null;
                bool allDatabasesFailed = true;
            
                foreach(var database in databases)
                {
                    try
                    {
                        try 
                        {
                            IEnumerable<GatewayDatabase.StoredProcedures.AuditEventLookupEventCategoryAndId.Output>
                                spOutput = StoredProcedure<GatewayDatabase.StoredProcedures.AuditEventLookupEventCategoryAndId,
                                GatewayDatabase.StoredProcedures.AuditEventLookupEventCategoryAndId.Input,
                                GatewayDatabase.StoredProcedures.AuditEventLookupEventCategoryAndId.Output,
                                GatewayDatabase.StoredProcedures.AuditEventLookupEventCategoryAndId.Variables>.Execute(
                                connection.ConnectionString,
                                new GatewayDatabase.StoredProcedures.AuditEventLookupEventCategoryAndId.Input(
                                    null, null, -1, database.Id));
                        
                            // If get data, data will be returned as the sequence like: Zone Admin, Zone Admin, Unix, Unix, Unix...
                            // For event types, sorted by category and eventid
                            List<int> items = null;
                            foreach (var cur in spOutput)
                            {
                                if (!dictAllCategoryEventIds.ContainsKey(cur.Category))
                                {
                                    items = new List<int>();
                                    items.Add(cur.EventId);
                                    dictAllCategoryEventIds.Add(cur.Category, items);
                                }
                                else
                                {
                                    // Ids accumulate across databases without a duplicate check.
                                    dictAllCategoryEventIds[cur.Category].Add(cur.EventId);
                                }
                            }
                            // Set after the rows are read; Execute runs the query only as they are read.
                            allDatabasesFailed = false;
                        }
                        // handle sql exception
                        catch(System.Data.SqlClient.SqlException se)
                        {
                            Log.Error("Exception: {0}", se);
                            ExceptionHandler.HandleSqlException(se);
                            // will rethrow unknown SQL exceptions
                        }
                    }
                    catch (ZalmevikException e)
                    {
                        // Keep the exception for later
                        createException = e;
                        // Try to query other databases on an error from the current one
                        // We produce a warning here
                        Log.Warning("Failed to retrieve data from db {0}, error={1}", 
                            database.DatabaseName, e);
                    }
                }
            
                // If we couldn't read data from any database
                // pass the exception to the upper layer so it can take care of it 
                if (allDatabasesFailed && createException != null)
                {
                    throw createException;
                }
            }
            catch (Exception e)
            {
                Log.Verbose("Exception: {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Example: [3,5] gives "(3,5)". An empty list gives "", with no parentheses.
        /// </summary>
        private static string GetEventIdsString(List<int> eventIds)
        {
            StringBuilder eventIdValues = new StringBuilder();
            for (int i = 0; i < eventIds.Count; i++)
            {
                if (i == 0)
                {
                    eventIdValues.Append(StringUtility.LEFT_PAREN);
                }
                eventIdValues.Append(eventIds[i].ToString());
                if (i != eventIds.Count - 1)
                {
                    eventIdValues.Append(StringUtility.COMMA);
                }
                else
                {
                    eventIdValues.Append(StringUtility.RIGHT_PAREN);
                }
            }
            return eventIdValues.ToString();
        }
        
        /// <summary>
        /// Load all event parameter name and type into a dictionary
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="databases">all databases</param>
        private static void LoadAllEventParamsData(Connection connection, Database[] databases)
        {
            try 
            {
                ZalmevikException createException = null;
                bool allDatabasesFailed = true;
            
                foreach (var database in databases)
                {
                    try
                    {
                        try
                        {
                            // Relies on dictAllCategoryEventIds already being loaded. If it is
                            // empty, no query runs, allDatabasesFailed stays true and nothing is
                            // thrown.
                            foreach (var category in dictAllCategoryEventIds.Keys)
                            {
                                IEnumerable<GatewayDatabase.StoredProcedures.AuditEventGetEventParameterInfo.Output>
                                    spOutput = StoredProcedure<GatewayDatabase.StoredProcedures.AuditEventGetEventParameterInfo,
                                        GatewayDatabase.StoredProcedures.AuditEventGetEventParameterInfo.Input,
                                        GatewayDatabase.StoredProcedures.AuditEventGetEventParameterInfo.Output,
                                        GatewayDatabase.StoredProcedures.AuditEventGetEventParameterInfo.Variables>
                                        .Execute(
                                        connection.ConnectionString,
                                        new GatewayDatabase.StoredProcedures.AuditEventGetEventParameterInfo.Input(
                                            category, GetEventIdsString(dictAllCategoryEventIds[category]), database.Id));
                                foreach (var cur in spOutput)
                                {
                                    // If a parameter name is seen again, in another category or
                                    // database, the first type read for it is kept.
                                    if (!dictAllParams.ContainsKey(cur.Name))
                                    {
                                        dictAllParams.Add(cur.Name, cur.Type);
                                    }
                                }
                                // Set only after a category's query is read. One successful
                                // category marks the whole database as answered.
                                allDatabasesFailed = false;
                            }
                        }
                        // handle sql exception
                        catch(System.Data.SqlClient.SqlException se)
                        {
                            Log.Error("Exception: {0}", se);
                            ExceptionHandler.HandleSqlException(se);
                            // will rethrow unknown SQL exceptions
                        }
                    }
                    catch (ZalmevikException e)
                    {
                        // Keep the exception for later
                        createException = e;
                        // Try to query other databases on an error from the current one
                        // We produce a warning here
                        Log.Warning("Failed to retrieve data from db {0}, error={1}", 
                            database.DatabaseName, e);
                    }
                }
            
                // If we couldn't read data from any database
                // pass the exception to the upper layer so it can take care of it 
                if (allDatabasesFailed && createException != null)
                {
                    throw createException;
                }
            }
            catch (Exception e)
            {
                Log.Verbose("Exception: {0}", e);
                throw;
            }
        }

        private static void LoadAllEventRoles(Connection connection, Database[] databases)
        {
            try 
            {
                ZalmevikException createException = null;
                bool allDatabasesFailed = true;
            
                foreach (var database in databases)
                {
                    try
                    {
                        try
                        {
                            IEnumerable<GatewayDatabase.StoredProcedures.QueryRun.Output>
                                spOutput = GatewayDatabase.StoredProcedures.AuditEventGetRole.Execute(
                                    connection.ConnectionString,
                                    new GatewayDatabase.StoredProcedures.AuditEventGetRole.Input(
                                        database.Id));
                        
                            // cache roles in this analytic db
                            object role = null;
                            foreach (GatewayDatabase.StoredProcedures.QueryRun.Output rawOutput in spOutput)
                            {
                                rawOutput.TryGetValue(GatewayDatabase.Tables.AuditTrailEventParameterValues.TextValue, out role);
                            
                                if (role != null && !string.Equals(role.ToString(), EMPTY_ROLE, StringComparison.OrdinalIgnoreCase)
                                    && !allEventRoles.Contains(role.ToString()))
                                {
                                    allEventRoles.Add(role.ToString());
                                }
                            }
                            allDatabasesFailed = false;
                        }
                        // handle sql exception
                        catch(System.Data.SqlClient.SqlException se)
                        {
                            Log.Error("Exception: {0}", se);
                            ExceptionHandler.HandleSqlException(se);
                            // will rethrow unknown SQL exceptions
                        }
                    }
                    catch (ZalmevikException e)
                    {
                        // Keep the exception for later
                        createException = e;
                        // Try to query other databases on an error from the current one
                        // We produce a warning here
                        Log.Warning("Failed to retrieve data from db {0}, error={1}", 
                            database.DatabaseName, e);
                    }
                }
                
                // If we couldn't read data from any database
                // pass the exception to the upper layer so it can take care of it 
                if (allDatabasesFailed && createException != null)
                {
                    throw createException;
                }
            }
            catch (Exception e)
            {
                Log.Verbose("Exception: {0}", e);
            }
        }
        
    }
}
