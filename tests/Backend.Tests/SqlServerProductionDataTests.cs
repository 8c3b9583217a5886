/*
 * Tests the SQL Server production-data context against a database built from Setup alone. The
 * helpers build DataSources for three cases: a table (cards), a table over the shop schema
 * (items), and a query-based source. Cards also loads column metadata and edits it, and the reads
 * then show the effect: the hidden column is left out and the alias becomes a caption. The tests
 * cover browsing metadata, reading, counting, listing keys, single-record print data, writing
 * changes back, and SQL validation. Each test opens its own contexts from the same connection
 * string.
 */
using System.ComponentModel;
using System.Data;
using Microsoft.Data.SqlClient;
using solreVex.ProductionData.Aeos;
using solreVex.ProductionData.Shared;
using solreVex.ProductionData.SqlServer;
using solreVex.ProductionData.SqlServerShared;
using solreVex.Shared.Models;

namespace Backend.Tests;

public sealed class SqlServerProductionDataTests : IDisposable
{
    /// <summary>
    /// Only card 1 has an issued date, which the DateTime check relies on. Department IT appears
    /// twice, which makes department unusable as a key. After its key, rates has only money and
    /// decimal types. The tests expect the items rows to get ids 1 to 3. The view lets the last
    /// test read through an object that is not a table.
    /// </summary>
    private const string Setup = """
        CREATE SCHEMA prod;
        CREATE TABLE prod.cards (cardid int PRIMARY KEY NOT NULL, holder nvarchar(50) NOT NULL, department varchar(30), issued datetime, secret varchar(10));
        INSERT INTO prod.cards VALUES (1, 'Ann', 'IT', '2024-01-01 10:00:00', 'a1'), (2, 'Bob', 'HR', NULL, 'b2'), (3, 'Cid', 'IT', NULL, 'c3');
        CREATE TABLE prod.rates (rateid int PRIMARY KEY NOT NULL, price money, fee smallmoney, amount numeric(9,2), share decimal(5,2));
        CREATE SCHEMA shop;
        CREATE TABLE shop.items (id INTEGER PRIMARY KEY, name varchar(20), [in stock] int);
        INSERT INTO shop.items (name) VALUES ('pen'), ('ink'), ('pad');
        CREATE VIEW shop.itemview AS SELECT * FROM shop.items;
        """;

    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own database and the
    /// writes in WritesChangesBack reach no other test. aeos: false skips the sample data.
    /// </summary>
    private readonly StandIn _standIn = new(aeos: false, setup: Setup);

    public void Dispose() => _standIn.Dispose();

    /// <summary>
    /// With withColumns, a context is opened only to read the metadata and is then disposed. The
    /// column list stays on the data source with secret hidden and holder given an alias. With
    /// false, Columns is left as the DataSource creates it.
    /// </summary>
    private DataSource Cards(bool withColumns = true)
    {
        var dataSource = new DataSource
        {
            DataConnection = new DataConnection { Provider = ProdDataProvider.MsSql, ConnectionString = _standIn.ConnectionString },
            Name = "cards", TableSchema = "prod", TableName = "cards", PrimaryKeyColumnName = "cardid"
        };
        if (withColumns)
        {
            using var context = ProductionDataUtils.GetProductionDbContext(dataSource);
            dataSource.Columns = context.GetColumns("cards", "prod");
            dataSource.Columns.Single(p => p.ColumnName == "secret").IsHidden = true;
            dataSource.Columns.Single(p => p.ColumnName == "holder").AliasName = "Card holder";
        }

        return dataSource;
    }

    private DataSource Items() => new()
    {
        DataConnection = new DataConnection { Provider = ProdDataProvider.MsSql, ConnectionString = _standIn.ConnectionString },
        TableSchema = "shop", TableName = "items", PrimaryKeyColumnName = "id"
    };

    /// <summary>
    /// itcards only names the result. The key column defaults to cardid, which the query texts must
    /// select.
    /// </summary>
    private DataSource Query(string queryText, string primaryKey = "cardid") => new()
    {
        DataConnection = new DataConnection { Provider = ProdDataProvider.MsSql, ConnectionString = _standIn.ConnectionString },
        TableName = "itcards", PrimaryKeyColumnName = primaryKey, IsQueryBased = true, QueryText = queryText
    };

    [Fact]
    public void OpensTheContextOfTheProvider()
    {
        var dataSource = Cards(false);
        Assert.IsType<MsSqlProdDbContext>(ProductionDataUtils.GetProductionDbContext(dataSource));
        dataSource.DataConnection.Provider = ProdDataProvider.Aeos;
        Assert.IsType<AeosProdDbContext>(ProductionDataUtils.GetProductionDbContext(dataSource));
        // 42 is not a defined provider, so the factory throws instead of falling back to some
        // context.
        dataSource.DataConnection.Provider = (ProdDataProvider)42;
        Assert.Throws<InvalidEnumArgumentException>(() => ProductionDataUtils.GetProductionDbContext(dataSource));
    }

