/*
 * Turns a compiled CLR assembly into T-SQL deployment text, using reflection to find what to
 * create. Each public entry point creates a StringBuilder and passes it, in a fixed order, through
 * private generators that append batches separated by GO. The assembly's bytes become a hex
 * literal for CREATE or ALTER ASSEMBLY. Types carrying TableAttribute become tables with
 * constraints and indexes, and public static methods carrying StoredProcedureAttribute become
 * procedures or functions bound through EXTERNAL NAME. The assembly must come first because the
 * procedures bind to it, and the trustworthy-reset procedure comes last; audit-trail seed data is
 * read from an embedded XML resource and turned into upsert statements.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Xml.Serialization;

namespace Zalmevik.DirectAudit.Common.SqlClr
{
    /// <summary>
    /// All members are static and the class holds no state; each generator either appends to a
    /// StringBuilder owned by the caller or returns a new string, so calls for different databases
    /// never share anything.
    /// </summary>
    public class SqlScript
    {
        /// <summary>
        /// Used for the existence check, the CREATE or ALTER, and the GRANT of the
        /// trustworthy-reset procedure, so all three always refer to the same object.
        /// </summary>
        const string RESET_TRUSTWORTHY_STORED_PROCEDURE_NAME = "ResetTrustworthy";
        /// <summary>
        /// T-SQL binary literal prefix; with no bytes after it, it is a zero-length binary value,
        /// which is what a null or empty array produces.
        /// </summary>
        const string EMPTY_BINARY_STRING = "0x";

        /// <summary>
        /// Writes every byte as exactly two uppercase hex digits with the invariant culture, so
        /// output does not depend on machine settings; for example bytes 0x4D and 0x5A give
        /// "0x4D5A", and a null array gives just "0x".
        /// </summary>
        static string GetSqlBinaryString(byte[] bytes)
        {
            StringBuilder sql = new StringBuilder(EMPTY_BINARY_STRING);
            if (bytes != null)
            {
                foreach (byte b in bytes)
                {
                    sql.Append(b.ToString("X2", CultureInfo.InvariantCulture));
                }
            }
            return sql.ToString();
        }

        /// <summary>
        /// Shorthand for a plain CREATE ASSEMBLY on a fresh database, followed by the
        /// database-version write.
        /// </summary>
        static void GenerateAssemblyScript(StringBuilder sql, Assembly assembly, Stream assemblyStream, string assemblyName)
        {
            GenerateAssemblyScript(sql, assembly, assemblyStream, assemblyName, false);
        }

        /// <summary>
        /// Shorthand that leaves isForUpgrade false, so the database-version SQL is still appended
        /// after the assembly batch.
        /// </summary>
        static void GenerateAssemblyScript(StringBuilder sql, Assembly assembly, Stream assemblyStream, string assemblyName,
            bool alterIfExists)
        {
            GenerateAssemblyScript(sql, assembly, assemblyStream, assemblyName, alterIfExists, false);
        }

        /// <summary>
        /// Emits one CREATE ASSEMBLY, or with alterIfExists an IF EXISTS block that alters the
        /// existing assembly and otherwise creates it. The permission set is read by reflection
        /// from the assembly itself, and the binary is embedded as a hex literal. When isForUpgrade
        /// is true the version write is left out, because the upgrade script writes the version
        /// itself after the old assembly is dropped.
        /// </summary>
        static void GenerateAssemblyScript(StringBuilder sql, Assembly assembly, Stream assemblyStream, string assemblyName,
            bool alterIfExists, bool isForUpgrade)
        {
            string accessType = string.Empty;
            // Looks for a type whose simple name is AssemblyAccessType in any namespace, ignoring
            // case; the loop stops at the first match, so only one such type is consulted.
            foreach (Type type in assembly.GetTypes())
            {
                if (type.Name.Equals("AssemblyAccessType", StringComparison.InvariantCultureIgnoreCase))
                {
                    FieldInfo field = type.GetField("EXTERNAL_ACCESS", BindingFlags.Public | BindingFlags.Static);
                    // The field must be a public static bool, or the cast throws. When it is
                    // missing or false, accessType stays empty and CREATE ASSEMBLY falls back to
                    // SQL Server's default SAFE permission set.
                    if (field != null && (bool)field.GetValue(null))
                        accessType = "WITH PERMISSION_SET = EXTERNAL_ACCESS";
                    break;
                }
            }

            // The whole stream is buffered at once. Position is reset first, so a stream that was
            // already read is read again from the start; this needs a seekable stream, because
            // setting Position on one that is not seekable throws.
            byte[] data = new byte[assemblyStream.Length];
            assemblyStream.Position = 0;
            assemblyStream.Read(data, 0, data.Length);
            var hex = GetSqlBinaryString(data);

            sql.AppendLine("");
            // Upgrade form: IF EXISTS(assembly) BEGIN [alter only if MvID differs] END ELSE BEGIN
            // CREATE ... END. It runs in the same batch as the CREATE below, and the closing END
            // is appended just before GO.
            if (alterIfExists)
            {
                sql.AppendFormat("IF EXISTS(SELECT name FROM sys.assemblies WHERE name = '{0}')", assemblyName);
                sql.AppendLine();
                sql.AppendLine("BEGIN");

                // The module version id changes with each build. Comparing it with the MvID that
                // SQL Server stores for the assembly means ALTER ASSEMBLY only runs when the
                // deployed binary is a different build; ISNULL turns a missing property into an
                // empty string, so the comparison still runs.
                var moduleVersionId = assembly.ManifestModule.ModuleVersionId.ToString();
                sql.AppendFormat("IF CAST(ISNULL(ASSEMBLYPROPERTY('{0}' , 'MvID'), '') AS VARCHAR(MAX)) <> '{1}'", assemblyName, moduleVersionId);
                sql.AppendLine("BEGIN");
                // Any files attached to the assembly, such as the .pdb added by
                // GenerateAssemblySymbolScript, are dropped first inside TRY with an empty CATCH,
                // so an assembly with no files does not stop the script.
                sql.AppendLine("BEGIN TRY");
                sql.Append("ALTER ASSEMBLY ").AppendLine("[" + assemblyName + "]");
                sql.AppendLine("DROP FILE ALL");
                sql.AppendLine("END TRY");
                sql.AppendLine("BEGIN CATCH");
                sql.AppendLine("END CATCH");
                sql.Append("ALTER ASSEMBLY ").AppendLine("[" + assemblyName + "]");
                sql.AppendLine("FROM");
                sql.AppendLine(hex);
                sql.AppendLine("END");
                sql.AppendLine("END");
                sql.AppendLine("ELSE");
                sql.AppendLine("BEGIN");
            }

            sql.Append("CREATE ASSEMBLY ");
            sql.AppendLine("[" + assemblyName + "]");
            sql.AppendLine("AUTHORIZATION [dbo]");
            sql.AppendLine("FROM ");
            sql.AppendLine(hex);
            sql.AppendLine(accessType);
            // Closes the ELSE block opened for the alter path; without alterIfExists nothing is
            // added, so the CREATE stands alone.
            sql.Append(alterIfExists ? "END\r\n" : string.Empty);
            // Ends the batch so later batches, such as the version write and the procedures, can
            // reference the new assembly.
            sql.AppendLine("GO");

            // write database version stored procedure after assembly is created.
            if (!isForUpgrade)
            {
                // Only on the setup and procedure paths; the upgrade path appends the same call at
                // its very end instead.
                sql.AppendLine(DatabaseVersion.GenerateWriteDatabaseVersionSql(assembly, assemblyName));
                sql.AppendLine("GO");
            }
        }

        /// <summary>
        /// Emits CREATE TABLE for a type that carries TableAttribute, unless SuppressCreation is
        /// set, followed by its constraints, GO, any indexes and an optional full-text index.
        /// Column and constraint names come from reflection: each column is a public field with
        /// ColumnAttribute, and constraints refer to columns by int keys resolved through the
        /// public static constants of a type. Types without TableAttribute add nothing.
        /// </summary>
        static void GenerateTableScript(StringBuilder sql, Type type)
        {
            TableAttribute tableAttribute = Attribute.GetCustomAttribute(type, typeof(TableAttribute), false) as TableAttribute;
            if (tableAttribute != null && !tableAttribute.SuppressCreation)
            {
                sql.Append("CREATE TABLE ");
                sql.AppendLine(tableAttribute.Name);
                sql.AppendLine("(");

                // Each public field that carries ColumnAttribute becomes one line "[Name]
                // [Type](len) [IDENTITY(1,1)] NULL|NOT NULL ..." ending in a comma; fields without
                // the attribute are skipped.
                foreach (FieldInfo field in type.GetFields())
                {
                    ColumnAttribute columnAttribute = Attribute.GetCustomAttribute(field, typeof(ColumnAttribute), false) as ColumnAttribute;
                    if (columnAttribute != null)
                    {
                        sql.Append("    [" + field.Name + "]");
                        sql.Append(" ");
                        // sql_variant has no SqlDbType name that SQL Server accepts, so it is
                        // spelled out; every other type uses the enum name in brackets.
                        if (columnAttribute.Type == SqlDbType.Variant)
                        {
                            // SqlDbType.Variant was a little disorderly, which may be unregistered, so using the string name instead.
                            sql.Append("[sql_variant]");
                        }
                        else
                        {
                            // The enum name is used as the SQL type name, for example
                            // SqlDbType.NVarChar gives "[NVarChar]"; SQL Server type names are not
                            // case-sensitive.
                            sql.Append("[" + columnAttribute.Type + "]");
                        }
                        // MaxLength is nullable: null adds no length, -1 adds "(MAX)", and any
                        // other value is written as is, for example 256 gives "(256)".
                        if (columnAttribute.MaxLength != null)
                        {
                            sql.AppendFormat("({0})", columnAttribute.MaxLength == -1 ? "MAX" : columnAttribute.MaxLength.ToString());
                        }
                        sql.Append(" ");
                        // Identity columns always start at 1 and step by 1.
                        sql.Append(columnAttribute.IsIdentity ? "IDENTITY(1,1) " : "");
                        sql.Append(columnAttribute.IsNullable ? "NULL" : "NOT NULL");

                        // ForeignTable is a Type whose TableAttribute gives the referenced table,
                        // and ForeignKey is an int matched against the values of that type's
                        // public static constants. When the referenced type has no TableAttribute,
                        // the column gets neither a foreign key nor a default.
                        if (columnAttribute.ForeignTable != null)
                        {
                            TableAttribute fTableAttribute = Attribute.GetCustomAttribute(columnAttribute.ForeignTable,
                                typeof(TableAttribute), false) as TableAttribute;
                            if (fTableAttribute != null)
                            {
                                var fKeys = new Dictionary<int, string>();
                                foreach (FieldInfo fieldInfo in columnAttribute.ForeignTable.GetFields(BindingFlags.Public | BindingFlags.Static))
                                {
                                    // Maps each public static constant's value to its field name;
                                    // every such field must be an int literal, or
                                    // GetRawConstantValue or the cast throws. When two constants
                                    // share a value, the one read later wins.
                                    fKeys[(int)fieldInfo.GetRawConstantValue()] = fieldInfo.Name;
                                }

                                // Example: for table A, column UserId, and a referenced type with
                                // TableAttribute name B holding const int Id = 0 and ForeignKey 0,
                                // this gives " CONSTRAINT [FK_A_UserId] FOREIGN KEY([UserId])
                                // REFERENCES [B]([Id])". A ForeignKey with no matching constant
                                // throws KeyNotFoundException.
                                sql.Append(string.Format(" CONSTRAINT [FK_{0}_{1}] FOREIGN KEY([{1}]) REFERENCES [{2}]([{3}])",
                                    tableAttribute.Name, field.Name, fTableAttribute.Name, fKeys[columnAttribute.ForeignKey]));

                                // FkDeleteAction set to true makes deleting the referenced row
                                // also delete these rows.
                                if (columnAttribute.FkDeleteAction)
                                {
                                    sql.Append(" ON DELETE CASCADE ");
                                }
                            }
                        }
                        else if (!columnAttribute.IsIdentity)
                        {
                            // Add default value for SQL.
                            string defaultValue = null;
                            // Defaults are only written for columns that are neither foreign keys
                            // nor identities. IsDefaultQuoted decides whether the text is wrapped
                            // in single quotes: "0" unquoted gives "DEFAULT 0", and "abc" quoted
                            // gives "DEFAULT 'abc'".
                            if(columnAttribute.DefaultValue != null)
                            {
                                defaultValue = columnAttribute.DefaultValue;
                                if (columnAttribute.IsDefaultQuoted)
                                {
                                    sql.Append(" DEFAULT '" + defaultValue + "'");
                                }
                                else
                                {
                                    sql.Append(" DEFAULT " + defaultValue);
                                }
                            }
                        }
                        // Every column line ends with a comma, including the last; the table-level
                        // constraints below and the closing parenthesis follow it directly.
                        sql.AppendLine(",");
                    }
                }

                // A unique constraint named UK_{table}; its int column keys resolve through the
                // table type's own public static int constants, the same key-to-name convention
                // used for foreign keys.
                UniqueConstraintAttribute uniqueConstraintAttribute = Attribute.GetCustomAttribute(type, typeof(UniqueConstraintAttribute), false) as UniqueConstraintAttribute;
                if (uniqueConstraintAttribute != null)
                {
                    sql.Append("    CONSTRAINT [UK_");
                    sql.Append(tableAttribute.Name);
                    sql.AppendLine("] UNIQUE NONCLUSTERED");
                    sql.AppendLine("    (");

                    var fKeys = new Dictionary<int, string>();
                    foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        fKeys[(int)fieldInfo.GetRawConstantValue()] = fieldInfo.Name;
                    }

                    // Writes a comma before every column except the first, so keys {1, 2} mapped
                    // to A and B give "[A],\n[B]".
                    bool firstTime = true;
                    foreach (int key in uniqueConstraintAttribute.Columns)
                    {
                        if (firstTime)
                        {
                            firstTime = false;
                        }
                        else
                        {
                            sql.AppendLine(",");
                        }

                        sql.Append("        [" + fKeys[key] + "]");
                    }
                    sql.AppendLine("");
                    sql.AppendLine("    )");
                }

                // Also written as a UK_{table} constraint. It starts with a comma when the unique
                // constraint above was already written, so the two items are separated correctly.
                UniqueIndexAttribute uniqueIndexAttribute = Attribute.GetCustomAttribute(type, typeof(UniqueIndexAttribute), false) as UniqueIndexAttribute;
                if (uniqueIndexAttribute != null)
                {
                    sql.Append(uniqueConstraintAttribute != null ? "    ,CONSTRAINT [UK_" : "    CONSTRAINT [UK_");
                    sql.Append(tableAttribute.Name);
                    sql.AppendLine("] UNIQUE NONCLUSTERED");
                    sql.AppendLine("    (");

                    var fKeys = new Dictionary<int, string>();
                    foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        fKeys[(int)fieldInfo.GetRawConstantValue()] = fieldInfo.Name;
                    }

                    bool firstTime = true;
                    int sortIndex = 0;
                    foreach (int key in uniqueIndexAttribute.Columns)
                    {
                        if (firstTime)
                        {
                            firstTime = false;
                        }
                        else
                        {
                            sql.AppendLine(",");
                        }

                        sql.Append("        [" + fKeys[key] + "]");
                        // SortOrders runs in parallel with Columns by position: 0 means ASC and
                        // any other value DESC. For example Columns {2, 5} with SortOrders {0, 1}
                        // gives "[X] ASC, [Y] DESC". A non-empty SortOrders must be at least as
                        // long as Columns, or the index throws.
                        if (uniqueIndexAttribute.SortOrders != null && uniqueIndexAttribute.SortOrders.Count > 0)
                        {
                            var order = (int)uniqueIndexAttribute.SortOrders[sortIndex] == 0 ? "ASC" : "DESC";
                            sql.Append(" " + order);
                        }

                        sortIndex++;
                    }
                    sql.AppendLine("");
                    sql.AppendLine("    )");
                    // With IGNORE_DUP_KEY ON, SQL Server skips duplicate rows in an insert with a
                    // warning instead of failing the whole statement.
                    if (uniqueIndexAttribute.IgnoreDuplicateKey)
                    {
                        sql.AppendLine("WITH (IGNORE_DUP_KEY = ON)");
                    }
                }

                // Clustered primary key named PK_{table}. It needs a leading comma when either
                // unique block was written, because those blocks do not end with a comma.
                PrimaryConstraintAttribute primaryConstraintAttribute = Attribute.GetCustomAttribute(type, typeof(PrimaryConstraintAttribute), false) as PrimaryConstraintAttribute;
                if (primaryConstraintAttribute != null)
                {
                    if (uniqueIndexAttribute != null || uniqueConstraintAttribute != null)
                    {
                        sql.Append("    ,CONSTRAINT [PK_");
                    }
                    else
                    {
                        sql.Append("    CONSTRAINT [PK_");
                    }
                    sql.Append(tableAttribute.Name);
                    sql.AppendLine("] PRIMARY KEY CLUSTERED");
                    sql.AppendLine("    (");

                    var fKeys = new Dictionary<int, string>();
                    foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        fKeys[(int)fieldInfo.GetRawConstantValue()] = fieldInfo.Name;
                    }
                    bool firstKey = true;
                    foreach (int key in primaryConstraintAttribute.Columns)
                    {
                        if (firstKey)
                        {
                            firstKey = false;
                        }
                        else
                        {
                            sql.AppendLine(",");
                        }

                        sql.Append("        [" + fKeys[key] + "]");
                    }
                    sql.AppendLine("");
                    sql.AppendLine("    )");
                }
                // Closes CREATE TABLE. GO separates it from the index statements that follow,
                // which need the table to exist.
                sql.AppendLine(")");
                sql.AppendLine("");
                sql.AppendLine("GO");
                sql.AppendLine("");

                // Attribute.GetCustomAttributes returns an array of the requested attribute type,
                // empty when there is none, so several IndexAttributes each produce their own
                // index.
                IndexAttribute[] indexAttributes = Attribute.GetCustomAttributes(type, typeof(IndexAttribute), false) as IndexAttribute[];
                if (indexAttributes != null)
                {
                    var fKeys = new Dictionary<int, string>();
                    foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        fKeys[(int)fieldInfo.GetRawConstantValue()] = fieldInfo.Name;
                    }

                    foreach (IndexAttribute indexAttribute in indexAttributes)
                    {
                        // Indexes with no key columns are skipped. The name is IX_{table}_{key
                        // columns joined by _}. For example keys mapping to UserId and Time on
                        // table T give "CREATE INDEX [IX_T_UserId_Time] ON [T] ([UserId],
                        // [Time])", and included columns are added as an INCLUDE list.
                        if (indexAttribute.Columns.Count > 0)
                        {
                            // Build the index name as well as the columns that are part of the key
                            string indexTableName = tableAttribute.Name;
                            List<string> indexKeyColumns = new List<string>();
                            foreach (int key in indexAttribute.Columns)
                                indexKeyColumns.Add(fKeys[key]);
                            List<string> indexIncludedColumns = new List<string>();
                            foreach (int key in indexAttribute.IncludedColumns)
                                indexIncludedColumns.Add(fKeys[key]);
                            string indexName = string.Format(CultureInfo.InvariantCulture, "IX_{0}_{1}",
                                indexTableName, string.Join("_", indexKeyColumns.ToArray()));
                            string indexKeyColumnsString = "[" + String.Join("], [", indexKeyColumns.ToArray()) + "]";
                            if (indexIncludedColumns.Count == 0)
                            {
                                sql.AppendLine(string.Format(CultureInfo.InvariantCulture, "CREATE INDEX [{0}] ON [{1}] ({2})", indexName, indexTableName, indexKeyColumnsString));
                            }
                            else
                            {
                                string indexIncludedColumnsString = "[" + String.Join("], [", indexIncludedColumns.ToArray()) + "]";
                                sql.AppendLine(string.Format(CultureInfo.InvariantCulture, "CREATE INDEX [{0}] ON [{1}] ({2}) INCLUDE ({3})", indexName, indexTableName, indexKeyColumnsString, indexIncludedColumnsString));
                            }
                            sql.AppendLine("GO");
                            sql.AppendLine();
                        }
                    }
                }

                // A full-text index needs a single-column unique key index. The primary key is
                // used when it has exactly one column, otherwise a one-column unique constraint;
                // if neither qualifies, no full-text index is emitted.
                FullTextColumnAttribute fullTextColumnAttribute = Attribute.GetCustomAttribute(type, typeof(FullTextColumnAttribute), false) as FullTextColumnAttribute;
                if (fullTextColumnAttribute != null)
                {
                    string pkIndexName = string.Empty;
                    if (primaryConstraintAttribute != null && primaryConstraintAttribute.Columns.Count == 1)
                    {
                        pkIndexName = string.Format(CultureInfo.CurrentCulture, "[PK_{0}]", tableAttribute.Name);
                    }
                    else if (uniqueConstraintAttribute != null && uniqueConstraintAttribute.Columns.Count == 1)
                    {
                        pkIndexName = string.Format(CultureInfo.CurrentCulture, "[UK_{0}]", tableAttribute.Name);
                    }

                    if (!string.IsNullOrEmpty(pkIndexName))
                    {
                        sql.Append("CREATE FULLTEXT INDEX ON ");
                        sql.Append(tableAttribute.Name);
                        sql.Append("(");

                        List<string> columnNames = new List<string>();
                        var fKeys = new Dictionary<int, string>();
                        foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                        {
                            fKeys[(int)fieldInfo.GetRawConstantValue()] = fieldInfo.Name;
                        }
                        foreach (int key in fullTextColumnAttribute.Columns)
                        {
                            columnNames.Add(string.Format(CultureInfo.CurrentCulture, "[{0}]", fKeys[key]));
                        }
                        sql.Append(string.Join(",", columnNames.ToArray()));

                        sql.Append(") ");
                        sql.Append("KEY INDEX ");
                        sql.Append(pkIndexName);
                        // CHANGE_TRACKING AUTO makes SQL Server keep the full-text index up to
                        // date as rows change.
                        sql.AppendLine(" WITH CHANGE_TRACKING AUTO ");
                        sql.AppendLine("");
                        sql.AppendLine("GO");
                        sql.AppendLine("");
                    }
                }
            }
        }

        /// <summary>
        /// Drop-and-create form, used by the setup and procedure-only scripts.
        /// </summary>
        static void GenerateStoredProcedureScript(StringBuilder sql, Type type, string assemblyName, string customExecuteAs)
        {
            GenerateStoredProcedureScript(sql, type, assemblyName, false, customExecuteAs);
        }

        /// <summary>
        /// For each public static method carrying StoredProcedureAttribute, on a type that
        /// IsStoredProcedureType accepts, emits the drop-and-create or the alter-or-create of a CLR
        /// procedure or function, then its GRANTs. The SQL object is named after the type, not the
        /// method; the method name appears only in EXTERNAL NAME.
        /// </summary>
        static void GenerateStoredProcedureScript(StringBuilder sql, Type type, string assemblyName, bool alterIfExists, string customExecuteAs)
        {
            if (IsStoredProcedureType(type))
            {
                foreach (MethodInfo mi in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    // This overload of GetCustomAttribute also looks at inherited attributes,
                    // unlike the table lookups, which pass false.
                    StoredProcedureAttribute attr = Attribute.GetCustomAttribute(mi, typeof(StoredProcedureAttribute)) as StoredProcedureAttribute;
                    if (attr != null)
                    {
                        string script;
                        bool asFunction = attr.AsFunction;
                        // Methods with DoNotRegister set produce no SQL at all, including no
                        // GRANT.
                        if (!attr.DoNotRegister)  // some stored procedures should not be registered
                        {
                            if (asFunction)
                                script = GenerateFunctionDefinitionScript(type, assemblyName, mi, attr, customExecuteAs);
                            else
                                script = GenerateStoreProcedureDefinitionScript(type, assemblyName, mi, attr, customExecuteAs);

                            // xtype FS is a CLR scalar function and PC a CLR stored procedure, so
                            // the check matches the kind about to be created.
                            sql.AppendLine(string.Format("if exists(select 1 from sysobjects where id=object_id('[dbo].{0}') and xtype='{1}')",
                                type.Name, asFunction ? "FS" : "PC"));

                            if (alterIfExists)
                            {
                                // CREATE or ALTER PROCEDURE must be the first statement in its
                                // batch, so inside IF it is run through sp_executesql as a string;
                                // single quotes in the definition are doubled so the N'...'
                                // literal stays intact.
                                string scriptText = script.Replace("'", "''");

                                sql.AppendLine("BEGIN");
                                sql.AppendLine("EXECUTE sp_executesql N'");

                                if (asFunction)
                                    sql.Append("ALTER FUNCTION [dbo].");
                                else
                                    sql.Append("ALTER PROCEDURE [dbo].");

                                sql.AppendLine(type.Name);
                                sql.AppendLine(scriptText);
                                sql.AppendLine("'");
                                sql.AppendLine("END");

                                sql.AppendLine("ELSE");
                                sql.AppendLine("BEGIN");
                                sql.AppendLine("EXECUTE sp_executesql N'");
                                if (asFunction)
                                    sql.Append("CREATE FUNCTION [dbo].");
                                else
                                    sql.Append("CREATE PROCEDURE [dbo].");
                                sql.AppendLine(type.Name);
                                sql.AppendLine(scriptText);
                                sql.AppendLine("'");
                                sql.AppendLine("END");
                            }
                            else
                            {
                                // Non-alter path: drop the object if it exists, end the batch,
                                // then CREATE in a fresh batch as that rule requires; here the
                                // definition is not wrapped in a string, so its quotes stay as
                                // they are.
                                sql.AppendLine("BEGIN");
                                if (asFunction)
                                    sql.Append("Drop Function [dbo].");
                                else
                                    sql.Append("Drop Procedure [dbo].");
                                sql.AppendLine(type.Name);

                                sql.AppendLine("END");

                                sql.AppendLine("GO");

                                if (asFunction)
                                    sql.Append("CREATE FUNCTION [dbo].");
                                else
                                    sql.Append("CREATE PROCEDURE [dbo].");
                                sql.AppendLine(type.Name);
                                sql.AppendLine(script);
                            }

                            sql.AppendLine("GO");

                            // ExecuteBy is a comma-separated role list with empty entries removed;
                            // for example "user,collector" gives "GRANT EXECUTE ON [dbo].Name TO
                            // [user],[collector]". When it is missing or empty, no GRANT is
                            // written.
                            string[] executeBys = GetExecuteByRoles(attr);
                            if (executeBys.Length > 0)
                            {
                                for (int i = 0; i < executeBys.Length; i++)
                                {
                                    executeBys[i] = "[" + executeBys[i] + "]";
                                }

                                string roles = string.Join(",", executeBys);
                                sql.Append("GRANT EXECUTE ON [dbo].");
                                sql.Append(type.Name);
                                sql.Append(" TO ");
                                sql.AppendLine(roles);
                                sql.AppendLine(" GO");
                            }
                            sql.AppendLine();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Emits a dbo.ResetTrustworthy procedure that runs as owner and turns TRUSTWORTHY off and
        /// back on for the given database, then grants it to fixed principals chosen by
        /// databaseType. The alter flag works as in GenerateStoredProcedureScript.
        /// </summary>
        static void GenerateResetTrustworthyStoredProcedureScript(StringBuilder sql, string databaseName, InternalDatabaseType databaseType, bool alterIfExists)
        {
            var storedProcedureName = RESET_TRUSTWORTHY_STORED_PROCEDURE_NAME;
            // Doubles ] so the name stays inside a bracketed identifier; for example a]b gives
            // [a]]b].
            var quotedDatabaseName = databaseName != null ? databaseName.Replace("]", "]]") : databaseName;

            StringBuilder bodyDefinition = new StringBuilder();
            bodyDefinition.Append("WITH EXECUTE AS OWNER ");
            bodyDefinition.AppendLine("AS");
            bodyDefinition.AppendLine("BEGIN");
            bodyDefinition.AppendLine(string.Format("ALTER DATABASE [{0}] SET trustworthy OFF", quotedDatabaseName));
            bodyDefinition.AppendLine(string.Format("ALTER DATABASE [{0}] SET trustworthy ON", quotedDatabaseName));
            bodyDefinition.AppendLine("END");
            var body = bodyDefinition.ToString();
            // The copy with doubled quotes is only used inside sp_executesql strings; the
            // drop-and-create branch appends body as is.
            var script = body.Replace("'", "''");

            sql.AppendLine(" ");
            sql.AppendLine(string.Format("if exists(select 1 from sysobjects where id=object_id('[dbo].{0}') and xtype='P')", storedProcedureName));
            if (alterIfExists)
            {
                sql.AppendLine("BEGIN");
                sql.AppendLine("EXECUTE sp_executesql N'");
                sql.Append("ALTER PROCEDURE [dbo].");
                sql.AppendLine(storedProcedureName);
                sql.AppendLine(script);
                sql.AppendLine("'");
                sql.AppendLine("END");

                sql.AppendLine("ELSE");
                sql.AppendLine("BEGIN");
                sql.AppendLine("EXECUTE sp_executesql N'");
                sql.Append("CREATE PROCEDURE [dbo].");
                sql.AppendLine(storedProcedureName);
                sql.AppendLine(script);
                sql.AppendLine("'");
                sql.AppendLine("END");
            }
            else
            {
                sql.AppendLine("BEGIN");
                sql.Append("Drop Procedure [dbo].");
                sql.AppendLine(storedProcedureName);
                sql.AppendLine("END");

                sql.AppendLine("GO");

                sql.Append("CREATE PROCEDURE [dbo].");
                sql.AppendLine(storedProcedureName);
                sql.AppendLine(body);
            }


            sql.AppendLine("GO");

            sql.Append("GRANT EXECUTE ON [dbo].");
            sql.Append(storedProcedureName);

            sql.Append(" TO ");

            // Audit databases grant to [user], Reporting to [reportingengine], and every other
            // type to the three principals listed below.
            if (databaseType == InternalDatabaseType.Audit)
            {
                sql.AppendLine("[user]");
            }
            else if (databaseType == InternalDatabaseType.Reporting)
            {
                sql.AppendLine("[reportingengine]");
            }
            else
            {
                sql.AppendLine("[collector],[managementdb],[setup_user]");
            }

            sql.AppendLine(" GO");
            sql.AppendLine();

        }

        /// <summary>
        /// Resolves the well-known LocalSystem SID to its account name on the machine that builds
        /// the script, so a localized account name works, then adds that login to sysadmin unless
        /// it is already a member.
        /// </summary>
        static void GenerateAddLocalSystemSidToSysAdminRole(StringBuilder sql)
        {
            var ntAccountName = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).ToString();
            sql.AppendLine(@"IF IS_SRVROLEMEMBER('sysadmin', N'" + ntAccountName + @"') <> 1");
            sql.AppendLine(@"BEGIN");
            sql.AppendLine(@"EXEC sp_addsrvrolemember @loginame = N'" + ntAccountName + @"', @rolename = N'sysadmin'");
            sql.AppendLine(@"END");
        }

        /// <summary>
        /// Builds "(params) RETURNS type [WITH EXECUTE AS 'x'] AS EXTERNAL NAME [assembly].[type
        /// full name].[method];". A non-empty customExecuteAs wins over the attribute's ExecuteAs;
        /// NullSid in the attribute means no EXECUTE AS clause. A missing ReturnType throws, but
        /// only after the parameters are built.
        /// </summary>
        static string GenerateFunctionDefinitionScript(Type type, string assemblyName, MethodInfo mi, StoredProcedureAttribute attr, string customExecuteAs)
        {
            StringBuilder script = new StringBuilder();

            script.Append('(');
            bool firstTime = true;
            foreach (ParameterInfo pi in mi.GetParameters())
            {
                if (firstTime)
                {
                    firstTime = false;
                }
                else
                {
                    script.AppendLine(",");
                }

                script.Append(GenerateStoredProcedureParameterDefinitionScript(pi));
            }
            // Puts the closing parenthesis on its own line only when there were parameters, giving
            // "()" for none.
            if (mi.GetParameters().Length > 0)
            {
                script.AppendLine("");
            }
            script.Append(')');

            if (string.IsNullOrEmpty(attr.ReturnType))
            {
                throw new Exception(string.Format("Function {0} has no return value defined.", type.Name));
            }

            script.Append(" RETURNS ");
            script.Append(attr.ReturnType);

            if (!string.IsNullOrEmpty(customExecuteAs))
            {
                script.Append(" WITH EXECUTE AS ");
                // Quotes in the account name are doubled, so a name like o'neil stays a valid
                // string literal.
                script.AppendLine("'" + customExecuteAs.Replace("'", "''") + "'");
            }
            else if (attr.ExecuteAs != WellKnownSidType.NullSid)
            {
                script.Append(" WITH EXECUTE AS ");
                var ntAccountName = new SecurityIdentifier(attr.ExecuteAs, null).Translate(typeof(NTAccount)).ToString();
                script.AppendLine("'" + ntAccountName + "'");
            }

            script.AppendLine("AS");
            script.AppendFormat("EXTERNAL NAME [{0}].[{1}].[{2}];", assemblyName, type.FullName, mi.Name);
            script.AppendLine("");

            return script.ToString();
        }

        /// <summary>
        /// Same output as the function form, without parentheses or RETURNS, because the procedure
        /// syntax lists its parameters bare before WITH and AS.
        /// </summary>
        private static string GenerateStoreProcedureDefinitionScript(Type type, string assemblyName, MethodInfo mi,
            StoredProcedureAttribute attr, string customExecuteAs)
        {
            StringBuilder script = new StringBuilder();

            bool firstTime = true;
            foreach (ParameterInfo pi in mi.GetParameters())
            {
                if (firstTime)
                {
                    firstTime = false;
                }
                else
                {
                    script.AppendLine(",");
                }

                script.Append(GenerateStoredProcedureParameterDefinitionScript(pi));
            }
            if (mi.GetParameters().Length > 0)
            {
                script.AppendLine("");
            }

            if (!string.IsNullOrEmpty(customExecuteAs))
            {
                script.Append("WITH EXECUTE AS ");
                script.AppendLine("'" + customExecuteAs.Replace("'", "''") + "'");
            }
            else if (attr.ExecuteAs != WellKnownSidType.NullSid)
            {
                script.Append("WITH EXECUTE AS ");
                var ntAccountName = new SecurityIdentifier(attr.ExecuteAs, null).Translate(typeof(NTAccount)).ToString();
                script.AppendLine("'" + ntAccountName + "'");
            }

            script.AppendLine("AS");
            script.AppendFormat("EXTERNAL NAME [{0}].[{1}].[{2}];", assemblyName, type.FullName, mi.Name);
            script.AppendLine("");

            return script.ToString();
        }

        /// <summary>
        /// Upgrade helper that only ever widens columns. For each bounded char or binary column it
        /// emits an IF that alters the column when the existing CHARACTER_MAXIMUM_LENGTH is
        /// smaller. For example, MaxLength 512 on an NVarChar column currently at 256 gives "ALTER
        /// COLUMN [X] NVarChar(512) NOT NULL". It does not check SuppressCreation, and it emits GO
        /// for every table type even when no column matched.
        /// </summary>
        static void GenerateAlterTableScript(StringBuilder sql, Type type)
        {
            TableAttribute tableAttribute = Attribute.GetCustomAttribute(type, typeof(TableAttribute), false) as TableAttribute;
            if (tableAttribute != null)
            {
                foreach (FieldInfo field in type.GetFields())
                {
                    ColumnAttribute columnAttribute = Attribute.GetCustomAttribute(field, typeof(ColumnAttribute), false) as ColumnAttribute;
                    if (columnAttribute != null)
                    {
                        // Don't need to take care of LobColumns
                        if (columnAttribute.MaxLength != -1 && columnAttribute.MaxLength != null)
                        {
                            // Only these six types have a length that INFORMATION_SCHEMA reports
                            // in CHARACTER_MAXIMUM_LENGTH; other types are left as they are.
                            if (columnAttribute.Type == SqlDbType.Char
                               || columnAttribute.Type == SqlDbType.NChar
                               || columnAttribute.Type == SqlDbType.VarChar
                               || columnAttribute.Type == SqlDbType.NVarChar
                               || columnAttribute.Type == SqlDbType.Binary
                               || columnAttribute.Type == SqlDbType.VarBinary)
                            {
                                sql.AppendLine(@"IF EXISTS(");
                                sql.AppendLine(string.Format(@"SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='{0}' AND COLUMN_NAME='{1}' AND CHARACTER_MAXIMUM_LENGTH<{2})",
                                    tableAttribute.Name, field.Name, columnAttribute.MaxLength));
                                sql.AppendLine(@"BEGIN");
                                sql.AppendLine(string.Format(@"ALTER TABLE [{0}]", tableAttribute.Name));
                                sql.AppendLine(string.Format(@"ALTER COLUMN [{0}] {1}({2}) {3}",
                                field.Name, columnAttribute.Type, columnAttribute.MaxLength, columnAttribute.IsNullable ? "NULL" : "NOT NULL"));
                                sql.AppendLine(@"END");
                            }
                        }
                    }
                }
                sql.AppendLine("");
                sql.AppendLine(@"GO");
                sql.AppendLine("");
            }
        }

        /// <summary>
        /// Full first-time setup: optional sysadmin grant, assembly, tables and procedures, the
        /// custom execute-as property, optional audit seed data, and ResetTrustworthy last so no
        /// earlier step replaces it. Only a null customExecuteAs adds the sysadmin step; an empty
        /// string skips it, and it is also treated as no custom account.
        /// </summary>
        public static string GenerateSetupDatabaseScript(Assembly assembly, Stream assemblyStream, string databaseName,
            InternalDatabaseType databaseType, bool populateTables, string customExecuteAs)
        {
            StringBuilder sql = new StringBuilder();
            string assemblyName = GetAssemblyName(assembly);

            if (customExecuteAs == null)
            {
                // Add LocalSystemSid to SysAdmin Role.
                GenerateAddLocalSystemSidToSysAdminRole(sql);
            }

            // Must come before the procedures, whose EXTERNAL NAME clauses refer to this assembly
            // name.
            GenerateAssemblyScript(sql, assembly, assemblyStream, assemblyName);

            // Tables and procedures are interleaved in the order GetTypes returns types, with each
            // type's table written before its procedures.
            foreach (Type type in assembly.GetTypes())
            {
                GenerateTableScript(sql, type);
                GenerateStoredProcedureScript(sql, type, assemblyName, customExecuteAs);
            }

            // Generate set custom execute as script after strored procedures created.
            GenerateSetCustomExecuteAsScript(sql, customExecuteAs);

            // Populate the tables with audit event IDs
            if (populateTables)
                sql.Append(GenerateAuditTrailScripts(databaseType));

            // Generate stored procedure ResetTrustworthy at the end, so it won't be overwritten by others.
            GenerateResetTrustworthyStoredProcedureScript(sql, databaseName, databaseType, false);

            return sql.ToString();
        }

        /// <summary>
        /// Upgrade of an existing database: the assembly is altered in place when its build
        /// differs, columns are widened unless isV1DirectAuditDatabase is set, procedures are
        /// altered or created, then the older assembly is dropped and the version written. All
        /// procedures must already point at the new assembly name before the old assembly can be
        /// dropped.
        /// </summary>
        public static string GenerateUpgradeDatabaseScript(Assembly assembly, Stream assemblyStream, string databaseName,
            bool isV1DirectAuditDatabase, InternalDatabaseType databaseType, string customExecuteAs)
        {
            StringBuilder sql = new StringBuilder();
            string assemblyName = GetAssemblyName(assembly);

            if (customExecuteAs == null)
            {
                // Add LocalSystemSid to SysAdmin Role.
                GenerateAddLocalSystemSidToSysAdminRole(sql);
            }

            // alterIfExists true and isForUpgrade true, so the version write is left for the end
            // of this script.
            GenerateAssemblyScript(sql, assembly, assemblyStream, assemblyName, true, true);

            foreach (Type type in assembly.GetTypes())
            {
                // Alter table is not applied to V1 DirectAudit db.
                if (!isV1DirectAuditDatabase)
                {
                    GenerateAlterTableScript(sql, type);
                }

                GenerateStoredProcedureScript(sql, type, assemblyName, true, customExecuteAs);
            }

            // Generate set custom execute as script after strored procedures created.
            GenerateSetCustomExecuteAsScript(sql, customExecuteAs);

            // Generate stored procedure ResetTrustworthy at the end, so it won't be overwritten by others.
            GenerateResetTrustworthyStoredProcedureScript(sql, databaseName, databaseType, true);

            sql.AppendLine("GO");

            // Only for an Audit database that is also flagged by isV1DirectAuditDatabase, the
            // DatabaseVersionGet CLR procedure is dropped if present.
            if (databaseType == InternalDatabaseType.Audit && isV1DirectAuditDatabase)
            {
                // Drop the DatabaseVersionGet stored procedure in V1 database.
                sql.AppendLine("IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[DatabaseVersionGet]') AND type = N'PC')");
                sql.AppendLine("DROP PROCEDURE [dbo].DatabaseVersionGet");
                sql.AppendLine("GO");
            }

            // Drop old version assembly within the same serie.
            sql.AppendLine("DECLARE @oldassembly nvarchar(max)");
            sql.AppendLine("DECLARE @sql nvarchar(max)");
            // Picks at most one other assembly whose name starts with this assembly's simple name;
            // for example, with current name Lib.5, an existing Lib.4 matches LIKE 'Lib%' and is
            // dropped. Each run drops only that one assembly.
            sql.AppendFormat("SELECT TOP(1) @oldassembly = sys.assemblies.name FROM sys.assemblies WHERE sys.assemblies.name <> '{0}' AND sys.assemblies.name LIKE '{1}%'", assemblyName, assembly.GetName().Name);
            sql.AppendLine();
            sql.AppendLine("SET @sql = N'DROP ASSEMBLY [' + @oldassembly + N']'");
            sql.AppendLine("EXEC(@sql)");
            // Ends the drop batch, so the version write below runs in its own batch after the old
            // assembly is gone.
            sql.AppendLine("GO");
            
            // Write database version in database
            sql.AppendLine(DatabaseVersion.GenerateWriteDatabaseVersionSql(assembly, assemblyName));
            sql.AppendLine("GO");

            return sql.ToString();
        }


        /// <summary>
        /// Re-creates the assembly, the procedures and ResetTrustworthy without touching tables or
        /// adding the sysadmin grant. It always uses CREATE ASSEMBLY, so the target must not
        /// already hold an assembly with this versioned name.
        /// </summary>
        public static string GenerateDatabaseStoredProcedureScript(Assembly assembly, Stream assemblyStream, string databaseName,
            InternalDatabaseType databaseType, string customExecuteAs)
        {
            StringBuilder sql = new StringBuilder();
            string assemblyName = GetAssemblyName(assembly);

            GenerateAssemblyScript(sql, assembly, assemblyStream, assemblyName);

            foreach (Type type in assembly.GetTypes())
            {
                GenerateStoredProcedureScript(sql, type, assemblyName, customExecuteAs);
            }

            // Generate set custom execute as script after strored procedures created.
            GenerateSetCustomExecuteAsScript(sql, customExecuteAs);

            GenerateResetTrustworthyStoredProcedureScript(sql, databaseName, databaseType, true);

            return sql.ToString();

        }

        /// <summary>
        /// Only tables and, optionally, audit seed data; the generated text contains no assembly or
        /// procedure statements.
        /// </summary>
        public static string GenerateDatabaseTableScript(Assembly assembly, Stream assemblyStream, InternalDatabaseType databaseType,
            bool sqlPopulateTables)
        {
            StringBuilder sql = new StringBuilder();

            foreach (Type type in assembly.GetTypes())
            {
                GenerateTableScript(sql, type);
            }

            // Populate the tables with audit event IDs
            if (sqlPopulateTables)
                sql.Append(GenerateAuditTrailScripts(databaseType));

            return sql.ToString();
        }

        /// <summary>
        /// Attaches the given stream's bytes to the deployed assembly as a file named "{assembly
        /// name}.pdb", first dropping any file with that name inside TRY/CATCH so it works on the
        /// first run too. The stream must be seekable, since Position is reset.
        /// </summary>
        public static string GenerateAssemblySymbolScript(Assembly assembly, Stream assemblyStream)
        {
            string assemblyName = GetAssemblyName(assembly);
            StringBuilder sql = new StringBuilder();

            byte[] data = new byte[assemblyStream.Length];
            assemblyStream.Position = 0;
            assemblyStream.Read(data, 0, data.Length);

            sql.AppendLine(@"");
            sql.Append(@"BEGIN TRY ALTER ASSEMBLY ");
            sql.AppendLine("[" + assemblyName + "]");
            sql.Append(@"DROP FILE '");
            sql.Append(assemblyName);
            sql.AppendLine(@".pdb' END TRY BEGIN CATCH END CATCH");

            sql.Append(@"ALTER ASSEMBLY ");
            sql.AppendLine("[" + assemblyName + "]");
            sql.AppendLine(@"ADD FILE FROM ");
            sql.AppendLine(GetSqlBinaryString(data));
            sql.AppendLine(@" AS ");
            sql.Append(@"'");
            sql.Append(assemblyName);
            sql.AppendLine(@".pdb'");
            sql.AppendLine(@"GO");
            return sql.ToString();
        }

        /// <summary>
        /// Emits ALTER DATABASE SET TRUSTWORTHY ON, guarded so it only runs when the flag is off.
        /// The name is escaped two ways: ' is doubled for the string literal and ] is doubled for
        /// the bracketed identifier.
        /// </summary>
        public static string GenerateSetTrustworthyScript(string database)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("-- Set TRUSTWORTHY ON (sysadmin)");
            sql.AppendFormat("IF EXISTS(SELECT sys.databases.is_trustworthy_on FROM sys.databases WHERE sys.databases.name = '{0}' AND sys.databases.is_trustworthy_on = 0)",
                database != null ? database.Replace("'", "''") : database);
            sql.AppendLine();
            sql.AppendLine("BEGIN");
            sql.AppendFormat("ALTER DATABASE [{0}] SET TRUSTWORTHY ON", database != null ? database.Replace("]", "]]") : database);
            sql.AppendLine();
            sql.AppendLine("END");
            sql.AppendLine(@"GO");
            return sql.ToString();
        }

        /// <summary>
        /// Accepts a type whose base type, or that base's own base, is a closed
        /// StoredProcedure&lt;,,,&gt;, or one carrying ContainsStoredProcedureAttribute. Deeper
        /// inheritance without that attribute is not recognized.
        /// </summary>
        static bool IsStoredProcedureType(Type type)
        {
            bool isSp = type.BaseType != null && type.BaseType.IsGenericType &&
                        type.BaseType.GetGenericTypeDefinition() == typeof(StoredProcedure<,,,>); // if derive from StoredProcedure directly
            if (!isSp)
            {
                isSp = type.BaseType != null && type.BaseType.BaseType != null && type.BaseType.BaseType.IsGenericType &&
                        type.BaseType.BaseType.GetGenericTypeDefinition() == typeof(StoredProcedure<,,,>); // if derived from indirectly (through generic class)
            }

            bool contains = Attribute.GetCustomAttribute(type, typeof(ContainsStoredProcedureAttribute)) != null;

            return isSp || contains;
        }

        /// <summary>
        /// Never returns null: a null attribute or ExecuteBy gives an empty array, and empty
        /// entries between commas are dropped, so "a,,b" gives two roles.
        /// </summary>
        static string[] GetExecuteByRoles(StoredProcedureAttribute attribute)
        {
            if (attribute != null && attribute.ExecuteBy != null)
            {
                return attribute.ExecuteBy.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                return new string[] { };
            }
        }

        /// <summary>
        /// Versioned SQL assembly name "{simple name}.{DatabaseVersion.Get result}". It is used
        /// both in CREATE ASSEMBLY and in every EXTERNAL NAME, and the upgrade script relies on it
        /// to tell the new assembly from the old one.
        /// </summary>
        static string GetAssemblyName(Assembly assembly)
        {
            return string.Format("{0}.{1}", assembly.GetName().Name, DatabaseVersion.Get(assembly));
        }

        static string GenerateStoredProcedureParameterDefinitionScript(ParameterInfo pi)
        {
            SqlDbType dbType;
            string typeSize = string.Empty;

            #region Get attribute information

            // Only the first StoredProcedureParameterAttribute on the parameter is used; without
            // one, size and default come only from the built-in rules.
            StoredProcedureParameterAttribute attribute = null;
            StoredProcedureParameterAttribute[] attributes =
                pi.GetCustomAttributes(typeof(StoredProcedureParameterAttribute), false) as
                    StoredProcedureParameterAttribute[];
            if (attributes != null && attributes.Length > 0)
            {
                attribute = attributes[0];
            }

            #endregion Get attribute information

            #region Determine SqlDbType

            // Type.GetType with a trailing "&" returns the by-ref type, which is how ref and out
            // parameters show up in ParameterType.
            if (pi.ParameterType == typeof(bool) || pi.ParameterType == Type.GetType("System.Boolean&"))
            {
                dbType = SqlDbType.Bit;
            }
            else if (pi.ParameterType == typeof(short)
                || pi.ParameterType == typeof(SqlInt16)
                || pi.ParameterType == Type.GetType("System.Int16&")
                || pi.ParameterType.FullName.Equals("System.Data.SqlTypes.SqlInt16&"))
            {
                dbType = SqlDbType.SmallInt;
            }
            else if (pi.ParameterType == typeof(int)
                || pi.ParameterType == typeof(SqlInt32)
                || pi.ParameterType == Type.GetType("System.Int32&")
                || pi.ParameterType.FullName.Equals("System.Data.SqlTypes.SqlInt32&"))
            {
                dbType = SqlDbType.Int;
            }
            else if (pi.ParameterType == typeof(long)
                || pi.ParameterType == typeof(SqlInt64)
                || pi.ParameterType == Type.GetType("System.Int64&")
                || pi.ParameterType.FullName.Equals("System.Data.SqlTypes.SqlInt64&"))
            {
                dbType = SqlDbType.BigInt;
            }
            else if (pi.ParameterType == typeof(string)
                || pi.ParameterType == typeof(SqlString)
                || pi.ParameterType == Type.GetType("System.String&"))
            {
                // Strings and binaries are the only types that get a size; see
                // GetStoredProcedureParameterTypeSize.
                dbType = SqlDbType.NVarChar;
                typeSize = GetStoredProcedureParameterTypeSize(pi, attribute);
            }
            else if (pi.ParameterType == Type.GetType("System.Byte")
                || pi.ParameterType == Type.GetType("System.Byte&"))
            {
                dbType = SqlDbType.TinyInt;
            }
            else if (pi.ParameterType == typeof(byte[])
                || pi.ParameterType == typeof(SqlBinary)
                || pi.ParameterType == Type.GetType("System.Byte[]&"))
            {
                dbType = SqlDbType.VarBinary;
                typeSize = GetStoredProcedureParameterTypeSize(pi, attribute);
            }
            else if (pi.ParameterType == typeof(Guid)
                || pi.ParameterType == Type.GetType("System.Guid&"))
            {
                dbType = SqlDbType.UniqueIdentifier;
            }
            else if (pi.ParameterType == typeof(DateTime)
                || pi.ParameterType == typeof(SqlDateTime)
                || pi.ParameterType == Type.GetType("System.DateTime&")
                || pi.ParameterType.FullName.Equals("System.Data.SqlTypes.SqlDateTime&"))
            {
                dbType = SqlDbType.DateTime;
            }
            else if (pi.ParameterType == Type.GetType("System.Object&"))
            {
                // sql_variant is only mapped for by-ref object parameters; a by-value object falls
                // through to the exception.
                dbType = SqlDbType.Variant;
            }
            else
            {
                // Stops script generation for the whole deployment whenever a parameter type has
                // no mapping.
                throw new InvalidOperationException(string.Format(
                    "Failed to deploy stored procedure because the input parameter '{0}' cannot be converted to SqlDbType.  Please use the type defined in System.Data.SqlTypes.",
                    pi.ParameterType.FullName));
            }
            #endregion Determine SqlDbType

            #region Create definition

            // Generate definition
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("    @{0} ", pi.Name);

            // Print SqlDbType of sql_variant to be accessible in the SQL script, otherwise it cannot create the stored procedures.
            sb.Append(dbType == SqlDbType.Variant ? "sql_variant" : dbType.ToString());

            if (!string.IsNullOrEmpty(typeSize))
            {
                sb.AppendFormat(" ({0})", typeSize);
            }

            string definition;
            if (GetDefaultValueDefinition(pi, attribute, dbType, out definition))
            {
                sb.AppendFormat(" = {0}", definition);
            }
            // IsOut is true for out parameters; a plain ref parameter does not have it set, so it
            // gets no OUTPUT keyword.
            if (pi.IsOut)
            {
                sb.Append(" OUTPUT");
            }
            #endregion Create definition
            return sb.ToString();
        }

        /// <summary>
        /// Used to get size for the generated stored procedure definition.
        /// </summary>
        /// <param name="parameterInfo">Parameter information</param>
        /// <param name="attribute">StoredProcedureParameterAttribute on the parameterInfo if it exists.</param>
        /// <returns>The size (max) as string.</returns>
        static string GetStoredProcedureParameterTypeSize(ParameterInfo parameterInfo, StoredProcedureParameterAttribute attribute)
        {
            // A parameter named clientVersion is always sized 255, whatever its attribute says.
            // Otherwise a positive MaxSize is used, and anything else, including no attribute,
            // gives MAX.
            string typeSize = "MAX";
            if (parameterInfo.Name.Equals("clientVersion"))
            {
                typeSize = 255.ToString();
            }
            else if (attribute != null && attribute.MaxSize > 0)
            {
                typeSize = attribute.MaxSize.ToString();
            }
            return typeSize;
        }

        /// <summary>
        /// Get default value definition for SQL stored procedures. If no default value defined in code, false will be returned.
        /// </summary>
        /// <param name="parameterInfo"></param>
        /// <param name="attribute"></param>
        /// <param name="valueType"></param>
        /// <param name="definition">OUT the default value definition on success</param>
        /// <returns>true on success</returns>
        static bool GetDefaultValueDefinition(ParameterInfo parameterInfo, StoredProcedureParameterAttribute attribute, SqlDbType valueType, out string definition)
        {
            // Decides whether a parameter gets "= default". The sources are checked in order: the
            // clientVersion name, then the attribute's HasDefaultValue and DefaultValue, then a
            // NULL fallback for some SQL types. It returns false, with an empty definition, when
            // none applies.
            definition = string.Empty;

            object value = null;
            bool hasDefaultValue = false;

            #region Get C# Object value depending on StoredProcedureParameterAttribute or ParameterType

            // clientVersion always defaults to NULL, so callers can leave it out.
            if (parameterInfo.Name.Equals("clientVersion"))
            {
                value = null;
                hasDefaultValue = true;
            }
            else if (attribute != null)
            {
                value = attribute.DefaultValue;
                hasDefaultValue = attribute.HasDefaultValue;
            }

            if (!hasDefaultValue)
            {
                // Only by-value SqlInt16, SqlInt32, SqlInt64 and SqlDateTime get an implicit NULL
                // default; their by-ref forms and SqlString do not.
                if (parameterInfo.ParameterType == typeof(SqlInt16) ||
                    parameterInfo.ParameterType == typeof(SqlInt32) ||
                    parameterInfo.ParameterType == typeof(SqlInt64) ||
                    parameterInfo.ParameterType == typeof(SqlDateTime))
                {
                    // NULL as default value if no default value defined for such parameters
                    hasDefaultValue = true;
                    value = null;
                }
            }
            #endregion

            //generate the SQL value definition
            if (hasDefaultValue)
            {
                definition = GetDefaultValueDefinition(valueType, value);
            }

            return hasDefaultValue;
        }

        /// <summary>
        /// Generate default value definition for SQL stored procedures.
        /// </summary>
        /// <param name="valueType"></param>
        /// <param name="value"></param>
        static string GetDefaultValueDefinition(SqlDbType valueType, object value)
        {
            // null always gives NULL. VarBinary goes through SqlHelper.BytesToHexString. NVarChar,
            // UniqueIdentifier and DateTime are wrapped in single quotes using the value's
            // current-culture string. Bit and the integer types are written unquoted. Any other
            // type, such as TinyInt or Variant, with a non-null value gets an empty string.
            string resultingValue = string.Empty;
            if (value == null)
            {
                resultingValue = "NULL";
            }
            else if (valueType == SqlDbType.VarBinary)
            {
                resultingValue = SqlHelper.BytesToHexString((byte[])value);
            }
            else if (valueType == SqlDbType.NVarChar
                || valueType == SqlDbType.UniqueIdentifier
                || valueType == SqlDbType.DateTime)
            {
                resultingValue = string.Format("'{0}'", value);
            }
            else if (valueType == SqlDbType.Bit
                || valueType == SqlDbType.SmallInt
                || valueType == SqlDbType.Int
                || valueType == SqlDbType.BigInt)
            {
                resultingValue = value.ToString();
            }
            return resultingValue;
        }

        /// <summary>
        /// Stores the custom account in a database extended property, adding it when missing and
        /// updating it otherwise. Null or empty input emits nothing.
        /// </summary>
        static void GenerateSetCustomExecuteAsScript(StringBuilder sql, string customExecuteAs)
        {
            // Generate custom service account script if it's not null
            if (!string.IsNullOrEmpty(customExecuteAs))
            {
                string script = string.Format("IF NOT EXISTS(SELECT value FROM sys.extended_properties WHERE name = '{0}') BEGIN EXEC sp_addextendedproperty '{0}', '{1}' END ELSE EXEC sp_updateextendedproperty '{0}', '{1}'",
                    "Zalmevik.Database.StoredProcedures.ServiceAccount",
                    customExecuteAs.Replace("'", "''"));
                sql.AppendLine(script);
                sql.AppendLine("GO");
            }
        }

        /// <summary>
        /// Seeds the audit-trail lookup tables from the XML resource "{simple
        /// name}.AuditTrailEvents.xml" embedded in this library, not in the assembly being
        /// deployed. Audit databases use the tables with the "Copy" suffix, other types the plain
        /// names, and Reporting is rejected. If the resource is missing, the stream is null and the
        /// StreamReader constructor throws.
        /// </summary>
        public static string GenerateAuditTrailScripts(InternalDatabaseType databaseType)
        {
            if (databaseType == InternalDatabaseType.Reporting)
            {
                throw new NotSupportedException();
            }

            string suffix = databaseType == InternalDatabaseType.Audit ? "Copy" : string.Empty;

            var result = new StringBuilder();
            AuditTrailEventMessage list = null;
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", assembly.GetName().Name, "AuditTrailEvents.xml");
            using (var sr = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
            {
                XmlSerializer xmlFormatter = new XmlSerializer(typeof(AuditTrailEventMessage));
                list = (AuditTrailEventMessage)xmlFormatter.Deserialize(sr);
            }

            if (list != null)
            {
                // The event-group table is emptied and rebuilt from scratch. The product,
                // category, event, parameter and string tables are upserted instead: UPDATE first,
                // then INSERT only when @@ROWCOUNT shows no row matched.
                result.AppendLine(string.Format(@"DELETE FROM [dbo].[BaseAuditEventGroup{0}];", suffix));

                // These variables carry the id of the current product, category and event down to
                // the child rows, so the statements only work in the order they are generated and
                // in one batch.
                result.AppendLine("DECLARE @CDATOOL_PRODUCT_ID smallint;");
                result.AppendLine("DECLARE @CDATOOL_CATEGORY_ID smallint;");
                result.AppendLine("DECLARE @CDATOOL_EVENT_ID int;");

                // eventGroupsMap is rebuilt for each product, so an event only finds groups
                // declared on its own product; when IDs repeat, the later group wins.
                foreach (Product p in list.Products)
                {
                    // Hash list between products and event groups so it can be easier to search description by event group name.
                    var eventGroupsMap = new Dictionary<int, AuditEventGroup>();
                    if (p.AuditEventGroups != null)
                    {
                        foreach (var eg in p.AuditEventGroups)
                        {
                            eventGroupsMap[eg.ID] = eg;
                        }
                    }

                    // Update product
                    result.AppendLine(string.Format(@"UPDATE [dbo].[AuditTrailProduct{0}] SET [Vendor] = '{1}', [version] = '{2}' WHERE [Name] = '{3}';",
                        suffix, p.Vendor, p.Version, p.Name));
                    // Insert product if not exists
                    result.AppendLine(string.Format(@"IF @@ROWCOUNT = 0 INSERT INTO [dbo].[AuditTrailProduct{0}] VALUES ('{1}', '{2}', '{3}');",
                        suffix, p.Name, p.Vendor, p.Version));

                    // Reads the id back after the upsert, so it is set whether the row was updated
                    // or newly inserted.
                    result.AppendLine(string.Format(@"SELECT @CDATOOL_PRODUCT_ID = [ProductId] FROM [dbo].[AuditTrailProduct{0}] WHERE [Name] = '{1}';",
                        suffix, p.Name));

                    // Update categories
                    foreach (Category c in p.Categories)
                    {
                        result.AppendLine(string.Format(@"UPDATE [dbo].[AuditTrailCategory{0}] SET [Category] = '{1}' WHERE [ProductId] = @CDATOOL_PRODUCT_ID AND [CategoryID] = {2};",
                            suffix, c.Name, c.CategoryID));
                        // Insert category if not exists
                        result.AppendLine(string.Format(@"IF @@ROWCOUNT = 0 INSERT INTO [dbo].[AuditTrailCategory{0}] VALUES (@CDATOOL_PRODUCT_ID, {1}, '{2}');",
                            suffix, c.CategoryID, c.Name));
                        result.AppendLine(string.Format(@"SELECT @CDATOOL_CATEGORY_ID = [UniqueId] FROM [dbo].[AuditTrailCategory{0}] WHERE [ProductId] = @CDATOOL_PRODUCT_ID AND [CategoryId] = {1};",
                            suffix, c.CategoryID));

                        foreach (EventID e in c.EventIDs)
                        {
                            // Missing parameter or format lists are replaced by empty arrays on
                            // the deserialized objects, so the count below is 0 and the loops run
                            // no times.
                            if (e.Parameters == null)
                            {
                                e.Parameters = new Parameter[] { };
                            }
                            if (e.Formats == null)
                            {
                                e.Formats = new Format[] { };
                            }

                            // Stored as ParameterCount, so it always equals the number of
                            // parameter rows written for the event.
                            int count = e.Parameters.Length;

                            // Update event
                            result.AppendLine(string.Format(@"UPDATE [dbo].[BaseAuditTrailEvent{0}] SET [Level] = {1}, [ParameterCount] = {2}, [EventName] = '{3}' WHERE [CategoryId] = @CDATOOL_CATEGORY_ID AND [EventID] = {4};",
                                suffix, e.Level, count, e.EventName, e.Id));
                            // Insert BaseEvent with id, Level, EventName if not exists
                            result.AppendLine(string.Format(@"IF @@ROWCOUNT = 0 INSERT INTO [dbo].[BaseAuditTrailEvent{0}] VALUES (@CDATOOL_CATEGORY_ID, {1}, {2}, {3}, '{4}');",
                                suffix, e.Id, e.Level, count, e.EventName));
                            result.AppendLine(string.Format(@"SELECT @CDATOOL_EVENT_ID = [Id] FROM [dbo].[BaseAuditTrailEvent{0}] WHERE [CategoryId] = @CDATOOL_CATEGORY_ID AND [EventID] = {1} ;",
                                suffix, e.Id));

                            // Update parameters
                            foreach (Parameter pm in e.Parameters)
                            {
                                // Descriptions have quotes doubled; a null description is written
                                // as an empty string rather than NULL.
                                string description = pm.Description != null ? pm.Description.Replace("'", "''") : string.Empty;
                                result.AppendLine(string.Format(@"UPDATE [dbo].[AuditParameter{0}] SET [ParameterType] = {1}, [Description] = '{2}', [Name] = '{3}' WHERE [AuditEventID] = @CDATOOL_EVENT_ID AND [Parameter] = {4};",
                                    suffix, pm.Type, description, pm.Name, pm.Id));
                                // Insert event parameter if not exists
                                result.AppendLine(string.Format(@"IF @@ROWCOUNT = 0 INSERT INTO [dbo].[AuditParameter{0}] VALUES (@CDATOOL_EVENT_ID, {1}, {2}, '{3}', '{4}');",
                                    suffix, pm.Id, pm.Type, description, pm.Name));
                            }

                            // Update formats
                            foreach (Format f in e.Formats)
                            {
                                string msg = f.Message != null ? f.Message.Replace("'", "''") : string.Empty;
                                string desc = f.Description != null ? f.Description.Replace("'", "''") : string.Empty;

                                result.AppendLine(string.Format(@"UPDATE [dbo].[AuditEventStrings{0}] SET [FormatString] = '{1}', [ShortDescription] = '{2}' WHERE [Id] = @CDATOOL_EVENT_ID AND [LocaleID] = {3};",
                                    suffix, msg, desc, f.Locale));
                                // Insert BaseEventString if not exists
                                result.AppendLine(string.Format(@"IF @@ROWCOUNT = 0  INSERT INTO [dbo].[AuditEventStrings{0}] VALUES (@CDATOOL_EVENT_ID, {1}, '{2}', '{3}');",
                                    suffix, f.Locale, msg, desc));
                            }

                            // Update event group
                            foreach (EventGroup eg in e.EventGroups)
                            {
                                // A group row is inserted only when the event's group ID is found
                                // on the product and that group has a non-empty description;
                                // otherwise the event gets no row for that group.
                                AuditEventGroup group = null;
                                eventGroupsMap.TryGetValue(eg.ID, out group);
                                string eventGroupDescription = group != null && group.Description != null ? group.Description.Replace("'", "''") : string.Empty;

                                if (!string.IsNullOrEmpty(eventGroupDescription))
                                {
                                    // Result "Success", in any case, is stored as 0 and every
                                    // other value as 1. AuditType "Windows" is stored as 0 and
                                    // everything else as 1. HasRole and Visible become 1 or 0.
                                    result.AppendLine(string.Format(@"INSERT INTO [dbo].[BaseAuditEventGroup{0}] ([EventGroup], [EventGroupDescription], [Category], [EventID], [Level], [HasRole], [LocaleID], [Visible], [AuditEventType]) VALUES ('{1}', '{2}', '{3}', {4}, {5}, {6}, {7}, {8}, {9});",
                                        suffix,
                                        group.Name,
                                        eventGroupDescription,
                                        c.Name,
                                        e.Id,
                                        string.Equals(e.Result, "Success", StringComparison.OrdinalIgnoreCase) ? "0" : "1",
                                        e.HasRole ? "1" : "0",
                                        group.LocaleID,
                                        eg.Visible ? "1" : "0",
                                        string.Equals(e.AuditType, "Windows", StringComparison.OrdinalIgnoreCase) ? "0" : "1"));
                                }
                            }
                        }
                    }
                }
            }
            // Returns an empty string when deserialization gives null; otherwise one long batch
            // with no GO, appended by callers after the table scripts.
            return result.ToString();
        }
    }
}
