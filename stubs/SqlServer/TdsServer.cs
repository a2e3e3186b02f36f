// Stand-in for SQL Server: speaks enough of TDS 7.4 on 127.0.0.1 for Microsoft.Data.SqlClient with Encrypt=False,
// and hands every statement and procedure call to SqliteDatabase.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

public sealed class TdsServer : IDisposable
{
    private const int PacketSize = 4096;
    private static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    private static readonly Dictionary<ColumnKind, byte[]> TypeInfo = new()
    {
        [ColumnKind.Int] = [0x26, 8],
        [ColumnKind.Float] = [0x6D, 8],
        [ColumnKind.Bit] = [0x68, 1],
        [ColumnKind.DateTime] = [0x6F, 8],
        [ColumnKind.Text] = [0xE7, 0x40, 0x1F, .. Collation],
    };
    private readonly TcpListener _listener;
    private readonly SqliteDatabase _database = new();

    private TdsServer(int port) => _listener = new TcpListener(IPAddress.Loopback, port);

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>Runs the T-SQL scripts, then listens on 127.0.0.1 at the port (0 = a free one).</summary>
    public static TdsServer Start(int port, params string[] scripts)
    {
        var server = new TdsServer(port);
        foreach (var script in scripts)
        {
            server._database.RunScript(script);
        }
        server._listener.Start();
        _ = server.AcceptAsync();
        return server;
    }

    private async Task AcceptAsync()
    {
        try
        {
            while (true)
            {
                var client = await _listener.AcceptTcpClientAsync();
                _ = Task.Run(() => ServeAsync(client));
            }
        }
        catch (Exception e) when (e is ObjectDisposedException or SocketException)
        {
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            try
            {
                while (true)
                {
                    var (type, payload) = await ReadMessageAsync(stream);
                    var reply = type switch
                    {
                        0x12 => PreLoginReply(),
                        0x10 => LoginReply(),
                        0x01 => Reply(_database.Execute(Encoding.Unicode.GetString(payload[BitConverter.ToInt32(payload)..]), []), rpc: false),
                        0x03 => Reply(Call(payload), rpc: true),
                        0x06 => Done(0xFD, 0x20),
                        _ => throw new IOException($"TDS message type 0x{type:X2} is not served"),
                    };
                    await WriteMessageAsync(stream, reply);
                }
            }
            catch (IOException)
            {
            }
        }
    }

    private static async Task<(byte Type, byte[] Payload)> ReadMessageAsync(NetworkStream stream)
    {
        var payload = new MemoryStream();
        var header = new byte[8];
        do
        {
            await stream.ReadExactlyAsync(header); // EndOfStreamException is an IOException: the client left
            var body = new byte[(header[2] << 8 | header[3]) - header.Length];
            await stream.ReadExactlyAsync(body);
            payload.Write(body);
        } while ((header[1] & 0x01) == 0);
        return (header[0], payload.ToArray());
    }