    [Fact]
    public void BrowsesSchemasObjectsAndColumns()
    {
        using var context = ProductionDataUtils.GetProductionDbContext(Cards(false));
        // dbo is listed even though Setup creates nothing in it. Views are listed with tables, as
        // itemview shows.
        Assert.Equal(["dbo", "prod", "shop"], context.GetSchemas());
        Assert.Equal(["items", "itemview"], context.GetObjects("shop"));
        Assert.Equal(["cards", "rates"], context.GetObjects("prod"));
        // Skip(1) skips the int key. money, smallmoney, numeric and decimal all report
        // System.Decimal.
        Assert.All(context.GetColumns("rates", "prod").Skip(1), p => Assert.Equal("System.Decimal", p.ColumnTypeName));

        var columns = context.GetColumns("cards", "prod");
        Assert.Equal(["cardid", "holder", "department", "issued", "secret"], columns.Select(p => p.ColumnName));
        Assert.Equal(["System.Int32", "System.String", "System.String", "System.DateTime", "System.String"], columns.Select(p => p.ColumnTypeName));
        // MaxLength is null for non-character types and counts characters, so nvarchar(50) reports
        // 50.
        Assert.Equal([null, 50, 30, null, 10], columns.Select(p => p.MaxLength));
        // Only cardid (the key) and holder (NOT NULL) are required.
        Assert.Equal([true, true, false, false, false], columns.Select(p => p.IsRequired));
        Assert.All(columns, p => Assert.Equal("cards", p.EntityName));

        // For a query-based source, the parameterless GetColumns describes the columns of
        // QueryText. Both columns are NOT NULL in prod.cards, so both are reported as required.
        var own = ((MsSqlProdDbContext)ProductionDataUtils.GetProductionDbContext(Query("SELECT cardid, holder FROM prod.cards"))).GetColumns();
        Assert.Equal(["cardid:System.Int32:True", "holder:System.String:True"], own.Select(p => $"{p.ColumnName}:{p.ColumnTypeName}:{p.IsRequired}"));
    }

    [Fact]
    public void ReadsFilteredOrderedRowsIntoAKeyedTable()
    {
        var dataSource = Cards();
        using var context = ProductionDataUtils.GetProductionDbContext(dataSource);
        // With FilterIsLax the conditions are ORed. Bob matches B%, and Ann and Cid match IT, so
        // all three cards come back. Values containing % work as LIKE patterns.
        var access = new TableAccessDefinition(dataSource) { FilterIsLax = true };
        access.FilterConditions.Add("holder", "B%");
        access.FilterConditions.Add("department", "IT");
        access.OrderConditions.Add("holder", SortOrder.Descending);

        var table = context.SelectQuery(access);

        // secret is hidden, so it is missing from the result.
        Assert.Equal(["cardid", "holder", "department", "issued"], table.Columns.Cast<DataColumn>().Select(p => p.ColumnName));
        // An alias becomes the caption. A column without one uses its name.
        Assert.Equal(("Card holder", "department"), (table.Columns["holder"]!.Caption, table.Columns["department"]!.Caption));
        Assert.Equal(["Cid", "Bob", "Ann"], table.Rows.Cast<DataRow>().Select(p => p["holder"]));
        // Find works because the key column is set as the table's PrimaryKey.
        Assert.Equal(new DateTime(2024, 1, 1, 10, 0, 0), table.Rows.Find(1)!["issued"]);
        // Namespace holds the schema and TableName holds the table.
        Assert.Equal(("prod", "cards", "cardid"), (table.Namespace, table.TableName, table.PrimaryKey.Single().ColumnName));
        Assert.False(table.PrimaryKey[0].AutoIncrement);

        // Without OrderConditions the rows come back in key order here. Skip 1, Take 1 gives card
        // 2, and Skip alone returns everything after the first row.
        var page = context.SelectQuery(new TableAccessDefinition(dataSource) { Skip = 1, Take = 1 });
        Assert.Equal(("Bob", "cards"), (page.Rows.Find(2)!["holder"], page.TableName));
        var rest = context.SelectQuery(new TableAccessDefinition(dataSource) { Skip = 1 });
        Assert.Equal(["Bob", "Cid"], rest.Rows.Cast<DataRow>().Select(p => p["holder"]));

        // Without FilterIsLax the conditions are ANDed. Only Ann contains n and is in IT, so
        // cardid 1 is the single row.
        var strict = new TableAccessDefinition(dataSource);
        strict.FilterConditions.Add("holder", "%n%");
        strict.FilterConditions.Add("department", "IT");
        Assert.Equal(1, ProductionDataUtils.GetProductionDbContext(dataSource).SelectQuery(strict).Rows[0]["cardid"]);

        var items = ProductionDataUtils.GetProductionDbContext(Items()).SelectQuery(new TableAccessDefinition(Items()));
        Assert.True(items.PrimaryKey[0].AutoIncrement);
        // The seed of 4 is one above the highest id read, 3, so rows added locally get the next
        // id.
        Assert.Equal(4, items.PrimaryKey[0].AutoIncrementSeed);

        var query = Query("SELECT cardid, holder FROM prod.cards WHERE department = 'IT'");
        Assert.Equal([1, 3], ProductionDataUtils.GetProductionDbContext(query).SelectQuery(new TableAccessDefinition(query)).Rows.Cast<DataRow>().Select(p => p["cardid"]));
        var queryFiltered = new TableAccessDefinition(query);
        queryFiltered.FilterConditions.Add("holder", "C%");
        // Filters apply on top of the query's own WHERE: of the IT cards 1 and 3, only Cid matches
        // C%.
        Assert.Equal([3], ProductionDataUtils.GetProductionDbContext(query).SelectQuery(queryFiltered).Rows.Cast<DataRow>().Select(p => p["cardid"]));
    }

