using System.Data;
using Microsoft.Data.SqlClient;
using solreVex.ProductionData.Shared;
using solreVex.Shared.Models;

namespace Backend.Tests;

public sealed class AeosProductionDataTests : IDisposable
{
    /// <summary>
    /// The columns left visible: carrier fields, two of the three free fields (_FF_Remarks is left
    /// out) and some of the optional badge, picture, department and contact columns.
    /// </summary>
    private static readonly string[] Shown =
        ["objectid", "lastname", "_FF_Function", "_FF_Floor", "badgenumber", "picture", "departement", "contact_lastname", "contact_email"];

    private readonly StandIn _standIn = new();

    public void Dispose() => _standIn.Dispose();

    private DataSource Carriers(bool chooseColumns = true)
    {
        var dataSource = new DataSource
        {
            DataConnection = new DataConnection { Provider = ProdDataProvider.Aeos, ConnectionString = _standIn.ConnectionString },
            Name = "carriers", TableSchema = "dbo", TableName = "carrier", PrimaryKeyColumnName = "objectid"
        };
        // Passing false skips reading the columns, for a test that calls GetColumns itself.
        if (chooseColumns)
        {
            using var context = ProductionDataUtils.GetProductionDbContext(dataSource);
            dataSource.Columns = context.GetColumns("carrier", "dbo");
            dataSource.Columns.ForEach(p => p.Ignore = !Shown.Contains(p.ColumnName));
        }

        return dataSource;
    }

    private List<string> Import()
    {
        using var connection = new SqlConnection(_standIn.ConnectionString);
        connection.Open();
        // Ordered by id, so rows appear in the order they were written.
        using var cmd = new SqlCommand("SELECT import_function, carriertype, personnelnr, freefieldid, freefielddata FROM dbo.import ORDER BY id", connection);
        using var reader = cmd.ExecuteReader();
        var rows = new List<string>();
        while (reader.Read())
        {
            rows.Add($"{reader[0]} {reader[1]} {reader[2]} {reader[3]} {reader[4]}");
        }

        return rows;
    }

    [Fact]
    public void ListsTheCarrierColumns()
    {
        using var context = ProductionDataUtils.GetProductionDbContext(Carriers(false));
        var columns = context.GetColumns("carrier", "dbo");

        // Column names must come back in ordinal order, which puts the "_FF_" names after any
        // uppercase names and before the lowercase ones.
        Assert.Equal(columns.Select(p => p.ColumnName).Order(StringComparer.Ordinal), columns.Select(p => p.ColumnName));
        Assert.Equal(["_FF_Floor", "_FF_Function", "_FF_Remarks"], columns.Where(p => p.EntityName == "freefield").Select(p => p.ColumnName));
        // The optional badge, picture, department and contact columns are ignored by default,
        // while carrier and free-field columns are not.
        Assert.Equal(["badgenumber", "contact_email", "contact_initials", "contact_lastname", "contact_phonenumber", "contact_title", "departement", "picture"],
            columns.Where(p => p.Ignore).Select(p => p.ColumnName));
        var objectId = columns.Single(p => p.ColumnName == "objectid");
        Assert.Equal(("carrier", "System.Int64", true), (objectId.EntityName, objectId.ColumnTypeName, objectId.IsRequired));
        Assert.Equal("System.Byte[]", columns.Single(p => p.ColumnName == "picture").ColumnTypeName);
        Assert.Equal(["dbo"], context.GetSchemas());
        Assert.Equal(["carrier"], context.GetObjects("dbo"));
    }