    private static async Task WriteMessageAsync(NetworkStream stream, byte[] message)
    {
        var packets = new MemoryStream();
        byte packetId = 1;
        for (var offset = 0; offset == 0 || offset < message.Length; offset += PacketSize - 8)
        {
            var length = Math.Min(PacketSize - 8, message.Length - offset);
            var last = offset + length >= message.Length ? (byte)0x01 : (byte)0x00;
            packets.Write([0x04, last, (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0]);
            packets.Write(message, offset, length);
        }
        await stream.WriteAsync(packets.ToArray());
    }

    // Option table (VERSION, ENCRYPTION = not supported, INSTOPT, THREADID, MARS), then their data.
    private static byte[] PreLoginReply()
    {
        (byte Token, int Length)[] options = [(0x00, 6), (0x01, 1), (0x02, 1), (0x03, 0), (0x04, 1)];
        var reply = new MemoryStream();
        var offset = options.Length * 5 + 1;
        foreach (var (token, length) in options)
        {
            reply.Write([token, (byte)(offset >> 8), (byte)offset, 0, (byte)length]);
            offset += length;
        }
        reply.Write([0xFF, 16, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00]);
        return reply.ToArray();
    }

    // Any user and password: the collation ENVCHANGE, LOGINACK, DONE.
    private static byte[] LoginReply()
    {
        var memory = new MemoryStream();
        var writer = new BinaryWriter(memory);
        writer.Write([0xE3, 8, 0, 7, 5, .. Collation, 0]);
        const string name = "SQL Server stand-in";
        writer.Write((byte)0xAD);
        writer.Write((ushort)(1 + 4 + 1 + name.Length * 2 + 4));
        writer.Write([1, 0x74, 0x00, 0x00, 0x04]);
        WriteName(writer, name);
        writer.Write([16, 0, 0, 0]);
        writer.Write(Done(0xFD, 0));
        return memory.ToArray();
    }

    // An RPC: sp_executesql (statement, declarations, values) or a stored procedure by name (values).
    private Outcome Call(byte[] payload)
    {
        try
        {
            var reader = new PayloadReader(payload, BitConverter.ToInt32(payload));
            var nameLength = reader.UInt16();
            var procedure = nameLength == 0xFFFF ? $"#{reader.UInt16()}" : reader.Chars(nameLength);
            reader.UInt16();
            var values = new List<(string Name, object? Value)>();
            while (!reader.End)
            {
                var name = reader.Chars(reader.Byte());
                reader.Byte();
                values.Add((name, reader.Value()));
            }
            return procedure is "#10" or "sp_executesql"
                ? _database.Execute((string)values[0].Value!, values.Skip(2).ToDictionary(v => v.Name, v => v.Value))
                : _database.CallProcedure(procedure, values.ToDictionary(v => v.Name, v => v.Value));
        }
        catch (NotSupportedException e)
        {
            return new Outcome([], e.Message);
        }
    }

    // Each statement ends with DONE (a batch) or DONEINPROC (an RPC); an RPC closes with RETURNSTATUS and DONEPROC.
    private static byte[] Reply(Outcome outcome, bool rpc)
    {
        var memory = new MemoryStream();
        var writer = new BinaryWriter(memory);
        var results = outcome.Results;
        var done = rpc ? (byte)0xFF : (byte)0xFD; // DONEINPROC or DONE after each statement
        for (var r = 0; r < results.Count; r++)
        {
            var more = rpc || outcome.Error is not null || r < results.Count - 1 ? 0x01 : 0x00;
            var columns = results[r].Columns;
            if (columns is null)
            {
                writer.Write(Done(done, more | 0x10, 0xC3, results[r].Count));
                continue;
            }
            writer.Write((byte)0x81);
            writer.Write((ushort)columns.Count);
            foreach (var (name, kind) in columns)
            {
                // Every column is reported as nullable with user type 0, whereas SQL Server
                // reports each column's actual nullability.
                writer.Write(0);
                writer.Write((ushort)0x0001);
                writer.Write(TypeInfo[kind]);
                WriteName(writer, name);
            }
            foreach (var row in results[r].Rows)
            {
                writer.Write((byte)0xD1);
                for (var c = 0; c < columns.Count; c++)
                {
                    WriteValue(writer, columns[c].Kind, row[c]);
                }
            }
            writer.Write(Done(done, more | 0x10, 0xC1, results[r].Rows.Count));
        }
        if (outcome.Error is { } message)
        {
            writer.Write((byte)0xAA);
            writer.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + 1 + 4));
            // Every error goes out with number 50000, state 1 and severity 16, whatever failed,
            // while SQL Server sends the real error number and severity.
            writer.Write(50000);
            writer.Write([1, 16]);
            writer.Write((ushort)message.Length);
            writer.Write(Encoding.Unicode.GetBytes(message));
            writer.Write([0, 0, 0, 0, 0, 0]);
        }
        if (rpc)
        {
            // The return status is always 0, where SQL Server sends the value the procedure
            // returns.
            writer.Write([0x79, 0, 0, 0, 0]);
        }
        if (rpc || outcome.Error is not null || results.Count == 0)
        {
            writer.Write(Done(rpc ? (byte)0xFE : (byte)0xFD, outcome.Error is null ? 0 : 0x02));
        }
        return memory.ToArray();
    }

    private static byte[] Done(byte token, int status, int command = 0, long count = 0) =>
        [token, (byte)status, (byte)(status >> 8), (byte)command, (byte)(command >> 8), .. BitConverter.GetBytes(count)];

    private static void WriteName(BinaryWriter writer, string name)
    {
        writer.Write((byte)name.Length);
        writer.Write(Encoding.Unicode.GetBytes(name));
    }

    private static void WriteValue(BinaryWriter writer, ColumnKind kind, object? value)
    {
        if (kind == ColumnKind.Text)
        {
            var bytes = value is null ? null : Encoding.Unicode.GetBytes((string)value);
            writer.Write((ushort)(bytes?.Length ?? 0xFFFF));
            writer.Write(bytes ?? []);
            return;
        }
        writer.Write((byte)(value is null ? 0 : TypeInfo[kind][1]));
        switch (kind, value)
        {
            case (ColumnKind.Int, long number):
                writer.Write(number);
                break;
            case (ColumnKind.Float, double number):
                writer.Write(number);
                break;
            case (ColumnKind.Bit, long bit):
                writer.Write(bit != 0);
                break;
            case (ColumnKind.DateTime, DateTime time):
                writer.Write((time.Date - new DateTime(1900, 1, 1)).Days);
                writer.Write((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3));
                break;
        }
    }

    public void Dispose()
    {
        _listener.Stop();
        _database.Dispose();
    }

    private sealed class PayloadReader(byte[] data, int position)
    {
        public bool End => position >= data.Length;

        public byte Byte() => data[position++];

        public ushort UInt16() => BitConverter.ToUInt16(Bytes(2));

        public byte[] Bytes(int count)
        {
            position += count;
            return data[(position - count)..position];
        }

        public string Chars(int count) => Encoding.Unicode.GetString(Bytes(count * 2));

        // A parameter's TYPE_INFO and value: nvarchar (PLP when max), int, bit, float, datetime, decimal.
        public object? Value()
        {
            var type = Byte();
            if (type == 0xE7)
            {
                var max = UInt16();
                Bytes(Collation.Length);
                if (max != 0xFFFF)
                {
                    var length = UInt16();
                    return length == 0xFFFF ? null : Encoding.Unicode.GetString(Bytes(length));
                }
                if (BitConverter.ToUInt64(Bytes(8)) == ulong.MaxValue)
                {
                    return null;
                }
                var text = new MemoryStream();
                for (var chunk = BitConverter.ToInt32(Bytes(4)); chunk > 0; chunk = BitConverter.ToInt32(Bytes(4)))
                {
                    text.Write(Bytes(chunk));
                }
                return Encoding.Unicode.GetString(text.ToArray());
            }
            var typeInfo = Bytes(type is 0x6A or 0x6C ? 3 : 1); // length (, precision, scale)
            var size = Byte();
            if (size == 0)
            {
                return null;
            }
            var bytes = Bytes(size);
            return type switch
            {
                0x26 => size switch { 1 => bytes[0], 2 => BitConverter.ToInt16(bytes), 4 => BitConverter.ToInt32(bytes), _ => BitConverter.ToInt64(bytes) },
                0x68 => bytes[0],
                0x6D => size == 4 ? BitConverter.ToSingle(bytes) : BitConverter.ToDouble(bytes),
                0x6F => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(bytes)).AddMilliseconds(BitConverter.ToUInt32(bytes, 4) / 0.3)
                    .ToString(SqliteDatabase.DateFormat, CultureInfo.InvariantCulture),
                0x6A or 0x6C => (bytes[0] == 1 ? 1 : -1) * (double)new BigInteger(bytes[1..], isUnsigned: true) / Math.Pow(10, typeInfo[^1]),
                _ => throw new NotSupportedException($"The stand-in does not take parameters of TDS type 0x{type:X2}."),
            };
        }
    }
}
