using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Linq;
using solreVex.Shared.Models;
using Microsoft.SqlServer.Management.SqlParser.Parser;
using Serilog;

namespace solreVex.ProductionData.SqlServerShared
{
  public static class Utils
  {
    /// <summary>
    /// Maps INFORMATION_SCHEMA DATA_TYPE names to CLR types. Any name not listed throws, which
    /// aborts GetColumnDefinitions for the whole table.
    /// </summary>
    private static System.Type SqlTypeToSystemType(string type)
    {
      switch (type)
      {
        case "bigint": return typeof(long);
        case "binary":
        case "image":
        // timestamp is SQL Server's binary rowversion, not a date, so it maps to byte[].
        case "timestamp":
        case "varbinary":
          return typeof(byte[]);
        case "bit": return typeof(bool);
        case "nchar":
        case "ntext":
        case "xml":
        case "varchar":
        case "text":
        case "char":
        case "nvarchar":
          return typeof(string);
        case "datetime2":
        case "date":
        case "datetime":
        case "smalldatetime":
          return typeof(System.DateTime);
        case "time": return typeof(System.TimeSpan);
        case "datetimeoffset": return typeof(System.DateTimeOffset);
        case "money":
        case "smallmoney":
        case "decimal":
        case "numeric":
          return typeof(decimal);
        // SQL real is 4 bytes wide, so it maps to float. SQL float defaults to 8 bytes, so it maps
        // to double.
        case "real":
          return typeof(float);
        case "float":  return typeof(double);
        case "uniqueidentifier":  return typeof(System.Guid);
        case "int":  return typeof(int);
        case "smallint":  return typeof(short);
        case "tinyint":  return typeof(byte);
        default:
          throw new System.ArgumentOutOfRangeException( nameof(type), type, null );
      }
    }

    /// <summary>
    /// The property names must equal the aliases in the query, because SqlDataParser matches
    /// columns by name and throws on a missing one.
    /// </summary>
    private class ColDefDto
    {
      public string ColumnName { get; set; } = "";
      public string IsNullable { get; set; } = "YES";
      public string ColumnTypeName { get; set; } = "";
      /// <summary>
      /// CHARACTER_MAXIMUM_LENGTH is NULL for non-character types and -1 for (max) types.
      /// </summary>
      public int? MaxLength { get; set; }
    }

    public static List<ColumnDefinition> GetColumnDefinitions(SqlConnection connection, string schemaName, string tableName )
    {
      if (connection.State != ConnectionState.Open)
      {
        connection.Open();
      }
      
      using var cmd = new SqlCommand(
        "SELECT \r\n" +
            "    INFO.COLUMN_NAME as ColumnName, \r\n" +
            "    INFO.CHARACTER_MAXIMUM_LENGTH as MaxLength, \r\n" +
            "    INFO.IS_NULLABLE as IsNullable, \r\n" +
            "    INFO.DATA_TYPE as ColumnTypeName\r\n" +
        "FROM INFORMATION_SCHEMA.COLUMNS AS INFO\r\n" +
        "WHERE INFO.TABLE_NAME = @tableName AND INFO.TABLE_SCHEMA = @schemaName", 
        connection );
      cmd.Parameters.AddWithValue("@tableName", tableName);
      cmd.Parameters.AddWithValue("@schemaName", schemaName);
      // ReadData closes the connection when it finishes, so the connection opened above is closed
      // again on return.
      var columns = cmd.ReadData<ColDefDto>();
      var result = new List<ColumnDefinition>();
      foreach (var col in columns)
      {
        var type = SqlTypeToSystemType( col.ColumnTypeName );
        var colDef = new ColumnDefinition
        {
          EntityName = tableName,
          ColumnName = col.ColumnName,
          ColumnTypeName = type.FullName!,
          MaxLength = col.MaxLength,
          IsRequired = col.IsNullable != "YES"
        };
        result.Add( colDef );
      }
      return result;
    }
    
    public static List<string> GetObjects(SqlConnection connection, string schemaName)
    {
      if (connection.State != ConnectionState.Open)
      {
        connection.Open();
      }

      // 'U' selects user tables and 'V' selects views. An unknown schema makes schema_id return
      // NULL, so the result is an empty list.
      var cmd = new SqlCommand("SELECT name FROM sys.objects\r\n" +
                                     "WHERE type in ('U', 'V') AND schema_id = schema_id(@schemaName) \r\n" +
                                     "ORDER BY name;", connection);
      cmd.Parameters.AddWithValue("@schemaName", schemaName);
      return cmd.ReadStringData();
    }

    public static List<string> GetSchemas( SqlConnection connection )
    {
      if (connection.State != ConnectionState.Open)
      {
        connection.Open();
      }
      
      using var cmd = new SqlCommand("SELECT INFO.SCHEMA_NAME\r\n" +
        "FROM INFORMATION_SCHEMA.SCHEMATA AS INFO\r\n" +
        "ORDER BY INFO.SCHEMA_NAME ASC", connection);
      return cmd.ReadStringData();
    }
    
