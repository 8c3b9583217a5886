/*
 * Maps the current row of a SqlDataReader onto a new T by matching each public instance property
 * name to a column name. The column schema and the property list are loaded on the first Parse
 * call and reused for later rows, so one instance serves one reader and is called once per
 * successful Read.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Reflection;
using Microsoft.Data.SqlClient;

namespace solreVex.ProductionData.SqlServerShared
{
  public sealed class SqlDataParser<T> where T : new()
  {
    private readonly SqlDataReader _reader;
    /// <summary>
    /// Null until the first Parse call.
    /// </summary>
    private ReadOnlyCollection<DbColumn>? _schema;
    private PropertyInfo[]? _props;

    public SqlDataParser( SqlDataReader reader )
    {
      _reader = reader;
    }

    public T Parse()
    {
      if ( _schema == null )
      {
        _schema = _reader.GetColumnSchema();
      }
      
      // reflect any properties on the given class, these will be contructed into an object by parsing
      if ( _props == null )
      {
        _props = typeof(T).GetProperties( BindingFlags.Public | BindingFlags.Instance );
      }
      
      // construct a new result
      T result = new T();
      
      // go through properties
      foreach ( PropertyInfo property in _props )
      {
        var colName   = property.Name;
        var colType   = property.PropertyType;

        int colIndex = -1;
        // String != makes the match exact and case-sensitive: property "Id" won't match column
        // "ID". With duplicate column names the first ordinal wins.
        foreach ( var schemaCol in _schema )
        {
          if ( schemaCol.ColumnName != colName )
          {
            continue;
          }

          colIndex = schemaCol.ColumnOrdinal!.Value;
          break;
        }

        // Every public property needs a matching column, or the whole row fails.
        if ( colIndex < 0 )
        {
          throw new InvalidOperationException( $"Column ordinal could not be found for '{colName}'." );
        }
        
        var value = _reader.GetValue( colIndex );
        if ( value.GetType() != typeof(DBNull) )
        {
          // For an int? property the target is int, so a column value of 5 converts to int; a
          // nullable type itself can't be passed to Convert.ChangeType.
          Type? nullableType = Nullable.GetUnderlyingType( colType ) ?? colType;
          property.SetValue( result, Convert.ChangeType( value, nullableType ) );
        }
        else
        {
          // For a non-nullable value-type property, reflection stores its default, such as 0.
          property.SetValue( result, null );
        }
      }

      return result;
    }

  }


}
