/*
 * Describes a production data source to print from: the connection it is read through (provider
 * and connection string), the table or query that yields its records, its primary key column and
 * its column definitions, which GetColumn looks up by name.
 */
namespace solreVex.Shared.Models;

public enum ProdDataProvider
{
    MsSql,
    Aeos
}

public class DataConnection
{
    public ProdDataProvider Provider { get; set; }

    public string ConnectionString { get; set; } = "";
}

/// <summary>
/// A table, view or query of a production database whose records are printed.
/// </summary>
public class DataSource
{
    public DataConnection DataConnection { get; set; } = new();

    public string Name { get; set; } = "";

    public string TableSchema { get; set; } = "";

    public string TableName { get; set; } = "";

    public string PrimaryKeyColumnName { get; set; } = "";

    public bool IsQueryBased { get; set; }

    public string QueryText { get; set; } = "";

    public bool IsReadOnly { get; set; }

    public List<ColumnDefinition> Columns { get; set; } = [];

    public ColumnDefinition? GetColumn(string columnName, string? entityName = null)
    {
        // Column names are compared case-sensitively and the first match wins; with no entity name
        // given, a column of that name from any entity matches, so the earlier one in Columns is
        // returned.
        return Columns.FirstOrDefault(p => p.ColumnName == columnName && (entityName == null || p.EntityName == entityName));
    }
}
