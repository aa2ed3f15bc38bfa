using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.Common.SqlClr
{
    /// <summary>
    /// This class provides collection of static methods that are useful 
    /// when building SQL queries and statements.
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// Static database settings
        /// </summary>
        public static readonly Settings Settings = new Settings();

        /// <summary>
        /// Client embedded SQL connection that points to the same database the client's SQL operation
        /// is executing against.
        /// </summary>
        public const string CONTEXT_CONNECTION = "context connection=true";


        /// <summary>
        /// Database version
        /// </summary>
        public static readonly string EMBEDDED_DB_VERSION = "19.216.0.0";

        /// <summary>
        /// Whether ignore the version check between database and assembly.
        /// If so, SqlHelper won't pass the appropriate client version to SPs.
        /// </summary>
        private static readonly bool m_ignoreVersionCheck = false;
        /// <summary>
        /// Get whether ignore the version check between database and assembly.
        /// If so, SqlHelper won't pass the appropriate client version to SPs.
        /// </summary>
        public static bool IgnoreVersionCheck
        {
            get
            {
                return m_ignoreVersionCheck;
            }
        }

        /// <summary>
        /// Connection string of the connection a procedure runs in.
        /// </summary>
        public static string ContextConnectionString
        {
            get
            {
                return CONTEXT_CONNECTION;
            }
        }

        /// <summary>
        /// Table name in brackets, as Build writes a table type.
        /// </summary>
        public static string WrapTable(string table)
        {
            // Padded the same way Build pads names, so the result can be concatenated with Build
            // output.
            return " [" + table + "] ";
        }

        /// <summary>
        /// Table-qualified column name in brackets, as Build writes a column.
        /// </summary>
        public static string WrapColumn(string table, string column)
        {
            // E.g. WrapColumn("T", "C") -> " [T].[C] ".
            return " [" + table + "].[" + column + "] ";
        }

        #region Build SQL statement
        /// <summary>
        /// Builds SQL string that includes table, view, variable, column, properties, and other primitive metadata
        /// information without quotes.
        /// </summary>
        /// <param name="values">A sequence of the token to build SQL statement. The token can be the type,
        /// enumeration or primitive type.</param>
        /// <returns>SQL string representing the specified set of values.</returns>
        public static string Build(params object[] values)
        {
            // build SQL statement

            StringBuilder sql = new StringBuilder();

            // Each token is padded with spaces so neighbours never run together. A null token
            // matches no branch and throws below.
            foreach (object value in values)
            {
                if (value is Type)
                {
                    string tableName = null;
                    TableAttribute table = Attribute.GetCustomAttribute((Type)value, typeof(TableAttribute)) as TableAttribute;
                    if (table != null)
                    {
                        tableName = table.Name;
                    }

                    // Checked after TableAttribute, so a type carrying both is written with the
                    // view name.
                    ViewAttribute view = Attribute.GetCustomAttribute((Type)value, typeof(ViewAttribute)) as ViewAttribute;
                    if (view != null)
                    {
                        tableName = view.Name;
                    }

                    if (tableName == null)
                    {
                        throw new Exception("The type should have either TableAttribute or ViewAttribute defined");
                    }

                    sql.Append(" [" + tableName + "] ");
                }
                else if (value is String)
                {
                    // Strings go in as raw SQL text, not as quoted literals.
                    sql.Append(" " + value + " ");
                }
                else if (value is Enum)
                {
                    // try to extract object type from enumerator, and use variable or column attribute to determine
                    // variable and column way of referencing.

                    Type type = value.GetType();

                    // check if enumerator has variable attribute applied to it

                    VariableAttribute variable = Attribute.GetCustomAttribute(
                        type.GetField(value.ToString()), typeof(VariableAttribute)) as VariableAttribute;

                    // Variable is checked before Column, then Property, so the first attribute
                    // found on a member decides its form. A value with no named field, such as an
                    // undefined number or combined flags, makes GetField return null, and the
                    // attribute lookup then throws.
                    if (variable != null)
                    {
                        sql.Append(" @" + value + " ");
                        continue;
                    }

                    // check if enumerator has column attribute applied to it

                    ColumnAttribute column = Attribute.GetCustomAttribute(
                        type.GetField(value.ToString()), typeof(ColumnAttribute)) as ColumnAttribute;

                    if (column != null)
                    {
                        string tableName = null;
                        TableAttribute table = Attribute.GetCustomAttribute(type, typeof(TableAttribute)) as TableAttribute;
                        if (table != null)
                        {
                            tableName = table.Name;
                        }

                        ViewAttribute view = Attribute.GetCustomAttribute(type, typeof(ViewAttribute)) as ViewAttribute;
                        if (view != null)
                        {
                            tableName = view.Name;
                        }

                        // An enum type with neither TableAttribute nor ViewAttribute gives an
                        // unqualified column, e.g. " [Name] ".
                        if (tableName != null)
                        {
                            sql.Append(" [" + tableName + "].[" + value + "] ");
                        }
                        else
                        {
                            sql.Append(" [" + value + "] ");
                        }
                        continue;
                    }

                    PropertyAttribute property = Attribute.GetCustomAttribute(
                        type.GetField(value.ToString()), typeof(PropertyAttribute)) as PropertyAttribute;
                    
                    if (property != null)
                    {
                        // Property members are written as a string literal of the member name,
                        // e.g. " 'Name' ".
                        sql.Append(" '" + value + "' ");
                        continue;
                    }

                    // Plain members become their underlying number with no padding; the
                    // neighbouring tokens' spaces keep it apart.
                    sql.Append(System.Convert.ChangeType(value, ((Enum)value).GetTypeCode()));

                }
                else if (value is Guid)
                {
                    // Lowercase hyphenated Guid text in single quotes.
                    sql.Append(" '" + value.ToString() + "' ");
                }
                else if (value is byte[])
                {
                    // Binary goes in as an unquoted 0x literal.
                    sql.Append(" " + BytesToHexString((byte[])value) + " ");
                }
                else if (value is Int32)
                {
                    // Only Int32 and Int64 are accepted as numbers; short, decimal, bool and the
                    // rest reach the exception below.
                    sql.Append(" " + value.ToString() + " ");
                }
                else if (value is Int64) // additional support for Int64 (long) types
                {
                    sql.Append(" " + value.ToString() + " ");
                }
                else if (value is DateTime)
                {
                    // Whole seconds only. SQL Server reads this ISO 8601 form the same under any
                    // language or DATEFORMAT setting.
                    sql.Append(" '" + ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss",
                        CultureInfo.InvariantCulture) + "' ");
                }
                else
                {
                    throw new Exception("Failed to build SQL statement");
                }
            }

            return sql.ToString();
        }

        /// <summary>
        /// Builds SQL string that includes table, view, variable, column, properties, and other primitive metadata
        /// information without quotes. The item is separated by comma
        /// </summary>
        /// <param name="items">A sequence of the token to build SQL statement. The token can be the type,
        /// enumeration or primitive type.</param>
        /// <returns>SQL string representing list of values separated by comma</returns>
        public static string List(params object[] items)
        {
            List<String> list = new List<string>();
            foreach (object value in items)
            {
                // Each item is built alone, so one item cannot combine tokens. Two column enums
                // give " [T].[A] ,  [T].[B] ".
                list.Add(Build(value));
            }
            // No items gives an empty string.
            return string.Join(", ", list.ToArray());
        }

        #endregion

        #region Convert

        /// <summary>
        /// Builds SQL string that includes table, view, variable, column, properties, and other primitive metadata
        /// information without quotes.
        /// </summary>
        /// <param name="toType">The type to convert to</param>
        /// <param name="expression">The expression need to be converted</param>
        /// <returns>SQL string representing convert function call.</returns>
        public static string Convert(object toType, object expression)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CONVERT(");
            // Only enum values can name a target type; anything else throws.
            if (toType is Enum)
            {
                Type type = toType.GetType();
                // PropertyAttribute is checked before the SqlDbType case.
                PropertyAttribute property = Attribute.GetCustomAttribute(
                    type.GetField(toType.ToString()), typeof(PropertyAttribute)) as PropertyAttribute;
                if (property != null)
                {
                    sql.Append(property.Type);
                    if (property.MaxLength != null)
                    {
                        // -1 stands for MAX: MaxLength 50 gives "(50)" and -1 gives "(MAX)".
                        sql.AppendFormat("({0})", ((int)property.MaxLength == -1 ? "MAX" : property.MaxLength.ToString()) );
                    }
                }
                else if (toType is SqlDbType)
                {
                    // SqlDbType members are written by name, e.g. SqlDbType.Int -> "Int".
                    sql.Append(toType);
                }
                else
                {
                    throw new Exception("Failed to build SQL statement. Invalid type in Convert.");
                }
            }
            else
            {
                throw new Exception("Failed to build SQL statement. Invalid type in Convert.");
            }

            sql.Append(",");
            sql.Append(SqlHelper.Build(expression));
            sql.Append(")");

            return sql.ToString();
        }

        /// <summary>
        /// Converts array of byte to string.
        /// </summary>
        /// <param name="data">Data to convert.</param>
        /// <returns>Hexode string.</returns>
        public static string BytesToHexString(byte[] data)
        {
            // Two uppercase digits per byte after 0x: {0x0A, 0xFF} -> "0x0AFF". An empty array
            // gives "0x", an empty binary literal, and null throws.
            StringBuilder builder = new StringBuilder("0x");
            foreach (byte item in data)
            {
                builder.Append(item.ToString("X2"));
            }
            return builder.ToString();
        }

        #endregion

        #region GetValue
        /// <summary>
        /// Extracts value of (output) parameter from command and puts it to the corresponding .NET type. In addition,
        /// value extracted from command parameter is trace to the connection (if activity tracing is enabled).
        /// </summary>
        /// <typeparam name="TValue">.NET type to extract. It could be nullable type.</typeparam>
        /// <param name="command">Object of the command.</param>
        /// <param name="variable">Name of the parameter without '@' prefix.</param>
        /// <param name="value">Value from parameter to extract.</param>
        public static void GetValue<TValue>(this SqlCommand command, Enum variable, ref TValue value) 
        {
            // This overload traces the real value. Pass false to the longer overload to trace
            // MASK_CHARACTERS instead.
            GetValue<TValue>(command, variable, ref value, true);
        }

        /// <summary>
        /// Gets value of the parameter specified. In addition, the value can be traced to the SQL 
        /// connection. If the variable is declared to be unmasked value, you have to explicitly 
        /// specify writeUnmaskTraceValue with true to trace unmasked value. by default unmasked 
        /// value wil not be traced to connection.
        /// </summary>
        /// <typeparam name="TValue">Type of the value, which is probably nullable.</typeparam>
        /// <param name="command">SQL command object that owns parameters.</param>
        /// <param name="variable">ENUM variable for the parameter that exists in command.</param>
        /// <param name="value">Value to output.</param>
        /// <param name="writeUnmaskTraceValue">Whether trace value to SQL connection if the parameter
        /// declared to have unmasked value.</param>
        public static void GetValue<TValue>(this SqlCommand command, Enum variable, ref TValue value,
            bool writeUnmaskTraceValue)
        {
            // The string indexer throws if the command has no parameter of this name.
            SqlParameter parameter = command.Parameters["@" + variable];
            // Value is tried before SqlValue, so a TValue of int reads Value and SqlInt32 reads
            // SqlValue. If neither matches, as with DBNull for int?, value keeps what the caller
            // passed in, which is why it is ref.
            if (parameter.Value is TValue)
            {
                value = (TValue)parameter.Value;
            }
            else if (parameter.SqlValue is TValue)
            {
                value = (TValue)parameter.SqlValue;
            }

            // trace parameter value to the SQL client

            SqlTrace.Trace(command.Connection, "{0} = {1}", "@" + variable, 
                    writeUnmaskTraceValue ? value : MASK_CHARACTERS);          
        }

        #endregion

        #region SQL command

        /// <summary>
        /// Define the length of a parameter according to the max length of column in database
        /// </summary>
        /// <param name="parameters">The parameters of a command</param>
        /// <param name="variable">Command Variable enum</param>
        /// <param name="referenceColumn">Reference column enum </param>
        /// <returns>Parameters of a command</returns>
        public static SqlParameter[] DefineReferenceTableColumn(
            this SqlParameter[] parameters, Enum variable, Enum referenceColumn)
        {
            // Null arguments are ignored and the same array is returned, so calls can be chained.
            if (parameters != null && variable != null && referenceColumn != null)
            {
                FieldInfo columnInfo = referenceColumn.GetType().GetField(referenceColumn.ToString());
                ColumnAttribute column = Attribute.GetCustomAttribute(columnInfo, typeof(ColumnAttribute), false)
                    as ColumnAttribute;
                // Only lengths from 1 to Int32.MaxValue - 1 are applied. MAX columns (-1 or
                // Int32.MaxValue) and unset lengths leave the parameter size as it was.
                if (column != null && column.MaxLength != null && column.MaxLength.Value > 0 
                    && column.MaxLength.Value != Int32.MaxValue)
                {
                    string variableName = "@" + variable;
                    foreach (SqlParameter parameter in parameters)
                    {
                        // Exact, case-sensitive name match; only the first matching parameter is
                        // resized.
                        if (parameter.ParameterName.Equals(variableName))
                        {
                            parameter.Size = column.MaxLength.Value;
                            break;
                        }
                    }
                }
            }

            return parameters;
        }

        /// <summary>
        /// Define the length of a parameter according to the max length of column in database
        /// </summary>
        /// <param name="parameters">The parameters of a command</param>
        /// <param name="variable">Command Variable enum</param>
        /// <param name="referenceColumnMaxLength">reference column's max length </param>
        /// <returns>Parameters of a command</returns>
        public static SqlParameter[] DefineReferenceTableColumn(
            this SqlParameter[] parameters, Enum variable, int referenceColumnMaxLength)
        {
            // Same length range as the column overload: 1 to Int32.MaxValue - 1.
            if (parameters != null && variable != null && referenceColumnMaxLength > 0
                && referenceColumnMaxLength != Int32.MaxValue)
            {
                string variableName = "@" + variable;
                foreach (SqlParameter parameter in parameters)
                {
                    if (parameter.ParameterName.Equals(variableName))
                    {
                        parameter.Size = referenceColumnMaxLength;
                        break;
                    }
                }
            }

            return parameters;
        }

        /// <summary>
        /// Creates command from current execution context without passing attached SQL connection.
        /// </summary>
        /// <param name="sql">SQL to execute.</param>
        /// <returns>Command object to use.</returns>
        public static SqlCommand CreateCommand(string sql)
        {
            // The command has no connection; the caller must attach one before executing.
            return CreateCommand(null, sql);
        }

        /// <summary>
        /// Creates command from current execution context.
        /// </summary>
        /// <param name="connection">Existing SQL connection.</param>
        /// <param name="sql">SQL to execute.</param>
        /// <returns>Command object to use.</returns>
        public static SqlCommand CreateCommand(SqlConnection connection, string sql)
        {
            return CreateCommand(connection, sql, false);
        }

        /// <summary>
        /// Creates command from current execution context.
        /// </summary>
        /// <param name="connection">Existing SQL connection.</param>
        /// <param name="sql">SQL to execute.</param>
        /// <param name="isDaStoredProcedure">Whether the command is a DA sql server storedprocedure.</param>
        /// <returns>Command object to use.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]        
        public static SqlCommand CreateCommand(SqlConnection connection, string sql, bool isDaStoredProcedure)
        {
            SqlCommand command = null;
            if (connection == null)
            {
                command = new SqlCommand();
            }
            else
            {
                command = connection.CreateCommand();
            }
            command.CommandText = sql;
            // Every command takes its timeout from the shared Settings, where zero means no time
            // limit.
            command.CommandTimeout = Settings.CommandTimeout;

            // Adds client version for all stored procedures
            if (isDaStoredProcedure)
            {
                // Only stored procedures get @clientVersion. Text commands come back with just
                // their text and timeout set.
                command.CommandType = CommandType.StoredProcedure;

                bool needAddClientVersion = true;
                // The excluded stored procedures will not add client version.
                foreach (string excludeStoredProcedure in ClientVersionParameter.ExcludedStoredProcedures)
                {
                    // Exact, case-sensitive match on the procedure name; other spellings still get
                    // @clientVersion.
                    if (sql.Equals(excludeStoredProcedure))
                    {
                        needAddClientVersion = false;
                    }
                }
                if (needAddClientVersion)
                {
                    // Version to work with
                    Version version = null;
                    SqlParameter clientVersionParameter = null;
                    // Inside SQL Server the embedded version is always sent, whatever
                    // IgnoreVersionCheck says. Outside it, the version comes from DatabaseVersion
                    // and is replaced by an empty string when the check is ignored.
                    if (SqlContext.IsAvailable)
                    {
                        // Set client version
                        version = new Version(GetDatabaseVersion());
                        clientVersionParameter = new SqlParameter("@clientVersion",
                           version.ToString());
                    }
                    else
                    {
                        version = DatabaseVersion.GetCurrentVersion();
                        clientVersionParameter = new SqlParameter("@clientVersion",
                            IgnoreVersionCheck ? string.Empty : version.ToString());
                    }
                    
                    SqlTrace.Trace(connection, "{0} = {1}", clientVersionParameter.ParameterName, clientVersionParameter.Value);

                    command.Parameters.Add(clientVersionParameter);
                }
            }

            return command;
        }

        #endregion

        #region helpers
        /// <summary>
        /// Gets whether the connection is context connection
        /// </summary>
        /// <param name="connection">The connection used to detect</param>
        /// <returns>Whether the input sql connection is context connection</returns>
        private static bool IsContextConnection(SqlConnection connection)
        {
            // Ignores case but not spacing, so only this exact text counts as a context
            // connection.
            return connection != null && String.Compare(connection.ConnectionString, CONTEXT_CONNECTION, true) == 0;
        }

        /// <summary>
        /// Returns the embedded database version.
        /// </summary>
        /// <returns>Database version string value</returns>
        public static string GetDatabaseVersion()
        {
            return EMBEDDED_DB_VERSION;
        }

        /// <summary>
        /// Get the quoted Name based on database collation configuration
        /// </summary>
        /// <param name="value">The value to be wrapped</param>
        /// <returns>The value wrapped by bracket based on database collation configuration</returns>
        public static string GetQuoteName(string value)
        {
            string result = null;
            // QUOTENAME brackets the name and doubles any ], e.g. a]b -> [a]]b]. It returns NULL
            // for input over 128 characters.
            string sql = @"SELECT QUOTENAME(@name)";
            // Opens its own context connection, so this works only inside SQL Server and throws if
            // the caller already holds a context connection open.
            using (SqlConnection connection = new SqlConnection(CONTEXT_CONNECTION))
            {
                connection.Open();
                using (SqlCommand command = SqlHelper.CreateCommand(connection, sql))
                {
                    command.Parameters.Add(new SqlParameter("@name", value));
                    // A NULL result arrives as DBNull, which "as string" turns into null.
                    result = command.ExecuteScalar() as string;
                }
            }
            return result;
        }

        /// <summary>
        /// Get the quoted Name with single quote based on database collation configuration
        /// </summary>
        /// <param name="value">The value to be wrapped</param>
        /// <returns>The value wrapped by single quote based on database collation configuration</returns>
        public static string GetQuoteNameWithSingleQuote(string value)
        {
            string result = null;
            // Wraps in single quotes and doubles embedded ones: O'Neil -> 'O''Neil'. Also NULL
            // past 128 characters.
            string sql = @"SELECT QUOTENAME(@name, '''')";
            using (SqlConnection connection = new SqlConnection(CONTEXT_CONNECTION))
            {
                connection.Open();
                using (SqlCommand command = SqlHelper.CreateCommand(connection, sql))
                {
                    command.Parameters.Add(new SqlParameter("@name", value));
                    result = command.ExecuteScalar() as string;
                }
            }
            return result;
        }
        #endregion
        #region hash

        /// <summary>
        /// Use the Fixed IV to Encrypt the data
        /// </summary>
        private static byte[] IV
        {
            // Parsed again on every access. TripleDES needs an 8-byte IV, its block size.
            get { return System.Convert.FromBase64String(IV_STR); }
        }

        /// <summary>
        /// Use the KEY to Decrypt or Encrypt the data
        /// </summary>
        private static byte[] KEY
        {
            get
            {
                // Derives the 24-byte TripleDES key. Each HMACSHA1 gives 20 bytes, so the key is
                // all 20 bytes of the first hash followed by the first 4 of the second (20 + 4 =
                // 24). EncryptData and DecryptData must derive the same bytes, so changing hk1,
                // hk2 or this input leaves stored ciphertext unreadable.
                byte[] indexBytes = BitConverter.GetBytes(ulong.MaxValue);
                byte[] keyBytes1 = new HMACSHA1(hk1).ComputeHash(indexBytes);
                byte[] keyBytes2 = new HMACSHA1(hk2).ComputeHash(indexBytes);
                int keyLength = 24;
                byte[] key = new byte[keyLength];
                byte start = 0;
                // A byte counter is enough because a SHA-1 hash is only 20 bytes long.
                for (byte i = 0; i < keyBytes1.GetLength(0); i++)
                {
                    if (start >= keyLength)
                    {
                        break;
                    }
                    key[start] = keyBytes1[i];
                    start++;
                }
                for (int i = 0; i < keyBytes2.GetLength(0); i++)
                {
                    if (start >= keyLength)
                    {
                        break;
                    }
                    key[start] = keyBytes2[i];
                    start++;
                }
                return key;
            }
        }

        /// <summary>
        /// Computes hash value of specified array of arguments.
        /// The method never return NULL, as the "not NULL" is forced 
        /// by Foreign Key constraint of "search key" on databse to access
        /// </summary>
        /// <param name="tokens">Values to hash.</param>
        /// <returns>Base64-encoded value of hash.</returns>
        public static string ComputeHash(params object[] tokens)
        {
            // Never returns null: with no tokens, or only null ones, the HMAC is still computed
            // over the joined text.
            List<String> values = new List<string>();
            if (tokens != null)
            {
                foreach (object token in tokens)
                {
                    // all objects are first converted to strings, SQL binary types are converted to hexademical strings,
                    // SQL DATETIME is converted to ISO 8601 datetime format string, and string values are trimmed for
                    // extra spaces.

                    if (token == null || token is DBNull || (token is INullable && (token as INullable).IsNull))
                    {
                        // Null, DBNull and null SQL types all become an empty string, so they hash
                        // the same as "" or an all-space string.
                        values.Add(String.Empty);
                    }
                    else if (token is string)
                    {
                        values.Add((token as string).Trim());
                    }
                    else if (token is Guid)
                    {
                        // Guid.ToString() gives lowercase text; upper-casing keeps one spelling in
                        // the hash input.
                        values.Add(token.ToString().ToUpper());
                    }
                    else if (token is SqlDateTime)
                    {
                        SqlDateTime datetime = (SqlDateTime)token;
                        values.Add(datetime.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                    }
                    else if (token is DateTime)
                    {
                        // Going through SqlDateTime throws for dates before 1753. The format keeps
                        // whole seconds only, after SqlDateTime's own rounding.
                        SqlDateTime datetime = new SqlDateTime((DateTime)token);
                        values.Add(datetime.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                    }
                    else if (token is SqlBinary)
                    {
                        SqlBinary binary = (SqlBinary)token;
                        values.Add(BitConverter.ToString((binary.IsNull ? new byte[0] : binary.Value)));
                    }
                    else if (token is byte[])
                    {
                        // BitConverter gives dashed hex, e.g. {0x0A, 0x1B} -> "0A-1B", not the 0x
                        // form that BytesToHexString writes.
                        values.Add(BitConverter.ToString((byte[])token));
                    }
                    else
                    {
                        // ToString() follows the current culture for types such as decimal or
                        // double, e.g. 1.5 may become "1,5".
                        values.Add(token.ToString().Trim());
                    }
                }
            }

            // Example: tokens ("a ", null, 5) become "a||5". Changing any normalization rule above
            // changes every hash, so stored values would no longer match.
            string content = string.Join("|", values.ToArray());

            using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content)))
            {
                HMAC algorithm = new HMACSHA1(hk1);
                byte[] hash = algorithm.ComputeHash(stream);
                // Returns 40 uppercase hex characters: 20 HMAC-SHA1 bytes, two digits each, with
                // the dashes removed.
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Encrypt the input string data
        /// </summary>
        /// <param name="data"> The data need to be encrypted</param>
        /// <returns>Return the encrypted string</returns>
        public static string EncryptData(string data)
        {
            // Null and empty both return null, so an empty string does not survive an encrypt and
            // decrypt round trip.
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }
            using (TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider())
            {
                using (ICryptoTransform encryptor = provider.CreateEncryptor(KEY, IV))
                {
                    using (MemoryStream memory = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(memory, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter sw = new StreamWriter(cs))
                            {
                                // A StreamWriter made without an encoding writes UTF-8 with no
                                // byte-order mark, which is what DecryptData decodes with.
                                sw.Write(data);
                                // Closing the writer flushes it and closes the CryptoStream, which
                                // writes the final padded block; reading memory before this would
                                // lose the tail. MemoryStream.ToArray still works after the stream
                                // is closed.
                                sw.Close();
                                return System.Convert.ToBase64String(memory.ToArray());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decrypt the input encrytped string data
        /// </summary>
        /// <param name="encryptedData"> The data need to be encrypted</param>
        /// <returns>Return the decrypted string</returns>
        public static string DecryptData(string encryptedData)
        {
            if (string.IsNullOrEmpty(encryptedData))
            {
                return null;
            }
            using (TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider())
            {
                using (ICryptoTransform decryptor = provider.CreateDecryptor(KEY, IV))
                {
                    // Input that is not Base64 throws FormatException here.
                    byte[] d = System.Convert.FromBase64String(encryptedData);
                    // Removes the padding; a wrong key or damaged data can throw
                    // CryptographicException here.
                    byte[] decryptData = decryptor.TransformFinalBlock(d, 0, d.Length);

                    return Encoding.UTF8.GetString(decryptData);
                }
            }
        }

        /// <summary>
        /// Hash Key 1 used to ComputeHash or encrypt the data
        /// </summary>
        private static readonly byte[] hk1 = { 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Hash Key 2 used to compute hash or encrypt the data
        /// </summary>
        private static readonly byte[] hk2 = { 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Fixsed string IV used to Encrypt the data
        /// </summary>
        private static readonly string IV_STR = "BphAjT7JN62uN431ctKbCQ==";
        #endregion

        /// <summary>
        /// For multiple value string handling
        /// </summary>
        public static class MulitpleValueString
        {
            /// <summary>
            /// For the input list of string, combine the values and split them by ','.
            /// </summary>
            /// <param name="values">List of string. E.g "P1", "P2", "P3"</param>
            /// <returns>Output the string "P1,P2,P3"</returns>
            public static string ConvertToInput(IList<string> values)
            {
                if (values == null)
                {
                    return null;
                }
                string[] arr = new string[values.Count];
                values.CopyTo(arr, 0);
                // An empty list gives an empty string. A value holding a comma comes back as two
                // values from ConvertFromInput.
                return string.Join(MultipleValueSeparator, arr);
            }

            /// <summary>
            /// Split a string by ','.
            /// It splits string "P1, P2, P3" to a list of string, like "P1", "P2" and "P3".
            /// </summary>
            /// <param name="value">String. E.g. -1,3,6,8</param>
            /// <returns>A list of string. E.g. "P1", "P2" and "P3".</returns>
            public static IList<string> ConvertFromInput(string value)
            {
                if (!String.IsNullOrEmpty(value))
                {
                    // Empty items are dropped and nothing is trimmed: "P1,,P2" -> "P1", "P2", and
                    // "P1, P2" -> "P1", " P2".
                    return value.Split(MultipleValueSeparatorArray, StringSplitOptions.RemoveEmptyEntries);
                }

                // This is a shared fixed-size empty array, so adding to the returned list throws
                // NotSupportedException.
                return EmptyStringArray;
            }

            /// <summary>
            /// Format a sql qurey with values. For example, input string is "P1,P2,P3", split
            /// it to "P1" "P2" "P3", then format all the values into IN clause,
            /// A query may uses the format likes select value1, value2 from table where {0} = {1}. 
            /// While format it, should produce a sql query like select value1, value2 from table where 
            /// thecolumn in ("P1","P2","P3").
            /// </summary>
            /// <param name="format">A sql qurey that will be used as format string</param>
            /// <param name="columnName">The column name used in the IN clause</param>
            /// <param name="values">A list of string. Each string is a value to search.</param>
            /// <returns>A newly formated string of sql query.</returns>
            public static string BuildWhereInClause(string format, string columnName, IList<string> values)
            {
                string result = string.Empty;

                // No values gives an empty string, because "IN ()" is not valid SQL.
                if (values != null && values.Count > 0)
                {
                    int count = values.Count;

                    string[] parameters = new string[count];
                    for (int i = 0; i < count; i++)
                    {
                        parameters[i] = GetParameterName(columnName, i);
                    }
                    // Column Id with three values gives "Id IN (@Id0,@Id1,@Id2)". These names must
                    // match what AddWhereInClauseParameters adds for the same column and list.
                    string inClause = string.Format("{0} IN ({1})", columnName, string.Join(",", parameters));

                    // Only {0} is filled. Any other brace in format must be doubled, and a {1}
                    // throws FormatException.
                    result = string.Format(format, inClause);
                }

                return result;
            }

            /// <summary>
            /// Add parameter into command.
            /// For example, there is a CommandText likes "select value1,value from table where 
            /// columnKey IN (@columnKey0, @columnKey1, @columnKey2)".
            /// columnKey IN (@columnKey0, @columnKey1, @columnKey2) is a WHERE IN clause, @columnKey0, 
            /// @columnKey1, @columnKey2 and so on are the parameters it used. This method will add 
            /// parameters into command.Parameters: the name is @columnKey0 and value is values[0],
            /// the name is @columnKey1 and value is values[1],
            /// the name is @columnKey2 and value is values[2]
            /// </summary>
            /// <param name="command">A SqlCommand which will execute the CommandText.</param>
            /// <param name="columnName">A column name used to generate WHERE IN clause</param>
            /// <param name="values">A list of string. Each string is a value to search.</param>
            public static void AddWhereInClauseParameters(SqlCommand command, string columnName,
                IList<string> values)
            {
                if (values != null && values.Count > 0)
                {
                    int count = values.Count;
                    for (int i = 0; i < count; i++)
                    {
                        // String values are bound as NVarChar. Index i here matches @{column}{i}
                        // in the IN clause.
                        command.Parameters.Add(new SqlParameter(GetParameterName(columnName, i), values[i]) 
                        { Direction = ParameterDirection.Input });
                    }
                }
            }

            /// <summary>
            /// Format the columnName to @columnName0, @columnName1 and so on
            /// </summary>
            /// <param name="columnName">The columnName</param>
            /// <param name="index">An Int value appended after the columnName</param>
            /// <returns>A generated parameter name for sql query</returns>
            private static string GetParameterName(string columnName, int index)
            {
                // columnName becomes part of a parameter name, so it must be a plain identifier;
                // "[Id]" would give "@[Id]0".
                return string.Format("@{0}{1}", columnName, index);
            }
            ///<summary>
            /// Char array contains Multiple value separator
            ///</summary>
            private static readonly string[] MultipleValueSeparatorArray = new string[] { MultipleValueSeparator };

            ///<summary>
            /// Multiple value separator
            ///</summary>
            private const string MultipleValueSeparator = ",";

            ///<summary>
            /// A string array with empty value
            ///</summary>
            private static readonly string[] EmptyStringArray = new string[0];
        }

        /// <summary>
        /// Mask value traced instead of a parameter value that must not be shown.
        /// </summary>
        private const string MASK_CHARACTERS = "****************";
    }
}
