/*
 * Turns rows read as name-to-value dictionaries into a keyed DataTable whose column types and
 * captions come from the row values and the data source's column definitions.
 */
using System.Data;
using solreVex.Shared.Models;

namespace solreVex.Shared.Utils;

public static class DataTableUtils
{
    private const string FREE_FIELD_PREFIX = "_FF_";

    /// <summary>
    /// Builds a keyed DataTable of the data source from rows read as dictionaries; the rows are accepted, so that
    /// later edits show as modified.
    /// </summary>
    public static DataTable BuildDataTable(TableAccessDefinition access, List<Dictionary<string, object>> rows)
    {
        var table = new DataTable(access.DataSource.TableName, access.DataSource.TableSchema);
        // Columns are the union of all rows' keys, so a key that some rows lack still gets a
        // column, and those rows keep DBNull there.
        foreach (var name in rows.SelectMany(p => p.Keys).Distinct())
        {
            var colDef = access.DataSource.Columns.FirstOrDefault(p => p.ColumnName == name);
            // Free fields are always strings; otherwise the first non-null value in any row
            // decides the type, then the definition's type name, then string. For example, values
            // null then 5 give Int32 even where the definition names another type.
            var type = name.StartsWith(FREE_FIELD_PREFIX)
                ? typeof(string)
                : rows.Select(p => p.GetValueOrDefault(name)).FirstOrDefault(p => p is not null and not DBNull)?.GetType()
                  ?? Type.GetType(colDef?.ColumnTypeName ?? "") ?? typeof(string);
            var column = table.Columns.Add(name, type);
            if (colDef != null)
            {
                column.Caption = colDef.AliasName;
            }
        }

        foreach (var row in rows)
        {
            var dataRow = table.NewRow();
            foreach (var (name, value) in row)
            {
                dataRow[name] = value ?? DBNull.Value;
            }
            table.Rows.Add(dataRow);
        }

        // The indexer gives null for an unknown or empty name, so the table is then left without a
        // primary key.
        var primaryKey = table.Columns[access.DataSource.PrimaryKeyColumnName];
        if (primaryKey != null)
        {
            table.PrimaryKey = [primaryKey];
        }

        table.AcceptChanges();
        return table;
    }
}