    [Fact]
    public void ReadsCarriersWithWhatBelongsToThem()
    {
        _standIn.Server.Execute("INSERT INTO dbo.picture (objectid, carrierobjectid, picture, picturetype, creationdate, thumbnail) VALUES (402, 104, X'0102', 1, '2024-03-11', X'03')");
        var dataSource = Carriers();
        using var context = ProductionDataUtils.GetProductionDbContext(dataSource);
        var table = context.SelectQuery(new TableAccessDefinition(dataSource));

        Assert.Equal(("dbo", "carrier", "objectid"), (table.Namespace, table.TableName, table.PrimaryKey.Single().ColumnName));
        Assert.Equal([101L, 102L, 103L, 104L], table.Rows.Cast<DataRow>().Select(p => p["objectid"]));
        Assert.Contains("personnelnr", table.Columns.Cast<DataColumn>().Select(p => p.ColumnName));
        // personnelnr comes back although it is not in Shown, while the ignored company column
        // does not.
        Assert.DoesNotContain("company", table.Columns.Cast<DataColumn>().Select(p => p.ColumnName));
        var employee = table.Rows.Find(101L)!;
        Assert.Equal(("de Vries", "Engineer", "3", "1001", "Engineering"),
            (employee["lastname"], employee["_FF_Function"], employee["_FF_Floor"], employee["badgenumber"], employee["departement"]));
        Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }, employee["picture"]);
        var visitor = table.Rows.Find(103L)!;
        Assert.Equal(("3001", "de Vries", "j.devries@example.com", DBNull.Value),
            (visitor["badgenumber"], visitor["contact_lastname"], visitor["contact_email"], visitor["_FF_Floor"]));
        Assert.Equal(new byte[] { 0x03 }, table.Rows.Find(104L)!["picture"]);

        var access = new TableAccessDefinition(dataSource) { Skip = 1, Take = 2 };
        access.OrderConditions.Add("lastname", SortOrder.Descending);
        // Descending by last name, skipping one and taking two gives 102 and 103.
        Assert.Equal([102L, 103L], ProductionDataUtils.GetProductionDbContext(dataSource).SelectQuery(access).Rows.Cast<DataRow>().Select(p => p["objectid"]));
        // Skip without Take returns every remaining row, so only 104 is left after three.
        Assert.Equal([104L], context.SelectQuery(new TableAccessDefinition(dataSource) { Skip = 3 }).Rows.Cast<DataRow>().Select(p => p["objectid"]));

        var filtered = new TableAccessDefinition(dataSource);
        // A value containing % matches as a pattern, and here only visitor 103 has a contact whose
        // last name starts "de V".
        filtered.FilterConditions.Add("contact_lastname", "de V%");
        Assert.Equal([103L], ProductionDataUtils.GetProductionDbContext(dataSource).SelectQuery(filtered).Rows.Cast<DataRow>().Select(p => p["objectid"]));

        var byDepartment = new TableAccessDefinition(dataSource);
        byDepartment.FilterConditions.Add("departement", "Security");
        Assert.Equal([102L], ProductionDataUtils.GetProductionDbContext(dataSource).SelectQuery(byDepartment).Rows.Cast<DataRow>().Select(p => p["objectid"]));
        Assert.Equal(1, ProductionDataUtils.GetProductionDbContext(dataSource).CountRows(byDepartment));
    }

    [Fact]
    public void CountsCarriers()
    {
        var dataSource = Carriers();
        using var context = ProductionDataUtils.GetProductionDbContext(dataSource);
        Assert.Equal(4, context.CountRows(new TableAccessDefinition(dataSource)));

        var access = new TableAccessDefinition(dataSource) { FilterIsLax = true };
        access.FilterConditions.Add("lastname", "%an%");
        access.FilterConditions.Add("objectid", 104L);
        // With FilterIsLax the two filters are joined with OR: Jansen (102) matches "%an%" and 104
        // matches by id, giving 2 where AND would give at most 1.
        Assert.Equal(2, context.CountRows(access));

        var freeFieldOnly = new TableAccessDefinition(dataSource);
        freeFieldOnly.FilterConditions.Add("_FF_Function", "Engineer");
        // A filter on a free-field column does not narrow the count, which stays at all 4
        // carriers.
        Assert.Equal(4, context.CountRows(freeFieldOnly));
    }

    [Fact]
    public void FindsCarriersByFreeFieldValues()
    {
        var dataSource = Carriers();
        using var context = ProductionDataUtils.GetProductionDbContext(dataSource);

        // The where text here is Name;Value pairs split by '|', which must all match one carrier;
        // ordinary SQL text throws instead.
        Assert.Equal(["objectid=101"], context.SelectKeys(new TableAccessDefinition(dataSource), "Function;Engineer|Floor;3").Select(p => $"{p.Name}={p.Value}"));
        Assert.Equal([102L], context.SelectKeys(new TableAccessDefinition(dataSource), "Function;Guard").Select(p => p.Value));
        Assert.Empty(context.SelectKeys(new TableAccessDefinition(dataSource), "Function;Guard|Floor;3"));
        Assert.Throws<InvalidOperationException>(() => context.SelectKeys(new TableAccessDefinition(dataSource), "lastname = 'x'"));
    }

    [Fact]
    public void GivesOneCarrierForPrinting()
    {
        using var context = ProductionDataUtils.GetProductionDbContext(Carriers());

        // "ObjectId" finds the objectid column because key names match without regard to case;
        // "serial" matches no column and gives an empty table.
        var row = context.GetPrintData(new PrimaryKey("ObjectId", 103L)).Rows.Cast<DataRow>().Single();
        Assert.Equal(("Bakker", "Visitor", "de Vries"), (row["lastname"], row["_FF_Function"], row["contact_lastname"]));
        Assert.Empty(context.GetPrintData(new PrimaryKey("serial", 103L)).Rows);
    }

    [Fact]
    public void WritesEditedFreeFieldsBackThroughTheImportTable()
    {
        var dataSource = Carriers();
        using var context = ProductionDataUtils.GetProductionDbContext(dataSource);
        var table = context.SelectQuery(new TableAccessDefinition(dataSource));
        // The table is unchanged since it was read, so nothing is written.
        Assert.Equal(0, context.UpdateQuery(table));

        table.Rows.Find(101L)!["_FF_Function"] = "Architect";
        table.Rows.Find(102L)!["_FF_Floor"] = "";

        Assert.Equal(2, context.UpdateQuery(table.GetChanges()!));
        Assert.Equal(["10 1 E001 Floor|Function 3|Architect", "10 1 E002 Floor|Function <null>|Guard"], Import());
    }
}
