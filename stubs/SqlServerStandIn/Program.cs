// Stand-in for Microsoft SQL Server: serves SQLite over TDS on 127.0.0.1:PORT after loading the given seed files.
// Usage: dotnet run --project stubs/SqlServerStandIn -- PORT [SEED.sql ...]
using SqlServerStandIn;

if (args.Length < 1 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: SqlServerStandIn PORT [SEED.sql ...]");
    return 2;
}

using var server = new StandInServer(port);
foreach (var seed in args.Skip(1))
{
    server.Execute(File.ReadAllText(seed));
}

server.Start();
Console.WriteLine($"SQL Server stand-in ready on 127.0.0.1:{server.Port}");
Thread.Sleep(Timeout.Infinite);
return 0;
