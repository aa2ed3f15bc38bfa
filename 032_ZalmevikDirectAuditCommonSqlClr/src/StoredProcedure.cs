namespace Zalmevik.DirectAudit.Common.SqlClr
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Data;
    using System.Data.SqlClient;
    using Microsoft.SqlServer.Server;
    using System.Text;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Encapsulates a Execute Engine stored procedure
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
    public abstract class StoredProcedure<T, TInput, TOutput, TVariables>
        where TInput : struct
        where TOutput : struct
        where TVariables : struct
    {
        /// <summary>
        /// SQL Server error number checked after a failed call; when it appears, ResetTrustworthy
        /// runs and the same command is tried once more.
        /// </summary>
        private const int NO_PERMISSION_RUN_CLR_SP = 10314;
        /// <summary>
        /// This error and the next one are read as an older procedure that has no clientVersion
        /// parameter. They only lead to a retry without that parameter when
        /// SqlHelper.IgnoreVersionCheck is set.
        /// </summary>
        private const int TOO_MANY_ARGUMENTS_SPECIFIED = 8144;
        private const int SHOULD_NO_PARAMETERS_OR_ARGUMENTS_SUPPLIED = 8146;

        /// <summary>
        /// Builds a list of SqlParameters to be used by procedures
        /// </summary>
        /// <returns></returns>
        protected static SqlParameter[] Parameters(TInput input)
        {
            // Keyed by the integer value of the TVariables member. A key present twice means two
            // fields claim the same procedure variable, which is rejected.
            Dictionary<int, SqlParameter> parameters = new Dictionary<int, SqlParameter>();

            // Every public static field of TVariables must be a constant with an int value;
            // GetRawConstantValue is cast to int below.
            FieldInfo[] variableInfos = typeof(TVariables).GetFields(BindingFlags.Static | BindingFlags.Public);

            // Process the input variables
            FieldInfo[] inputInfos = typeof(TInput).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (FieldInfo inputInfo in inputInfos)
            {
                // Every field of the Input struct must carry InputMapping. Output fields without
                // OutputMapping are skipped instead, because they may be result columns.
                InputMappingAttribute inputMapping = Attribute.GetCustomAttribute(inputInfo, typeof(InputMappingAttribute)) as InputMappingAttribute;
                if (inputMapping == null)
                {
                    throw new Exception("Fields in Input struct should have InputMapping attribute mapped to the variables");
                }

                if (parameters.ContainsKey(inputMapping.Variable))
                {
                    // Boxing the int and unboxing it as TVariables only works when TVariables is
                    // an enum backed by int. Formatting then prints the member name rather than
                    // the number.
                    throw new Exception(string.Format("Variable '{0}' is already mapped by another field", (TVariables)(object)inputMapping.Variable));
                }

                object inputValue = typeof(TInput).InvokeMember(inputInfo.Name, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.GetField, null, input, null);
                // This name is temporary. CreateCommand renames each parameter by its position to
                // the procedure method's argument name, so the order of the returned array
                // matters.
                parameters[inputMapping.Variable] = new SqlParameter("@" + (TVariables)(object)inputMapping.Variable, inputValue);

                // A null reference keeps no type information. String and byte[] fields get an
                // explicit type and DBNull so SQL NULL is sent.
                if (inputValue == null)
                {
                    SetSqlDbTypeForNullValue(parameters[inputMapping.Variable], inputInfo.FieldType);
                }
             }

            // Process the output variables
            FieldInfo[] outputInfos = typeof(TOutput).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (FieldInfo outputInfo in outputInfos)
            {
                OutputMappingAttribute outputMapping = Attribute.GetCustomAttribute(outputInfo, typeof(OutputMappingAttribute)) as OutputMappingAttribute;
                // Only OutputMapping fields become output parameters. ColumnMapping fields are
                // filled from result rows instead.
                if (outputMapping != null)
                {
                    if (parameters.ContainsKey(outputMapping.Variable))
                    {
                        throw new Exception(string.Format("Variable '{0}' is already mapped by another field", (TVariables)(object)outputMapping.Variable));
                    }
    
                    SqlParameter outputParameter = new SqlParameter("@" + (TVariables)(object)outputMapping.Variable, outputMapping.DbType, outputMapping.Size);
                    outputParameter.Direction = ParameterDirection.Output;
                    parameters[outputMapping.Variable] = outputParameter;
                }
            }

            // Check that all variables are mapped and direction matches
            for (int index = 0; index < variableInfos.Length; index++)
            {
                FieldInfo info = variableInfos[index];
                // Each declared variable must be mapped exactly once, either by an input field or
                // an output field.
                int value = (int)info.GetRawConstantValue();
                if (!parameters.ContainsKey(value))
                {
                    throw new Exception(string.Format("Variable '{0}' is not mapped", info.Name));
                }

                SqlParameter parameter = parameters[value];
                VariableAttribute variable = Attribute.GetCustomAttribute(info, typeof(VariableAttribute)) as VariableAttribute;
                // A variable without a VariableAttribute, or with any direction other than Output,
                // is expected to come from the Input struct.
                bool inputVariable = true;
                if (variable != null && variable.Direction == Direction.Output)
                {
                    inputVariable = false;
                }

                if (inputVariable && parameter.Direction == ParameterDirection.Output)
                {
                    throw new Exception(string.Format("Variable '{0}' is mapped to Output struct.  It should be mapped to Input struct", info.Name));
                }

                if (!inputVariable && parameter.Direction == ParameterDirection.Input)
                {
                    throw new Exception(string.Format("Variable '{0}' is mapped to Input struct.  It should be mapped to Output struct", info.Name));
                }
            }

            // The order here follows the dictionary's enumeration: input fields first, then output
            // fields, each in field order. CreateCommand pairs this order with the procedure
            // method's arguments.
            List<SqlParameter> result = new List<SqlParameter>();
            foreach (SqlParameter value in parameters.Values)
            {
                result.Add(value);
            }
            return result.ToArray();
        }


        /// <summary>
        /// Create an input parameter
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected static SqlParameter InputParameter(string parameterName, Type valueType, object value)
        {
            SqlParameter parameter = new SqlParameter(parameterName, value);

            // Only a null value needs the type fixed up. For other values SqlParameter infers the
            // type from the value.
            if (value == null)
            {
                SetSqlDbTypeForNullValue(parameter, valueType);
            }

            return parameter;
        }

        /// <summary>
        /// Create an output parameter
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="dbType"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        protected static SqlParameter OutputParameter(string parameterName, SqlDbType dbType, int size)
        {
            SqlParameter parameter = new SqlParameter(parameterName, dbType, size);
            parameter.Direction = ParameterDirection.Output;
            return parameter;
        }

        /// <summary>
        /// Builds a SQL string
        /// </summary>
        /// <param name="values">Values</param>
        /// <returns>SQL string</returns>
        protected static string Build(params object[] values)
        {
            string result = SqlHelper.Build(values);

            return (result);
        }

        /// <summary>
        /// Builds a SQL string
        /// </summary>
        /// <param name="values">Values</param>
        /// <returns>SQL string</returns>
        protected static string ToSql(params object[] values)
        {
            return SqlHelper.Build(values);
        }

        /// <summary>
        /// Converts the value of a type specified by an expression into an equivalent value of another type
        /// </summary>
        /// <param name="type">A value type</param>
        /// <param name="expression">An expression</param>
        /// <returns>A SQL string</returns>
        protected static string Convert(object type, object expression)
        {
            return SqlHelper.Convert(type, expression);
        }

        /// <summary>
        /// Quotes a sql string literals
        /// </summary>
        /// <param name="value">A value</param>
        /// <returns>A SQL string</returns>
        protected static string QuoteChar(string value)
        {
            // Embedded single quotes are doubled. For example, O'Neil becomes 'O''Neil'. A null
            // value yields the empty literal ''.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "'{0}'", value == null ? null : value.Replace("'", "''"));
        }

        /// <summary>
        /// Quotes a sql unicode string literals
        /// </summary>
        /// <param name="value">A value</param>
        /// <returns>A SQL string</returns>
        protected static string QuoteCharUnicode(string value)
        {
            // Same as QuoteChar, but with the N prefix so the literal is nvarchar. For example,
            // O'Neil becomes N'O''Neil'.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "N'{0}'", value == null ? null : value.Replace("'", "''"));
        }

        /// <summary>
        /// Converts DateTime to BigInt
        /// </summary>
        /// <param name="expression">DateTime expression</param>
        /// <returns>BigInt DateTime</returns>
        protected static string DateTimeToBigInt(object expression)
        {
            // A DATETIME cast to FLOAT counts days. Multiplying by 864000000000 (ticks per day:
            // 10,000,000 ticks per second times 86,400 seconds) gives ticks, and the constant
            // offset is then added.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "CAST(CAST({0} AS FLOAT)*864000000000 + 599266080000000000 AS BIGINT)", Build(expression));
        }

        /// <summary>
        /// Converts from BigInt to DateTime
        /// </summary>
        /// <param name="expression">BigInt DateTime expression</param>
        /// <returns>DateTime</returns>
        protected static string BigIntToDateTime(object expression)
        {
            // The reverse of DateTimeToBigInt: remove the offset, then divide by ticks per day to
            // get a FLOAT day count for DATETIME.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "CAST(CAST({0} - 599266080000000000 + 16670 AS FLOAT)/864000000000 AS DATETIME)", Build(expression));
        }


        /// <summary>
        /// Returns the number of columns
        /// </summary>
        /// <returns></returns>
        protected static int ColumnCount
        {
            // Counts only ColumnMapping fields. OutputMapping fields are not result columns.
            get
            {
                int result = 0;

                FieldInfo[] infos = typeof(TOutput).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (FieldInfo info in infos)
                {
                    ColumnMappingAttribute mapping = Attribute.GetCustomAttribute(info, typeof(ColumnMappingAttribute)) as ColumnMappingAttribute;
                    if (mapping != null)
                    {
                        result++;
                    }
                }

                return (result);
            }
        }

        /// <summary>
        /// Returns a string with all column names
        /// </summary>
        protected static string AllColumns
        {
            get
            {
                List<string> parameters = new List<string>();

                FieldInfo[] infos = typeof(TOutput).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (FieldInfo info in infos)
                {
                    ColumnMappingAttribute mapping = Attribute.GetCustomAttribute(info, typeof(ColumnMappingAttribute)) as ColumnMappingAttribute;
                    if (mapping != null)
                    {
                        parameters.Add(mapping.Name);
                    }
                }
                
                // Names are joined in field order, for example "Id, Name, Time". This matches the
                // positional reading in CreateColumnOutput.
                return string.Join(", ", parameters.ToArray());
            }
        }

        /// <summary>
        /// Returns a list of items
        /// </summary>
        /// <param name="items">Items</param>
        /// <returns>SQL string</returns>
        protected static string List(params object[] items)
        {
            return SqlHelper.List(items);
        }

        /// <summary>
        /// If not parameter value is null, set DbDbType properly
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="valueType"></param>
        static private void SetSqlDbTypeForNullValue(SqlParameter parameter, Type valueType)
        {
            SqlDbType type = parameter.SqlDbType;
            int size = parameter.Size;
            object value = parameter.Value;
            if (value == null)
            {
                // Only byte[] and string get an explicit type. Any other null value is sent as
                // DBNull.
                if (valueType == Type.GetType("System.Byte[]"))
                {
                    type = SqlDbType.VarBinary;
                    size = int.MaxValue;
                    // DBNull sends SQL NULL. The size int.MaxValue makes the parameter a
                    // max-length type.
                    value = DBNull.Value;
                }
                else if (valueType == typeof(string))
                {
                    type = SqlDbType.VarChar;
                    size = int.MaxValue;
                    value = DBNull.Value;
                }
                else
                {
                    value = DBNull.Value;
                }
                parameter.SqlDbType = type;
                parameter.Size = size;
                parameter.Value = value;
            }

            return;
        }

        /// <summary>
        /// Reads the current row into a new TOutput. Each ColumnMapping field takes the column at
        /// the same ordinal as its position among mapped fields, so field order must match the
        /// procedure's column order.
        /// </summary>
        private static TOutput CreateColumnOutput(SqlDataReader reader)
        {
            //
            // Compute a mapping: if the number of datareader columns is GREATER than number of return values, split into two stages
            // and then StepOne:====>How many mappings we need
            //
            int mappedColumnNumber = ColumnCount;
            object[] columns = null;
            // When version checks are relaxed, an older procedure may return fewer columns than
            // there are mapped fields. Only that many are read, and the remaining fields keep
            // their default values.
            if (SqlHelper.IgnoreVersionCheck && (mappedColumnNumber > reader.FieldCount))
            {
                columns = new object[reader.FieldCount];
            }
            else
            {
                columns = new object[mappedColumnNumber];
            }
            // Boxed so InvokeMember can set fields on one struct instance. Setting fields on an
            // unboxed struct would change only a copy.
            object result = new TOutput();

            //
            // We will need to move forward until we have 'reader.FieldCount' items to set
            //
            int writingPosition = 0;

            FieldInfo[] infos = typeof(TOutput).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (FieldInfo info in infos)
            {
                ColumnMappingAttribute mapping = Attribute.GetCustomAttribute(info, typeof(ColumnMappingAttribute)) as ColumnMappingAttribute;
                if (mapping != null)
                {
                    // SqlBytes and SqlChars fields need the typed getters. GetValue would return
                    // byte[] or string, which could not be assigned to these fields.
                    if (info.FieldType == typeof(System.Data.SqlTypes.SqlBytes))
                    {
                        columns[writingPosition] = reader.GetSqlBytes(writingPosition);
                    }
                    else if (info.FieldType == typeof(System.Data.SqlTypes.SqlChars))
                    {
                        columns[writingPosition] = reader.GetSqlChars(writingPosition);
                    }
                    else
                    {
                        columns[writingPosition] = reader.GetValue(writingPosition);
                    }

                    if (columns.Length <= writingPosition)
                    {
                        throw new Exception("The number of parameters passed to CreateColumnOutput doesn't match with the number of columns mapped in Output struct");
                    }

                    // DBNull becomes null, so nullable fields receive null. A non-nullable
                    // value-type field fed a NULL column makes this call throw.
                    typeof(TOutput).InvokeMember(info.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetField, null, result, new object[] { columns[writingPosition] == DBNull.Value ? null : columns[writingPosition] });
                    writingPosition++;

                    //
                    // Output struct has more field then what reader returns, so we stop here
                    //
                    if ((SqlHelper.IgnoreVersionCheck && (mappedColumnNumber > reader.FieldCount)) && (writingPosition == reader.FieldCount))
                    {
                        break;
                    }
                }
            }

            // Every slot in columns must have been filled. This catches a reader with more columns
            // than mapped fields, or a mismatch that did not stop early.
            if (columns.Length != writingPosition)
            {
                throw new Exception("The number of parameters passed to CreateColumnOutput doesn't match with the number of columns mapped in Output struct");
            }

            return (TOutput)result;
        }

        /// <summary>
        /// Maps parameters to output
        /// </summary>
        /// <param name="variables"></param>
        /// <returns></returns>
        protected static TOutput CreateVariableOutput(object[] variables)
        {
            object result = new TOutput();

            int readPosition = 0;

            //
            // Set each field with output attribute from the corresponding variable
            //
            FieldInfo[] infos = typeof(TOutput).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (FieldInfo info in infos)
            {
                OutputMappingAttribute mapping = Attribute.GetCustomAttribute(info, typeof(OutputMappingAttribute)) as OutputMappingAttribute;
                if (mapping != null)
                {

                    if (variables.Length <= readPosition)
                    {
                        throw new Exception("The number of variables passed to CreateVariableOutput doesn't match with the number of variables mapped in Output struct");
                    }
                    object value = variables[readPosition++];
                    if (value == DBNull.Value)
                    {
                        value = null;
                    }

                    typeof(TOutput).InvokeMember(info.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetField, null, result, new object[] { value });
                }
            }

            if (variables.Length != readPosition)
            {
                throw new Exception("The number of variables passed to CreateVariableOutput doesn't match with the number of variables mapped in Output struct");
            }

            return (TOutput)result;
        }

        /// <summary>
        /// Creates a command object for the specified type
        /// </summary>
        /// <param name="sql">SQL string</param>
        /// <returns>SQL command object</returns>
        protected static SqlCommand CreateCommand(string sql)
        {
            // No connection is given here; SqlHelper.CreateCommand decides what happens with a
            // null connection.
            return CreateCommand(null, sql);
        }

        /// <summary>
        /// Creates a command object for the specified type and connection
        /// </summary>
        /// <param name="connection">SQL connection</param>
        /// <param name="sql">SQL string</param>
        /// <returns>SQL command object</returns>
        protected static SqlCommand CreateCommand(SqlConnection connection, string sql)
        {
            return (SqlHelper.CreateCommand(connection, sql));
        }
        
        /// <summary>
        /// Creates a command object for the specified type and connection
        /// </summary>
        /// <param name="connection">SQL connection</param>
        /// <param name="sql">SQL string</param>
        /// <param name="isDaStoredProcedure">True if the SQL string is for a stored procedure</param>
        /// <returns>SQL command object</returns>
        protected static SqlCommand CreateCommand(SqlConnection connection, string sql, bool isDaStoredProcedure)
        {
            return (SqlHelper.CreateCommand(connection, sql, isDaStoredProcedure));
        }

        /// <summary>
        /// Creates a command object for the specified type and connection
        /// </summary>
        /// <param name="connection">SQL connection</param>
        /// <param name="input">SQL input struct</param>
        /// <returns>SQL command object</returns>
        protected static SqlCommand CreateCommand(SqlConnection connection, TInput input)
        {
            // First retrieve the stored procedure method information
            bool result = false;
            ParameterInfo[] args = null;
            // The first public static method on T that carries StoredProcedureAttribute defines
            // the procedure's argument names and count. If there is none, the call fails before
            // any SQL runs.
            foreach (MethodInfo info in typeof(T).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (Attribute.GetCustomAttribute(info, typeof(StoredProcedureAttribute)) != null)
                {
                    args = info.GetParameters();
                    result = true;
                    break;
                }
            }

            if (result == false)
            {
                throw new Exception("Unable to bind to the stored procedure implementation");
            }

            // Set up the SQL command by query the variables in the input struct
            SqlCommand command = CreateCommand(connection, typeof(T).Name, true);

            // Log the command
            SqlTrace.Trace(connection, command.CommandText);

            // Any parameter already present after SqlHelper.CreateCommand is taken as the version
            // parameter. In that case the method's first argument must be named clientVersion.
            bool versionParameter = command.Parameters.Count > 0;

            SqlParameter[] sqlParameters = Parameters(input);

            if (versionParameter)
            {
                //
                // If version check is enabled (the extra parameter in command.Parameters), but not match with the number of args in stored proc, need to check the first arg is clientVersion
                //
                if (args.Length == 0 || (!args[0].Name.Equals("clientVersion")))
                {
                    throw new Exception(string.Format("'{0}' parameter is missing in the stored procedure '{1}'", "clientVersion", typeof(T).Name));
                }

                // Example: an Input struct with two fields and one output gives three parameters,
                // so the method must declare four arguments with clientVersion first.
                if (args.Length != sqlParameters.Length + 1)
                {
                    throw new Exception("Number of parameters defined in the stored procedure is not equal to the number of parameters defined in the Input class, or missing clientVersion parameter in the stored procedure.");
                }
            }
            else
            {
                if (args.Length != sqlParameters.Length)
                {
                    throw new Exception("Number of parameters defined in the stored procedure is not equal to the number of parameters defined in the Input class");
                }
            }

            int index = 0;
            if (versionParameter)
            {
                // The version parameter already occupies argument 0, so mapped parameters start at
                // argument 1.
                index = 1; //This is to skip "clientVersion"
            }

            for (int i = 0; i < sqlParameters.Length; i++)
            {
                // Renames by position. The i-th built parameter takes the i-th remaining method
                // argument name, so Parameters() order must follow the method signature.
                sqlParameters[i].ParameterName = "@" + args[index].Name;
                if (sqlParameters[i].Direction != ParameterDirection.Output)
                {
                    // Output parameters have no value yet, so only inputs are traced. Masking is
                    // looked up by field name against the renamed parameter, so only fields named
                    // like the argument get masked.
                    SqlTrace.Trace(connection, "{0} = {1}", sqlParameters[i].ParameterName, ToSqlString(GetTraceValue(sqlParameters[i], typeof(TInput))));
                }
                index++;
            }
            command.Parameters.AddRange(sqlParameters);

            return command;
        }

        /// <summary>
        /// Convert a data value to DA sql string
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected static string ToSqlString(object data)
        {
            if (data == null)
            {
                return "NULL";
            }

            // byte[] is shown as a hex literal. For example, {0x01, 0xAB} becomes 0x01AB.
            if (data.GetType() == typeof(byte[]))
            {
                byte[] value = (byte[])data;

                StringBuilder sb = new StringBuilder("0x");
                sb.Append(BitConverter.ToString(value).Replace("-", ""));
                return sb.ToString();
            }

            return data.ToString();
        }


        /// <summary>
        /// Executes the command and returns a collection of objects
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="input">Input struct</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "1: This is defined in stored procedure class.  2: This is the pattern.")]
        public static IEnumerable<TOutput> Execute(string connectionString, TInput input)
        {
            // A timeout of -1 leaves CommandTimeout at its default.
            return Execute(connectionString, input, CommandBehavior.Default, -1);
        }

        /// <summary>
        /// Executes the command and returns a collection of objects
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="input">Input struct</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "1: This is defined in stored procedure class.  2: This is the pattern.")]
        public static IEnumerable<TOutput> Execute(SqlConnection connection, TInput input)
        {
            return Execute(connection, input, CommandBehavior.Default, -1);
        }

        /// <summary>
        /// Executes the command and returns a collection of objects
        /// </summary>
        /// <param name="connectionString">Connection</param>
        /// <param name="input">Input struct</param>
        /// <param name="behavior">Specifies how a command string is interpreted and results are returned</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "1: This is defined in stored procedure class.  2: This is the pattern.")]
        public static IEnumerable<TOutput> Execute(string connectionString, TInput input, CommandBehavior behavior)
        {
            return Execute(connectionString, input, behavior, -1);
        }

        /// <summary>
        /// Executes the command and returns a collection of objects
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="input">Input struct</param>
        /// <param name="behavior">Specifies how a command string is interpreted and results are returned</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "1: This is defined in stored procedure class.  2: This is the pattern.")]
        public static IEnumerable<TOutput> Execute(SqlConnection connection, TInput input, CommandBehavior behavior)
        {
            return Execute(connection, input, behavior, -1);
        }

        /// <summary>
        /// Executes the command and returns a collection of objects
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        /// <param name="input">Input struct</param>
        /// <param name="behavior">Specifies how a command string is interpreted and results are returned</param>
        /// <param name="commandTimeout">Timeout in the unit of seconds, a negative number will be ignored, according to behavior of System.Data.SqlClient.SqlCommand.CommandTimeout</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "1: This is defined in stored procedure class.  2: This is the pattern. 3: needed for streaming results")]
        public static IEnumerable<TOutput> Execute(string connectionString, TInput input, CommandBehavior behavior, int commandTimeout)
        {
            // This is an iterator, so the connection opens only when enumeration starts. It is
            // disposed when enumeration ends or the enumerator is disposed early.
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                foreach (TOutput result in Execute(connection, input, behavior, commandTimeout))
                {
                    yield return result;
                }
            }
        }

        /// <summary>
        /// Executes the command and returns a collection of objects
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="input">Input struct</param>
        /// <param name="behavior">Specifies how a command string is interpreted and results are returned</param>
        /// <param name="commandTimeout">Timeout in the unit of seconds, a negative number will be ignored, according to behavior of System.Data.SqlClient.SqlCommand.CommandTimeout</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "1: This is defined in stored procedure class.  2: This is the pattern. 3: needed for streaming results")]
        public static IEnumerable<TOutput> Execute(SqlConnection connection, TInput input, CommandBehavior behavior, int commandTimeout)
        {
            // Nothing executes until the first MoveNext, so building the command and any mapping
            // errors surface at enumeration, not at the call.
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
                    catch (SqlException e)
                    {
                        //
                        // IgnoreVersionCheck = true: means 'GoldenGate' has loosened the version check
                        //
                        SqlParameter versionParameter = null;
                        // Retried only for the argument-count errors with the relaxed check on.
                        // The retry sends the same command without clientVersion; any other error
                        // is rethrown to the outer handler.
                        if (IgnoreVersionCheck(command, e, out versionParameter))
                        {
                            command.Parameters.Remove(versionParameter);
                            reader = command.ExecuteReader(behavior);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                catch (SqlException e)
                {
                    // A failure from the version retry also lands here. After the permission
                    // error, the reset is followed by exactly one more attempt.
                    if (e.Number == NO_PERMISSION_RUN_CLR_SP)
                    {
                        ResetTrustworthy(connection, e);
                        
                        try
                        {
                            reader = command.ExecuteReader(behavior);
                        }
                        catch (SqlException e2)
                        {
                            SqlTrace.Trace(connection, "Error - {0}", e2.ToString());
                            throw;
                        }
                    }
                    else
                    {
                        SqlTrace.Trace(connection, "Error - {0}", e.ToString());
                        throw;
                    }
                }

                int count = 0;
                try
                {
                    while (true)
                    {
                        while (reader.Read())
                        {
                            count++;
                            // Each row is mapped as it is read. The consumer sees rows before
                            // later result sets or output values exist.
                            yield return CreateColumnOutput(reader);
                        }

                        // Rows from all result sets are returned, and all must map to the same
                        // TOutput shape.
                        bool hasNextResult = reader.NextResult();
                        if (!hasNextResult)
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    // Runs on normal completion and when the consumer stops early. Cancel comes
                    // before Close so closing does not have to read out the remaining results.
                    command.Cancel();
                    reader.Close();
                }

                // Reached only if the consumer enumerated to the end, so the row count and output
                // values are skipped when iteration stops early.
                SqlTrace.Trace(connection, "Number of rows returned: {0}", count);

                // Output parameter values are available only after the reader is closed, which is
                // why they are collected here.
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
                    // Output values arrive as one extra TOutput after all rows. It is yielded only
                    // when the procedure has output parameters.
                    yield return CreateVariableOutput(variables.ToArray());
                }
            }
        }

        private static bool IgnoreVersionCheck(SqlCommand command, SqlException e, out SqlParameter versionParameter)
        {
            versionParameter = null;

            if (SqlHelper.IgnoreVersionCheck)
            {
                // Both conditions must hold, and a clientVersion parameter must also be found on
                // the command. Otherwise the original error stands.
                if ((e.Number == TOO_MANY_ARGUMENTS_SPECIFIED) || (e.Number == SHOULD_NO_PARAMETERS_OR_ARGUMENTS_SUPPLIED))
                {
                    versionParameter = GetVersionParameter(command, e);
                }
            }

            return (versionParameter != null);
        }

        private static SqlParameter GetVersionParameter(SqlCommand command, SqlException e)
        {
            SqlParameter versionParameter = null;

            foreach (SqlParameter parameter in command.Parameters)
            {
                // The name may appear with or without the @ prefix, depending on how SqlHelper
                // added it.
                if ((parameter.ParameterName == "@clientVersion") || (parameter.ParameterName == "clientVersion"))
                {
                    versionParameter = parameter;
                    break;
                }
            }

            return versionParameter;
        }

        /// <summary>
        /// Executes the command and returns a collection of objects
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="input">Input struct</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "1: This is defined in stored procedure class.  2: This is the pattern.")]
        public static TOutput ExecuteNonQuery(string connectionString, TInput input)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                return ExecuteNonQuery(connection, input);
            }
        }

        /// <summary>
        /// Executes the command and returns a collection of objects
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="input">Input struct</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "1: This is defined in stored procedure class.  2: This is the pattern.")]
        public static TOutput ExecuteNonQuery(SqlConnection connection, TInput input)
        {
            // The timer covers command building, retries and output collection. It is reported
            // only when ReportTimes is set.
            System.Diagnostics.Stopwatch stopWatch = System.Diagnostics.Stopwatch.StartNew();

            using (SqlCommand command = CreateCommand(connection, input))
            {
                try
                {
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (SqlException e)
                    {
                        //
                        // IgnoreVersionCheck = true: means 'GoldenGate' has loosened the version check
                        //
                        SqlParameter versionParameter = null;
                        if (IgnoreVersionCheck(command, e, out versionParameter))
                        {
                            command.Parameters.Remove(versionParameter);
                            command.ExecuteNonQuery();
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                catch (SqlException e)
                {
                    if (e.Number == NO_PERMISSION_RUN_CLR_SP)
                    {
                        ResetTrustworthy(connection, e);

                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (SqlException e2)
                        {
                            SqlTrace.Trace(connection, "Error - {0}", e2.ToString());
                            throw;
                        }
                    }
                    else
                    {
                        SqlTrace.Trace(connection, "Error - {0}", e.ToString());
                        throw;
                    }
                }

                List<object> variables = new List<object>();
                foreach (SqlParameter parameter in command.Parameters)
                {
                    if (parameter.Direction == ParameterDirection.Output)
                    {
                        variables.Add(parameter.Value);
                        // The value is traced as is, without ToSqlString, so byte[] values print
                        // as the type name rather than hex.
                        SqlTrace.Trace(connection, "Return {0} = {1}", parameter.ParameterName, GetTraceValue(parameter, typeof(TOutput)));
                    }
                }

                if (SqlHelper.Settings.ReportTimes)
                {
                    SqlTrace.Trace(connection, "Elapsed time: {0}", stopWatch.Elapsed);
                }
            
                // Always returns a TOutput. With no output parameters, every field keeps its
                // default value.
                return CreateVariableOutput(variables.ToArray());
            }
        }

        /// <summary>
        /// Runs the ResetTrustworthy procedure on the same connection. If it fails, the error is
        /// traced and rethrown, and the caller makes no retry.
        /// </summary>
        static private void ResetTrustworthy(SqlConnection connection, SqlException e)
        {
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

        /// <summary>
        /// Finds a field on referenceType whose name matches the parameter name without @, ignoring
        /// case. If that field has MaskTraceValue, a fixed mask is returned instead of the value.
        /// Without a matching field the raw value is returned.
        /// </summary>
        protected static object GetTraceValue(SqlParameter parameter, Type referenceType)
        {
            object value = parameter.Value;
            foreach (FieldInfo info in referenceType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (info.Name.Equals(parameter.ParameterName.TrimStart(new char[] { '@' }), StringComparison.OrdinalIgnoreCase))
                {
                    MaskTraceValueAttribute mask = info == null ? null : Attribute.GetCustomAttribute(info, typeof(MaskTraceValueAttribute)) as MaskTraceValueAttribute;
                    value = mask == null ? parameter.Value : "****************";
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// Converts list values to a comma delimited string.  This can be used as an input to a input struct multiple value UDT property
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "1: This is helper method.  2: This is pattern for CLR stored procedure.")]
        public static string ConvertToInput(IList<string> values)
        {
            return SqlHelper.MulitpleValueString.ConvertToInput(values);
        }
    }
}
