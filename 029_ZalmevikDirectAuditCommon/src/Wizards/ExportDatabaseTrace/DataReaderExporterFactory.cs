extern alias gateway;
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;

namespace Zalmevik.DirectAudit.Common.Wizards.ExportDatabaseTrace
{
    /// <summary>
    /// Gives the exporter that writes a database's trace rows to the export file, by the file's
    /// extension (the wizard names every file with Wizard.SupportFileFormatExtension).
    /// </summary>
    public static class DataReaderExporterFactory
    {
        public static IDataReaderExporter Get(string filePath)
        {
            if (string.Equals(Path.GetExtension(filePath), Wizard.SupportFileFormatExtension, StringComparison.OrdinalIgnoreCase))
            {
                return new CsvDataReaderExporter(filePath);
            }
            throw new NotSupportedException(filePath);
        }

        /// <summary>
        /// Writes the reader's column names as the first line, then one comma-separated line per
        /// row; a value holding a comma, quote or line break is quoted.
        /// </summary>
        private class CsvDataReaderExporter : IDataReaderExporter
        {
            private readonly StreamWriter m_writer;
            private int m_fieldCount;

            public CsvDataReaderExporter(string filePath)
            {
                m_writer = new StreamWriter(filePath, false, Encoding.UTF8);
            }

            public void PrepareExport(SqlDataReader dataReader)
            {
                m_fieldCount = dataReader.FieldCount;
            }

            public void WriteHeader(SqlDataReader dataReader)
            {
                string[] names = new string[m_fieldCount];
                for (int i = 0; i < m_fieldCount; i++)
                {
                    names[i] = dataReader.GetName(i);
                }
                WriteLine(names);
            }

            public void Write(SqlDataReader dataReader)
            {
                string[] values = new string[m_fieldCount];
                for (int i = 0; i < m_fieldCount; i++)
                {
                    values[i] = dataReader.IsDBNull(i) ? string.Empty : Convert.ToString(dataReader.GetValue(i), CultureInfo.InvariantCulture);
                }
                WriteLine(values);
            }

            private void WriteLine(string[] values)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (i > 0)
                    {
                        m_writer.Write(',');
                    }
                    string value = values[i];
                    if (value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
                    {
                        value = "\"" + value.Replace("\"", "\"\"") + "\"";
                    }
                    m_writer.Write(value);
                }
                m_writer.WriteLine();
            }

            public void Dispose()
            {
                m_writer.Dispose();
            }
        }
    }
}