    [Fact]
    public void ReadingRefusesMissingTablesRepeatedKeysAndOrderedQueries()
    {
        var noTable = Cards(false);
        noTable.TableName = "";
        // With no table name, the result is an empty table rather than an exception.
        Assert.Empty(ProductionDataUtils.GetProductionDbContext(noTable).SelectQuery(new TableAccessDefinition(noTable)).Columns);

        var repeated = Query("SELECT department, holder FROM prod.cards", "department");
        // department holds IT twice, so it cannot act as the key of the result.
        Assert.Throws<InvalidOperationException>(() => ProductionDataUtils.GetProductionDbContext(repeated).SelectQuery(new TableAccessDefinition(repeated)));

        var ordered = Query("SELECT cardid FROM prod.cards ORDER BY cardid");
        // A query text containing ORDER BY is refused.
        Assert.Throws<InvalidOperationException>(() => ProductionDataUtils.GetProductionDbContext(ordered).SelectQuery(new TableAccessDefinition(ordered)));
    }

    [Fact]
    public void CountsRows()
    {
        var dataSource = Cards();
        var access = new TableAccessDefinition(dataSource);
        access.FilterConditions.Add("department", "IT");
        Assert.Equal(2, ProductionDataUtils.GetProductionDbContext(dataSource).CountRows(access));
        Assert.Equal(3, ProductionDataUtils.GetProductionDbContext(dataSource).CountRows(new TableAccessDefinition(dataSource)));

        var query = Query("SELECT cardid, holder FROM prod.cards WHERE department = 'HR'");
        Assert.Equal(1, ProductionDataUtils.GetProductionDbContext(query).CountRows(new TableAccessDefinition(query)));
        var queryFiltered = new TableAccessDefinition(query) { FilterIsLax = true };
        queryFiltered.FilterConditions.Add("holder", "Bob");
        queryFiltered.FilterConditions.Add("cardid", 1);
        // The lax filter ORs the conditions over the HR query's rows. Bob matches by holder. Card
        // 1 is not in the query's result, so the count is 1.
        Assert.Equal(1, ProductionDataUtils.GetProductionDbContext(query).CountRows(queryFiltered));
    }

    [Fact]
    public void ListsTheKeysOfMatchingRows()
    {
        var dataSource = Cards();
        using var context = ProductionDataUtils.GetProductionDbContext(dataSource);
        var access = new TableAccessDefinition(dataSource);
        access.FilterConditions.Add("department", "IT");
        Assert.Equal(["cardid=1", "cardid=3"], context.SelectKeys(access).Select(p => $"{p.Name}={p.Value}"));
        // The extra condition can be given with its WHERE keyword, as here, or as a bare
        // condition, as in the query-based call below.
        Assert.Equal([2], context.SelectKeys(new TableAccessDefinition(dataSource), "WHERE holder = 'Bob'").Select(p => p.Value));
        var query = Query("SELECT cardid, holder FROM prod.cards WHERE department = 'IT'");
        Assert.Equal([3], ProductionDataUtils.GetProductionDbContext(query).SelectKeys(new TableAccessDefinition(query), "holder = 'Cid'").Select(p => p.Value));
    }

    [Fact]
    public void GivesOneRecordForPrinting()
    {
        var dataSource = Cards();
        using var context = ProductionDataUtils.GetProductionDbContext(dataSource);

        // The key name matches despite different case, and the print data includes the hidden
        // secret column.
        var row = context.GetPrintData(new PrimaryKey("CardId", 2)).Rows.Cast<DataRow>().Single();
        Assert.Equal(("Bob", "b2"), (row["holder"], row["secret"]));
        // An unknown key column gives an empty table, not an exception.
        Assert.Empty(context.GetPrintData(new PrimaryKey("serial", 2)).Rows);
    }

