/*
 * Dialog that collects a SQL Server login. OK copies both text boxes into ClsCommon.CON_UID and
 * CON_PW, while Cancel closes and leaves any earlier values in place.
 */
using System;
using System.Windows.Forms;

namespace DbBackup
{
    //---------<ログイン画面(SQL Server認証のID、パスワード)>---------
    public partial class FrmLogin : Form
    {
        public FrmLogin()
        {
            InitializeComponent();
        }

        //---------<OKクリック時>---------
        private void BtnOk_Click(object sender, EventArgs e)
        {
            //共通クラスにセット
            ClsCommon.CON_UID = this.TxtUid.Text;
            ClsCommon.CON_PW = this.TxtPw.Text;

            // On a form shown with ShowDialog, assigning DialogResult closes it and returns this
            // value.
            this.DialogResult = DialogResult.OK;
        }

        //---------<キャンセルクリック時>---------
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
