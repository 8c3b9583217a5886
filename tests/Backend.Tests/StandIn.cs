using SqlServerStandIn;

namespace Backend.Tests;

/// <summary>
/// The SQL Server stand-in on a free port of this machine, optionally with the AEOS sample database.
/// </summary>
public sealed class StandIn : IDisposable
{
    public StandIn(bool aeos = true, string setup = "")
    {
        Server = new StandInServer();
        if (aeos)
        {
            // The sample database loads first, so setup scripts can build on it.
            Server.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "aeos.sql")));
        }

        Server.Execute(setup);
        // All scripts run before the server starts, so every client sees the loaded data.
        Server.Start();
        ConnectionString = $"Server=127.0.0.1,{Server.Port};Database=aeos;User Id=sa;Password=any;Encrypt=False";
    }

    public StandInServer Server { get; }

    public string ConnectionString { get; }

    public void Dispose() => Server.Dispose();
}