    [Fact]
    public void WritesChangesBack()
    {
        using var context = ProductionDataUtils.GetProductionDbContext(Items());
        var table = context.SelectQuery(new TableAccessDefinition(Items()));
        table.Rows.Find(1)!["name"] = "pencil";
        table.Rows.Find(2)!.Delete();
        table.Rows.Add(null, "clip", 5);

        // The changes are one update, one delete and one insert whose null id is left to the
        // database, so 3 rows are affected.
        Assert.Equal(3, context.UpdateQuery(table.GetChanges()!));

        var names = ProductionDataUtils.GetProductionDbContext(Items()).SelectQuery(new TableAccessDefinition(Items()))
            .Rows.Cast<DataRow>().Select(p => p["name"]);
        Assert.Equal(["pencil", "pad", "clip"], names);

        // AcceptChanges clears the first batch, so the next GetChanges holds only the delete of
        // pad (id 3) and the insert of tape. tape's missing third value stays null.
        table.AcceptChanges();
        table.Rows.Find(3)!.Delete();
        table.Rows.Add(null, "tape");
        Assert.Equal(2, ProductionDataUtils.GetProductionDbContext(Items()).UpdateQuery(table.GetChanges()!));

        var cards = Cards();
        using var cardContext = ProductionDataUtils.GetProductionDbContext(cards);
        var cardTable = cardContext.SelectQuery(new TableAccessDefinition(cards));
        // The key 4 is given explicitly, and issued is left null. secret is absent from the table,
        // so the insert does not write it.
        cardTable.Rows.Add(4, "Dan", "HR");
        Assert.Equal(1, cardContext.UpdateQuery(cardTable.GetChanges()!));
        Assert.Equal(4, cardContext.CountRows(new TableAccessDefinition(cards)));

        var readOnly = Items();
        readOnly.IsReadOnly = true;
        using var readOnlyContext = ProductionDataUtils.GetProductionDbContext(readOnly);
        var readOnlyTable = readOnlyContext.SelectQuery(new TableAccessDefinition(readOnly));
        readOnlyTable.Rows.Add(null, "glue");
        // IsReadOnly makes UpdateQuery throw, even for a pure insert.
        Assert.Throws<InvalidOperationException>(() => readOnlyContext.UpdateQuery(readOnlyTable.GetChanges()!));
    }

    [Fact]
    public void RefusesBadSql()
    {
        // Parse failures carry their parser errors.
        var parse = Assert.Throws<SqlParseException>(() => Utils.ValidateSqlCommand("SELECT FROM WHERE"));
        Assert.NotEmpty(parse.Errors);
        Assert.Throws<InvalidOperationException>(() => Utils.ValidateSqlCommand("SELECT 1; SELECT 2", validateBatchCount: true));
        Assert.Throws<InvalidOperationException>(() => Utils.ValidateSqlCommand("DELETE FROM prod.cards", deleteAllowed: false));
        // With deleteAllowed false, DROP is refused as well as DELETE.
        Assert.Throws<InvalidOperationException>(() => Utils.ValidateSqlCommand("DROP TABLE prod.cards", deleteAllowed: false));
        Assert.Throws<InvalidOperationException>(() => Utils.ValidateSqlCommand("SELECT 1 FROM t ORDER BY 1", orderAllowed: false));
        // With the defaults, several batches, ORDER BY and DELETE all pass. Only the text is
        // checked, so table t need not exist.
        Utils.ValidateSqlCommand("SELECT a FROM t ORDER BY a; DELETE FROM t");
    }

    [Fact]
    public void RunsAGivenSelectIntoAKeyedTable()
    {
        var dataSource = Items();
        dataSource.Columns.Add(new ColumnDefinition { ColumnName = "name", AliasName = "Item" });

        // The SELECT reads through the view, but the result is still keyed by PrimaryKeyColumnName
        // and captioned from the added column definition.
        var table = Utils.ExecuteSelectQuery(new SqlConnection(_standIn.ConnectionString), new TableAccessDefinition(dataSource), "SELECT * FROM shop.itemview WHERE id < 3");

        Assert.Equal(["pen", "ink"], table.Rows.Cast<DataRow>().Select(p => p["name"]));
        // Only ids 1 and 2 are returned, so the seed is 3, one above the highest id read.
        Assert.Equal(("Item", "id", 3), (table.Columns["name"]!.Caption, table.PrimaryKey.Single().ColumnName, table.PrimaryKey[0].AutoIncrementSeed));
    }
}
