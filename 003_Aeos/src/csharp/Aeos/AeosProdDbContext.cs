using System.Data;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using solreVex.Shared;
using solreVex.Shared.Models;
using solreVex.Shared.Utils;
using solreVex.ProductionData.SqlServerShared;
using Microsoft.Data.SqlClient;
using Serilog;

#nullable enable
namespace solreVex.ProductionData.Aeos;

/// <summary>
/// Exposes the AEOS carrier table as a single object. It adds free fields, badge, picture,
/// department and contact columns on top of the carrier columns, and writes free-field changes back
/// through the [dbo].[import] table.
/// </summary>
public class AeosProdDbContext: ProductionDbContext
{
    private readonly ILogger _logger;
    private readonly SqlConnection _connection;
    private readonly DataSource _dataSource;
    private readonly SqlCommandBuilder _commandBuilder = new();
    public const string SCHEMA_NAME = "dbo";
    public const string TABLE_CARRIER = "carrier";
    public const string TABLE_CONTACT = "contact";
    public const string TABLE_DEPARTMENT = "department";
    public const string TABLE_BADGENUMBER = "badge";
    public const string TABLE_PICTURE = "picture";
    public const string TABLE_FREEFIELD = "freefield";
    public const string PRIMARY_KEY = "objectid";
    public const string COL_DEPARTEMENT = "departement";
    public const string COL_PICTURE = "picture";
    public const string COL_CONTACT_TITLE = "contact_title";
    public const string COL_CONTACT_INITIALS = "contact_initials";
    public const string COL_CONTACT_LASTNAME = "contact_lastname";
    public const string COL_CONTACT_PHONE = "contact_phonenumber";
    public const string COL_CONTACT_EMAIL = "contact_email";
    public const string COL_BADGENUMBER = "badgenumber";
    /// <summary>
    /// Marks free-field columns. GetColumns adds it, SelectQuery re-adds it to result keys,
    /// GetFreeFieldData strips it before matching definition names, and UpdateQuery selects columns
    /// by it.
    /// </summary>
    private const string FREE_FIELD_PREFIX = "_FF_";
    private string? _printerColumnName;
    private string? _layoutColumnName;
    
    /// <summary>
    /// Columns that must always be selected
    /// </summary>
    public static string[] RequiredColumns { get; } = [ PRIMARY_KEY, "carriertype", "ctype", "personnelnr" ];
    
