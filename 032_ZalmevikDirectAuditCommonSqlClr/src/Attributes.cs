using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.Common.SqlClr
{
    /// <summary>
    /// Marks a member of a procedure's Variables enum as an input or an output parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class VariableAttribute : Attribute
    {
        public VariableAttribute()
            : this(Direction.Input)
        {
        }

        public VariableAttribute(Direction direction)
        {
            Direction = direction;
        }

        public Direction Direction { get; set; }
    }

    /// <summary>
    /// Maps a field of a procedure's Input struct to the variable (parameter) with the given id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class InputMappingAttribute : Attribute
    {
        public InputMappingAttribute()
        {
        }

        public InputMappingAttribute(int index)
        {
            Variable = index;
        }

        public InputMappingAttribute(object variable)
            : this(System.Convert.ToInt32(variable))
        {
        }

        public int Variable { get; set; }

        public int Index
        {
            get { return Variable; }
            set { Variable = value; }
        }

        public int Ordinal
        {
            get { return Variable; }
            set { Variable = value; }
        }
    }

    /// <summary>
    /// Maps a field of a procedure's Output struct to the OUTPUT parameter with the given id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class OutputMappingAttribute : Attribute
    {
        public OutputMappingAttribute()
        {
        }

        public OutputMappingAttribute(int index)
        {
            Variable = index;
        }

        public OutputMappingAttribute(int index, SqlDbType dataType)
            : this(index, dataType, 0)
        {
        }

        public OutputMappingAttribute(int index, SqlDbType dataType, int size)
        {
            Variable = index;
            DbType = dataType;
            Size = size;
        }

        public OutputMappingAttribute(object variable, SqlDbType dataType)
            : this(System.Convert.ToInt32(variable), dataType, 0)
        {
        }

        public OutputMappingAttribute(object variable, SqlDbType dataType, int size)
            : this(System.Convert.ToInt32(variable), dataType, size)
        {
        }

        public int Variable { get; set; }

        public SqlDbType DbType { get; set; }

        public int Size { get; set; }

        public int Index
        {
            get { return Variable; }
            set { Variable = value; }
        }

        public int Ordinal
        {
            get { return Variable; }
            set { Variable = value; }
        }

        public SqlDbType Type
        {
            get { return DbType; }
            set { DbType = value; }
        }
    }

    /// <summary>
    /// Maps a field of a procedure's Output struct to a result set column. The column is named
    /// after the table column with the given id: [table].[column]. Without arguments the field is
    /// read by position only and has no name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ColumnMappingAttribute : Attribute
    {
        public ColumnMappingAttribute()
        {
        }

        public ColumnMappingAttribute(Type table, int column)
        {
            string tableName = null;
            TableAttribute tableAttribute = Attribute.GetCustomAttribute(table, typeof(TableAttribute)) as TableAttribute;
            if (tableAttribute != null)
            {
                tableName = tableAttribute.Name;
            }

            ViewAttribute viewAttribute = Attribute.GetCustomAttribute(table, typeof(ViewAttribute)) as ViewAttribute;
            if (viewAttribute != null)
            {
                tableName = viewAttribute.Name;
            }

            string columnName = null;
            foreach (FieldInfo field in table.GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                if (field.IsLiteral && System.Convert.ToInt32(field.GetRawConstantValue()) == column)
                {
                    columnName = field.Name;
                }
            }

            if (columnName == null)
            {
                throw new ArgumentException(string.Format("Column '{0}' is not defined in '{1}'", column, table.Name));
            }

            Name = tableName == null ? "[" + columnName + "]" : "[" + tableName + "].[" + columnName + "]";
        }

        public ColumnMappingAttribute(Type table, object column)
            : this(table, System.Convert.ToInt32(column))
        {
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Marks the static method that SQL Server runs as a CLR stored procedure (or function).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class StoredProcedureAttribute : Attribute
    {
        public StoredProcedureAttribute()
        {
            ExecuteAs = ExecuteAsType.Default;
        }

        /// <summary>Account the procedure runs as (EXECUTE AS); ExecuteAsType.Default for none.</summary>
        public WellKnownSidType ExecuteAs { get; set; }

        /// <summary>Comma-separated roles or users granted EXECUTE.</summary>
        public string ExecuteBy { get; set; }

        public bool NoExecuteAsOnRds { get; set; }

        public bool DoNotRegister { get; set; }

        public bool AsFunction { get; set; }

        public string ReturnType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class StoredProcedureParameterAttribute : Attribute
    {
        public bool HasDefaultValue { get; set; }

        public object DefaultValue { get; set; }

        public int MaxSize { get; set; }
    }

    /// <summary>
    /// Marks a type whose public static fields (constants) are the columns of a table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Struct)]
    public sealed class TableAttribute : Attribute
    {
        public TableAttribute(string name)
            : this(name, false)
        {
        }

        public TableAttribute(string name, bool suppressCreation)
        {
            Name = name;
            SuppressCreation = suppressCreation;
        }

        public string Name { get; private set; }

        public bool SuppressCreation { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Struct)]
    public sealed class ViewAttribute : Attribute
    {
        public ViewAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Column definition of a table member. MaxLength -1 stands for MAX.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ColumnAttribute : Attribute
    {
        public ColumnAttribute(SqlDbType type, bool allowNull = false, bool isIdentity = false, Type references = null, int foreignKey = 0)
        {
            Type = type;
            IsNullable = allowNull;
            IsIdentity = isIdentity;
            ForeignTable = references;
            ForeignKey = foreignKey;
        }

        public ColumnAttribute(SqlDbType type, int size, bool allowNull = false, bool isIdentity = false, Type references = null, int foreignKey = 0)
            : this(type, allowNull, isIdentity, references, foreignKey)
        {
            MaxLength = size;
        }

        public ColumnAttribute(SqlDbType type, Type references)
            : this(type, false, false, references, 0)
        {
        }

        public ColumnAttribute(SqlDbType type, Type references, int referencedColumn)
            : this(type, false, false, references, referencedColumn)
        {
        }

        public ColumnAttribute(SqlDbType type, bool allowNull, string defaultValue, bool isDefaultQuoted)
            : this(type, allowNull)
        {
            DefaultValue = defaultValue;
            IsDefaultQuoted = isDefaultQuoted;
        }

        public SqlDbType Type { get; private set; }

        public int? MaxLength { get; private set; }

        public bool IsNullable { get; set; }

        public bool IsIdentity { get; private set; }

        public Type ForeignTable { get; private set; }

        public int ForeignKey { get; private set; }

        /// <summary>Adds ON DELETE CASCADE to the foreign key.</summary>
        public bool FkDeleteAction { get; set; }

        public string DefaultValue { get; private set; }

        public bool IsDefaultQuoted { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Struct)]
    public sealed class PrimaryConstraintAttribute : Attribute
    {
        public PrimaryConstraintAttribute(params int[] columns)
        {
            Columns = new List<int>(columns);
        }

        public IList<int> Columns { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Struct)]
    public sealed class UniqueConstraintAttribute : Attribute
    {
        public UniqueConstraintAttribute(params int[] columns)
        {
            Columns = new List<int>(columns);
        }

        public IList<int> Columns { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class IndexAttribute : Attribute
    {
        public IndexAttribute(params int[] columns)
            : this(columns, new int[0])
        {
        }

        public IndexAttribute(int[] columns, int[] includedColumns)
        {
            Columns = new List<int>(columns);
            IncludedColumns = new List<int>(includedColumns);
        }

        public IList<int> Columns { get; private set; }

        public IList<int> IncludedColumns { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UniqueIndexAttribute : Attribute
    {
        public enum SortOrder
        {
            Ascending,
            Descending
        }

        public UniqueIndexAttribute(int[] columns, int[] includedColumns, bool ignoreDuplicateKey)
        {
            Columns = new List<int>(columns);
            SortOrders = new List<SortOrder>();
            IncludedColumns = new List<int>(includedColumns);
            IgnoreDuplicateKey = ignoreDuplicateKey;
        }

        public UniqueIndexAttribute(int[] columns, SortOrder[] sortOrders, bool ignoreDuplicateKey)
        {
            Columns = new List<int>(columns);
            SortOrders = new List<SortOrder>(sortOrders);
            IncludedColumns = new List<int>();
            IgnoreDuplicateKey = ignoreDuplicateKey;
        }

        public IList<int> Columns { get; private set; }

        public IList<SortOrder> SortOrders { get; private set; }

        public IList<int> IncludedColumns { get; private set; }

        public bool IgnoreDuplicateKey { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Struct)]
    public sealed class FullTextColumnAttribute : Attribute
    {
        public FullTextColumnAttribute(params int[] columns)
        {
            Columns = new List<int>(columns);
        }

        public IList<int> Columns { get; private set; }
    }

    /// <summary>
    /// Marks a class that holds stored procedures without deriving from StoredProcedure.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContainsStoredProcedureAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks an Input field whose value must not be written to the trace.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MaskTraceValueAttribute : Attribute
    {
    }

    /// <summary>
    /// Display text of an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAttribute : Attribute
    {
    }

    /// <summary>
    /// Type of a system property, a member of a property enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PropertyAttribute : Attribute
    {
        public PropertyAttribute(SqlDbType type)
        {
            Type = type;
        }

        public PropertyAttribute(SqlDbType type, int maxLength)
            : this(type)
        {
            MaxLength = maxLength;
        }

        public SqlDbType Type { get; private set; }

        public int? MaxLength { get; private set; }
    }
}
