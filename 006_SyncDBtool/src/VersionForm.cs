/*
 * Lets the user choose a software version type and name, give a SQL Server host and an
 * authentication mode, pick a database listed from that server, and save it all as application
 * settings plus a connection string. The constructor binds the version list, defaults to Windows
 * authentication, then restores any saved settings; choosing a version rebinds the name list.
 * Opening the database drop-down connects over OLE DB to list the databases the login can access.
 * Saving first checks that the server login works, then stops the sync service, writes the
 * settings and starts the service again.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Forms;

namespace SyncDBtool
{
    public partial class VersionForm : Form
    {
        /// <summary>
        /// Loaded once in the constructor and passed to InitSoftVersionsComboBox.
        /// </summary>
        private Dictionary<string, string> _softVersionTypes;

        public VersionForm()
        {
            InitializeComponent();
            _softVersionTypes = Tools.GetSoftVersionTypes();
          
            // Order matters here: the version combo must be bound before InitWebConfig looks up
            // indexes in its DataSource. Checking the Windows radio fires its CheckedChanged
            // handler, so the user and password boxes start disabled. InitWebConfig runs last so
            // that saved settings override these defaults.
            InitSoftVersionsComboBox(_softVersionTypes);
            rdoWindowsAuth.Checked = true;
            InitComboDatabase();
            InitWebConfig();
        }

        public void InitComboDatabase()
        {
            // Clears only the shown text; the Items list stays until the drop-down refills it or a
            // save reloads it.
            comboDatabase.ResetText();
        }

        public void InitWebConfig()
        {
            var version   = Tools.GetAppSetting("Version");         //对应管家婆账套类型ID
            var versionName = Tools.GetAppSetting("VersionName");   //对应管家婆账套名称
            string serverIP =Tools.GetAppSetting("ServerIP");       //对应服务器IP
            string serverUID = Tools.GetAppSetting("ServerUID");    //对应服务器用户名
            string serverPWD = Tools.GetAppSetting("ServerPWD");    //对应服务器密码
            string serverDB = Tools.GetAppSetting("ServerDB");      //对应账套数据库名称


            // An empty saved Version means nothing has been saved yet, so the form keeps its
            // defaults.
            if (!string.IsNullOrEmpty(version))
            {
                //绑定版本类型和版本名称下来列
                var comboSoftVersionsItemSource = comboSoftVersions.DataSource as List<ListItem>;
                // Setting SelectedIndex fires comboSoftVersions_SelectedValueChanged, which
                // rebinds comboSoftNames to that type before the next lookup reads its DataSource.
                // If FindIndex finds no match it returns -1, which leaves the combo with no
                // selection.
                comboSoftVersions.SelectedIndex = comboSoftVersionsItemSource.FindIndex(x => x.ID == Tools.GetSoftTypeByVersionName(versionName));

                var comboSoftNamesItemSource = comboSoftNames.DataSource as List<ListItem>;
                comboSoftNames.SelectedIndex = comboSoftNamesItemSource.FindIndex(x => x.ID == version);

                //绑定身份认证类型
                if (Tools.GetConnectionString().Contains("Integrated Security=SSPI;"))
                {
                    rdoWindowsAuth.Checked = true;
                }
                else
                {
                    rdoSQLServerAuth.Checked = true;
                }
                tboxServerName.Text = serverIP;
                tboxUserId.Text = serverUID;
                tboxPassword.Text = serverPWD;

                // Only the saved database name is added, so it shows without connecting to the
                // server. Opening the drop-down replaces it with the server's list.
                comboDatabase.Items.Add(serverDB);
                comboDatabase.SelectedIndex = 0;
            }
        }

        public void InitSoftVersionsComboBox(Dictionary<string, string> softVersionTypes)
        {
            //把数据绑定到comboSoftVersions下拉列表
            var softVersionTypeList = Tools.GetSoftVersionTypes().Select(x => new ListItem(x.Key, x.Value)).ToList();
            // Each dictionary entry becomes a ListItem, with the key as ID (the value) and the
            // value as Name (the shown text).
            comboSoftVersions.DataSource = softVersionTypeList;
            comboSoftVersions.DisplayMember = "Name";
            comboSoftVersions.ValueMember = "ID";
        }

        //当版本选择改变重新绑定comboSoftNames下拉列表
        private void comboSoftVersions_SelectedValueChanged(object sender, EventArgs e)
        {
            // The selected item is a ListItem from the bound list. Its ID is the type key used to
            // fetch the names belonging to that type.
            var softVersionTypeId = ((ListItem)((ComboBox)sender).SelectedItem).ID;
            Dictionary<string, string> softNamesByType = Tools.GetSoftNamesByType(softVersionTypeId);
            var softNameList = softNamesByType.Select(x => new ListItem(x.Key, x.Value)).ToList();
            comboSoftNames.DataSource = softNameList;

        }

        /// <summary>
        /// Runs whenever this button's Checked changes, in either direction. It sets the fields
        /// without reading Checked, and it clears the database text because the list depends on the
        /// login.
        /// </summary>
        private void rdoWindowsAuth_CheckedChanged(object sender, EventArgs e)
        {
            lblUserId.Enabled = false;
            lblPassword.Enabled = false;
            tboxUserId.Enabled = false;
            tboxPassword.Enabled = false;
            InitComboDatabase();
        }

        private void rdoSQLServerAuth_CheckedChanged(object sender, EventArgs e)
        {
            lblUserId.Enabled = true;
            lblPassword.Enabled = true;
            tboxUserId.Enabled = true;
            tboxPassword.Enabled = true;
            InitComboDatabase();
        }

        private void comboDatabase_DropDown(object sender, EventArgs e)
        {
            string severName = tboxServerName.Text;
            if (string.IsNullOrWhiteSpace(severName))
            {
                MessageBox.Show("请填写数据库服务器");
                return;
            }
            // The same connection string is built again in IsConnection. It names no database, so
            // it tests only the server login.
            string connString = "Provider=SQLOLEDB;Data Source=" + severName + ";";
            if (rdoWindowsAuth.Checked)
            {
                connString += "Integrated Security=SSPI;";
            }
            else
            {
                string userId = tboxUserId.Text;
                string password = tboxPassword.Text;
                if (string.IsNullOrWhiteSpace(userId))
                {
                    MessageBox.Show("请填写数据库服务器用户名不能为空");
                    return;
                }
                connString += "User Id=" + userId + ";";
                connString += "Password="+password+";";
            }
            // Mono's OleDbConnection constructor itself throws (OleDb is not implemented), so it
            // is made inside the try and ends in the message box below.
            try
            {
                using (OleDbConnection conn = new OleDbConnection(connString))
                {
                    conn.Open();
                    // HAS_DBACCESS(name) = 1 keeps only the databases the current login can open,
                    // sorted by name.
                    string dbName = "SELECT name FROM master.dbo.sysdatabases WHERE HAS_DBACCESS(name) = 1 ORDER BY name";
                    OleDbCommand command = new OleDbCommand(dbName, conn);
                    OleDbDataReader reader = command.ExecuteReader();
                    // The old list is cleared only after the query has run, so a failure before
                    // this point reaches the catch, which clears it instead.
                    comboDatabase.Items.Clear();
                    while (reader.Read())
                    {
                        comboDatabase.Items.Add(reader.GetString(0));
                    }
                    reader.Close();
                }
            }
            catch (Exception exp)
            {
                comboDatabase.Items.Clear();
                MessageBox.Show(exp.Message);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // The checks mirror the drop-down's rules, but here SQL Server authentication also
            // requires a non-blank password.
            if (string.IsNullOrWhiteSpace(tboxServerName.Text))
            {
                MessageBox.Show("请填写数据库服务器");
                return;
            }
            if (rdoSQLServerAuth.Checked)
            {
                if (string.IsNullOrWhiteSpace(tboxUserId.Text) || string.IsNullOrWhiteSpace(tboxPassword.Text))
                {
                    MessageBox.Show("请填写数据库用户名和密码");
                    return;
                }
            }
            if (string.IsNullOrWhiteSpace(comboDatabase.Text))
            {
                MessageBox.Show("请选择管家婆软件使用的账套数据库");
                return;
            }
            string connString = string.Empty;
            // The out string is discarded later: the saved connection string is rebuilt below in a
            // different format.
            var flag = IsConnection(comboDatabase.Text, out connString);
            if (!flag)
            {
                MessageBox.Show("数据库连接失败");
                return;
            }
            try
            {
                // The service is stopped before the settings are written and started only after
                // they all succeed. If any step throws, the catch shows the message and the start
                // call is skipped.
                ServiceUtil.StopService("Raldalin Sync Service");
                //保存配置
                var comboSoftNamesSelectItem = (ListItem)comboSoftNames.SelectedItem;
                Tools.SetAppSetting("Version", comboSoftNamesSelectItem.ID);
                Tools.SetAppSetting("VersionName", comboSoftNamesSelectItem.Name);
                // Marks the form as completed; the value is written as the string "1".
                Tools.SetAppSetting("IsSetting", "1");
                Tools.SetAppSetting("ServerIP", tboxServerName.Text);
                Tools.SetAppSetting("ServerUID", tboxUserId.Text);
                Tools.SetAppSetting("ServerPWD", tboxPassword.Text);
                Tools.SetAppSetting("ServerDB", comboDatabase.Text);

                if (rdoWindowsAuth.Checked)
                {
                    // The placeholders are filled at 463 as {0} server, {1} database, {2} user and
                    // {3} password; the Windows template ignores {2} and {3}. For example, server
                    // "srv" and database "Db1" give "Data Source=srv;Integrated
                    // Security=SSPI;Persist Security Info=True;Connect Timeout=900;Initial
                    // Catalog=Db1;".
                    connString = @"Data Source={0};Integrated Security=SSPI;Persist Security Info=True;Connect Timeout=900;Initial Catalog={1};";
                }
                else
                {
                    connString = @"Data Source={0};User ID={2};Password={3};Persist Security Info=True;Connect Timeout=900;Initial Catalog={1};";
                }
                connString = string.Format(connString, tboxServerName.Text, comboDatabase.Text, tboxUserId.Text, tboxPassword.Text);
                Tools.SetConnectionString(connString);
                MessageBox.Show("保存成功，将自动重启全程通服务！");
                ServiceUtil.StartService("Raldalin Sync Service");
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
                return;
            }
        }

        /// <summary>
        /// 判断是否能连接它
        /// </summary>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        private bool IsConnection(string databaseName,out string connString)
        {
            //拼字符串
            //连接数据库的错误提示：

            //http://support.microsoft.com/kb/913945/zh-cn   此链接中涵盖了2005和2000的连接代码
            string severName = tboxServerName.Text;
            // Builds the same server-level OLE DB string as comboDatabase_DropDown, but it does
            // not reject a blank user ID.
            connString = "Provider=SQLOLEDB;Data Source=" + severName + ";";
            if (rdoWindowsAuth.Checked)
            {
                connString += "Integrated Security=SSPI;";
            }
            else
            {
                string userId = tboxUserId.Text;
                string password = tboxPassword.Text;
                connString += "User Id=" + userId + ";";
                connString += "Password=" + password + ";";
            }

            try
            {
                using (OleDbConnection conn = new OleDbConnection(connString))
                {
                    conn.Open();
                    // True means only that Open succeeded. Any exception, including one from the
                    // constructor, is turned into false without a message, and the caller shows a
                    // generic failure.
                    return true;
                }
            }
            catch
            {
                return false;
            }


        }


    }
}
