/*
 * Extension methods that run a command and turn its result rows into a list: objects of T built by
 * SqlDataParser, strings from the first column, or dictionaries keyed by column name. The two
 * SqlCommand readers open a closed connection themselves and close it when the reader is disposed,
 * while FetchEntries expects the caller to manage the connection.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace solreVex.ProductionData.SqlServerShared
{
  public static class SqlCommandUtils
  {
    /// <summary>
    /// One parser per reader, so its cached schema and property list serve every row of that
    /// result.
    /// </summary>
    private static SqlDataParser<T> GetRowParser<T>( this SqlDataReader reader ) where T:new()
    {
      return new SqlDataParser<T>( reader );
    }
    
    /// <summary>
    /// Executes the command, then converts items from this dataset into a list of items T,
    /// reusing a delegate to map their values.
    /// </summary>
    public static List<T> ReadData<T>( this SqlCommand cmd ) where T : new()
    {
      // Because of CloseConnection below, the connection is closed after the read even if it was
      // already open on entry.
      if ( cmd.Connection.State == ConnectionState.Closed )
      {
        cmd.Connection.Open();
      }
      
      using ( var reader = cmd.ExecuteReader( CommandBehavior.CloseConnection ) )
      {
        // An empty result never calls Parse and returns an empty list.
        var parse = reader.GetRowParser<T>();
        var items = new List<T>();
        
        while ( reader.Read() )
        {
          items.Add( parse.Parse() );
        }
        
        return items;
      }
    }

    public static List<string> ReadStringData( this SqlCommand cmd )
    {
      if ( cmd.Connection.State == ConnectionState.Closed )
      {
        cmd.Connection.Open();
      }
      
      using ( var reader = cmd.ExecuteReader( CommandBehavior.CloseConnection ) )
      {
        var items = new List<string>();
        
        while ( reader.Read() )
        {
          // Only the first column is read; a NULL there throws instead of adding null.
          items.Add( reader.GetString( 0 ) );
        }
        
        return items;
      }
    }

    public static List<Dictionary<string, object>> FetchEntries(this DbCommand cmd)
    {
      // Default behavior: the connection must already be open and stays open afterwards.
      using var reader = cmd.ExecuteReader();

      var entries = new List<Dictionary<string, object>>();
      
      while (reader.Read())
      {
        var entry = new Dictionary<string, object>();
        
        for (var colIdx = 0; colIdx < reader.FieldCount; colIdx++)
        {
          var colName = reader.GetName(colIdx);
          // DBNull becomes null; when two columns share a name, the later one overwrites the
          // earlier.
          entry[colName] = reader.IsDBNull(colIdx) ? null : reader.GetValue(colIdx);
        }
        
        entries.Add(entry);
      }
      return entries;
    }
  }
}
