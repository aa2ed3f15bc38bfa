using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Zalmevik.Dravonex.Data;
using CsvHelper;
using NPOI.SS.UserModel;

namespace Zalmevik.Dravonex.Core.Utilities
{
    /// <summary>
    /// Utility methods for importing and exporting
    /// </summary>
    public static class ImportExport
    {
        /// <summary>
        /// Read a list of entities from Excel
        /// </summary>
        /// <param name="data">the Excel doc</param>
        /// <param name="limit">max row limit (excluded the header rows)</param>
        /// <param name="colMap">the colmap to use</param>
        /// <returns>list of entities</returns>
        public static List<DataEntity> ReadExcel(
            byte[] data,
            int limit,
            Dictionary<string, string> colMap = null
        )
        {
            // The stream is disposed once the rows are read, so the workbook must not be used
            // after this returns.
            using (var inputStream = new MemoryStream(data))
            {
                var workBook = WorkbookFactory.Create(inputStream);
                // A null column map becomes an empty one, so every header keeps its own name;
                // column types stay null and values are never converted.
                return ReadExcelInternal(workBook, limit, colMap ?? (new Dictionary<string, string>()));
            }
        }

        /// <summary>
        /// Read a list of entities from Excel using a custom ColMap and ColumnTypes
        /// </summary>
        /// <param name="data">the Excel doc</param>
        /// <param name="limit">max row limit (excluded the header rows)</param>
        /// <param name="colMap">the colmap to use</param>
        /// <param name="columnTypesMap">the columnTypes to use</param>
        /// <returns>list of entities</returns>
        public static List<DataEntity> ReadExcel(
            byte[] data,
            int limit,
            Dictionary<string, string> colMap,
            Dictionary<string, Type> columnTypesMap)
        {
            using (var inputStream = new MemoryStream(data))
            {
                var workBook = WorkbookFactory.Create(inputStream);
                // This overload passes colMap through unchanged, so a null map throws at the first
                // non-null cell.
                return ReadExcelInternal(workBook, limit, colMap, columnTypesMap);
            }
        }

        /// <summary>
        /// Read a list of entities from CSV
        /// </summary>
        /// <param name="data">the CSV contents</param>
        /// <param name="limit">max row limit (excluded the header rows)</param>
        /// <param name="colMap">the colmap to use</param>
        /// <returns>list of entities</returns>
        public static List<DataEntity> ReadCsv(
            byte[] data,
            int limit,
            Dictionary<string, string> colMap = null
        )
        {
            using (var inputStream = new MemoryStream(data))
            using (var reader = new StreamReader(inputStream))
            using (var csvFile = new CsvReader(reader))
            {
                // With no type map, every CSV value stays a trimmed string.
                return ReadCsvInternal(csvFile, limit, colMap ?? (new Dictionary<string, string>()), null);
            }
        }

        /// <summary>
        /// Read a list of entities from Csv using a custom ColMap and ColumnTypes
        /// </summary>
        /// <param name="data">the Excel doc</param>
        /// <param name="limit">max row limit (excluded the header rows)</param>
        /// <param name="colMap">the colmap to use</param>
        /// <param name="columnTypesMap">the columnTypes to use</param>
        /// <returns>list of entities</returns>
        public static List<DataEntity> ReadCsv(
            byte[] data,
            int limit,
            Dictionary<string, string> colMap,
            Dictionary<string, Type> columnTypesMap)
        {
            using (var inputStream = new MemoryStream(data))
            using (var reader = new StreamReader(inputStream))
            using (var csvFile = new CsvReader(reader))
            {
                // A null colMap is passed through here too, and fails at the first non-empty
                // value.
                return ReadCsvInternal(csvFile, limit, colMap, columnTypesMap);
            }
        }

