namespace SyncDBtool
{
    partial class VersionForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label showname;
        private System.Windows.Forms.ComboBox comboSoftVersions;
        private System.Windows.Forms.ComboBox comboSoftNames;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tboxServerName;
        private System.Windows.Forms.Label lblUserId;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox tboxUserId;
        private System.Windows.Forms.TextBox tboxPassword;
        private System.Windows.Forms.RadioButton rdoWindowsAuth;
        private System.Windows.Forms.RadioButton rdoSQLServerAuth;
        private System.Windows.Forms.Label lblDatabase;
        private System.Windows.Forms.ComboBox comboDatabase;
        private System.Windows.Forms.Button btnSave;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.showname = new System.Windows.Forms.Label();
            this.comboSoftVersions = new System.Windows.Forms.ComboBox();
            this.comboSoftNames = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.tboxServerName = new System.Windows.Forms.TextBox();
            this.lblUserId = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.tboxUserId = new System.Windows.Forms.TextBox();
            this.tboxPassword = new System.Windows.Forms.TextBox();
            this.rdoWindowsAuth = new System.Windows.Forms.RadioButton();
            this.rdoSQLServerAuth = new System.Windows.Forms.RadioButton();
            this.lblDatabase = new System.Windows.Forms.Label();
            this.comboDatabase = new System.Windows.Forms.ComboBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // showname
            // 
            this.showname.AutoSize = true;
            this.showname.Location = new System.Drawing.Point(118, 20);
            this.showname.Name = "showname";
            this.showname.Size = new System.Drawing.Size(0, 12);
            this.showname.TabIndex = 32;
            this.showname.Visible = false;
            // 
            // comboSoftVersions
            // 
            this.comboSoftVersions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboSoftVersions.FormattingEnabled = true;
            this.comboSoftVersions.Location = new System.Drawing.Point(118, 16);
            this.comboSoftVersions.Name = "comboSoftVersions";
            this.comboSoftVersions.Size = new System.Drawing.Size(136, 20);
            this.comboSoftVersions.TabIndex = 31;
            this.comboSoftVersions.SelectedValueChanged += new System.EventHandler(this.comboSoftVersions_SelectedValueChanged);
            // 
            // comboSoftNames
            // 
            this.comboSoftNames.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboSoftNames.FormattingEnabled = true;
            this.comboSoftNames.Location = new System.Drawing.Point(281, 16);
            this.comboSoftNames.Name = "comboSoftNames";
            this.comboSoftNames.Size = new System.Drawing.Size(216, 20);
            this.comboSoftNames.TabIndex = 30;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.ForeColor = System.Drawing.Color.Red;
            this.label6.Location = new System.Drawing.Point(48, 249);
            this.label6.Name = "label6";
            this.label6.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.label6.Size = new System.Drawing.Size(341, 38);
            this.label6.TabIndex = 29;
            this.label6.Text = "【注：】请正确填写当前绑定的管家婆软件所对应的数据库账套\r\n\r\n否则将无法同步数据,填写保存后不能修改！";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(23, 59);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(89, 12);
            this.label2.TabIndex = 20;
            this.label2.Text = "数据库服务器：";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(101, 12);
            this.label1.TabIndex = 19;
            this.label1.Text = "管家婆软件版本：";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(47, 94);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(65, 12);
            this.label3.TabIndex = 33;
            this.label3.Text = "身份验证：";
            // 
            // tboxServerName
            // 
            this.tboxServerName.Location = new System.Drawing.Point(118, 56);
            this.tboxServerName.Name = "tboxServerName";
            this.tboxServerName.Size = new System.Drawing.Size(379, 21);
            this.tboxServerName.TabIndex = 35;
            // 
            // lblUserId
            // 
            this.lblUserId.AutoSize = true;
            this.lblUserId.Location = new System.Drawing.Point(69, 124);
            this.lblUserId.Name = "lblUserId";
            this.lblUserId.Size = new System.Drawing.Size(53, 12);
            this.lblUserId.TabIndex = 36;
            this.lblUserId.Text = "用户名：";
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(81, 156);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(41, 12);
            this.lblPassword.TabIndex = 37;
            this.lblPassword.Text = "密码：";
            // 
            // tboxUserId
            // 
            this.tboxUserId.Location = new System.Drawing.Point(131, 120);
            this.tboxUserId.Name = "tboxUserId";
            this.tboxUserId.Size = new System.Drawing.Size(302, 21);
            this.tboxUserId.TabIndex = 38;
            // 
            // tboxPassword
            // 
            this.tboxPassword.Location = new System.Drawing.Point(131, 152);
            this.tboxPassword.Name = "tboxPassword";
            this.tboxPassword.Size = new System.Drawing.Size(302, 21);
            this.tboxPassword.TabIndex = 39;
            // 
            // rdoWindowsAuth
            // 
            this.rdoWindowsAuth.AutoSize = true;
            this.rdoWindowsAuth.Location = new System.Drawing.Point(131, 92);
            this.rdoWindowsAuth.Name = "rdoWindowsAuth";
            this.rdoWindowsAuth.Size = new System.Drawing.Size(119, 16);
            this.rdoWindowsAuth.TabIndex = 40;
            this.rdoWindowsAuth.Text = "Windows 身份验证";
            this.rdoWindowsAuth.UseVisualStyleBackColor = true;
            this.rdoWindowsAuth.CheckedChanged += new System.EventHandler(this.rdoWindowsAuth_CheckedChanged);
            // 
            // rdoSQLServerAuth
            // 
            this.rdoSQLServerAuth.AutoSize = true;
            this.rdoSQLServerAuth.Location = new System.Drawing.Point(281, 92);
            this.rdoSQLServerAuth.Name = "rdoSQLServerAuth";
            this.rdoSQLServerAuth.Size = new System.Drawing.Size(137, 16);
            this.rdoSQLServerAuth.TabIndex = 41;
            this.rdoSQLServerAuth.TabStop = true;
            this.rdoSQLServerAuth.Text = "SQL Server 身份验证";
            this.rdoSQLServerAuth.UseVisualStyleBackColor = true;
            this.rdoSQLServerAuth.CheckedChanged += new System.EventHandler(this.rdoSQLServerAuth_CheckedChanged);
            // 
            // lblDatabase
            // 
            this.lblDatabase.AutoSize = true;
            this.lblDatabase.Location = new System.Drawing.Point(35, 208);
            this.lblDatabase.Name = "lblDatabase";
            this.lblDatabase.Size = new System.Drawing.Size(77, 12);
            this.lblDatabase.TabIndex = 20;
            this.lblDatabase.Text = "账套数据库：";
            // 
            // comboDatabase
            // 
            this.comboDatabase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboDatabase.FormattingEnabled = true;
            this.comboDatabase.Location = new System.Drawing.Point(118, 205);
            this.comboDatabase.Name = "comboDatabase";
            this.comboDatabase.Size = new System.Drawing.Size(379, 20);
            this.comboDatabase.TabIndex = 42;
            this.comboDatabase.DropDown += new System.EventHandler(this.comboDatabase_DropDown);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(422, 295);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 43;
            this.btnSave.Text = "保存";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // VersionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(524, 339);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.comboDatabase);
            this.Controls.Add(this.rdoSQLServerAuth);
            this.Controls.Add(this.rdoWindowsAuth);
            this.Controls.Add(this.tboxPassword);
            this.Controls.Add(this.tboxUserId);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.lblUserId);
            this.Controls.Add(this.tboxServerName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.showname);
            this.Controls.Add(this.comboSoftVersions);
            this.Controls.Add(this.comboSoftNames);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.lblDatabase);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VersionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "连接管家婆账套";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

    }
}
