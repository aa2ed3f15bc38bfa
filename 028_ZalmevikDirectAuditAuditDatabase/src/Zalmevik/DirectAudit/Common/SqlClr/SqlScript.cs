/*
 * Builds T-SQL deployment scripts for a SQL Server CLR assembly by reflecting over the assembly's
 * types. The assembly's bytes go into CREATE or ALTER ASSEMBLY as a hex literal. Types carrying
 * TableAttribute become CREATE TABLE, constraint and index statements, and static methods carrying
 * StoredProcedureAttribute become CLR procedures or functions bound with EXTERNAL NAME. Each
 * public Generate method appends to one StringBuilder in a fixed order: logins and roles,
 * assembly, extended properties, tables and procedures, then the ResetTrustworthy procedure and
 * its grant. Statements are split into batches by GO, so the text must be run by a client that
 * splits on GO. Several fragments declare @IsAwsRds so that one script holds both an Amazon RDS
 * variant and a regular variant.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;
using System.Security;

namespace Zalmevik.DirectAudit.Common.SqlClr
{
	/// <summary>
	/// Provide auto-generated SQL scripts
	///
	/// </summary>
	///
	public class SqlScript
	{
        #region Private fields

        /// <summary>
        /// Used both in the sysobjects existence check and in the GRANT, so the procedure is
        /// created, dropped and granted under one name.
        /// </summary>
        private const string RESET_TRUSTWORTHY_STORED_PROCEDURE_NAME = "ResetTrustworthy";
        /// <summary>
        /// GetSqlBinaryString returns exactly this prefix when the array is null or has no bytes.
        /// </summary>
        private const string EMPTY_BINARY_STRING = "0x";
        /// <summary>
        /// Builds a T-SQL binary literal of "0x" plus two hex digits per byte, so the result is 2 +
        /// 2n characters long. For example, the bytes { 0x0A, 0xFF } give "0x0AFF". A whole
        /// assembly becomes a single very long line.
        /// </summary>
        private static string GetSqlBinaryString(byte[] bytes)
        {
            StringBuilder sqlBinaryString = new StringBuilder(EMPTY_BINARY_STRING);
            if (bytes != null)
            {
                foreach (byte b in bytes)
                {
                    // "X2" pads to two uppercase digits, so 0x05 becomes "05" rather than "5";
                    // without padding, later bytes would shift position and the literal would
                    // decode wrongly. InvariantCulture keeps the digits independent of the current
                    // culture.
                    sqlBinaryString.Append(b.ToString("X2", CultureInfo.InvariantCulture));
                }
            }
            return sqlBinaryString.ToString();
        }

		/// <summary>
		/// Plain form: no existence check and not an upgrade, so it emits an unconditional CREATE
		/// ASSEMBLY followed by the version write.
		/// </summary>
		private static void GenerateAssemblyScript(StringBuilder sql, Assembly assembly, Stream assemblyStream, string assemblyName, bool checkAwsRds, bool isAwsRds)
		{
			GenerateAssemblyScript(sql, assembly, assemblyStream, assemblyName, false, checkAwsRds, isAwsRds);
		}

		/// <summary>
		/// Fixes isForUpgrade to false, so the version-write batch is still appended after the
		/// assembly.
		/// </summary>
		private static void GenerateAssemblyScript(StringBuilder sql, Assembly assembly, Stream assemblyStream, string assemblyName, bool alterIfExists, bool checkAwsRds, bool isAwsRds)
		{
			GenerateAssemblyScript(sql, assembly, assemblyStream, assemblyName, alterIfExists, false, checkAwsRds, isAwsRds);
		}

		/// <summary>
		/// Steps in order: choose the permission set by reflection, read the stream into bytes,
		/// optionally wrap in an exists/alter block, optionally split into RDS and non-RDS CREATE
		/// branches, then end the batch and, unless upgrading, append the version write. With
		/// alterIfExists the emitted shape is IF EXISTS BEGIN (alter when MVID differs) END ELSE
		/// BEGIN create END.
		/// </summary>
		private static void GenerateAssemblyScript(StringBuilder sql, Assembly assembly, Stream assemblyStream, string assemblyName, bool alterIfExists, bool isForUpgrade, bool checkAwsRds, bool isAwsRds)
		{
			// An empty string means CREATE ASSEMBLY gets no WITH clause, so SQL Server applies its
			// default SAFE permission set. The RDS branching further down is also skipped in that
			// case.
			string permissionSetString = string.Empty;

			// Matches a type named AssemblyAccessType in any namespace, ignoring case. The first
			// match ends the loop whether or not it grants EXTERNAL_ACCESS.
			foreach (Type type in assembly.GetTypes())
			{
				if (type.Name.Equals("AssemblyAccessType", StringComparison.InvariantCultureIgnoreCase))
				{
					// read its static field
					FieldInfo fi = type.GetField("EXTERNAL_ACCESS", BindingFlags.Static | BindingFlags.Public);
					// No public static EXTERNAL_ACCESS field, or a false value, leaves the
					// permission set empty. A field whose value is not a bool throws
					// InvalidCastException on the unboxing cast.
					if (fi == null || !(bool)fi.GetValue(null))
					{
						break;
					}
					permissionSetString = "WITH PERMISSION_SET = EXTERNAL_ACCESS";
					break;
				}
			}

			// The stream must be seekable, because Length sizes the buffer and Position is reset
			// to 0 so that a stream already read elsewhere is copied from its start.
			byte[] assemblyContent = new byte[assemblyStream.Length];
			assemblyStream.Position = 0;
			assemblyStream.Read(assemblyContent, 0, assemblyContent.Length);             
			string assemblyBinaryString = GetSqlBinaryString(assemblyContent);

			sql.AppendLine("");
            // With alterIfExists an assembly of the same name is replaced in place rather than
            // created again. The assembly name carries the version (see GetAssemblyName), so this
            // branch is only taken when the same version is already deployed.
            if (alterIfExists)
            {
                sql.AppendFormat("IF EXISTS(SELECT name FROM sys.assemblies WHERE name = '{0}')", assemblyName);
                sql.AppendLine();
                sql.AppendLine("BEGIN");
                // The manifest module's MVID identifies this particular build of the module.
                // Comparing it with ASSEMBLYPROPERTY 'MvID' lets the script skip ALTER when the
                // deployed binary is this very build.
                Guid assemblyGuid = assembly.ManifestModule.ModuleVersionId;
                string assemblyMvid = assemblyGuid.ToString();
                // ISNULL(..., '') turns a missing property into an empty string, which never
                // equals a GUID, so the alter still runs in that case.
                sql.AppendFormat("IF CAST(ISNULL(ASSEMBLYPROPERTY('{0}' , 'MvID'), '') AS VARCHAR(MAX)) <> '{1}'", assemblyName, assemblyMvid);
                sql.AppendLine("BEGIN");
                // drop references
                sql.AppendLine("BEGIN TRY");
                // DROP FILE ALL removes files attached to the assembly, such as the .pdb that
                // GenerateAssemblySymbolScript adds. The empty CATCH lets the batch go on to the
                // ALTER if this drop raises an error.
                sql.Append("ALTER ASSEMBLY ").AppendLine("[" + assemblyName + "]");
                sql.AppendLine("DROP FILE ALL");
                sql.AppendLine("END TRY");
                sql.AppendLine("BEGIN CATCH");
                sql.AppendLine("END CATCH");
                // drop references

                // alter assembly to account for further modification upon same assembly version
                sql.Append("ALTER ASSEMBLY ").AppendLine("[" + assemblyName + "]");
                // ALTER ASSEMBLY ... FROM replaces the binary but keeps the assembly name, so
                // procedures already bound through EXTERNAL NAME to this name stay in place.
                sql.AppendLine("FROM");
                sql.AppendLine(assemblyBinaryString);
                // The first END closes the MVID IF block and the second closes the IF EXISTS
                // block.
                sql.AppendLine("END");
                sql.AppendLine("END");
                // This ELSE BEGIN holds the CREATE path for a database without the assembly. It is
                // closed by the "END" appended near the end of the method.
                sql.AppendLine("ELSE");
                sql.AppendLine("BEGIN");
            }

            // Create assembly with SAFE permission set if this is an Amazon RDS SQL server
            if (checkAwsRds && !string.IsNullOrEmpty(permissionSetString))
            {
                // Only reached when RDS checking is requested and EXTERNAL_ACCESS was found.
                // Without a permission set, both variants would be identical, so a single CREATE
                // is emitted instead.
                sql.AppendFormat("-- Create assembly with {0} if this is not an Amazon RDS SQL server. Otherwise, create assembly with SAFE permission set", permissionSetString);
                sql.AppendLine();
                // The flag is written into the script as a literal 0 or 1. The choice is fixed
                // when the text is generated, and the server then runs only the matching branch.
                sql.AppendFormat("DECLARE @IsAwsRds BIT = {0}", isAwsRds ? 1 : 0);
                sql.AppendLine();
                sql.AppendLine("IF @IsAwsRds = 0");
                sql.AppendLine("BEGIN");
            }

            // Create assembly generally
            sql.Append("CREATE ASSEMBLY ").AppendLine("[" + assemblyName + "]");
			// AUTHORIZATION [dbo] makes dbo the owner of the assembly whichever login runs the
			// script.
			sql.AppendLine("AUTHORIZATION [dbo]");
			sql.AppendLine("FROM ");
			sql.AppendLine(assemblyBinaryString);
			sql.AppendLine(permissionSetString);

            // Closes the IF @IsAwsRds = 0 block and adds the ELSE block, which creates the same
            // bytes without a permission set, so they fall back to SAFE.
            if (checkAwsRds && !string.IsNullOrEmpty(permissionSetString))
            {
                sql.AppendLine("END");
                sql.AppendLine("ELSE");
                sql.AppendLine("BEGIN");

                // Create assembly with SAFE permission set for Amazon RDS SQL server
                sql.Append("CREATE ASSEMBLY ").AppendLine("[" + assemblyName + "]");
                sql.AppendLine("AUTHORIZATION [dbo]");
                sql.AppendLine("FROM ");
                sql.AppendLine(assemblyBinaryString);
                // No permission set argument part for Amazon RDS SQL server, it will have SAFE permission set

                sql.AppendLine("END");
            }
            // Closes the ELSE BEGIN opened for the alter-if-exists case. The "\r\n" is written
            // literally rather than through AppendLine.
            sql.Append(alterIfExists ? "END\r\n" : string.Empty);
			// GO ends the batch, so @IsAwsRds declared above stops existing here and any later
			// fragment that needs it declares it again.
			sql.AppendLine("GO");
			// Upgrade scripts skip the version write at this point. GenerateUpgradeDatabaseScript
			// appends it at its very end, after the previous assembly has been dropped.
			if (!isForUpgrade)
			{
				// Appends whatever SQL DatabaseVersion.GenerateWriteDatabaseVersionSql produces
				// for this assembly and its versioned name, as its own batch.
				sql.AppendLine(DatabaseVersion.GenerateWriteDatabaseVersionSql(assembly, assemblyName));
				sql.AppendLine("GO");
			}
		}

		/// <summary>
		/// Emits nothing unless the type has TableAttribute with SuppressCreation false. Columns
		/// come from fields carrying ColumnAttribute, and the field names become the column names.
		/// Constraints and indexes refer to columns by integer ids, which are resolved through the
		/// type's public static constant fields (constant value to field name). Any id with no
		/// matching constant throws KeyNotFoundException, which aborts the whole script.
		/// </summary>
		private static void GenerateTableScript(StringBuilder sql, Type type)
		{
			// The false argument means only attributes declared on the type itself count;
			// attributes on a base class are ignored.
			TableAttribute ta = Attribute.GetCustomAttribute(type, typeof(TableAttribute), false) as TableAttribute;
			if (ta != null && !ta.SuppressCreation)
			{
				sql.Append("CREATE TABLE ");
				sql.AppendLine(ta.Name);
				sql.AppendLine("(");
				// GetFields() without flags returns public instance and static fields, and
				// reflection does not promise any order. Column order in the table therefore
				// follows whatever order the runtime returns.
				foreach (FieldInfo fi in type.GetFields())
				{
					ColumnAttribute ca = Attribute.GetCustomAttribute(fi, typeof(ColumnAttribute), false) as ColumnAttribute;
					if (ca != null)
					{
						sql.Append("    [" + fi.Name + "]");
						sql.Append(" ");
						// SqlDbType.Variant's enum name is not a T-SQL type name, so it is spelled
						// out here. Other enum names such as NVarChar or BigInt are valid T-SQL
						// types as they stand.
						if (ca.Type == SqlDbType.Variant)
						{
							sql.Append("[sql_variant]");
						}
						else
						{
							sql.Append("[" + ca.Type + "]");
						}

						// add MaxLength, if any
						if (ca.MaxLength != null)
						{
							// MaxLength is nullable: null adds no length, -1 becomes MAX, and any
							// other value is written as it is. For example, NVarChar with 256
							// gives "[NVarChar](256)", and with -1 gives "[NVarChar](MAX)".
							sql.AppendFormat("({0})", (ca.MaxLength == -1) ? "MAX" : ca.MaxLength.ToString());
						}

						sql.Append(" ");
						// IDENTITY(1,1) means the values start at 1 and go up by 1.
						sql.Append((ca.IsIdentity) ? "IDENTITY(1,1) " : "");
						sql.Append((ca.IsNullable) ? "NULL" : "NOT NULL");

						// A foreign-key column never gets a DEFAULT, and because of the else-if,
						// identity columns never get one either.
						if (ca.ForeignTable != null)
						{
							// check if the table is defined
							TableAttribute ta2 = Attribute.GetCustomAttribute(ca.ForeignTable, typeof(TableAttribute), false) as TableAttribute;
							// If the referenced type has no TableAttribute, the column is emitted
							// without any constraint and no error is raised.
							if (ta2 != null)
							{
								// check if the column is defined
								Dictionary<int, string> columnName = new Dictionary<int, string>();
								// Every public static field of the referenced type must be an int
								// constant. GetRawConstantValue throws InvalidOperationException
								// for a non-literal field such as a static readonly one, and the
								// cast throws for constants that are not ints. When two constants
								// share a value, the later field wins.
								foreach (FieldInfo fi2 in ca.ForeignTable.GetFields(BindingFlags.Static | BindingFlags.Public))
								{
									columnName[(int)fi2.GetRawConstantValue()] = fi2.Name;
								}

								// The inline constraint is named FK_<table>_<column>. For example,
								// field CustomerId in table Orders with ForeignKey 0, where the
								// Customer type has a constant Id = 0, gives "CONSTRAINT
								// [FK_Orders_CustomerId] FOREIGN KEY([CustomerId]) REFERENCES
								// [Customer]([Id])".
								sql.Append(string.Format(" CONSTRAINT [FK_{0}_{1}] FOREIGN KEY([{1}]) REFERENCES [{2}]([{3}])", ta.Name, fi.Name, ta2.Name, columnName[ca.ForeignKey]));
                                // With FkDeleteAction set, deleting a referenced row also deletes
                                // the rows that point at it.
                                if (ca.FkDeleteAction)
                                {
                                    sql.Append(" ON DELETE CASCADE ");
                                }
                            }
                        }
                        else if (!ca.IsIdentity)
						{
							// assign default value if it is defined
							string defaultValue = null;

							// A null DefaultValue adds no DEFAULT clause, so the column has no
							// server-side default.
							if (ca.DefaultValue != null)
							{
								defaultValue = ca.DefaultValue;

								// IsDefaultQuoted wraps the text in single quotes, for example
								// DEFAULT 'abc'. Otherwise the text is emitted as a raw
								// expression, for example DEFAULT 0.
								if (ca.IsDefaultQuoted)
								{
									sql.Append(" DEFAULT '" + defaultValue + "'");
								}
								else
								{
									sql.Append(" DEFAULT " + defaultValue);
								}
							}
						}
                        // Every column line ends with a comma, so the UNIQUE constraint that may
                        // follow starts without a leading comma of its own.
                        sql.AppendLine(",");
					}
				}

				// check definition of unique constraint, define it if there is any
                UniqueConstraintAttribute uca = Attribute.GetCustomAttribute(type, typeof(UniqueConstraintAttribute), false) as UniqueConstraintAttribute;
				// GetCustomAttribute throws AmbiguousMatchException if the type carries more than
				// one UniqueConstraintAttribute, so a table has at most one such constraint.
				if (uca != null)
				{
					sql.Append("    CONSTRAINT [UK_");
					sql.Append(ta.Name);
					sql.AppendLine("] UNIQUE NONCLUSTERED");
					sql.AppendLine("    (");
					// The map is built from the table type's own public static constants, and
					// uca.Columns holds those constant values in key order.
					Dictionary<int, string> columnName = new Dictionary<int, string>();
					foreach (FieldInfo fi in type.GetFields(BindingFlags.Static | BindingFlags.Public))
					{
						columnName[(int)fi.GetRawConstantValue()] = fi.Name;
					}
					bool firstOne = true;
					// A comma goes before every entry except the first, so ids { 2, 0 } mapped to
					// B and A give "[B]," on one line and "[A]" on the next.
					foreach (int column in uca.Columns)
					{
						if (firstOne)
						{
							firstOne = false;
						}
						else
						{
							sql.AppendLine(",");
						}
						sql.Append("        [" + columnName[column] + "]");
					}
					sql.AppendLine("");
					sql.AppendLine("    )");
				}
				// check definition of unique constraint, define it if there is any

				// check definition of primary constraint, define it if there is any
				PrimaryConstraintAttribute pca = Attribute.GetCustomAttribute(type, typeof(PrimaryConstraintAttribute), false) as PrimaryConstraintAttribute;
				if (pca != null)
				{
					// The UNIQUE block above ends without a trailing comma, so the PRIMARY KEY
					// needs a leading one only when that block was emitted.
					if (uca != null)
					{
						sql.Append("    ,CONSTRAINT [PK_");
					}
					else
					{
						sql.Append("    CONSTRAINT [PK_");
					}
					sql.Append(ta.Name);
					// The primary key takes the clustered index, which is why the UNIQUE
					// constraint above is declared NONCLUSTERED.
					sql.AppendLine("] PRIMARY KEY CLUSTERED");
					sql.AppendLine("    (");
					Dictionary<int, string> columnName = new Dictionary<int, string>();
					foreach (FieldInfo fi in type.GetFields(BindingFlags.Static | BindingFlags.Public))
					{
						columnName[(int)fi.GetRawConstantValue()] = fi.Name;
					}
					bool firstOne = true;
					foreach (int column in pca.Columns)
					{
						if (firstOne)
						{
							firstOne = false;
						}
						else
						{
							sql.AppendLine(",");
						}
						sql.Append("        [" + columnName[column] + "]");
					}
					sql.AppendLine("");
					sql.AppendLine("    )");
				}
				//check definition of primary constraint, define it if there is any

				sql.AppendLine(")");
				// Closing the table and then GO puts CREATE TABLE in a batch of its own, so the
				// indexes below run in later batches after the table exists.
				sql.AppendLine("");
				sql.AppendLine("GO");
				sql.AppendLine("");
				//check definition of index
				IndexAttribute[] iaList = Attribute.GetCustomAttributes(type, typeof(IndexAttribute), false) as IndexAttribute[];
				// Each IndexAttribute on the type becomes one CREATE INDEX statement in its own
				// batch.
				if (iaList != null)
				{
					Dictionary<int, string> columnName = new Dictionary<int, string>();
					foreach (FieldInfo fi in type.GetFields(BindingFlags.Static | BindingFlags.Public))
					{
						columnName[(int)fi.GetRawConstantValue()] = fi.Name;
					}

					// create index for the table
					foreach (IndexAttribute ia in iaList)
					{
						// Attributes with no key columns are skipped and produce no statement.
						if (ia.Columns.Count > 0)
						{
							string tableName = ta.Name;

							List<string> columnFirstList = new List<string>();
							foreach (int column in ia.Columns)
							{
								columnFirstList.Add(columnName[column]);
							}

							List<string> columnSecondList = new List<string>();
							foreach (int column in ia.IncludedColumns)
							{
								columnSecondList.Add(columnName[column]);
							}

							// The index name is IX_<table>_<key columns joined by underscores>.
							// For example, keys Time and Host on table Event give
							// IX_Event_Time_Host with the key list "[Time], [Host]".
							string indexName = string.Format(CultureInfo.InvariantCulture, "IX_{0}_{1}", tableName, string.Join("_", columnFirstList.ToArray()));
							string indexFirstColumnList = "[" + string.Join("], [", columnFirstList.ToArray()) + "]";
							// INCLUDE is added only when the attribute lists included columns, so
							// those columns are stored at the leaf level without being part of the
							// key.
							if (columnSecondList.Count == 0)
							{
								sql.AppendLine(string.Format(CultureInfo.InvariantCulture, "CREATE INDEX [{0}] ON [{1}] ({2})", indexName, tableName, indexFirstColumnList));
							}
							else
							{
								string indexSecondColumnList = "[" + string.Join("], [", columnSecondList.ToArray()) + "]";
								sql.AppendLine(string.Format(CultureInfo.InvariantCulture, "CREATE INDEX [{0}] ON [{1}] ({2}) INCLUDE ({3})", indexName, tableName, indexFirstColumnList, indexSecondColumnList));
							}

							sql.AppendLine("GO");
							sql.AppendLine();
						}
					}
				}
				// end: create index for the table

				UniqueIndexAttribute[] uiaList = Attribute.GetCustomAttributes(type, typeof(UniqueIndexAttribute), false) as UniqueIndexAttribute[];
				if (uiaList != null)
				{
					Dictionary<int, string> columnName = new Dictionary<int, string>();
					foreach (FieldInfo fi in type.GetFields(BindingFlags.Static | BindingFlags.Public))
					{
						columnName[(int)fi.GetRawConstantValue()] = fi.Name;
					}

					//create unique index for the table
					foreach (UniqueIndexAttribute uia in uiaList)
					{
						if (uia.Columns.Count > 0)
						{
							string tableName = ta.Name;

							List<string> columnFirstList = new List<string>();
							foreach (int column in uia.Columns)
							{
								columnFirstList.Add(columnName[column]);
							}

							List<string> columnSecondList = new List<string>();
							foreach (int column in uia.IncludedColumns)
							{
								columnSecondList.Add(columnName[column]);
							}

							// Same naming scheme as the plain indexes, but with a UX_ prefix, so a
							// plain index and a unique index on the same columns get different
							// names.
							string indexName = string.Format(CultureInfo.InvariantCulture, "UX_{0}_{1}", tableName, string.Join("_", columnFirstList.ToArray()));
							string indexFirstColumnList = "[" + string.Join("], [", columnFirstList.ToArray()) + "]";
							if (columnSecondList.Count == 0)
							{
								sql.AppendLine(string.Format(CultureInfo.InvariantCulture, "CREATE UNIQUE NONCLUSTERED INDEX [{0}] ON [{1}] ({2})", indexName, tableName, indexFirstColumnList));
							}
							else
							{
								string indexSecondColumnList = "[" + string.Join("], [", columnSecondList.ToArray()) + "]";
								sql.AppendLine(string.Format(CultureInfo.InvariantCulture, "CREATE UNIQUE NONCLUSTERED INDEX [{0}] ON [{1}] ({2}) INCLUDE ({3})", indexName, tableName, indexFirstColumnList, indexSecondColumnList));
							}

							// The WITH clause goes on the next line of the same CREATE statement,
							// since nothing ends the statement before GO. With IGNORE_DUP_KEY ON,
							// an insert of a duplicate key is discarded with a warning instead of
							// failing the whole insert.
							if (uia.IgnoreDuplicateKey)
							{
								sql.AppendLine(" WITH (IGNORE_DUP_KEY = ON)");
							}

							sql.AppendLine("GO");
							sql.AppendLine();
						}
					}
				}
				//end: create unique index for the table

				// check the table for full text key index
				FullTextColumnAttribute ftca = Attribute.GetCustomAttribute(type, typeof(FullTextColumnAttribute), false) as FullTextColumnAttribute;
				// A full-text index needs a single-column unique key index. The primary key is
				// used if it has exactly one column, otherwise the unique constraint if it has
				// exactly one, otherwise no full-text index is emitted at all.
				if (ftca != null)
				{
					string keyIndexName = string.Empty;

					if (pca != null && pca.Columns.Count == 1)
					{
						// The name matches the constraint name emitted above, for example
						// [PK_Event] for table Event, so KEY INDEX refers to the index that the
						// constraint created.
						keyIndexName = string.Format(CultureInfo.CurrentCulture, "[PK_{0}]", ta.Name);
					}
					else if (uca != null && uca.Columns.Count == 1)
					{
						keyIndexName = string.Format(CultureInfo.CurrentCulture, "[UK_{0}]", ta.Name);
					}

					if (!string.IsNullOrEmpty(keyIndexName))
					{
						sql.Append("CREATE FULLTEXT INDEX ON ");
						sql.Append(ta.Name);
						sql.Append("(");

						List<string> ftColumnList = new List<string>();
						Dictionary<int, string> columnName = new Dictionary<int, string>();
						foreach (FieldInfo fi in type.GetFields(BindingFlags.Static | BindingFlags.Public))
						{
							columnName[(int)fi.GetRawConstantValue()] = fi.Name;
						}
						foreach (int id in ftca.Columns)
						{
							// Full-text column ids are resolved through the same constant-to-name
							// map, and the names are joined with commas inside the parentheses.
							ftColumnList.Add(string.Format(CultureInfo.CurrentCulture, "[{0}]", columnName[id]));
						}
						sql.Append(string.Join(",", ftColumnList.ToArray()));

						sql.Append(") KEY INDEX ");
						sql.Append(keyIndexName);
						// CHANGE_TRACKING AUTO keeps the full-text index updated as rows change.
						// No catalog is named, so the database's default full-text catalog is
						// used.
						sql.AppendLine(" WITH CHANGE_TRACKING AUTO ");
						sql.AppendLine("");
						sql.AppendLine("GO");
						sql.AppendLine("");
					}
				}
				// check the table for full text key index
			}
		}

        /// <summary>
        /// Drop-and-create form: alterIfExists is false, so existing objects are dropped and then
        /// created again.
        /// </summary>
        private static void GenerateStoredProcedureScript(StringBuilder sql, Type type, string assemblyName, string customExecuteAs, bool isAwsRds)
        {
            GenerateStoredProcedureScript(sql, type, assemblyName, false, customExecuteAs, isAwsRds);
        }

		/// <summary>
		/// Handles only types that IsStoredProcedureType accepts. Each public static method
		/// carrying StoredProcedureAttribute becomes an object named after the type, with EXTERNAL
		/// NAME pointing at the method. Each object is wrapped in EXECUTE sp_executesql, because
		/// CREATE or ALTER PROCEDURE/FUNCTION must be the only statement in its batch and cannot
		/// sit directly inside IF/BEGIN. GRANT EXECUTE follows when ExecuteBy lists roles.
		/// </summary>
		private static void GenerateStoredProcedureScript(StringBuilder sql, Type type, string assemblyName, bool alterIfExists, string customExecuteAs, bool isAwsRds)
		{
			if (IsStoredProcedureType(type))
			{
				foreach (MethodInfo mi in type.GetMethods(BindingFlags.Static | BindingFlags.Public))
				{
					// The single-argument-type overload also looks at inherited attributes, unlike
					// the table lookups, which pass false.
					StoredProcedureAttribute spa = Attribute.GetCustomAttribute(mi, typeof(StoredProcedureAttribute)) as StoredProcedureAttribute;
					if (spa != null)
					{
						string scriptForSupportingRds = string.Empty;

						bool asFunction = (spa.AsFunction);

                        // With DoNotRegister set, the method produces no object and no grant.
                        if (!spa.DoNotRegister)
                        {
                            string scriptDefinition;
                            if (asFunction)
                            {
                                scriptDefinition = GenerateFunctionDefinitionScript(type, assemblyName, mi, spa, customExecuteAs);
                            }
                            else
                            {
                                // Only procedures can get the second definition without EXECUTE AS
                                // for RDS; functions always use the single definition.
                                scriptDefinition = GenerateStoreProcedureDefinitionScript(type, assemblyName, mi, spa, customExecuteAs, false);

                                // scriptForSupportingRds stays empty unless NoExecuteAsOnRds is
                                // set, and every RDS branch below is emitted only when it is
                                // non-empty.
                                if (spa.NoExecuteAsOnRds)
                                {
                                    scriptForSupportingRds = GenerateStoreProcedureDefinitionScript(type, assemblyName, mi, spa, customExecuteAs, true);
                                }
                            }

                            // Both definitions are placed inside an N'...' literal, so each single
                            // quote is doubled. For example, WITH EXECUTE AS 'x' becomes WITH
                            // EXECUTE AS ''x''.
                            string script = scriptDefinition.Replace("'", "''");
                            string scriptSupportingRds = scriptForSupportingRds.Replace("'", "''");

                            // xtype FS marks a CLR scalar function and PC a CLR stored procedure,
                            // so a T-SQL object with the same name does not satisfy this check.
                            sql.AppendLine(string.Format("if exists(select 1 from sysobjects where id=object_id('[dbo].{0}') and xtype='{1}')", type.Name, asFunction ? "FS" : "PC"));
                            // The ALTER path keeps the permissions already granted on the object.
                            // The drop path loses them, which is why the GRANT is emitted again
                            // below in both cases.
                            if (alterIfExists)
                            {
                                sql.AppendLine("BEGIN");

                                // Special handling for Amazon RDS SQL server (it requires classes need to have SAFE PermissionSet)
                                if (!string.IsNullOrEmpty(scriptSupportingRds))
                                {
                                    // @IsAwsRds is declared inside this BEGIN. The ELSE branch
                                    // further down uses it in the same batch, because T-SQL
                                    // variables are scoped to the batch, not the block, and
                                    // sets its value there since this initialiser only runs here.
                                    sql.AppendFormat("DECLARE @IsAwsRds BIT = {0}", isAwsRds ? 1 : 0);
                                    sql.AppendLine();
                                    sql.AppendLine("IF @IsAwsRds = 1");
                                    sql.AppendLine("BEGIN");

                                    // Create stored procedure or function
                                    sql.AppendLine("EXECUTE sp_executesql N'");
                                    // This first sp_executesql alters the object to the definition
                                    // without EXECUTE AS and runs only when @IsAwsRds is 1.
                                    if (asFunction)
                                        sql.Append("ALTER FUNCTION [dbo].");
                                    else
                                        sql.Append("ALTER PROCEDURE [dbo].");
                                    sql.AppendLine(type.Name);
                                    sql.AppendLine(scriptSupportingRds);
                                    sql.AppendLine("'");

                                    sql.AppendLine("END");
                                    sql.AppendLine("ELSE");
                                    sql.AppendLine("BEGIN");
                                }

                                // Create stored procedure or function
                                sql.AppendLine("EXECUTE sp_executesql N'");
                                // The regular ALTER, which runs when the object exists and either
                                // there is no RDS variant or @IsAwsRds is 0.
                                if (asFunction)
                                    sql.Append("ALTER FUNCTION [dbo].");
                                else
                                    sql.Append("ALTER PROCEDURE [dbo].");
                                sql.AppendLine(type.Name);
                                sql.AppendLine(script);
                                sql.AppendLine("'");

                                // Closes the ELSE block of the RDS choice, so the closing END
                                // below still matches the BEGIN that follows the IF EXISTS.
                                if (!string.IsNullOrEmpty(scriptSupportingRds))
                                {
                                    sql.AppendLine("END");
                                }

                                // Closes the exists branch. The ELSE that follows creates the
                                // object because it is missing.
                                sql.AppendLine("END");

                                // The create branch repeats the same RDS choice with CREATE
                                // instead of ALTER, because the object does not exist yet.
                                sql.AppendLine("ELSE");
                                sql.AppendLine("BEGIN");

                                // Special handling for Amazon RDS SQL server (it requires classes need to have SAFE PermissionSet)
                                if (!string.IsNullOrEmpty(scriptSupportingRds))
                                {
                                    sql.AppendFormat("SET @IsAwsRds = {0}", isAwsRds ? 1 : 0);
                                    sql.AppendLine();
                                    sql.AppendLine("IF @IsAwsRds = 1");
                                    sql.AppendLine("BEGIN");

                                    // Create stored procedure or function
                                    sql.AppendLine("EXECUTE sp_executesql N'");
                                    if (asFunction)
                                        sql.Append("CREATE FUNCTION [dbo].");
                                    else
                                        sql.Append("CREATE PROCEDURE [dbo].");
                                    sql.AppendLine(type.Name);
                                    sql.AppendLine(scriptSupportingRds);
                                    sql.AppendLine("'");

                                    sql.AppendLine("END");
                                    sql.AppendLine("ELSE");
                                    sql.AppendLine("BEGIN");
                                }

                                // Create stored procedure or function
                                sql.AppendLine("EXECUTE sp_executesql N'");
                                if (asFunction)
                                    sql.Append("CREATE FUNCTION [dbo].");
                                else
                                    sql.Append("CREATE PROCEDURE [dbo].");
                                sql.AppendLine(type.Name);
                                sql.AppendLine(script);
                                sql.AppendLine("'");

                                if (!string.IsNullOrEmpty(scriptSupportingRds))
                                {
                                    sql.AppendLine("END");
                                }

                                sql.AppendLine("END");
                            }
                            else
                            {
                                // Drop-and-create: the object is dropped if it exists and then
                                // created in a fresh batch after GO.
                                sql.AppendLine("BEGIN");

                                if (asFunction)
                                    sql.Append("Drop Function [dbo].");
                                else
                                    sql.Append("Drop Procedure [dbo].");
                                sql.AppendLine(type.Name);

                                sql.AppendLine("END");
                                // The GO ends the batch, so the CREATE below is the leading
                                // statement of a new batch and any earlier @IsAwsRds is gone.
                                sql.AppendLine("GO");

                                // Special handling for Amazon RDS SQL server (it requires classes need to have SAFE PermissionSet)
                                if (!string.IsNullOrEmpty(scriptSupportingRds))
                                {
                                    // Declared again because the GO above started a new batch.
                                    sql.AppendFormat("DECLARE @IsAwsRds BIT = {0}", isAwsRds ? 1 : 0);
                                    sql.AppendLine();
                                    sql.AppendLine("IF @IsAwsRds = 1");
                                    sql.AppendLine("BEGIN");

                                    // Create stored procedure or function
                                    sql.AppendLine("EXECUTE sp_executesql N'");
                                    if (asFunction)
                                        sql.Append("CREATE FUNCTION [dbo].");
                                    else
                                        sql.Append("CREATE PROCEDURE [dbo].");
                                    sql.AppendLine(type.Name);
                                    sql.AppendLine(scriptSupportingRds);
                                    sql.AppendLine("'");

                                    sql.AppendLine("END");
                                    sql.AppendLine("ELSE");
                                    sql.AppendLine("BEGIN");
                                }

                                // Create stored procedure or function
                                sql.AppendLine("EXECUTE sp_executesql N'");
                                if (asFunction)
                                    sql.Append("CREATE FUNCTION [dbo].");
                                else
                                    sql.Append("CREATE PROCEDURE [dbo].");
                                sql.AppendLine(type.Name);
                                sql.AppendLine(script);
                                sql.AppendLine("'");

                                if (!string.IsNullOrEmpty(scriptSupportingRds))
                                {
                                    sql.AppendLine("END");
                                }
                            }
                            // Ends the batch that holds the create or alter, so the GRANT runs
                            // only after the object exists.
                            sql.AppendLine("GO");

                            // Grant execute
                            string[] executeByList = GetExecuteByRoles(spa);
                            if (executeByList.Length > 0)
                            {
                                for (int i = 0; i < executeByList.Length; i++)
                                {
                                    executeByList[i] = "[" + executeByList[i] + "]";
                                }
                                // Each role name is wrapped in square brackets before joining, so
                                // names containing spaces or keywords still parse.
                                string executeByString = string.Join(",", executeByList);

                                sql.Append("GRANT EXECUTE ON [dbo].");
                                sql.Append(type.Name);
                                sql.Append(" TO ");
                                sql.AppendLine(executeByString);
                                sql.AppendLine(" GO");
                            }

                            sql.AppendLine();
                        }
					}
				}
			}
		}

        /// <summary>
        /// Returns the text placed after "CREATE/ALTER PROCEDURE [dbo].ResetTrustworthy". With
        /// isDummyContent the text is only the header "WITH EXECUTE AS OWNER AS". Otherwise it also
        /// has a body that turns TRUSTWORTHY off and then on again, leaving it ON. The quotes are
        /// already doubled for use inside N'...'.
        /// </summary>
        private static string GenerateResetTrustworthyStoredProcedureDefinition(string databaseName, bool isDummyContent)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("WITH EXECUTE AS OWNER ");
            sb.AppendLine("AS");

            // The real body is emitted only for non-dummy content.
            if (!isDummyContent)
            {
                // ALTER DATABASE
                sb.AppendLine("BEGIN");
                // The database name is escaped for the square-bracket identifier here, and its
                // quotes are doubled later with the rest of the text. For example, a]b'c becomes
                // [a]]b''c] inside the literal.
                sb.AppendLine(string.Format("ALTER DATABASE [{0}] SET trustworthy OFF", EscapeSqlIdentifier(databaseName)));
                sb.AppendLine(string.Format("ALTER DATABASE [{0}] SET trustworthy ON", EscapeSqlIdentifier(databaseName)));
                sb.AppendLine("END");
            }

            // Doubling quotes over the whole text prepares it for the N'...' wrapper that
            // GenerateResetTrustworthyStoredProcedureScript adds.
            return sb.ToString().Replace("'", "''");
        }

        private static string GenerateResetTrustworthyStoredProcedureScript(string typeName, string procedureDefinition, string dummyDefinition, bool isCreate, InternalDatabaseType databaseType, bool isAwsRds)
        {
            string createOrAlter = isCreate ? "CREATE " : "ALTER ";

            StringBuilder sb = new StringBuilder();

            // Only Audit databases branch on @IsAwsRds.
            if (databaseType == InternalDatabaseType.Audit)
            {
                sb.AppendLine("IF @IsAwsRds = 0");
                sb.AppendLine("BEGIN");
            }

            sb.AppendLine("EXECUTE sp_executesql N'");

            sb.Append(createOrAlter);
            sb.Append("PROCEDURE [dbo].");
            sb.AppendLine(typeName);
            sb.AppendLine(procedureDefinition);

            sb.AppendLine("'");

            // Closes the non-RDS branch and adds the RDS branch, which creates or alters the
            // procedure with the dummy definition.
            if (databaseType == InternalDatabaseType.Audit)
            {
                sb.AppendLine("END");
                sb.AppendLine("ELSE");
                sb.AppendLine("BEGIN");

                sb.AppendLine("EXECUTE sp_executesql N'");

                sb.Append(createOrAlter);
                sb.Append("PROCEDURE [dbo].");
                sb.AppendLine(typeName);
                sb.AppendLine(dummyDefinition);

                sb.AppendLine("'");

                sb.AppendLine("END");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Emits ResetTrustworthy and its grant. With alterIfExists the procedure is altered or
        /// created. Otherwise it is dropped and created in a new batch. The grantees are fixed:
        /// [user] for Management, [reportingengine] for ReportingDatabase, and [collector], [managementdb]
        /// and [setup_user] for any other type.
        /// </summary>
        private static void GenerateResetTrustworthyStoredProcedureScript(StringBuilder sql, string databaseName, InternalDatabaseType databaseType, bool alterIfExists, bool isAwsRds)
        {
            // Both definitions are built up front, because the alter and create texts below each
            // need both of them for the Audit branching.
            string typeName = RESET_TRUSTWORTHY_STORED_PROCEDURE_NAME;
            string dummyDefinition = GenerateResetTrustworthyStoredProcedureDefinition(databaseName, true);
            string procedureDefinition = GenerateResetTrustworthyStoredProcedureDefinition(databaseName, false);

            // The alter text and the create text are both prepared, although the drop path below
            // uses only the create text.
            string alterScriptForParameterDefinition = GenerateResetTrustworthyStoredProcedureScript(typeName, procedureDefinition, dummyDefinition, false, databaseType, isAwsRds);
            string createScriptForParameterDefinition = GenerateResetTrustworthyStoredProcedureScript(typeName, procedureDefinition, dummyDefinition, true, databaseType, isAwsRds);

            // The declaration comes before the IF EXISTS because the alter and create texts in
            // this same batch both read @IsAwsRds.
            if (databaseType == InternalDatabaseType.Audit)
            {
                sql.AppendFormat("DECLARE @IsAwsRds BIT = {0}", isAwsRds ? 1 : 0);
                sql.AppendLine();
            }
            sql.AppendLine(" ");

            // xtype 'P' matches only a T-SQL stored procedure, which is what this procedure is,
            // unlike the CLR objects above.
            sql.AppendLine(string.Format("if exists(select 1 from sysobjects where id=object_id('[dbo].{0}') and xtype='P')", typeName));
            // With alterIfExists the procedure is altered when present and created otherwise, all
            // inside a single batch.
            if (alterIfExists)
            {
                sql.AppendLine("BEGIN");
                sql.AppendLine(alterScriptForParameterDefinition);
                sql.AppendLine("END");

                sql.AppendLine("ELSE");
                sql.AppendLine("BEGIN");
                sql.AppendLine(createScriptForParameterDefinition);
                sql.AppendLine("END");
            }
            else
            {
                // Drop path: drop the procedure if present, end the batch, then create it in a new
                // one.
                sql.AppendLine("BEGIN");

                sql.Append("Drop Procedure [dbo].");
                sql.AppendLine(typeName);

                sql.AppendLine("END");
                // After this GO the @IsAwsRds declared above no longer exists, so the Audit case
                // declares it again before the create.
                sql.AppendLine("GO");

                sql.AppendLine("BEGIN");

                if (databaseType == InternalDatabaseType.Audit)
                {
                    // The create text for Audit reads @IsAwsRds, so it must be declared in this
                    // new batch.
                    sql.AppendFormat("DECLARE @IsAwsRds BIT = {0}", isAwsRds ? 1 : 0);
                    sql.AppendLine();
                }

                sql.AppendLine(createScriptForParameterDefinition);

                sql.AppendLine("END");
            }

            // Ends the batch so that the GRANT below refers to a procedure that now exists.
            sql.AppendLine("GO");

            // Grant execute
            sql.Append("GRANT EXECUTE ON [dbo].");
            sql.Append(typeName);
            sql.Append(" TO ");
            // The grantee list is fixed per database type and does not come from any attribute.
            if(databaseType == InternalDatabaseType.Management){
				sql.AppendLine("[user]");
			} else if(databaseType == InternalDatabaseType.ReportingDatabase){
				sql.AppendLine("[reportingengine]");
			} else {
            	sql.AppendLine("[collector],[managementdb],[setup_user]");
        	}
            sql.AppendLine(" GO");
            sql.AppendLine();
        }

        private static void GenerateAddLocalSystemSidToSysAdminRole(StringBuilder sql, InternalDatabaseType databaseType, bool isAwsRds)
        {
            // Translate needs the Windows security APIs, so this runs only where the SID can be
            // resolved. The name depends on the OS language, which is why it is not a fixed
            // string.
            string localSystemAccount = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount)).ToString();

            if (databaseType == InternalDatabaseType.Audit)
            {
                sql.AppendFormat("DECLARE @IsAwsRds BIT = {0}", isAwsRds ? 1 : 0);
                sql.AppendLine();
                // This IF has no BEGIN, so it governs exactly the next statement, which is the
                // whole IF ... BEGIN ... END below.
                sql.AppendLine("IF @IsAwsRds = 0");
            }
            // IS_SRVROLEMEMBER returns 1 only when the login is already in the role, so re-running
            // the script does not add the member twice.
            sql.AppendLine("IF IS_SRVROLEMEMBER('sysadmin', N'" + localSystemAccount + "') <> 1");
            sql.AppendLine("BEGIN");
            sql.AppendLine("EXEC sp_addsrvrolemember @loginame = N'" + localSystemAccount + "', @rolename = N'sysadmin'");
            sql.AppendLine("END");
            sql.AppendLine("GO");
        }

        /// <summary>
        /// Makes the given login a db_owner in the current database, creating a database user of
        /// the same name if none exists. IS_ROLEMEMBER returns NULL when the principal is not known
        /// in the database, so the IS NULL test covers a missing user as well as a user outside the
        /// role.
        /// </summary>
        private static void GenerateAddExecuteAsToDBOwnerRole(StringBuilder sql, string executeAs)
        {
            // The name is escaped in two ways: quotes are doubled for N'...' literals and ] is
            // doubled for [...] identifiers. For example, a'b]c becomes N'a''b]c' and [a'b]]c].
            string executeAsLiteral = EscapeSqlLiteral(executeAs);
            string executeAsIdentifier = EscapeSqlIdentifier(executeAs);
            sql.AppendLine();
            sql.AppendLine("IF IS_ROLEMEMBER('db_owner', N'" + executeAsLiteral + "') IS NULL OR IS_ROLEMEMBER('db_owner', N'" + executeAsLiteral + "') <> 1");
            sql.AppendLine("BEGIN");
            // The user is created only when no database principal with that name exists, so an
            // existing user is reused and just added to the role.
            sql.AppendLine("IF NOT EXISTS(SELECT 1 FROM sys.database_principals WHERE name = N'" + executeAsLiteral + "')");
            sql.AppendLine("CREATE USER [" + executeAsIdentifier + "] FROM LOGIN [" + executeAsIdentifier + "]");
            sql.AppendLine("EXEC sp_addrolemember 'db_owner', N'" + executeAsLiteral + "'");
            sql.AppendLine("END");
            sql.AppendLine("GO");
        }

		/// <summary>
		/// Builds the text that follows "CREATE/ALTER FUNCTION [dbo].&lt;type&gt;": a parenthesized
		/// parameter list, RETURNS with the attribute's type, an optional EXECUTE AS clause and
		/// EXTERNAL NAME. An empty ReturnType throws, which aborts generation of the whole script.
		/// </summary>
		private static string GenerateFunctionDefinitionScript(Type type, string assemblyName, MethodInfo mi, StoredProcedureAttribute attr, string customExecuteAs)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append('(');
			bool firstParam = true;
			foreach (ParameterInfo pi in mi.GetParameters())
			{
				if (firstParam)
				{
					firstParam = false;
				}
				else
				{
					sb.AppendLine(",");
				}
				sb.Append(GenerateStoredProcedureParameterDefinitionScript(pi));
			}
			// The newline before ')' is added only when there are parameters, so a function with
			// no parameters gets "()".
			if (mi.GetParameters().Length > 0)
			{
				sb.AppendLine();
			}
			sb.Append(')');

			// add "RETURNS VARCHAR(8000)"
			if (string.IsNullOrEmpty(attr.ReturnType))
			{
				// A function needs a RETURNS clause, so an attribute without a ReturnType stops
				// the script here rather than producing invalid SQL.
				throw new Exception(string.Format("Function {0} has no return value defined.", type.Name));
			}
			sb.Append(" RETURNS ");
			sb.Append(attr.ReturnType);
			// A custom account takes precedence over the attribute. Its quotes are doubled to fit
			// inside the EXECUTE AS '...' literal.
			if (!string.IsNullOrEmpty(customExecuteAs))
			{
				sb.Append(" WITH EXECUTE AS ");
				sb.AppendLine("'" + EscapeSqlLiteral(customExecuteAs) + "'");
			}
			else if (attr.ExecuteAs != ExecuteAsType.Default)
			{
				sb.Append(" WITH EXECUTE AS ");
				// A non-Default attribute value is turned into a SecurityIdentifier and translated
				// to a Windows account name when the script is generated.
				string executeAs = new SecurityIdentifier(attr.ExecuteAs, null).Translate(typeof(NTAccount)).ToString();
				sb.AppendLine("'" + executeAs + "'");
			}

			// add "AS"
			sb.AppendLine("AS");
			// add "EXTERNAL NAME [assembly].[class].[method];"
			sb.AppendFormat("EXTERNAL NAME [{0}].[{1}].[{2}];", assemblyName, type.FullName, mi.Name);
			sb.AppendLine();

			return sb.ToString();
		}

        /// <summary>
        /// Builds the text that follows "CREATE/ALTER PROCEDURE [dbo].&lt;type&gt;". Unlike
        /// functions, procedure parameters need no parentheses. isRds selects the variant without
        /// EXECUTE AS when the attribute asks for it.
        /// </summary>
        private static string GenerateStoreProcedureDefinitionScript(Type type, string assemblyName, MethodInfo mi, StoredProcedureAttribute attr, string customExecuteAs, bool isRds)
        {
			StringBuilder sb = new StringBuilder();

			bool firstParam = true;
			foreach (ParameterInfo pi in mi.GetParameters())
			{
				if (firstParam)
				{
					firstParam = false;
				}
				else
				{
					sb.AppendLine(",");
				}
				sb.Append(GenerateStoredProcedureParameterDefinitionScript(pi));
			}
            if (mi.GetParameters().Length > 0)
            {
                sb.AppendLine();
            }

            // EXECUTE AS is left out only when both isRds and NoExecuteAsOnRds are true; in every
            // other combination the custom account or the attribute's account is used.
            if (!isRds || !attr.NoExecuteAsOnRds)
            {
                // add "WITH EXECUTE AS OWNER"
                if (!string.IsNullOrEmpty(customExecuteAs))
                {
                    sb.Append("WITH EXECUTE AS ");
                    sb.AppendLine("'" + EscapeSqlLiteral(customExecuteAs) + "'");
                }
                else if (attr.ExecuteAs != ExecuteAsType.Default)
                {
                    sb.Append("WITH EXECUTE AS ");
                    string executeAs = new SecurityIdentifier(attr.ExecuteAs, null).Translate(typeof(NTAccount)).ToString();

                    sb.AppendLine("'" + executeAs + "'");
                }
            }

            // add "AS"
            sb.AppendLine("AS");
			// add "EXTERNAL NAME [assembly].[class].[method];"
			sb.AppendFormat("EXTERNAL NAME [{0}].[{1}].[{2}];", assemblyName, type.FullName, mi.Name);
			sb.AppendLine();

			return sb.ToString();
		}

		/// <summary>
		/// Widens columns on an existing table. For each char or binary column with a length other
		/// than MAX, the column is altered when INFORMATION_SCHEMA reports a smaller maximum
		/// length. For example, an existing NVarChar(100) with MaxLength 256 becomes NVarChar(256),
		/// while an existing 512 is left as is. Unlike GenerateTableScript, SuppressCreation is not
		/// checked here.
		/// </summary>
		private static void GenerateAlterTableScript(StringBuilder sql, Type type)
		{
			TableAttribute ta = Attribute.GetCustomAttribute(type, typeof(TableAttribute), false) as TableAttribute;
			if (ta != null)
			{
				foreach (FieldInfo fi in type.GetFields())
				{
					ColumnAttribute ca = Attribute.GetCustomAttribute(fi, typeof(ColumnAttribute), false) as ColumnAttribute;
					if (ca != null)
					{
						// Null means no length and -1 means MAX; both are skipped.
						if (ca.MaxLength != null && ca.MaxLength != -1 && ca.MaxLength.HasValue)
						{
							if (ca.Type == SqlDbType.Char
								|| ca.Type == SqlDbType.NChar
								|| ca.Type == SqlDbType.VarChar
								|| ca.Type == SqlDbType.NVarChar
								|| ca.Type == SqlDbType.Binary
								|| ca.Type == SqlDbType.VarBinary)
							{
								sql.AppendLine("IF EXISTS(");
								// The MaxLength value is written directly into the comparison, so
								// the IF is true only when the current length is below the target.
								sql.AppendLine(string.Format("SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='{0}' AND COLUMN_NAME='{1}' AND CHARACTER_MAXIMUM_LENGTH<{2})", ta.Name, fi.Name, ca.MaxLength));
								sql.AppendLine("BEGIN");
								sql.AppendLine(string.Format("ALTER TABLE [{0}]", ta.Name));
								// ALTER COLUMN restates the nullability from the attribute,
								// because ALTER COLUMN applies whatever NULL/NOT NULL it is given
								// rather than keeping the current setting.
								sql.AppendLine(string.Format("ALTER COLUMN [{0}] {1}({2}) {3}", fi.Name, ca.Type, ca.MaxLength, ca.IsNullable ? "NULL" : "NOT NULL"));
								sql.AppendLine("END");
							}
						}
					}
				}
				// A GO is emitted for every table type, even when none of its columns needed a
				// change.
				sql.AppendLine("");
				sql.AppendLine("GO");
				sql.AppendLine("");
			}
		}

        /// <summary>
        /// Full setup script. The order is: sysadmin for LocalSystem (only when no custom account
        /// is given), db_owner for the service account, the assembly, patch level, the integrity
        /// flag (Audit only), the service-account property, then tables and procedures type by
        /// type, optional seed data, and finally ResetTrustworthy dropped and created.
        /// </summary>
        public static string GenerateSetupDatabaseScript(Assembly assembly, Stream assemblyStream, string databaseName, InternalDatabaseType databaseType, bool populateTables, string customExecuteAs, bool isAwsRds, bool? integrityCheckEnabled)
        {
            StringBuilder sql = new StringBuilder();

            string assemblyName = GetAssemblyName(assembly);
            // Only null counts as "no custom account" here. An empty string skips the sysadmin
            // step yet is later treated as absent by the IsNullOrEmpty checks.
            if (customExecuteAs == null)
            {
                GenerateAddLocalSystemSidToSysAdminRole(sql, databaseType, isAwsRds);
            }

            // The account that becomes db_owner: the custom account, or else the localized name of
            // the local system account.
            string serviceAccount = customExecuteAs ?? 
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null)
                    .Translate(typeof(NTAccount)).ToString();
            GenerateAddExecuteAsToDBOwnerRole(sql, serviceAccount);

            // This six-argument overload treats the boolean as checkAwsRds, so only Audit
            // databases get the RDS/SAFE fallback. There is no alter-if-exists, so CREATE ASSEMBLY
            // fails if an assembly with the same versioned name is already present.
            GenerateAssemblyScript(sql, assembly, assemblyStream, assemblyName, databaseType == InternalDatabaseType.Audit, isAwsRds);

            // The patch level stored as an extended property comes from
            // DatabaseVersion.GetPatchLevel for this assembly.
            GenerateSetDatabasePatchLevelScript(sql, DatabaseVersion.GetPatchLevel(assembly));
            if (databaseType == InternalDatabaseType.Audit)
            {
                GenerateSetDatabaseIntegrityCheckEnabledScript(sql, integrityCheckEnabled);
            }

            // Stores the custom account as an extended property. Nothing is written when the
            // account is null or empty.
            GenerateSetCustomExecuteAsScript(sql, customExecuteAs);

            // Each type's table and procedures are emitted together, a table after the tables its
            // foreign keys reference.
            foreach (Type type in GetTypesInCreationOrder(assembly))
            {
                // GenerateTableScript ignores types without TableAttribute and
                // GenerateStoredProcedureScript ignores non-procedure types, so every type can be
                // passed to both.
                GenerateTableScript(sql, type);
                GenerateStoredProcedureScript(sql, type, assemblyName, customExecuteAs, isAwsRds);
            }

            // Seed data is appended after all tables exist, because it inserts into the catalog
            // tables created above.
            if (populateTables)
            {
                sql.Append(GenerateAuditTrailScripts(databaseType));
            }

            // false selects drop-and-create for ResetTrustworthy.
            GenerateResetTrustworthyStoredProcedureScript(sql, databaseName, databaseType, false, isAwsRds);

            return sql.ToString();
        }

        /// <summary>
        /// Upgrade script. It deploys the new assembly, alters tables and procedures to point at
        /// it, drops the previous assembly and only then writes the version. The assembly name
        /// includes the version: for example, if the base name is A and DatabaseVersion.Get returns
        /// 5, the new SQL name is A.5, which is created alongside an existing A.4, and A.4 is
        /// dropped at the end.
        /// </summary>
        public static string GenerateUpgradeDatabaseScript(Assembly assembly, Stream assemblyStream, string databaseName, bool isV1DirectAuditDatabase, InternalDatabaseType databaseType, string customExecuteAs, bool isAwsRds)
        {
            StringBuilder sql = new StringBuilder();

            string assemblyName = GetAssemblyName(assembly);
            if (customExecuteAs == null)
            {
                GenerateAddLocalSystemSidToSysAdminRole(sql, databaseType, isAwsRds);
            }

            // Eight-argument form: alterIfExists true, isForUpgrade true (the version write is
            // deferred to the end), and checkAwsRds only for Audit.
            GenerateAssemblyScript(sql, assembly, assemblyStream, assemblyName, true, true, databaseType == InternalDatabaseType.Audit, isAwsRds);

            GenerateSetDatabasePatchLevelScript(sql, DatabaseVersion.GetPatchLevel(assembly));

            // Plain GetTypes order is enough here, because no tables are created; existing tables
            // are only widened.
            foreach (Type type in assembly.GetTypes())
            {
                // Alter tables and stored procedures
                if (!isV1DirectAuditDatabase)
                {
                    // Column widening is skipped for V1 databases.
                    GenerateAlterTableScript(sql, type);
                }
                // In alter mode every existing CLR procedure or function is re-pointed at the new
                // versioned assembly name. This is needed before the DROP ASSEMBLY below, because
                // SQL Server refuses to drop an assembly that modules still reference.
                GenerateStoredProcedureScript(sql, type, assemblyName, true, customExecuteAs, isAwsRds);
            }

            // Unlike the setup script, the service-account property is written after the
            // procedures.
            GenerateSetCustomExecuteAsScript(sql, customExecuteAs);

            GenerateResetTrustworthyStoredProcedureScript(sql, databaseName, databaseType, true, isAwsRds);

            // An extra batch separator after the grant batch; an empty batch does nothing.
            sql.AppendLine("GO");

            // Only V1 Audit databases remove the leftover CLR procedure DatabaseVersionGet.
            if (databaseType == InternalDatabaseType.Audit && isV1DirectAuditDatabase)
            {
                sql.AppendLine("IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[DatabaseVersionGet]') AND type = N'PC')");
                sql.AppendLine("DROP PROCEDURE [dbo].DatabaseVersionGet");
                sql.AppendLine("GO");
            }

            // The old assembly's name is only known at run time, so the DROP is built as dynamic
            // SQL.
            sql.AppendLine("DECLARE @oldassembly nvarchar(max)");
            sql.AppendLine("DECLARE @sql nvarchar(max)");
            // Picks one other assembly whose name starts with the base name, so at most one
            // previous assembly is dropped per run. If none is found, @oldassembly stays NULL, the
            // concatenation below yields NULL, and EXEC runs nothing.
            sql.AppendFormat("SELECT TOP(1) @oldassembly = sys.assemblies.name FROM sys.assemblies WHERE sys.assemblies.name <> '{0}' AND sys.assemblies.name LIKE '{1}%'", assemblyName, assembly.GetName().Name); sql.AppendLine();
            // The name is placed in brackets so that the dots from the versioned name stay part of
            // one identifier.
            sql.AppendLine("SET @sql = N'DROP ASSEMBLY [' + @oldassembly + N']'");
            sql.AppendLine("EXEC(@sql)");
            sql.AppendLine("GO");
            // The version is written only after the old assembly is gone, which completes the
            // deferral set up by isForUpgrade.
            sql.AppendLine(DatabaseVersion.GenerateWriteDatabaseVersionSql(assembly, assemblyName));
            sql.AppendLine("GO");

            return sql.ToString();
        }

        /// <summary>
        /// Procedures-only script: assembly (with the RDS fallback for Audit), patch level,
        /// integrity flag (Audit), every procedure dropped and created, service-account property,
        /// then ResetTrustworthy altered or created. No login or role setup is included.
        /// </summary>
        public static string GenerateDatabaseStoredProcedureScript(Assembly assembly, Stream assemblyStream, string databaseName, InternalDatabaseType databaseType, string customExecuteAs, bool isAwsRds, bool? integrityCheckEnabled)
        {
            StringBuilder sql = new StringBuilder();

            string assemblyName = GetAssemblyName(assembly);

            // Six-argument overload again: the boolean is checkAwsRds, not alterIfExists, so the
            // assembly must not already exist under this versioned name.
            GenerateAssemblyScript(sql, assembly, assemblyStream, assemblyName, databaseType == InternalDatabaseType.Audit, isAwsRds);

            GenerateSetDatabasePatchLevelScript(sql, DatabaseVersion.GetPatchLevel(assembly));
            if (databaseType == InternalDatabaseType.Audit)
            {
                GenerateSetDatabaseIntegrityCheckEnabledScript(sql, integrityCheckEnabled);
            }

            // Procedures use drop-and-create here, so earlier grants are lost and the GRANT
            // statements emitted per object restore them.
            foreach (Type type in assembly.GetTypes())
            {
                GenerateStoredProcedureScript(sql, type, assemblyName, customExecuteAs, isAwsRds);
            }

            GenerateSetCustomExecuteAsScript(sql, customExecuteAs);

            // true selects alter-or-create for ResetTrustworthy, which keeps existing grants on
            // it.
            GenerateResetTrustworthyStoredProcedureScript(sql, databaseName, databaseType, true, isAwsRds);

            return sql.ToString();
        }

        /// <summary>
        /// Tables-only script, with tables created in foreign-key order and optional seed data. The
        /// assembly stream is not read.
        /// </summary>
        public static string GenerateDatabaseTableScript(Assembly assembly, Stream assemblyStream, InternalDatabaseType databaseType, bool sqlPopulateTables)
        {
            StringBuilder sql = new StringBuilder();

            // GetTypesInCreationOrder puts referenced tables first, so every inline FOREIGN KEY
            // refers to a table that already exists.
            foreach (Type type in GetTypesInCreationOrder(assembly))
            {
                GenerateTableScript(sql, type);
            }
            if (sqlPopulateTables)
            {
                sql.Append(GenerateAuditTrailScripts(databaseType));
            }

            return sql.ToString();
        }
        #endregion

        #region Public methods

        ///<summary>
        /// Generate SQL script to update pdb file
        ///
        /// Take aAssembly as target to update its symbol file.
        ///</summary>
        ///<param name="assembly">Assembly to produce the script</param>
        ///<param name="assemblyStream">Stream for the same assembly</param>
        ///<returns>The script in string</returns>
        /// <summary>
        /// Setup of the Reporting database: no catalogue data, no custom EXECUTE AS account, no
        /// Amazon RDS and no integrity check flag.
        /// </summary>
        public static string GenerateSetupDatabaseScript(Assembly assembly, Stream assemblyStream, string databaseName, InternalDatabaseType databaseType)
        {
            // With a null custom account the script grants sysadmin to LocalSystem and makes it
            // db_owner.
            return GenerateSetupDatabaseScript(assembly, assemblyStream, databaseName, databaseType, false, null, false, null);
        }

        public static string GenerateUpgradeDatabaseScript(Assembly assembly, Stream assemblyStream, string databaseName, bool isV1DirectAuditDatabase, InternalDatabaseType databaseType)
        {
            // No custom account and no RDS handling, so LocalSystem is made sysadmin and the
            // procedures use the attribute's EXECUTE AS.
            return GenerateUpgradeDatabaseScript(assembly, assemblyStream, databaseName, isV1DirectAuditDatabase, databaseType, null, false);
        }

        public static string GenerateDatabaseStoredProcedureScript(Assembly assembly, Stream assemblyStream, string databaseName, InternalDatabaseType databaseType)
        {
            // Same defaults: no custom account, no RDS variants and no integrity-check property.
            return GenerateDatabaseStoredProcedureScript(assembly, assemblyStream, databaseName, databaseType, null, false, null);
        }

        public static string GenerateDatabaseTableScript(Assembly assembly, Stream assemblyStream, InternalDatabaseType databaseType)
        {
            // Tables only, without seed data.
            return GenerateDatabaseTableScript(assembly, assemblyStream, databaseType, false);
        }

        /// <summary>
        /// Attaches whatever assemblyStream holds to the deployed assembly as the file
        /// &lt;assemblyName&gt;.pdb. Any earlier file of that name is dropped first inside
        /// TRY/CATCH, so a missing file does not stop the script and running it again replaces the
        /// file.
        /// </summary>
        public static string GenerateAssemblySymbolScript(Assembly assembly, Stream assemblyStream)
        {
            string assemblyName = GetAssemblyName(assembly);

            StringBuilder sql = new StringBuilder();
            byte[] assemblyContent = new byte[assemblyStream.Length];
            assemblyStream.Position = 0;
            assemblyStream.Read(assemblyContent, 0, assemblyContent.Length);
            sql.AppendLine("");

            // drop file
            sql.Append("BEGIN TRY ALTER ASSEMBLY ").AppendLine("[" + assemblyName + "]");
            // The file name is the versioned assembly name plus ".pdb", for example A.5.pdb, and
            // it must match the name used by ADD FILE below.
            sql.Append("DROP FILE '");
            sql.Append(assemblyName);
            sql.AppendLine(".pdb' END TRY BEGIN CATCH END CATCH");
            // drop file

            // add file
            sql.Append("ALTER ASSEMBLY ").AppendLine("[" + assemblyName + "]");
            // ADD FILE FROM takes the stream's bytes as a hex literal built the same way as the
            // assembly bytes.
            sql.AppendLine("ADD FILE FROM ");
            sql.AppendLine(GetSqlBinaryString(assemblyContent));
            sql.AppendLine(" AS ");
            sql.Append("'");
            sql.Append(assemblyName);
            sql.AppendLine(".pdb'");
            sql.AppendLine("GO");
            // end: add file

            return sql.ToString();
        }

        ///<summary>
        /// Generate SQL script to set trustworthy on
        ///</summary>
        ///<param name="database">Name of the database</param>
        ///<returns>The script in string</returns>
        public static string GenerateSetTrustworthyScript(string database)
        {
            // No RDS check: the TRUSTWORTHY change is emitted unconditionally.
            return GenerateSetTrustworthyScript(database, false, false);
        }

        ///<summary>
        /// Generate SQL script to set trustworthy on
        ///</summary>
        ///<param name="database">Name of the database</param>
        ///<param name="checkAwsRds">Indicate whether to check whether it is AWS RDS</param>
        ///<param name="isAwsRds">Indicate whether it is AWS RDS</param>
        ///<returns>The script in string</returns>
        public static string GenerateSetTrustworthyScript(string database, bool checkAwsRds, bool isAwsRds)
        {
            // The change is made only when the database exists and TRUSTWORTHY is currently off,
            // so running the script again makes no further change.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("-- Set TRUSTWORTHY ON (sysadmin)");
            // With checkAwsRds, the IF @IsAwsRds = 0 governs the next statement, which is the
            // whole IF EXISTS ... BEGIN ... END, so on RDS nothing runs.
            if (checkAwsRds)
            {
                sql.AppendFormat("DECLARE @IsAwsRds BIT = {0}", isAwsRds ? 1 : 0);
                sql.AppendLine();
                sql.AppendLine("IF @IsAwsRds = 0");
            }
            // The name is escaped as a literal here and as an identifier in the ALTER. For
            // example, a'b]c gives 'a''b]c' and [a'b]]c].
            sql.AppendFormat("IF EXISTS(SELECT sys.databases.is_trustworthy_on FROM sys.databases WHERE sys.databases.name = '{0}' AND sys.databases.is_trustworthy_on = 0)", EscapeSqlLiteral(database));
            sql.AppendLine();
            sql.AppendLine("BEGIN");
            // ALTER DATABASE ... SET TRUSTWORTHY ON needs sysadmin rights, as the header line of
            // the script notes.
            sql.AppendFormat("ALTER DATABASE [{0}] SET TRUSTWORTHY ON", EscapeSqlIdentifier(database));
            sql.AppendLine();
            sql.AppendLine("END");
            sql.AppendLine("GO");

            return sql.ToString();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Doubles single quotes for use inside '...' or N'...'; callers add the surrounding quotes
        /// themselves. A null value stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Doubles ']' for use inside [...]; callers add the brackets themselves. A null value
        /// stays null.
        /// </summary>
        private static string EscapeSqlIdentifier(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }

        /// <summary>
        /// The assembly's types, each table after the tables its columns reference (ForeignTable),
        /// so that every FOREIGN KEY refers to a table already created.
        /// </summary>
        private static List<Type> GetTypesInCreationOrder(Assembly assembly)
        {
            // ordered receives types once all the tables they reference are already in it.
            List<Type> ordered = new List<Type>();
            // visiting holds the types on the current recursion path, so a cycle of references
            // returns early instead of recursing forever. Inside such a cycle the order depends on
            // which type is reached first.
            List<Type> visiting = new List<Type>();
            foreach (Type type in assembly.GetTypes())
            {
                AddInCreationOrder(ordered, visiting, type);
            }
            return ordered;
        }

        /// <summary>
        /// Depth-first post-order: a type is added only after everything its ForeignTable columns
        /// point to. For example, A references B and B references C, so the result is C, B, A. A
        /// referenced type is added even if it belongs to another assembly.
        /// </summary>
        private static void AddInCreationOrder(List<Type> ordered, List<Type> visiting, Type type)
        {
            // Types already placed or already on the current path are skipped. This keeps each
            // type appearing once and breaks cycles.
            if (ordered.Contains(type) || visiting.Contains(type))
            {
                return;
            }

            // Marks the type as in progress before following its references.
            visiting.Add(type);
            foreach (FieldInfo fi in type.GetFields())
            {
                ColumnAttribute ca = Attribute.GetCustomAttribute(fi, typeof(ColumnAttribute), false) as ColumnAttribute;
                if (ca != null && ca.ForeignTable != null)
                {
                    AddInCreationOrder(ordered, visiting, ca.ForeignTable);
                }
            }
            // Removing the type before adding it means a later unrelated path sees it through
            // ordered rather than as a cycle.
            visiting.Remove(type);
            ordered.Add(type);
        }

        /// <summary>
        /// A type qualifies if its parent or grandparent class is a constructed
        /// StoredProcedure&lt;,,,&gt;, or if it carries ContainsStoredProcedureAttribute. Deeper
        /// ancestors are not checked.
        /// </summary>
        private static bool IsStoredProcedureType(Type type)
        {
            bool isSpWithCustomType = (type.BaseType != null &&
                                    type.BaseType.IsGenericType &&
                                    type.BaseType.GetGenericTypeDefinition() == typeof(StoredProcedure<,,,>))
                                    ||
                                     (type.BaseType != null &&
                                     type.BaseType.BaseType != null &&
                                    type.BaseType.BaseType.IsGenericType &&
                                    type.BaseType.BaseType.GetGenericTypeDefinition() == typeof(StoredProcedure<,,,>));

            // This GetCustomAttribute overload also searches inherited attributes, so a derived
            // class of a marked class also qualifies.
            bool isSp = Attribute.GetCustomAttribute(type, typeof(ContainsStoredProcedureAttribute)) != null;

            return isSpWithCustomType || isSp;
        }

        /// <summary>
        /// Returns the role names from ExecuteBy, or an empty array when the attribute or its
        /// ExecuteBy is null. An empty array means no GRANT is emitted.
        /// </summary>
        private static string[] GetExecuteByRoles(StoredProcedureAttribute attribute)
        {
            if (attribute != null && attribute.ExecuteBy != null)
            {
                // RemoveEmptyEntries drops empty items, so "a,,b," gives { "a", "b" }. Whitespace
                // is kept as it is.
                return attribute.ExecuteBy.Split(
                    new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            return new string[0];
        }

        /// <summary>
        /// Produces "&lt;simple name&gt;.&lt;DatabaseVersion.Get&gt;", for example A.5. Each
        /// version gets a distinct SQL assembly name, so an upgrade can hold old and new side by
        /// side.
        /// </summary>
        private static string GetAssemblyName(Assembly assembly)
        {
            return string.Format("{0}.{1}", assembly.GetName().Name, DatabaseVersion.Get(assembly));
        }

        private static string GenerateStoredProcedureParameterDefinitionScript(ParameterInfo pi)
        {
            string additionalSizeInformation = string.Empty;

            StoredProcedureParameterAttribute spAttribute = null;
            // Only the first StoredProcedureParameterAttribute is used, and inherited ones are
            // ignored.
            StoredProcedureParameterAttribute[] spAttributes = pi.GetCustomAttributes(typeof(StoredProcedureParameterAttribute), false) 
                as StoredProcedureParameterAttribute[];
            if (spAttributes != null && spAttributes.Length > 0)
            {
                spAttribute = spAttributes[0];
            }
            #region Param Types
            SqlDbType sqlValueType;
            // By-ref types are matched either through Type.GetType on names such as
            // "System.Boolean&", or by comparing FullName for the SqlTypes. Type.GetType with a
            // name that is not assembly-qualified only searches the calling assembly and the core
            // library, so it cannot find System.Data types.
            if (pi.ParameterType == typeof(bool) || pi.ParameterType == Type.GetType("System.Boolean&"))
            {
                sqlValueType = SqlDbType.Bit;
            }
            else if (pi.ParameterType == typeof(byte) || pi.ParameterType == typeof(SqlByte) || pi.ParameterType == Type.GetType("System.Byte&") || pi.ParameterType.FullName.Equals("System.Data.SqlTypes.SqlByte&"))
            {
                // byte and SqlByte map to TinyInt. This branch is tested before the later
                // Byte/VarBinary branch, so a plain byte always becomes TinyInt.
                sqlValueType = SqlDbType.TinyInt;
            }
            else if (pi.ParameterType == typeof(short) || pi.ParameterType == typeof(SqlInt16) || pi.ParameterType == Type.GetType("System.Int16&") || pi.ParameterType.FullName.Equals("System.Data.SqlTypes.SqlInt16&"))
            {
                sqlValueType = SqlDbType.SmallInt;
            }
            else if (pi.ParameterType == typeof(int) || pi.ParameterType == typeof(SqlInt32) || pi.ParameterType == Type.GetType("System.Int32&") || pi.ParameterType.FullName.Equals("System.Data.SqlTypes.SqlInt32&"))
            {
                sqlValueType = SqlDbType.Int;
            }
            else if (pi.ParameterType == typeof(long) || pi.ParameterType == typeof(SqlInt64) || pi.ParameterType == Type.GetType("System.Int64&") || pi.ParameterType.FullName.Equals("System.Data.SqlTypes.SqlInt64&"))
			{
				sqlValueType = SqlDbType.BigInt;
			}
			else if (pi.ParameterType == typeof(string) || pi.ParameterType == typeof(SqlString) || pi.ParameterType == Type.GetType("System.String&"))
            {
                // Both string and SqlString map to NVarChar, with the size taken from
                // GetStoredProcedureParameterTypeSize.
                sqlValueType = SqlDbType.NVarChar;
                additionalSizeInformation = GetStoredProcedureParameterTypeSize(pi, spAttribute);
            }
			else if (pi.ParameterType == Type.GetType("System.Byte") || pi.ParameterType == Type.GetType("System.Byte&"))
			{
				sqlValueType = SqlDbType.VarBinary;
			}
			else if (pi.ParameterType == typeof(byte[]) || pi.ParameterType == typeof(SqlBinary) || pi.ParameterType == Type.GetType("System.Byte[]&"))
            {
                // Byte arrays and SqlBinary map to VarBinary, sized the same way as strings.
                sqlValueType = SqlDbType.VarBinary;
                additionalSizeInformation = GetStoredProcedureParameterTypeSize(pi, spAttribute);
            }
			else if (pi.ParameterType == typeof(Guid) || pi.ParameterType == Type.GetType("System.Guid&"))
            {
                sqlValueType = SqlDbType.UniqueIdentifier;
            }
            else if (pi.ParameterType == typeof(DateTime) || pi.ParameterType == typeof(SqlDateTime) || pi.ParameterType == Type.GetType("System.DateTime&") || pi.ParameterType.FullName.Equals("System.Data.SqlTypes.SqlDateTime&"))
            {
                sqlValueType = SqlDbType.DateTime;
            }
            else if (pi.ParameterType == Type.GetType("System.Object&"))
            {
                // Only a by-ref object maps to sql_variant; a parameter of plain type object falls
                // through to the exception.
                sqlValueType = SqlDbType.Variant;
            }
            else
            {
                // The message names the CLR type that could not be mapped, so a failed deployment
                // points at the method's signature.
                throw new InvalidOperationException(
                    string.Format("Failed to deploy stored procedure because the input parameter '{0}' cannot be converted to SqlDbType.  Please use the type defined in System.Data.SqlTypes.", pi.ParameterType.FullName));
            }
            #endregion

            // name and type
            StringBuilder parameters = new StringBuilder();
            parameters.AppendFormat("    @{0} ", pi.Name);
            // The enum names of the mapped types are valid T-SQL type names, and only Variant
            // needs its T-SQL spelling.
            parameters.Append(sqlValueType == SqlDbType.Variant ? "sql_variant" : sqlValueType.ToString());
            if (!string.IsNullOrEmpty(additionalSizeInformation))
            {
                parameters.AppendFormat(" ({0})", additionalSizeInformation);
            }
          
            // default value, if any
            string defaultValueDefinition;
            // The default is appended before OUTPUT, matching the order T-SQL expects in a
            // parameter declaration.
            if (GetDefaultValueDefinition(pi, spAttribute, sqlValueType, out defaultValueDefinition))
            {
                parameters.AppendFormat(" = {0}", defaultValueDefinition);
            }
            
            // OUT, if applicable
            if (pi.IsOut)
            {
                // ParameterInfo.IsOut is true for out parameters. A ref parameter without an [Out]
                // marking gets no OUTPUT keyword.
                parameters.Append(" OUTPUT");
            }

            return parameters.ToString();
        }

        /// <summary>
        /// Default size is MAX. A parameter named clientVersion always gets 255, whatever its
        /// attribute says. Otherwise a positive MaxSize is used, and zero or a negative value keeps
        /// MAX. For example, MaxSize 64 gives "NVarChar (64)".
        /// </summary>
        private static string GetStoredProcedureParameterTypeSize(ParameterInfo parameterInfo, StoredProcedureParameterAttribute attribute)
        {
            string size = "MAX";

			// The name match is exact and case-sensitive, so only a parameter spelled
			// clientVersion gets the fixed size.
			if (parameterInfo.Name.Equals("clientVersion"))
			{
				size = 255.ToString();
			}
			else if (attribute != null && attribute.MaxSize > 0)
            {
                // Formatted with the current culture; for a positive int this gives plain digits.
                size = attribute.MaxSize.ToString();
            }

            return size;
        }

        /// <summary>
        /// Returns whether the parameter gets a default, and the formatted text through the out
        /// argument. A parameter named clientVersion always defaults to NULL. Otherwise the
        /// attribute's HasDefaultValue and DefaultValue decide. Without either, parameters of type
        /// SqlInt16, SqlInt32, SqlInt64 or SqlDateTime still get NULL, so callers may omit them.
        /// </summary>
        private static bool GetDefaultValueDefinition(ParameterInfo parameterInfo, StoredProcedureParameterAttribute attribute, SqlDbType valueType, out string definition)
        {
            definition = string.Empty;
            
            object defaultValue = null;
            bool hasDefaultValue = false;

			// Checked before the attribute, so an attribute on clientVersion has no effect on its
			// default.
			if (parameterInfo.Name.Equals("clientVersion"))
			{
				defaultValue = null;
				hasDefaultValue = true;
			}
			else if (attribute != null)
			{
				defaultValue = attribute.DefaultValue;
				hasDefaultValue = attribute.HasDefaultValue;
			}

            // set static values for return type params
            if (!hasDefaultValue)
            {
                // The types are compared exactly, so the by-ref forms used for ref/out parameters
                // do not get this automatic NULL default.
                if (parameterInfo.ParameterType == typeof(SqlInt16) || parameterInfo.ParameterType == typeof(SqlInt32) || parameterInfo.ParameterType == typeof(SqlInt64) || parameterInfo.ParameterType == typeof(SqlDateTime))
                {
                    hasDefaultValue = true;
                    defaultValue = null;
                }
            }

            if (hasDefaultValue)
            {
				// The text is built from the SQL type chosen by the caller, not from the CLR type
				// of the value.
				definition = GetDefaultValueDefinition(valueType, defaultValue);
            }

            return hasDefaultValue;
        }
        /// <summary>
        /// Formats a default by SQL type. Null gives NULL, VarBinary is passed to
        /// SqlHelper.BytesToHexString, and NVarChar, UniqueIdentifier and DateTime are quoted using
        /// the value's ToString. Integer and bit types are written unquoted. Any other type returns
        /// an empty string.
        /// </summary>
        private static string GetDefaultValueDefinition(SqlDbType valueType, object value)
        {
            string definition = string.Empty;

            // A null value means NULL for every SQL type, so this is tested first.
            if (value == null)
            {
                definition = "NULL";
            }
			else if (valueType == SqlDbType.VarBinary)
			{
				// The cast requires the attribute's value to be a byte[]; any other value throws
				// InvalidCastException.
				definition = SqlHelper.BytesToHexString((byte[])value);
			}
            else if (valueType == SqlDbType.NVarChar
                || valueType == SqlDbType.UniqueIdentifier
                || valueType == SqlDbType.DateTime)
            {
                // for characters-like and other sensitive type, need to have '' as quote
                definition = string.Format("'{0}'", value);
            }
            // Special whole number is not quotable e.g. 123.0 will fail if having ''.
            // Also, the above data type include character data type, so we need to test some numeric data type again
            else if (valueType == SqlDbType.Bit
                || valueType == SqlDbType.TinyInt
                || valueType == SqlDbType.SmallInt
                || valueType == SqlDbType.Int
                || valueType == SqlDbType.BigInt)
            {
                // ToString gives digits for the integer types. Quoting is avoided because, as
                // noted above, some numeric forms fail when quoted.
                definition = value.ToString();
            }

            return definition;
        }

        /// <summary>
        /// Stores the service account as the database extended property
        /// Zalmevik.Database.StoredProcedures.ServiceAccount, adding it the first time and updating
        /// it afterwards. A null or empty account writes nothing, so any earlier value stays.
        /// </summary>
        private static void GenerateSetCustomExecuteAsScript(StringBuilder sql, string customExecuteAs)
        {
            if (!string.IsNullOrEmpty(customExecuteAs))
            {
                // The property name appears three times through {0}, and the account's quotes are
                // doubled. For example, a'b is stored as 'a''b'.
                string script = string.Format(
                    "IF NOT EXISTS(SELECT value FROM sys.extended_properties WHERE name = '{0}') BEGIN EXEC sp_addextendedproperty '{0}', '{1}' END ELSE EXEC sp_updateextendedproperty '{0}', '{1}'",
                    "Zalmevik.Database.StoredProcedures.ServiceAccount", customExecuteAs.Replace("'", "''"));
                sql.AppendLine(script);
                sql.AppendLine("GO");
            }
        }

        private static void GenerateSetDatabasePatchLevelScript(StringBuilder sql, int currentPatchLevel)
        {
            // Same add-or-update pattern as the service account, but the patch level is an
            // unquoted integer. For example, 3 gives sp_addextendedproperty 'DatabasePatchLevel',
            // 3.
            string script = string.Format(
                "IF NOT EXISTS(SELECT value FROM sys.extended_properties WHERE name = '{0}') BEGIN EXEC sp_addextendedproperty '{0}', {1} END ELSE EXEC sp_updateextendedproperty '{0}', {1}",
                "DatabasePatchLevel", currentPatchLevel);
            sql.AppendLine(script);
            sql.AppendLine("GO");
        }

        private static void GenerateSetDatabaseIntegrityCheckEnabledScript(StringBuilder sql, bool? integrityCheckEnabled)
        {
            // Null writes nothing, so an earlier IntegrityCheckEnabled property stays as it was.
            if (integrityCheckEnabled != null)
            {
                sql.AppendLine("DECLARE @VALUE VARCHAR(128)");
                // The bool is written as True or False, encrypted by ENCRYPTBYPASSPHRASE with the
                // database name as passphrase, and stored as a hex string without the 0x prefix
                // (style 2). Reading it back needs DECRYPTBYPASSPHRASE with the same database
                // name. The encryption is not deterministic, so each run stores a different hex
                // string.
                sql.AppendLine(string.Format("SET @VALUE = CONVERT(VARCHAR(128), ENCRYPTBYPASSPHRASE(DB_NAME(), '{0}'), 2)\n", integrityCheckEnabled.Value));
                string script = string.Format(
                    "IF NOT EXISTS(SELECT value FROM sys.extended_properties WHERE name = '{0}') BEGIN EXEC sp_addextendedproperty '{0}', @VALUE END ELSE EXEC sp_updateextendedproperty '{0}', @VALUE",
                    "IntegrityCheckEnabled");
                sql.AppendLine(script);
                sql.AppendLine("GO");
            }
        }
        public static string GenerateAuditTrailScripts(InternalDatabaseType databaseType)
        {
            var copy = databaseType == InternalDatabaseType.Management ? "Copy" : string.Empty;
            var scriptForInsert = new StringBuilder();

            // Load xml configuration
            AuditTrailEventMessage eventMessage = null;
            // The resource comes from the assembly that contains this code, not from the assembly
            // passed to the setup methods.
            var executingAssembly = Assembly.GetExecutingAssembly();
            var resourceName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", executingAssembly.GetName().Name, "AuditTrailEvents.xml");
            // If the resource is missing, GetManifestResourceStream returns null and the
            // StreamReader constructor throws ArgumentNullException.
            using (var reader = new StreamReader(executingAssembly.GetManifestResourceStream(resourceName)))
            {
                var serializer = new XmlSerializer(typeof(AuditTrailEventMessage));
                // XmlSerializer maps the XML onto AuditTrailEventMessage; malformed XML throws
                // InvalidOperationException.
                eventMessage = (AuditTrailEventMessage)serializer.Deserialize(reader);
            }

            if (eventMessage != null)
            {
                // 1. Clean up old event group data
                scriptForInsert.AppendLine(string.Format("DELETE FROM [dbo].[BaseAuditEventGroup{0}];", copy));

                // The variables are declared once and reused for every product, category and
                // event. This works only because the whole text runs in one batch.
                scriptForInsert.AppendLine("DECLARE @CDATOOL_PRODUCT_ID smallint;");
                scriptForInsert.AppendLine("DECLARE @CDATOOL_CATEGORY_ID smallint;");
                scriptForInsert.AppendLine("DECLARE @CDATOOL_EVENT_ID int;");

                // 2. Generate insert script for each product
                foreach (var product in eventMessage.Products)
                {
                    // Group IDs are looked up per product, so the same ID in two products can
                    // carry different descriptions.
                    var AuditEventGroupDict = new Dictionary<int, AuditEventGroup>();

                    // 2.0 Process AuditEventGroup for future use
                    if (product.AuditEventGroups != null)
                    {
                        foreach (var auditEventGroup in product.AuditEventGroups)
                        {
                            // If two groups share an ID, the later one wins.
                            AuditEventGroupDict[auditEventGroup.ID] = auditEventGroup;
                        }
                    }

                    // 2.1 Insert product
                    scriptForInsert.AppendLine(String.Format("UPDATE [dbo].[AuditTrailProduct{0}] SET [Vendor] = '{1}', [version] = '{2}' WHERE [Name] = '{3}';", copy, product.Vendor, product.Version, product.Name));
                    scriptForInsert.AppendLine(String.Format("IF @@ROWCOUNT = 0 INSERT INTO [dbo].[AuditTrailProduct{0}] VALUES ('{1}', '{2}', '{3}');", copy, product.Name, product.Vendor, product.Version));
                    // Reads the product's ID whether it was updated or just inserted, so the
                    // categories below attach to it.
                    scriptForInsert.AppendLine(String.Format("SELECT @CDATOOL_PRODUCT_ID = [ProductId] FROM [dbo].[AuditTrailProduct{0}] WHERE [Name] = '{1}';", copy, product.Name));

                    // 2.2 Insert category for each product
                    foreach (var category in product.Categories)
                    {
                        // A category is identified by product and CategoryID. The name is the only
                        // value updated.
                        scriptForInsert.AppendLine(String.Format("UPDATE [dbo].[AuditTrailCategory{0}] SET [Category] = '{1}' WHERE [ProductId] = @CDATOOL_PRODUCT_ID AND [CategoryID] = {2};", copy, category.Name, category.CategoryID));
                        scriptForInsert.AppendLine(String.Format("IF @@ROWCOUNT = 0 INSERT INTO [dbo].[AuditTrailCategory{0}] VALUES (@CDATOOL_PRODUCT_ID, {1}, '{2}');", copy, category.CategoryID, category.Name));
                        // The category's UniqueId becomes the parent ID for the events below.
                        scriptForInsert.AppendLine(String.Format("SELECT @CDATOOL_CATEGORY_ID = [UniqueId] FROM [dbo].[AuditTrailCategory{0}] WHERE [ProductId] = @CDATOOL_PRODUCT_ID AND [CategoryId] = {1};", copy, category.CategoryID));

                        // 2.3 Insert eventid for each category in one product
                        foreach (var eventId in category.EventIDs)
                        {
                            // Null arrays are replaced by empty ones, so ParameterCount becomes 0
                            // and the loops below run zero times.
                            if (eventId.Parameters == null)
                            {
                                eventId.Parameters = new Parameter[0];
                            }
                            if (eventId.Formats == null)
                            {
                                eventId.Formats = new Format[0];
                            }
                            // ParameterCount stored for the event is simply the number of
                            // parameters listed in the XML.
                            var parametercount = eventId.Parameters.Length;

                            // Handle category-event's info
                            scriptForInsert.AppendLine(String.Format("UPDATE [dbo].[BaseAuditTrailEvent{0}] SET [Level] = {1}, [ParameterCount] = {2}, [EventName] = '{3}', [Result] = {5}, [Type] = {6}, [HasRole] = {7} WHERE [CategoryId] = @CDATOOL_CATEGORY_ID AND [EventID] = {4};", copy, eventId.Level, parametercount, eventId.EventName, eventId.Id, string.Equals(eventId.Result, "Success", StringComparison.OrdinalIgnoreCase) ? "0" : "1", string.Equals(eventId.AuditType, "Windows", StringComparison.OrdinalIgnoreCase) ? "0" : "1", eventId.HasRole ? 1 : 0));
                            scriptForInsert.AppendLine(String.Format("IF @@ROWCOUNT = 0 INSERT INTO [dbo].[BaseAuditTrailEvent{0}] VALUES (@CDATOOL_CATEGORY_ID, {1}, {2}, {3}, '{4}', {5}, {6}, {7});", copy, eventId.Id, eventId.Level, parametercount, eventId.EventName, string.Equals(eventId.Result, "Success", StringComparison.OrdinalIgnoreCase) ? "0" : "1", string.Equals(eventId.AuditType, "Windows", StringComparison.OrdinalIgnoreCase) ? "0" : "1", eventId.HasRole ? 1 : 0));
                            // The event's Id links the parameters and format strings below to this
                            // event.
                            scriptForInsert.AppendLine(String.Format("SELECT @CDATOOL_EVENT_ID = [Id] FROM [dbo].[BaseAuditTrailEvent{0}] WHERE [CategoryId] = @CDATOOL_CATEGORY_ID AND [EventID] = {1} ;", copy, eventId.Id));

                            // Handle AuditParemeter
                            foreach (var parameter in eventId.Parameters)
                            {
                                // A null description is stored as an empty string, and quotes in
                                // it are doubled so they survive the '...' literal.
                                var parameterdescription = (parameter.Description != null ? parameter.Description.Replace("'", "''") : string.Empty);
                                scriptForInsert.AppendLine(String.Format("UPDATE [dbo].[AuditParameter{0}] SET [ParameterType] = {1}, [Description] = '{2}', [Name] = '{3}' WHERE [AuditEventID] = @CDATOOL_EVENT_ID AND [Parameter] = {4};", copy, parameter.Type, parameterdescription, parameter.Name, parameter.Id));
                                scriptForInsert.AppendLine(String.Format("IF @@ROWCOUNT = 0 INSERT INTO [dbo].[AuditParameter{0}] VALUES (@CDATOOL_EVENT_ID, {1}, {2}, '{3}', '{4}');", copy, parameter.Id, parameter.Type, parameterdescription, parameter.Name));
                            }

                            // Handle AuditFormat
                            foreach (var format in eventId.Formats)
                            {
                                var message = (format.Message != null ? format.Message.Replace("'", "''") : string.Empty);
                                var description = (format.Description != null ? format.Description.Replace("'", "''") : string.Empty);
                                // Format strings are identified by event and locale, so each
                                // locale in the XML gives its own row.
                                scriptForInsert.AppendLine(String.Format("UPDATE [dbo].[AuditEventStrings{0}] SET [FormatString] = '{1}', [ShortDescription] = '{2}' WHERE [Id] = @CDATOOL_EVENT_ID AND [LocaleID] = {3};", copy, message, description, format.Locale));
                                scriptForInsert.AppendLine(String.Format("IF @@ROWCOUNT = 0  INSERT INTO [dbo].[AuditEventStrings{0}] VALUES (@CDATOOL_EVENT_ID, {1}, '{2}', '{3}');", copy, format.Locale, message, description));
                            }

                            // EventGroups
                            if (eventId.EventGroups != null)
                            {
                                foreach (var eventGroup in eventId.EventGroups)
                                {
                                    AuditEventGroup auditEventGroup = null;
                                    // An unknown group ID leaves auditEventGroup null, which gives
                                    // an empty description, so no row is inserted.
                                    AuditEventGroupDict.TryGetValue(eventGroup.ID, out auditEventGroup);

                                    // If no description, then do not insert it.
                                    var EventGroupDescription = ((auditEventGroup != null && auditEventGroup.Description != null) ? auditEventGroup.Description.Replace("'", "''") : string.Empty);
                                    // Groups without a description are left out of the event group
                                    // table.
                                    if (!string.IsNullOrEmpty(EventGroupDescription))
                                    {
                                        // One row per event and group, holding the category name,
                                        // event ID, locale and visibility, plus the same success
                                        // and audit-type flags as the event rows.
                                        scriptForInsert.AppendLine(string.Format("INSERT INTO [dbo].[BaseAuditEventGroup{0}] ([EventGroup], [EventGroupDescription], [Category], [EventID], [Level], [HasRole], [LocaleID], [Visible], [AuditEventType]) VALUES ('{1}', '{2}', '{3}', {4}, {5}, {6}, {7}, {8}, {9});", copy, auditEventGroup.Name, EventGroupDescription, category.Name, eventId.Id, string.Equals(eventId.Result, "Success", StringComparison.OrdinalIgnoreCase) ? "0" : "1", eventId.HasRole ? "1" : "0", auditEventGroup.LocaleID, eventGroup.Visible ? "1" : "0", (string.Equals(eventId.AuditType, "Windows", StringComparison.OrdinalIgnoreCase) ? "0" : "1")));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The text is returned rather than appended, so the callers decide where it goes; both
            // place it after the tables exist.
            return scriptForInsert.ToString();
        }
        #endregion
    }
}
