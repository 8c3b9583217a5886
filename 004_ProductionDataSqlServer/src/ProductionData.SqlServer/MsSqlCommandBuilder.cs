/*
 * Builds SQL Server command text for reading, counting and writing one data source, which is
 * either a named table or a stored query text. Reads start from a base SELECT or COUNT. WHERE
 * filters, ORDER BY and OFFSET/FETCH paging are then appended in that order, because SQL Server
 * accepts paging only after ordering. For query-based sources the top-level select list is swapped
 * out, and the query is wrapped as a derived table when filters must follow a query that already
 * has a WHERE. The adapter builders turn a DataTable's Namespace, TableName and first primary-key
 * column into parameterised INSERT, UPDATE and DELETE commands whose parameters are bound to
 * columns through SourceColumn.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using solreVex.ProductionData.SqlServerShared;
using solreVex.Shared.Models;

namespace solreVex.ProductionData.SqlServer;

public class MsSqlCommandBuilder
{
    /// <summary>
    /// Used only for QuoteIdentifier, which brackets schema, table and column names before they are
    /// put into command text.
    /// </summary>
    private readonly SqlCommandBuilder _commandBuilder = new();

    /// <summary>
    /// Fills the given command in place instead of creating one, so the caller can pass a command
    /// already tied to its connection. The text becomes either a plain table count or the source
    /// query with its select list replaced by COUNT(*).
    /// </summary>
    public void BuildCountCommand(DbCommand cmd, TableAccessDefinition access)
    {
        if (!access.DataSource.IsQueryBased)
        {
            cmd.CommandText = "SELECT COUNT(*) FROM ";
            if (!string.IsNullOrWhiteSpace(access.DataSource.TableSchema))
            {
                cmd.CommandText += _commandBuilder.QuoteIdentifier(access.DataSource.TableSchema) + ".";
            }

            cmd.CommandText +=
                _commandBuilder.QuoteIdentifier(access.DataSource.TableName);
        }
        else
        {
            // A query wrapped by GetQueryText still counts correctly: in "SELECT * FROM (q) AS
            // [query]" the inner FROM sits inside parentheses, so only "*" is replaced, giving
            // "SELECT COUNT(*) FROM (q) AS [query]".
            cmd.CommandText = RewriteSelectQuery(GetQueryText(access, access.FilterConditions.Count > 0), "COUNT(*)");
        }

        // Filters follow the FROM clause or the query text in both branches, so the count matches
        // the rows a filtered select returns before paging.
        SetFilters(cmd, access);
    }

    /// <summary>
    /// Build a query command to fetch table data.
    /// </summary>
    /// <param name="onlyPrimaryKeys">
    /// If set only primary keys will be queried. Used to correctly query metadata.
    /// </param>
    /// <param name="sqlWhereStatement">
    /// Optional. Custom "where"clause, contains pure SQL text. Maybe databased specific.
    /// </param>
    public SqlCommand BuildSelectCommand(TableAccessDefinition access, bool onlyPrimaryKeys = false, string sqlWhereStatement = "")
    {
        var cmd = new SqlCommand();
        // The filtered flag is also true when only a raw WHERE text is given, so a query with its
        // own WHERE is wrapped before that text is appended.
        cmd.CommandText = BuildBasicSelectQuery(access, onlyPrimaryKeys,
            access.FilterConditions.Count > 0 || !string.IsNullOrWhiteSpace(sqlWhereStatement));
        // A raw WHERE text takes the place of the structured filters; the two are never combined
        // in one command.
        if (!string.IsNullOrWhiteSpace(sqlWhereStatement))
        {
            // A leading WHERE keyword is stripped from the text, so "WHERE x = 1" and "x = 1" both
            // end up as " WHERE x = 1".
            cmd.CommandText +=
                " WHERE " + Regex.Replace(sqlWhereStatement, @"^\s*WHERE\b", "", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Trim();
        }
        else
        {
            SetFilters(cmd, access);
        }

        SetOrder(cmd, access.OrderConditions);

        // Key-only selects get no OFFSET/FETCH, so every matching key is returned.
        if (!onlyPrimaryKeys)
        {
            SetLimits(cmd, access);
        }

        Utils.ValidateSqlCommand(cmd.CommandText, true, false, true);
        return cmd;
    }

    /// <summary>
    /// For a table source the select list is the quoted requested columns, "*" when none are
    /// requested, or only the primary key column. For a query source it is the query text, with its
    /// select list replaced by the key column name when only keys are wanted.
    /// </summary>
    private string BuildBasicSelectQuery(TableAccessDefinition access, bool onlyPrimaryKeys, bool filtered)
    {
        string cmdTxt;
        if (!access.DataSource.IsQueryBased)
        {
            string selectedColumns;
            if (!onlyPrimaryKeys)
            {
                selectedColumns = string.Join(",", access.ColumnNames.Select(p => _commandBuilder.QuoteIdentifier(p)));
                selectedColumns = selectedColumns.Length > 0 ? selectedColumns : "*";
            }
            else
            {
                var pColName = access.DataSource.PrimaryKeyColumnName;
                // First throws InvalidOperationException when no source column has the primary
                // key's name.
                selectedColumns = access.DataSource.Columns.Where(p => p.ColumnName == pColName).Select(
                    p => _commandBuilder.QuoteIdentifier(p.ColumnName)
                ).First();
            }

            cmdTxt = "SELECT " + selectedColumns + " FROM ";
            if (!string.IsNullOrWhiteSpace(access.DataSource.TableSchema))
            {
                cmdTxt += _commandBuilder.QuoteIdentifier(access.DataSource.TableSchema) + ".";
            }

            cmdTxt +=
                _commandBuilder.QuoteIdentifier(access.DataSource.TableName);
        }
        else
        {
            cmdTxt = GetQueryText(access, filtered);
            if (onlyPrimaryKeys)
            {
                cmdTxt = RewriteSelectQuery(cmdTxt, access.DataSource.PrimaryKeyColumnName);
            }

            Utils.ValidateSqlCommand(cmdTxt, false, true, false);
        }

        return cmdTxt;
    }

    public SqlCommand BuildAdapterUpdateCommand(DataTable table)
    {
        var cmd = new SqlCommand();
        // Rows are matched by the first primary key column only, so each adapter builder needs at
        // least one key column; any further key columns are not used.
        if (table.PrimaryKey.Length < 1)
        {
            throw new InvalidOperationException("No primary key defined in DataTable.");
        }

        var pCol = table.PrimaryKey[0].ColumnName;

        cmd.CommandText += "UPDATE ";
        if (!string.IsNullOrWhiteSpace(table.Namespace))
        {
            cmd.CommandText += _commandBuilder.QuoteIdentifier(table.Namespace) + ".";
        }

        cmd.CommandText +=
            _commandBuilder.QuoteIdentifier(table.TableName);
        cmd.CommandText += " SET ";
        var columnView = "";
        // Parameters are named by column index and the key column is left out of SET. Example:
        // columns Id, Name, Age with key Id give "UPDATE [T] SET [Name] = @p1, [Age] = @p2 WHERE
        // [Id] = @pVal ".
        for (var i = 0; i < table.Columns.Count; i++)
        {
            var column = table.Columns[i];
            if (column.ColumnName == pCol) // Skip PrimaryKey
            {
                continue;
            }

            // A comma is written only when the list already holds an entry, so a skipped key
            // column at index 0 leaves no leading comma.
            columnView += i > 0 && columnView.Length > 0 ? ", " : "";
            columnView += _commandBuilder.QuoteIdentifier(column.ColumnName) + " = @p" + i;
            // The value starts as null; SourceColumn lets the data adapter fill the parameter from
            // the matching column of each row it saves.
            cmd.Parameters.AddWithValue("@p" + i, null).SourceColumn = column.ColumnName;
        }

        cmd.CommandText += columnView;
        cmd.CommandText += " WHERE ";
        cmd.CommandText += _commandBuilder.QuoteIdentifier(pCol) + " = @pVal ";
        cmd.Parameters.AddWithValue("@pVal", null).SourceColumn = pCol;

        Utils.ValidateSqlCommand(cmd.CommandText, false, true, true);
        return cmd;
    }

    public SqlCommand BuildAdapterInsertCommand(DataTable table)
    {
        var cmd = new SqlCommand();
        string columns = "";
        string values = "";

        if (table.PrimaryKey.Length < 1)
        {
            throw new InvalidOperationException("No primary key defined in DataTable.");
        }

        var pCol = table.PrimaryKey[0].ColumnName;

        cmd.CommandText += "INSERT INTO ";
        if (!string.IsNullOrWhiteSpace(table.Namespace))
        {
            cmd.CommandText += _commandBuilder.QuoteIdentifier(table.Namespace) + ".";
        }

        cmd.CommandText +=
            _commandBuilder.QuoteIdentifier(table.TableName);
        cmd.CommandText += " (";
        for (var i = 0; i < table.Columns.Count; i++)
        {
            var column = table.Columns[i];
            // Only an auto-increment key is left out, so the database generates it; a plain key
            // column is inserted like any other column.
            if (column.ColumnName == pCol && column.AutoIncrement) // Skip an auto increment PrimaryKey
            {
                continue;
            }

            columns += i > 0 && columns.Length > 0 ? ", " : "";
            columns += _commandBuilder.QuoteIdentifier(column.ColumnName);
            values += i > 0 && values.Length > 0 ? ", " : "";
            var pName = "@p" + i;
            values += pName;
            cmd.Parameters.AddWithValue(pName, null).SourceColumn = column.ColumnName;
        }

        cmd.CommandText += columns;
        cmd.CommandText += ") VALUES (";
        cmd.CommandText += values;
        cmd.CommandText += ")";

        Utils.ValidateSqlCommand(cmd.CommandText, true, true, true);
        return cmd;
    }

    public SqlCommand BuildAdapterDeleteCommand(DataTable table)
    {
        var cmd = new SqlCommand();
        if (table.PrimaryKey.Length < 1)
        {
            throw new InvalidOperationException("No primary key defined in DataTable.");
        }

        var pCol = table.PrimaryKey[0].ColumnName;

        cmd.CommandText += "DELETE FROM ";
        if (!string.IsNullOrWhiteSpace(table.Namespace))
        {
            cmd.CommandText += _commandBuilder.QuoteIdentifier(table.Namespace) + ".";
        }

        cmd.CommandText +=
            _commandBuilder.QuoteIdentifier(table.TableName);
        cmd.CommandText += " WHERE ";
        cmd.CommandText += _commandBuilder.QuoteIdentifier(pCol) + " = @id";

        // The 0 only seeds the parameter; for each deleted row the adapter takes the value from
        // the key column named in SourceColumn.
        cmd.Parameters.AddWithValue("@id", 0).SourceColumn = pCol;
        Utils.ValidateSqlCommand(cmd.CommandText, true, true, true);
        return cmd;
    }

    private void SetFilters(DbCommand cmd, TableAccessDefinition access, bool wherePresent = false)
    {
        if (access.FilterConditions.Count == 0)
        {
            return;
        }

        var where = wherePresent ? " AND " : " WHERE ";
        var i = 0;
        foreach (var filterKeyValue in access.FilterConditions)
        {
            var pName = "@val" + i;
            if (i > 0)
            {
                where += access.FilterIsLax ? "OR " : "AND ";
            }

            where += _commandBuilder.QuoteIdentifier(filterKeyValue.Key);
            // Only string values that contain % use LIKE; every other value, including strings
            // without %, uses equality.
            if (filterKeyValue.Value is string stringFilter && stringFilter.Contains('%'))
            {
                where += " LIKE ";
            }
            else
            {
                where += "=";
            }

            where += pName + " ";
            var param = cmd.CreateParameter();
            param.ParameterName = pName;
            param.Value = filterKeyValue.Value;
            cmd.Parameters.Add(param);
            i++;
        }

        cmd.CommandText += where;
    }

    /// <summary>
    /// Each entry adds "name ASC|DESC, " and the last two characters are cut off. Name ascending
    /// then Id descending give " ORDER BY [Name] ASC, [Id] DESC". When there are no entries,
    /// nothing is appended.
    /// </summary>
    private void SetOrder(DbCommand cmd, Dictionary<string, SortOrder> orders)
    {
        var ordering = "";
        foreach (var entry in orders)
        {
            ordering += _commandBuilder.QuoteIdentifier(entry.Key) + " " + GetOrder(entry.Value) + ", ";
        }

        if (ordering.Length > 0)
        {
            cmd.CommandText += " ORDER BY " + ordering[..^2];
        }
    }

    /// <summary>
    /// Paging is skipped when Take and Skip are both zero or less, or when no column names are
    /// requested. Skip 20 with Take 10 gives " OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY"; Take 0 with
    /// Skip 5 gives only the OFFSET part, which returns every row after the first five.
    /// </summary>
    private void SetLimits(DbCommand cmd, TableAccessDefinition? accessDefinition)
    {
        if (accessDefinition is { Take: <= 0, Skip: <= 0 })
        {
            return;
        }

        if (!accessDefinition.ColumnNames.Any())
        {
            return;
        }

        // SQL Server accepts OFFSET only after ORDER BY, so when no order was set the first
        // requested column is used.
        if (!cmd.CommandText.Contains("ORDER BY"))
        {
            cmd.CommandText += " ORDER BY " + _commandBuilder.QuoteIdentifier(accessDefinition.ColumnNames.First());
        }

        cmd.CommandText += $" OFFSET {accessDefinition.Skip} ROWS";
        if (accessDefinition.Take > 0)
        {
            cmd.CommandText += $" FETCH NEXT {accessDefinition.Take} ROWS ONLY";
        }
    }

    /// <summary>
    /// The data source's query; where filters are added to a query with a WHERE of its own, it is read as a derived
    /// table, so that the filters neither follow a second WHERE nor mix with its conditions.
    /// </summary>
    private static string GetQueryText(TableAccessDefinition access, bool filtered)
    {
        // The check matches WHERE anywhere in the text, ignoring case, including inside
        // subqueries. The appended line break ends any trailing "--" comment in the query, so text
        // appended later is not commented out.
        var query = access.DataSource.QueryText + Environment.NewLine;
        return filtered && query.Contains("WHERE", StringComparison.InvariantCultureIgnoreCase)
            ? "SELECT * FROM (" + query + ") AS [query]"
            : query;
    }

    /// <summary>
    /// Replaces everything between the first "select" and the first FROM that is not inside
    /// parentheses; the regex tracks parenthesis depth with a balancing group. Example: "SELECT a,
    /// (SELECT MAX(x) FROM t2) m FROM t1" with "COUNT(*)" becomes "SELECT COUNT(*) FROM t1".
    /// </summary>
    private string RewriteSelectQuery(string query, string selectors)
    {
        var selectIndex = query.IndexOf("select", StringComparison.InvariantCultureIgnoreCase) + 6;
        var fromIndex = Regex.Match(query, @"^(?:[^()]|\((?<depth>)|\)(?<-depth>))*?(?(depth)(?!))(?<from>\bfrom\b)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Groups["from"].Index;
        var removeLength = fromIndex - selectIndex;
        return query.Remove(selectIndex, removeLength).Insert(selectIndex, " " + selectors + " ");
    }

    /// <summary>
    /// Any value other than the two sort directions throws ArgumentOutOfRangeException.
    /// </summary>
    private static string GetOrder(SortOrder op)
    {
        return op switch
        {
            SortOrder.Ascending => "ASC",
            SortOrder.Descending => "DESC",
            _ => throw new ArgumentOutOfRangeException(nameof(op), op, null)
        };
    }
}
