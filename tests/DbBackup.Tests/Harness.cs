/*
 * Starts the DbBackup form on its own STA thread through Program.Main, waits until its Load has
 * finished, and then drives it from the test thread by marshalling every read, edit and click onto
 * the UI thread with a 60-second limit. A WinForms timer on the UI thread answers each visible
 * secondary dialog every 100 ms: it fills in the login, records and closes message boxes into
 * Messages, and walks the folder browser to BrowseTo. The server is started once per process, the
 * first time StandIn.Data is read, and the constructor reads it before writing DbBackup.ini into a
 * fresh folder that becomes the current directory. Because the current directory and
 * Application.OpenForms are process-wide, test parallelization is switched off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DbBackup.Tests
{
    //DbBackup を Program から起動し、スタンドインサーバーに対して画面を操作する
    public sealed class Harness : IDisposable
    {
        /// <summary>
        /// Answer types Login, and the same Login and Password are handed to the server at start,
        /// so logins succeed unless LoginPassword is changed.
        /// </summary>
        public const string Server = @"localhost\TEST", Login = "sa", Password = "P@ss";
        /// <summary>
        /// Each instance gets a new empty folder, used both as the current directory and as the
        /// working directory of child processes.
        /// </summary>
        public readonly string Folder = NewFolder();
        /// <summary>
        /// Filled by Answer on the UI thread, so tests that poll it while the form runs read it
        /// inside Get.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        public string LoginPassword = Password;
        /// <summary>
        /// Must be set before a folder dialog opens, because Seek compares node paths with it.
        /// </summary>
        public string BrowseTo;
        private FrmDbBackup form;

        /// <summary>
        /// The first read runs StandIn's static initializer and thereby StartServer.
        /// </summary>
        public static string Data => StandIn.Data;

        //サンプルデータのコピーと、フルバックアップの無い NoFullDb でサーバーを起動
        internal static string StartServer()
        {
            // Climbs from the test binaries' folder through its parents until one of them contains
            // a "stubs" directory.
            string data = NewFolder(), sample = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(sample, "stubs"))) sample = Path.GetDirectoryName(sample);
            sample = Path.Combine(sample, "stubs", "SqlServer", "sample");
            foreach (string file in Directory.GetFiles(sample, "*.sql", SearchOption.AllDirectories))
            {
                // Keeps the path relative to the sample folder, e.g.
                // sample/SalesDb/View/dbo.CustomerTotal.sql becomes
                // data/SalesDb/View/dbo.CustomerTotal.sql.
                string copy = data + file.Substring(sample.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // NoFullDb holds a single table script and nothing else, which the backup-refusal and
            // export-all tests rely on.
            Directory.CreateDirectory(Path.Combine(data, "NoFullDb", "Table"));
            File.WriteAllText(Path.Combine(data, "NoFullDb", "Table", "dbo.T.sql"), "CREATE TABLE [dbo].[T]([Id] [int] NOT NULL)");
            SqlServerStandIn.Program.Start(new[] { data, Login, Password, "14330", "TEST" });
            return data;
        }

        /// <summary>
        /// Format "N" gives 32 hex digits without hyphens, so every call makes a distinct folder
        /// under temp/DbBackupTests and returns its full path.
        /// </summary>
        public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "DbBackupTests", Guid.NewGuid().ToString("N"))).FullName;

        //作業フォルダーの DbBackup.ini を用意
        public Harness(string saveFolder = "", bool withDateFld = false)
        {
            // Reading StandIn.Data guarantees the server is running before the app is started.
            Assert.NotNull(StandIn.Data);
            Environment.CurrentDirectory = Folder;
            // bool formats as "True" or "False", e.g. saveFolder "/tmp/bk" and withDateFld false
            // give SAVEFLD=/tmp/bk and WITHDATEFLD=False.
            File.WriteAllText("DbBackup.ini", $"[SERVER]\r\nINSTANCE={Server}\r\nWIN=False\r\n[BACKUP]\r\nSAVEFLD={saveFolder}\r\nWITHDATEFLD={withDateFld}\r\n");
        }

        public static FrmDbBackup Run(string[] args)
        {
            // A background thread cannot keep the test process alive once the tests end, and STA
            // is required for WinForms dialogs.
            var ui = new Thread(() => Program.Main(args)) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Polls up to 300 times with a 100 ms sleep after each miss, roughly 30 seconds in
            // all.
            for (int i = 0; i < 300; i++, Thread.Sleep(100))
            {
                var found = Application.OpenForms.OfType<FrmDbBackup>().FirstOrDefault();
                //Load が済むとスクリプト移出ボタンは使用不可
                if (found != null && found.IsHandleCreated && !(bool)found.Invoke(new Func<bool>(() => Find(found, "btnAllExp").Enabled))) return found;
            }
            throw new TimeoutException("FrmDbBackup did not open");
        }

        public void Start(params string[] args)
        {
            form = Run(args);
            form.Invoke(new Action(() =>
            {
                // Created inside Invoke so its Tick runs on the UI thread, where Answer may touch
                // dialogs directly; it keeps ticking while a modal dialog runs its own message
                // loop.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (sender, e) => Answer();
                timer.Start();
            }));
        }

        //開いたダイアログに答える: ログイン、メッセージ、フォルダー選択
        private void Answer()
        {
            // The list is copied first because closing or confirming a dialog changes OpenForms
            // during the loop.
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible).ToList())
            {
                if (dialog is FrmLogin)
                {
                    Find(dialog, "TxtUid").Text = Login;
                    Find(dialog, "TxtPw").Text = LoginPassword;
                    ((Button)Find(dialog, "BtnOk")).PerformClick();
                }
                else if (dialog.GetType().Name == "MessageBoxForm")
                {
                    // The shown text is taken by reflection from the dialog's non-public
                    // msgbox_text field.
                    Messages.Add((string)dialog.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dialog));
                    dialog.Close();
                }
                else
                {
                    // Every other visible dialog is treated as the folder browser; the search
                    // starts below the first root node.
                    TreeView tree = dialog.Controls.OfType<TreeView>().First();
                    tree.SelectedNode = Seek(tree.Nodes[0].Nodes);
                    dialog.Controls.OfType<Button>().First(button => button.Text == "OK").PerformClick();
                }
            }
        }

        //フォルダーツリーを BrowseTo まで開く(仮想フォルダーと BrowseTo の親だけ)
        private TreeNode Seek(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes.Cast<TreeNode>().ToList())
            {
                // Nodes whose type has no RealPath property yield null and are skipped without
                // being expanded.
                string path = (string)node.GetType().GetProperty("RealPath")?.GetValue(node);
                if (path == BrowseTo) return node;
                // Nodes whose path does not start with "/" are always expanded; an absolute path
                // is expanded only when BrowseTo lies beneath it, e.g. "/tmp/" is opened for
                // "/tmp/x/chosen" but "/home" is not.
                if (path == null || (path.StartsWith("/") && !BrowseTo.StartsWith(path.TrimEnd('/') + "/"))) continue;
                node.Expand();
                TreeNode found = Seek(node.Nodes);
                if (found != null) return found;
            }
            // Null means the target is not in this subtree, and the caller moves on to the next
            // sibling.
            return null;
        }

        /// <summary>
        /// Searches all nested controls and takes the first match; a name that is not found throws.
        /// </summary>
        public static Control Find(Control parent, string name) => parent.Controls.Find(name, true)[0];

        //画面のスレッドで実行(ダイアログが閉じられずに終わらなければ失敗)
        public T Get<T>(Func<FrmDbBackup, T> read)
        {
            // BeginInvoke with a bounded wait means a handler stuck behind a dialog fails the test
            // after 60 seconds instead of hanging it.
            IAsyncResult call = form.BeginInvoke(read, form);
            if (!call.AsyncWaitHandle.WaitOne(60000)) throw new TimeoutException("the form did not answer");
            return (T)form.EndInvoke(call);
        }

        /// <summary>
        /// Wraps the action so that it reuses the timeout in Get.
        /// </summary>
        public void On(Action<FrmDbBackup> action) => Get(f => { action(f); return true; });

        public string Text(string control) => Get(f => Find(f, control).Text);

        public void Set(string control, string text) => On(f => Find(f, control).Text = text);

        /// <summary>
        /// PerformClick runs the handler synchronously, so once this returns, any message boxes the
        /// job opened have already been answered and recorded in Messages.
        /// </summary>
        public void Click(string button) => On(f => ((Button)Find(f, button)).PerformClick());

        public List<string> Databases() => Get(f => ((CheckedListBox)Find(f, "chkLbTargetDB")).Items.Cast<object>().Select(o => o.ToString()).ToList());

        public void Check(string database) => On(f =>
        {
            var list = (CheckedListBox)Find(f, "chkLbTargetDB");
            // The database must already be listed, for example after Connect.
            list.SetItemChecked(list.Items.IndexOf(database), true);
        });

        public void Connect()
        {
            Set("CmbSvrInstance", Server);
            Click("BtnConnect");
        }

        //子プロセスで起動し、終了を待つ
        public Process Child(string exe, params string[] args)
        {
            // Runs the exe from the test binaries' folder under mono, quoting each argument, e.g.
            // "<base>/DbBackup.Tests.exe" "otherhost" "/tmp/other".
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                // The child therefore reads and writes this harness's DbBackup.ini.
                WorkingDirectory = Folder,
                UseShellExecute = false
            };
            Process process = Process.Start(start);
            // Returns after at most 60 seconds whether or not the child has exited, so callers
            // check HasExited.
            process.WaitForExit(60000);
            return process;
        }

        public void Dispose()
        {
            // Skipped when Start was never called or the form has already closed.
            if (form != null && !form.IsDisposed) On(f => f.Close());
        }

        //終了の子プロセス: 画面の値を変えて[終了]をクリック
        public static void Main(string[] args)
        {
            // Entry point for the child run by Quit_WritesFieldsToIni: it starts the form without
            // arguments, then sets the instance, the save folder and the date-folder check before
            // clicking quit.
            FrmDbBackup main = Run(new string[0]);
            main.Invoke(new Action(() =>
            {
                Find(main, "CmbSvrInstance").Text = args[0];
                Find(main, "TxtSaveFld").Text = args[1];
                ((CheckBox)Find(main, "ChkWithDateFld")).Checked = true;
                ((Button)Find(main, "BtnQuit")).PerformClick();
            }));
        }
    }

    internal static class StandIn
    {
        /// <summary>
        /// The static readonly initializer runs at most once per process, so every test shares a
        /// single server and data folder.
        /// </summary>
        public static readonly string Data = Harness.StartServer();
    }
}
