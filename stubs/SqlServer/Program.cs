// A plain stand-in SQL Server for DbBackup's tests and tries: SQL Server does not run on these machines.
// It listens on loopback only and speaks enough TDS for Mono's System.Data.SqlClient (pre-login without
// encryption, login, SQL batch, RPC sp_executesql with NVARCHAR parameters), and answers SQL Browser requests
// on UDP 127.0.0.1:1434. Its databases are master and the folders of a data folder; their objects are the
// CREATE scripts inside them (<db>\<kind>\<schema>.<name>.sql). It answers the statements that DbBackup and
// the SMO stand-in send, and writes backup sets to the file that BACKUP names. Anything else is an error.
// Start: mono SqlServer.exe <data folder> <login> <password> [port [instance]]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        private static string dataFolder, login, password, instance, serverName;
        private static int port;
        private static readonly Dictionary<string, DateTime> lastFullBackup = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        //オブジェクトの種類(フォルダー名)と sys.objects の type
        private static readonly Dictionary<string, string[]> Kinds = new Dictionary<string, string[]>
        {
            { "StoredProcedure", new[] { "P" } },
            { "UserDefinedFunction", new[] { "FN", "IF", "TF" } },
            { "View", new[] { "V" } },
            { "Table", new[] { "U" } }
        };

        public static void Main(string[] args)
        {
            Start(args);
            Console.WriteLine($"Stand-in SQL Server {serverName}\\{instance} on 127.0.0.1:{port}, data {dataFolder}");
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start(string[] args)
        {
            dataFolder = args[0];
            login = args[1];
            password = args[2];
            port = args.Length > 3 ? int.Parse(args[3]) : 1433;
            instance = args.Length > 4 ? args[4] : "MSSQLSERVER";
            serverName = Dns.GetHostEntry(IPAddress.Loopback).HostName;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var browser = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
            new Thread(() => Browse(browser)) { IsBackground = true }.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Session(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        //---------<SQL Browser: インスタンス一覧(0x02, 0x03)、インスタンス指定(0x04)>---------
        private static void Browse(UdpClient udp)
        {
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] request = udp.Receive(ref from);
                if (request.Length == 0 || request[0] < 2 || request[0] > 4) continue;
                if (request[0] == 4 && !Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0').Equals(instance, StringComparison.OrdinalIgnoreCase)) continue;
                // Reports one instance with a fixed version string, whereas a real SQL Browser
                // lists every instance on the machine with its actual version.
                byte[] data = Encoding.ASCII.GetBytes($"ServerName;{serverName};InstanceName;{instance};IsClustered;No;Version;11.0.2100.60;tcp;{port};;");
                byte[] response = new byte[] { 0x05, (byte)data.Length, (byte)(data.Length >> 8) }.Concat(data).ToArray();
                udp.Send(response, response.Length, from);
            }
        }

        //---------<TDS セッション>---------
        private static void Session(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                string database = "";
                try
                {
                    while (database != null)
                    {
                        byte[] message = ReadMessage(stream, out byte type);
                        if (message == null) return;
                        var reply = new Reply();
                        switch (type)
                        {
                            case 0x12: reply.PreLogin(); break;
                            case 0x10: database = Login(message, reply); break;
                            case 0x01: Execute(Encoding.Unicode.GetString(message, BitConverter.ToInt32(message, 0), message.Length - BitConverter.ToInt32(message, 0)), new Dictionary<string, string>(), database, false, reply); break;
                            case 0x03: Rpc(message, database, reply); break;
                            case 0x06: reply.Done(0xFD, 0x0020, 0, 0); break;
                            // Other packet types close the connection without an answer, where SQL
                            // Server would reply.
                            default: return;
                        }
                        reply.Send(stream);
                    }
                }
                catch (IOException) { }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFully(stream, header)) return null;
                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, body)) return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
            }
            return true;
        }

        //---------<LOGIN7: ログイン名、パスワード、DB を確認>---------
        private static string Login(byte[] m, Reply reply)
        {
            string Field(int at) => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
            string user = Field(40), database = Field(68);
            byte[] scrambled = Encoding.Unicode.GetBytes(Field(44));
            string pass = Encoding.Unicode.GetString(scrambled.Select(b => (byte)((b ^ 0xA5) << 4 & 0xF0 | (b ^ 0xA5) >> 4)).ToArray());
            // An empty database in the login falls back to master, whereas SQL Server uses the
            // login's default database.
            if (database == "") database = "master";
            if (user == login && pass == password && DatabaseExists(database))
            {
                reply.EnvChange(1, database, "master");
                reply.EnvChange(7, null, null);
                // Announces a 4096-byte packet size whatever the client requested, and Send always
                // splits at that size, whereas SQL Server follows the size the client asks for.
                reply.EnvChange(4, "4096", "4096");
                reply.LoginAck();
                reply.Done(0xFD, 0, 0, 0);
                return database;
            }
            if (user == login && pass == password)
            {
                reply.Message(0xAA, 4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
            }
            reply.Message(0xAA, 18456, 14, $"Login failed for user '{user}'.");
            reply.Done(0xFD, 0x0002, 0, 0);
            return null;
        }

        //---------<RPC: sp_executesql と NVARCHAR パラメーター>---------
        private static void Rpc(byte[] m, string database, Reply reply)
        {
            int p = BitConverter.ToInt32(m, 0);
            int nameLength = BitConverter.ToUInt16(m, p);
            bool executeSql = nameLength == 0xFFFF ? BitConverter.ToUInt16(m, p + 2) == 10
                : Encoding.Unicode.GetString(m, p + 2, nameLength * 2).Equals("sp_executesql", StringComparison.OrdinalIgnoreCase);
            p += (nameLength == 0xFFFF ? 4 : 2 + nameLength * 2) + 2;
            var values = new List<KeyValuePair<string, string>>();
            while (p < m.Length)
            {
                string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                p += 1 + m[p] * 2 + 1;
                byte type = m[p];
                int maxLength = BitConverter.ToUInt16(m, p + 1);
                p += 8;
                if (!executeSql || (type != 0xE7 && type != 0xEF))
                {
                    reply.Message(0xAA, 8009, 16, $"The stand-in server takes sp_executesql with NVARCHAR parameters only (type 0x{type:X2}).");
                    reply.Done(0xFE, 0x0002, 0, 0);
                    return;
                }
                var value = new MemoryStream();
                bool isNull;
                if (maxLength == 0xFFFF)
                {
                    isNull = BitConverter.ToUInt64(m, p) == ulong.MaxValue;
                    p += 8;
                    for (int chunk; !isNull && (chunk = BitConverter.ToInt32(m, p)) > 0; p += chunk) value.Write(m, p += 4, chunk);
                    if (!isNull) p += 4;
                }
                else
                {
                    int length = BitConverter.ToUInt16(m, p);
                    isNull = length == 0xFFFF;
                    if (!isNull) value.Write(m, p + 2, length);
                    p += 2 + (isNull ? 0 : length);
                }
                values.Add(new KeyValuePair<string, string>(name, isNull ? null : Encoding.Unicode.GetString(value.ToArray())));
            }
            var parameters = values.Skip(2).ToDictionary(v => v.Key, v => v.Value, StringComparer.OrdinalIgnoreCase);
            Execute(values[0].Value, parameters, database, true, reply);
        }

        //---------<文の実行>---------
        private static void Execute(string sql, Dictionary<string, string> parameters, string database, bool rpc, Reply reply)
        {
            // A statement must match one of the fixed patterns below once whitespace is collapsed
            // and a trailing semicolon dropped. Equivalent T-SQL in another form gets error 102,
            // which SQL Server raises only for syntax errors.
            string statement = Regex.Replace(sql, @"\s+", " ").Trim().TrimEnd(';');
            const string Value = @"(@\w+|N?'(?:[^']|'')*')";
            string Arg(string token) => token.StartsWith("@") ? parameters[token] : token.Substring(token.IndexOf('\'') + 1, token.Length - token.IndexOf('\'') - 2).Replace("''", "'");
            Match match;
            int status = 0, rows = 0;
            if (Regex.IsMatch(statement, @"^select name from sys\.databases$", RegexOptions.IgnoreCase))
            {
                // Lists master and the data folder's subfolders only, whereas SQL Server also has
                // tempdb, model and msdb.
                var names = new[] { "master" }.Concat(Directory.GetDirectories(dataFolder).Select(Path.GetFileName)
                    .Where(n => !n.Equals("master", StringComparison.OrdinalIgnoreCase)).OrderBy(n => n)).ToList();
                reply.Columns(false, "name");
                names.ForEach(n => reply.Row(n));
                rows = names.Count;
            }
            else if ((match = Regex.Match(statement, @"^select schema_name\(schema_id\) as \[Schema\], name as \[Name\], is_ms_shipped from sys\.objects where type in \(('\w+'(?:, ?'\w+')*)\) order by \[Schema\], \[Name\]$", RegexOptions.IgnoreCase)).Success)
            {
                string[] types = match.Groups[1].Value.Split(',').Select(t => t.Trim(' ', '\'').ToUpperInvariant()).ToArray();
                // Every column goes out as NVARCHAR, so is_ms_shipped reaches the client as the
                // string "0" or "1" rather than a bit, and it is set only for the sys schema.
                reply.Columns(false, "Schema", "Name", "is_ms_shipped");
                foreach (string file in Objects(database).Where(f => Kinds[Path.GetFileName(Path.GetDirectoryName(f))].Intersect(types).Any())
                    .OrderBy(f => Path.GetFileNameWithoutExtension(f), StringComparer.OrdinalIgnoreCase))
                {
                    string[] schemaName = Path.GetFileNameWithoutExtension(file).Split(new[] { '.' }, 2);
                    reply.Row(schemaName[0], schemaName[1], schemaName[0] == "sys" ? "1" : "0");
                    rows++;
                }
            }
            else if ((match = Regex.Match(statement, @"^select object_definition\(object_id\(" + Value + @"\)\)$", RegexOptions.IgnoreCase)).Success)
            {
                // Returns the file text for any kind, tables included, whereas SQL Server gives
                // NULL for tables. A one-part name is looked up in dbo rather than the caller's
                // default schema.
                string[] parts = Arg(match.Groups[1].Value).Replace("[", "").Replace("]", "").Split('.');
                string fileName = (parts.Length == 1 ? "dbo." + parts[0] : parts[parts.Length - 2] + "." + parts[parts.Length - 1]) + ".sql";
                string file = Objects(database).FirstOrDefault(f => Path.GetFileName(f).Equals(fileName, StringComparison.OrdinalIgnoreCase));
                reply.Columns(true, "");
                reply.Row(file == null ? null : File.ReadAllText(file));
                rows = 1;
            }
            else if ((match = Regex.Match(statement, @"^backup database (\w+|\[[^\]]+\]|@\w+) to disk = " + Value + " with (.+)$", RegexOptions.IgnoreCase)).Success)
            {
                // Only a single DISK target followed by a WITH clause is accepted, whereas SQL
                // Server also takes several devices and a BACKUP without WITH.
                string target = match.Groups[1].Value.StartsWith("@") ? Arg(match.Groups[1].Value) : match.Groups[1].Value.Trim('[', ']');
                status = Backup(target, Arg(match.Groups[2].Value), match.Groups[3].Value.Split(',').Select(o => o.Trim().ToUpperInvariant()).ToList(), reply);
            }
            else
            {
                reply.Message(0xAA, 102, 15, "The stand-in server does not know this statement: " + statement);
                status = 0x0002;
            }
            if (rows > 0 || status == 0) status |= 0x0010;
            if (rpc)
            {
                reply.Done(0xFF, status | 0x0001, 0xC1, rows);
                reply.ReturnStatus(0);
                reply.Done(0xFE, status & 0x0002, 0xE0, 0);
            }
            else
            {
                reply.Done(0xFD, status, 0xC1, rows);
            }
        }

        //---------<BACKUP DATABASE: バックアップセットをファイルへ>---------
        private static int Backup(string database, string file, List<string> options, Reply reply)
        {
            // Writes a text listing of the database's script files rather than a real backup set.
            // STATS must carry a value and be the only option left, whereas SQL Server accepts a
            // bare STATS and many more options.
            bool differential = options.Remove("DIFFERENTIAL"), init = options.Remove("INIT");
            options.Remove("NOINIT");
            Match stats = Regex.Match(options.FirstOrDefault() ?? "", @"^STATS ?= ?(\d+)$");
            if (options.Count > (stats.Success ? 1 : 0))
            {
                reply.Message(0xAA, 155, 15, $"'{options.Last()}' is not a recognized BACKUP option.");
                return 0x0002;
            }
            if (!DatabaseExists(database))
            {
                reply.Message(0xAA, 911, 16, $"Database '{database}' does not exist. Make sure that the name is entered correctly.");
                reply.Message(0xAA, 3013, 16, "BACKUP DATABASE is terminating abnormally.");
                return 0x0002;
            }
            DateTime now = DateTime.Now, since = DateTime.MinValue;
            lock (lastFullBackup)
            {
                // The last full backup time lives only in memory, so after a restart a
                // differential fails with 3035, whereas SQL Server records the differential base
                // in the database itself.
                if (differential && !lastFullBackup.TryGetValue(database, out since))
                {
                    reply.Message(0xAA, 3035, 16, $"Cannot perform a differential backup for database \"{database}\", because a current database backup does not exist. Perform a full database backup by reissuing BACKUP DATABASE, omitting the WITH DIFFERENTIAL option.");
                    reply.Message(0xAA, 3013, 16, "BACKUP DATABASE is terminating abnormally.");
                    return 0x0002;
                }
            }
            List<string> objects = Objects(database).Where(f => File.GetLastWriteTime(f) > since).ToList();
            var set = new StringBuilder($"-- BACKUP SET {database} {(differential ? "DIFFERENTIAL" : "FULL")} {now:yyyy-MM-dd HH:mm:ss.fff}{Environment.NewLine}");
            objects.ForEach(f => set.AppendLine("-- " + f.Substring(dataFolder.Length).TrimStart(Path.DirectorySeparatorChar)).AppendLine(File.ReadAllText(f)));
            try
            {
                if (init) File.WriteAllText(file, set.ToString());
                else File.AppendAllText(file, set.ToString());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                reply.Message(0xAA, 3201, 16, $"Cannot open backup device '{file}'. Operating system error ({e.Message}).");
                reply.Message(0xAA, 3013, 16, "BACKUP DATABASE is terminating abnormally.");
                return 0x0002;
            }
            if (!differential)
            {
                lock (lastFullBackup) lastFullBackup[database] = now;
            }
            int step = stats.Success ? int.Parse(stats.Groups[1].Value) : 0;
            // All percent messages go out at once after the file is written, whereas SQL Server
            // sends them as the backup progresses.
            for (int percent = step; step > 0 && percent <= 100; percent += step)
            {
                reply.Message(0xAB, 3211, 0, $"{percent} percent processed.");
            }
            reply.Message(0xAB, 3014, 0, $"BACKUP DATABASE successfully processed {objects.Count} objects in {(DateTime.Now - now).TotalSeconds:0.000} seconds.");
            return 0;
        }

        private static bool DatabaseExists(string database) =>
            database.Equals("master", StringComparison.OrdinalIgnoreCase) || Directory.Exists(Path.Combine(dataFolder, database));

        //DB のオブジェクト: <db>\<種類>\<schema>.<name>.sql
        private static IEnumerable<string> Objects(string database) =>
            Kinds.Keys.Select(kind => Path.Combine(dataFolder, database, kind)).Where(Directory.Exists)
                .SelectMany(folder => Directory.GetFiles(folder, "*.sql"));

        //---------<応答のトークン>---------
        private class Reply
        {
            private readonly MemoryStream buffer = new MemoryStream();
            private readonly BinaryWriter writer;
            private bool maxColumns;
            private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

            public Reply() { writer = new BinaryWriter(buffer); }

            private void BVarChar(string text)
            {
                writer.Write((byte)text.Length);
                writer.Write(Encoding.Unicode.GetBytes(text));
            }

            public void PreLogin()
            {
                //VERSION, ENCRYPTION(未対応), INSTOPT, THREADID, MARS
                writer.Write(new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 4, 4, 0, 38, 0, 1, 0xFF,
                    11, 0, 0x08, 0x34, 0, 0, 2, 0, 0, 0, 0, 0, 0 });
            }

            public void EnvChange(byte type, string newValue, string oldValue)
            {
                var token = new MemoryStream();
                var w = new BinaryWriter(token);
                w.Write(type);
                if (type == 7)
                {
                    w.Write((byte)Collation.Length);
                    w.Write(Collation);
                    w.Write((byte)0);
                }
                else
                {
                    foreach (string text in new[] { newValue, oldValue })
                    {
                        w.Write((byte)text.Length);
                        w.Write(Encoding.Unicode.GetBytes(text));
                    }
                }
                writer.Write((byte)0xE3);
                writer.Write((ushort)token.Length);
                writer.Write(token.ToArray());
            }

            public void LoginAck()
            {
                const string Program = "Microsoft SQL Server";
                writer.Write((byte)0xAD);
                writer.Write((ushort)(1 + 4 + 1 + Program.Length * 2 + 4));
                writer.Write((byte)1);
                writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar(Program);
                writer.Write(new byte[] { 11, 0, 0x08, 0x34 });
            }

            //ERROR(0xAA) / INFO(0xAB)
            public void Message(byte token, int number, byte severity, string text)
            {
                writer.Write(token);
                writer.Write((ushort)(4 + 1 + 1 + 2 + text.Length * 2 + 1 + serverName.Length * 2 + 1 + 4));
                writer.Write(number);
                writer.Write((byte)1);
                writer.Write(severity);
                writer.Write((ushort)text.Length);
                writer.Write(Encoding.Unicode.GetBytes(text));
                BVarChar(serverName);
                BVarChar("");
                // The line number is always 1 and the procedure name empty, unlike SQL Server,
                // which reports where the message arose.
                writer.Write(1);
            }

            //NVARCHAR(4000) の列、max なら NVARCHAR(MAX)
            public void Columns(bool max, params string[] names)
            {
                maxColumns = max;
                writer.Write((byte)0x81);
                writer.Write((ushort)names.Length);
                foreach (string name in names)
                {
                    writer.Write(0);
                    writer.Write((ushort)0x0001);
                    writer.Write((byte)0xE7);
                    writer.Write((ushort)(max ? 0xFFFF : 8000));
                    writer.Write(Collation);
                    BVarChar(name);
                }
            }

            public void Row(params string[] values)
            {
                writer.Write((byte)0xD1);
                foreach (string value in values)
                {
                    byte[] data = value == null ? null : Encoding.Unicode.GetBytes(value);
                    if (maxColumns)
                    {
                        //PLP: 全体の長さ、チャンク、終端
                        writer.Write(data == null ? ulong.MaxValue : (ulong)data.Length);
                        if (data == null) continue;
                        if (data.Length > 0)
                        {
                            writer.Write(data.Length);
                            writer.Write(data);
                        }
                        writer.Write(0);
                    }
                    else
                    {
                        writer.Write((ushort)(data == null ? 0xFFFF : data.Length));
                        if (data != null) writer.Write(data);
                    }
                }
            }

            public void ReturnStatus(int value)
            {
                writer.Write((byte)0x79);
                writer.Write(value);
            }

            //DONE(0xFD) / DONEPROC(0xFE) / DONEINPROC(0xFF)
            public void Done(byte token, int status, int command, long rows)
            {
                writer.Write(token);
                writer.Write((ushort)status);
                writer.Write((ushort)command);
                writer.Write(rows);
            }

            //4096 バイトごとのパケットで送る
            public void Send(Stream stream)
            {
                byte[] data = buffer.ToArray();
                byte packetId = 1;
                for (int offset = 0; offset < data.Length || offset == 0; offset += 4088)
                {
                    int length = Math.Min(4088, data.Length - offset);
                    bool last = offset + length >= data.Length;
                    stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 }, 0, 8);
                    stream.Write(data, offset, length);
                    if (last) break;
                }
            }
        }
    }
}
