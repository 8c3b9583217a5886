namespace solreVex.Shared.Models;

public class PrimaryKey(string name, object value)
{
    public string Name { get; } = name;

    public object Value { get; } = value;

    /// <summary>
    /// The filter on this key, named as the matching column is (names vary in case); null where no column matches.
    /// </summary>
    public KeyValuePair<string, object>? BuildFilterCondition(IEnumerable<ColumnDefinition> columns)
    {
        var column = columns.FirstOrDefault(p => string.Equals(p.ColumnName, Name, StringComparison.OrdinalIgnoreCase));
        return column == null ? null : new KeyValuePair<string, object>(column.ColumnName, Value);
    }
}
