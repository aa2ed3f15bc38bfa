/*
 * Declares a disposable exporter contract; each of its three methods receives the SqlDataReader
 * being exported.
 */
using System;
using System.Data.SqlClient;
using System.Data.Common;


namespace Zalmevik.DirectAudit.GatewayDatabase
{
    public interface IDataReaderExporter : IDisposable
    {
        void PrepareExport(SqlDataReader dataReader);

        void WriteHeader(SqlDataReader dataReader);

        void Write(SqlDataReader dataReader);
    }
}