    /// <summary>
    /// Throws on any parse error, listing all messages. The optional checks then reject scripts
    /// that do not have exactly one top-level child, or that contain certain keywords.
    /// </summary>
    public static void ValidateSqlCommand(string cmd, bool validateBatchCount = false, bool deleteAllowed = true, bool orderAllowed = true)
    {
      ParseResult pr = Microsoft.SqlServer.Management.SqlParser.Parser.Parser.Parse(cmd);
      if (pr.Errors.Any())
      {
        var errors = pr.Errors.Select(e => e.Message).ToList();
        throw new SqlParseException("Invalid SQL query.", errors);
      }


      if (validateBatchCount && pr.Script.Children.Count() != 1)
      {
        throw new System.InvalidOperationException("SQL query resulted in more then one instruction.");
      }

      if (!deleteAllowed)
      {
        // Every token in the script is checked, so DELETE or DROP anywhere rejects the script,
        // including inside a subquery.
        if (pr.Script.Tokens.Any(p => IsToken(p.Id, Tokens.TOKEN_DELETE) || IsToken(p.Id, Tokens.TOKEN_DROP)))
        {
          throw new System.InvalidOperationException("Unsupported delete/drop statement in SQL query.");
        }
      }

      if (!orderAllowed)
      {
        if (pr.Script.Tokens.Any(p => IsToken(p.Id, Tokens.TOKEN_ORDER)))
        {
          throw new System.InvalidOperationException("Unsupported order statement in SQL query.");
        }
      }
    }

    private static bool IsToken( int id, Tokens token )
    {
      // Ids at or above LAST_TOKEN never match a keyword.
      if (id >= (int)Tokens.LAST_TOKEN)
      {
        return false;
      }
      return id == (int)token;
    }
    
    public static bool IsColumnAutoIncrement(SqlConnection connection, string tableName, string columnName)
    {
      // The table name may be schema-qualified. If the table or column is not found,
      // columnproperty yields NULL, which counts as not an identity column.
      using var cmd = new SqlCommand("SELECT columnproperty(object_id(@tableName), @columnName, 'IsIdentity')", connection );
      {
        cmd.Parameters.AddWithValue("@tableName", tableName);
        cmd.Parameters.AddWithValue("@columnName", columnName);
        
        try
        {
          if ( connection.State == ConnectionState.Closed )
          {
            connection.Open();
          }
          var val = cmd.ExecuteScalar();
          var isIdentity = val == null || val is System.DBNull ? 0 : (int)val;
          
          return isIdentity == 1;
        }
        finally
        {
          // The connection is closed even if the caller passed it in open. In ExecuteSelectQuery
          // this must stay the last database call.
          if ( connection.State == ConnectionState.Open )
          {
            connection.Close();
          }
        }
      }
    }

    public static DataTable ExecuteSelectQuery(SqlConnection connection, TableAccessDefinition access, string selectCommand, ILogger? logger = null)
    {
      var data = new DataTable();
      
      // Check if data source exists at all
      if (access.DataSource.TableName == "")
      {
        return data;
      }
      var tableName = access.DataSource.TableName;
      
      try
      {
        // Ensure that the connection is open for executing the query
        if (connection.State != ConnectionState.Open)
        {
          connection.Open();
        }

        // Create query and set alias names for the columns
        var adp = new SqlDataAdapter();
        adp.SelectCommand = new SqlCommand(selectCommand, connection );
        adp.SelectCommand.Connection = connection;
        
        logger?.Debug("Exec SQL Command: '{cmd}'", adp.SelectCommand.CommandText);
        
        var rowCount = adp.Fill(data);
        
        logger?.Debug("{rows} rows refreshed in DataTable for table '{table}'.", rowCount, tableName);
        
        foreach (DataColumn col in data.Columns)
        {
          var dataSrcColDef = access.DataSource.Columns.FirstOrDefault(p => p.ColumnName == col.ColumnName);
          if (dataSrcColDef != null)
          {
            // Columns with no matching definition keep their column name as caption.
            col.Caption = dataSrcColDef.AliasName;
          }
        }

        // Update table with schema/table information
        data.Namespace = access.DataSource.TableSchema;
        data.TableName = tableName;
        
        // Select PrimaryKey Column
        var primaryKeyColumn = data.Columns[access.DataSource.PrimaryKeyColumnName];
        if (primaryKeyColumn == null)
        {
          throw new System.InvalidOperationException(
            "No PrimaryKey column found in DataTable for Table '" + tableName + "'");
        }

        // Set PrimaryKey column, this can fail if there are multiple rows with the same key
        try
        {
          data.PrimaryKey = new[] { primaryKeyColumn };
        }
        catch (System.ArgumentException)
        {
          logger?.Error("The DataSource with the name '{name}' has a PrimaryKey column '{pCol}' which is not unique.",
            access.DataSource.Name, primaryKeyColumn.ColumnName);
          throw new System.InvalidOperationException("The values of the PrimaryKey column are not unique.");
        }

        // Check if PrimaryKey column is auto increment
        var schema = access.DataSource.TableSchema;
        // This call closes the connection, so no query can follow it here.
        primaryKeyColumn.AutoIncrement = IsColumnAutoIncrement( connection,
          string.IsNullOrWhiteSpace( schema ) ? tableName : $"{schema}.{tableName}", primaryKeyColumn.ColumnName );

        // If the column is defined as AutoIncrement, then set it to the proper AutoIncrementSeed - otherwise it will
        // generate duplicate keys
        if (primaryKeyColumn.AutoIncrement)
        {
          // The seed is the largest key plus 1, with a floor of 1. Keys 3, 7, 5 give seed 8, and
          // an empty table gives seed 2.
          var id = 1L;
          foreach (DataRow row in data.Rows)
          {
            var rowId = System.Convert.ToInt64( row[primaryKeyColumn.ColumnName] );
            id = rowId > id ? rowId : id;
          }

          // Set the primary key column AutoIncrementSeed (take the larges value in the database + 1)
          primaryKeyColumn.AutoIncrementSeed = (id + 1);
        }

      }
      finally
      {
        // Make sure to close any open connections
        if (connection.State != ConnectionState.Closed)
        {
          // Closes the connection even if it was open on entry.
          connection.Close();
        }
      }

      return data;
    }
  }
}
