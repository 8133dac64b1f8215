/*
 * Process-wide static state shared between forms: target instance, backup folder and file names,
 * and connection settings, of which FrmLogin fills CON_UID and CON_PW.
 */
namespace DbBackup
{
    //共通クラス(画面間で共有する値)
    static class ClsCommon
    {
        //対象インスタンス
        public static string WkSvrInstance = "";

        //保存先フォルダー
        public static string WkBackupFld = "";

        //バックアップファイル名
        public static string WkBackupFileName = "";

        //ログバックアップファイル名
        public static string WkBackupLogName = "";

        //Windows認証("True"の場合)
        public static string CON_WIN = "";

        //ログインID、パスワード
        public static string CON_UID = "";
        public static string CON_PW = "";
    }
}
