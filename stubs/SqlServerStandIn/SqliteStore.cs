// Stand-in for Microsoft SQL Server: the storage behind the TDS server. One in-memory SQLite database, each SQL
// Server schema an attached database of that name, the T-SQL that the back end sends rewritten where SQLite differs,
// and the catalog (INFORMATION_SCHEMA, sys.objects, schema_id, object_id, columnproperty) kept current.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

/// <summary>
/// Only the IsIdentity property is answered in this stub; any other property name gives NULL,
/// unlike SQL Server, whose COLUMNPROPERTY also answers properties such as AllowsNull and
/// Precision.
/// </summary>
public enum ColumnType { TinyInt, SmallInt, Int, BigInt, Bit, Float, DateTime, NVarChar, VarBinary }

/// <summary>A result column: its SQL Server type, its size (characters, -1 for max) and whether it takes NULL.</summary>
public sealed record ResultColumn(string Name, ColumnType Type, int Size, bool Nullable);

/// <summary>What one statement gave: its columns and rows (none for a statement without a result set), the rows
/// it read or wrote, and the TDS command code of the statement.</summary>
public sealed record StatementResult(List<ResultColumn>? Columns, List<object?[]> Rows, long Count, ushort Command);

public sealed class SqliteStore : IDisposable
{
    private static readonly string[] CatalogSchemas = ["main", "temp", "INFORMATION_SCHEMA", "sys"];
    private readonly SqliteConnection _connection = new("Data Source=:memory:");
    private readonly Dictionary<string, int> _schemaIds = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, int> _objectIds = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, bool> _columnNotNull = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _identityColumns = new(StringComparer.OrdinalIgnoreCase);

    public SqliteStore()
    {
        _connection.Open();
        _connection.CreateFunction("schema_id", (string? name) => name != null && _schemaIds.TryGetValue(Unquote(name), out var id) ? id : (int?)null);
        _connection.CreateFunction("object_id", (string? name) => name != null && _objectIds.TryGetValue(QualifiedName(name), out var id) ? id : (int?)null);
        _connection.CreateFunction("columnproperty", (long? id, string? column, string? property) =>
            id == null || !_objectIds.ContainsValue((int)id) || !string.Equals(property, "IsIdentity", StringComparison.OrdinalIgnoreCase)
                ? (int?)null
                : _identityColumns.Contains($"{id}.{column}") ? 1 : 0);
        Run("ATTACH DATABASE ':memory:' AS dbo; ATTACH DATABASE ':memory:' AS INFORMATION_SCHEMA; ATTACH DATABASE ':memory:' AS sys;" +
            "CREATE TABLE INFORMATION_SCHEMA.COLUMNS (TABLE_SCHEMA nvarchar(128), TABLE_NAME nvarchar(128), COLUMN_NAME nvarchar(128), " +
            "DATA_TYPE nvarchar(128), CHARACTER_MAXIMUM_LENGTH int, IS_NULLABLE varchar(3));" +
            "CREATE TABLE INFORMATION_SCHEMA.SCHEMATA (SCHEMA_NAME nvarchar(128));" +
            "CREATE TABLE sys.objects (name nvarchar(128), type char(2), schema_id int, object_id int);");
        RefreshCatalog();
    }

    /// <summary>Runs a T-SQL batch: each statement in turn, with the parameters (named with their '@').</summary>
    public List<StatementResult> Execute(string batch, IReadOnlyDictionary<string, object?>? parameters = null)
    {
        var results = new List<StatementResult>();
        foreach (var statement in SplitStatements(batch))
        {
            var sql = Rewrite(statement);
            if (sql == null)
            {
                continue;
            }

            results.Add(Run(sql, parameters));
            if (!Regex.IsMatch(sql, @"^\s*(SELECT|INSERT|UPDATE|DELETE|WITH)\b", RegexOptions.IgnoreCase))
            {
                RefreshCatalog();
            }
        }

        return results;
    }

