using System;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Exports the rows of a data reader.
    /// </summary>
    public interface IDataReaderExporter : IDisposable
    {
        /// <summary>
        /// Prepares the export for the given reader.
        /// </summary>
        void PrepareExport(SqlDataReader dataReader);

        /// <summary>
        /// Writes the header for the given reader.
        /// </summary>
        void WriteHeader(SqlDataReader dataReader);

        /// <summary>
        /// Writes the current row of the given reader.
        /// </summary>
        void Write(SqlDataReader dataReader);
    }
}
