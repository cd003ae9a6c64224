// Stand-in for SQL Server: a TDS 7.4 server on 127.0.0.1 that hands every statement to one SQLite file.
// Only what the program's SqlClient calls need: PRELOGIN (no encryption), LOGIN7, SQL batches,
// RPC sp_executesql with NVARCHAR and INTN parameters, attention.
// Arguments: port, database file, schema file run when the database file is new.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

int port = int.Parse(args[0]);
string connectionString = new SqliteConnectionStringBuilder { DataSource = args[1] }.ToString();
if (!File.Exists(args[1]))
{
    using var db = new SqliteConnection(connectionString);
    db.Open();
    using var schema = db.CreateCommand();
    schema.CommandText = Tds.Strip(File.ReadAllText(args[2]));
    schema.ExecuteNonQuery();
}
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port}, data in {args[1]}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Tds(client, connectionString).Serve());
}

class Tds(TcpClient client, string connectionString)
{
    // Latin1_General_CI_AS
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    readonly NetworkStream net = client.GetStream();
    readonly SqliteConnection db = new(connectionString);
    BinaryWriter w;

    /// <summary>
    /// Every dbo. or [dbo]. prefix is deleted anywhere in the text, even inside string literals.
    /// SQLite has no such schema, whereas SQL Server resolves it.
    /// </summary>
    public static string Strip(string sql) => Regex.Replace(sql, @"\[dbo\]\.|\bdbo\.", "", RegexOptions.IgnoreCase);

