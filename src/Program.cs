/*
 * Starts the WinForms message loop on one FrmDbBackup, choosing the argument-taking constructor
 * whenever any command-line argument is given; Application.Run returns, and the process ends, when
 * that form closes.
 */
using System;
using System.Windows.Forms;

namespace DbBackup
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// 引数なし: 通常起動、引数あり: frmMain からの自動バックアップ
        /// (接続文字列、DB名、保存先、付加名称、完全/差分、自動新規/自動追記)
        /// </summary>
        [STAThread]
        internal static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(args.Length == 0 ? new FrmDbBackup() : new FrmDbBackup(args));
        }
    }
}
