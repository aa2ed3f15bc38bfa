namespace Zalmevik.Server.Audit {

extern alias gateway;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Common.SqlClr;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

/// <summary>
///     This is a helper class to operate database, so encapsulate the operations here
/// </summary>
public class DatabaseHelper {
    /// <summary>
    ///     List of the databases in the current audit store
    /// </summary>
    private List<AuditStoreDatabase> m_databases;

    /// <summary>
    ///     List of the audit stores, it should has only one item
    /// </summary>
    private List<AuditStore> m_auditStores;

    /// <summary>
    ///     List of session metadatas through all audit store databases
    /// </summary>
    private List<SessionMetaData> m_sortedMetadatas;

    /// <summary>
    ///     Database id (unique identity across all databases) list which has chronological order
    /// </summary>
    private List<Guid> m_databaseHistoryIds;

    /// <summary>
    ///     List of sorted metadatas which has data, that is, which contains [MinSequence, MaxSequence] or [MinTimeStamp, MaxTimeStamp]
    /// </summary>
    private IEnumerable<SessionMetaData> m_sortedWithDataMetadataList;

    /// <summary>
    ///     Session id
    /// </summary>
    private Guid sessionId = Guid.Empty;

    /// <summary>
    ///     Simplified construtor function for a session outside audit store. It will get sessions from all audit stores if auditStoreId is -1
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="auditStoreId">Audit store id, it is mandatory, use -1 if you want to get sessions from all audit stores</param>
    /// <param name="sessionId">Session id</param>
    public DatabaseHelper(string connectionString, int auditStoreId, Guid sessionId) {
        Initialize(connectionString, auditStoreId, sessionId);
    }

    /// <summary>
    ///     Get databaseIds by matching the sequence to get the accurately video data
    /// </summary>
    public List<int> AuditStoreDatabaseIds { get { return m_sortedWithDataMetadataList.Select(metaData => metaData.Database.Id).ToList(); } }

    /// <summary>
    ///     Get auditstore
    /// </summary>
    public List<AuditStore> AuditStores {
        get {
            // Only audit stores that own one of the listed databases are returned. Distinct
            // removes the repeats produced by the join when a store owns several databases.
            return
                m_auditStores.Join(m_databases, s => s.Id, d => d.AuditStoreId, (s, d) => s).Distinct()
                    .ToList();
        }
    }

    /// <summary>
    ///     Audit store databases id(guid) history including deathed database
    /// </summary>
    public List<Guid> AuditStoreDatabaseHistoryIds {
        get {
            return m_databaseHistoryIds;
        }
    }

    /// <summary>
    ///     Which player type is for this session
    /// </summary>
    public PlayerType PlayerType { get; private set; }

    /// <summary>
    ///     Wether the session has completed its data
    /// </summary>
    public SessionDataStatus SessionDataStatus { get; private set; }

    /// <summary>
    ///     Desktop info for windows session
    /// </summary>
    public List<DesktopTimeSpan> DesktopSpans { get; private set; }

    /// <summary>
    ///     Initialize database information
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="auditStoreId">Audit store id, it is mandatory, use -1 if you want to get sessions from all audit stores</param>
    /// <param name="sessionId">Session id</param>
    public void Initialize(string connectionString, int auditStoreId, Guid sessionId) {
        this.sessionId = sessionId;

        // The status starts as DataNotFound. Any path that returns early without setting it leaves
        // this value.
        this.SessionDataStatus = SessionDataStatus.DataNotFound;

        m_databaseHistoryIds = this.GetDatabaseHistoryIds(connectionString, auditStoreId);

        // The history ids must be loaded first, because DataCheck uses them through
        // CheckIsSessionDisconnected.
        GetAuditStoreDatabases(connectionString, auditStoreId, sessionId, false);

        // If a session exists, but it's not a valid video session, return.
        if (this.SessionDataStatus == SessionDataStatus.NoAuditStoreDatabaseAvailable ||
            this.SessionDataStatus == SessionDataStatus.DataNotFound ||
            this.SessionDataStatus == SessionDataStatus.NoDataIsCapturedForThisSessionYet ||
            this.SessionDataStatus == SessionDataStatus.SessionDoesNotExist ||
            this.SessionDataStatus == SessionDataStatus.SessionAccessProhibited) {
            return;
        }

        // Audit stores are loaded only when setup succeeded. On every other status, AuditStores
        // cannot be used.
        GetAuditStores(connectionString);
    }

    /// <summary>
    ///     Initialize database information
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="auditStoreId">Audit store id, it is mandatory, use -1 if you want to get sessions from all audit stores</param>
    /// <param name="sessionId">Session id</param>
    /// <param name="forEvents">for session events</param>
    public void Initialize(string connectionString, int auditStoreId, Guid sessionId, bool forEvents) {
        this.sessionId = sessionId;

        this.SessionDataStatus = SessionDataStatus.DataNotFound;

        m_databaseHistoryIds = this.GetDatabaseHistoryIds(connectionString, auditStoreId);

        GetAuditStoreDatabases(connectionString, auditStoreId, sessionId, forEvents);

        // If a session exists, but it's not a valid video session, return.
        if (this.SessionDataStatus == SessionDataStatus.NoAuditStoreDatabaseAvailable ||
            this.SessionDataStatus == SessionDataStatus.DataNotFound ||
            this.SessionDataStatus == SessionDataStatus.NoDataIsCapturedForThisSessionYet ||
            this.SessionDataStatus == SessionDataStatus.SessionDoesNotExist ||
            this.SessionDataStatus == SessionDataStatus.SessionAccessProhibited) {
            return;
        }

        GetAuditStores(connectionString);
    }

    /// <summary>
    ///     Get audit store list
    /// </summary>
    /// <param name="connectionString"></param>
    public void GetAuditStores(string connectionString) {
        // Get Audit Store list
            m_auditStores =
                (StoredProcedure<AuditStoreListV3, AuditStoreListV3.Input, AuditStoreListV3.Output, AuditStoreListV3.Variables>.Execute(
                connectionString, new AuditStoreListV3.Input())).Select(output => new AuditStore(output)).ToList();
    }

    /// <summary>
    ///     Gets ids of databases which contains specified range of sequence
    /// </summary>
    /// <param name="from">Start from this sequence, null means from the first</param>
    /// <param name="to">Until this sequence, null means until the last</param>
    /// <param name="beginTimeStamp">1.6.x unix session does not have sequences</param>
    /// <returns>Ids of databases</returns>
    public List<int> GetDatabaseIdsForUnixSession(int? from, int? to, long? beginTimeStamp) {
        var ids = new List<int>();

        foreach (var metaData in m_sortedWithDataMetadataList) {
            int? minSequence = metaData.MinSequence;
            int? maxSequence = metaData.MaxSequence;
            long? minTimeStamp = metaData.MinTimeStamp;
            long? maxTimeStamp = metaData.MaxTimeStamp;

            if (from != null && to != null) {
                // A database is skipped when its sequence range cannot overlap the requested
                // range. A side that is null is not tested.
                if (maxSequence.HasValue && from > maxSequence && from.HasValue && maxSequence.HasValue) {
                    continue;
                }

                // This skips databases that begin after the requested end.
                if (minSequence.HasValue && minSequence > to && minSequence.HasValue && to.HasValue) {
                    continue;
                }
            } else if (from == null && to != null) {
                if (minSequence.HasValue && minSequence > to && minSequence.HasValue && to.HasValue) {
                    continue;
                }
            } else if (from != null && to == null) {
                if (from > maxSequence && from.HasValue && maxSequence.HasValue) {
                    continue;
                }
            }

            // With a timestamp, only databases whose time range contains it are kept. A missing
            // bound is not tested.
            if (beginTimeStamp != null) {
                if (beginTimeStamp > maxTimeStamp && beginTimeStamp.HasValue && maxTimeStamp.HasValue) {
                    continue;
                } else if (minTimeStamp > beginTimeStamp && minTimeStamp.HasValue && beginTimeStamp.HasValue) {
                    continue;
                }
            }

            ids.Add(metaData.Database.Id);
        }

        // If nothing matches, every database with data is returned, so the caller always gets a
        // list to search.
        if (ids.Count < 1) {
            ids = this.AuditStoreDatabaseIds;
        }

        return ids;
    }

    /// <summary>
    ///     Gets ids of databases which contains specified range of sequence
    /// </summary>
    /// <param name="from">Start from this sequence, null means from the first</param>
    /// <param name="to">Until this sequence, null means until the last</param>
    /// <returns>Ids of databases</returns>
    public List<int> GetDatabaseIdsForUnixSession(int? from, int? to) {
        return this.GetDatabaseIdsForUnixSession(from, to, null);
    }

    /// <summary>
    ///     Gets ids of databases which contains specified sequence when the session is in progress.
    /// </summary>
    /// <param name="to">Until this sequence</param>
    /// <returns>Ids of databases which you want to search for</returns>
    public List<int> GetDatabaseIdsForUnixSession(int? to) {
        return this.GetDatabaseIdsForUnixSession(null, to, null);
    }

    /// <summary>
    ///     Gets ids of databases which you want to search for
    /// </summary>
    /// <param name="timeStamp">on the specified time stamp</param>
    /// <returns>Ids of databases</returns>
    public List<int> GetDatabaseIdsForUnixSession(long? timeStamp) {
        return this.GetDatabaseIdsForUnixSession(null, null, timeStamp);
    }

    /// <summary>
    ///     Gets start sequence of database ids.
    /// </summary>
    /// <param name="startTimeStamp">time stamp</param>
    /// <returns>Position of timestamp start database in databaseids</returns>
    public int GetStartDatabaseIdForWindowsSession(long startTimeStamp) {
        int index = 0;
        foreach (var metaData in m_sortedWithDataMetadataList) {
            if (metaData.MinTimeStamp != null && metaData.MaxTimeStamp != null) {
                // The result is a position in the list of parts with data, not a database id. A
                // part matches when the timestamp lies within its closed time range.
                if (startTimeStamp >= (long)metaData.MinTimeStamp &&
                    startTimeStamp <= (long)metaData.MaxTimeStamp) {
                    return index;
                } else {
                    index++;
                    continue;
                }
            }

            // A part with only a maximum time matches any earlier timestamp.
            if (metaData.MinTimeStamp == null && metaData.MaxTimeStamp != null) {
                if (startTimeStamp < (long)metaData.MaxTimeStamp) {
                    return index;
                } else {
                    index++;
                    continue;
                }
            }

            // A part with only a start time matches when the timestamp is later than that start
            // and the agent is still connected.
            if (metaData.MinTimeStamp != null && metaData.MinTimeStamp < startTimeStamp &&
                metaData.AgentConnected) {
                return index;
            }

            index++;
        }

        // When no part matches, the first position is returned.
        return 0;
    }

    /// <summary>
    ///     Get audit store information, primarily for database conection to record flag data.
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="auditStoreId">Audit store id, it is mandatory, use -1 if you want to get sessions from all audit stores</param>
    /// <param name="sessionId">Session id</param>
    /// <param name="forEvents">for session events</param>
    private void GetAuditStoreDatabases(string connectionString, int auditStoreId, Guid sessionId, bool forEvents) {
        // Get databases list
        // If auditStoreId is -1, get all the databases
        if (auditStoreId < 0) {
            this.m_databases =
                (StoredProcedure<AuditStoreDatabaseListAll, AuditStoreDatabaseListAll.Input, AuditStoreDatabaseListAll.Output, AuditStoreDatabaseListAll.Variables>.Execute(
                    connectionString, new AuditStoreDatabaseListAll.Input())).Select(database => new AuditStoreDatabase(database)).ToList();
        } else {
            this.m_databases =
                (StoredProcedure<AuditStoreDatabaseList, AuditStoreDatabaseList.Input, AuditStoreDatabaseList.Output, AuditStoreDatabaseList.Variables>.Execute(
                    connectionString, new AuditStoreDatabaseList.Input(auditStoreId))).Select(database => new AuditStoreDatabase(database)).ToList();
        }

        // No database is available
        if (this.m_databases.Count < 1) {
            this.SessionDataStatus = SessionDataStatus.NoAuditStoreDatabaseAvailable;
            return;
        }

        this.PlayerType = PlayerType.Unknown;

        foreach (AuditStoreDatabase database in this.m_databases) {
            try {
                // Targeted audit store may be unavailable or readonly, so fail the method when the last database reference fails.
                var summary = StoredProcedure<SessionGetSummaryV2, SessionGetSummaryV2.Input, SessionGetSummaryV2.Output, SessionGetSummaryV2.Variables>.ExecuteNonQuery(
                    connectionString, new SessionGetSummaryV2.Input(sessionId, database.Id));

                if (summary.SessionType == SessionType.Unix) {
                    this.PlayerType = PlayerType.UnixPlayer;
                } else {
                    this.PlayerType = PlayerType.WindowsPlayer;
                }

                // The first database that returns a summary fixes the player type, and the loop
                // ends. This status is provisional and is overwritten later in setup.
                this.SessionDataStatus = SessionDataStatus.DataIsCompleted;
                break;
            } catch (Exception ex) {
                // The outcome is decided by matching text in the exception message. A not-found
                // message keeps trying the remaining databases. A permission message stops the
                // loop at once. Any other error is logged and the next database is tried.
                if (ex.Message.IndexOf("Cannot find session by id") != -1) {
                    Log.Verbose("Session {0} does not exist - {1}", sessionId, ex);
                    this.SessionDataStatus = SessionDataStatus.SessionDoesNotExist;
                } else if (ex.Message.IndexOf("You have no permission to read this session") != -1) {
                    Log.Verbose("Session {0} cannot be accessed under current user's context. {1}", sessionId, ex.Message);
                    this.SessionDataStatus = SessionDataStatus.SessionAccessProhibited;
                    break;
                } else {
                    Log.Verbose("Failed to retrieve player type from db {0}, error={1}", database.Name, ex);
                }
            }
        }

        // A "not found" result stops setup unless a later database had already established a Unix
        // type. For Unix sessions, setup continues anyway.
        if (this.PlayerType != PlayerType.UnixPlayer && this.SessionDataStatus == SessionDataStatus.SessionDoesNotExist) {
            return;
        }

        // Unsupported session type
        if (this.PlayerType == PlayerType.Unknown) {
            // A permission failure is kept as the reported status rather than being masked as
            // "data not found".
            if (this.SessionDataStatus != SessionDataStatus.SessionAccessProhibited) {
                this.SessionDataStatus = SessionDataStatus.DataNotFound;
            }
            return;
        }

        var metadatas = new List<SessionMetaData>();
        UnauthorizedException ue = null;
        // get session metadata
        foreach (AuditStoreDatabase database in this.m_databases) {
            try {
                if (PlayerType.WindowsPlayer == this.PlayerType) {
                    // Databases of Type 2 are skipped for Windows sessions. The same skip is
                    // repeated in every Windows loop here.
                    if (database.Type == 2) {
                        continue;
                    }

                    if (forEvents) {
                        //for windows session
                        var metaWinData = this.GetWinSessionMetaData2(connectionString, sessionId, database.Id);
                        if (null != metaWinData) {
                            metadatas.Add(new WindowsSessionMetaData(database, (WindowsSessionGetMetadata2.Output)metaWinData));
                        }
                    } else //for windows session
                    {
                        var metaWinData = this.GetWinSessionMetaData(connectionString, sessionId, database.Id);
                        if (null != metaWinData) {
                            metadatas.Add(new WindowsSessionMetaData(database, (WindowsSessionGetMetadata.Output)metaWinData));
                        }
                    }
                } else if (forEvents) {
                    //for Unix session
                    var metaUnixData = this.GetUnixSessionMetaData2(connectionString, sessionId, database.Id);
                    if (null != metaUnixData) {
                        metadatas.Add(new UnixSessionMetaData(database, (UnixSessionGetMetadata2.Output)metaUnixData));
                    }
                } else //for Unix session
                {
                    var metaUnixData = this.GetUnixSessionMetaData(connectionString, sessionId, database.Id);
                    if (null != metaUnixData) {
                        metadatas.Add(new UnixSessionMetaData(database, (UnixSessionGetMetadata.Output)metaUnixData));
                    }
                }
            } catch (UnauthorizedException unauthEx) {
                Log.Warning("Failed to retrieve session metadata from db {0}, error={1}", database.Name, unauthEx);
                // Only the last unauthorized error is kept. It is rethrown only if no usable
                // metadata is found.
                ue = unauthEx;
            } catch (ZalmevikException ex) {
                Log.Warning("Failed to retrieve session metadata from db {0}, error={1}", database.Name, ex);
            }
        }

        this.m_sortedMetadatas = GetSortedMetadatas(metadatas);

        if (forEvents) {
            // The event path keeps every part, including ones without sequences.
            this.m_sortedWithDataMetadataList = this.m_sortedMetadatas;
        } else {
            // Outside the event path, parts with no MinSequence hold no recorded data. They are
            // left out of the list used for database lookups. DataCheck still walks the full
            // sorted list.
            this.m_sortedWithDataMetadataList = this.m_sortedMetadatas.Where(metaData => metaData.MinSequence != null);
        }

        // When no part has data, an UnauthorizedException caught earlier is rethrown instead of
        // being reported as a status. Without one, the event flag on the first database decides
        // between "nothing captured yet" and "not available".
        if (this.m_sortedWithDataMetadataList.Count() < 1) {
            if (ue != null) {
                throw ue;
            } else if (this.IsAuditSession(connectionString, sessionId, this.m_databases[0].Id)) {
                this.SessionDataStatus = SessionDataStatus.NoDataIsCapturedForThisSessionYet;
                return;
            } else {
                this.SessionDataStatus = SessionDataStatus.DoNotAudit;
                return;
            }
        }

        // can not handle two audit store environment due to parameter of the ui
        if (this.m_sortedMetadatas.Select(md => md.Database.AuditStoreId).Distinct().Count() > 1) {
            this.SessionDataStatus = SessionDataStatus.MultipleAuditStoreAvailable;
            return;
        }

        // DesktopSpans is reset on every call and filled only for Windows sessions. Unix sessions
        // get an empty list.
        this.DesktopSpans = new List<DesktopTimeSpan>();
        if (PlayerType.WindowsPlayer == this.PlayerType) {
            //get audit desktop timespan
            foreach (AuditStoreDatabase database in this.m_databases) {
                try {
                    if (database.Type == 2) {
                        continue;
                    }
                    this.DesktopSpans.AddRange(this.GetUnAuditDesktopChangeTime(connectionString, sessionId, database.Id));
                } catch (ZalmevikException ex) {
                    Log.Warning("Failed to retrieve session desktop from db {0}, error={1}", database.Name, ex);
                }
            }
        }

        // The final status depends only on DataCheck, which overrides the provisional status set
        // earlier.
        this.SessionDataStatus = this.DataCheck() ? SessionDataStatus.DataIsCompleted : SessionDataStatus.SomeDataIsMissing;
    }

    /// <summary>
    ///     whether the session is auditable
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="sessionid">Session guid</param>
    /// <param name="databaseId">Audit database id</param>
    /// <returns>true /false w</returns>
    private bool IsAuditSession(string connectionString, Guid sessionid, int databaseId) {
        bool IsAudit = true;
        if (PlayerType.WindowsPlayer == this.PlayerType) //for windows session
        {
            foreach (AuditStoreDatabase database in this.m_databases) {
                try {
                    if (database.Type == 2) {
                        continue;
                    }

                    try {
                        var events = StoredProcedure<WindowsSessionGetEventsV2_1, WindowsSessionGetEventsV2_1.Input, WindowsSessionGetEventsV2_1.Output, WindowsSessionGetEventsV2_1.Variables>.Execute(
                                connectionString, new WindowsSessionGetEventsV2_1.Input(sessionid, database.Id));
                        foreach (var eventData in events) {
                            // Only the first event row from the first readable database decides
                            // the answer. A null IsAudit flag counts as audited. If there are no
                            // rows anywhere, or the session is not Windows, the result is true.
                            IsAudit = eventData.IsAudit ?? true;
                            return IsAudit;
                        }
                    } catch (SqlException sqlEx) {
                        this.HandleSqlException(sqlEx);
                    }
                } catch (ZalmevikException ex) {

                    Log.Warning("Failed to retrieve session events from db {0}, error={1}", database.Name, ex);
                }
            }
        }

        return IsAudit;
    }

    /// <summary>
    ///     Sort the sessionMetadatas by min sequence
    /// </summary>
    /// <param name="sessionMetadatas">
    /// </param>
    /// <returns>
    /// </returns>
    private List<SessionMetaData> GetSortedMetadatas(List<SessionMetaData> sessionMetadatas) {
        // OrderBy on a nullable int puts null MinSequence values first.
        var metadatasWithMinSequence = sessionMetadatas.OrderBy(a => a.MinSequence);
        List<SessionMetaData> RecordList = new List<SessionMetaData>();

        // If any part lacks a MinSequence, the result is regrouped. First come the parts whose
        // agent is disconnected and whose end time is null. Then come the parts whose agent is
        // connected or that have an end time. Each group keeps its MinSequence order. The two
        // filters are exact opposites, so every part appears exactly once.
        if (metadatasWithMinSequence.Where(a => a.MinSequence == null).Count() > 0) {
            var metatDatasWithoutMinSequenceAndNotConnectedAgent = metadatasWithMinSequence.Where(a => a.AgentConnected == false && a.EndTime == null);

            if (metatDatasWithoutMinSequenceAndNotConnectedAgent.Count() > 0) {
                RecordList.AddRange(metatDatasWithoutMinSequenceAndNotConnectedAgent.ToList());
            }

            var metatDatasWithoutMinSequenceAndConnectedAgent = metadatasWithMinSequence.Where(a => a.AgentConnected == true || a.EndTime != null);

            if (metatDatasWithoutMinSequenceAndConnectedAgent.Count() > 0) {
                RecordList.AddRange(metatDatasWithoutMinSequenceAndConnectedAgent);
            }
        } else {
            RecordList = metadatasWithMinSequence.ToList();
        }

        return RecordList;
    }

    /// <summary>
    ///     Gets  databases history id, include current and death 
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="auditStoreId">Audit store id, it is mandatory, use -1 if you want to get sessions from all audit stores</param>
    /// <returns>Databases guid including death</returns>
    private List<Guid> GetDatabaseHistoryIds(string connectionString, int auditStoreId) {
        // The ids are ordered by ActiveTime so that each database's successor is the next entry.
        return (StoredProcedure<AuditStoreActiveDatabaseHistoryList, AuditStoreActiveDatabaseHistoryList.Input, AuditStoreActiveDatabaseHistoryList.Output, AuditStoreActiveDatabaseHistoryList.Variables>.Execute(
                connectionString, new AuditStoreActiveDatabaseHistoryList.Input(auditStoreId))).OrderBy(a => a.ActiveTime).Select(a => a.Guid).ToList();
    }

    /// <summary>
    ///     check whether data is complete
    /// </summary>
    /// <returns></returns>
    private bool DataCheck() {
        int index = 0;
        int? previousMaxSequence = null;
        bool? existsFirstSequence = null;

        foreach (var metaData in this.m_sortedMetadatas) {
            if (index == 0) {
                // The first part must carry the head record, and its first sequence must match the
                // platform start value.
                if (!this.CheckIsFirst(metaData, ref existsFirstSequence, ref previousMaxSequence)) {
                    return false;
                }
            } else if (!this.CheckMiddle(metaData, ref existsFirstSequence, ref previousMaxSequence)) {
                return false;
            }

            // Only the last part is checked for a proper end. A single part is checked both as the
            // first part and as the last.
            if (index == this.m_sortedMetadatas.Count - 1) {
                if (!this.CheckIsLast(metaData)) {
                    return false;
                }
            }

            index++;
        }

        return true;
    }

    /// <summary>
    ///     Check does it exist the first sequence for the session metaData
    /// </summary>
    /// <param name="metaData">session meta data</param>
    /// <param name="existsFirstSequence">Exists the first sequence or not</param>
    private void CheckExistsFirstSequence(SessionMetaData metaData, ref bool? existsFirstSequence) {
        // Once a first sequence has been seen as correct, later parts never re-evaluate it. While
        // it is still null, the next part with a MinSequence decides it.
        if (existsFirstSequence != null && (bool)existsFirstSequence) {
            return;
        }

        if (metaData.MinSequence != null) {
            Log.Verbose("First sequence in the session: {0} is {1}", this.sessionId, metaData.MinSequence);
            if (metaData is UnixSessionMetaData) {
                // Unix sequences must begin at 1 to count as the first part of the session.
                existsFirstSequence = metaData.MinSequence == 1 ? true : false;
            } else if (metaData is WindowsSessionMetaData) {
                // Windows sequences must begin at 0 to count as the first part.
                existsFirstSequence = metaData.MinSequence == 0 ? true : false;
            }
        }
    }

    /// <summary>
    ///     Check middle part of the session metaDatas
    /// </summary>
    /// <param name="metaData">session meta data</param>
    /// <param name="existsFirstSequence">does it exist the first sequence</param>
    /// <param name="previousMaxSequence">previous max sequence</param>
    /// <returns>sequece is ok or not</returns>
    private bool CheckMiddle(SessionMetaData metaData, ref bool? existsFirstSequence, ref int? previousMaxSequence) {
        this.CheckExistsFirstSequence(metaData, ref existsFirstSequence);

        if (existsFirstSequence != null && !(bool)existsFirstSequence) {
            return false;
        }

        // Check continuousness of sequence
        if (metaData.MinSequence != null && previousMaxSequence != null) {
            // Parts must join with no gap or overlap. For example, if the previous MaxSequence is
            // 99, this part's MinSequence must be 100. Parts without a MinSequence skip this test.
            if (metaData.MinSequence.Value != (previousMaxSequence.Value + 1)) {
                Log.Warning("Sequences of the session: {0} are not continuous.", this.sessionId);
                return false;
            }
        }

        // A part with no MaxSequence leaves the previous value in place. The next part is then
        // compared with the last known maximum.
        if (metaData.MaxSequence != null) {
            previousMaxSequence = metaData.MaxSequence;
        }

        return true;
    }

    /// <summary>
    ///     Check first part of the session metaDatas
    /// </summary>
    /// <param name="metaData">session meta data</param>
    /// <param name="existsFirstSequence">does it exist the first sequence</param>
    /// <param name="previousMaxSequence">previous max sequence</param>
    /// <returns>is ok or not</returns>
    private bool CheckIsFirst(SessionMetaData metaData, ref bool? existsFirstSequence, ref int? previousMaxSequence) {
        if (!metaData.IsHeadRecord) {
            Log.Warning("The session: {0} has no head record.", this.sessionId);
            return false;
        }

        this.CheckExistsFirstSequence(metaData, ref existsFirstSequence);

        // Return false if first sequence is not right
        if (existsFirstSequence != null && !(bool)existsFirstSequence) {
            Log.Warning("First sequence in the session: {0} is not correct.", this.sessionId);
            return false;
        }

        if (metaData.MaxSequence != null) {
            previousMaxSequence = metaData.MaxSequence;
        }

        return true;
    }

    /// <summary>
    ///     Check last part of the session metaDatas
    /// </summary>
    /// <param name="metaData">session meta data</param>
    /// <returns>is ok or not</returns>
    private bool CheckIsLast(SessionMetaData metaData) {
        // If the part is not current session, check wether the session is actually closed but agent doesn't update the end information.
        if (metaData.AgentConnected == false) {
            // If the agent is disconnected and no end time is recorded, completeness depends on
            // whether a later database in the history is still attached.
            if (metaData.EndTime == null) {
                return this.CheckIsSessionDisconnected(metaData.DatabaseGuid);
            }
        }

        return true;
    }

    /// <summary>
    ///     Check wether the session is disconnected
    /// </summary>
    /// <param name="databaseGuid">GUID of database</param>
    /// <returns>is ok or not</returns>
    private bool CheckIsSessionDisconnected(Guid databaseGuid) {
        int thisDatabaseIndex = this.m_databaseHistoryIds.IndexOf(databaseGuid);
        // The history is ordered by ActiveTime, so the next entry is the database activated after
        // this one. If the GUID is unknown or is the last entry, the part counts as complete.
        if (thisDatabaseIndex >= 0 && thisDatabaseIndex + 1 < this.m_databaseHistoryIds.Count) {
            // Not the last database
            Guid nextDatabaseGuid = this.m_databaseHistoryIds[thisDatabaseIndex + 1];

            // Next database is already deleted
            if (this.m_databases.FindIndex(database => database.Guid == nextDatabaseGuid) < 0) {
                Log.Warning("Session: {0}, Audit Store Database which containing the end part is detached.", this.sessionId);
                return false;
            }

            Log.Verbose("Can find next database in AuditStoreDatabase->The session: {0} is actually being disconnected.", this.sessionId);
            return true;
        } else {
            // Last database
            Log.Verbose("Can find next database in active history list->The session: {0} is actually being disconnected.", this.sessionId);
            return true;
        }
    }

    /// <summary>
    ///     Get win session meta data
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="sessionId">session guid</param>
    /// <param name="databaseId">database id</param>
    /// <returns>Session metadata, or null if not found</returns>
    private WindowsSessionGetMetadata.Output? GetWinSessionMetaData(string connectionString, Guid sessionId, int databaseId) {
        try {
            WindowsSessionGetMetadata.Output winMetaData = StoredProcedure<WindowsSessionGetMetadata, WindowsSessionGetMetadata.Input, WindowsSessionGetMetadata.Output, WindowsSessionGetMetadata.Variables>.ExecuteNonQuery(
                      connectionString, new WindowsSessionGetMetadata.Input(sessionId, databaseId));
            // A result without Exists set is turned into null. Callers then skip that database
            // instead of adding empty metadata.
            if (winMetaData.Exists)
                return winMetaData;

        } catch (SqlException sqlEx) {
            // SQL errors go to the shared handler. Whether it throws decides if the caller's catch
            // blocks run.
            this.HandleSqlException(sqlEx);
        }

        return null;
    }

    /// <summary>
    ///     Get win session meta data2
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="sessionId">session guid</param>
    /// <param name="databaseId">database id</param>
    /// <returns>Session metadata, or null if not found</returns>
    private WindowsSessionGetMetadata2.Output? GetWinSessionMetaData2(string connectionString, Guid sessionId, int databaseId) {
        try {
            WindowsSessionGetMetadata2.Output winMetaData = StoredProcedure<WindowsSessionGetMetadata2, WindowsSessionGetMetadata2.Input, WindowsSessionGetMetadata2.Output, WindowsSessionGetMetadata2.Variables>.ExecuteNonQuery(
                      connectionString, new WindowsSessionGetMetadata2.Input(sessionId, databaseId));
            if (winMetaData.Exists)
                return winMetaData;

        } catch (SqlException sqlEx) {
            this.HandleSqlException(sqlEx);
        }

        return null;
    }

    /// <summary>
    ///     Get unix session meta data
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="sessionId">session guid</param>
    /// <param name="databaseId">database id</param>
    /// <returns>Session metadata, or null if not found</returns>
    private UnixSessionGetMetadata.Output? GetUnixSessionMetaData(string connectionString, Guid sessionId, int databaseId) {
        try {
            UnixSessionGetMetadata.Output unixMetaData = StoredProcedure<UnixSessionGetMetadata, UnixSessionGetMetadata.Input, UnixSessionGetMetadata.Output, UnixSessionGetMetadata.Variables>.ExecuteNonQuery(
                      connectionString, new UnixSessionGetMetadata.Input(sessionId, databaseId));
            if (unixMetaData.Exists)
                return unixMetaData;
        } catch (SqlException sqlEx) {
            this.HandleSqlException(sqlEx);
        }

        return null;
    }

    /// <summary>
    ///     Get unix session meta data
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="sessionId">session guid</param>
    /// <param name="databaseId">database id</param>
    /// <returns>Session metadata, or null if not found</returns>
    private UnixSessionGetMetadata2.Output? GetUnixSessionMetaData2(string connectionString, Guid sessionId, int databaseId) {
        try {
            UnixSessionGetMetadata2.Output unixMetaData = StoredProcedure<UnixSessionGetMetadata2, UnixSessionGetMetadata2.Input, UnixSessionGetMetadata2.Output, UnixSessionGetMetadata2.Variables>.ExecuteNonQuery(
                      connectionString, new UnixSessionGetMetadata2.Input(sessionId, databaseId));
            if (unixMetaData.Exists)
                return unixMetaData;
        } catch (SqlException sqlEx) {
            this.HandleSqlException(sqlEx);
        }

        return null;
    }

    /// <summary>
    ///     Get desktop change time list
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="sessionId">session guid</param>
    /// <param name="databaseId">database id</param>
    /// <returns>desktop change time list</returns>
    public List<DesktopTimeSpan> GetUnAuditDesktopChangeTime(string connectionString, Guid sessionId, int databaseId) {
        bool isFirstDesktopTimeSpan = true;
        Guid desktopGuid = Guid.Empty;
        var retData = new List<DesktopTimeSpan>();
        var desktops = StoredProcedure<DesktopTimeSpanGet, DesktopTimeSpanGet.Input, DesktopTimeSpanGet.Output, DesktopTimeSpanGet.Variables>.Execute(
            connectionString, new DesktopTimeSpanGet.Input(sessionId, databaseId));
        DesktopTimeSpan timeSpan = new DesktopTimeSpan();

        try {
            foreach (var resultSet in desktops) {
                if (isFirstDesktopTimeSpan) {
                    // The first span always starts at 0, whatever the first row's timestamp is.
                    // This way timestamps before the first desktop change still land in a span.
                    timeSpan.Start = 0;
                    timeSpan.DesktopName = resultSet.DesktopName;
                    timeSpan.Audited = resultSet.Audited;
                    desktopGuid = resultSet.DesktopGuid;
                    isFirstDesktopTimeSpan = false;
                    continue;
                }

                // A new span starts when the audited flag flips, or when the desktop changes while
                // both the old and new rows are audited. A desktop change inside an unaudited
                // stretch stays in one span. For example, rows (A, audited), (B, audited) and (C,
                // unaudited) give three spans, while (C, unaudited) followed by (D, unaudited)
                // gives one.
                if (resultSet.Audited != timeSpan.Audited || resultSet.DesktopGuid != desktopGuid && resultSet.Audited && timeSpan.Audited) {
                    // The span ends exactly where the next one starts. Lookups use Start <= t <
                    // End, so a boundary timestamp belongs to the newer span.
                    timeSpan.End = resultSet.TimeStamp;
                    retData.Add(timeSpan);
                    timeSpan = new DesktopTimeSpan();
                    timeSpan.Start = resultSet.TimeStamp;
                    timeSpan.DesktopName = resultSet.DesktopName;
                    timeSpan.Audited = resultSet.Audited;
                    desktopGuid = resultSet.DesktopGuid;
                }
            }

            //Very Important: add the last one
            if (!isFirstDesktopTimeSpan) {
                // The last span stays open to long.MaxValue, so any later timestamp falls inside
                // it. If no rows come back, no span is added and the list stays empty.
                timeSpan.End = long.MaxValue;
                retData.Add(timeSpan);
            }
        } catch (SqlException sqlEx) {
            this.HandleSqlException(sqlEx);
        }

        return retData;
    }

    /// <summary>
    ///     whether the video is black currently and according info
    /// </summary>
    /// <param name="timestamp">current timestamp</param>
    /// <param name="desktopName">current desktop name</param>
    /// <param name="nextPlayPosition">the next position which is valid audit</param>
    /// <returns>true/false</returns>
    public bool IsShowBlack(long timestamp, out string desktopName, out long nextPlayPosition) {
        bool isShowBlack = false;
        nextPlayPosition = 0;
        desktopName = "<none>";

        if (PlayerType.WindowsPlayer == this.PlayerType) {
            int index;
            DesktopTimeSpan timeSpan = null;
            for (index = 0; index < this.DesktopSpans.Count; ++index) {
                timeSpan = this.DesktopSpans[index];
                // The spans come from each database in turn and are appended. The first span
                // containing the timestamp wins.
                if (timestamp >= timeSpan.Start && timestamp < timeSpan.End) {
                    isShowBlack = !timeSpan.Audited;
                    desktopName = this.DesktopSpans[index].DesktopName;
                    break;
                }
            }
            // Only an unaudited span that has a following span gets a jump target. That target is
            // the next span's Start.
            if (isShowBlack && index < this.DesktopSpans.Count - 1) {
                timeSpan = this.DesktopSpans[index + 1];
                nextPlayPosition = timeSpan.Start;
            }

            // Black is cleared when there is nowhere to jump to. This happens when the unaudited
            // span is the last one, or when the next start is 0 or less. In those cases playback
            // is not blanked.
            if (isShowBlack && nextPlayPosition <= 0) {
                isShowBlack = false;
            }
        }

        return isShowBlack;
    }

    /// <summary>
    ///     Get timespan index for frame
    /// </summary>
    /// <param name="timestamp">current video timestamp</param>
    /// <returns>timespan index</returns>
    public int GetTimeSpanIndexForFrame(long timestamp) {
        // The result is -1 when the timestamp is outside every span, or when the session is not
        // Windows.
        int retIndex = -1;
        DesktopTimeSpan timeSpan = null;

        if (PlayerType.WindowsPlayer == this.PlayerType) {
            for (int i = 0; i < this.DesktopSpans.Count; ++i) {
                timeSpan = this.DesktopSpans[i];
                if (timestamp >= timeSpan.Start && timestamp < timeSpan.End) {
                    return i;
                }
            }
        }

        return retIndex;
    }

    /// <summary>
    ///     Generate export file name by user and time
    /// </summary>
    /// <param name="userName">user the video audited</param>
    /// <param name="machineName">machine name</param>
    /// <param name="startTime">starttime of exported file</param>
    /// <param name="directory">export directory</param>
    /// <param name="prefix">file name prefix</param>
    /// <param name="extension">extension</param>
    /// <returns>file name</returns>
    public string GenerateFileName(String userName, string machineName, System.DateTime startTime, string directory, string prefix, string extension) {
        // Hyphens and underscores keep the time part free of characters that file names cannot
        // contain.
        string start = startTime.ToString("yyyy-MM-dd_HH-mm-ss");

        int num = 1;
        string fileNameBase = string.Format("{0}_{1}_{2}_{3}.{4}", prefix, userName, machineName, start, extension);
        // A counter is added until the name is free. For example, if Session_u_m_<time>.mp4
        // exists, the next name is Session_u_m_<time>_1.mp4, then _2, and so on. Another writer
        // could still take the name between this check and its own use.
        while (File.Exists(Path.Combine(directory, fileNameBase))) {
            fileNameBase = string.Format("{0}_{1}_{2}_{3}_{4}.{5}", prefix, userName, machineName, start, num++, extension);
        }

        return Path.Combine(directory, fileNameBase);
    }

    /// <summary>
    ///     Generate export file name by user and time
    /// </summary>
    /// <param name="userName">user the video audited</param>
    /// <param name="machineName">machine name</param>
    /// <param name="startTime">starttime of exported file</param>
    /// <param name="directory">export directory</param>
    /// <param name="extension">extension</param>
    /// <returns>file name</returns>
    public string GenerateFileName(String userName, string machineName, System.DateTime startTime, string directory, string extension) {
        return this.GenerateFileName(userName, machineName, startTime, directory, "Session", extension);
    }

    /// <summary>
    ///     Shorten input name, but make sure the short name is not empty
    /// </summary>
    /// <param name="name">Original name</param>
    /// <returns>Short name</returns>
    public string ShortenName(String name) {
        string shortName = string.Empty;
        if (!string.IsNullOrEmpty(name)) {
            int pos = name.IndexOf("@");

            // Ensure not empty here, it's a protection
            if (pos > 0) {
                shortName = name.Substring(0, pos);
            }

            // The dot rule applies only when there is no usable "@". For example, "bob@corp" gives
            // "bob", "host.corp" gives "host", and "@x.y" gives "@x". A name with neither
            // separator returns an empty string.
            if (pos <= 0) {
                pos = name.IndexOf(".");
                if (pos > 0) {
                    shortName = name.Substring(0, pos);
                }
            }
        }

        return shortName;
    }

    /// <summary>
    ///     Handle sql exception
    /// </summary>
    /// <param name="ex"> Sql exception</param>
    private void HandleSqlException(SqlException ex) {
        Log.Verbose("{0}", ex);

        ExceptionHandler.HandleSqlException(ex);
    }

    /// <summary>
    ///     Check whether session contains video data
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="auditStoreId">Audit store id</param>
    /// <param name="sessionGuid">Session Guid</param>
    /// <returns></returns>
    public bool SessionContainsVideoData(string connectionString, int auditStoreId, Guid sessionGuid) {
        SessionDataStatus sessionDataStatus = SessionDataStatus.DataIsCompleted;
        List<AuditStoreDatabase> auditStoreDatabases = new List<AuditStoreDatabase>();
        // Get databases list
        // If auditStoreId is -1, get all the databases
        if (auditStoreId < 0) {
            auditStoreDatabases =
                (StoredProcedure<AuditStoreDatabaseListAll, AuditStoreDatabaseListAll.Input, AuditStoreDatabaseListAll.Output, AuditStoreDatabaseListAll.Variables>.Execute(
                    connectionString, new AuditStoreDatabaseListAll.Input())).Select(database => new AuditStoreDatabase(database)).ToList();
        } else {
            auditStoreDatabases =
                (StoredProcedure<AuditStoreDatabaseList, AuditStoreDatabaseList.Input, AuditStoreDatabaseList.Output, AuditStoreDatabaseList.Variables>.Execute(
                    connectionString, new AuditStoreDatabaseList.Input(auditStoreId))).Select(database => new AuditStoreDatabase(database)).ToList();
        }

        if (auditStoreDatabases.Count < 1) {
            Log.Verbose("Found no audit store database.");
            return false;
        }

        var playerType =
            PlayerType.Unknown;

        foreach (AuditStoreDatabase database in auditStoreDatabases) {
            try {
                // Targeted audit store may be unavailable or readonly, so fail the method when the last database reference fails.
                var summary = StoredProcedure<SessionGetSummaryV2, SessionGetSummaryV2.Input, SessionGetSummaryV2.Output, SessionGetSummaryV2.Variables>.ExecuteNonQuery(
                    connectionString, new SessionGetSummaryV2.Input(sessionGuid, database.Id));

                // This check stops at the first database that returns a summary. If none does, the
                // type stays Unknown and no metadata is read, so the result is false.
                if (summary.SessionType == SessionType.Unix) {
                    playerType = PlayerType.UnixPlayer;
                } else {
                    playerType = PlayerType.WindowsPlayer;
                }

                break;
            } catch (Exception ex) {
                Log.Verbose("Failed to retrieve session type from db {0}, error={1}", database.Name, ex);
            }
        }

        if (playerType == PlayerType.Unknown) {
            Log.Verbose("Unknown session type");
        }

        // get session metadata
        var metadatas = new List<SessionMetaData>();
        foreach (var database in auditStoreDatabases) {
            try {
                if (PlayerType.WindowsPlayer == playerType) {
                    if (database.Type == 2) {
                        continue;
                    }

                    var metaWinData = this.GetWinSessionMetaData(connectionString, sessionGuid, database.Id);
                    if (null != metaWinData) {
                        metadatas.Add(new WindowsSessionMetaData(database, (WindowsSessionGetMetadata.Output)metaWinData));
                    }
                } else if (playerType == PlayerType.UnixPlayer) {
                    var metaUnixData = this.GetUnixSessionMetaData(connectionString, sessionGuid, database.Id);
                    if (null != metaUnixData) {
                        metadatas.Add(new UnixSessionMetaData(database, (UnixSessionGetMetadata.Output)metaUnixData));
                    }
                }
            } catch (UnauthorizedException unauthEx) {
                Log.Verbose("Failed to retrieve session metadata from db {0}, error={1}", database.Name, unauthEx);
            } catch (ZalmevikException ex) {
                Log.Verbose("Failed to retrieve session metadata from db {0}, error={1}", database.Name, ex);
            }
        }

        bool hasVideoData = false;
        foreach (var metadata in metadatas) {
            // Any part with a MinSequence counts as video data.
            if (metadata.MinSequence.HasValue) {
                hasVideoData = true;
                Log.Verbose("Found video data for session {0}", sessionGuid);
                break;
            }
        }

        if (!hasVideoData) {
            sessionDataStatus = SessionDataStatus.DataNotFound;
        }

        metadatas.Clear();
        metadatas = null;
        auditStoreDatabases.Clear();
        auditStoreDatabases = null;

        return sessionDataStatus != SessionDataStatus.DataNotFound;
    }

    /// <summary>
    ///     Check whether session exists in the audit store
    /// </summary>
    /// <param name="connectionString">Connection string</param>
    /// <param name="auditStoreId">Audit store id</param>
    /// <param name="sessionGuid">Session Guid</param>
    /// <returns>result</returns>
    public bool IsSessionExists(string connectionString, int auditStoreId, Guid sessionGuid) {
        bool found = false;
        List<AuditStoreDatabase> auditStoreDatabases = new List<AuditStoreDatabase>();
        // Get databases list
        // If auditStoreId is -1, get all the databases
        if (auditStoreId < 0) {
            auditStoreDatabases =
                (StoredProcedure<AuditStoreDatabaseListAll, AuditStoreDatabaseListAll.Input, AuditStoreDatabaseListAll.Output, AuditStoreDatabaseListAll.Variables>.Execute(
                    connectionString, new AuditStoreDatabaseListAll.Input())).Select(database => new AuditStoreDatabase(database)).ToList();
        } else {
            auditStoreDatabases =
                (StoredProcedure<AuditStoreDatabaseList, AuditStoreDatabaseList.Input, AuditStoreDatabaseList.Output, AuditStoreDatabaseList.Variables>.Execute(
                    connectionString, new AuditStoreDatabaseList.Input(auditStoreId))).Select(database => new AuditStoreDatabase(database)).ToList();
        }

        if (auditStoreDatabases.Count < 1) {
            Log.Verbose("Found no audit store database.");
            return false;
        }

        foreach (AuditStoreDatabase database in auditStoreDatabases) {
            try {
                // Targeted audit store may be unavailable or readonly, so fail the method when the last database reference fails.
                var summary = StoredProcedure<SessionGetSummary, SessionGetSummary.Input, SessionGetSummary.Output, SessionGetSummary.Variables>.ExecuteNonQuery(
                    connectionString, new SessionGetSummary.Input(sessionGuid, database.Id));

                // The session counts as existing as soon as any database returns a summary. Errors
                // from a database are logged and the next one is tried.
                found = true;
                break;
            } catch (Exception ex) {
                Log.Verbose("Failed to retrieve session type from db {0}, error={1}", database.Name, ex);
                found = false;
            }
        }

        return found;
    }
    }
}
