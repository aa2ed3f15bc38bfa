/*
 * Maps a procedure class `T` and three structs onto ADO.NET calls: `TInput` fields become
 * parameters, `TOutput` fields receive result columns or output parameters, and the enum
 * `TVariables` names every parameter. `CreateCommand` finds the method on `T` marked
 * `StoredProcedureAttribute` and calls `Parameters` to build the parameter set. It then renames
 * each parameter, by position, to that method's parameter names. `Execute` yields one `TOutput`
 * per result row, then one more built from the output parameters. `ExecuteNonQuery` returns only
 * the output-parameter struct. Both retry once without the `@clientVersion` parameter after an
 * argument-count error when `SqlHelper.IgnoreVersionCheck` is set, and once after running
 * `ResetTrustworthy` on the CLR permission error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Zalmevik.DirectAudit.Common.SqlClr
{
    /// <summary>
    /// Every member is static and keyed by the four type arguments. `T` supplies the procedure name
    /// and the method whose parameter list is bound, and `TVariables` is read as an enum whose
    /// constants are ints.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
    public abstract class StoredProcedure<T, TInput, TOutput, TVariables>
        where TInput: struct
        where TOutput: struct
        where TVariables: struct
    {
        /// <summary>
        /// SQL error numbers that choose a recovery path. The first triggers `ResetTrustworthy` and
        /// one re-run; the other two allow dropping the client version parameter when
        /// `SqlHelper.IgnoreVersionCheck` is set.
        /// </summary>
        private const int NO_PERMISSION_RUN_CLR_SP = 10314;
        private const int TOO_MANY_ARGUMENTS_SPECIFIED = 8144;
        private const int SHOULD_NO_PARAMETERS_OR_ARGUMENTS_SUPPLIED = 8146;

        #region Helper methods
        // This method is used to map the Input/Output strcut fields to the 
        // parameters in the stored procedure
        protected static SqlParameter[] Parameters(TInput input)
        {
            // Keyed by the int value of the `TVariables` constant, so two fields that map the same
            // variable are caught by `ContainsKey` whichever struct they come from.
            Dictionary<int, SqlParameter> parameters = new Dictionary<int, SqlParameter>();
            // First pass: every `TInput` field must carry `InputMapping`. One missing attribute
            // throws, so helper fields cannot live in the input struct.
            foreach (FieldInfo memberInfo in typeof(TInput).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
            {
                InputMappingAttribute attribute = Attribute.GetCustomAttribute(memberInfo, typeof(InputMappingAttribute)) as InputMappingAttribute;
                if (attribute == null)
                {
                    // need to assert as it is caused by programming error
                    throw new Exception("Fields in Input struct should have InputMapping attribute mapped to the variables");
                }

                if (parameters.ContainsKey(attribute.Variable))
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, "Variable '{0}' is already mapped by another field", (TVariables)(object)attribute.Variable));
                }

                // Reads the field from the boxed copy of `input`, so any field visibility works.
                // The parameter is named from the enum constant, e.g. variable 2 named `Path`
                // becomes `@Path`.
                object value = typeof(TInput).InvokeMember(memberInfo.Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField, null, input, null);
                parameters[attribute.Variable] = new SqlParameter("@" + (TVariables)(object)attribute.Variable, value);

                if (value == null)
                {
                    // for null value set SqlDbType correctly
                    SetSqlDbTypeForNullValue(parameters[attribute.Variable], memberInfo.FieldType);
                }
            }

            // Second pass: only `TOutput` fields with `OutputMapping` become output parameters.
            // Type and size come from the attribute because there is no value to infer them from.
            // Column-mapped fields are skipped here.
            foreach (FieldInfo memberInfo in typeof(TOutput).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
            {
                OutputMappingAttribute attribute = Attribute.GetCustomAttribute(memberInfo, typeof(OutputMappingAttribute)) as OutputMappingAttribute;
                if (attribute != null)
                {
                    if (parameters.ContainsKey(attribute.Variable))
                    {
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, "Variable '{0}' is already mapped by another field", (TVariables)(object)attribute.Variable));
                    }

                    SqlParameter parameter = new SqlParameter("@" + (TVariables)(object)attribute.Variable, attribute.DbType, attribute.Size);
                    parameter.Direction = ParameterDirection.Output;
                    parameters[attribute.Variable] = parameter;
                }
            }

            // Third pass checks that every enum constant is mapped and in the right direction. A
            // constant without `VariableAttribute` counts as input, so an output variable must be
            // marked `Direction.Output` or the call throws.
            FieldInfo[] variableMembers = typeof(TVariables).GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach (FieldInfo memberInfo in variableMembers)
            {
                int value = (int)memberInfo.GetRawConstantValue();
                if (!parameters.ContainsKey(value))
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, "Variable '{0}' is not mapped", memberInfo.Name));
                }

                SqlParameter parameter = parameters[value];
                VariableAttribute attribute = Attribute.GetCustomAttribute(memberInfo, typeof(VariableAttribute)) as VariableAttribute;
                bool isInput = true;
                if (attribute != null && attribute.Direction == Direction.Output)
                {
                    isInput = false;
                }

                if (isInput && parameter.Direction == ParameterDirection.Output)
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, "Variable '{0}' is mapped to Output struct.  It should be mapped to Input struct", memberInfo.Name));
                }

                if (!isInput && parameter.Direction == ParameterDirection.Input)
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, "Variable '{0}' is mapped to Input struct.  It should be mapped to Output struct", memberInfo.Name));
                }
            }

            // The array follows the dictionary's enumeration order. `CreateCommand` renames these
            // parameters by position, so field order must line up with the procedure method's
            // parameter order.
            List<SqlParameter> items = new List<SqlParameter>();
            foreach (SqlParameter parameter in parameters.Values)
            {
                items.Add(parameter);
            }

            return items.ToArray();
        }

        protected static SqlParameter InputParameter(string parameterName, Type valueType, object value)
        {
            SqlParameter parameter = new SqlParameter(parameterName, value);
            if (value == null)
            {
                SetSqlDbTypeForNullValue(parameter, valueType);
            }

            return parameter;
        }

        protected static SqlParameter InputParameter(TVariables variable, object value)
        {
            // When `value` is null its type is unknown, so `typeof(object)` is passed.
            // `SetSqlDbTypeForNullValue` then only swaps in `DBNull` and sets no explicit type.
            return InputParameter("@" + variable, value == null ? typeof(object) : value.GetType(), value);
        }

        protected static SqlParameter OutputParameter(TVariables variable, SqlDbType dbType)
        {
            // Size 0 is passed through to the `SqlParameter` constructor. Callers needing a sized
            // output such as a string use the three-argument overload.
            return OutputParameter("@" + variable, dbType, 0);
        }

        protected static SqlParameter OutputParameter(string parameterName, SqlDbType dbType)
        {
            return OutputParameter(parameterName, dbType, 0);
        }

        /// <summary>
        /// The SQL variable of a procedure variable: @Name.
        /// </summary>
        protected static string Variable(TVariables variable)
        {
            // Relies on the enum constant's name, e.g. a constant named `Id` gives `@Id`.
            return "@" + variable;
        }

        protected static SqlParameter OutputParameter(string parameterName, SqlDbType dbType, int size)
        {
            SqlParameter parameter = new SqlParameter(parameterName, dbType, size);
            parameter.Direction = ParameterDirection.Output;
            return parameter;
        }

        protected static string Build(params object[] values)
        {
            // `Build` and `ToSql` both delegate to `SqlHelper.Build` with the same arguments.
            return SqlHelper.Build(values);
        }

        protected static string ToSql(params object[] values)
        {
            return SqlHelper.Build(values);
        }

        protected static string Convert(object type, object expression)
        {
            return SqlHelper.Convert(type, expression);
        }

        protected static string QuoteChar(string value)
        {
            // Doubles embedded single quotes and wraps the result, so the text `it's` becomes
            // `'it''s'`. A null value formats as empty, giving `''`.
            return string.Format(CultureInfo.InvariantCulture, @"'{0}'", value == null ? null : value.Replace("'", "''"));
        }

        protected static string QuoteCharUnicode(string value)
        {
            // Same quoting as `QuoteChar` with an `N` prefix for a Unicode literal, e.g. `abc`
            // becomes `N'abc'`.
            return string.Format(CultureInfo.InvariantCulture, @"N'{0}'", value == null ? null : value.Replace("'", "''"));
        }

        protected static string DateTimeToBigInt(object expression)
        {
            // Returns SQL text, not a value. The built expression is cast to `FLOAT`, scaled and
            // offset by fixed constants, then cast to `BIGINT` on the server.
            return string.Format(CultureInfo.InvariantCulture, "CAST(CAST({0} AS FLOAT)*864000000000 + 599266080000000000 AS BIGINT)", StoredProcedure<T, TInput, TOutput, TVariables>.Build(expression));
        }

        protected static string BigIntToDateTime(object expression)
        {
            // Subtracts the same offset used by `DateTimeToBigInt`, adds a further constant, and
            // divides by the same scale before casting to `DATETIME`.
            return string.Format(CultureInfo.InvariantCulture, "CAST(CAST({0} - 599266080000000000 + 16670 AS FLOAT)/864000000000 AS DATETIME)", StoredProcedure<T, TInput, TOutput, TVariables>.Build(expression));
        }

        protected static int ColumnCount
        {
            get
            {
                // Counts only `ColumnMapping` fields. `CreateColumnOutput` uses this count to size
                // its value array, so output-mapped fields do not count.
                int count = 0;
                foreach (FieldInfo memberInfo in typeof(TOutput).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
                {
                    ColumnMappingAttribute attribute = Attribute.GetCustomAttribute(memberInfo, typeof(ColumnMappingAttribute)) as ColumnMappingAttribute;
                    if (attribute != null)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        protected static string AllColumns
        {
            get
            {
                List<string> columns = new List<string>();
                // Walks fields in the same reflection order as `CreateColumnOutput`, so a select
                // list built from this text names columns in the order that method reads them by
                // ordinal.
                foreach (FieldInfo memberInfo in typeof(TOutput).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
                {
                    ColumnMappingAttribute attribute = Attribute.GetCustomAttribute(memberInfo, typeof(ColumnMappingAttribute)) as ColumnMappingAttribute;
                    if (attribute != null)
                    {
                        columns.Add(attribute.Name);
                    }
                }

                return string.Join(", ", columns.ToArray());
            }
        }

        protected static string List(params object[] items)
        {
            return SqlHelper.List(items);
        }

        #endregion

        #region Execution Methods
        /// <summary>
        /// Only byte[] and string nulls get an explicit type with MAX size. Null values of every
        /// type are sent as DBNull.
        /// </summary>
        private static void SetSqlDbTypeForNullValue(SqlParameter parameter, Type valueType)
        {
            // Only acts when `Value` is null. A null `Value` is not sent as SQL NULL, so it is
            // replaced by `DBNull.Value`; a parameter that already holds a value is left as is.
            SqlDbType sqlDbType = parameter.SqlDbType;
            int size = parameter.Size;
            object value = parameter.Value;
            if (value == null)
            {
                // `byte[]` and `string` nulls get a MAX size so the declared type does not depend
                // on a length. Other types keep whatever `SqlDbType` the constructor inferred.
                if (valueType == Type.GetType("System.Byte[]"))
                {
                    sqlDbType = SqlDbType.VarBinary;
                    size = int.MaxValue;
                    value = DBNull.Value;
                }
                else if (valueType == typeof(string))
                {
                    sqlDbType = SqlDbType.VarChar;
                    size = int.MaxValue;
                    value = DBNull.Value;
                }
                else
                {
                    value = DBNull.Value;
                }

                parameter.SqlDbType = sqlDbType;
                parameter.Size = size;
                parameter.Value = value;
            }
        }

        private static TOutput CreateColumnOutput(SqlDataReader reader)
        {
            // Normally the array holds exactly one slot per column-mapped field. When version
            // checks are ignored and the server returns fewer columns (e.g. 5 mapped, 3 returned),
            // only 3 slots are made.
            int maxCount = ColumnCount;
            object[] values = null;
            if (SqlHelper.IgnoreVersionCheck && maxCount > reader.FieldCount)
            {
                values = new object[reader.FieldCount];
            }
            else
            {
                values = new object[maxCount];
            }

            // Kept boxed as `object` so that `InvokeMember` with `SetField` changes this one
            // instance. Setting a field on an unboxed struct through reflection would change a
            // copy.
            object output = new TOutput();
            int i = 0;
            foreach (FieldInfo memberInfo in typeof(TOutput).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
            {
                ColumnMappingAttribute attribute = Attribute.GetCustomAttribute(memberInfo, typeof(ColumnMappingAttribute)) as ColumnMappingAttribute;
                if (attribute != null)
                {
                    // For 'Image' and 'NText' columns, reading value with GetValue return null
                    // Instead, use GetSqlBytes and GetSqlChars respectivly
                    if (memberInfo.FieldType == typeof(System.Data.SqlTypes.SqlBytes))
                    {
                        values[i] = reader.GetSqlBytes(i);
                    }
                    else if (memberInfo.FieldType == typeof(System.Data.SqlTypes.SqlChars))
                    {
                        values[i] = reader.GetSqlChars(i);
                    }
                    else
                    {
                        // Columns are read by ordinal, the position of the field among
                        // column-mapped fields, not by `ColumnMapping.Name`. Reordering fields in
                        // `TOutput` therefore changes which column lands where.
                        values[i] = reader.GetValue(i);
                    }

                    if (values.Length <= i)
                    {
                        throw new Exception("The number of parameters passed to CreateColumnOutput doesn't match with the number of columns mapped in Output struct");
                    }
                    
                    // `DBNull` becomes null before assignment, so the field type must accept null
                    // or reflection will fail.
                    typeof(TOutput).InvokeMember(memberInfo.Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetField, null, output, new object[] { values[i] == DBNull.Value ? null : values[i] });
                    i++;

                    // With 5 mapped fields and 3 returned columns, this stops after ordinal 2. The
                    // last two fields keep their defaults and the length check below passes with
                    // `i` equal to 3.
                    if (SqlHelper.IgnoreVersionCheck && maxCount > reader.FieldCount && i == reader.FieldCount)
                    {
                        break;
                    }
                }
            }

            // Extra columns beyond the mapped count are simply not read. This check only fires
            // when fewer mapped fields were filled than slots were made.
            if (values.Length != i)
            {
                throw new Exception("The number of parameters passed to CreateColumnOutput doesn't match with the number of columns mapped in Output struct");
            }

            return (TOutput)output;
        }

        protected static TOutput CreateVariableOutput(object[] variables)
        {
            // Boxed for the same reason as in `CreateColumnOutput`, so reflection writes land on
            // the returned instance.
            object output = new TOutput();
            int i = 0;
            foreach (FieldInfo memberInfo in typeof(TOutput).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
            {
                OutputMappingAttribute attribute = Attribute.GetCustomAttribute(memberInfo, typeof(OutputMappingAttribute)) as OutputMappingAttribute;
                if (attribute != null)
                {
                    if (variables.Length <= i)
                    {
                        throw new Exception("The number of variables passed to CreateVariableOutput doesn't match with the number of variables mapped in Output struct");
                    }

                    // Values are paired with `OutputMapping` fields purely by order, so callers
                    // must pass output parameter values in field order.
                    object value = variables[i++];
                    // If the output value is dbnull, set it to null
                    if (value == DBNull.Value)
                    {
                        value = null;
                    }

                    typeof(TOutput).InvokeMember(memberInfo.Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetField, null, output, new object[] { value });
                }
            }

            // Both too few and too many values throw. With no mapped output fields, an empty array
            // returns a default `TOutput`.
            if (variables.Length != i)
            {
                throw new Exception("The number of variables passed to CreateVariableOutput doesn't match with the number of variables mapped in Output struct");
            }

            return (TOutput)output;
        }

        protected static SqlCommand CreateCommand(string sql)
        {
            return CreateCommand(null, sql);
        }

        protected static SqlCommand CreateCommand(SqlConnection connection, string sql)
        {
            return SqlHelper.CreateCommand(connection, sql);
        }

        protected static SqlCommand CreateCommand(SqlConnection connection, string sql, bool isDaStoredProcedure)
        {
            return SqlHelper.CreateCommand(connection, sql, isDaStoredProcedure);
        }

        protected static SqlCommand CreateCommand(SqlConnection connection, TInput input)
        {
            bool hasSpAttribute = false;
            ParameterInfo[] spParameterInfo = null;
            // Takes the first public static method on `T` carrying `StoredProcedureAttribute`. Its
            // parameter names become the SQL parameter names, and any further marked methods are
            // ignored.
            foreach (MethodInfo method in typeof(T).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                StoredProcedureAttribute attribute = Attribute.GetCustomAttribute(method, typeof(StoredProcedureAttribute)) as StoredProcedureAttribute;
                if (attribute != null)
                {
                    spParameterInfo = method.GetParameters();
                    hasSpAttribute = true;
                    break;
                }
            }

            if (hasSpAttribute == false)
            {
                throw new Exception("Unable to bind to the stored procedure implementation");
            }

            // The procedure name is the simple name of `T`. The flag passed to
            // `SqlHelper.CreateCommand` may pre-add parameters, which is detected next.
            SqlCommand command = CreateCommand(connection, typeof(T).Name, true);
            SqlTrace.Trace(connection, command.CommandText);
            // A pre-populated command means `SqlHelper` added the client version parameter. The
            // method must then list `clientVersion` first and have one more parameter than the
            // structs map.
            bool parametersDeclared = command.Parameters.Count > 0;
            SqlParameter[] parameters = Parameters(input);
            if (parametersDeclared)
            {
                if (spParameterInfo.Length == 0 || spParameterInfo[0].Name.Equals("clientVersion") == false)
                {
                    throw new Exception(string.Format("'{0}' parameter is missing in the stored procedure '{1}'", "clientVersion", typeof(T).Name));
                }

                if (spParameterInfo.Length != parameters.Length + 1)
                {
                    throw new Exception("Number of parameters defined in the stored procedure is not equal to the number of parameters defined in the Input class, or missing clientVersion parameter in the stored procedure.");
                }
            }
            else if (spParameterInfo.Length != parameters.Length)
            {
                throw new Exception("Number of parameters defined in the stored procedure is not equal to the number of parameters defined in the Input class");
            }

            // Example: method parameters (`clientVersion`, `path`, `size`) with a pre-declared
            // version parameter give two generated parameters, renamed `@path` and `@size`.
            int paramIndex = parametersDeclared ? 1 : 0;
            for (int i = 0; i < parameters.Length; i++)
            {
                // Overwrites the enum-derived name set in `Parameters`. From here on the struct
                // field names no longer appear in the command.
                parameters[i].ParameterName = "@" + spParameterInfo[paramIndex].Name;
                if (parameters[i].Direction != ParameterDirection.Output)
                {
                    // Output parameters have no value yet, so only inputs are traced, with masking
                    // looked up on `TInput` fields.
                    SqlTrace.Trace(connection, "{0} = {1}", parameters[i].ParameterName, ToSqlString(GetTraceValue(parameters[i], typeof(TInput))));
                }

                paramIndex++;
            }

            command.Parameters.AddRange(parameters);
            return command;
        }

        protected static string ToSqlString(object data)
        {
            if (data == null)
            {
                // Produces trace text only. `DBNull` is not null here, so its `ToString` yields an
                // empty string in the trace.
                return "NULL";
            }

            // Byte arrays print as hex with a `0x` prefix, e.g. bytes 1A and 2B give `0x1A2B`.
            if (data.GetType() == typeof(byte[]))
            {
                byte[] bytes = (byte[])data;
                StringBuilder builder = new StringBuilder("0x");
                builder.Append(BitConverter.ToString(bytes).Replace("-", string.Empty));
                return builder.ToString();
            }

            return data.ToString();
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static IEnumerable<TOutput> Execute(string connectionString, TInput input)
        {
            // A timeout of -1 leaves the command's own timeout untouched, since only values of
            // zero or more are applied.
            return Execute(connectionString, input, CommandBehavior.Default, -1);
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static IEnumerable<TOutput> Execute(SqlConnection connection, TInput input)
        {
            return Execute(connection, input, CommandBehavior.Default, -1);
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static IEnumerable<TOutput> Execute(string connectionString, TInput input, CommandBehavior behavior)
        {
            return Execute(connectionString, input, behavior, -1);
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static IEnumerable<TOutput> Execute(SqlConnection connection, TInput input, CommandBehavior behavior)
        {
            return Execute(connection, input, behavior, -1);
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static IEnumerable<TOutput> Execute(string connectionString, TInput input, CommandBehavior behavior, int commandTimeout)
        {
            // Because this is an iterator, the connection is opened on first enumeration and
            // disposed only when enumeration ends or the enumerator is disposed.
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                try
                {
                    connection.Open();
                }
                catch (System.InvalidOperationException ex)
                {
                    // An `InvalidOperationException` from `Open` is rethrown as
                    // `DbConnectionTimeoutException` with the same message and inner exception.
                    throw new DbConnectionTimeoutException(ex.Message, ex);
                }

                foreach (TOutput instance in Execute(connection, input, behavior, commandTimeout))
                {
                    yield return instance;
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static IEnumerable<TOutput> Execute(SqlConnection connection, TInput input, CommandBehavior behavior, int commandTimeout)
        {
            // Nothing runs, not even parameter binding, until the caller starts enumerating.
            // Mapping errors surface at that point rather than at the call.
            using (SqlCommand command = CreateCommand(connection, input))
            {
                SqlDataReader reader;
                try
                {
                    if (commandTimeout >= 0)
                    {
                        command.CommandTimeout = commandTimeout;
                    }

                    try
                    {
                        reader = command.ExecuteReader(behavior);
                    }
                    catch (SqlException sqlEx)
                    {
                        SqlParameter verParam;
                        // Inner retry: on an argument-count error with version checks ignored, the
                        // `@clientVersion` parameter is removed and the command re-run once. Other
                        // errors rethrow to the outer handler.
                        if (IgnoreVersionCheck(command, sqlEx, out verParam))
                        {
                            command.Parameters.Remove(verParam);
                            reader = command.ExecuteReader(behavior);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                catch (SqlException sqlEx)
                {
                    // Outer handler also sees errors from the inner retry. On the CLR permission
                    // error it runs `ResetTrustworthy` on the same connection and re-runs once; a
                    // second failure is traced and rethrown.
                    if (sqlEx.Number == NO_PERMISSION_RUN_CLR_SP)
                    {
                        ResetTrustworthy(connection, sqlEx);
                        try
                        {
                            reader = command.ExecuteReader(behavior);
                        }
                        catch (SqlException e)
                        {
                            SqlTrace.Trace(connection, "Error - {0}", e.ToString());
                            throw;
                        }
                    }
                    else
                    {
                        SqlTrace.Trace(connection, "Error - {0}", sqlEx.ToString());
                        throw;
                    }
                }

                // Walks every result set, not just the first, and yields each row as a `TOutput`
                // filled from its column-mapped fields.
                int count = 0;
                try
                {
                    do
                    {
                        while (reader.Read())
                        {
                            count++;
                            yield return CreateColumnOutput(reader);
                        }
                    }
                    while (reader.NextResult());
                }
                finally
                {
                    // The `finally` block also runs when the caller stops enumerating early. The
                    // command is cancelled before closing the reader so unread rows need not be
                    // drained.
                    command.Cancel();
                    reader.Close();
                }

                // Reached only when enumeration ran to the end, so the row count and output values
                // are not traced for an abandoned enumeration.
                SqlTrace.Trace(connection, "Number of rows returned: {0}", count);

                // Output parameter values are read only after the reader is closed, since ADO.NET
                // fills them at that point.
                List<object> variables = new List<object>();
                foreach (SqlParameter parameter in command.Parameters)
                {
                    if (parameter.Direction == ParameterDirection.Output)
                    {
                        variables.Add(parameter.Value);
                        SqlTrace.Trace(connection, "Return {0} = {1}", parameter.ParameterName, ToSqlString(GetTraceValue(parameter, typeof(TOutput))));
                    }
                }

                if (variables.Count > 0)
                {
                    // One extra element follows the rows, holding only the output-mapped fields.
                    // With no output parameters nothing extra is yielded.
                    yield return CreateVariableOutput(variables.ToArray());
                }
            }
        }

        /// <summary>
        /// Execute stored procedure. If the check of client version failes, ignore version in parameter and re-execute.
        /// </summary>
        private static bool IgnoreVersionCheck(SqlCommand command, SqlException e, out SqlParameter versionParameter)
        {
            // Returns true only when version checks are ignored, the error number is one of the
            // two argument-count errors, and the command holds a client version parameter. The
            // parameter is handed back for removal.
            versionParameter = null;
            if (SqlHelper.IgnoreVersionCheck)
            {
                if (e.Number == TOO_MANY_ARGUMENTS_SPECIFIED || e.Number == SHOULD_NO_PARAMETERS_OR_ARGUMENTS_SUPPLIED)
                {
                    versionParameter = GetVersionParameter(command, e);
                }
            }

            return versionParameter != null;
        }

        private static SqlParameter GetVersionParameter(SqlCommand command, SqlException e)
        {
            SqlParameter versionParameter = null;
            foreach (SqlParameter parameter in command.Parameters)
            {
                // Matches the name with or without the `@` prefix. The first match wins.
                if (parameter.ParameterName == "@clientVersion" || parameter.ParameterName == "clientVersion")
                {
                    versionParameter = parameter;
                    break;
                }
            }

            return versionParameter;
        }

        /// <summary>
        /// Runs a procedure that takes no input.
        /// </summary>
        public static TOutput ExecuteNonQuery(string connectionString)
        {
            // A default `TInput`, so this overload only suits input structs whose defaults are
            // valid arguments, such as one with no fields.
            return ExecuteNonQuery(connectionString, new TInput());
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static TOutput ExecuteNonQuery(string connectionString, TInput input)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                try
                {
                    connection.Open();
                }
                catch (System.InvalidOperationException ex)
                {
                    throw new DbConnectionTimeoutException(ex.Message, ex);
                }

                // `ExecuteNonQuery` is not an iterator, so the connection is disposed as soon as
                // this call returns.
                return ExecuteNonQuery(connection, input);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static TOutput ExecuteNonQuery(SqlConnection connection, TInput input)
        {
            // Started before `CreateCommand`, so the reported elapsed time includes reflection
            // binding and any retries.
            Stopwatch stopWatch = Stopwatch.StartNew();
            using (SqlCommand command = CreateCommand(connection, input))
            {
                try
                {
                    try
                    {
                        // Uses the same two-level retry as `Execute`: a version-parameter removal
                        // retry inside, and a `ResetTrustworthy` retry outside.
                        command.ExecuteNonQuery();
                    }
                    catch (SqlException sqlEx)
                    {
                        SqlParameter verParam;
                        if (IgnoreVersionCheck(command, sqlEx, out verParam))
                        {
                            command.Parameters.Remove(verParam);
                            command.ExecuteNonQuery();
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                catch (SqlException sqlEx)
                {
                    if (sqlEx.Number == NO_PERMISSION_RUN_CLR_SP)
                    {
                        ResetTrustworthy(connection, sqlEx);
                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (SqlException e)
                        {
                            SqlTrace.Trace(connection, "Error - {0}", e.ToString());
                            throw;
                        }
                    }
                    else
                    {
                        SqlTrace.Trace(connection, "Error - {0}", sqlEx.ToString());
                        throw;
                    }
                }

                List<object> variables = new List<object>();
                foreach (SqlParameter parameter in command.Parameters)
                {
                    if (parameter.Direction == ParameterDirection.Output)
                    {
                        variables.Add(parameter.Value);
                        // Unlike `Execute`, the traced value is not passed through `ToSqlString`,
                        // so byte arrays and nulls print with their default formatting.
                        SqlTrace.Trace(connection, "Return {0} = {1}", parameter.ParameterName, GetTraceValue(parameter, typeof(TOutput)));
                    }
                }

                if (SqlHelper.Settings.ReportTimes)
                {
                    SqlTrace.Trace(connection, "Elapsed time: {0}", stopWatch.Elapsed);
                }

                // Output values are collected in command parameter order and paired positionally
                // with `OutputMapping` fields.
                return CreateVariableOutput(variables.ToArray());
            }
        }

        private static void ResetTrustworthy(SqlConnection connection, SqlException e)
        {
            // Runs the `ResetTrustworthy` procedure on the caller's connection. A failure is
            // traced and rethrown, which ends the caller's retry.
            using (SqlCommand command = CreateCommand(connection, "EXEC ResetTrustworthy"))
            {
                try
                {
                    SqlTrace.Trace(connection, "Start resetting trustworthy because of error: {0}", e.Message);
                    command.ExecuteNonQuery();
                    SqlTrace.Trace(connection, "Reset trustworthy done.");
                }
                catch (SqlException e2)
                {
                    SqlTrace.Trace(connection, "Reset trustworthy failed.");
                    SqlTrace.Trace(connection, "Error - {0}", e2.ToString());
                    throw;
                }
            }
        }

        protected static object GetTraceValue(SqlParameter parameter, Type referenceType)
        {
            object value = parameter.Value;
            foreach (FieldInfo memberInfo in referenceType.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
            {
                // Matches a field name to the parameter name without `@`, ignoring case. Masking
                // only works when a field's name equals the procedure method's parameter name,
                // since parameters were renamed in `CreateCommand`.
                if (memberInfo.Name.Equals(parameter.ParameterName.TrimStart(new char[] { '@' }), StringComparison.OrdinalIgnoreCase))
                {
                    MaskTraceValueAttribute attribute = Attribute.GetCustomAttribute(memberInfo, typeof(MaskTraceValueAttribute)) as MaskTraceValueAttribute;
                    // A marked field always traces as a fixed run of asterisks, whatever its
                    // value. Unmatched parameters trace their real value.
                    value = attribute == null ? parameter.Value : "****************";
                    break;
                }
            }

            return value;
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static string ConvertToInput(IList<string> values)
        {
            // Delegates to `SqlHelper.MulitpleValueString.ConvertToInput`.
            return SqlHelper.MulitpleValueString.ConvertToInput(values);
        }

        protected static Dictionary<string, string> GetTableColumns(string tableTypeName)
        {
            Dictionary<string, string> columns = new Dictionary<string, string>();

            // The type is searched by full name in the executing assembly only. An unknown name
            // yields an empty dictionary rather than an error.
            Type tableType = Assembly.GetExecutingAssembly().GetType(tableTypeName);
            if (tableType != null)
            {
                foreach (FieldInfo memberInfo in tableType.GetFields())
                {
                    // Only fields whose own declaration carries `ColumnAttribute` are kept, since
                    // inherited attributes are not looked up.
                    ColumnAttribute attribute = Attribute.GetCustomAttribute(memberInfo, typeof(ColumnAttribute), false) as ColumnAttribute;
                    if (attribute != null)
                    {
                        string value = string.Empty;
                        // `Variant` is written as `[sql_variant]`. Every other type uses the enum
                        // name, e.g. `NVarChar`.
                        if (attribute.Type == SqlDbType.Variant)
                        {
                            value = "[sql_variant]";
                        }
                        else
                        {
                            value = attribute.Type.ToString();
                        }

                        if (attribute.MaxLength != null)
                        {
                            // A length of -1 means MAX, so `NVarChar` with -1 gives
                            // `NVarChar(MAX)` and with 50 gives `NVarChar(50)`. A null length adds
                            // no suffix.
                            value = string.Format("{0}({1})", value, attribute.MaxLength == -1 ? "MAX" : attribute.MaxLength.ToString());
                        }

                        columns.Add(memberInfo.Name, value);
                    }
                }
            }

            return columns;
        }
        #endregion
    }
}