    /// <summary>
    /// Regex that will validate where statements
    /// </summary>
    /// <example>LastName;Skywalker|FirstName;Anakin</example>
    private static readonly Regex WhereStatementRegex = new(@"(([\w\d -\.]+);([\w\d -\.]+)\|*)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private readonly ColumnDefinition? _colBadge;
    private readonly ColumnDefinition? _colDepartment;
    private readonly ColumnDefinition? _colPicture;
    private readonly ColumnDefinition? _colContactTitle;
    private readonly ColumnDefinition? _colContactInitials;
    private readonly ColumnDefinition? _colContactLastname;
    private readonly ColumnDefinition? _colContactPhone;
    private readonly ColumnDefinition? _colContactEmail;

    // set when performing select queries (count & read)
    private bool _includeBadge;
    private bool _includeDepartment;
    private bool _includePicture;
    private bool _includeContactTitle;
    private bool _includeContactInitials;
    private bool _includeContactLastname;
    private bool _includeContactPhone;
    private bool _includeContactEmail;
   
    public AeosProdDbContext(DataSource dataSource): base(dataSource.DataConnection)
    {
        _dataSource = dataSource;
        _logger = Log.ForContext<AeosProdDbContext>();
        _connection = new SqlConnection(Connection.ConnectionString);

        // With no configured columns, every _col field stays null, so UpdateIncludes turns all
        // optional joins off.
        if (_dataSource.Columns.Count != 0)
        {
            // extract column definitions we're interested in
            _colBadge = _dataSource.GetColumn(columnName: COL_BADGENUMBER);
            _colDepartment = _dataSource.GetColumn(columnName: COL_DEPARTEMENT);
            _colPicture = _dataSource.GetColumn(columnName: COL_PICTURE);
            _colContactTitle = _dataSource.GetColumn(columnName: COL_CONTACT_TITLE, entityName: TABLE_CONTACT);
            _colContactInitials = _dataSource.GetColumn(columnName: COL_CONTACT_INITIALS, entityName: TABLE_CONTACT);
            _colContactLastname = _dataSource.GetColumn(columnName: COL_CONTACT_LASTNAME, entityName: TABLE_CONTACT);
            _colContactPhone = _dataSource.GetColumn(columnName: COL_CONTACT_PHONE, entityName: TABLE_CONTACT);
            _colContactEmail = _dataSource.GetColumn(columnName: COL_CONTACT_EMAIL, entityName: TABLE_CONTACT);
        }
    }

    private string? GetPrinterColumnName()
    {
        // FirstOrDefault("") stores an empty string, not null, when no printer column exists. The
        // cache is therefore set on the first call and never looked up again.
        _printerColumnName ??= _dataSource.Columns
            .Where(p => p.EntityName == TABLE_FREEFIELD && p.Function == ColumnFunction.Printer)
            .Select(p => p.ColumnName)
            .FirstOrDefault("");
        return _printerColumnName;
    }

    private string? GetLayoutColumnName()
    {
        _layoutColumnName ??= _dataSource.Columns
            .Where(p => p.EntityName == TABLE_FREEFIELD && p.Function == ColumnFunction.Layout)
            .Select(p => p.ColumnName)
            .FirstOrDefault("");
        return _layoutColumnName;
    }

    private void UpdateIncludes(TableAccessDefinition access)
    {
        // An optional column is selected only if it exists in the data source and is not ignored.
        // It must also be visible, unless the access asks for hidden columns.
        _includeBadge = _colBadge != null && !_colBadge.Ignore && (access.IncludeHiddenColumns || !_colBadge.IsHidden);
        _includeDepartment = _colDepartment != null && !_colDepartment.Ignore && (access.IncludeHiddenColumns || !_colDepartment.IsHidden);
        _includePicture = _colPicture != null && !_colPicture.Ignore && (access.IncludeHiddenColumns || !_colPicture.IsHidden);
        _includeContactTitle = _colContactTitle != null && !_colContactTitle.Ignore && (access.IncludeHiddenColumns || !_colContactTitle.IsHidden);
        _includeContactInitials = _colContactInitials != null && !_colContactInitials.Ignore && (access.IncludeHiddenColumns || !_colContactInitials.IsHidden);
        _includeContactLastname = _colContactLastname != null && !_colContactLastname.Ignore && (access.IncludeHiddenColumns || !_colContactLastname.IsHidden);
        _includeContactPhone = _colContactPhone != null && !_colContactPhone.Ignore && (access.IncludeHiddenColumns || !_colContactPhone.IsHidden);
        _includeContactEmail = _colContactEmail != null && !_colContactEmail.Ignore && (access.IncludeHiddenColumns || !_colContactEmail.IsHidden);
    }
    
    /// <summary>
    /// The tableName and schemaName arguments are not used; columns always come from dbo.carrier.
    /// </summary>
    public override List<ColumnDefinition> GetColumns(string tableName, string schemaName)
    {
        if (_connection.State != ConnectionState.Open)
        {
            _connection.Open();
        }
        // load columns
        var columns = Utils.GetColumnDefinitions(_connection, SCHEMA_NAME, TABLE_CARRIER);
        // add free fields
        foreach (var colName in GetFreeFields())
        {
            columns.Add(new ColumnDefinition
            {
                ColumnName = $"{FREE_FIELD_PREFIX}{colName}",
                EntityName = TABLE_FREEFIELD,
                ColumnTypeName = typeof(string).FullName ?? "",
                IsPrimaryKey = colName == PRIMARY_KEY,
            });
        }
        // add badgenumber as column
        columns.Add(new ColumnDefinition
        {
            ColumnName = COL_BADGENUMBER,
            EntityName = TABLE_BADGENUMBER,
            ColumnTypeName = typeof(string).FullName ?? "",
            Ignore = true
        });
        // add picture as column
        columns.Add(new ColumnDefinition
        {
            ColumnName = COL_PICTURE,
            EntityName = TABLE_PICTURE,
            ColumnTypeName = typeof(byte[]).FullName ?? "",
            Ignore = true
        });
        // add departement as column
        columns.Add(new ColumnDefinition
        {
            ColumnName = COL_DEPARTEMENT,
            EntityName = TABLE_DEPARTMENT,
            ColumnTypeName = typeof(string).FullName ?? "",
            Ignore = true
        });
        // add contact columns
        columns.Add(new ColumnDefinition
        {
            ColumnName = COL_CONTACT_TITLE,
            EntityName = TABLE_CONTACT,
            ColumnTypeName = typeof(string).FullName ?? "",
            Ignore = true
        });
        columns.Add(new ColumnDefinition
        {
            ColumnName = COL_CONTACT_INITIALS,
            EntityName = TABLE_CONTACT,
            ColumnTypeName = typeof(string).FullName ?? "",
            Ignore = true
        });
        columns.Add(new ColumnDefinition
        {
            ColumnName = COL_CONTACT_LASTNAME,
            EntityName = TABLE_CONTACT,
            ColumnTypeName = typeof(string).FullName ?? "",
            Ignore = true
        });
        columns.Add(new ColumnDefinition
        {
            ColumnName = COL_CONTACT_PHONE,
            EntityName = TABLE_CONTACT,
            ColumnTypeName = typeof(string).FullName ?? "",
            Ignore = true
        });
        columns.Add(new ColumnDefinition
        {
            ColumnName = COL_CONTACT_EMAIL,
            EntityName = TABLE_CONTACT,
            ColumnTypeName = typeof(string).FullName ?? "",
            Ignore = true
        });
        // return all columns ordered by name
        return columns.OrderBy(p => p.ColumnName).ToList();
    }

    private List<string> GetFreeFields()
    {
        if (_connection.State != ConnectionState.Open)
        {
            _connection.Open();
        }
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = "SELECT Name FROM dbo.freefielddefinition";
        using var reader = cmd.ExecuteReader();
        var names = new List<string>();
        while (reader.Read())
        {
            names.Add(reader.GetString(0));
        }
        // Closes the connection even though GetColumns opened it. Every other method reopens on
        // demand.
        _connection.Close();
        return names;
    }

    public override List<string> GetObjects(string schemaName)
    {
        return [
            TABLE_CARRIER
        ];
    }

    public override List<string> GetSchemas()
    {
        return [
            SCHEMA_NAME
        ];
    }

    /// <summary>
    /// The access argument is not used. Only carriers with at least one free-field assignment can
    /// appear, because of the inner join.
    /// </summary>
    public override IReadOnlyList<PrimaryKey> SelectKeys(TableAccessDefinition access, string sqlWhereStatement = "")
    {
        using var cmd = _connection.CreateCommand();
        // DISTINCT collapses the one-row-per-assignment join to one row per carrier. WHERE 1=1
        // lets every condition below start with AND.
        cmd.CommandText = @"SELECT DISTINCT [f].[carrierobjectid] AS [objectid]
FROM [dbo].[freefieldassignment] AS [f]
INNER JOIN [dbo].[freefielddefinition] AS [f0] ON [f].[freefieldobjectid] = [f0].[objectid]
WHERE 1=1";

        // add where statement if provided
        if (!string.IsNullOrEmpty(sqlWhereStatement))
        {
            // IsMatch is unanchored, so one "name;value" pair anywhere passes. Each pair is still
            // split and checked below.
            if (!WhereStatementRegex.IsMatch(sqlWhereStatement))
            {
                throw new InvalidOperationException("The where statement is invalid.");
            }
            var whereStatements = sqlWhereStatement.Split('|', StringSplitOptions.RemoveEmptyEntries);
            for(var i = 0; i < whereStatements.Length; i++)
            {
                // "LastName;Skywalker|FirstName;Anakin" gives two subqueries with @n0='LastName',
                // @v0='Skywalker', @n1='FirstName', @v1='Anakin'. A carrier must satisfy all of
                // them. Parts after a second ';' are dropped.
                var splitWhere = whereStatements[i].Split(';');
                if (splitWhere.Length < 2)
                {
                    throw new InvalidOperationException("The where statement is invalid.");
                }
                cmd.CommandText += $" AND [f].[carrierobjectid] IN (SELECT [a].[carrierobjectid] FROM [dbo].[freefieldassignment] AS [a] INNER JOIN [dbo].[freefielddefinition] AS [d] ON [a].[freefieldobjectid] = [d].[objectid] WHERE [d].[name] = @n{i} AND [a].[value] = @v{i})";
                cmd.Parameters.AddWithValue($"@n{i}", splitWhere[0]);
                cmd.Parameters.AddWithValue($"@v{i}", splitWhere[1]);
            }
        }
        
        Utils.ValidateSqlCommand(cmd.CommandText);
        
        if (_connection.State != ConnectionState.Open)
        {
            _connection.Open();
        }

        _logger.Debug("Execute SQL statement: '{sql}'", cmd.CommandText);
        
        using var reader = cmd.ExecuteReader();
        var keys = new List<PrimaryKey>();
        while (reader.Read())
        {
            // read object id
            var objectId = reader.GetInt64(0);
            keys.Add(new PrimaryKey(PRIMARY_KEY, objectId));
        }
        return keys;
    }

    public override int CountRows(TableAccessDefinition access)
    {
        UpdateIncludes(access);
        // The count statement uses access.DataSource.TableName, but the optional joins refer to
        // [carrier]. It therefore only works when that table is carrier.
        using var cmd = BuildCountCommand(access);
        if (_connection.State != ConnectionState.Open)
        {
            _connection.Open();
        }
        cmd.Connection = _connection;
        // COUNT(*) returns int, so the unboxing cast matches; COUNT_BIG would make it throw.
        return (int)(cmd.ExecuteScalar() ?? 0);
    }
    
    public override DataTable SelectQuery(TableAccessDefinition access)
    {
        UpdateIncludes(access);
        // The command has no connection yet; GetEntitiesAsDictionaries attaches _connection.
        using var mainCmd = BuildSelectCommand(access);
        // retrieve all existing carriers
        var carriers = GetEntitiesAsDictionaries(mainCmd);
        // extract objectId's from resulting carriers
        var objectIds = new List<long>();
        foreach (var carrier in carriers)
        {
            // Needs objectid in every row as bigint. BuildColumnSelector always includes it
            // through RequiredColumns, or through [carrier].* when no carrier columns are
            // configured.
            objectIds.Add((long)carrier[PRIMARY_KEY]);
        }

        // Get names of free fields that are not hidden or ignored
        var freeFieldNames = GetFreeFieldNames();

        // retrieve all free field data for carriers returned above
        var freeFieldData = GetFreeFieldData(objectIds, freeFieldNames);
        
        // update carriers with free field data; assumption here is that all free fields are actually strings.
        // the first column in the query is the objectId; archive it, get carrier from dictionary, and then 
        // append retrieved free fields as additional columns to that carrier
        foreach (var carrier in carriers)
        {
            var objectId = (long)carrier[PRIMARY_KEY];
            // With no visible free fields, or no carriers, the dictionary is empty and free-field
            // columns are not added at all.
            if (freeFieldData.Count > 0)
            {
                // retrieve free field data for this carrier
                if (!freeFieldData.TryGetValue(objectId, out var ffValues))
                {
                    // No values of these free fields are assigned to this carrier; it still gets its other columns
                    ffValues = [];
                }
                // here the carriers are updated with the values from free fields
                foreach (var (key, value) in ffValues)
                {
                    // Adds the prefix back so keys match the column names produced by GetColumns.
                    // Carriers lacking an assignment simply lack that key.
                    carrier[$"{FREE_FIELD_PREFIX}{key}"] = value!;
                }
            }

            if (_includeBadge)
            {
                // One extra query per carrier. It overwrites the badgenumber read through the join
                // with the TOP(1) active badge.
                carrier[COL_BADGENUMBER] = GetBadgeNumber(objectId);
            }

            if (_includePicture)
            {
                // Replaces the full picture selected by the join with the thumbnail.
                carrier[COL_PICTURE] = GetThumbnail(objectId)!;
            }

            if (_includeDepartment)
            {
                // Stored under "departement", a different key from the [department] alias selected
                // in BuildColumnSelector.
                carrier[COL_DEPARTEMENT] = GetDepartment(objectId);
            }
        }
        
        // build datatable
        return DataTableUtils.BuildDataTable(access, carriers);
    }

    private string GetBadgeNumber(long id)
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = @"SELECT TOP(1) [t0].[badgenumber]
FROM [dbo].[tokenassignment] AS [t]
INNER JOIN [dbo].[token] AS [t0] ON [t].[identifierobjectid] = [t0].[objectid]
WHERE [t].[carrierobjectid] = @objectId AND [t].[withdrawn] = CAST(0 AS bit)";
        cmd.Parameters.AddWithValue("@objectId", id);
        if (_connection.State != ConnectionState.Open)
        {
            _connection.Open();
        }
        var data = cmd.ExecuteScalar();
        // Convert.ToString turns both a missing row (null) and DBNull into "", so a carrier
        // without an active badge gets an empty string.
        return Convert.ToString(data) ?? "";
    }
    
