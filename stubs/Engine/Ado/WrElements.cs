// Stand-in for the reporting engine's SQL layer, as this library calls it: the elements of a database's catalogue.
using System.Data;

namespace net.obteren.utils.ado
{
    /// <summary>Anything named in a database: table, view, column, stored procedure.</summary>
    public abstract partial class WrDbElement
    {
        protected WrDbElement(string schema, string name, string description)
        {
            Schema = schema;
            Name = name;
            Description = description ?? "";
        }

        public string Schema { get; }

        public string Name { get; }

        public string Description { get; }

        /// <summary>schema.name, or the name alone when there is no schema.</summary>
        public virtual string FullName => string.IsNullOrEmpty(Schema) ? Name : Schema + "." + Name;

        public override string ToString() => FullName;
    }

    /// <summary>A table or a view.</summary>
    public abstract partial class WrBaseTable : WrDbElement
    {
        protected WrBaseTable(string schema, string name, string description, bool isSystem, WrColumn[] columns) : base(schema, name, description)
        {
            IsSystem = isSystem;
            Columns = columns;
        }

        public bool IsSystem { get; }

        public WrColumn[] Columns { get; set; }
    }

    public partial class WrTable : WrBaseTable
    {
        public WrTable(string schema, string name, string description, bool isSystem, WrColumn[] columns)
            : base(schema, name, description, isSystem, columns) { }
    }

    public partial class WrView : WrBaseTable
    {
        public WrView(string schema, string name, string description, bool isSystem, WrColumn[] columns)
            : base(schema, name, description, isSystem, columns) { }
    }

    /// <summary>A column of a table or view.</summary>
    public partial class WrColumn : WrDbElement
    {
        public WrColumn(string name, string description, DbType dbType) : base(null, name, description)
        {
            DbType = dbType;
        }

        public DbType DbType { get; }

        /// <summary>The column this one refers to by foreign key, as [schema.]table.column; null if none.</summary>
        public string PrimaryKey { get; set; }

        public bool IsDateType => DbType == DbType.Date || DbType == DbType.DateTime || DbType == DbType.DateTime2 || DbType == DbType.DateTimeOffset || DbType == DbType.Time;

        public bool IsCurrencyType => DbType == DbType.Currency;

        public bool IsNumericType
        {
            get
            {
                switch (DbType)
                {
                    case DbType.Byte: case DbType.SByte: case DbType.Int16: case DbType.Int32: case DbType.Int64:
                    case DbType.UInt16: case DbType.UInt32: case DbType.UInt64: case DbType.Single: case DbType.Double:
                    case DbType.Decimal: case DbType.VarNumeric:
                        return true;
                }
                return false;
            }
        }

        public bool IsStringType => DbType == DbType.String || DbType == DbType.StringFixedLength || DbType == DbType.AnsiString || DbType == DbType.AnsiStringFixedLength || DbType == DbType.Xml || DbType == DbType.Guid;

        public bool IsObjectType => DbType == DbType.Object;

        public bool IsBinaryType => DbType == DbType.Binary;

        public bool IsBooleanType => DbType == DbType.Boolean;
    }

    /// <summary>A stored procedure with its parameters.</summary>
    public partial class WrStoredProcedure : WrDbElement
    {
        public WrStoredProcedure(string schema, string name, string description, bool isSystem, WrProcParam[] parameters) : base(schema, name, description)
        {
            IsSystem = isSystem;
            Parameters = parameters ?? new WrProcParam[0];
        }

        public WrStoredProcedure(string schema, string name, string description, DbType returnType, bool isSystem, WrProcParam[] parameters)
            : this(schema, name, description, isSystem, parameters)
        {
            HasReturnValue = true;
            ReturnType = returnType;
        }

        public bool IsSystem { get; }

        public WrProcParam[] Parameters { get; }

        public bool HasReturnValue { get; }

        public DbType ReturnType { get; }
    }

    /// <summary>A parameter of a stored procedure.</summary>
    public partial class WrProcParam
    {
        public WrProcParam(string name, DbType dbType, int dataLength, bool hasDefault, ParameterDirection direction)
        {
            Name = name;
            DbType = dbType;
            DataLength = dataLength;
            HasDefault = hasDefault;
            Direction = direction;
        }

        public string Name { get; }

        public DbType DbType { get; }

        public int DataLength { get; }

        public bool HasDefault { get; }

        public ParameterDirection Direction { get; }
    }

    /// <summary>How a select passes a stored procedure's output and return parameters.</summary>
    public static partial class SqlBuilder
    {
        [System.Flags]
        public enum PARAM_HANDLING { NONE = 0, ADD_OUT = 1, ADD_RETURN = 2 }
    }
}
