/*
 * Holds one alert's configuration, either supplied whole through the full constructor or read
 * lazily from the gateway database by id. Every property except Id calls LoadData before reading
 * or writing its field, so the first such access runs the AlertGet stored procedure once and fills
 * all fields together; later accesses use the cached values. The setters change only the fields of
 * this object.
 */
extern alias gateway;
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Properties;
using Zalmevik.DirectAudit.Common.SqlClr;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;


namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// Alert configuration
    /// </summary>
    public class Alert
    {
        #region Private fields

        private readonly Connection m_connection;
        private readonly int m_id;

        private string m_name;
        private string m_query;
        private string m_template;
        private AlertType m_type;
        private string m_createdBy;
        private DateTime m_createdOn;
        private bool m_enabled;
        private int m_eventID;

        /// <summary>
        /// Set by the full constructor or by a successful LoadData, and from then on it stops any
        /// further database reads. It stays false after a failed load, so the next property access
        /// tries again.
        /// </summary>
        private bool m_loaded;

        #endregion

        #region Constants

        /// <summary>
        /// Minimum alert processing interval
        /// </summary>
        public const int MIN_ALERT_PROCESSING_INTERVAL = 10;

        /// <summary>
        /// Default alert processing interval
        /// </summary>
        public const int DEFAULT_ALERT_PROCESSING_INTERVAL = 6;

        /// <summary>
        /// Default alert processing interval unit
        /// </summary>
        public const int DEFAULT_ALERT_PROCESSING_INTERVAL_UNIT = 1;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs the object with just ID. Data is lazy-loaded from the 
        /// database as required.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="id"></param>
        public Alert(Connection connection, int id)
        {
            m_connection = connection;
            // m_loaded is left false here, so the first access to any property other than Id
            // queries the database through this connection. The connection must therefore still be
            // usable at that point.
            m_id = id;
        }

        /// <summary>
        /// Constructs the object with all of its data already loaded.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="query"></param>
        /// <param name="template"></param>
        /// <param name="type"></param>
        /// <param name="createdBy"></param>
        /// <param name="createdOn"></param>
        /// <param name="enabled"></param>
        /// <param name="eventID"></param>
        public Alert(
            Connection connection,
            int id,
            string name,
            string query,
            string template,
            AlertType type,
            string createdBy,
            DateTime createdOn,
            bool enabled,
            int eventID)
        {
            m_connection = connection;
            m_id = id;
            m_name = name;
            m_query = query;
            m_template = template;
            m_type = type;
            m_createdBy = createdBy;
            m_createdOn = createdOn;
            m_enabled = enabled;
            m_eventID = eventID;
            // Marks the object as loaded, so its properties never query the database and the
            // values passed in are returned as they are.
            m_loaded = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The only property that does not call LoadData, so reading it never touches the database.
        /// </summary>
        public int Id 
        {
            get
            {
                return m_id;
            }
        }

        public string Name
        {
            get
            {
                // For example, reading Name on new Alert(connection, 7) runs AlertGet for id 7,
                // caches all eight fields, and then returns the name.
                LoadData();
                return m_name;
            }
            set
            {
                // The load runs before the assignment so that a lazy load triggered later cannot
                // overwrite the new value. Without it, setting Name and then reading Query would
                // load from the database and replace the assigned name.
                LoadData();
                m_name = value;
            }
        }

        public string Query
        {
            get
            {
                LoadData();
                return m_query;
            }
            set
            {
                LoadData();
                m_query = value;
            }
        }

        public string Template
        {
            get
            {
                LoadData();
                return m_template;
            }
            set
            {
                LoadData();
                m_template = value;
            }
        }

        public AlertType Type
        {
            get
            {
                LoadData();
                return m_type;
            }
            set
            {
                LoadData();
                m_type = value;
            }
        }

        public string CreatedBy
        {
            get
            {
                LoadData();
                return m_createdBy;
            }
            set
            {
                LoadData();
                m_createdBy = value;
            }
        }

        public DateTime CreatedOn
        {
            get
            {
                LoadData();
                return m_createdOn;
            }
            set
            {
                LoadData();
                m_createdOn = value;
            }
        }

        public bool Enabled
        {
            get
            {
                LoadData();
                return m_enabled;
            }
            set
            {
                LoadData();
                m_enabled = value;
            }
        }

        public int EventID
        {
            get
            {
                LoadData();
                return m_eventID;
            }
            set
            {
                LoadData();
                m_eventID = value;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Loads the alert details from the database.
        /// </summary>
        private void LoadData()
        {
            // Once loaded, the object keeps its in-memory values, including any changes made
            // through the setters.
            if (m_loaded)
                return;
            try
            {
                Log.Verbose("GatewayDatabase.AlertGet: {0} {1}", m_connection.ConnectionString, m_id);
                // The procedure returns its results in an Output object rather than as rows. Count
                // tells whether an alert with this id was found.
                AlertGet.Output alert = StoredProcedure<AlertGet, AlertGet.Input, AlertGet.Output, AlertGet.Variables>.ExecuteNonQuery(
                    m_connection.ConnectionString, new AlertGet.Input(m_id));
                Log.Verbose("GatewayDatabase.AlertGet result: {0} {1} {2} {3} {4} {5} {6} {7} {8}",
                    alert.Count, alert.Name, alert.Query, alert.Template, alert.Type, alert.CreatedBy, alert.CreatedOn, alert.Enabled, alert.EventID);

                // A Count of zero means no alert has this id. The ObjectNotFoundException is not a
                // SqlException, so the catch below lets it through to the property's caller, and
                // m_loaded stays false.
                if (alert.Count > 0)
                {
                    // The flag is set only in the found branch, so neither a missing alert nor a
                    // SQL failure is cached as loaded.
                    m_loaded = true;
                    m_name = alert.Name;
                    m_query = alert.Query;
                    m_template = alert.Template;
                    // The stored integer is cast to AlertType without any range check, so an
                    // undefined number passes through as is.
                    m_type = (AlertType)alert.Type;
                    m_createdBy = alert.CreatedBy;
                    m_createdOn = alert.CreatedOn;
                    m_enabled = alert.Enabled;
                    m_eventID = alert.EventID;
                }
                else
                {
                    throw new ObjectNotFoundException(Resources.ERROR_ALERT_NOT_FOUND);
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // The id and the connection string are logged so the failing lookup can be
                // identified. The exception is then passed to ExceptionHandler.HandleSqlException,
                // and the fields are left unchanged.
                Log.Error("Failed to get alert Id {0} Connection= {1} {2}", m_id, m_connection.ConnectionString, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        #endregion
    }
}
