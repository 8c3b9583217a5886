using Microsoft.Data.SqlClient;

namespace solreVex.Shared.Models;

/// <summary>
/// How a data source is read: which columns, filters, order and page.
/// </summary>
public class TableAccessDefinition(DataSource dataSource, bool includeHiddenColumns = false)
{
    public DataSource DataSource { get; } = dataSource;

    public bool IncludeHiddenColumns { get; } = includeHiddenColumns;

    /// <summary>
    /// The data source's columns to read: not ignored, and not hidden unless hidden columns are included.
    /// </summary>
    public List<string> ColumnNames => DataSource.Columns
        .Where(p => !p.Ignore && (IncludeHiddenColumns || !p.IsHidden))
        .Select(p => p.ColumnName)
        .ToList();

    public Dictionary<string, object> FilterConditions { get; } = [];

    /// <summary>
    /// Filters are joined with OR instead of AND.
    /// </summary>
    public bool FilterIsLax { get; set; }

    public Dictionary<string, SortOrder> OrderConditions { get; } = [];

    public int Take { get; set; }

    public int Skip { get; set; }
}
