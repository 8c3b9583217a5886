using System.Data;

namespace solreVex.Shared.Models;

/// <summary>
/// Base of the production-data contexts: reads the records to print from a data source and writes edits back.
/// </summary>
public abstract class ProductionDbContext(DataConnection connection) : IDisposable
{
    /// <summary>
    /// Kept as given. Disposing it is left to each implementation's Dispose.
    /// </summary>
    public DataConnection Connection { get; } = connection;

    public abstract List<ColumnDefinition> GetColumns(string tableName, string schemaName);

    public abstract List<string> GetObjects(string schemaName);

    public abstract List<string> GetSchemas();

    /// <summary>
    /// The where clause is passed in as raw SQL text.
    /// </summary>
    public abstract IReadOnlyList<PrimaryKey> SelectKeys(TableAccessDefinition access, string sqlWhereStatement = "");

    public abstract DataTable SelectQuery(TableAccessDefinition access);

    public abstract DataTable GetPrintData(PrimaryKey primaryKey);

    public abstract int UpdateQuery(DataTable changes);

    public abstract int CountRows(TableAccessDefinition access);

    public abstract void Dispose();
}