    private StatementResult Run(string sql, IReadOnlyDictionary<string, object?>? parameters = null)
    {
        var db = _connection.Handle!;
        var command = CommandOf(sql);
        StatementResult? result = null;
        while (sql.Trim().Length > 0)
        {
            Check(raw.sqlite3_prepare_v2(db, sql, out var stmt, out var tail));
            sql = tail;
            if (stmt == null || stmt.IsInvalid)
            {
                continue;
            }

            using (stmt)
            {
                for (var i = 1; i <= raw.sqlite3_bind_parameter_count(stmt); i++)
                {
                    var name = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string();
                    object? value = null;
                    parameters?.TryGetValue(name, out value);
                    Bind(stmt, i, value);
                }

                var rows = new List<object?[]>();
                var count = raw.sqlite3_column_count(stmt);
                int rc;
                while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
                {
                    var row = new object?[count];
                    for (var i = 0; i < count; i++)
                    {
                        row[i] = raw.sqlite3_column_type(stmt, i) switch
                        {
                            raw.SQLITE_INTEGER => raw.sqlite3_column_int64(stmt, i),
                            raw.SQLITE_FLOAT => raw.sqlite3_column_double(stmt, i),
                            raw.SQLITE_TEXT => raw.sqlite3_column_text(stmt, i).utf8_to_string(),
                            raw.SQLITE_BLOB => raw.sqlite3_column_blob(stmt, i).ToArray(),
                            _ => null
                        };
                    }

                    rows.Add(row);
                }

                Check(rc);
                var columns = count == 0 ? null : Enumerable.Range(0, count).Select(i => Describe(stmt, i, rows)).ToList();
                var readOnly = raw.sqlite3_stmt_readonly(stmt) != 0;
                result = new StatementResult(columns, rows, readOnly ? rows.Count : raw.sqlite3_changes(db), command);
            }
        }

        return result ?? new StatementResult(null, [], 0, 0);
    }

    private static ushort CommandOf(string sql)
    {
        var m = Regex.Match(sql, @"^\s*(\w+)");
        return m.Groups[1].Value.ToUpperInvariant() switch
        {
            "SELECT" or "WITH" => 0xC1,
            "INSERT" => 0xC3,
            "DELETE" => 0xC4,
            "UPDATE" => 0xC5,
            _ => 0
        };
    }

    private void Check(int rc)
    {
        if (rc != raw.SQLITE_OK && rc != raw.SQLITE_DONE && rc != raw.SQLITE_ROW)
        {
            throw new SqliteException(raw.sqlite3_errmsg(_connection.Handle).utf8_to_string(), rc);
        }
    }

