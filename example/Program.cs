// Example: reads the carriers of an AEOS database through the back end.
// Usage: dotnet run --project example -- "<SQL Server connection string>"
using System.Data;
using AeosDatabase;
using solreVex.ProductionData.Shared;
using solreVex.Shared.Models;

var connectionString = args[0];
var dataSource = new DataSource
{
    DataConnection = new DataConnection { Provider = ProdDataProvider.Aeos, ConnectionString = connectionString },
    Name = "AEOS carriers", TableSchema = "dbo", TableName = "carrier", PrimaryKeyColumnName = "objectid"
};

// the columns that AEOS offers: carrier columns, free fields (_FF_) and the optional badge, picture, department, contact
using (var context = ProductionDataUtils.GetProductionDbContext(dataSource))
{
    dataSource.Columns = context.GetColumns("carrier", "dbo");
}

Console.WriteLine("Columns: " + string.Join(", ", dataSource.Columns.Select(p => p.ColumnName)));

// show the last name, the first free field and the badge number
var freeField = dataSource.Columns.First(p => p.EntityName == "freefield").ColumnName;
foreach (var column in dataSource.Columns)
{
    column.Ignore = column.ColumnName is not ("lastname" or "badgenumber") && column.ColumnName != freeField;
}

long firstId;
using (var context = ProductionDataUtils.GetProductionDbContext(dataSource))
{
    var carriers = context.SelectQuery(new TableAccessDefinition(dataSource) { Take = 3 });
    foreach (DataRow row in carriers.Rows)
    {
        Console.WriteLine(string.Join(" | ", carriers.Columns.Cast<DataColumn>().Select(p => $"{p.ColumnName}={row[p]}")));
    }

    firstId = (long)carriers.Rows[0]["objectid"];
}

using var aeos = new AeosDbContext(connectionString);
var service = new AeosCarrierService(aeos);
var carrier = service.GetCarrierDto(firstId, includeFreeFields: service.GetFreeFieldNames(), includeBadgeNumber: true)!;
Console.WriteLine($"Carrier {carrier.Id}: {carrier.LastName}, badge {carrier.BadgeNumber}, " +
                  string.Join(", ", carrier.FreeFieldValues.Select(p => $"{p.Key}={p.Value}")));
