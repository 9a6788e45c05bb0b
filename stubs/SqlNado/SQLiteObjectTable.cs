// Stands in for the SqlNado package (not served here): object tables (a type's properties as the
// columns of a table), their builder, the column and index attributes, tables and statements.
using System.Globalization;
using System.Reflection;
using System.Text;

namespace SqlNado
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SQLiteColumnAttribute : Attribute
    {
        public string Name { get; set; }
        public string DataType { get; set; }
        public int SortOrder { get; set; } = -1;
        public bool Ignore { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsNullable { get; set; } = true;
        public bool AutoIncrements { get; set; }
        /// <summary>The indices the column is part of.</summary>
        public IList<SQLiteIndexAttribute> Indices { get; } = new List<SQLiteIndexAttribute>();
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class SQLiteIndexAttribute : Attribute
    {
        public SQLiteIndexAttribute(string name) => Name = name ?? throw new ArgumentNullException(nameof(name));
        public string Name { get; }
        public bool IsUnique { get; set; }
    }

    public static class SQLiteStatement
    {
        /// <summary>A name quoted as an SQL identifier: a"b gives "a""b".</summary>
        public static string EscapeName(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Numbers the anonymous "?" parameters (?1, ?2...), which Microsoft.Data.Sqlite can't bind
        /// by position; literals, quoted names and comments are left as they are.
        /// </summary>
        internal static string NumberParameters(string sql)
        {
            var sb = new StringBuilder(sql.Length + 8);
            var n = 0;
            for (var i = 0; i < sql.Length; i++)
            {
                var c = sql[i];
                var end = c switch { '\'' => "'", '"' => "\"", '`' => "`", '[' => "]", _ => null };
                if (end == null && c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                    end = "\n";
                else if (end == null && c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                    end = "*/";
                if (end != null)
                {
                    var close = sql.IndexOf(end, i + 1, StringComparison.Ordinal);
                    close = close < 0 ? sql.Length : close + end.Length;
                    sb.Append(sql, i, close - i);
                    i = close - 1;
                    continue;
                }
                sb.Append(c);
                if (c == '?' && (i + 1 >= sql.Length || !char.IsDigit(sql[i + 1])))
                    sb.Append((++n).ToString(CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }
    }

    public class SQLiteTable
    {
        public SQLiteTable(SQLiteDatabase database, string name)
        {
            Database = database ?? throw new ArgumentNullException(nameof(database));
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public SQLiteDatabase Database { get; }
        public string Name { get; }

        public void Delete(bool throwOnError = true) => Database.DeleteTable(Name, throwOnError);

        public override string ToString() => Name;
    }

    /// <summary>Builds the object table of a type from its public read/write properties.</summary>
    public class SQLiteObjectTableBuilder
    {
        public SQLiteObjectTableBuilder(SQLiteDatabase database, Type type, SQLiteBuildTableOptions options = null)
        {
            Database = database ?? throw new ArgumentNullException(nameof(database));
            Type = type ?? throw new ArgumentNullException(nameof(type));
            Options = options;
        }

        public SQLiteDatabase Database { get; }
        public Type Type { get; }
        public SQLiteBuildTableOptions Options { get; }

        public virtual SQLiteObjectTable Build()
        {
            var table = CreateObjectTable(Type.Name);
            var columns = new List<(int Order, int Index, SQLiteObjectColumn Column)>();
            foreach (var property in Type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0 || property.GetMethod?.IsPublic != true || property.SetMethod?.IsPublic != true)
                    continue;

                var attribute = AddAnnotationAttributes(property, property.GetCustomAttribute<SQLiteColumnAttribute>());
                if (attribute != null && attribute.Ignore)
                    continue;

                columns.Add((attribute?.SortOrder ?? -1, columns.Count, new SQLiteObjectColumn(property, attribute)));
            }
            // Columns with a sort order come first, in that order; the rest keep declaration order.
            foreach (var column in columns.OrderBy(c => c.Order < 0 ? int.MaxValue : c.Order).ThenBy(c => c.Index))
                table.Columns.Add(column.Column);
            return table;
        }

        protected virtual SQLiteColumnAttribute AddAnnotationAttributes(PropertyInfo property, SQLiteColumnAttribute attribute) => attribute;
        protected virtual SQLiteColumnAttribute CreateColumnAttribute() => new SQLiteColumnAttribute();
        protected virtual SQLiteObjectTable CreateObjectTable(string name) => new SQLiteObjectTable(Database, name);
    }

    internal class SQLiteObjectColumn
    {
        public SQLiteObjectColumn(PropertyInfo property, SQLiteColumnAttribute attribute)
        {
            Property = property ?? throw new ArgumentNullException(nameof(property));
            attribute ??= new SQLiteColumnAttribute();
            Name = string.IsNullOrWhiteSpace(attribute.Name) ? property.Name : attribute.Name;
            DataType = string.IsNullOrWhiteSpace(attribute.DataType) ? GetDataType(property.PropertyType) : attribute.DataType;
            IsPrimaryKey = attribute.IsPrimaryKey;
            IsNullable = attribute.IsNullable;
            AutoIncrements = attribute.AutoIncrements;
            Indices = attribute.Indices.ToArray();
        }

        public PropertyInfo Property { get; }
        public string Name { get; }
        public string DataType { get; }
        public bool IsPrimaryKey { get; }
        public bool IsNullable { get; }
        public bool AutoIncrements { get; }
        public IReadOnlyList<SQLiteIndexAttribute> Indices { get; }

        public string EscapedName => SQLiteStatement.EscapeName(Name);

        private static string GetDataType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum || type == typeof(bool) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort) ||
                type == typeof(int) || type == typeof(uint) || type == typeof(long) || type == typeof(ulong))
                return "INTEGER";
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
                return "REAL";
            if (type == typeof(byte[]))
                return "BLOB";
            return "TEXT";
        }

        public override string ToString() => Name;
    }

    /// <summary>A table whose rows are the objects of one type.</summary>
    public class SQLiteObjectTable
    {
        public SQLiteObjectTable(SQLiteDatabase database, string name)
        {
            Database = database ?? throw new ArgumentNullException(nameof(database));
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public SQLiteDatabase Database { get; }
        public string Name { get; }
        internal IList<SQLiteObjectColumn> Columns { get; } = new List<SQLiteObjectColumn>();

        private string EscapedName => SQLiteStatement.EscapeName(Name);
        private IEnumerable<SQLiteObjectColumn> PrimaryKey => Columns.Where(c => c.IsPrimaryKey);

        internal void SynchronizeSchema()
        {
            var existing = Database.LoadObjects("SELECT name FROM pragma_table_info(?)", Name).Select(o => (string)o[0]).ToHashSet(StringComparer.OrdinalIgnoreCase);
            if (existing.Count == 0)
            {
                var keys = PrimaryKey.ToArray();
                var single = keys.Length == 1 && keys[0].AutoIncrements;
                var defs = Columns.Select(c => c.EscapedName + " " + c.DataType + (single && c.IsPrimaryKey ? " PRIMARY KEY AUTOINCREMENT" : null) + (c.IsNullable ? null : " NOT NULL")).ToList();
                if (keys.Length > 0 && !single)
                    defs.Add("PRIMARY KEY (" + string.Join(", ", keys.Select(c => c.EscapedName)) + ")");
                Database.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + EscapedName + " (" + string.Join(", ", defs) + ")");
                return;
            }
            foreach (var column in Columns.Where(c => !existing.Contains(c.Name)))
                Database.ExecuteNonQuery("ALTER TABLE " + EscapedName + " ADD COLUMN " + column.EscapedName + " " + column.DataType);
        }

        internal void SynchronizeIndices()
        {
            foreach (var index in Columns.SelectMany(c => c.Indices).Distinct())
            {
                var columns = Columns.Where(c => c.Indices.Contains(index)).Select(c => c.EscapedName);
                Database.ExecuteNonQuery("CREATE " + (index.IsUnique ? "UNIQUE " : null) + "INDEX IF NOT EXISTS " + SQLiteStatement.EscapeName(index.Name) +
                    " ON " + EscapedName + " (" + string.Join(", ", columns) + ")");
            }
        }

        /// <summary>
        /// Inserts the object, or updates the row of the same primary key. An auto-incremented key
        /// left at 0 gets the value the database gives it.
        /// </summary>
        public virtual bool Save(object obj, SQLiteSaveOptions options)
        {
            if (obj == null)
                return false;

            var generated = PrimaryKey.FirstOrDefault(c => c.AutoIncrements && Convert.ToInt64(c.Property.GetValue(obj), CultureInfo.InvariantCulture) == 0);
            var columns = Columns.Where(c => c != generated).ToArray();
            var sql = "INSERT INTO " + EscapedName + " (" + string.Join(", ", columns.Select(c => c.EscapedName)) + ") VALUES (" + string.Join(", ", columns.Select(c => "?")) + ")";
            var keys = PrimaryKey.ToArray();
            if (generated == null && keys.Length > 0)
            {
                var others = columns.Where(c => !c.IsPrimaryKey).ToArray();
                sql += " ON CONFLICT (" + string.Join(", ", keys.Select(c => c.EscapedName)) + ") DO " +
                    (others.Length == 0 ? "NOTHING" : "UPDATE SET " + string.Join(", ", others.Select(c => c.EscapedName + "=excluded." + c.EscapedName)));
            }

            lock (Database._lock)
            {
                Database.ExecuteNonQuery(sql, columns.Select(c => c.Property.GetValue(obj)).ToArray());
                if (generated != null)
                    generated.Property.SetValue(obj, FromDbValue(Database.ExecuteScalar("SELECT last_insert_rowid()"), generated.Property.PropertyType));
            }
            return true;
        }

        internal bool Delete(object obj)
        {
            var keys = PrimaryKey.ToArray();
            if (obj == null || keys.Length == 0)
                return false;

            return Database.ExecuteNonQuery("DELETE FROM " + EscapedName + " WHERE " + string.Join(" AND ", keys.Select(c => c.EscapedName + "=?")),
                keys.Select(c => c.Property.GetValue(obj)).ToArray()) > 0;
        }

        /// <summary>A new object of the type with the row's values on the mapped properties.</summary>
        internal object Load(Type type, IReadOnlyDictionary<string, object> row)
        {
            var obj = Activator.CreateInstance(type);
            foreach (var column in Columns)
            {
                if (row.TryGetValue(column.Name, out var value))
                    column.Property.SetValue(obj, FromDbValue(value, column.Property.PropertyType));
            }
            return obj;
        }

        /// <summary>How a value is stored: enums and booleans as integers, guids and dates as text.</summary>
        internal static object ToDbValue(object value) => value switch
        {
            null => DBNull.Value,
            Enum e => Convert.ToInt64(e, CultureInfo.InvariantCulture),
            bool b => b ? 1L : 0L,
            Guid g => g.ToString("D"),
            DateTime d => d.ToString("O", CultureInfo.InvariantCulture),
            DateTimeOffset d => d.ToString("O", CultureInfo.InvariantCulture),
            _ => value,
        };

        /// <summary>A stored value back as the given type.</summary>
        internal static object FromDbValue(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value))
                return value;
            if (target.IsEnum)
                return value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (target == typeof(bool))
                return value is string t ? bool.Parse(t) : Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            if (target == typeof(Guid))
                return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
            if (target == typeof(DateTime))
                return value is string u ? DateTime.Parse(u, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : new DateTime(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (target == typeof(DateTimeOffset))
                return value is string v ? DateTimeOffset.Parse(v, CultureInfo.InvariantCulture) : new DateTimeOffset(new DateTime(Convert.ToInt64(value, CultureInfo.InvariantCulture), DateTimeKind.Utc));
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        public override string ToString() => Name;
    }
}