    public void Serve()
    {
        using (client)
        using (db)
        {
            db.Open();
            while (Read(out byte type, out byte[] msg))
            {
                w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                try
                {
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        // Any user name, any password and any database name are accepted, and the
                        // name is echoed back unchecked. SQL Server would refuse bad credentials
                        // or an unknown database.
                        case 0x10: Login(msg); break;
                        case 0x01: Execute(Encoding.Unicode.GetString(msg, BitConverter.ToInt32(msg), msg.Length - BitConverter.ToInt32(msg)), [], false); break;
                        case 0x03: Rpc(msg); break;
                        case 0x06: Done(0xFD, 0x0020, 0); break;
                        default: throw new NotSupportedException($"message type 0x{type:X2}");
                    }
                }
                catch (Exception e) when (e is not IOException)
                {
                    Error(e.Message);
                    Done(0xFD, 0x0002, 0);
                }
                Send(((MemoryStream)w.BaseStream).ToArray());
            }
        }
    }

    bool Read(out byte type, out byte[] msg)
    {
        var body = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        msg = null;
        try
        {
            do
            {
                net.ReadExactly(header);
                type = header[0];
                byte[] part = new byte[(header[2] << 8 | header[3]) - 8];
                net.ReadExactly(part);
                body.Write(part);
            } while ((header[1] & 0x01) == 0);
        }
        catch (IOException)
        {
            return false;
        }
        msg = body.ToArray();
        return true;
    }

    // Packets of at most 4096 bytes, the smallest size a client starts with; status 0x01 marks the last.
    void Send(byte[] data)
    {
        byte id = 1;
        for (int p = 0; ; p += 4088)
        {
            int n = Math.Min(4088, data.Length - p);
            bool last = p + n >= data.Length;
            net.Write([0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0]);
            net.Write(data, p, n);
            if (last) return;
        }
    }

    void PreLogin()
    {
        // VERSION, ENCRYPTION = not supported, INSTOPT, THREADID, MARS = off
        byte[][] options = [[12, 0, 0x07, 0xD0, 0, 0], [0x02], [0], [0, 0, 0, 0], [0]];
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Write([(byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length]);
            offset += options[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (byte[] option in options) w.Write(option);
    }

    void Login(byte[] msg)
    {
        // the database the client asked for: offset and length in characters at 68 and 70
        byte[] database = msg[BitConverter.ToUInt16(msg, 68)..][..(BitConverter.ToUInt16(msg, 70) * 2)];
        w.Write((byte)0xE3); w.Write((ushort)(3 + database.Length)); w.Write((byte)1);
        w.Write((byte)(database.Length / 2)); w.Write(database); w.Write((byte)0);
        w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0);
        byte[] name = Encoding.Unicode.GetBytes("SQL Server stand-in");
        w.Write((byte)0xAD); w.Write((ushort)(10 + name.Length)); w.Write((byte)1); w.Write([0x74, 0, 0, 0x04]);
        w.Write((byte)(name.Length / 2)); w.Write(name); w.Write([12, 0, 0x07, 0xD0]);
        Done(0xFD, 0, 0);
    }

    // sp_executesql: @stmt, @params, then the values, bound by name.
    void Rpc(byte[] msg)
    {
        int p = BitConverter.ToInt32(msg);
        if (BitConverter.ToUInt16(msg, p) != 0xFFFF || BitConverter.ToUInt16(msg, p + 2) != 10)
            throw new NotSupportedException("only sp_executesql");
        p += 6;
        var values = new List<(string Name, object Value)>();
        // Only NVARCHAR and INTN parameters are read; any other type fails the whole call. SQL
        // Server takes every type.
        while (p < msg.Length)
        {
            string name = Encoding.Unicode.GetString(msg, p + 1, msg[p] * 2);
            p += 1 + msg[p] * 2 + 1;
            byte type = msg[p++];
            object value;
            if (type == 0xE7)
            {
                int length = BitConverter.ToUInt16(msg, p + 7);
                p += 9;
                value = length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(msg, p, length);
                if (length != 0xFFFF) p += length;
            }
            else if (type == 0x26)
            {
                int length = msg[p + 1];
                p += 2;
                value = length switch
                {
                    0 => DBNull.Value,
                    1 => msg[p],
                    2 => BitConverter.ToInt16(msg, p),
                    4 => BitConverter.ToInt32(msg, p),
                    _ => BitConverter.ToInt64(msg, p),
                };
                p += length;
            }
            else throw new NotSupportedException($"parameter type 0x{type:X2}");
            values.Add((name, value));
        }
        Execute((string)values[0].Value, values.Skip(2).Select(v => new SqliteParameter(v.Name, v.Value)).ToArray(), true);
    }

    void Execute(string sql, SqliteParameter[] parameters, bool rpc)
    {
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        ushort status = 0;
        long count = 0;
        try
        {
            using var command = db.CreateCommand();
            // the rows that INSERT, UPDATE and DELETE changed, counted by SQLite itself
            command.CommandText = "SELECT total_changes()";
            long before = (long)command.ExecuteScalar();
            command.CommandText = Strip(sql);
            command.Parameters.AddRange(parameters);
            using var reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount > 0) Rows(reader, done);
            } while (reader.NextResult());
            reader.Close();
            command.CommandText = "SELECT total_changes()";
            command.Parameters.Clear();
            if (reader.RecordsAffected >= 0) (status, count) = ((ushort)0x0010, (long)command.ExecuteScalar() - before);
        }
        catch (SqliteException e)
        {
            Error(e.Message);
            status = 0x0002;
        }
        if (!rpc)
        {
            Done(0xFD, status, count);
            return;
        }
        Done(0xFF, (ushort)(status | 0x0001), count);
        w.Write((byte)0x79); w.Write(0);
        Done(0xFE, (ushort)(status & 0x0002), 0);
    }

    // One result set: the column types come from the values (integer bigint, real float, else nvarchar).
    void Rows(SqliteDataReader reader, byte done)
    {
        var rows = new List<object[]>();
        int[] kinds = new int[reader.FieldCount];
        while (reader.Read())
        {
            object[] row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
            for (int i = 0; i < row.Length; i++)
                kinds[i] = Math.Max(kinds[i], row[i] switch { DBNull => 0, long => 1, double => 2, _ => 3 });
        }
        w.Write((byte)0x81); w.Write((ushort)kinds.Length);
        for (int i = 0; i < kinds.Length; i++)
        {
            w.Write(0); w.Write((ushort)0x0001);
            if (kinds[i] == 1) w.Write([0x26, 8]);
            else if (kinds[i] == 2) w.Write([0x6D, 8]);
            else { w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); }
            string name = reader.GetName(i);
            w.Write((byte)name.Length); w.Write(Encoding.Unicode.GetBytes(name));
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < row.Length; i++)
            {
                if (kinds[i] is 1 or 2)
                {
                    w.Write((byte)(row[i] is DBNull ? 0 : 8));
                    if (row[i] is DBNull) continue;
                    if (kinds[i] == 1) w.Write((long)row[i]); else w.Write(Convert.ToDouble(row[i]));
                }
                else if (row[i] is DBNull) w.Write((ushort)0xFFFF);
                else
                {
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
                    w.Write((ushort)text.Length); w.Write(text);
                }
            }
        }
        Done(done, 0x0011, rows.Count, 0xC1);
    }

    void Error(string message)
    {
        byte[] text = Encoding.Unicode.GetBytes(message);
        w.Write((byte)0xAA); w.Write((ushort)(14 + text.Length));
        // Every error is number 50000, state 1, class 16, carrying SQLite's own message. SQL
        // Server would send its own error numbers and wording.
        w.Write(50000); w.Write((byte)1); w.Write((byte)16);
        w.Write((ushort)message.Length); w.Write(text);
        w.Write((byte)0); w.Write((byte)0); w.Write(1);
    }

    void Done(byte token, ushort status, long count, ushort command = 0)
    {
        w.Write(token); w.Write(status); w.Write(command); w.Write(count);
    }
}
