/*
 * End-to-end tests of DbBackup's jobs: each test creates a Harness, starts the form, operates its
 * controls by name, and then checks the recorded message-box texts, the backup and script files
 * under a fresh save folder, and the INI values. Backup files are read as plain text and split
 * into sections at each "-- BACKUP SET " line, and export logs are read as Shift JIS. The
 * command-line paths run either DbBackup.exe or this test assembly as a child process, and the
 * last test exercises IniFile on its own. All tests use the sample data copied once per process,
 * and one of them changes a file timestamp in that shared copy.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DbBackup.Tests
{
    //DbBackup の各ジョブ(Program から起動、スタンドインサーバーに対して)
    public class JobTests
    {
        /// <summary>
        /// Export logs are read in this encoding so that their Japanese text compares correctly.
        /// </summary>
        private static readonly Encoding ShiftJis = Encoding.GetEncoding("shift_jis");

        /// <summary>
        /// Multiline makes ^ match at each line start, and Skip(1) drops the text before the first
        /// marker, so each element is one backup set that begins with the rest of its marker line,
        /// e.g. "SalesDb FULL".
        /// </summary>
        private static string[] Sets(string backupFile) => Regex.Split(File.ReadAllText(backupFile), "^-- BACKUP SET ", RegexOptions.Multiline).Skip(1).ToArray();

        [Fact]
        public void Start_ShowsInstanceAndSaveFolderOfIni()
        {
            using (var app = new Harness("/tmp/bk"))
            {
                app.Start();
                Assert.Equal(Harness.Server, app.Text("CmbSvrInstance"));
                Assert.Equal("/tmp/bk", app.Text("TxtSaveFld"));
            }
        }

        [Fact]
        public void RefreshServers_ListsTheInstanceOfSqlBrowser()
        {
            using (var app = new Harness())
            {
                app.Start();
                app.Click("BtnSqlList");
                // The combo box items are read on the UI thread after the refresh click has
                // returned.
                Assert.Contains(Harness.Server, app.Get(f => ((ComboBox)Harness.Find(f, "CmbSvrInstance")).Items.Cast<string>().ToList()));
            }
        }

        [Fact]
        public void Connect_ListsDatabases_WrongPasswordShowsErrorAndEmptyList()
        {
            using (var app = new Harness())
            {
                app.Start();
                app.Connect();
                // The list shows master followed by the three sample databases, in this order.
                Assert.Equal(new[] { "master", "NoFullDb", "SalesDb", "StockDb" }, app.Databases());

                // Only the next login is affected; Connect then shows the server's login error as
                // the newest message.
                app.LoginPassword = "wrong";
                app.Connect();
                Assert.Contains("Login failed for user 'sa'.", app.Messages.Last());
                Assert.Empty(app.Databases());
                // The static field is read directly from the test thread once the failed connect
                // has returned.
                Assert.Equal("", ClsCommon.CON_PW);
            }
        }

        [Fact]
        public void Browse_PutsChosenFolderIntoSaveFolder()
        {
            string folder = Harness.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "chosen"));
            using (var app = new Harness(folder))
            {
                app.Start();
                // Set before the click because Seek reads it while the browse dialog is open.
                app.BrowseTo = Path.Combine(folder, "chosen");
                app.Click("BtnBrowse");
                Assert.Equal(Path.Combine(folder, "chosen"), app.Text("TxtSaveFld"));
            }
        }

        [Fact]
        public void Backup_FullThenDifferential_AppendOrNew_InDateFolder()
        {
            string save = Harness.NewFolder();
            using (var app = new Harness(save, withDateFld: true))
            {
                app.Start();
                app.Connect();
                app.Click("BackupButton");
                // With no database checked, the click shows only this message.
                Assert.Equal("ＤＢ選択されていません！", app.Messages.Last());

                app.Check("SalesDb");
                app.Set("cmb_BkType", "完全");
                app.Set("cmb_DbAddNew", "新規");
                app.Click("BackupButton");
                Assert.Equal("バックアップが完了しました。", app.Messages.Last());
                // With WITHDATEFLD=True the file lands in a subfolder of the save folder named
                // after today's date in yyyyMMdd form.
                string file = Path.Combine(save, DateTime.Today.ToString("yyyyMMdd"), "SalesDb.bak");
                // Single() also asserts that a new full backup leaves exactly one set.
                Assert.StartsWith("SalesDb FULL", Sets(file).Single());

                // Moving the view script's write time one minute ahead marks it as changed, so the
                // differential backup below holds exactly this script.
                File.SetLastWriteTime(Path.Combine(Harness.Data, "SalesDb", "View", "dbo.CustomerTotal.sql"), DateTime.Now.AddMinutes(1));
                app.Set("cmb_BkType", "差分");
                app.Set("cmb_DbAddNew", "追記");
                app.Click("BackupButton");
                Assert.Equal("バックアップが完了しました。", app.Messages.Last());
                // Appending keeps the full set and adds the differential as a second set.
                string[] sets = Sets(file);
                Assert.Equal(2, sets.Length);
                Assert.StartsWith("SalesDb DIFFERENTIAL", sets[1]);
                // Only the lines of the second set that start with "-- " are compared, and just
                // the changed view's path must be among them.
                Assert.Equal(new[] { "-- SalesDb/View/dbo.CustomerTotal.sql" }, sets[1].Split('\n').Where(l => l.StartsWith("-- ")).ToArray());

                app.Set("cmb_BkType", "完全");
                app.Set("cmb_DbAddNew", "新規");
                app.Click("BackupButton");
                // Choosing new again replaces the file, leaving a single full set.
                Assert.StartsWith("SalesDb FULL", Sets(file).Single());
            }
        }

        [Fact]
        public void Backup_RefusedByServer_ShowsFailureAndLogsMessage()
        {
            string save = Harness.NewFolder();
            using (var app = new Harness(save))
            {
                app.Start();
                app.Connect();
                app.Check("NoFullDb");
                app.Set("cmb_BkType", "差分");
                app.Click("BackupButton");
                // NoFullDb has never had a full backup, so the server refuses the differential;
                // its error is the first message this harness recorded, and the failure notice is
                // the last.
                Assert.Contains("Cannot perform a differential backup for database \"NoFullDb\"", app.Messages[0]);
                Assert.Equal("バックアップが失敗しました。", app.Messages.Last());
                // The failure text is also stored under LOG/Message in the working folder's ini.
                Assert.Contains("Cannot perform a differential backup", new IniFile("./DbBackup.ini")["LOG", "Message"]);
                Assert.False(File.Exists(Path.Combine(save, "NoFullDb.bak")));
            }
        }

        [Fact]
        public void ScriptExport_EachKind_WritesScriptsAndComparesWithOriginals()
        {
            string save = Harness.NewFolder();
            string definition(string kind, string file) => File.ReadAllText(Path.Combine(Harness.Data, "SalesDb", kind, file));
            Directory.CreateDirectory(Path.Combine(save, "StoredProcedure"));
            Directory.CreateDirectory(Path.Combine(save, "View"));
            // Originals are placed under save/<kind>, while the export writes to
            // save/SalesDb/<kind>; the procedure original matches the server's definition apart
            // from an added header line, and the view original differs.
            File.WriteAllText(Path.Combine(save, "StoredProcedure", "GetCustomer.sql"), "-- original" + Environment.NewLine + definition("StoredProcedure", "dbo.GetCustomer.sql") + Environment.NewLine);
            File.WriteAllText(Path.Combine(save, "View", "CustomerTotal.sql"), "-- original" + Environment.NewLine + "CREATE VIEW [dbo].[CustomerTotal] AS SELECT 1" + Environment.NewLine);
            using (var app = new Harness(save))
            {
                app.Start();
                app.Connect();
                app.Check("SalesDb");
                // Each tuple holds the button name, the kind folder and the label that starts the
                // expected completion message.
                foreach (var job in new[] { ("btnStadExp", "StoredProcedure", "ストアド"), ("btnFunctionExp", "UserDefinedFunction", "関数"), ("btnViewExp", "View", "ビュー"), ("btnTableExp", "Table", "テーブル") })
                {
                    app.Click(job.Item1);
                    Assert.Equal(job.Item3 + "移出が完了しました。(ログ出力あり)", app.Messages.Last());
                }
            }
            // Each kind's log is written next to its exported scripts.
            string log(string kind) => File.ReadAllText(Path.Combine(save, "SalesDb", kind, kind + ".log"), ShiftJis);
            Assert.Contains("\n0:GetCustomer.sql", log("StoredProcedure"));
            Assert.DoesNotContain("sp_helptext", log("StoredProcedure"));
            Assert.Contains("オリジナルのストアド数:1", log("StoredProcedure"));
            // Matches a newline, an optional minus sign and a non-zero integer before the name,
            // e.g. "\n3:CustomerTotal.sql" but not "\n0:CustomerTotal.sql".
            Assert.Matches(@"\n-?[1-9]\d*:CustomerTotal\.sql", log("View"));
            // "None:" marks exported scripts that have no original to compare with.
            Assert.Contains("\nNone:fnTax.sql", log("UserDefinedFunction"));
            Assert.Contains("\nNone:Orders.sql", log("Table"));
            Assert.Contains("CREATE TABLE [dbo].[Customer]", File.ReadAllText(Path.Combine(save, "SalesDb", "Table", "Customer.sql")));
        }

        [Fact]
        public void ExportAll_WritesTheFourKinds()
        {
            string save = Harness.NewFolder();
            using (var app = new Harness(save))
            {
                app.Start();
                app.Connect();
                app.Check("NoFullDb");
                app.Check("StockDb");
                app.Click("btnAllExp");
                // With two databases checked there are still exactly four completion messages, one
                // per kind.
                Assert.Equal(4, app.Messages.Count(m => m.EndsWith("移出が完了しました。(ログ出力あり)")));
            }
            //NoFullDb はテーブルのみ: 新しい保存先でも他の種類のログは 0 件で閉じる
            string log = File.ReadAllText(Path.Combine(save, "NoFullDb", "StoredProcedure", "StoredProcedure.log"), ShiftJis);
            // NoFullDb has no procedures and the new save folder holds no originals, so both
            // counts are 0.
            Assert.Contains("DB内のストアド数:0", log);
            Assert.Contains("オリジナルのストアド数:0", log);
            // StockDb has one object of each kind, and each must have been exported under
            // save/StockDb/<kind>.
            foreach (string file in new[] { @"StoredProcedure/AddStock.sql", @"UserDefinedFunction/fnItemsBelow.sql", @"View/LowStock.sql", @"Table/Item.sql" })
            {
                Assert.True(File.Exists(Path.Combine(save, "StockDb", file)), file);
            }
        }

        [Fact]
        public void AutomaticBackup_FromArguments_WritesNamedBackupAndExits()
        {
            //保存先のフォルダー名が DB 名でも、付加名称が付くのはファイル名だけ
            string save = Path.Combine(Harness.NewFolder(), "StockDb");
            using (var app = new Harness())
            {
                // The arguments are a connection string, the database, the save folder, the name
                // suffix, the backup type and the mode.
                var process = app.Child("DbBackup.exe", $"Data Source={Harness.Server};Initial Catalog=master;User ID=sa;Password={Harness.Password}", "StockDb", save, "auto", "完全", "自動新規");
                // Checks that the app exited on its own within Child's 60-second wait.
                Assert.True(process.HasExited);
                // The suffix is added to the file name only, giving StockDb_auto.bak directly in
                // the save folder.
                Assert.StartsWith("StockDb FULL", Sets(Path.Combine(save, "StockDb_auto.bak")).Single());
            }

            //失敗したバックアップは画面が再びアクティブになっても繰り返さない
            using (var app = new Harness())
            {
                // Same automatic arguments run in process, but asking for a differential of
                // NoFullDb, which the server refuses.
                app.Start($"Data Source={Harness.Server};Initial Catalog=master;User ID=sa;Password={Harness.Password}", "NoFullDb", save, "auto", "差分", "自動追記");
                // Polls for up to about 5 seconds; Messages is read inside Get because Answer
                // writes it on the UI thread.
                for (int i = 0; i < 50 && !app.Get(f => app.Messages.Contains("バックアップが失敗しました。")); i++) Thread.Sleep(100);
                // Minimizing and then restoring makes the form active again, and the 2-second wait
                // gives any repeated backup time to report.
                app.On(f => f.WindowState = FormWindowState.Minimized);
                Thread.Sleep(500);
                app.On(f => f.WindowState = FormWindowState.Normal);
                Thread.Sleep(2000);
                Assert.Single(app.Get(f => app.Messages.Where(m => m == "バックアップが失敗しました。").ToList()));
            }
        }

        [Fact]
        public void Quit_WritesFieldsToIni()
        {
            using (var app = new Harness())
            {
                // The child runs this assembly's Main in app.Folder, so the quit click updates
                // this harness's ini.
                Assert.True(app.Child("DbBackup.Tests.exe", "otherhost", "/tmp/other").HasExited);
                var ini = new IniFile(Path.Combine(app.Folder, "DbBackup.ini"));
                Assert.Equal("otherhost", ini["SERVER", "INSTANCE"]);
                Assert.Equal("/tmp/other", ini["BACKUP", "SAVEFLD"]);
                Assert.Equal("True", ini["BACKUP", "WITHDATEFLD"]);
                // WIN is not shown on the form by that child run, so it keeps the value the
                // Harness constructor wrote.
                Assert.Equal("False", ini["SERVER", "WIN"]);
            }
        }

        [Fact]
        public void IniFile_MissingKeyIsEmpty_SetWritesFile_SectionsApart()
        {
            string path = Path.Combine(Harness.NewFolder(), "test.ini");
            var ini = new IniFile(path);
            // The file does not exist yet, and a missing key reads as an empty string.
            Assert.Equal("", ini["SERVER", "INSTANCE"]);
            ini["SERVER", "INSTANCE"] = "svr1";
            ini["LOG", "INSTANCE"] = "log";
            ini["SERVER", "WIN"] = "True";
            ini["SERVER", "INSTANCE"] = "svr2";
            // Each assignment writes the file at once; sections and keys keep the order of their
            // first assignment, a repeated key is replaced in place, and the same key in two
            // sections stays separate.
            Assert.Equal(new[] { "[SERVER]", "INSTANCE=svr2", "WIN=True", "[LOG]", "INSTANCE=log" }, File.ReadAllLines(path));
            // A new instance reading from disk sees the last value written.
            Assert.Equal("svr2", new IniFile(path)["SERVER", "INSTANCE"]);
            // A key that is absent from an existing section also reads as empty.
            Assert.Equal("", ini["LOG", "WIN"]);
        }
    }
}
