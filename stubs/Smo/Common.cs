// Stand-in for SMO's Microsoft.SqlServer.Management.Common and .Sdk.Sfc: only the members that
// FrmDbBackup calls. The real SMO cannot work under Mono; this one talks T-SQL through System.Data.SqlClient.
using System;
using System.Data.SqlClient;

namespace Microsoft.SqlServer.Management.Common
{
    /// <summary>
    /// Each Open call builds and opens a new SqlConnection that the caller disposes, whereas SMO's
    /// ServerConnection keeps its own connection for the Server.
    /// </summary>
    public class ServerConnection
    {
        public string ConnectionString { get; set; }
        public string ServerInstance { get; set; }
        public bool LoginSecure { get; set; } = true;
        public string Login { get; set; }
        public string Password { get; set; }

        //接続を開く(database が null なら接続文字列のままのDB)
        internal SqlConnection Open(string database)
        {
            var builder = new SqlConnectionStringBuilder(ConnectionString ?? "");
            if (ConnectionString == null)
            {
                builder.DataSource = ServerInstance;
                builder.IntegratedSecurity = LoginSecure;
                if (!LoginSecure)
                {
                    builder.UserID = Login;
                    builder.Password = Password;
                }
            }
            if (database != null)
            {
                builder.InitialCatalog = database;
            }
            var connection = new SqlConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }
    }

    public class ServerMessageEventArgs : EventArgs
    {
        public ServerMessageEventArgs(SqlError error) { Error = error; }
        public SqlError Error { get; }
    }

    public delegate void ServerMessageEventHandler(object sender, ServerMessageEventArgs e);
}

namespace Microsoft.SqlServer.Management.Sdk.Sfc
{
    public class Urn
    {
        public Urn(string value) { Value = value; }
        public string Value { get; }
        public override string ToString() => Value;
    }
}