        private static List<DataEntity> ReadExcelInternal(
            IWorkbook workBook,
            int limit,
            Dictionary<string, string> colMap,
            Dictionary<string, Type> columnTypesMap = null
        )
        {
            // Only the first sheet is read, and its row 0 is taken as the header row; a missing
            // header row throws.
            var sheet = workBook.GetSheetAt(0);
            var headerRow = sheet.GetRow(0);
            // Headers are indexed by ColumnIndex, so a gap in the header row leaves a null entry;
            // a non-text header cell breaks the lookup.
            var headers = Enumerable.Range(0, Math.Max(0, (int)headerRow.LastCellNum))
                .Select(i => headerRow.GetCell(i)?.StringCellValue).ToList();
            var resultRows = new List<DataEntity>();
            int lastRowIndex = sheet.LastRowNum;
            // LastRowNum is zero-based and inclusive, so the loop uses <= and starts at 1 to skip
            // the header.
            for (int rowIndex = 1; rowIndex <= lastRowIndex; rowIndex++)
            {
                var tmpData = new DataEntity();

                var rowSrc = sheet.GetRow(rowIndex);
                // Missing rows still add an empty entity, so the output keeps one entry for every
                // sheet row below the header.
                if (null != rowSrc)
                {
                    rowSrc.Cells
                        .Select(
                            cell =>
                            {
                                if (cell.ColumnIndex >= headers.Count || headers[cell.ColumnIndex] == null)
                                {
                                    return new KeyValuePair<string, object>(null, null);
                                }
                                object value = null;
                                switch (cell.CellType)
                                {
                                    case NPOI.SS.UserModel.CellType.Unknown:
                                    case NPOI.SS.UserModel.CellType.Blank:
                                    case NPOI.SS.UserModel.CellType.Error:
                                        value = null;
                                        break;

                                    case NPOI.SS.UserModel.CellType.Numeric:
                                        value = cell.NumericCellValue;
                                        break;

                                    case NPOI.SS.UserModel.CellType.String:
                                        value = cell.StringCellValue.Trim();
                                        // A string cell holding only whitespace counts as empty,
                                        // so it is dropped like a blank cell.
                                        if (value?.ToString() == String.Empty)
                                        {
                                            value = null;
                                        }
                                        break;

                                    case NPOI.SS.UserModel.CellType.Formula:
                                        switch (cell.CachedFormulaResultType)
                                        {
                                            case NPOI.SS.UserModel.CellType.Numeric:
                                                value = cell.NumericCellValue; // see https://stackoverflow.com/a/8826472
                                                break;

                                            case NPOI.SS.UserModel.CellType.String:
                                                // For a formula whose cached result is text, the
                                                // cached string is used rather than the formula
                                                // text.
                                                value = cell.RichStringCellValue.ToString().Trim();
                                                if (value?.ToString() == String.Empty)
                                                {
                                                    value = null;
                                                }
                                                break;

                                            default:
                                                // Any other cached result type, such as boolean or
                                                // error, yields the formula's source text instead of
                                                // a value.
                                                value = cell.CellFormula.Trim();
                                                if (value?.ToString() == String.Empty)
                                                {
                                                    value = null;
                                                }
                                                break;
                                        }
                                        break;

                                    case NPOI.SS.UserModel.CellType.Boolean:
                                        value = cell.BooleanCellValue;
                                        break;

                                    default:
                                        break;
                                }
                                // The type lookup uses the raw header, not the mapped name, so
                                // columnTypesMap must be keyed by the names in the file.
                                value = GetCorrectObject(headers[cell.ColumnIndex], value, columnTypesMap);

                                string name = headers[cell.ColumnIndex];
                                if (colMap.ContainsKey(name))
                                {
                                    name = colMap[name];
                                }
                                return new KeyValuePair<string, object>(name, value);
                            })
                        .Where(kv => kv.Value != null)
                        .ToList()
                        .ForEach(r => tmpData.Set(r.Key, r.Value));
                }

                // The check runs before the add, so limit + 1 data rows are accepted and the error
                // comes on the next row; for example, limit 2 allows 3 rows and throws on the 4th.
                if (resultRows.Count > limit)
                    throw new Exception("too many");

                resultRows.Add(tmpData);
            }

            return resultRows;
        }

        private static object GetCorrectObject(string columnName, object value, Dictionary<string, Type> columnTypes)
        {
            // A conversion happens only when a type is given for the column and the value's
            // runtime type differs; a value already of that type is returned as it is.
            if (value != null && columnTypes != null && columnTypes.ContainsKey(columnName) && value.GetType() != columnTypes[columnName])
            {
                try
                {
                    // The value is converted through its string form with the invariant culture;
                    // for example, an Excel numeric 3.0 becomes "3" and then int 3 when the column
                    // type is int.
                    return TypeDescriptor.GetConverter(columnTypes[columnName]).ConvertFromInvariantString(value.ToString());
                }
                catch
                {
                    // keep the raw value when it can't be converted
                }
            }
            return value;
        }

        private static DataEntity ConvertCsvRowToDataEntity(string[] row, string[] headers, Dictionary<string, string> colMap, Dictionary<string, Type> columnTypesMap = null)
        {
            var outDE = new DataEntity();
            for (int i = 0; i < row.Length; ++i)
            {
                var rawValue = row[i];
                if (rawValue == null)
                {
                    continue; // this means the file had fewer columns (acceptable)
                }
                rawValue = rawValue.Trim();
                // Empty fields and fields beyond the header count are skipped, so the record holds
                // only non-empty values that have a header.
                if (rawValue == string.Empty || i >= headers.Length)
                {
                    continue;
                }

                string name = headers[i];
                if (colMap.ContainsKey(name))
                {
                    name = colMap[name];
                }
                // As in Excel reading, types are looked up by the raw header, and the value is
                // stored under the mapped name.
                outDE.Set(name, GetCorrectObject(headers[i], rawValue, columnTypesMap));
            }
            return outDE;
        }

        private static List<DataEntity> ReadCsvInternal(
            CsvReader reader,
            int limit,
            Dictionary<string, string> colMap,
            Dictionary<string, Type> columnTypesMap = null
        )
        {
            string[] row = null;
            var resultRows = new List<DataEntity>();

            int rowCount = 0;
            // CsvReader takes the first record as the header row, so the rows read here and
            // counted against the limit are data rows only.
            // CsvHelper 3+ no longer takes the header row on the first Read by itself.
            if (reader.Read())
                reader.ReadHeader();
            while (reader.Read())
            {
                row = reader.Context.Record;
                resultRows.Add(ConvertCsvRowToDataEntity(row, reader.Context.HeaderRecord, colMap, columnTypesMap));
                ++rowCount;

                // The row is added before the check, so exactly limit rows are allowed and the
                // next one throws.
                if (rowCount > limit)
                {
                    throw new Exception("too many");
                }
            }

            return resultRows;
        }
    }
}