    private string GetDepartment(long id)
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = @"SELECT TOP(1) [d].[name]
FROM [dbo].[carrier] AS [c]
INNER JOIN [dbo].[department] AS [d] ON [c].[departmentobjectid] = [d].[objectid]
WHERE [c].[objectid] = @objectId";
        cmd.Parameters.AddWithValue("@objectId", id);
        if (_connection.State != ConnectionState.Open)
        {
            _connection.Open();
        }
        var data = cmd.ExecuteScalar();
        return Convert.ToString(data) ?? "";
    }
    
    private byte[]? GetPicture(long id)
    {
        using var pictureCmd = _connection.CreateCommand();
        pictureCmd.CommandText = @"SELECT TOP(1) [p].[picture]
FROM [dbo].[picture] AS [p]
WHERE [p].[carrierobjectid] = @objectId AND [p].[picturetype] = 1";
        pictureCmd.Parameters.AddWithValue("@objectId", id);
        if (_connection.State != ConnectionState.Open)
        {
            _connection.Open();
        }
        var data = pictureCmd.ExecuteScalar();
        // No row or a NULL picture both give null.
        return data as byte[];
    }
    
    private byte[]? GetThumbnail(long id)
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = @"SELECT TOP(1) [p].[thumbnail]
FROM [dbo].[picture] AS [p]
WHERE [p].[carrierobjectid] = @objectId AND [p].[picturetype] = 1";
        cmd.Parameters.AddWithValue("@objectId", id);
        if (_connection.State != ConnectionState.Open)
        {
            _connection.Open();
        }
        var data = cmd.ExecuteScalar();
        return data as byte[];
    }

    private List<string> GetFreeFieldNames()
    {
        // Names keep the prefix here; GetFreeFieldData strips it.
        return _dataSource.Columns
            .Where(p => p.EntityName == TABLE_FREEFIELD)
            .Where(p => p.IsHidden == false && p.Ignore == false)
            .Select(p => p.ColumnName)
            .ToList();
    }
    
    /// <summary>
    /// Retrieves the values of one or more free fields for a set of carrier objectIds
    /// </summary>
    /// <param name="objectIds"></param>
    /// <param name="fieldNames"></param>
    /// <returns></returns>
    private Dictionary<long, Dictionary<string, object?>> GetFreeFieldData(IEnumerable<long> objectIds, List<string> fieldNames)
    {
        // Both lists must be non-empty, otherwise the IN lists below would be "IN ()", which is
        // invalid SQL.
        if(fieldNames.Count < 1 || !objectIds.Any())
        {
            return new Dictionary<long, Dictionary<string, object?>>();
        }
        
        // MIN plus GROUP BY yields one value per carrier and field, even when a field is assigned
        // more than once.
        const string ffQuery = @"SELECT
    f.carrierobjectid as [ObjectId],
    [f0].[name] AS [Name],
    MIN([f].[value]) AS [Value]
FROM [dbo].[freefieldassignment] AS [f]
INNER JOIN [dbo].[freefielddefinition] AS [f0] ON [f].[freefieldobjectid] = [f0].[objectid]
WHERE f.carrierobjectid IN (@objectIds) AND [f0].[name] IN (@fieldNames)
GROUP BY f.carrierobjectid, f0.Name
ORDER BY f.carrierobjectid, f0.Name";
        using var ffCmd = _connection.CreateCommand();
        ffCmd.CommandText = ffQuery;
        // The ids are longs, so they are inlined directly. For ids 3, 7 and 9 this gives "IN
        // (3,7,9)".
        ffCmd.CommandText = ffCmd.CommandText.Replace("@objectIds", string.Join(",", objectIds));
        // free field names are passed as parameters
        var fieldParams = new List<string>();
        for (var i = 0; i < fieldNames.Count; i++)
        {
            var pn = $"@fn{i}";
            fieldParams.Add(pn);
            // "_FF_Shift" becomes "Shift" to match freefielddefinition.name. Replace removes every
            // occurrence, not only the leading one.
            ffCmd.Parameters.AddWithValue(pn, fieldNames[i].Replace(FREE_FIELD_PREFIX, ""));
        }
        // Two names give "IN (@fn0,@fn1)", matching the parameters added above.
        ffCmd.CommandText = ffCmd.CommandText.Replace("@fieldNames", string.Join(",", fieldParams));
        if (_connection.State != ConnectionState.Open)
        {
            _connection.Open();
        }

        // FreeFieldData is filled by the ObjectId, Name and Value aliases in ffQuery.
        var ffData = SqlCommandUtils.ReadData<FreeFieldData>(ffCmd);

        // build a column for each carrier, then update those columns with each carrier's free field value
        var result = new Dictionary<long, Dictionary<string, object?>>();
        foreach (var r in ffData)
        {
            if (!result.ContainsKey(r.ObjectId))
            {
                result[r.ObjectId] = new Dictionary<string, object?>();
            }
            // Keys are the unprefixed names; SelectQuery adds the prefix back.
            result[r.ObjectId][r.Name] = r.Value;
        }
        return result;
    }
    
    public override DataTable GetPrintData(PrimaryKey primaryKey)
    {
        // build access for printing; we only want the first record, and we don't want to skip any
        var access = new TableAccessDefinition(_dataSource, true)
        {
            Take = 1,
            Skip = 0
        };
        // set filter based on primary key passed. Column names vary, so get actual column name from available columns
        var colName = primaryKey.BuildFilterCondition(_dataSource.Columns);
        // BuildFilterCondition gives no value when the key's column is not among the data source
        // columns. An empty table is returned instead of querying.
        if (!colName.HasValue)
        {
            _logger.Error("Column {0} not found", primaryKey.Name);
            return new DataTable();
        }
        access.FilterConditions.Add(colName.Value.Key, colName.Value.Value);
        return SelectQuery(access);
    }

    public override int UpdateQuery(DataTable changes)
    {
        // AEOS makes use of an `import` table to update freefields
        var cmdText = "INSERT INTO [dbo].[import] \r\n    ([import_function], [carriertype], [personnelnr], [freefieldid], [freefielddata]) \r\nVALUES ";
        using var cmd = _connection.CreateCommand();
        var rowValues = new List<string>();
        foreach (DataRow row in changes.Rows)
        {
            // Only edited rows are sent; added and deleted rows are skipped.
            if (row.RowState != DataRowState.Modified) continue;
            var personnelNr = Convert.ToString(row["personnelnr"]);
            var carrierType = Convert.ToInt32(row["carriertype"]);
            var freeFieldIds = "";
            var freeFieldData = "";
            for (var i = 0; i < row.Table.Columns.Count; i++)
            {
                var subColumn = row.Table.Columns[i];
                if (!subColumn.ColumnName.StartsWith(FREE_FIELD_PREFIX)) continue;
                // Columns _FF_A and _FF_B give "A|B|"; the trailing '|' is cut below.
                freeFieldIds += $"{subColumn.ColumnName[FREE_FIELD_PREFIX.Length..]}|";
                // <null> is a known OWS constant representing a nulled free field
                var data = row[subColumn.ColumnName];
                // DBNull and empty strings are both sent as "<null>".
                switch (data)
                {
                    case DBNull:
                        freeFieldData += "<null>|";
                        break;
                    case string str:
                        freeFieldData += string.IsNullOrEmpty(str) ? "<null>|" : $"{data}|";
                        break;
                }
            }
            var index = rowValues.Count;
            cmd.Parameters.AddWithValue($"@pnr{index}", (object?)personnelNr ?? DBNull.Value);
            // [..^1] drops the trailing '|'. It needs at least one prefixed column in the table,
            // because slicing "" throws.
            cmd.Parameters.AddWithValue($"@ffid{index}", freeFieldIds[..^1]);
            cmd.Parameters.AddWithValue($"@ffdata{index}", freeFieldData[..^1]);
            // carrierType is an int and is inlined. Personnel number and free-field strings go
            // through parameters numbered by row position.
            rowValues.Add($"(10, {carrierType}, @pnr{index}, @ffid{index}, @ffdata{index})");
        }

        // With no modified rows no statement is run.
        if (rowValues.Count == 0)
        {
            return 0;
        }
        cmdText += string.Join(",", rowValues);

        if (_connection.State != ConnectionState.Open)
        {
            _connection.Open();
        }
        cmd.CommandText = cmdText;
        // One import row is inserted per modified row, and that count is returned.
        return cmd.ExecuteNonQuery();
    }
    
    /// <summary>
    /// Creates a command for selecting rows, including the optional joined columns
    /// </summary>
    /// <param name="access">The table access definition</param>
    /// <returns>SqlCommand</returns>
    private SqlCommand BuildSelectCommand(TableAccessDefinition access, bool onlyPrimaryKeys = false)
    {
        var cmd = new SqlCommand();
        // build up SQL statement for checking out all columns; use utility to ensure that only valid columns are selected
        if (!onlyPrimaryKeys)
        {
            cmd.CommandText = BuildColumnSelector(access, onlyPrimaryKeys);
            
            // add the optional joins. this relies on booleans set earlier from ColumnDefinitions belonging to this context
            AddOptionalIncludes(cmd);
        }
        else
        {
            // only carriers are relevant here
            cmd.CommandText = $"SELECT ObjectId FROM [dbo].[carrier]";
        }

        // add where statement using IColumnDefinitions
        SetFilters(cmd, access, false);

        // add ordering
        if (access.OrderConditions.Count > 0)
        {
            SetOrder(cmd, access.OrderConditions);
        }
        else if(access.Take > 0 || access.Skip > 0)
        {
            // ensure some ordering when narrowing selection
            cmd.CommandText += " ORDER BY objectid ";
        }
        
        // add take/skip
        if (access.Take > 0 || access.Skip > 0)
        {
            // Skip greater than 0 with Take of 0 returns all rows after the offset.
            cmd.CommandText += $" OFFSET {access.Skip} ROWS";
            if (access.Take > 0)
            {
                cmd.CommandText += $" FETCH NEXT {access.Take} ROWS ONLY";
            }
        }
        
        // validate sql before returning it
        Utils.ValidateSqlCommand(cmd.CommandText);
        return cmd;
    }
    
    /// <summary>
    /// Appends the joins for the optional columns to an SQL statement
    /// </summary>
    /// <param name="cmd"></param>
    private void AddOptionalIncludes(SqlCommand cmd)
    {
        if (_includeDepartment)
        {
            // departements are located in the department table
            cmd.CommandText += " LEFT JOIN [dbo].[department]" +
                                      "ON [carrier].[departmentobjectid] = [department].[objectid]";
        }

        if (_includePicture)
        {
            // pictures are located in the  picture join table
            cmd.CommandText += " LEFT JOIN [dbo].[picture] " +
                                      "ON [picture].[carrierobjectid] = [carrier].[objectid] " +
                                      "AND [picture].[picturetype] = 1";
        }

        if (_includeBadge)
        {
            // badge numbers are located in the token table: get the one related to the object id
            cmd.CommandText += " LEFT JOIN [dbo].[tokenassignment] " +
                                      "ON [tokenassignment].[carrierobjectid] = [carrier].[objectid] " +
                                      "AND [tokenassignment].[withdrawn] = CAST(0 AS bit) " +
                                      "LEFT JOIN [dbo].[token] AS [badge] " +
                                      "ON [tokenassignment].[identifierobjectid] = [badge].[objectid]";
        }

        // Contact data lives in a second carrier row linked by a 'C' person assignment. It is
        // aliased [contact] so that filters on entity "contact" resolve to it.
        if (_includeContactInitials || _includeContactLastname || _includeContactTitle || _includeContactPhone || _includeContactEmail)
        {
            cmd.CommandText += " LEFT JOIN [dbo].[carrier_personassignment] AS [assignment] " +
                               "ON [assignment].[carrierobjectid] = [carrier].[objectid] AND [assignment].[ptype] = 'C' " +
                               "LEFT JOIN [dbo].[carrier] AS [contact] " +
                               "ON [assignment].[relatedpersonid] = [contact].[objectid]";
        }
    }
    
    /// <summary>
    /// Creates a command for counting rows
    /// </summary>
    /// <param name="access">The table access definition</param>
    /// <returns>SqlCommand</returns>
    private SqlCommand BuildCountCommand(TableAccessDefinition access)
    {
        var cmd = new SqlCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM ";
        if (!string.IsNullOrWhiteSpace(access.DataSource.TableSchema)) 
        {
            cmd.CommandText += _commandBuilder.QuoteIdentifier(access.DataSource.TableSchema) + ".";
        }
        cmd.CommandText += _commandBuilder.QuoteIdentifier(access.DataSource.TableName);
        
        AddOptionalIncludes(cmd);

        // add where clause
        SetFilters(cmd, access);
        
        return cmd;
    }
    
    /// <summary>
    /// Builds an SQL string that selects the appropriate columns
    /// </summary>
    /// <param name="access"></param>
    /// <param name="onlyPrimaryKeys"></param>
    /// <returns></returns>
    private string BuildColumnSelector(TableAccessDefinition access, bool onlyPrimaryKeys = false)
    {
        // build column selector
        string columns;
        if (!onlyPrimaryKeys)
        {
            columns = string.Join(",", access.DataSource.Columns
                .Where(p => 
                    p.EntityName == TABLE_CARRIER && (RequiredColumns.Contains(p.ColumnName) || (p.IsHidden == false && !p.Ignore))
                )
                .Select(p => $"[{TABLE_CARRIER}]." + _commandBuilder.QuoteIdentifier(p.ColumnName)));
            
            // Falls back to all carrier columns when none are configured.
            columns = columns.Length > 0 ? columns : "[carrier].*";
            // Append any columns defined from tables outside of carriers

            if (_includeDepartment)
            {
                // The department name is aliased to the entity name, which matches the "name"
                // column SetFilters uses for department filters.
                columns += $", [{TABLE_DEPARTMENT}].[name] AS [{TABLE_DEPARTMENT}]";
            }
            
            if (_includePicture)
            {
                columns += $", [{TABLE_PICTURE}].[picture]";
            }
            
            if (_includeBadge)
            {
                columns += $", [{TABLE_BADGENUMBER}].[badgenumber]";
            }
            
            if (_includeContactTitle)
            {
                columns += $", [{TABLE_CONTACT}].[title] AS [{COL_CONTACT_TITLE}]";
            }
            
            if (_includeContactInitials)
            {
                columns += $", [{TABLE_CONTACT}].[initials] AS [{COL_CONTACT_INITIALS}]";
            }
            
            if (_includeContactLastname)
            {
                columns += $", [{TABLE_CONTACT}].[lastname] AS [{COL_CONTACT_LASTNAME}]";
            }
            
            if (_includeContactPhone)
            {
                columns += $", [{TABLE_CONTACT}].[phonenumber] AS [{COL_CONTACT_PHONE}]";
            }
            
            if (_includeContactEmail)
            {
                columns += $", [{TABLE_CONTACT}].[email] AS [{COL_CONTACT_EMAIL}]";
            }
        }
        else
        {
            columns = "[objectid]";
        }
        
        var cmdText = $"SELECT {columns} FROM [dbo].[{TABLE_CARRIER}]";
        Utils.ValidateSqlCommand(cmdText);
        return cmdText;
    }

    /// <summary>
    /// Sets the ORDER BY part of an SQL statement
    /// </summary>
    /// <param name="cmd"></param>
    /// <param name="orders"></param>
    private static void SetOrder(SqlCommand cmd, Dictionary<string, SortOrder> orders)
    {
        var ord = "";
        foreach (var o in orders)
        {
            // Keys are written as given. {lastname: Ascending, objectid: Descending} gives
            // "lastname ASC, objectid DESC, ", and the final ", " is cut below.
            ord += $"{o.Key} {GetOrder(o.Value)}, ";
        }
        if (ord.Length > 0)
        {
            cmd.CommandText += " ORDER BY " + ord[..^2];
        }
    }


    /// <summary>
    /// Converts order value into SQL order enum value string
    /// </summary>
    /// <param name="op"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    private static string GetOrder(SortOrder op)
    {
        return op switch
        {
            SortOrder.Ascending => "ASC",
            SortOrder.Descending => "DESC",
            _ => throw new ArgumentOutOfRangeException(nameof(op), op, null)
        };
    }

    /// <summary>
    /// Sets the WHERE condition(s) of an SQL statement
    /// </summary>
    /// <param name="cmd"></param>
    /// <param name="access"></param>
    /// <param name="wherePresent"></param>
    private void SetFilters(SqlCommand cmd, TableAccessDefinition access, bool wherePresent = false)
    {
        // ignore if there are no filters
        if (access.FilterConditions.Count == 0)
        {
            return;
        }
        
        // see if we're extending an already existing where clause
        // probably redundant to include this; if no filters are provided, WHERE statement should never have been set in first place...
        var whereTxt = wherePresent ? " AND " : " WHERE ";
        
        // track how many parameters we've built
        var paramCount = 0;
        foreach (var condition in access.FilterConditions)
        {
            // get referenced column definition
            var columnDefinition = _dataSource.Columns.First(p => p.ColumnName == condition.Key);
            var entity = columnDefinition.EntityName;
            var columnName = columnDefinition.ColumnName;
            // free fields are not filtered here
            if (columnDefinition.EntityName == TABLE_FREEFIELD) continue;

            if (columnDefinition.EntityName == TABLE_CONTACT)
            {
                // "contact_lastname" becomes "lastname" on the [contact] alias.
                columnName = columnName[$"{TABLE_CONTACT}_".Length..];
            }
            else if (columnDefinition.EntityName == TABLE_DEPARTMENT)
            {
                columnName = "name";
            }
            
            // some conditional magic (ugly)
            if (paramCount > 0)
            {
                // separate multiple where statements with or if lax; and otherwise
                whereTxt += access.FilterIsLax ? "OR " : "AND ";
            }

            // append column name
            whereTxt += $"{_commandBuilder.QuoteIdentifier(entity)}.{_commandBuilder.QuoteIdentifier(columnName)}";
            
            // if supplied data is a string and it contains wildcards, then use a LIKE, else use a =
            if(condition.Value is string strVal && strVal.Contains('%'))
            {
                whereTxt += " LIKE ";
            }
            else
            {
                whereTxt += "=";
            }
            
            // append parameter + space
            var pn = $"@val{paramCount}";
            whereTxt += pn + " ";
            
            // set value of parameter
            var p = cmd.CreateParameter();
            p.ParameterName = pn;
            p.Value = condition.Value;
            cmd.Parameters.Add(p);
            
            // inc
            paramCount++;
        }
        // only free fields: no condition to add
        if (paramCount > 0)
        {
            cmd.CommandText += whereTxt;
        }
    }

    /// <summary>
    /// Returns results as a list of dictionaries
    /// </summary>
    /// <param name="cmd"></param>
    /// <returns></returns>
    private List<Dictionary<string, object>> GetEntitiesAsDictionaries(SqlCommand cmd)
    {
        var results = new List<Dictionary<string, object>>();
        if (_connection.State != ConnectionState.Open)
        {
            _connection.Open();
        }
        cmd.Connection = _connection;
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            var row = new Dictionary<string, object>();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                // When two result columns share a name, the later one overwrites the earlier one.
                row[reader.GetName(i)] = reader.GetValue(i);
            }
            results.Add(row);
        }
        return results;
    }

    public override void Dispose()
    {
        _connection.Dispose();
    }
    
    /// <summary>
    /// Row shape read from ffQuery; property names must match its column aliases.
    /// </summary>
    private class FreeFieldData
    {
        /// <summary>
        /// Carrier id (Foreign Key)
        /// </summary>
        public long ObjectId { get; set; }
        
        /// <summary>
        /// Free field name
        /// </summary>
        public string Name { get; set; } = "";
        
        /// <summary>
        /// Free field value
        /// </summary>
        public string Value { get; set; }  = "";
    }
}
