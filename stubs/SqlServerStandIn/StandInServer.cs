// Stand-in for Microsoft SQL Server: a TDS 7.4 server on 127.0.0.1 with only what Microsoft.Data.SqlClient sends
// here (PRELOGIN without encryption, LOGIN7, SQL batches, sp_executesql, attention), served from a SqliteStore.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

public sealed class StandInServer : IDisposable
{
    private static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    private readonly TcpListener _listener;
    private readonly SqliteStore _store = new();

    public StandInServer(int port = 0)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>Runs a T-SQL batch directly, e.g. a seed file.</summary>
    public void Execute(string sql)
    {
        lock (_store)
        {
            _store.Execute(sql);
        }
    }

    public void Start()
    {
        _listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception e) when (e is SocketException or ObjectDisposedException or InvalidOperationException)
            {
                // listener stopped
            }
        }) { IsBackground = true }.Start();
    }

    private void Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var packetSize = 4096;
            try
            {
                while (ReadMessage(stream) is var (type, payload))
                {
                    var response = new TdsWriter();
                    switch (type)
                    {
                        case 0x12:
                            PreLogin(response);
                            break;
                        case 0x10:
                            packetSize = Login(payload, response);
                            break;
                        case 0x01:
                        case 0x03:
                            Request(type == 0x03, payload, response);
                            break;
                        default:
                            // Any other message gets a bare DONE and is not acted on, with the
                            // attention flag only for an attention; real SQL Server also acts on
                            // requests such as transaction manager ones.
                            response.Done(0xFD, type == 0x06 ? (ushort)0x20 : (ushort)0, 0, 0);
                            break;
                    }

                    WriteMessage(stream, response.ToArray(), packetSize);
                }
            }
            catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException)
            {
                // client gone
            }
        }
    }

    private static (byte Type, byte[] Payload)? ReadMessage(NetworkStream stream)
    {
        var payload = new MemoryStream();
        var header = new byte[8];
        byte type;
        do
        {
            if (!ReadExactly(stream, header))
            {
                return null;
            }

            type = header[0];
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!ReadExactly(stream, body))
            {
                return null;
            }

            payload.Write(body);
        } while ((header[1] & 0x01) == 0);

        return (type, payload.ToArray());
    }

    private static bool ReadExactly(NetworkStream stream, byte[] buffer)
    {
        try
        {
            stream.ReadExactly(buffer);
            return true;
        }
        catch (EndOfStreamException)
        {
            return false;
        }
    }

    private static void WriteMessage(NetworkStream stream, byte[] data, int packetSize)
    {
        var chunk = packetSize - 8;
        byte packetId = 1;
        for (var offset = 0; offset == 0 || offset < data.Length; offset += chunk, packetId++)
        {
            var length = Math.Min(chunk, data.Length - offset);
            var packet = new byte[length + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(offset + length >= data.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[6] = packetId;
            data.AsSpan(offset, length).CopyTo(packet.AsSpan(8));
            stream.Write(packet);
        }
    }

    private static void PreLogin(TdsWriter response)
    {
        // options VERSION, ENCRYPTION (not supported), INSTOPT, MARS; then their data
        byte[] options = [0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF];
        response.Bytes(options);
        response.Bytes([16, 0, 0x0F, 0xA0, 0, 0, 0x02, 0x00, 0x00]);
    }

    private static int Login(byte[] login, TdsWriter response)
    {
        // Only the packet size and database are read; the user name and password are never
        // checked, whereas real SQL Server authenticates the login.
        var packetSize = (int)BinaryPrimitives.ReadUInt32LittleEndian(login.AsSpan(8));
        var offset = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(68));
        var length = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(70));
        var database = Encoding.Unicode.GetString(login, offset, length * 2);
        response.EnvChange(1, database.Length > 0 ? database : "master");
        response.EnvChange(4, packetSize.ToString());
        var collation = new TdsWriter();
        collation.Byte(7).Byte((byte)Collation.Length).Bytes(Collation).Byte(0);
        response.Byte(0xE3).UInt16((ushort)collation.Length).Bytes(collation.ToArray());
        var ack = new TdsWriter();
        ack.Byte(1).Bytes([0x74, 0x00, 0x00, 0x04]).BVarChar("SQL Server stand-in").Bytes([16, 0, 0x0F, 0xA0]);
        response.Byte(0xAD).UInt16((ushort)ack.Length).Bytes(ack.ToArray());
        response.Done(0xFD, 0, 0, 0);
        return packetSize;
    }

    /// <summary>A SQL batch, or an RPC of sp_executesql: the statement text, then its declarations, then the values.</summary>
    private void Request(bool rpc, byte[] payload, TdsWriter response)
    {
        var tokens = new TdsWriter();
        try
        {
            var (sql, parameters) = ReadRequest(rpc, payload);
            List<StatementResult> results;
            // Statements from every connection run one at a time against the one shared store,
            // where real SQL Server runs sessions concurrently.
            lock (_store)
            {
                results = _store.Execute(sql, parameters);
            }

            for (var i = 0; i < results.Count; i++)
            {
                var result = results[i];
                if (result.Columns != null)
                {
                    tokens.ColumnMetadata(result.Columns, Collation);
                    foreach (var row in result.Rows)
                    {
                        tokens.Row(result.Columns, row);
                    }
                }

                var more = rpc || i < results.Count - 1 ? 0x01 : 0x00;
                var counted = result.Command != 0 ? 0x10 : 0x00;
                tokens.Done(rpc ? (byte)0xFF : (byte)0xFD, (ushort)(more | counted), result.Command, result.Count);
            }

            if (rpc)
            {
                tokens.Byte(0x79).UInt32(0);
                tokens.Done(0xFE, 0, 0, 0);
            }
            else if (results.Count == 0)
            {
                tokens.Done(0xFD, 0, 0, 0);
            }
        }
        catch (Exception e)
        {
            // the statement's error, as SQL Server reports one: the caller gets a SqlException
            tokens = new TdsWriter();
            var error = new TdsWriter();
            // Every failure is reported as error 50000, state 1, severity 16, whatever its cause;
            // real SQL Server sends each error's own number and severity.
            error.UInt32(50000).Byte(1).Byte(16).UsVarChar(e.Message).BVarChar("stand-in").BVarChar("").UInt32(1);
            tokens.Byte(0xAA).UInt16((ushort)error.Length).Bytes(error.ToArray());
            tokens.Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
        }

        response.Bytes(tokens.ToArray());
    }

    private static (string Sql, Dictionary<string, object?> Parameters) ReadRequest(bool rpc, byte[] payload)
    {
        var reader = new TdsReader(payload);
        reader.Skip((int)reader.UInt32() - 4);
        string sql;
        var parameters = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        if (rpc)
        {
            var nameLength = reader.UInt16();
            // The procedure name or id is skipped, so any RPC is handled as sp_executesql: the
            // first parameter is the SQL text, and the second, the declarations, is dropped.
            reader.Skip(nameLength == 0xFFFF ? 2 : nameLength * 2);
            reader.UInt16();
            var values = new List<(string Name, object? Value)>();
            while (reader.Remaining > 0)
            {
                var name = reader.BVarChar();
                // Parameter status flags are ignored, so OUTPUT parameters get no value back,
                // unlike on real SQL Server.
                reader.Byte();
                values.Add((name, reader.TypedValue()));
            }

            sql = (string)values[0].Value!;
            foreach (var (name, value) in values.Skip(2))
            {
                parameters[name] = value;
            }
        }
        else
        {
            sql = Encoding.Unicode.GetString(payload, reader.Position, reader.Remaining);
        }

        return (sql, parameters);
    }

    public void Dispose()
    {
        _listener.Stop();
        _store.Dispose();
    }
}
