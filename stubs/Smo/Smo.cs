// Stand-in for SMO's Microsoft.SqlServer.Management.Smo: Server, Database, the scripted objects, Scripter
// and SmoApplication, with only the members that FrmDbBackup calls. Each one sends T-SQL through
// System.Data.SqlClient to the server that its ServerConnection names.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Sdk.Sfc;

namespace Microsoft.SqlServer.Management.Smo
{
    public class Server
    {
        //EnumObjects で列挙したオブジェクト(Urn → オブジェクト)
        internal readonly Dictionary<string, SqlSmoObject> Objects = new Dictionary<string, SqlSmoObject>();

        public Server(ServerConnection serverConnection)
        {
            ConnectionContext = serverConnection;
            Databases = new DatabaseCollection(this);
        }

        public ServerConnection ConnectionContext { get; }
        public DatabaseCollection Databases { get; }

        /// <summary>
        /// Finds only objects that EnumObjects has already stored in Objects, and any other Urn
        /// throws KeyNotFoundException, whereas SMO looks the object up on the server.
        /// </summary>
        public SqlSmoObject GetSmoObject(Urn urn) => Objects[urn.Value];
    }

    public class DatabaseCollection
    {
        private readonly Server server;
        internal DatabaseCollection(Server server) { this.server = server; }
        /// <summary>
        /// Always returns a new Database, even for a name that does not exist, whereas SMO's
        /// collection gives null for an unknown name.
        /// </summary>
        public Database this[string name] => new Database(server, name);
    }

    [Flags]
    public enum DatabaseObjectTypes
    {
        StoredProcedure = 1,
        Table = 2,
        UserDefinedFunction = 4,
        View = 8
    }

    public class Database
    {
        internal Database(Server parent, string name)
        {
            Parent = parent;
            Name = name;
        }

        public Server Parent { get; }
        public string Name { get; }

        //種類ごとの sys.objects の type
        private static readonly Dictionary<DatabaseObjectTypes, string> TypeCodes = new Dictionary<DatabaseObjectTypes, string>
        {
            { DatabaseObjectTypes.StoredProcedure, "'P'" },
            { DatabaseObjectTypes.UserDefinedFunction, "'FN', 'IF', 'TF'" },
            { DatabaseObjectTypes.View, "'V'" },
            { DatabaseObjectTypes.Table, "'U'" }
        };

        /// <summary>
        /// Takes one type at a time: a combination of flags is not a key of TypeCodes and throws
        /// KeyNotFoundException, while SMO accepts combined flags.
        /// </summary>
        public DataTable EnumObjects(DatabaseObjectTypes types)
        {
            var table = new DataTable();
            table.Columns.Add("Schema");
            table.Columns.Add("Name");
            table.Columns.Add("Urn");
            using (var connection = Parent.ConnectionContext.Open(Name))
            using (var command = new SqlCommand("SELECT SCHEMA_NAME(schema_id) AS [Schema], name AS [Name], is_ms_shipped FROM sys.objects"
                + " WHERE type IN (" + TypeCodes[types] + ") ORDER BY [Schema], [Name]", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    SqlSmoObject smoObject = types == DatabaseObjectTypes.StoredProcedure ? new StoredProcedure()
                        : types == DatabaseObjectTypes.UserDefinedFunction ? new UserDefinedFunction()
                        : types == DatabaseObjectTypes.View ? (SqlSmoObject)new View() : new Table();
                    smoObject.Database = this;
                    smoObject.Schema = (string)reader["Schema"];
                    smoObject.Name = (string)reader["Name"];
                    smoObject.IsSystemObject = Convert.ToInt32(reader["is_ms_shipped"]) != 0;
                    string urn = $"Server[@Name='{connection.DataSource}']/Database[@Name='{Name}']/{types}[@Name='{smoObject.Name}' and @Schema='{smoObject.Schema}']";
                    Parent.Objects[urn] = smoObject;
                    table.Rows.Add(smoObject.Schema, smoObject.Name, urn);
                }
            }
            return table;
        }
    }

    public abstract class SqlSmoObject
    {
        internal Database Database { get; set; }
        public string Schema { get; internal set; }
        public string Name { get; internal set; }
        public bool IsSystemObject { get; internal set; }
    }

    public class StoredProcedure : SqlSmoObject { }
    public class UserDefinedFunction : SqlSmoObject { }
    public class View : SqlSmoObject { }
    public class Table : SqlSmoObject { }

    public class ScriptingOptions
    {
        public bool ScriptDrops { get; set; }
        public bool IncludeHeaders { get; set; }
        public bool Indexes { get; set; }
        public bool DriAll { get; set; }
        public bool EnforceScriptingOptions { get; set; }
        public bool PrimaryObject { get; set; }
        public bool SchemaQualify { get; set; }
        public bool AppendToFile { get; set; }
        public Encoding Encoding { get; set; } = Encoding.Unicode;
        public bool ToFileOnly { get; set; }
        public string FileName { get; set; }
    }

    public class Scripter
    {
        public Scripter(Server svr) { Server = svr; }

        public Server Server { get; set; }
        public ScriptingOptions Options { get; set; } = new ScriptingOptions();

        //各オブジェクトの CREATE スクリプトを取得し、FileName に出力
        public StringCollection Script(SqlSmoObject[] objects)
        {
            // Uses OBJECT_DEFINITION, which SQL Server answers only for modules such as
            // procedures, functions and views, not tables. ScriptDrops, Indexes, DriAll and
            // SchemaQualify are ignored, unlike in SMO.
            var script = new StringCollection();
            foreach (SqlSmoObject smoObject in objects)
            {
                string name = $"[{smoObject.Schema}].[{smoObject.Name}]";
                if (Options.IncludeHeaders)
                {
                    script.Add($"/****** Object:  {smoObject.GetType().Name} {name}    Script Date: {DateTime.Now} ******/");
                }
                using (var connection = Server.ConnectionContext.Open(smoObject.Database.Name))
                using (var command = new SqlCommand("SELECT OBJECT_DEFINITION(OBJECT_ID(@name))", connection))
                {
                    command.Parameters.AddWithValue("@name", name);
                    script.Add((string)command.ExecuteScalar());
                }
            }
            if (Options.FileName != null)
            {
                using (var writer = new StreamWriter(Options.FileName, Options.AppendToFile, Options.Encoding))
                {
                    foreach (string line in script)
                    {
                        writer.WriteLine(line);
                    }
                }
            }
            return Options.ToFileOnly ? new StringCollection() : script;
        }
    }

    public static class SmoApplication
    {
        //このマシンの SQL Browser (UDP 1434) にインスタンス一覧を問い合わせる
        public static DataTable EnumAvailableSqlServers(bool localOnly)
        {
            // Ignores localOnly, asks only the loopback SQL Browser and fills only Name, whereas
            // SMO's version can search the network and returns more columns.
            var table = new DataTable();
            table.Columns.Add("Name");
            using (var udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = 2000;
                var browser = new IPEndPoint(IPAddress.Loopback, 1434);
                udp.Send(new byte[] { 0x03 }, 1, browser);
                byte[] response;
                try
                {
                    response = udp.Receive(ref browser);
                }
                catch (SocketException)
                {
                    return table;  //応答なし: サーバーなし
                }
                string text = Encoding.ASCII.GetString(response, 3, response.Length - 3);
                foreach (string instance in text.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] fields = instance.Split(';');
                    table.Rows.Add(fields[3] == "MSSQLSERVER" ? fields[1] : fields[1] + "\\" + fields[3]);
                }
            }
            return table;
        }
    }
}
