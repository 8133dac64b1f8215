namespace DbBackup
{
    partial class FrmDbBackup
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmDbBackup));
            this.BackupButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.TxtSaveFld = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.BtnBrowse = new System.Windows.Forms.Button();
            this.ChkWithDateFld = new System.Windows.Forms.CheckBox();
            this.chkLbTargetDB = new System.Windows.Forms.CheckedListBox();
            this.label5 = new System.Windows.Forms.Label();
            this.BtnQuit = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.BtnConnect = new System.Windows.Forms.Button();
            this.CmbSvrInstance = new System.Windows.Forms.ComboBox();
            this.BtnSqlList = new System.Windows.Forms.Button();
            this.btnStadExp = new System.Windows.Forms.Button();
            this.btnFunctionExp = new System.Windows.Forms.Button();
            this.btnViewExp = new System.Windows.Forms.Button();
            this.btnTableExp = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.cmb_DbAddNew = new System.Windows.Forms.ComboBox();
            this.label14 = new System.Windows.Forms.Label();
            this.cmb_BkType = new System.Windows.Forms.ComboBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnAllExp = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.ProcessProgress = new System.Windows.Forms.ProgressBar();
            this.ProcessProgressAll = new System.Windows.Forms.ProgressBar();
            this.ChkWithLogBk = new System.Windows.Forms.CheckBox();
            this.ChkWithLogComp = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // BackupButton
            // 
            this.BackupButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.BackupButton.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.BackupButton.ForeColor = System.Drawing.Color.Red;
            this.BackupButton.Location = new System.Drawing.Point(364, 13);
            this.BackupButton.Name = "BackupButton";
            this.BackupButton.Size = new System.Drawing.Size(122, 69);
            this.BackupButton.TabIndex = 0;
            this.BackupButton.Text = "バックアップ";
            this.BackupButton.UseVisualStyleBackColor = false;
            this.BackupButton.Click += new System.EventHandler(this.BackupButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 12);
            this.label1.TabIndex = 3;
            this.label1.Text = "サーバー";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(57, 39);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(395, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "※サーバー名\\インスタンス名　Ex:192.168.0.100\\INST00 / 192.168.0.1 / hogeSvr";
            // 
            // TxtSaveFld
            // 
            this.TxtSaveFld.Location = new System.Drawing.Point(59, 72);
            this.TxtSaveFld.Name = "TxtSaveFld";
            this.TxtSaveFld.Size = new System.Drawing.Size(636, 19);
            this.TxtSaveFld.TabIndex = 5;
            this.TxtSaveFld.Text = "\\\\192.168.22.20\\bk-04\\TEST";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 75);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 12);
            this.label3.TabIndex = 6;
            this.label3.Text = "保存先";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(57, 94);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(541, 12);
            this.label4.TabIndex = 7;
            this.label4.Text = "※保存先：フォルダー　Ex: [\\\\192.168.0.100\\フォルダー] / [サーバー内のドライブ:\\フォルダー]  ※サーバ" +
    "ー上のパス";
            // 
            // BtnBrowse
            // 
            this.BtnBrowse.Location = new System.Drawing.Point(699, 70);
            this.BtnBrowse.Name = "BtnBrowse";
            this.BtnBrowse.Size = new System.Drawing.Size(44, 23);
            this.BtnBrowse.TabIndex = 8;
            this.BtnBrowse.Text = "参照";
            this.BtnBrowse.UseVisualStyleBackColor = true;
            this.BtnBrowse.Click += new System.EventHandler(this.BtnBrowse_Click);
            // 
            // ChkWithDateFld
            // 
            this.ChkWithDateFld.AutoSize = true;
            this.ChkWithDateFld.Location = new System.Drawing.Point(59, 109);
            this.ChkWithDateFld.Name = "ChkWithDateFld";
            this.ChkWithDateFld.Size = new System.Drawing.Size(171, 16);
            this.ChkWithDateFld.TabIndex = 9;
            this.ChkWithDateFld.Text = "＋日付（yyyymmdd）フォルダー";
            this.ChkWithDateFld.UseVisualStyleBackColor = true;
            // 
            // chkLbTargetDB
            // 
            this.chkLbTargetDB.CheckOnClick = true;
            this.chkLbTargetDB.FormattingEnabled = true;
            this.chkLbTargetDB.Location = new System.Drawing.Point(59, 168);
            this.chkLbTargetDB.Name = "chkLbTargetDB";
            this.chkLbTargetDB.Size = new System.Drawing.Size(258, 270);
            this.chkLbTargetDB.TabIndex = 10;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(8, 173);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(45, 12);
            this.label5.TabIndex = 11;
            this.label5.Text = "対象DB";
            // 
            // BtnQuit
            // 
            this.BtnQuit.Location = new System.Drawing.Point(699, 453);
            this.BtnQuit.Name = "BtnQuit";
            this.BtnQuit.Size = new System.Drawing.Size(122, 52);
            this.BtnQuit.TabIndex = 13;
            this.BtnQuit.Text = "終了";
            this.BtnQuit.UseVisualStyleBackColor = true;
            this.BtnQuit.Click += new System.EventHandler(this.BtnQuit_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(8, 453);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(37, 12);
            this.label6.TabIndex = 14;
            this.label6.Text = "進  捗";
            // 
            // BtnConnect
            // 
            this.BtnConnect.Location = new System.Drawing.Point(699, 14);
            this.BtnConnect.Name = "BtnConnect";
            this.BtnConnect.Size = new System.Drawing.Size(122, 32);
            this.BtnConnect.TabIndex = 15;
            this.BtnConnect.Text = "接続";
            this.BtnConnect.UseVisualStyleBackColor = true;
            this.BtnConnect.Click += new System.EventHandler(this.BtnConnect_Click);
            // 
            // CmbSvrInstance
            // 
            this.CmbSvrInstance.FormattingEnabled = true;
            this.CmbSvrInstance.Location = new System.Drawing.Point(59, 16);
            this.CmbSvrInstance.Name = "CmbSvrInstance";
            this.CmbSvrInstance.Size = new System.Drawing.Size(258, 20);
            this.CmbSvrInstance.TabIndex = 16;
            // 
            // BtnSqlList
            // 
            this.BtnSqlList.Location = new System.Drawing.Point(323, 14);
            this.BtnSqlList.Name = "BtnSqlList";
            this.BtnSqlList.Size = new System.Drawing.Size(44, 23);
            this.BtnSqlList.TabIndex = 17;
            this.BtnSqlList.Text = "更新";
            this.BtnSqlList.UseVisualStyleBackColor = true;
            this.BtnSqlList.Click += new System.EventHandler(this.BtnSqlList_Click);
            // 
            // btnStadExp
            // 
            this.btnStadExp.Location = new System.Drawing.Point(361, 16);
            this.btnStadExp.Name = "btnStadExp";
            this.btnStadExp.Size = new System.Drawing.Size(122, 32);
            this.btnStadExp.TabIndex = 18;
            this.btnStadExp.Text = "ストアド";
            this.btnStadExp.UseVisualStyleBackColor = true;
            this.btnStadExp.Click += new System.EventHandler(this.btnStadExp_Click);
            // 
            // btnFunctionExp
            // 
            this.btnFunctionExp.Location = new System.Drawing.Point(361, 54);
            this.btnFunctionExp.Name = "btnFunctionExp";
            this.btnFunctionExp.Size = new System.Drawing.Size(122, 32);
            this.btnFunctionExp.TabIndex = 19;
            this.btnFunctionExp.Text = "関数";
            this.btnFunctionExp.UseVisualStyleBackColor = true;
            this.btnFunctionExp.Click += new System.EventHandler(this.btnFunctionExp_Click);
            // 
            // btnViewExp
            // 
            this.btnViewExp.Location = new System.Drawing.Point(361, 92);
            this.btnViewExp.Name = "btnViewExp";
            this.btnViewExp.Size = new System.Drawing.Size(122, 32);
            this.btnViewExp.TabIndex = 20;
            this.btnViewExp.Text = "ビュー";
            this.btnViewExp.UseVisualStyleBackColor = true;
            this.btnViewExp.Click += new System.EventHandler(this.btnViewExp_Click);
            // 
            // btnTableExp
            // 
            this.btnTableExp.Location = new System.Drawing.Point(361, 130);
            this.btnTableExp.Name = "btnTableExp";
            this.btnTableExp.Size = new System.Drawing.Size(122, 32);
            this.btnTableExp.TabIndex = 21;
            this.btnTableExp.Text = "テーブル";
            this.btnTableExp.UseVisualStyleBackColor = true;
            this.btnTableExp.Click += new System.EventHandler(this.btnTableExp_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label16);
            this.groupBox1.Controls.Add(this.label15);
            this.groupBox1.Controls.Add(this.cmb_DbAddNew);
            this.groupBox1.Controls.Add(this.label14);
            this.groupBox1.Controls.Add(this.cmb_BkType);
            this.groupBox1.Controls.Add(this.label13);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.BackupButton);
            this.groupBox1.Location = new System.Drawing.Point(335, 113);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(494, 87);
            this.groupBox1.TabIndex = 22;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "バックアップ";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(184, 63);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(110, 12);
            this.label16.TabIndex = 7;
            this.label16.Text = "(同名ファイルに対して)";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(23, 63);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(71, 12);
            this.label15.TabIndex = 6;
            this.label15.Text = "※追記/新規";
            // 
            // cmb_DbAddNew
            // 
            this.cmb_DbAddNew.FormattingEnabled = true;
            this.cmb_DbAddNew.Items.AddRange(new object[] {
            "追記",
            "新規"});
            this.cmb_DbAddNew.Location = new System.Drawing.Point(120, 60);
            this.cmb_DbAddNew.Name = "cmb_DbAddNew";
            this.cmb_DbAddNew.Size = new System.Drawing.Size(58, 20);
            this.cmb_DbAddNew.TabIndex = 5;
            this.cmb_DbAddNew.Text = "追記";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(23, 41);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(91, 12);
            this.label14.TabIndex = 4;
            this.label14.Text = "※バックアップ形式";
            // 
            // cmb_BkType
            // 
            this.cmb_BkType.FormattingEnabled = true;
            this.cmb_BkType.Items.AddRange(new object[] {
            "完全",
            "差分"});
            this.cmb_BkType.Location = new System.Drawing.Point(120, 38);
            this.cmb_BkType.Name = "cmb_BkType";
            this.cmb_BkType.Size = new System.Drawing.Size(58, 20);
            this.cmb_BkType.TabIndex = 3;
            this.cmb_BkType.Text = "完全";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(327, 41);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(31, 12);
            this.label13.TabIndex = 2;
            this.label13.Text = "*.bak";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(23, 23);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(218, 12);
            this.label7.TabIndex = 1;
            this.label7.Text = "選択したDB名で保存先に*.bakで作成します";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnAllExp);
            this.groupBox2.Controls.Add(this.label12);
            this.groupBox2.Controls.Add(this.label11);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.btnTableExp);
            this.groupBox2.Controls.Add(this.btnViewExp);
            this.groupBox2.Controls.Add(this.btnFunctionExp);
            this.groupBox2.Controls.Add(this.btnStadExp);
            this.groupBox2.Location = new System.Drawing.Point(335, 201);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(493, 170);
            this.groupBox2.TabIndex = 23;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "スクリプト移出";
            // 
            // btnAllExp
            // 
            this.btnAllExp.Location = new System.Drawing.Point(6, 130);
            this.btnAllExp.Name = "btnAllExp";
            this.btnAllExp.Size = new System.Drawing.Size(122, 32);
            this.btnAllExp.TabIndex = 27;
            this.btnAllExp.Text = "連続作成";
            this.btnAllExp.UseVisualStyleBackColor = true;
            this.btnAllExp.Click += new System.EventHandler(this.btnAllExp_Click);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(322, 140);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(33, 12);
            this.label12.TabIndex = 26;
            this.label12.Text = "Table";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(325, 102);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(30, 12);
            this.label11.TabIndex = 25;
            this.label11.Text = "View";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(243, 64);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(112, 12);
            this.label10.TabIndex = 24;
            this.label10.Text = "UserDefinedFunction";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(266, 29);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(89, 12);
            this.label9.TabIndex = 23;
            this.label9.Text = "StoredProcedure";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(22, 29);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(189, 36);
            this.label8.TabIndex = 22;
            this.label8.Text = "※選択したDBの各ボタンの\r\n　フォルダー別にスクリプトを移出します。\r\n　（CREATEスクリプト形式）\r\n";
            // 
            // ProcessProgress
            // 
            this.ProcessProgress.Location = new System.Drawing.Point(59, 453);
            this.ProcessProgress.Name = "ProcessProgress";
            this.ProcessProgress.Size = new System.Drawing.Size(610, 23);
            this.ProcessProgress.TabIndex = 1;
            // 
            // ProcessProgressAll
            // 
            this.ProcessProgressAll.Location = new System.Drawing.Point(59, 482);
            this.ProcessProgressAll.Name = "ProcessProgressAll";
            this.ProcessProgressAll.Size = new System.Drawing.Size(610, 23);
            this.ProcessProgressAll.TabIndex = 12;
            // 
            // ChkWithLogBk
            // 
            this.ChkWithLogBk.AutoSize = true;
            this.ChkWithLogBk.Location = new System.Drawing.Point(59, 126);
            this.ChkWithLogBk.Name = "ChkWithLogBk";
            this.ChkWithLogBk.Size = new System.Drawing.Size(104, 16);
            this.ChkWithLogBk.TabIndex = 24;
            this.ChkWithLogBk.Text = "＋ログバックアップ";
            this.ChkWithLogBk.UseVisualStyleBackColor = true;
            this.ChkWithLogBk.Visible = false;
            // 
            // ChkWithLogComp
            // 
            this.ChkWithLogComp.AutoSize = true;
            this.ChkWithLogComp.Location = new System.Drawing.Point(59, 143);
            this.ChkWithLogComp.Name = "ChkWithLogComp";
            this.ChkWithLogComp.Size = new System.Drawing.Size(78, 16);
            this.ChkWithLogComp.TabIndex = 25;
            this.ChkWithLogComp.Text = "＋ログ圧縮";
            this.ChkWithLogComp.UseVisualStyleBackColor = true;
            this.ChkWithLogComp.Visible = false;
            // 
            // FrmDbBackup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(833, 516);
            this.Controls.Add(this.ChkWithLogComp);
            this.Controls.Add(this.ChkWithLogBk);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.BtnSqlList);
            this.Controls.Add(this.CmbSvrInstance);
            this.Controls.Add(this.BtnConnect);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.BtnQuit);
            this.Controls.Add(this.ProcessProgressAll);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.chkLbTargetDB);
            this.Controls.Add(this.ChkWithDateFld);
            this.Controls.Add(this.BtnBrowse);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.TxtSaveFld);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ProcessProgress);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmDbBackup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DbBackup2.0";
            this.Activated += new System.EventHandler(this.FrmDbBackup_Activated);
            this.Load += new System.EventHandler(this.FrmDbBackup_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button BackupButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox TxtSaveFld;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button BtnBrowse;
        private System.Windows.Forms.CheckBox ChkWithDateFld;
        private System.Windows.Forms.CheckedListBox chkLbTargetDB;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button BtnQuit;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button BtnConnect;
        private System.Windows.Forms.ComboBox CmbSvrInstance;
        private System.Windows.Forms.Button BtnSqlList;
        private System.Windows.Forms.Button btnStadExp;
        private System.Windows.Forms.Button btnFunctionExp;
        private System.Windows.Forms.Button btnViewExp;
        private System.Windows.Forms.Button btnTableExp;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Button btnAllExp;
        private System.Windows.Forms.ProgressBar ProcessProgress;
        private System.Windows.Forms.ProgressBar ProcessProgressAll;
        private System.Windows.Forms.ComboBox cmb_BkType;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.ComboBox cmb_DbAddNew;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.CheckBox ChkWithLogBk;
        private System.Windows.Forms.CheckBox ChkWithLogComp;
    }
}