    private static void Bind(sqlite3_stmt stmt, int index, object? value)
    {
        switch (value)
        {
            case null:
                raw.sqlite3_bind_null(stmt, index);
                break;
            case long or int or short or byte or bool:
                raw.sqlite3_bind_int64(stmt, index, Convert.ToInt64(value));
                break;
            // A decimal is bound as a double here, so digits beyond a double's precision are lost,
            // unlike SQL Server, which keeps a decimal parameter exact.
            case double or float or decimal:
                raw.sqlite3_bind_double(stmt, index, Convert.ToDouble(value));
                break;
            case byte[] bytes:
                raw.sqlite3_bind_blob(stmt, index, bytes);
                break;
            case DateTime date:
                raw.sqlite3_bind_text(stmt, index, date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                break;
            default:
                raw.sqlite3_bind_text(stmt, index, Convert.ToString(value, CultureInfo.InvariantCulture));
                break;
        }
    }

    /// <summary>A column typed from its declared type or, for an expression, from its values.</summary>
    private ResultColumn Describe(sqlite3_stmt stmt, int index, List<object?[]> rows)
    {
        var name = raw.sqlite3_column_name(stmt, index).utf8_to_string() ?? "";
        var declared = raw.sqlite3_column_decltype(stmt, index).utf8_to_string();
        var origin = $"{raw.sqlite3_column_database_name(stmt, index).utf8_to_string()}.{raw.sqlite3_column_table_name(stmt, index).utf8_to_string()}.{raw.sqlite3_column_origin_name(stmt, index).utf8_to_string()}";
        var nullable = !_columnNotNull.TryGetValue(origin, out var notNull) || !notNull || rows.Any(r => r[index] == null);
        if (declared != null)
        {
            var (type, size) = ParseType(declared);
            return new ResultColumn(name, TypeOf(type), size, nullable);
        }

        var values = rows.Select(r => r[index]).Where(v => v != null).ToList();
        var inferred = values.FirstOrDefault() switch
        {
            long => values.All(v => v is long l && l is >= int.MinValue and <= int.MaxValue) ? ColumnType.Int : ColumnType.BigInt,
            double => ColumnType.Float,
            byte[] => ColumnType.VarBinary,
            _ => ColumnType.NVarChar
        };
        // An expression column with no non-null value is reported as nvarchar(max), and every
        // expression column as nullable, whereas SQL Server derives an expression's type and
        // nullability from the expression itself.
        return new ResultColumn(name, inferred, -1, true);
    }

    private static (string Type, int Size) ParseType(string declared)
    {
        var m = Regex.Match(declared.ToLowerInvariant(), @"^\s*(\w+)(?:\s*\(\s*(\d+|max))?");
        var type = m.Groups[1].Value == "integer" ? "int" : m.Groups[1].Value;
        return (type, int.TryParse(m.Groups[2].Value, out var size) ? size : -1);
    }

    private static ColumnType TypeOf(string type) => type switch
    {
        "bigint" => ColumnType.BigInt,
        "int" => ColumnType.Int,
        "smallint" => ColumnType.SmallInt,
        "tinyint" => ColumnType.TinyInt,
        "bit" => ColumnType.Bit,
        "float" or "real" or "double" or "decimal" or "numeric" or "money" => ColumnType.Float,
        "datetime" or "datetime2" or "date" or "smalldatetime" => ColumnType.DateTime,
        "binary" or "varbinary" or "image" or "blob" => ColumnType.VarBinary,
        _ => ColumnType.NVarChar
    };

    /// <summary>Splits a batch on the semicolons outside strings, quoted names and comments.</summary>
    private static IEnumerable<string> SplitStatements(string batch)
    {
        var start = 0;
        char? quote = null;
        for (var i = 0; i < batch.Length; i++)
        {
            var c = batch[i];
            if (quote != null)
            {
                if (c == quote)
                {
                    quote = null;
                }
            }
            else if (c is '\'' or '"')
            {
                quote = c;
            }
            else if (c == '[')
            {
                quote = ']';
            }
            else if (c == '-' && i + 1 < batch.Length && batch[i + 1] == '-')
            {
                quote = '\n';
            }
            else if (c == ';')
            {
                yield return batch[start..i];
                start = i + 1;
            }
        }

        yield return batch[start..];
    }

    /// <summary>One T-SQL statement in SQLite's words; null for one that has nothing to do here.</summary>
    private static string? Rewrite(string sql)
    {
        const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        // SET NOCOUNT and SET IMPLICIT_TRANSACTIONS are dropped without effect here, unlike SQL
        // Server, where they change the row counts sent and when transactions begin.
        if (sql.Trim().Length == 0 || Regex.IsMatch(sql, @"^\s*SET\s+(NOCOUNT|IMPLICIT_TRANSACTIONS)\b", options))
        {
            return null;
        }

        sql = Regex.Replace(sql, @"^\s*CREATE\s+SCHEMA\s+\[?(\w+)\]?\s*$", "ATTACH DATABASE ':memory:' AS [$1]", options);
        sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
        var top = Regex.Match(sql, @"^(\s*SELECT\s+(?:DISTINCT\s+)?)TOP\s*\(?\s*(\d+|@\w+)\s*\)?", options);
        if (top.Success)
        {
            sql = top.Groups[1].Value + sql[top.Length..] + " LIMIT " + top.Groups[2].Value;
        }

        // SQL Server resolves ORDER BY names against the select list first; SQLite does so for aliases only
        var selectList = Regex.Match(sql, @"^\s*SELECT\b.*?\bFROM\b", options);
        if (selectList.Success)
        {
            sql = Regex.Replace(selectList.Value, @"(?:\[\w+\]|\w+)\.(?:\[(\w+)\]|(\w+))(?=\s*(?:,|\bFROM\b))", "$0 AS [$1$2]", options) + sql[selectList.Length..];
        }

        if (Regex.IsMatch(sql, @"\bFETCH\s+(?:NEXT|FIRST)\s+0\s+ROWS?\b", options))
        {
            throw new InvalidOperationException("A FETCH clause must fetch at least one row.");
        }

        sql = Regex.Replace(sql, @"\bOFFSET\s+(\S+)\s+ROWS?(?:\s+FETCH\s+(?:NEXT|FIRST)\s+(\S+)\s+ROWS?\s+ONLY)?",
            m => $"LIMIT {(m.Groups[2].Success ? m.Groups[2].Value : "-1")} OFFSET {m.Groups[1].Value}", options);
        return Regex.Replace(sql, @"\s+OUTPUT\s+INSERTED\.(\S+)\s+(VALUES\b.*?)\s*$", " $2 RETURNING $1", options);
    }

    private static string Unquote(string name) => name.Trim().Trim('[', ']', '"');

    /// <summary>schema.name of an object name that may be bracketed and may leave out its schema (dbo).</summary>
    private static string QualifiedName(string name)
    {
        var parts = name.Split('.').Select(Unquote).ToArray();
        return parts.Length == 1 ? $"dbo.{parts[0]}" : $"{parts[^2]}.{parts[^1]}";
    }

    /// <summary>Rebuilds the catalog views of SQL Server from the tables and views that exist.</summary>
    private void RefreshCatalog()
    {
        var catalog = new StringBuilder("DELETE FROM INFORMATION_SCHEMA.COLUMNS; DELETE FROM INFORMATION_SCHEMA.SCHEMATA; DELETE FROM sys.objects;");
        _columnNotNull.Clear();
        _identityColumns.Clear();
        foreach (var schema in Run("PRAGMA database_list").Rows.Select(r => (string)r[1]!).Where(s => !CatalogSchemas.Contains(s)))
        {
            var schemaId = _schemaIds.TryGetValue(schema, out var sid) ? sid : _schemaIds[schema] = _schemaIds.Count + 1;
            catalog.Append($"INSERT INTO INFORMATION_SCHEMA.SCHEMATA VALUES ({Literal(schema)});");
            foreach (var table in Run($"SELECT name, type FROM [{schema}].sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%'").Rows)
            {
                var tableName = (string)table[0]!;
                var key = $"{schema}.{tableName}";
                var objectId = _objectIds.TryGetValue(key, out var oid) ? oid : _objectIds[key] = _objectIds.Count + 1;
                catalog.Append($"INSERT INTO sys.objects VALUES ({Literal(tableName)}, '{((string)table[1]! == "view" ? "V" : "U")}', {schemaId}, {objectId});");
                var columns = Run($"PRAGMA [{schema}].table_info([{tableName}])").Rows;
                foreach (var column in columns)
                {
                    var columnName = (string)column[1]!;
                    var (type, size) = ParseType((string?)column[2] ?? "");
                    var isKey = (long)column[5]! > 0;
                    var notNull = (long)column[3]! != 0 || isKey;
                    _columnNotNull[$"{key}.{columnName}"] = notNull;
                    // A column counts as an identity only when it is the table's sole primary-key
                    // column declared integer, unlike SQL Server, where identity comes from an
                    // IDENTITY declaration and need not be a key.
                    if (isKey && type == "int" && ((string)column[2]!).Equals("integer", StringComparison.OrdinalIgnoreCase) && columns.Count(c => (long)c[5]! > 0) == 1)
                    {
                        _identityColumns.Add($"{objectId}.{columnName}");
                    }

                    // Only text columns with a stated size get a length here, so nvarchar(max) and
                    // binary columns get NULL, unlike SQL Server's INFORMATION_SCHEMA.COLUMNS,
                    // which gives -1 for max and the byte length for binary types.
                    var length = TypeOf(type) == ColumnType.NVarChar && size > 0 ? size.ToString(CultureInfo.InvariantCulture) : "NULL";
                    catalog.Append($"INSERT INTO INFORMATION_SCHEMA.COLUMNS VALUES ({Literal(schema)}, {Literal(tableName)}, {Literal(columnName)}, " +
                                   $"{Literal(type)}, {length}, '{(notNull ? "NO" : "YES")}');");
                }
            }
        }

        Run(catalog.ToString());
    }

    private static string Literal(string value) => $"'{value.Replace("'", "''")}'";

    public void Dispose() => _connection.Dispose();
}
