// Stand-in for SQL Server, which can't be had here: a small TDS listener on 127.0.0.1 that hands every call on to
// MariaDB through MySqlConnector. It speaks the part of TDS 7.4 that the program's SqlClient uses: PRELOGIN (no
// encryption), LOGIN7 (the login's user, password and database open the MariaDB connection), transaction manager
// requests, and RPC requests for stored procedures and sp_executesql. It knows no procedure: MariaDB does the work.
// Usage: SqlServer PORT [MARIADB-CONNECTION-STRING]
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

// Accepts connections without end and gives each client its own thread and Session. Each Session
// turns every TDS request into a call on its own MariaDB connection and buffers the whole answer
// before sending it.
int port = int.Parse(args[0]);
string mariaDb = args.Length > 1 ? args[1] : "Server=/run/mysqld/mysqld.sock;Protocol=Unix";
TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
while (true)
{
    TcpClient client = listener.AcceptTcpClient();
    new Thread(new Session(client, mariaDb).Run).Start();
}

class Session
{
    const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly string mariaDb;
    MySqlConnection db;
    MySqlTransaction transaction;
    long transactionId;

    public Session(TcpClient client, string mariaDb)
    {
        this.client = client;
        this.stream = client.GetStream();
        this.mariaDb = mariaDb;
    }

