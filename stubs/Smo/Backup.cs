// Stand-in for SMO's Backup (Microsoft.SqlServer.Management.Smo): one BACKUP DATABASE statement sent through
// System.Data.SqlClient, the server's messages raised as SMO raises them. Only what FrmDbBackup calls.
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Smo
{
    public enum BackupActionType { Database }
    public enum BackupTruncateLogType { Truncate }
    public enum DeviceType { File }

    public class BackupDeviceItem
    {
        public BackupDeviceItem(string name, DeviceType deviceType)
        {
            Name = name;
            DeviceType = deviceType;
        }

        public string Name { get; }
        public DeviceType DeviceType { get; }
    }

    public class PercentCompleteEventArgs : ServerMessageEventArgs
    {
        /// <summary>
        /// Holds only the server message; SMO's PercentCompleteEventArgs also exposes a Percent
        /// property, which this stub lacks.
        /// </summary>
        public PercentCompleteEventArgs(SqlError error) : base(error) { }
    }

    public delegate void PercentCompleteEventHandler(object sender, PercentCompleteEventArgs e);

    public class Backup
    {
        public BackupActionType Action { get; set; }
        public string Database { get; set; }
        public bool Incremental { get; set; }
        public bool Initialize { get; set; }
        public BackupTruncateLogType LogTruncation { get; set; }
        public List<BackupDeviceItem> Devices { get; } = new List<BackupDeviceItem>();
        public int PercentCompleteNotification { get; set; }

        public event ServerMessageEventHandler Complete;
        public event PercentCompleteEventHandler PercentComplete;
        public event ServerMessageEventHandler Information;
        public event ServerMessageEventHandler NextMedia;  //テープ用: ディスクへのバックアップでは発生しない

        /// <summary>
        /// A failed backup surfaces as the SqlException thrown by ExecuteNonQuery, whereas SMO's
        /// SqlBackup wraps such failures in FailedOperationException.
        /// </summary>
        public void SqlBackup(Server srv)
        {
            using (var connection = srv.ConnectionContext.Open(null))
            using (var command = new SqlCommand { Connection = connection, CommandTimeout = 0 })
            {
                command.CommandText = "BACKUP DATABASE @db TO "
                    + string.Join(", ", Devices.Select((device, i) => "DISK = @file" + i))
                    + " WITH " + (Initialize ? "INIT" : "NOINIT") + (Incremental ? ", DIFFERENTIAL" : "")
                    + ", STATS = " + PercentCompleteNotification;
                command.Parameters.AddWithValue("@db", Database);
                for (int i = 0; i < Devices.Count; i++)
                {
                    command.Parameters.AddWithValue("@file" + i, Devices[i].Name);
                }
                connection.InfoMessage += (sender, e) =>
                {
                    foreach (SqlError error in e.Errors)
                    {
                        if (error.Number == 3211) PercentComplete?.Invoke(this, new PercentCompleteEventArgs(error));
                        else if (error.Number == 3014) Complete?.Invoke(this, new ServerMessageEventArgs(error));
                        else Information?.Invoke(this, new ServerMessageEventArgs(error));
                    }
                };
                command.ExecuteNonQuery();
            }
        }
    }
}
