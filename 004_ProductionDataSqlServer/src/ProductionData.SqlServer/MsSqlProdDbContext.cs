/*
 * Serves one data source from a SQL Server database: it lists schemas, objects and columns, reads
 * keys, rows and counts, and writes changed rows back. SelectKeys, SelectQuery, UpdateQuery and
 * CountRows open the shared connection when it is not open and close it again in a finally block.
 * The data adapter is created on the first SelectQuery or UpdateQuery. It keeps the insert, update
 * and delete commands built at that time from that table's shape, and later selects replace only
 * its select command. MsSqlCommandBuilder reads table name, schema and key from the DataTable that
 * SelectQuery fills, so that metadata has to be set before the write commands are built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.SqlClient;
using solreVex.ProductionData.SqlServerShared;
using solreVex.Shared.Models;
using Serilog;

namespace solreVex.ProductionData.SqlServer;

public class MsSqlProdDbContext : ProductionDbContext
{
    private readonly DataSource _dataSource;
    private readonly MsSqlCommandBuilder _builder;
    private readonly SqlConnection _connection;
    private readonly ILogger _logger;

    /// <summary>
    /// Null until the first SelectQuery or UpdateQuery; after that it is reused, and its write
    /// commands stay bound to the shared connection.
    /// </summary>
    private SqlDataAdapter? _adapter;

    private class ColDefDto
    {
        public string ColumnName { get; set; } = "";
        public string IsNullable { get; set; } = "YES";
        public string ColumnTypeName { get; set; } = "";
        public int? MaxLength { get; set; }
    }

    /// <summary>
    /// The connection string comes from Connection on the base class; the connection object is
    /// created here but is opened only inside each call.
    /// </summary>
    public MsSqlProdDbContext(DataSource dataSource) : base(dataSource.DataConnection)
    {
        _dataSource = dataSource;
        _logger = Log.ForContext<MsSqlProdDbContext>();
        _connection = new SqlConnection(Connection.ConnectionString);
        _builder = new MsSqlCommandBuilder();
    }

    public override List<ColumnDefinition> GetColumns(string tableName, string schemaName)
    {
        return Utils.GetColumnDefinitions(_connection, schemaName, tableName);
    }

    /// <summary>
    /// Column shapes come from a query result, not from database metadata. The source's select is
    /// requested with Take = 1 on a separate connection, and the loaded DataTable's columns supply
    /// name, .NET type name, required flag, key flag and MaxLength.
    /// </summary>
    public List<ColumnDefinition> GetColumns()
    {
        var definitions = new List<ColumnDefinition>();

        var access = new TableAccessDefinition(_dataSource, true)
        {
            Skip = 0,
            Take = 1
        };
        using (var connection = new SqlConnection(Connection.ConnectionString))
        using (var command = _builder.BuildSelectCommand(access))
        {
            command.Connection = connection;

            var dt = new DataTable();
            try
            {
                connection.Open();
                using var reader = command.ExecuteReader();
                dt.Load(reader);
            }
            finally
            {
                // The finally block also runs when opening or reading throws; the using blocks
                // then dispose the command and the connection.
                connection.Close();
            }

            foreach (DataColumn column in dt.Columns)
            {
                definitions.Add(new ColumnDefinition
                {
                    ColumnName = column.ColumnName,
                    ColumnTypeName = column.DataType.FullName ?? string.Empty,
                    IsRequired = !column.AllowDBNull,
                    IsPrimaryKey = dt.PrimaryKey.Contains(column),
                    MaxLength = column.MaxLength
                });
            }

            return definitions;
        }
    }

    public override List<string> GetObjects(string schemaName)
    {
        return Utils.GetObjects(_connection, schemaName);
    }

    public override List<string> GetSchemas()
    {
        return Utils.GetSchemas(_connection);
    }

    public override IReadOnlyList<PrimaryKey> SelectKeys(TableAccessDefinition access, string sqlWhereStatement = "")
    {
        // A source with an empty table name returns no keys without touching the database.
        if (access.DataSource.TableName == "")
        {
            return Array.Empty<PrimaryKey>();
        }

        try
        {
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }

            // Builds a key-only select with one column per row and no paging; a non-empty WHERE
            // text replaces the source's filters.
            using var command = _builder.BuildSelectCommand(access, true, sqlWhereStatement);
            command.Connection = _connection;

            _logger.Debug("Exec SQL Command: '{cmd}'", command.CommandText);
            var reader = SqlCommandUtils.FetchEntries(command);
            var primaryKeys = new List<PrimaryKey>();
            // All rows are read inside the try, so the whole result is consumed before the finally
            // closes the connection.
            foreach (var row in reader)
            {
                // Only the first value in a row is used as the key; a warning is logged for every
                // row that has more values.
                if (row.Count > 1)
                {
                    _logger.Warning(
                        "Found more than one primary key in table '{table}'. Multiple primary keys are not supported, only the first key is used, all others are ignored.",
                        access.DataSource.TableName);
                }

                var pKeyEntry = row.First();
                // Rows with a null key are logged and skipped, so the list can be shorter than the
                // result.
                if (pKeyEntry.Value == null)
                {
                    _logger.Error(
                        "Null value in PrimaryKey data! Column name '{name}'",
                        pKeyEntry.Key);
                    continue;
                }

                primaryKeys.Add(new PrimaryKey(pKeyEntry.Key, pKeyEntry.Value));
            }

            return primaryKeys;
        }
        finally
        {
            if (_connection.State != ConnectionState.Closed)
            {
                _connection.Close();
            }
        }
    }

    public override DataTable SelectQuery(TableAccessDefinition access)
    {
        var table = new DataTable();
        if (access.DataSource.TableName == "")
        {
            return table;
        }

        var tName = access.DataSource.TableName;
        var adapterIsNew = false;
        try
        {
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }

            if (_adapter is null)
            {
                adapterIsNew = true;
                _adapter = new SqlDataAdapter();
            }

            // The select command is rebuilt on every call, while write commands built earlier on
            // the adapter are kept.
            _adapter.SelectCommand = _builder.BuildSelectCommand(access);
            _adapter.SelectCommand.Connection = _connection;

            _logger.Debug("Exec SQL Command: '{cmd}'", _adapter.SelectCommand.CommandText);
            var rows = _adapter.Fill(table);
            _logger.Debug("{rows} rows refreshed in DataTable for table '{table}'.", rows, tName);

            // Captions take the alias names of matching source columns; columns with no match keep
            // their default caption.
            foreach (DataColumn col in table.Columns)
            {
                var colDef = access.DataSource.Columns.FirstOrDefault(p => p.ColumnName == col.ColumnName);
                if (colDef != null)
                {
                    col.Caption = colDef.AliasName;
                }
            }

            // Set DataTable meta-data coming from DataSources & DataBase.
            table.Namespace = access.DataSource.TableSchema;
            // The Namespace and TableName set here are what the adapter builders quote as schema
            // and table in INSERT, UPDATE and DELETE.
            table.TableName = tName;
            // The column indexer returns null when no column has that name, which happens when the
            // select did not return the key column.
            var primaryKey = table.Columns[access.DataSource.PrimaryKeyColumnName];
            if (primaryKey == null)
            {
                throw new InvalidOperationException("No PrimaryKey column found in DataTable for Table '" + tName +
                                                    "'");
            }

            try
            {
                // DataTable throws ArgumentException for a primary key whose current values
                // repeat; this is logged with the source name and rethrown as
                // InvalidOperationException.
                table.PrimaryKey = [primaryKey];
            }
            catch (ArgumentException)
            {
                _logger.Error(
                    "The DataSource with the name '{name}' has a PrimaryKey column '{pCol}' which is not unique.",
                    access.DataSource.Name, primaryKey.ColumnName
                );
                throw new InvalidOperationException("The values of the PrimaryKey column are not unique.");
            }

            var schema = access.DataSource.TableSchema;
            primaryKey.AutoIncrement = Utils.IsColumnAutoIncrement(_connection,
                string.IsNullOrWhiteSpace(schema) ? tName : $"{schema}.{tName}", primaryKey.ColumnName);
            // Find the greatest Id in order to set Auto increment
            // Doing this is useful in case we must create new rows in the client (WinForms).
            // This step is MANDATORY to work. In any other case a new row would have an auto increment below
            // the data source context.
            if (primaryKey.AutoIncrement)
            {
                // The seed becomes the largest key plus one and is never below 2: keys 3, 17 and 9
                // give 18, and an empty table gives 2. Each key value goes through
                // Convert.ToInt64.
                var maxKey = 1L;
                foreach (DataRow row in table.Rows)
                {
                    var val = Convert.ToInt64(row[primaryKey.ColumnName]);
                    maxKey = val > maxKey ? val : maxKey;
                }

                primaryKey.AutoIncrementSeed = ++maxKey;
            }

            // Set commands only if it comes from SELECT command, new added tables are read-only.
            if (adapterIsNew && !access.DataSource.IsReadOnly)
            {
                // Write commands are built only alongside a new adapter, so they follow the table
                // shape of the first SelectQuery. If the first select is for a read-only source,
                // the adapter never gets write commands from this path.
                _adapter.InsertCommand = _builder.BuildAdapterInsertCommand(table);
                _adapter.UpdateCommand = _builder.BuildAdapterUpdateCommand(table);
                _adapter.DeleteCommand = _builder.BuildAdapterDeleteCommand(table);

                _adapter.InsertCommand.Connection = _connection;
                _adapter.UpdateCommand.Connection = _connection;
                _adapter.DeleteCommand.Connection = _connection;
            }
        }
        finally
        {
            if (_connection.State != ConnectionState.Closed)
            {
                _connection.Close();
            }
        }

        return table;
    }

    public override DataTable GetPrintData(PrimaryKey primaryKey)
    {
        var table = new DataTable();
        var tmpAccess = new TableAccessDefinition(_dataSource, true)
        {
            Take = 1,
            Skip = 0
        };
        // BuildFilterCondition returns null when the key's name matches no source column; the
        // error is logged and an empty table is returned.
        var filter = primaryKey.BuildFilterCondition(_dataSource.Columns);
        if (filter == null)
        {
            _logger.Error(
                "Column {0} not found", primaryKey.Name);
            return table;
        }

        tmpAccess.FilterConditions.Add(filter.Value.Key, filter.Value.Value);
        if (tmpAccess.DataSource.TableName == "")
        {
            return table;
        }

        // The one-row select goes through SelectQuery, so this call may be the one that creates
        // the adapter and its write commands.
        return SelectQuery(tmpAccess);
    }

    public override int UpdateQuery(DataTable changes)
    {
        // Without an earlier select, the write commands are built from the changes table itself.
        // That table then needs a primary key, a TableName and, for a schema, its Namespace, and
        // the builders throw InvalidOperationException when the key is missing.
        if (_adapter is null)
        {
            _adapter = new SqlDataAdapter();
            _adapter.InsertCommand = _builder.BuildAdapterInsertCommand(changes);
            _adapter.UpdateCommand = _builder.BuildAdapterUpdateCommand(changes);
            _adapter.DeleteCommand = _builder.BuildAdapterDeleteCommand(changes);
            _adapter.InsertCommand.Connection = _connection;
            _adapter.UpdateCommand.Connection = _connection;
            _adapter.DeleteCommand.Connection = _connection;
        }

        try
        {
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }

            var addedRows = 0;
            var modifiedRows = 0;
            var deletedRows = 0;
            // The counts only decide which command texts are logged; Unchanged and Detached rows
            // are not counted.
            foreach (DataRow row in changes.Rows)
            {
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        addedRows++;
                        break;
                    case DataRowState.Deleted:
                        deletedRows++;
                        break;
                    case DataRowState.Modified:
                        modifiedRows++;
                        break;
                }
            }

            if (addedRows > 0)
            {
                _logger.Debug("Exec SQL Command: '{cmd}'", _adapter.InsertCommand?.CommandText);
            }

            if (modifiedRows > 0)
            {
                _logger.Debug("Exec SQL Command: '{cmd}'", _adapter.UpdateCommand?.CommandText);
            }

            if (deletedRows > 0)
            {
                _logger.Debug("Exec SQL Command: '{cmd}'", _adapter.DeleteCommand?.CommandText);
            }

            // The adapter sends each added, modified and deleted row through the matching command
            // and returns the number of rows it saved.
            return _adapter.Update(changes);
        }
        finally
        {
            if (_connection.State != ConnectionState.Closed)
            {
                _connection.Close();
            }
        }
    }

    public override int CountRows(TableAccessDefinition access)
    {
        if (access.DataSource.TableName == "")
        {
            return 0;
        }

        try
        {
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }

            using var command = _connection.CreateCommand();
            // The command comes from the shared connection, so BuildCountCommand only has to set
            // its text and filter parameters.
            _builder.BuildCountCommand(command, access);
            _logger.Debug("Exec SQL Command: '{cmd}'", command.CommandText);
            return (int)command.ExecuteScalar()!;
        }
        finally
        {
            if (_connection.State != ConnectionState.Closed)
            {
                _connection.Close();
            }
        }
    }

    public override void Dispose()
    {
        // The adapter is disposed only if one was created; the connection is always disposed.
        _adapter?.Dispose();
        _connection.Dispose();
        GC.SuppressFinalize(this);
    }
}