    public void Run()
    {
        try
        {
            byte type;
            byte[] message;
            while (Receive(out type, out message))
            {
                MemoryStream response = new MemoryStream();
                BinaryWriter w = new BinaryWriter(response, Encoding.Unicode);
                try
                {
                    Handle(type, message, w);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    response.SetLength(0);
                    Token(w, 0xAA, b =>
                    {
                        // Errors carry MariaDB's own error number, or 50000 for any other
                        // exception, always with state 1 and class 16, unlike SQL Server, which
                        // reports its own error numbers and severities.
                        b.Write(e is MySqlException mysql ? mysql.Number : 50000);
                        b.Write((byte)1);
                        b.Write((byte)16);
                        b.Write((ushort)e.Message.Length);
                        b.Write(e.Message.ToCharArray());
                        BVarchar(b, "MariaDB");
                        BVarchar(b, "");
                        b.Write(1);
                    });
                    DoneToken(w, type == 0x03 ? DoneProc : Done, DoneError, 0);
                }
                Send(response.ToArray());
            }
        }
        catch (IOException) { }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    void Handle(byte type, byte[] d, BinaryWriter w)
    {
        switch (type)
        {
            case 0x12: // PRELOGIN: VERSION and ENCRYPTION (not supported), so no TLS is started
                w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 });
                break;
            case 0x10: // LOGIN7
                Login(d, w);
                break;
            case 0x0E: // transaction manager request, after ALL_HEADERS
                TransactionRequest(BitConverter.ToUInt16(d, BitConverter.ToInt32(d, 0)), w);
                DoneToken(w, Done, 0, 0);
                break;
            case 0x03:
                Rpc(d, w);
                break;
            default:
                throw new NotSupportedException("TDS packet type 0x" + type.ToString("X2") + " is not served by the stand-in");
        }
    }

    void Login(byte[] d, BinaryWriter w)
    {
        byte[] password = new byte[BitConverter.ToUInt16(d, 46) * 2];
        for (int i = 0; i < password.Length; i++)
        {
            int b = d[BitConverter.ToUInt16(d, 44) + i] ^ 0xA5;
            password[i] = (byte)((b >> 4) | ((b & 0x0F) << 4));
        }
        string database = LoginField(d, 68);
        MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(mariaDb);
        builder.UserID = LoginField(d, 40);
        builder.Password = Encoding.Unicode.GetString(password);
        builder.Database = database;
        db = new MySqlConnection(builder.ConnectionString);
        db.Open();

        Token(w, 0xE3, b => { b.Write((byte)1); BVarchar(b, database); BVarchar(b, ""); });
        Token(w, 0xE3, b => { b.Write((byte)7); b.Write((byte)5); b.Write(Collation); b.Write((byte)0); });
        Token(w, 0xAD, b =>
        {
            b.Write((byte)1);
            b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarchar(b, "SQL Server stand-in");
            b.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        });
        DoneToken(w, Done, 0, 0);
    }

    static string LoginField(byte[] d, int at)
    {
        return Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
    }

    // Begin, commit or rollback on the client's MariaDB connection, answered with the ENVCHANGE that SqlClient waits for
    void TransactionRequest(ushort request, BinaryWriter w)
    {
        byte change;
        if (request == 5)
        {
            transaction = db.BeginTransaction();
            transactionId++;
            change = 8;
        }
        else if (request == 7 || request == 8)
        {
            if (request == 7)
                transaction.Commit();
            else
                transaction.Rollback();
            transaction = null;
            change = (byte)(request == 7 ? 9 : 10);
        }
        else
            throw new NotSupportedException("Transaction request " + request + " is not served by the stand-in");

        Token(w, 0xE3, b =>
        {
            b.Write(change);
            b.Write((byte)(change == 8 ? 8 : 0));
            if (change == 8) b.Write(transactionId);
            b.Write((byte)(change == 8 ? 0 : 8));
            if (change != 8) b.Write(transactionId);
        });
    }

    // A stored procedure by name, or sp_executesql (procedure id 10): its statement, its declarations, then its values
    void Rpc(byte[] d, BinaryWriter w)
    {
        int p = BitConverter.ToInt32(d, 0);
        int nameLength = BitConverter.ToUInt16(d, p);
        string procedure = null;
        if (nameLength != 0xFFFF)
            procedure = Encoding.Unicode.GetString(d, p + 2, nameLength * 2);
        else if (BitConverter.ToUInt16(d, p + 2) != 10)
            throw new NotSupportedException("Only sp_executesql is served among the system procedures");
        p += procedure == null ? 6 : 4 + nameLength * 2;

        List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
        while (p < d.Length)
        {
            string name = Encoding.Unicode.GetString(d, p + 1, d[p] * 2);
            p += 1 + d[p] * 2 + 1;
            byte type = d[p++];
            object value;
            if (type == 0x26 || type == 0x68 || type == 0x6D) // INTN, BITN, FLTN
            {
                int length = d[p + 1];
                p += 2;
                if (length == 0) value = DBNull.Value;
                else if (type == 0x68) value = d[p] != 0;
                else if (type == 0x6D) value = length == 4 ? BitConverter.ToSingle(d, p) : BitConverter.ToDouble(d, p);
                else value = length == 8 ? BitConverter.ToInt64(d, p) : length == 4 ? BitConverter.ToInt32(d, p) : length == 2 ? BitConverter.ToInt16(d, p) : d[p];
                p += length;
            }
            else if (type == 0xE7 || type == 0xEF) // NVARCHAR, NCHAR
            {
                int length = BitConverter.ToUInt16(d, p + 7);
                p += 9;
                value = length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(d, p, length);
                p += length == 0xFFFF ? 0 : length;
            }
            else
                throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not served by the stand-in");
            parameters.Add(new KeyValuePair<string, object>(name, value));
        }

        // The statement text of sp_executesql goes to MariaDB unchanged, so it runs as MariaDB SQL
        // rather than as T-SQL, as it would on SQL Server.
        MySqlCommand command = new MySqlCommand(procedure ?? (string)parameters[0].Value, db, transaction);
        if (procedure != null)
            command.CommandType = CommandType.StoredProcedure;
        foreach (KeyValuePair<string, object> parameter in procedure == null ? parameters.Skip(2) : parameters)
            command.Parameters.AddWithValue(parameter.Key, parameter.Value);

        using (command)
        using (MySqlDataReader reader = command.ExecuteReader())
        {
            do
            {
                if (reader.FieldCount > 0)
                    ResultSet(reader, w);
            } while (reader.NextResult());
            // Only a DONEPROC follows, with no RETURNSTATUS or RETURNVALUE token, so unlike SQL
            // Server the stub returns no procedure return value and no output parameters.
            DoneToken(w, DoneProc, reader.RecordsAffected >= 0 ? DoneCount : (ushort)0, reader.RecordsAffected);
        }
    }

    // COLMETADATA and ROW tokens typed from MariaDB's columns: int, bigint, float, bit, datetime, else nvarchar
    static void ResultSet(MySqlDataReader reader, BinaryWriter w)
    {
        TypeCode[] types = new TypeCode[reader.FieldCount];
        w.Write((byte)0x81);
        w.Write((ushort)types.Length);
        for (int i = 0; i < types.Length; i++)
        {
            types[i] = Kind(Type.GetTypeCode(reader.GetFieldType(i)));
            w.Write(0);
            w.Write((ushort)1);
            switch (types[i])
            {
                case TypeCode.Int32: w.Write(new byte[] { 0x26, 4 }); break;
                case TypeCode.Int64: w.Write(new byte[] { 0x26, 8 }); break;
                case TypeCode.Double: w.Write(new byte[] { 0x6D, 8 }); break;
                case TypeCode.Boolean: w.Write(new byte[] { 0x68, 1 }); break;
                case TypeCode.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
                default: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); break;
            }
            BVarchar(w, reader.GetName(i));
        }

        long rows = 0;
        while (reader.Read())
        {
            rows++;
            w.Write((byte)0xD1);
            for (int i = 0; i < types.Length; i++)
            {
                object value = reader.GetValue(i);
                if (value == DBNull.Value)
                {
                    if (types[i] == TypeCode.String) w.Write((ushort)0xFFFF);
                    else w.Write((byte)0);
                    continue;
                }
                switch (types[i])
                {
                    case TypeCode.Int32: w.Write((byte)4); w.Write(Convert.ToInt32(value)); break;
                    case TypeCode.Int64: w.Write((byte)8); w.Write(Convert.ToInt64(value)); break;
                    case TypeCode.Double: w.Write((byte)8); w.Write(Convert.ToDouble(value)); break;
                    case TypeCode.Boolean: w.Write((byte)1); w.Write(Convert.ToBoolean(value)); break;
                    case TypeCode.DateTime:
                        DateTime date = (DateTime)value;
                        w.Write((byte)8);
                        w.Write((date.Date - new DateTime(1900, 1, 1)).Days);
                        w.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                        break;
                    default:
                        string text = Convert.ToString(value);
                        w.Write((ushort)(text.Length * 2));
                        w.Write(text.ToCharArray());
                        break;
                }
            }
        }
        DoneToken(w, DoneInProc, DoneMore | DoneCount, rows, 0xC1);
    }

    static TypeCode Kind(TypeCode code)
    {
        switch (code)
        {
            case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16: case TypeCode.Int32:
                return TypeCode.Int32;
            case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                return TypeCode.Int64;
            // Decimal columns are sent as float, so the client reads a double where SQL Server
            // would give it a decimal.
            case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                return TypeCode.Double;
            case TypeCode.Boolean: case TypeCode.DateTime:
                return code;
            default:
                return TypeCode.String;
        }
    }

    static void DoneToken(BinaryWriter w, byte token, ushort status, long rows, ushort command = 0)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(rows);
    }

    static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
    {
        MemoryStream data = new MemoryStream();
        body(new BinaryWriter(data, Encoding.Unicode));
        w.Write(token);
        w.Write((ushort)data.Length);
        w.Write(data.ToArray());
    }

    static void BVarchar(BinaryWriter w, string text)
    {
        w.Write((byte)text.Length);
        w.Write(text.ToCharArray());
    }

    // A message is one or more packets: an 8-byte header (type, status with EOM in bit 0, big-endian length) and data
    bool Receive(out byte type, out byte[] message)
    {
        MemoryStream data = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        do
        {
            if (stream.ReadAtLeast(header, 8, false) < 8)
            {
                message = null;
                return false;
            }
            type = header[0];
            byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            data.Write(body);
        } while ((header[1] & 0x01) == 0);
        message = data.ToArray();
        return true;
    }

    // The response as tabular result packets of at most 4096 bytes, the last marked EOM
    void Send(byte[] response)
    {
        int packet = 0;
        for (int offset = 0; offset == 0 || offset < response.Length; offset += 4088)
        {
            // Packets are always cut at 4096 bytes. The packet size the client asks for in LOGIN7
            // is ignored and never confirmed by an ENVCHANGE, unlike SQL Server.
            int length = Math.Min(4088, response.Length - offset);
            bool last = offset + length >= response.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)++packet, 0 });
            stream.Write(response, offset, length);
        }
    }
}
