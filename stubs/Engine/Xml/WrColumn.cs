// Stand-in for the reporting engine's SQL layer, as this library calls it: the DbType of a .NET type (XML schema types use it).
using System;
using System.Collections.Generic;
using System.Data;

namespace net.obteren.utils.ado
{
    public partial class WrColumn
    {
        private static readonly Dictionary<Type, DbType> dbTypes = new Dictionary<Type, DbType>
        {
            { typeof(string), DbType.String }, { typeof(char), DbType.StringFixedLength }, { typeof(bool), DbType.Boolean },
            { typeof(byte), DbType.Byte }, { typeof(sbyte), DbType.SByte }, { typeof(short), DbType.Int16 }, { typeof(ushort), DbType.UInt16 },
            { typeof(int), DbType.Int32 }, { typeof(uint), DbType.UInt32 }, { typeof(long), DbType.Int64 }, { typeof(ulong), DbType.UInt64 },
            { typeof(float), DbType.Single }, { typeof(double), DbType.Double }, { typeof(decimal), DbType.Decimal },
            { typeof(DateTime), DbType.DateTime }, { typeof(DateTimeOffset), DbType.DateTimeOffset }, { typeof(TimeSpan), DbType.Time },
            { typeof(Guid), DbType.Guid }, { typeof(byte[]), DbType.Binary }, { typeof(Uri), DbType.String },
        };

        /// <summary>The DbType of values of the .NET type; DbType.Object when none fits.</summary>
        public static DbType SystemTypeToDbType(Type type)
        {
            if (type == null)
                return DbType.Object;
            type = Nullable.GetUnderlyingType(type) ?? type;
            return dbTypes.TryGetValue(type, out DbType ret) ? ret : DbType.Object;
        }
    }
}
