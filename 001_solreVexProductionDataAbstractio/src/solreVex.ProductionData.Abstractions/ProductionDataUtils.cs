/*
 * Builds a new production database context for a data source, choosing the implementation from the
 * provider set on the source's data connection.
 */
using solreVex.ProductionData.Aeos;
using solreVex.ProductionData.SqlServer;
using solreVex.Shared.Models;
using System.ComponentModel;

namespace solreVex.ProductionData.Shared;

public static class ProductionDataUtils
{
    public static ProductionDbContext GetProductionDbContext(DataSource dataSource)
    {
        var dbConnection = dataSource.DataConnection;

        return dbConnection.Provider switch
        {
            ProdDataProvider.MsSql => new MsSqlProdDbContext(dataSource),
            ProdDataProvider.Aeos => new AeosProdDbContext(dataSource),
            _ => throw new InvalidEnumArgumentException($"The DbProvider '{dbConnection.Provider}' is not implemented in {nameof(GetProductionDbContext)}")
        };
    }
}
