/*
 * Backs up the checked SQL Server databases to .bak files with SMO, and exports their stored
 * procedures, user-defined functions, views and tables as one CREATE script per object, comparing
 * each script with a same-named reference file. The form runs either interactively or with an
 * argument array. Interactively, the user picks a server, passes the FrmLogin dialog and chooses
 * databases listed from sys.databases. With arguments, Load fills in and locks the server
 * controls, and Activated can click Backup once by itself. Click handlers copy the server and save
 * folder from the controls into static ClsCommon fields before calling BackupDb or an export
 * method, and those methods read ClsCommon rather than the controls. Settings are read from
 * DbBackup.ini on Load and written on Quit; backup errors go to its LOG section.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Sdk.Sfc;

namespace DbBackup
{
    public partial class FrmDbBackup : Form
    {
        //2021/05/27 InitProgress実装
        //2021/05/20 ScriptProc,UserDB,View,Table

        //差分バックアップ指定
        private bool bBkType;

        //新規バックアップ指定
        private bool bDbAddNew;

        //自動バックアップ指定
        private bool bAutoFlg;

        //frmMain から起動された場合の接続文字列
        private string strConnectString = "";

        //frmMain から起動された場合のDB名指定
        private string strDBname = "";

        //frmMain から起動された場合の保存先指定
        private string strSavePath = "";

        //frmMain から起動された場合の付加名称
        private string strSaveName = "";

        //frmMain から起動された場合の連続バックアップの場合
        public FrmDbBackup(string[] _Args)
        {
            // Builds the form for a launch with arguments. _Args needs at least four entries:
            // connection string, database name, save folder and file-name suffix. Entries 4 and 5
            // are read only when at least six are present. Example: {cs, "Sales", "D:\bk", "X",
            // "差分", "自動新規"} sets bBkType, bAutoFlg and bDbAddNew all to true.
            string strBkType = "";              //バックアップ形式
            string strDbAddNew = "";            //制御対象

            InitializeComponent();

            // Must follow InitializeComponent, because the progress bar it sets up is created by
            // that call.
            InitProgress();

            // A non-empty connection string is the switch the rest of the form tests: Load locks
            // the server controls, GetDbList and the SMO methods connect with it, and a successful
            // backup then clicks Quit.
            strConnectString = _Args[0];          //frmMain から起動された場合の接続文字列
            // When non-empty, GetDbList adds only the database whose name equals this text
            // exactly, already checked.
            strDBname = _Args[1];                 //frmMain から起動された場合のDB名指定
            strSavePath = _Args[2];               //frmMain から起動された場合の保存先指定
            // When non-empty, BackupButton_Click inserts it before .bak, so Sales.bak becomes
            // Sales_X.bak for suffix X.
            strSaveName = _Args[3];               //frmMain から起動された場合の付加名称

            // Length > 5 means both _Args[4] and _Args[5] exist; with four or five entries all
            // three flags stay false, so Load selects full backup and append, and no automatic
            // backup starts.
            if (_Args.Length > 5)
            {
                //_Args[4] -> 差分/完全
                //_Args[5] -> 先頭2文字が自動指定、続く2文字が制御対象
                strBkType = _Args[5].Substring(0, 2);
                // _Args[5] needs at least four characters or Substring throws. Characters 0-1 hold
                // the automatic marker and characters 2-3 the overwrite choice.
                strDbAddNew = _Args[5].Substring(2, 2);

                // Exact comparisons: any text other than "差分" means a full backup, other than "新規"
                // means append, and other than "自動" means no automatic start.
                bBkType = _Args[4] == "差分";
                bDbAddNew = strDbAddNew == "新規";
                bAutoFlg = strBkType == "自動";
            }
        }
        /// <summary>
        /// Constructor for a normal interactive start; every launch field keeps its empty default,
        /// so Load skips the preset branch and the form waits for BtnConnect.
        /// </summary>
        public FrmDbBackup()
        {
            InitializeComponent();

            InitProgress();

        }

        /// <summary>
        /// Resets the per-database bar to 0 of 100 with a step of 10. BackupDb's progress events
        /// each call PerformStep once, so about ten of them fill it. The export methods overwrite
        /// Maximum for each database, which is why every loop calls this again before the next
        /// database.
        /// </summary>
        private void InitProgress()
        {
            ProcessProgress.Maximum = 100;
            ProcessProgress.Style = ProgressBarStyle.Blocks;
            ProcessProgress.Value = 0;
            ProcessProgress.Step = 10;
        }
        /// <summary>
        /// Sizes the overall bar at 100 per checked database, so three checked gives Maximum 300.
        /// The export loops can then set Value to 100 × finished count without going past it. With
        /// nothing checked, Maximum becomes 0.
        /// </summary>
        private void InitProgressAll()
        {
            ProcessProgressAll.Maximum = 100 * chkLbTargetDB.CheckedItems.Count;
            ProcessProgressAll.Style = ProgressBarStyle.Blocks;
            ProcessProgressAll.Value = 0;
            ProcessProgressAll.Step = 10;
        }

        //---------<バックアップ実行>---------
        private void BackupButton_Click(object sender, EventArgs e)
        {
            // Backs up each checked database in list order, using the backup type and overwrite
            // choice from the two combo boxes. Failures are counted rather than stopping the loop,
            // and one result is reported at the end. BackupDb shows and logs its own errors and
            // returns false. The catch here handles exceptions raised in this loop itself, such as
            // a directory that cannot be created, and writes them to the LOG section of the same
            // INI file.
            IniFile ini = new IniFile("./DbBackup.ini");

            try
            {
                // Sized before the empty-selection check. With zero checked, the early return
                // still passes through finally, which resets both bars again.
                InitProgressAll();

                //ＤＢが選ばれてない場合は終了
                if (this.chkLbTargetDB.CheckedItems.Count == 0)
                {
                    MessageBox.Show("ＤＢ選択されていません！");
                    // Returning inside try still runs the finally block, so the button is
                    // re-enabled and the title reset on this path too.
                    return;
                }

                //ボタン調整
                this.BackupButton.Enabled = false;

                //共通クラスにもセット
                ClsCommon.WkSvrInstance = this.CmbSvrInstance.Text;
                // BackupDb and the path building below read these static copies, so they are
                // refreshed from the controls on every click.
                ClsCommon.WkBackupFld = this.TxtSaveFld.Text;

                // Counts databases whose BackupDb returned false; any non-zero value shows one
                // failure message after the loop instead of the completion message.
                int iRes = 0;

                //---------<チェックの入ったＤＢに対し、バックアップを実行>---------
                foreach (var TargetDbName in this.chkLbTargetDB.CheckedItems)
                {
                    // Each database starts a fresh 0-100 bar, while the overall bar keeps adding
                    // the same steps across databases.
                    InitProgress();

                    //共通クラスの値を取得(保存先、ＤＢ名)
                    ClsCommon.WkBackupFileName = ClsCommon.WkBackupFld + "\\{0}\\" + TargetDbName.ToString() + ".bak";

                    //保存先にサブフォルダ作成が選ばれていたらその日付を設定する
                    if (this.ChkWithDateFld.Checked)
                    {
                        // The {0} placeholder becomes today's yyyyMMdd folder or nothing. Example
                        // with save folder D:\bk and database Sales: checked gives
                        // D:\bk\<yyyyMMdd>\Sales.bak; unchecked gives D:\bk\\Sales.bak, keeping
                        // both backslashes around the empty placeholder.
                        ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName.Replace("{0}", DateTime.Today.ToString("yyyyMMdd"));
                    }
                    else
                    {
                        ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName.Replace("{0}", "");
                    }

                    ClsCommon.WkBackupLogName = ClsCommon.WkBackupFld + "\\{0}\\" + TargetDbName.ToString() + "_LOG.bak";

                    //保存先にサブフォルダ作成が選ばれていたらその日付を設定する
                    if (this.ChkWithDateFld.Checked)
                    {
                        ClsCommon.WkBackupLogName = ClsCommon.WkBackupLogName.Replace("{0}", DateTime.Today.ToString("yyyyMMdd"));
                    }
                    else
                    {
                        ClsCommon.WkBackupLogName = ClsCommon.WkBackupLogName.Replace("{0}", "");
                    }

                    string strFileWizard;
                    // strFileWizard is the full target file path handed to BackupDb; it may still
                    // receive the suffix below.
                    strFileWizard = ClsCommon.WkBackupFileName;

                    //Directorが存在しない場合は新規でFolder作成
                    string strFile = strFileWizard.Replace(TargetDbName + ".bak","") ;
                    // Removing the database file name leaves its folder, e.g. D:\bk\<yyyyMMdd>\,
                    // and CreateDirectory builds every missing level of it.
                    if (!Directory.Exists(strFile))
                    {
                        Directory.CreateDirectory(strFile);
                    }

                    //strSaveNameが入っていると付加名称でバックアップ
                    if (strSaveName != "")
                    {
                        // Applied after the folder is created, so the suffix changes only the file
                        // name: D:\bk\Sales.bak becomes D:\bk\Sales_X.bak for suffix X.
                        strFileWizard = strFileWizard.Replace(TargetDbName + ".bak", TargetDbName + "_" + strSaveName + ".bak");
                    }

                    // The title names the database being backed up; finally sets it back when the
                    // run ends.
                    this.Text = "バックアップ中:" + TargetDbName;

                    //---------バックアップ形式と制御対象-------------
                    bool bIncremental = cmb_BkType.Text == "差分";       //差分はTRUE
                    // Read for each database from the combo text, so typed text that is neither
                    // "差分" nor "新規" falls back to a full backup that appends.
                    bool bInitialize = cmb_DbAddNew.Text == "新規";   //新規はTRUE
                    
                    //関数呼び出し
                    if (!BackupDb(TargetDbName.ToString(), strFileWizard, ClsCommon.WkSvrInstance, bIncremental, bInitialize))
                    {
                        // A failure for one database does not stop the loop; later checked
                        // databases are still backed up.
                        iRes = iRes + 1;
                    }
                }

                if (iRes > 0)
                {
                    MessageBox.Show("バックアップが失敗しました。", "通知");
                }
                else
                {
                    //自動バックアップでない場合
                    if (!bAutoFlg) 
                    { 
                        // The completion box is suppressed in automatic mode so an unattended run
                        // does not wait for a click.
                        MessageBox.Show("バックアップが完了しました。", "通知"); 
                    }

                    //frmMainから受け取ったデータがある場合は自動終了
                    if (strConnectString != "")
                    {
                        // For a launch with arguments, a fully successful run clicks Quit, which
                        // saves the settings and ends the process; after any failure the form
                        // stays open.
                        this.BtnQuit.PerformClick();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー");

                // Errors from this loop overwrite the Message and StackTrace keys in the LOG
                // section of DbBackup.ini, so only the latest one is kept.
                ini["LOG", "Message"] = ex.Message;
                ini["LOG", "StackTrace"] = ex.StackTrace;
            }
            finally
            {                
                // Runs on every exit path, including the empty-selection return and exceptions, so
                // the backup button is usable again afterwards.
                BackupButton.Enabled = true;

                //2021/05/27
                InitProgress();
                InitProgressAll();
                
                this.Text = "DbBackup";
            }
        }

        //---------<初期表示>---------
        private void FrmDbBackup_Load(object sender, EventArgs e)
        {
            // Runs once at startup. INI values are loaded first. The backup and export buttons
            // stay disabled until BtnConnect succeeds, unless launch arguments preset the
            // connection below.
            GetIniSetings();
            this.BackupButton.Enabled = false;

            btnStadExp.Enabled = false;
            btnFunctionExp.Enabled = false;
            btnViewExp.Enabled = false;
            btnTableExp.Enabled = false;
            btnAllExp.Enabled = false;

            chkLbTargetDB.Items.Clear();

            // With a launch connection string the form fills itself: server name, database list,
            // save folder and both backup options. It then locks the controls that would pick
            // another server.
            if (strConnectString != "")
            {
                //frmMain から起動された場合はConnectStringからインスタンス名を取得して各TBを使用不可へ
                string strServer = "Data Source=";
                // Takes the text between "Data Source=" and the first ';'. Traced for "Data
                // Source=srv;…": the search starts at index 1, so IndexOf returns -1; the start is
                // -1 + 12 + 1 = 12; the first ';' is at 15, so the length is 15 − 12 = 3, giving
                // "srv". The arithmetic expects Data Source to be the first entry of the string.
                strServer = strConnectString.Substring(strConnectString.IndexOf("Data Source=", 1) + strServer.Length + 1, strConnectString.IndexOf(";", 1) - strServer.Length);

                this.CmbSvrInstance.Text = strServer;

                // Called directly because BtnConnect is disabled. With strDBname set, the list
                // holds just that database, already checked, which is what the automatic click in
                // Activated backs up.
                GetDbList();
                this.BackupButton.Enabled = true;
                this.BtnConnect.Enabled = false;

                // Overrides the save folder that GetIniSetings read from the INI file just before.
                this.TxtSaveFld.Text = strSavePath;

                this.CmbSvrInstance.Enabled = false;
                this.BtnSqlList.Enabled = false;

                //2021/12/20
                if (bBkType == true)
                {
                    // BackupButton_Click reads these combo texts for BackupDb's arguments, so
                    // setting them here carries the launch's differential and overwrite choices
                    // into the backup.
                    this.cmb_BkType.Text = "差分";
                }
                else
                {
                    this.cmb_BkType.Text = "完全";
                }

                if (bDbAddNew == true)
                {
                    this.cmb_DbAddNew.Text = "新規";
                }
                else
                {
                    this.cmb_DbAddNew.Text = "追記";
                }

            }
        }

        //---------<Iniファイル設定値読込>---------
        private void GetIniSetings()
        {
            // Reads the server, save folder and three check boxes from DbBackup.ini, a relative
            // path resolved against the current working directory. Any exception shows one message
            // and leaves the remaining controls at the values they already had.
            try
            {
                //Infoをインスタンス
                IniFile Ini = new IniFile("./DbBackup.ini");

                //Iniファイルから接続文字列を配置
                this.CmbSvrInstance.Text = Ini["SERVER", "INSTANCE"];

                this.TxtSaveFld.Text = Ini["BACKUP", "SAVEFLD"];

                // Restored by exact comparison with "True", the text bool.ToString writes in
                // BtnQuit_Click; any other stored text leaves the box unchecked.
                this.ChkWithDateFld.Checked = Ini["BACKUP", "WITHDATEFLD"].Equals("True");
                this.ChkWithLogBk.Checked = Ini["BACKUP", "WITHLOGBK"].Equals("True");
                this.ChkWithLogComp.Checked = Ini["BACKUP", "WITHLOGCOMP"].Equals("True");

                // Keeps the static server name in step with the combo box, so later connections
                // start from the saved server.
                ClsCommon.WkSvrInstance = this.CmbSvrInstance.Text;
            }
            catch (Exception ex)
            {
                MessageBox.Show("エラー：" + ex.Message);
            }
        }

        //---------<データベースリスト取得>---------
        private void GetDbList()
        {
            // Fills the checked list with every database name from sys.databases on the current
            // server. The connection string is the launch string when there is one. Otherwise it
            // is built from ClsCommon for Windows or SQL Server authentication, with master as the
            // initial catalog.
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // Cleared first, so a repeated connect does not duplicate names and a failed query
                // leaves the list empty.
                this.chkLbTargetDB.Items.Clear();

                //コネクションを作る
                string strConnectString = string.Empty;
                
                // The local variable hides the field of the same name, so the launch string is
                // reached through this.
                if (this.strConnectString != "")
                {
                    // The token "dbマスタ" in the launch string is replaced by master in this local
                    // copy only; the field stays unchanged for the SMO methods.
                    strConnectString = this.strConnectString.Replace("dbマスタ", "master");
                }
                else if (ClsCommon.CON_WIN == "True")
                {
                    //2021/06/04無名ユーザーLOGIN対策 start
                    //1)接続情報の登録
                    //Windows認証の場合
                    strConnectString += "Persist Security Info=False;Integrated Security=SSPI;";

                    //IPをセット
                    strConnectString += "Data Source          = " + ClsCommon.WkSvrInstance + ";";
                    // Used when CON_WIN is exactly "True" (a case-sensitive comparison); Windows
                    // authentication through SSPI sends no user name or password.
                    strConnectString += "Initial Catalog      = master;";
                    //2021/06/04無名ユーザーLOGIN対策 END
                }
                else
                {
                    //2021/06/04無名ユーザーLOGIN対策 start
                    //1)接続情報の登録
                    //SQL Server認証の場合
                    strConnectString += "Persist Security Info=True;";

                    //IPをセット
                    strConnectString += "Data Source          = " + ClsCommon.WkSvrInstance + ";";
                    // The SQL Server branch uses the same Data Source and Initial Catalog and adds
                    // the ClsCommon user ID and password.
                    strConnectString += "Initial Catalog      = master;";

                    //IDとPASSWORDをセット
                    strConnectString += "User ID=" + ClsCommon.CON_UID + ";Password=" + ClsCommon.CON_PW + ";";
                    //2021/06/04無名ユーザーLOGIN対策 END
                }
                using SqlConnection cnn = new SqlConnection(strConnectString);
                // Open throws for an unreachable server or a rejected login; the catch then shows
                // the message and clears the stored credentials.
                cnn.Open();
                
                SqlCommand cmnd = cnn.CreateCommand();
                cmnd.CommandText = "select name from sys.databases";

                //コネクションから読込をさせる
                using SqlDataReader reader = cmnd.ExecuteReader();
                cmnd.Dispose();

                // With strDBname set, only an exact name match is added, pre-checked. Otherwise
                // every database is added unchecked, system databases included.
                while (reader.Read())
                {
                    //strDBにデータがあるケースは連続バックアップの場合で該当レコードのみ表示
                    if (strDBname != "")
                    {
                        if (strDBname == reader["name"].ToString())
                        {
                            this.chkLbTargetDB.Items.Add(reader["name"].ToString(), true);
                        }
                    }
                    else
                    {
                        this.chkLbTargetDB.Items.Add(reader["name"].ToString());
                    }

                }

                reader.Close();
                cnn.Close();
                cnn.Dispose();
            }
            catch (Exception ex)
            {
                // After a failure, the user and password in ClsCommon are empty, and later SMO
                // connections built from them use those empty values.
                MessageBox.Show(ex.Message, "エラー" + ex.Message);
                ClsCommon.CON_UID = "";
                ClsCommon.CON_PW = "";
            }
            finally
            {
                // Reset in finally, so a failed query does not leave the wait cursor showing.
                Cursor.Current = Cursors.Default;
            }
        }

        //2021/05/20 ScriptProc,UserDB,View,Table
        //---------<バックアップ処理(SMO)>---------
        private bool BackupDb(string TargetDbName, string SaveFileName, string TargetSvrInstance,bool bIncremental,bool bInitialize)
        {
            /*パラメーター)
            TargetDbName    : 対象DB名
            SaveFileName    : 保存先情報
            TargetSvrInstance：対象インスタンス
            bIncremental    : TRUE 差分 FALSE 完全
            bInitialize     : バックアップーセット上書き
             */
            IniFile Ini = new IniFile("./DbBackup.ini");

            // Backs up one database to one file device with SMO and returns true on success. On
            // any exception it shows the message, writes it and its stack trace to the LOG section
            // of DbBackup.ini and returns false, so the caller only counts failures. bIncremental
            // selects a differential backup; bInitialize overwrites the backup sets already in the
            // file instead of appending.
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The launch connection string, when present, is used as is. Otherwise the server
                // instance and ClsCommon credentials are set, and LoginSecure chooses Windows
                // authentication when CON_WIN is exactly "True".
                ServerConnection con = new ServerConnection();

                //2021/06/04無名ユーザーLOGIN対策 start
                //1)接続情報の登録
                if (this.strConnectString != "")
                {
                    //frmMainから呼ばれた際は受け取った接続文字列で接続
                    con.ConnectionString = this.strConnectString;
                }
                else
                {
                    //IP情報
                    con.ServerInstance = TargetSvrInstance;

                    //ログインID、パスワード情報
                    con.LoginSecure = ClsCommon.CON_WIN == "True";
                    con.Login = ClsCommon.CON_UID;
                    con.Password = ClsCommon.CON_PW;
                    //2021/06/04無名ユーザーLOGIN対策 END
                }

                Server smosvr = new Server(con);
                Backup bkup = new Backup();
                bkup.Action = BackupActionType.Database;

                //対象DB、保存先情報の登録
                bkup.Database = TargetDbName;

                //差分或いは完全バックアップ
                bkup.Incremental = bIncremental;
                // Initialize true ("新規") overwrites existing backup sets in the target file; false
                // ("追記") appends a new set after them.
                bkup.Initialize = bInitialize;

                //ログ切り詰め
                bkup.LogTruncation = BackupTruncateLogType.Truncate;

                //保存先ファイル名のセット && devicesに登録
                BackupDeviceItem device = new BackupDeviceItem(SaveFileName, DeviceType.File);
                // A single file device, so the whole backup goes into SaveFileName.
                bkup.Devices.Add(device);


                //バックアップ 進捗状況                
                bkup.PercentCompleteNotification = 10;

                // Backup 情報
                bkup.Complete += (_, sma) =>
                {
                    // Complete adds one more step at the end; PerformStep stops at Maximum, so a
                    // full bar stays at its maximum.
                    ProcessProgress.PerformStep();
                    ProcessProgressAll.PerformStep();
                };

                //バックアップ 進捗状況
                bkup.PercentComplete += (_, pca) =>
                {
                    // With PercentCompleteNotification at 10, this fires about every 10 percent.
                    // Each call adds Step 10 to both bars, so one database fills its 0-100 bar and
                    // moves the overall bar forward by up to 100.
                    ProcessProgress.PerformStep();
                    ProcessProgressAll.PerformStep();
                };

                //バックアップ 情報
                bkup.Information += (sender, Sma) =>
                {
                    throw new System.Exception("Info=" + Sma.Error.Message);
                };

                //バックアップ 次のメディア要求時
                bkup.NextMedia += (sender, Sma) =>
                {
                    // A request for further media aborts the backup: the exception reaches this
                    // method's catch, and the database is counted as failed.
                    throw new System.Exception("Next=" + Sma.Error.Message);
                };

                //SMOバックアップ
                bkup.SqlBackup(smosvr);

                // Reached only when SqlBackup returns without throwing.
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー" + ex.Message);

                // Each failure overwrites the previous LOG entries, so the INI file keeps only the
                // most recent error.
                Ini["LOG", "Message"] = ex.Message;
                Ini["LOG", "StackTrace"] = ex.StackTrace;
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        //---------<終了クリック時>---------
        private void BtnQuit_Click(object sender, EventArgs e)
        {
            // Saves the current server, save folder and check boxes to DbBackup.ini, then closes
            // and ends the process. Environment.Exit sits in finally, so the application exits
            // even when saving fails. A launched backup reaches this handler through PerformClick
            // after success.
            try
            {
                //Iniをインスタンス
                IniFile Ini = new IniFile("./DbBackup.ini");

                //書き込みInsert
                Ini["SERVER", "INSTANCE"] = this.CmbSvrInstance.Text;

                Ini["BACKUP", "SAVEFLD"] = this.TxtSaveFld.Text;
                // Stored as bool.ToString text, the form GetIniSetings compares with "True" on the
                // next start.
                Ini["BACKUP", "WITHDATEFLD"] = this.ChkWithDateFld.Checked.ToString();
                Ini["BACKUP", "WITHLOGBK"] = this.ChkWithLogBk.Checked.ToString();
                Ini["BACKUP", "WITHLOGCOMP"] = this.ChkWithLogComp.Checked.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show("エラー：" + ex.Message);
            }
            finally
            {
                Close();
                // Environment.Exit(0) ends the whole process with exit code 0 right after Close.
                System.Environment.Exit(0);

            }
        }

        //---------<[サーバー接続]クリック時>---------
        private void BtnConnect_Click(object sender, EventArgs e)
        {
            // Shows the FrmLogin dialog. On OK, it reads the authentication mode from the INI
            // file, lists the databases and enables the backup and all export buttons. Cancel
            // leaves them disabled with an empty list.
            try
            {
                //Iniをインスタンス
                IniFile Ini = new IniFile("./DbBackup.ini");

                // Set before the dialog, so GetDbList connects to the server currently typed in
                // the combo box.
                ClsCommon.WkSvrInstance = this.CmbSvrInstance.Text;

                // Cleared even when the dialog is cancelled, so a list from an earlier server is
                // not left showing for a newly typed one.
                this.chkLbTargetDB.Items.Clear();

                //ログイン画面を表示
                FrmLogin FrmLogin = new FrmLogin();
                FrmLogin.ShowDialog();

                if (FrmLogin.DialogResult == DialogResult.OK)
                {
                    //Iniからwin設定の取得
                    ClsCommon.CON_WIN = Ini["SERVER", "WIN"];

                    // CON_WIN was read just before this call because it chooses Windows or SQL
                    // Server authentication here and in every SMO method.
                    GetDbList();
                    this.BackupButton.Enabled = true;

                    //ScriptProc,UserDB,View,Table
                    this.btnStadExp.Enabled = true;
                    this.btnFunctionExp.Enabled = true;
                    this.btnViewExp.Enabled = true;
                    this.btnTableExp.Enabled = true;
                    this.btnAllExp.Enabled = true;
                    
                }
                else if (FrmLogin.DialogResult == DialogResult.Cancel)
                {
                    Console.WriteLine("キャンセルボタンが押されました。");
                }

                FrmLogin.Dispose();
            }

            catch (Exception ex)
            {
                // Any error also clears the stored user and password in ClsCommon.
                MessageBox.Show("エラー：" + ex.Message);
                ClsCommon.CON_UID = "";
                ClsCommon.CON_PW = "";

            }
        }

        /// <summary>
        /// Opens a folder picker. It starts at the current save folder, or at the server's share
        /// root when the box is empty, and copies the chosen path into the save-folder box.
        /// </summary>
        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            try
            {
                FolderBrowserDialog fbd = new FolderBrowserDialog();
                fbd.Description = "フォルダを指定してください。";

                fbd.RootFolder = Environment.SpecialFolder.Desktop;

                //サーバー名部分から初期フォルダを作成
                char delimiter = '\\';
                // The text before the first backslash of the server name becomes a UNC root:
                // "srv\INST00" gives \\srv, and a plain "srv" gives the same.
                string wkIP = "\\\\" + this.CmbSvrInstance.Text.Split(delimiter)[0];

                if (this.TxtSaveFld.Text.Equals(""))
                {
                    fbd.SelectedPath = wkIP;
                }
                else
                {
                    fbd.SelectedPath = this.TxtSaveFld.Text;
                }

                //フォルダ作成の有無
                fbd.ShowNewFolderButton = true;

                //フォルダを決定した際にはテキストへ反映。
                if (fbd.ShowDialog(this) == DialogResult.OK)
                {
                    // Cancel leaves the save-folder text unchanged.
                    this.TxtSaveFld.Text = fbd.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("エラー：" + ex.Message);
            }

        }

        /// <summary>
        /// Replaces the server combo's items with the instances found by
        /// SmoApplication.EnumAvailableSqlServers(false); false asks for a network search rather
        /// than the local machine only. The combo is disabled during the search and re-enabled in
        /// finally, even after an error.
        /// </summary>
        private void GetSqlServerInstance()
        {
            try
            {
                this.CmbSvrInstance.Enabled = false;
                Cursor.Current = Cursors.WaitCursor;

                DataTable ItemData = SmoApplication.EnumAvailableSqlServers(false);
                CmbSvrInstance.Items.Clear();

                foreach (DataRow row in ItemData.Rows)
                {
                    CmbSvrInstance.Items.Add(row["Name"].ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("エラー：" + ex.Message);
            }
            finally
            {
                CmbSvrInstance.Enabled = true;
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// The server list is built only on this click; startup does not enumerate servers.
        /// </summary>
        private void BtnSqlList_Click(object sender, EventArgs e)
        {
            GetSqlServerInstance();
        }

        //スクリプト出力 2021/05/20 ScriptProc,UserDB,View,Table
        private void btnStadExp_Click(object sender, EventArgs e)
        {
            // Exports the stored procedures of each checked database through SPExp into a
            // StoredProcedure subfolder, counts failures and shows one result message. The backup
            // button and every script button are disabled for the run and re-enabled in finally.
            // btnFunctionExp_Click, btnViewExp_Click and btnTableExp_Click follow the same steps
            // with their own folder name and export method.
            try
            {
                InitProgressAll();

                //ＤＢが選ばれてない場合は終了
                if (this.chkLbTargetDB.CheckedItems.Count == 0)
                {
                    MessageBox.Show("ＤＢ選択されていません！");
                    return;
                }

                //ボタン調整
                //スクリプト出力 2021/05/20 ScriptProc,UserDB,View,Table
                this.BackupButton.Enabled = false;

                this.btnStadExp.Enabled = false;
                this.btnFunctionExp.Enabled = false;
                this.btnViewExp.Enabled = false;
                this.btnTableExp.Enabled = false;
                this.btnAllExp.Enabled = false;

                //共通クラスにもセット
                ClsCommon.WkSvrInstance = this.CmbSvrInstance.Text;

                ClsCommon.WkBackupFld = this.TxtSaveFld.Text;

                // iRes counts databases whose export returned false; i counts finished databases
                // for the overall bar.
                int iRes = 0;
                int i = 0;

                //---------<チェックの入ったＤＢに対し、バックアップを実行>---------
                foreach (var TargetDbName in this.chkLbTargetDB.CheckedItems)
                {
                    // Each database gets a fresh bar; SPExp then resizes its Maximum to the number
                    // of procedures.
                    InitProgress();

                    //共通クラスの値を取得(保存先、ＤＢ名)
                    ClsCommon.WkBackupFileName = ClsCommon.WkBackupFld + "\\{0}\\" + TargetDbName.ToString();

                    //保存先にサブフォルダ作成が選ばれていたらその日付を設定する
                    if (this.ChkWithDateFld.Checked)
                    {
                        // Folder example for save folder D:\bk and database Sales: with the date
                        // box checked, the result is D:\bk\<yyyyMMdd>\Sales\StoredProcedure.
                        ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName.Replace("{0}", DateTime.Today.ToString("yyyyMMdd"));
                    }
                    else
                    {
                        ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName.Replace("{0}", "");
                        // Without the date, removing {0} leaves D:\bk\\Sales. Replacing the save
                        // folder plus two backslashes with the save folder plus one gives
                        // D:\bk\Sales, before \StoredProcedure is appended.
                        ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName.Replace(ClsCommon.WkBackupFld + @"\\", ClsCommon.WkBackupFld + @"\");
                    }
                    ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName + @"\" + "StoredProcedure";

                    string strFileWizard;
                    strFileWizard = ClsCommon.WkBackupFileName;

                    //Directorが存在しない場合は新規でFolder作成
                    if (!Directory.Exists(strFileWizard))
                    {
                        // Created here because SPExp writes its log and its script files straight
                        // into this folder.
                        Directory.CreateDirectory(strFileWizard);
                    }

                    this.Text = "ストアド移出中:" + TargetDbName;

                    //関数呼び出し
                    if (!SPExp(TargetDbName.ToString(), strFileWizard, ClsCommon.WkSvrInstance))
                    {
                        iRes = iRes + 1;
                    }
                    i = i + 1;
                    // Set to 100 per finished database, e.g. 200 after the second of three.
                    // InitProgressAll sized Maximum at 100 × checked count, so the value stays
                    // within range.
                    ProcessProgressAll.Value = 100 * i;
                }

                if (iRes > 0)
                {
                    MessageBox.Show("ストアド移出が失敗しました。", "通知");
                }
                else
                {
                    MessageBox.Show("ストアド移出が完了しました。(ログ出力あり)", "通知");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー");
            }
            finally
            {
                //スクリプト出力 2021/05/20 ScriptProc,UserDB,View,Table
                BackupButton.Enabled = true;

                this.btnStadExp.Enabled = true;
                this.btnFunctionExp.Enabled = true;
                this.btnViewExp.Enabled = true;
                this.btnTableExp.Enabled = true;
                this.btnAllExp.Enabled = true;

                //2021/05/27
                InitProgress();
                InitProgressAll();

                this.Text = "DbBackup";
            }
        }
        /// <summary>
        /// Writes one CREATE script per user stored procedure into SaveFolder, named after the
        /// procedure. It also writes a StoredProcedure.log that lists each file's CheckOriginal
        /// status, the count written, and the reference .sql files found under the save folder's
        /// StoredProcedure subfolder. Returns true when all of this completes. Any exception shows
        /// a message and returns false; files already written stay in place.
        /// </summary>
        private bool SPExp(string TargetDbName, string SaveFolder, string TargetSvrInstance)
        {
            //2021/05/20
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // Instance and credentials are set first; the launch connection string is then
                // assigned when one exists, so a launched form connects with that string.
                ServerConnection cn = new ServerConnection();

                //2021/06/04無名ユーザーLOGIN対策 start
                //1)接続情報の登録
                //IP情報
                cn.ServerInstance = TargetSvrInstance;

                //ログインID、パスワード情報
                cn.LoginSecure = ClsCommon.CON_WIN == "True";
                cn.Login = ClsCommon.CON_UID;
                cn.Password = ClsCommon.CON_PW;
                //2021/06/04無名ユーザーLOGIN対策 END

                //frmMainから呼ばれた際は受け取った接続文字列で接続
                if (this.strConnectString != "")
                {
                    cn.ConnectionString = this.strConnectString;
                }

                Server smosvr = new Server(cn);

                // One Scripter is reused for every procedure; only Options.FileName changes per
                // object.
                Scripter s = new Scripter(smosvr);

                //スクリプトの設定
                s.Options.ScriptDrops = false;

                s.Options.IncludeHeaders = true;

                //settings
                s.Options.Indexes = true;
                s.Options.DriAll = true;
                s.Options.EnforceScriptingOptions = true;
                s.Options.PrimaryObject = true;
                s.Options.SchemaQualify = true;
                // With AppendToFile false and ToFileOnly true, each procedure's .sql file is
                // rewritten from scratch on every export instead of growing.
                s.Options.AppendToFile = false;
                s.Options.Encoding = Encoding.Default;

                //結果をファイル出力
                s.Options.ToFileOnly = true;

                // Looked up by the checked name; if the server no longer has that database, the
                // EnumObjects call below fails and the export is reported as failed.
                Database smodb = smosvr.Databases[TargetDbName];

                //ログファイル準備
                using StreamWriter sw = new StreamWriter(SaveFolder + @"\" + "StoredProcedure.log", false, Encoding.GetEncoding("shift_jis"));
                // The log was opened with append false, so each run replaces it; it is written in
                // Shift_JIS.
                sw.Write("StoredProcedure Log (Status:StoredProcedure名.sql)" + DateTime.Now.ToString() + System.Environment.NewLine);
                sw.Write("※Status:0=同一、1=差異あり、None=オリジナル無し" + System.Environment.NewLine);
                sw.Write("S:Name" + System.Environment.NewLine);
                int iProc = 0;
                int iRCnt = 0;
                // EnumObjects returns one row per procedure with Schema and Urn columns, which the
                // loop uses to filter rows and to load each object.
                DataTable spobjs = smodb.EnumObjects(DatabaseObjectTypes.StoredProcedure);
                // Ten units per row: 25 procedures give Maximum 250 and Values 10, 20, … 250. With
                // no procedures, Maximum is 0 and the loop body never runs.
                ProcessProgress.Maximum = 10 * spobjs.Rows.Count;
                //保存ファイル名をストアド関数名にして結果ファイルを出力する
                foreach (DataRow row in spobjs.Rows)
                {
                    // The counter advances before the filters, so skipped system rows still move
                    // the bar and the last row brings it to Maximum.
                    iRCnt++;
                    ProcessProgress.Value = 10 * iRCnt;

                    // DoEvents lets the form repaint between objects, because the export runs on
                    // the UI thread.
                    Application.DoEvents();

                    //ストアドのうちsys,INFORMATION_SCHEMAは除く
                    string SchemaT = (string)row["Schema"];
                    // Schema filtering comes before GetSmoObject, so sys and INFORMATION_SCHEMA
                    // rows are skipped without loading the object.
                    if (SchemaT == "sys")
                    {
                        continue;
                    }
                    if (SchemaT == "INFORMATION_SCHEMA")
                    {
                        continue;
                    }

                    StoredProcedure storedProcedure = (StoredProcedure)smosvr.GetSmoObject(new Urn((string)row["Urn"]));
                    // Objects flagged as system objects in other schemas are skipped as well and
                    // not counted in iProc.
                    if (storedProcedure.IsSystemObject == true)
                    {
                        Application.DoEvents();
                        continue;
                    }

                    //保存ファイル指定
                    s.Options.FileName = SaveFolder + "\\" + storedProcedure.Name + ".sql";

                    // Options.FileName, set just above, makes Script write only this procedure
                    // into its own file.
                    var objs = new System.Collections.Generic.List<SqlSmoObject>();
                    objs.Add(storedProcedure);

                    //ファイルに出力
                    s.Script(objs.ToArray());

                    //Orginalのチェック
                    string wkRes;
                    // CheckOriginal reads the file just written, so it must follow Script. Its
                    // result, a comparison number or "None", becomes the status column of the log
                    // line.
                    wkRes = CheckOriginal(SaveFolder + "\\" + storedProcedure.Name + ".sql", storedProcedure.Name + ".sql", "StoredProcedure");
                    sw.Write(wkRes + ":" + storedProcedure.Name + ".sql" + System.Environment.NewLine);

                    iProc = iProc + 1;
                    Application.DoEvents();
                }
                // iProc counts scripts written, which can be lower than the row count the progress
                // bar used.
                sw.Write("DB内のストアド数:" + iProc.ToString() + System.Environment.NewLine);
                sw.Write(System.Environment.NewLine);

                sw.Write("オリジナル情報" + System.Environment.NewLine);

                int iofile = 0;

                // Reference files live directly under the save folder, not under the date or
                // database folder, so every database's export compares with the same set.
                // CreateDirectory does nothing when the folder exists, and it lets GetFiles list
                // an empty folder on first use.
                Directory.CreateDirectory($@"{ClsCommon.WkBackupFld}\StoredProcedure\");
                foreach (string file in Directory.GetFiles($@"{ClsCommon.WkBackupFld}\StoredProcedure\", "*.sql"))
                {
                    iofile = iofile + 1;
                    sw.Write(file + System.Environment.NewLine);
                }
                sw.Write("オリジナルのストアド数:" + iofile.ToString() + System.Environment.NewLine);

                sw.Close();

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー" + ex.Message);
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Compares a freshly written script with the file of the same name in the reference folder
        /// &lt;save folder&gt;\&lt;OriginalFld&gt;\, creating that folder if needed. Both texts are
        /// read as Shift_JIS and compared from their first line break onward, so a difference
        /// confined to the first line does not count. Returns the string.Compare result as text
        /// (negative, "0" or positive, where "0" means equal from that point), or "None" when no
        /// reference file exists.
        /// </summary>
        private string CheckOriginal(string TargetSrc, string TargetSrcName, string OriginalFld)
        {
            //2021/05/20
            //Original フォルダとの差異確認のため

            //ターゲットファイル、オリジナルファイルの確認フォルダ
            string strFolder = ClsCommon.WkBackupFld + "\\" + OriginalFld + "\\";

            //OriginalFldない時は作成
            if (!Directory.Exists(strFolder))
            {
                Directory.CreateDirectory(strFolder);
            }

            //比較対象ファイル
            string txtSrc = System.IO.File.ReadAllText(TargetSrc, Encoding.GetEncoding("Shift_JIS"));

            string txtOri = "";
            if (System.IO.File.Exists(ClsCommon.WkBackupFld + "\\" + OriginalFld + "\\" + TargetSrcName))
            {
                //スタートの位置を比較（1行目以降を比較するためにスタート位置をそろえる）
                txtOri = System.IO.File.ReadAllText(ClsCommon.WkBackupFld + "\\" + OriginalFld + "\\" + TargetSrcName, Encoding.GetEncoding("Shift_JIS"));

                // Each start index is the first NewLine in its own text. A text without a line
                // break gives -1, for which string.Compare throws an ArgumentOutOfRangeException
                // that reaches the export method's catch.
                int txSrc = txtSrc.IndexOf(System.Environment.NewLine);
                int txOri = txtOri.IndexOf(System.Environment.NewLine);

                // txtSrc.Length is only an upper bound: this overload compares at most as many
                // characters as remain in each string. Example: identical bodies after first lines
                // of different lengths still give 0, because each side starts at its own line
                // break.
                return string.Compare(txtSrc, txSrc, txtOri, txOri, txtSrc.Length).ToString();
            }
            else
            {
                //オリジナルファイルがないとき
                return "None";
            }
        }

        //関数出力 2021/05/20 ScriptProc,UserDB,View,Table
        private void btnFunctionExp_Click(object sender, EventArgs e)
        {
            //2021/05/27
            try
            {
                // Same flow as btnStadExp_Click, with the UserDefinedFunction folder and UFExp; it
                // also resets the per-database bar before the empty-selection check.
                InitProgress();

                InitProgressAll();

                //ＤＢが選ばれてない場合は終了
                if (this.chkLbTargetDB.CheckedItems.Count == 0)
                {
                    MessageBox.Show("ＤＢ選択されていません！");
                    return;
                }

                //ボタン調整
                //スクリプト出力 2021/05/20 ScriptProc,UserDB,View,Table
                this.BackupButton.Enabled = false;

                this.btnStadExp.Enabled = false;
                this.btnFunctionExp.Enabled = false;
                this.btnViewExp.Enabled = false;
                this.btnTableExp.Enabled = false;
                this.btnAllExp.Enabled = false;

                //共通クラスにもセット
                ClsCommon.WkSvrInstance = this.CmbSvrInstance.Text;

                ClsCommon.WkBackupFld = this.TxtSaveFld.Text;

                int iRes = 0;
                int i = 0;

                //---------<チェックの入ったＤＢに対し、バックアップを実行>---------
                foreach (var TargetDbName in this.chkLbTargetDB.CheckedItems)
                {
                    InitProgress();

                    //共通クラスの値を取得(保存先、ＤＢ名)
                    ClsCommon.WkBackupFileName = ClsCommon.WkBackupFld + "\\{0}\\" + TargetDbName.ToString();

                    //保存先にサブフォルダ作成が選ばれていたらその日付を設定する
                    if (this.ChkWithDateFld.Checked)
                    {
                        ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName.Replace("{0}", DateTime.Today.ToString("yyyyMMdd"));
                    }
                    else
                    {
                        ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName.Replace("{0}", "");
                        // Collapses the double backslash left by the empty placeholder, giving
                        // D:\bk\Sales as in the stored-procedure export.
                        ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName.Replace(ClsCommon.WkBackupFld + @"\\", ClsCommon.WkBackupFld + @"\");
                    }
                    ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName + @"\" + "UserDefinedFunction" ;

                    //ソース生成先
                    string strFileWizard;
                    strFileWizard = ClsCommon.WkBackupFileName;

                    //Directorが存在しない場合は新規でFolder作成
                    if (!Directory.Exists(strFileWizard))
                    {
                        Directory.CreateDirectory(strFileWizard);
                    }

                    //対象DBタイトルにファイル名入力
                    this.Text = "関数移出中:" + TargetDbName;

                    //関数呼び出し
                    if (!UFExp(TargetDbName.ToString(), strFileWizard, ClsCommon.WkSvrInstance))
                    {
                        // The failure is only counted; UFExp has already shown its own error
                        // message.
                        iRes = iRes + 1;
                    }
                    i = i + 1;
                    // 100 per finished database, within the Maximum that InitProgressAll set at
                    // the start of this click.
                    ProcessProgressAll.Value = 100 * i;

                    // DoEvents lets the title and both bars repaint between databases.
                    Application.DoEvents();

                }
                if (iRes > 0)
                {
                    MessageBox.Show("関数移出が失敗しました。", "通知");
                }
                else
                {
                    MessageBox.Show("関数移出が完了しました。(ログ出力あり)", "通知");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー");
            }
            finally
            {
                //スクリプト出力 2021/05/20 ScriptProc,UserDB,View,Table
                BackupButton.Enabled = true;

                this.btnStadExp.Enabled = true;
                this.btnFunctionExp.Enabled = true;
                this.btnViewExp.Enabled = true;
                this.btnTableExp.Enabled = true;
                this.btnAllExp.Enabled = true;

                //2021/05/20
                InitProgress();
                InitProgressAll();

                this.Text = "DbBackup";
            }
        }

        //ビュー出力 2021/05/20 ScriptProc,UserDB,View,Table
        private void btnViewExp_Click(object sender, EventArgs e)
        {
            //2021/05/27
            try
            {
                // Same flow as btnStadExp_Click, with the View folder and ViewExp.
                InitProgressAll();

                //ＤＢが選ばれてない場合は終了
                if (this.chkLbTargetDB.CheckedItems.Count == 0)
                {
                    MessageBox.Show("ＤＢ選択されていません！");
                    return;
                }

                //ボタン調整
                //スクリプト出力 2021/05/20 ScriptProc,UserDB,View,Table
                this.BackupButton.Enabled = false;

                this.btnStadExp.Enabled = false;
                this.btnFunctionExp.Enabled = false;
                this.btnViewExp.Enabled = false;
                this.btnTableExp.Enabled = false;
                this.btnAllExp.Enabled = false;

                //共通クラスにもセット
                ClsCommon.WkSvrInstance = this.CmbSvrInstance.Text;

                ClsCommon.WkBackupFld = this.TxtSaveFld.Text;

                int iRes = 0;
                int i = 0;

                //---------<チェックの入ったＤＢに対し、バックアップを実行>---------
                foreach (var TargetDbName in this.chkLbTargetDB.CheckedItems)
                {
                    InitProgress();

                    //共通クラスの値を取得(保存先、ＤＢ名)
                    ClsCommon.WkBackupFileName = ClsCommon.WkBackupFld + "\\{0}\\" + TargetDbName.ToString();

                    //保存先にサブフォルダ作成が選ばれていたらその日付を設定する
                    if (this.ChkWithDateFld.Checked)
                    {
                        ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName.Replace("{0}", DateTime.Today.ToString("yyyyMMdd"));
                    }
                    else
                    {
                        ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName.Replace("{0}", "");
                        // Removes the extra backslash left by the empty placeholder, as in the
                        // other export handlers.
                        ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName.Replace(ClsCommon.WkBackupFld + @"\\", ClsCommon.WkBackupFld + @"\");
                    }
                    ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName + @"\" + "View" ;

                    string strFileWizard;
                    strFileWizard = ClsCommon.WkBackupFileName;

                    //Directorが存在しない場合は新規でFolder作成
                    if (!Directory.Exists(strFileWizard))
                    {
                        Directory.CreateDirectory(strFileWizard);
                    }

                    this.Text = "ビュー移出中:" + TargetDbName;

                    //関数呼び出し
                    if (!ViewExp(TargetDbName.ToString(), strFileWizard, ClsCommon.WkSvrInstance))
                    {
                        iRes = iRes + 1;
                    }
                    i = i + 1;
                    // 100 per finished database, never above the 100 × checked count set by
                    // InitProgressAll.
                    ProcessProgressAll.Value = 100 * i;

                    Application.DoEvents();
                }
                if (iRes > 0)
                {
                    MessageBox.Show("ビュー移出が失敗しました。", "通知");
                }
                else
                {
                    MessageBox.Show("ビュー移出が完了しました。(ログ出力あり)", "通知");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー");
            }
            finally
            {
                //スクリプト出力 2021/05/20 ScriptProc,UserDB,View,Table
                BackupButton.Enabled = true;

                this.btnStadExp.Enabled = true;
                this.btnFunctionExp.Enabled = true;
                this.btnViewExp.Enabled = true;
                this.btnTableExp.Enabled = true;
                this.btnAllExp.Enabled = true;

                //2021/05/20
                InitProgress();
                InitProgressAll();

                this.Text = "DbBackup";
            }
        }

        //テーブル出力 2021/05/20 ScriptProc,UserDB,View,Table
        private void btnTableExp_Click(object sender, EventArgs e)
        {
            //2021/05/27
            try
            {
                // Same flow as btnStadExp_Click, with the Table folder and TableExp.
                InitProgressAll();

                //ＤＢが選ばれてない場合は終了
                if (this.chkLbTargetDB.CheckedItems.Count == 0)
                {
                    MessageBox.Show("ＤＢ選択されていません！");
                    return;
                }

                //ボタン調整
                //スクリプト出力 2021/05/20 ScriptProc,UserDB,View,Table
                this.BackupButton.Enabled = false;

                this.btnStadExp.Enabled = false;
                this.btnFunctionExp.Enabled = false;
                this.btnViewExp.Enabled = false;
                this.btnTableExp.Enabled = false;
                this.btnAllExp.Enabled = false;

                //共通クラスにもセット
                ClsCommon.WkSvrInstance = this.CmbSvrInstance.Text;

                ClsCommon.WkBackupFld = this.TxtSaveFld.Text;

                int iRes = 0;
                int i = 0;

                //---------<チェックの入ったＤＢに対し、バックアップを実行>---------
                foreach (var TargetDbName in this.chkLbTargetDB.CheckedItems)
                {
                    InitProgress();

                    //共通クラスの値を取得(保存先、ＤＢ名)
                    ClsCommon.WkBackupFileName = ClsCommon.WkBackupFld + "\\{0}\\" + TargetDbName.ToString();

                    //保存先にサブフォルダ作成が選ばれていたらその日付を設定する
                    if (this.ChkWithDateFld.Checked)
                    {
                        ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName.Replace("{0}", DateTime.Today.ToString("yyyyMMdd"));
                    }
                    else
                    {
                        ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName.Replace("{0}", "");
                        // Removes the extra backslash left by the empty placeholder, as in the
                        // other export handlers.
                        ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName.Replace(ClsCommon.WkBackupFld + @"\\", ClsCommon.WkBackupFld + @"\");
                    }
                    ClsCommon.WkBackupFileName = ClsCommon.WkBackupFileName + @"\" + "Table";

                    string strFileWizard;
                    strFileWizard = ClsCommon.WkBackupFileName;

                    //Directorが存在しない場合は新規でFolder作成
                    if (!Directory.Exists(strFileWizard))
                    {
                        Directory.CreateDirectory(strFileWizard);
                    }

                    this.Text = "テーブル移出中:" + TargetDbName;

                    //関数呼び出し
                    if (!TableExp(TargetDbName.ToString(), strFileWizard, ClsCommon.WkSvrInstance))
                    {
                        iRes = iRes + 1;
                    }
                    i = i + 1;
                    // 100 per finished database, never above the 100 × checked count set by
                    // InitProgressAll.
                    ProcessProgressAll.Value = 100 * i;

                    Application.DoEvents();
                }

                if (iRes > 0)
                {
                    MessageBox.Show("テーブル移出が失敗しました。", "通知");
                }
                else
                {
                    MessageBox.Show("テーブル移出が完了しました。(ログ出力あり)", "通知");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー");
            }
            finally
            {
                //スクリプト出力 2021/05/20 ScriptProc,UserDB,View,Table
                BackupButton.Enabled = true;

                this.btnStadExp.Enabled = true;
                this.btnFunctionExp.Enabled = true;
                this.btnViewExp.Enabled = true;
                this.btnTableExp.Enabled = true;
                this.btnAllExp.Enabled = true;

                //2021/05/20
                InitProgress();
                InitProgressAll();

                this.Text = "DbBackup";
            }
        }

        /// <summary>
        /// Same scripting and logging as SPExp, for user-defined functions: one .sql file per
        /// function in SaveFolder, plus UserDefinedFunction.log with a CheckOriginal status per
        /// file and a list of reference files from &lt;save folder&gt;\UserDefinedFunction\.
        /// </summary>
        private bool UFExp(string TargetDbName, string SaveFolder, string TargetSvrInstance)
        {
            //2021/05/20
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                ServerConnection cn = new ServerConnection();

                //2021/06/04無名ユーザーLOGIN対策 start
                //1)接続情報の登録
                //IP情報
                cn.ServerInstance = TargetSvrInstance;

                //ログインID、パスワード情報
                cn.LoginSecure = ClsCommon.CON_WIN == "True";
                cn.Login = ClsCommon.CON_UID;
                cn.Password = ClsCommon.CON_PW;
                //2021/06/04無名ユーザーLOGIN対策 END

                //frmMainから呼ばれた際は受け取った接続文字列で接続
                if (this.strConnectString != "")
                {
                    cn.ConnectionString = this.strConnectString;
                }

                Server smosvr = new Server(cn);

                Scripter s = new Scripter(smosvr);

                //スクリプトの設定
                s.Options.ScriptDrops = false;

                s.Options.IncludeHeaders = true;

                //settings
                s.Options.Indexes = true;
                s.Options.DriAll = true;
                s.Options.EnforceScriptingOptions = true;
                s.Options.PrimaryObject = true;
                s.Options.SchemaQualify = true;
                s.Options.AppendToFile = false;
                s.Options.Encoding = Encoding.Default;

                //結果をファイル出力
                s.Options.ToFileOnly = true;

                Database smodb = smosvr.Databases[TargetDbName];

                //ログファイル準備
                using StreamWriter sw = new StreamWriter(SaveFolder + @"\" + "UserDefinedFunction.log", false, Encoding.GetEncoding("shift_jis"));

                sw.Write("UserDefinedFunction Log (Status:UserDefinedFunction名.sql)" + DateTime.Now.ToString() + System.Environment.NewLine);
                sw.Write("※Status:0=同一、1=差異あり、None=オリジナル無し" + System.Environment.NewLine);
                sw.Write("S:Name" + System.Environment.NewLine);
                int iProc = 0;
                int iRCnt = 0;
                DataTable spobjs = smodb.EnumObjects(DatabaseObjectTypes.UserDefinedFunction);
                // Ten units per function row, matching the Value of 10 × iRCnt set inside the
                // loop; with zero rows, Maximum is 0.
                ProcessProgress.Maximum = 10 * spobjs.Rows.Count;

                //保存ファイル名を関数名にして結果ファイルを出力する
                foreach (DataRow row in spobjs.Rows)
                {
                    iRCnt++;
                    ProcessProgress.Value = 10 * iRCnt;

                    Application.DoEvents();

                    //関数のうちsys,INFORMATION_SCHEMAは除く
                    string SchemaT = (string)row["Schema"];
                    // sys and INFORMATION_SCHEMA rows are skipped before the object is loaded,
                    // after the bar has already advanced for them.
                    if (SchemaT == "sys") continue;
                    if (SchemaT == "INFORMATION_SCHEMA") continue;

                    UserDefinedFunction smObj = (UserDefinedFunction)smosvr.GetSmoObject(new Urn((string)row["Urn"]));
                    if (smObj.IsSystemObject == true)
                    {
                        continue;
                    }

                    //保存ファイル指定
                    s.Options.FileName = SaveFolder + "\\" + smObj.Name + ".sql";

                    var objs = new System.Collections.Generic.List<SqlSmoObject>();
                    objs.Add(smObj);

                    //ファイルに出力
                    s.Script(objs.ToArray());

                    //Orginalのチェック
                    string wkRes;
                    // Compared against <save folder>\UserDefinedFunction\<name>.sql, shared by
                    // every database exported from this save folder.
                    wkRes = CheckOriginal(SaveFolder + "\\" + smObj.Name + ".sql", smObj.Name + ".sql", "UserDefinedFunction");
                    sw.Write(wkRes + ":" + smObj.Name + ".sql" + System.Environment.NewLine);

                    iProc = iProc + 1;
                }
                sw.Write("DB内の関数数:" + iProc.ToString() + System.Environment.NewLine);
                sw.Write(System.Environment.NewLine);

                sw.Write("オリジナル情報" + System.Environment.NewLine);

                int iofile = 0;

                // Created before GetFiles so the listing works even on first use; an existing
                // folder is left as is.
                Directory.CreateDirectory($@"{ClsCommon.WkBackupFld}\UserDefinedFunction\");
                foreach (string file in Directory.GetFiles($@"{ClsCommon.WkBackupFld}\UserDefinedFunction\", "*.sql"))
                {
                    iofile = iofile + 1;
                    sw.Write(file + System.Environment.NewLine);
                }
                sw.Write("オリジナルの関数数:" + iofile.ToString() + System.Environment.NewLine);

                sw.Close();

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー" + ex.Message);
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Same scripting and logging as SPExp, for views: one .sql file per view in SaveFolder,
        /// plus View.log with a CheckOriginal status per file and a list of reference files from
        /// &lt;save folder&gt;\View\.
        /// </summary>
        private bool ViewExp(string TargetDbName, string SaveFolder, string TargetSvrInstance)
        {
            //2021/05/20
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                ServerConnection cn = new ServerConnection();

                //2021/06/04無名ユーザーLOGIN対策 start
                //1)接続情報の登録
                //IP情報
                cn.ServerInstance = TargetSvrInstance;

                //ログインID、パスワード情報
                cn.LoginSecure = ClsCommon.CON_WIN == "True";
                cn.Login = ClsCommon.CON_UID;
                cn.Password = ClsCommon.CON_PW;
                //2021/06/04無名ユーザーLOGIN対策 END

                //frmMainから呼ばれた際は受け取った接続文字列で接続
                if (this.strConnectString != "")
                {
                    cn.ConnectionString = this.strConnectString;
                }

                Server smosvr = new Server(cn);

                Scripter s = new Scripter(smosvr);

                //スクリプトの設定
                s.Options.ScriptDrops = false;

                s.Options.IncludeHeaders = true;

                //settings
                s.Options.Indexes = true;
                s.Options.DriAll = true;
                s.Options.EnforceScriptingOptions = true;
                s.Options.PrimaryObject = true;
                s.Options.SchemaQualify = true;
                s.Options.AppendToFile = false;
                s.Options.Encoding = Encoding.Default;

                //結果をファイル出力
                s.Options.ToFileOnly = true;

                Database smodb = smosvr.Databases[TargetDbName];

                //ログファイル準備
                using StreamWriter sw = new StreamWriter(SaveFolder + @"\" + "View.log", false, Encoding.GetEncoding("shift_jis"));

                sw.Write("View Log (Status:View名.sql)" + DateTime.Now.ToString() + System.Environment.NewLine);
                sw.Write("※Status:0=同一、1=差異あり、None=オリジナル無し" + System.Environment.NewLine);
                sw.Write("S:Name" + System.Environment.NewLine);
                int iProc = 0;
                int iRCnt = 0;
                DataTable spobjs = smodb.EnumObjects(DatabaseObjectTypes.View);
                // Ten units per view row, so the last row brings Value to Maximum; with zero rows,
                // Maximum is 0.
                ProcessProgress.Maximum = 10 * spobjs.Rows.Count;

                //保存ファイル名をビュー名にして結果ファイルを出力する
                foreach (DataRow row in spobjs.Rows)
                {
                    iRCnt++;
                    ProcessProgress.Value = 10 * iRCnt;

                    Application.DoEvents();

                    //ビューのうちsys,INFORMATION_SCHEMAは除く
                    string SchemaT = (string)row["Schema"];
                    if (SchemaT == "sys") continue;
                    if (SchemaT == "INFORMATION_SCHEMA") continue;

                    // The full type name is needed because System.Windows.Forms, also imported,
                    // declares its own View type.
                    Microsoft.SqlServer.Management.Smo.View smObj = (Microsoft.SqlServer.Management.Smo.View)smosvr.GetSmoObject(new Urn((string)row["Urn"]));
                    if (smObj.IsSystemObject == true)
                    {
                        continue;
                    }

                    //保存ファイル指定
                    s.Options.FileName = SaveFolder + "\\" + smObj.Name + ".sql";

                    var objs = new System.Collections.Generic.List<SqlSmoObject>();
                    objs.Add(smObj);

                    //ファイルに出力
                    s.Script(objs.ToArray());

                    //Orginalのチェック
                    string wkRes;
                    // Compared against <save folder>\View\<name>.sql, shared by every database
                    // exported from this save folder.
                    wkRes = CheckOriginal(SaveFolder + "\\" + smObj.Name + ".sql", smObj.Name + ".sql", "View");
                    sw.Write(wkRes + ":" + smObj.Name + ".sql" + System.Environment.NewLine);

                    iProc = iProc + 1;
                }
                sw.Write("DB内のビュー数:" + iProc.ToString() + System.Environment.NewLine);
                sw.Write(System.Environment.NewLine);

                sw.Write("オリジナル情報" + System.Environment.NewLine);

                int iofile = 0;

                // Created before GetFiles so the listing works even on first use; an existing
                // folder is left as is.
                Directory.CreateDirectory($@"{ClsCommon.WkBackupFld}\View\");
                foreach (string file in Directory.GetFiles($@"{ClsCommon.WkBackupFld}\View\", "*.sql"))
                {
                    iofile = iofile + 1;
                    sw.Write(file + System.Environment.NewLine);
                }
                sw.Write("オリジナルのビュー数:" + iofile.ToString() + System.Environment.NewLine);

                sw.Close();

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー" + ex.Message);
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Same scripting and logging as SPExp, for tables: one .sql file per table in SaveFolder,
        /// plus Table.log with a CheckOriginal status per file and a list of reference files from
        /// &lt;save folder&gt;\Table\.
        /// </summary>
        private bool TableExp(string TargetDbName, string SaveFolder, string TargetSvrInstance)
        {
            //2021/05/20
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                ServerConnection cn = new ServerConnection();

                //2021/06/04無名ユーザーLOGIN対策 start
                //1)接続情報の登録
                //IP情報
                cn.ServerInstance = TargetSvrInstance;

                //ログインID、パスワード情報
                cn.LoginSecure = ClsCommon.CON_WIN == "True";
                cn.Login = ClsCommon.CON_UID;
                cn.Password = ClsCommon.CON_PW;
                //2021/06/04無名ユーザーLOGIN対策 END

                //frmMainから呼ばれた際は受け取った接続文字列で接続
                if (this.strConnectString != "")
                {
                    cn.ConnectionString = this.strConnectString;
                }

                Server smosvr = new Server(cn);

                Scripter s = new Scripter(smosvr);

                //スクリプトの設定
                s.Options.ScriptDrops = false;

                s.Options.IncludeHeaders = true;

                //settings
                s.Options.Indexes = true;
                // With Indexes and DriAll set, table scripts also carry the table's indexes and
                // declarative constraints such as keys, not just the column definitions.
                s.Options.DriAll = true;
                s.Options.EnforceScriptingOptions = true;
                s.Options.PrimaryObject = true;
                s.Options.SchemaQualify = true;
                s.Options.AppendToFile = false;
                s.Options.Encoding = Encoding.Default;

                //結果をファイル出力
                s.Options.ToFileOnly = true;

                Database smodb = smosvr.Databases[TargetDbName];

                //ログファイル準備
                using StreamWriter sw = new StreamWriter(SaveFolder + @"\" + "Table.log", false, Encoding.GetEncoding("shift_jis"));

                sw.Write("Table Log (Status:Table名.sql)" + DateTime.Now.ToString() + System.Environment.NewLine);
                sw.Write("※Status:0=同一、1=差異あり、None=オリジナル無し" + System.Environment.NewLine);
                sw.Write("S:Name" + System.Environment.NewLine);
                int iProc = 0;
                int iRCnt = 0;
                DataTable spobjs = smodb.EnumObjects(DatabaseObjectTypes.Table);
                // Ten units per table row, so the last row brings Value to Maximum; with zero
                // rows, Maximum is 0.
                ProcessProgress.Maximum = 10 * spobjs.Rows.Count;

                //保存ファイル名をテーブル名にして結果ファイルを出力する
                foreach (DataRow row in spobjs.Rows)
                {
                    iRCnt++;
                    ProcessProgress.Value = 10 * iRCnt;

                    Application.DoEvents();

                    //テーブルのうちsys,INFORMATION_SCHEMAは除く
                    string SchemaT = (string)row["Schema"];
                    if (SchemaT == "sys") continue;
                    if (SchemaT == "INFORMATION_SCHEMA") continue;

                    Table smObj = (Table)smosvr.GetSmoObject(new Urn((string)row["Urn"]));
                    if (smObj.IsSystemObject == true)
                    {
                        continue;
                    }

                    //保存ファイル指定
                    s.Options.FileName = SaveFolder + "\\" + smObj.Name + ".sql";

                    var objs = new System.Collections.Generic.List<SqlSmoObject>();
                    objs.Add(smObj);

                    //ファイルに出力
                    s.Script(objs.ToArray());

                    //Orginalのチェック
                    string wkRes;
                    // Compared against <save folder>\Table\<name>.sql, shared by every database
                    // exported from this save folder.
                    wkRes = CheckOriginal(SaveFolder + "\\" + smObj.Name + ".sql", smObj.Name + ".sql", "Table");
                    sw.Write(wkRes + ":" + smObj.Name + ".sql" + System.Environment.NewLine);

                    iProc = iProc + 1;
                }
                sw.Write("DB内のテーブル数:" + iProc.ToString() + System.Environment.NewLine);
                sw.Write(System.Environment.NewLine);

                sw.Write("オリジナル情報" + System.Environment.NewLine);

                int iofile = 0;

                // Created before GetFiles so the listing works even on first use; an existing
                // folder is left as is.
                Directory.CreateDirectory($@"{ClsCommon.WkBackupFld}\Table\");
                foreach (string file in Directory.GetFiles($@"{ClsCommon.WkBackupFld}\Table\", "*.sql"))
                {
                    iofile = iofile + 1;
                    sw.Write(file + System.Environment.NewLine);
                }
                sw.Write("オリジナルのテーブル数:" + iofile.ToString() + System.Environment.NewLine);

                sw.Close();

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー" + ex.Message);
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        //連続作成 2021/06/28
        private void btnAllExp_Click(object sender, EventArgs e)
        {
            // Runs the four exports in turn by clicking their buttons. Each button is enabled just
            // before PerformClick, because PerformClick raises Click only for a button that can be
            // selected, and is disabled again afterwards. Each export handler shows its own result
            // message and, in its finally, re-enables every button and resets both bars. This
            // handler's finally restores all buttons at the end.
            try
            {
                InitProgressAll();

                //ＤＢが選ばれてない場合は終了
                if (this.chkLbTargetDB.CheckedItems.Count == 0)
                {
                    MessageBox.Show("ＤＢ選択されていません！");
                    return;
                }

                //ボタン調整
                //スクリプト出力 2021/05/20 ScriptProc,UserDB,View,Table
                this.BackupButton.Enabled = false;
                this.btnStadExp.Enabled = false;
                this.btnFunctionExp.Enabled = false;
                this.btnViewExp.Enabled = false;
                this.btnTableExp.Enabled = false;
                this.btnAllExp.Enabled = false;

                //2021/6/28ストアド、関数、ビュー、テーブル連続作成時
                this.btnStadExp.Enabled = true;
                // Runs synchronously: the function export starts only after the stored-procedure
                // handler, including its message box, has returned.
                this.btnStadExp.PerformClick();
                this.btnStadExp.Enabled = false;

                this.btnFunctionExp.Enabled = true;
                this.btnFunctionExp.PerformClick();
                this.btnFunctionExp.Enabled = false;

                this.btnViewExp.Enabled = true;
                this.btnViewExp.PerformClick();
                this.btnViewExp.Enabled = false;

                this.btnTableExp.Enabled = true;
                this.btnTableExp.PerformClick();
                this.btnTableExp.Enabled = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "エラー");
            }
            finally
            {
                //スクリプト出力 2021/05/20 ScriptProc,UserDB,View,Table
                BackupButton.Enabled = true;

                this.btnStadExp.Enabled = true;
                this.btnFunctionExp.Enabled = true;
                this.btnViewExp.Enabled = true;
                this.btnTableExp.Enabled = true;
                this.btnAllExp.Enabled = true;

                //2021/05/20
                InitProgress();
                InitProgressAll();

                this.Text = "DbBackup";
            }

        }

        //2021/12/20
        //自動バックアップ時は表示時にBackup始まる
        private void FrmDbBackup_Activated(object sender, EventArgs e)
        {
            //バックアップ処理　2021/12/20
            System.Windows.Forms.Application.DoEvents();
            // Automatic mode only. The handler removes itself before clicking Backup, so a later
            // activation, such as after a failure message closes, does not start another backup.
            // Load has already enabled BackupButton for a launched form, which PerformClick needs.
            if (this.bAutoFlg == true)
            {
                //表示時の1回のみ(失敗後に再びアクティブになっても繰り返さない)
                this.Activated -= FrmDbBackup_Activated;
                BackupButton.PerformClick();
            }
        }

    }


}
