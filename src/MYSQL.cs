/*
 * Static helpers shared by the WinForms app: SQL Server query wrappers, grid layout and Excel
 * export, an SMS notice sent over HTTP, a licence-date check, and Win32 calls for window animation
 * and for closing message boxes after a delay. The data methods and QX each open a new
 * SqlConnection from Conn01, so Conn01 must be set before any of them runs; QX also reads Admin,
 * and XXTZ reads Conn02 to pick its host. Scalar, shuzu, dt and QX catch their own errors and
 * return a fallback (" -1", an empty list, an empty table, 0), while NonQuery lets exceptions
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

using System.Diagnostics;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;



namespace talverex
{
    class MYSQL
    {
        #region 动态窗体效果

        /// <summary>
        /// Flags below are combined with bitwise OR for dwflag, e.g. AW_SLIDE | AW_HOR_POSITIVE
        /// gives 0x00040001, a left-to-right slide; dwtime is the duration in milliseconds.
        /// </summary>
        [DllImport("user32")]
        public extern static bool AnimateWindow(IntPtr whnd, int dwtime, int dwflag);

        public const int AW_HOR_POSITIVE = 0x00000001;
        public const int AW_HOR_NEGATIVE = 0x00000002;
        public const int AW_VER_POSITIVE = 0x00000004;
        public const int AW_VER_NEGATIVE = 0x00000008;
        public const int AW_CENTER = 0x00000010;
        public const int AW_HIDE = 0x00010000;
        public const int AW_ACTIVATE = 0x00020000;
        public const int AW_SLIDE = 0x00040000;
        public const int AW_BLEND = 0x00080000;

        #endregion

        // 声明 和 动态链接库user32.dll 里的 FindWindow函数
        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)] //DllImport引入命名空间
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        // 声明 和 动态链接库user32.dll里的 API消息 函数
        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        //定义窗口关闭的 常量（消息参数）
        public const int WM_CLOSE = 0x0010;

        #region

        //实际生产数据库
        private static string conn01;
        /// <summary>
        /// Connection string read by NonQuery, Scalar, shuzu, dt and QX on every call; nothing here
        /// caches a connection.
        /// </summary>
        public static string Conn01
        {
            get { return MYSQL.conn01; }
            set { MYSQL.conn01 = value; }
        }
        //公用变量
        private static int conn02 = 0;
        /// <summary>
        /// Selects the SMS host in XXTZ: 1 uses the SmsHost1 app setting and 2 uses SmsHost2; any
        /// other value leaves the request address empty, so WebRequest.Create throws and XXTZ shows
        /// that error.
        /// </summary>
        public static int Conn02
        {
            get { return MYSQL.conn02; }
            set { MYSQL.conn02 = value; }
        }
        public static int values = 0;
        public static int Values
        {
            get { return values; }
            set { values = value; }
        }
        private static string admin;    //用户名
        /// <summary>
        /// QX matches this value against USERID; a null user name is sent as an empty string.
        /// </summary>
        public static string Admin
        {
            get { return admin; }
            set { admin = value; }
        }
        private static int mapID = 0;     //单位编号
        public static int MapID
        {
            get { return MYSQL.mapID; }
            set { MYSQL.mapID = value; }
        }
        private static string edition;
        public static string Edition
        {
            get { return MYSQL.edition; }
            set { MYSQL.edition = value; }
        }
        #endregion

        /// <summary>
        /// Unlike Scalar, shuzu and dt, this lets exceptions reach the caller. The return value is
        /// the affected row count.
        /// </summary>
        public static int NonQuery(string Tsql)
        {
            // The using block disposes the connection even when Open or ExecuteNonQuery throws,
            // and the exception then propagates.
            using (SqlConnection conn = new SqlConnection(MYSQL.Conn01))
            {
                conn.Open();
                SqlCommand comd = new SqlCommand(Tsql, conn);
                // CommandTimeout is in seconds, so 720 lets a statement run up to 12 minutes.
                comd.CommandTimeout = 720;//设置执行 Command 对象时的超时时间
                // For statements that change no rows, such as a SELECT, ExecuteNonQuery returns -1
                // rather than a count.
                int rows = comd.ExecuteNonQuery();
                conn.Dispose();
                conn.Close();

                return rows;
            }
        }
        public static string Scalar(string Tsql)
        {
            try
            {

                using (SqlConnection conn = new SqlConnection(MYSQL.Conn01))
                {
                    conn.Open();
                    SqlCommand comd = new SqlCommand(Tsql, conn);
                    comd.CommandTimeout = 720;//设置执行 Command 对象时的超时时间

                    // ExecuteScalar reads the first column of the first row; no rows (null) and a
                    // NULL cell (DBNull) both become an empty string through Convert.ToString.
                    string result = Convert.ToString(comd.ExecuteScalar());

                    conn.Dispose();
                    conn.Close();

                    return result;
                }
            }
            catch (Exception)
            {
                // The fallback keeps a leading space, so a caller must compare with " -1" exactly
                // to detect a failure; "-1" will not match.
                return " -1";
            }
        }
        //执行sql语句，返回一个数组
        public static List<string> shuzu(string Tsql)
        {
            try
            {

                using (SqlConnection conn = new SqlConnection(MYSQL.Conn01))
                {
                    conn.Open();
                    SqlCommand comd = new SqlCommand(Tsql, conn);
                    SqlDataReader dr;
                    // No CommandTimeout is set here, so the reader uses the SqlCommand default of
                    // 30 seconds.
                    dr = comd.ExecuteReader();
                    List<string> array = new List<string>();
                    while (dr.Read())
                    {
                        // Only column 0 is collected; a NULL cell becomes an empty string.
                        array.Add(dr[0].ToString());//可以修改为其他列

                    }
                    dr.Close();
                    conn.Dispose();
                    conn.Close();
                    return array;
                }
            }
            catch (Exception)
            {
                // An error yields the same empty list as a query with no rows, so callers cannot
                // tell the two apart.
                List<string> array = new List<string>();
                return array;
            }
        }

        //执行查询，并返回一个数据表
        public static DataTable dt(string tsql)
        {
            try
            {

                // Fill opens a closed connection itself and closes it again when done, which is
                // why no Open or using is needed here.
                SqlConnection conn = new SqlConnection(MYSQL.Conn01);
                SqlDataAdapter da = new SqlDataAdapter(tsql, conn);
                // This method allows 60 seconds, unlike the 720 used by NonQuery, Scalar and QX.
                da.SelectCommand.CommandTimeout = 60;//设置执行 Command 对象时的超时时间

                DataSet ds = new DataSet();

                da.Fill(ds);
                // Only the first result set is returned; a statement that returns none leaves
                // Tables empty, Tables[0] throws, and the catch hands back an empty table.
                return ds.Tables[0];
            }
            catch (Exception)
            {
                return new DataTable();
            }
        }

        public static void ClearAllText(Form main)
        {
            // Only direct children of the form are visited, so text boxes inside panels or group
            // boxes keep their text.
            foreach (Control c in main.Controls)
            {
                if (c is TextBox || c is ComboBox)
                {
                    c.Text = string.Empty;
                }
            }
        }

        //将datagridview中的数据导出到Excel
        public static void ExplortEXcel(string fileName, DataGridView myDGV)
        {
            try
            {
                // With no rows the user is told to query first and no dialog or Excel instance is
                // created.
                if (myDGV.Rows.Count > 0)
                {
                    string saveFileName = "";
                    SaveFileDialog saveDialog = new SaveFileDialog();
                    saveDialog.DefaultExt = "xlsx";
                    saveDialog.Filter = "Excel文件|*.xlsx";
                    saveDialog.FileName = fileName;
                    DialogResult result = saveDialog.ShowDialog();
                    saveFileName = saveDialog.FileName;
                    // The dialog's file name is read before this check, but it is used only after
                    // OK.
                    if (result != DialogResult.OK) return; //被点了取消
                    Microsoft.Office.Interop.Excel.Application xlApp = new Microsoft.Office.Interop.Excel.Application();
                    if (xlApp == null)
                    {
                        MessageBox.Show("无法创建Excel对象，可能您的机子未安装Excel");
                        return;
                    }
                    Microsoft.Office.Interop.Excel.Workbooks workbooks = xlApp.Workbooks;
                    Microsoft.Office.Interop.Excel.Workbook workbook = workbooks.Add(Microsoft.Office.Interop.Excel.XlWBATemplate.xlWBATWorksheet);
                    Microsoft.Office.Interop.Excel.Worksheet worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[1];//取得sheet1
                    //写入标题
                    for (int i = 0; i < myDGV.ColumnCount; i++)
                    {
                        // Excel cells are 1-based: headers fill row 1 and grid row r goes to row r
                        // + 2, so grid row 0, column 0 lands in cell [2, 1].
                        worksheet.Cells[1, i + 1] = myDGV.Columns[i].HeaderText;
                    }
                    //写入数值
                    for (int r = 0; r < myDGV.Rows.Count; r++)
                    {
                        for (int i = 0; i < myDGV.ColumnCount; i++)
                        {

                            worksheet.Cells[r + 2, i + 1] = myDGV.Rows[r].Cells[i].Value;
                        }
                        // Pumps the message queue after each row so the window keeps repainting
                        // during a long export.
                        System.Windows.Forms.Application.DoEvents();
                    }
                    worksheet.Columns.EntireColumn.AutoFit();//列宽自适应
                    bool saved = false;
                    if (saveFileName != "")
                    {
                        try
                        {
                            // Marking the workbook as saved stops Quit from asking to save;
                            // SaveCopyAs writes the file without renaming the open workbook.
                            workbook.Saved = true;
                            workbook.SaveCopyAs(saveFileName);
                            saved = true;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("导出文件时出错,文件可能正被打开！\n" + ex.Message);
                        }
                    }
                    // Quit runs whether or not the save succeeded, and the success box appears
                    // only after Excel has been told to quit.
                    xlApp.Quit();
                    GC.Collect();//强行销毁
                    if (saved) MessageBox.Show(saveFileName + "保存成功", "提示", MessageBoxButtons.OK);
                }
                else
                {
                    MessageBox.Show("未选择任何行，请点击查询再选择导出数据！", "提示", MessageBoxButtons.OK);
                    return;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        //DataGridView布局
        public static void dataGridView_YX(DataGridView dgv)
        {
            dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;//单击选择行
            dgv.ReadOnly = true;//是否只读
            // Hides the row-header column on the left edge of the grid.
            dgv.RowHeadersVisible = false; //列标题居中
            dgv.AllowUserToAddRows = false;//是否允许增加行
            dgv.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter; //表格中的文字居中
            dgv.Font = new System.Drawing.Font("微软雅黑", 10);//设置表格中的文字字号和字体类型
            dgv.CellBorderStyle = DataGridViewCellBorderStyle.Single; //设置单元格的边框
            // Column widths follow every cell, headers included, so widths change as data is
            // loaded.
            dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;  //自动设置列宽
            dgv.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;//自动设置行高
            dgv.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;//列标题居中
        }

        #region//信息通知
        /// <summary>
        /// 信息通知
        /// </summary>
        /// <param name="phone">电话号码</param>
        /// <param name="Message">消息内容</param>
        public static void XXTZ(string phone, string Message)
        {
            try
            {
                string requestUrl = "";//请求地址
                // Phone and message are URL-escaped (a space becomes %20) and null becomes empty,
                // so either text can hold characters that would otherwise break the query string.
                if (MYSQL.Conn02 == 1)
                {
                    requestUrl = System.Configuration.ConfigurationManager.AppSettings["SmsHost1"] + "/V3.3/json/FarmerRecords/Sms.asmx/SendMessage?User=YOUR_SMS_USER&Password=YOUR_SMS_PASSWORD&Mobile=" + Uri.EscapeDataString(phone ?? "") + "&Message=" + Uri.EscapeDataString(Message ?? ""); //外网：
                }
                if (MYSQL.Conn02 == 2)
                {
                    requestUrl = System.Configuration.ConfigurationManager.AppSettings["SmsHost2"] + "/V3.3/json/FarmerRecords/Sms.asmx/SendMessage?User=YOUR_SMS_USER&Password=YOUR_SMS_PASSWORD&Mobile=" + Uri.EscapeDataString(phone ?? "") + "&Message=" + Uri.EscapeDataString(Message ?? ""); //外网：
                }

                // The response is read in full and the streams closed before parsing, so parse
                // errors do not leave the response open.
                System.Net.WebRequest request = System.Net.WebRequest.Create(requestUrl);
                request.Method = "GET";
                request.ContentType = "text/html;charset=UTF-8";//发送HTML指令

                System.Net.WebResponse response = request.GetResponse();
                System.IO.Stream s = response.GetResponseStream();
                System.IO.StreamReader reader = new System.IO.StreamReader(s, Encoding.UTF8);
                string reply = reader.ReadToEnd();
                reader.Close();

                response.Close();
                // The reply must be a JSON object with "success" and "message" keys; a missing key
                // gives a null token, and the resulting exception is shown by the catch below.
                JObject json = (JObject)JsonConvert.DeserializeObject(reply);
                string success = json["success"].ToString();
                string msg = json["message"].ToString();
                // Only the exact text "false" counts as failure; every other value is treated as
                // success.
                if (success == "false")
                {
                    // The timer is armed before MessageBox.Show because Show blocks until the box
                    // closes; after three seconds KillMessageBox closes a window titled "提示",
                    // which matches the success box but not this one titled "信息发送提示".
                    new MYSQL().StartKiller();
                    MessageBox.Show("信息发送失败！         \r\n" + "错误提示：" + msg, "信息发送提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    new MYSQL().StartKiller();
                    MessageBox.Show("信息发送成功！          ", "提示", MessageBoxButtons.OK);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #endregion

        #region 关闭弹出对话框
        /// <summary>
        /// 关闭弹出对话框
        /// </summary>
        public void StartKiller()
        {
            // A WinForms timer ticks on the message loop of the thread that created it, so this
            // must run on the UI thread; its ticks still arrive while a modal message box is open.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Enabled = true;
            timer.Interval = 3 * 1000;
            timer.Tick += new EventHandler(this.Timer_Tick);
            timer.Start();
        }

        /// <summary>
        /// Stops the timer after the first tick, so each StartKiller call closes at most one box,
        /// three seconds after it was armed.
        /// </summary>
        public void Timer_Tick(object sender, EventArgs e)
        {
            KillMessageBox();
            ((Timer)sender).Stop();
        }

        public void KillMessageBox()
        {
            //获取要关闭对话框的句柄
            IntPtr ptr = FindWindow(null, "提示");
            // FindWindow needs an exact title match and returns the first top-level window with
            // that title, which may be any window named "提示"; PostMessage queues WM_CLOSE and
            // returns without waiting.
            if (ptr != IntPtr.Zero)
            {
                PostMessage(ptr, MYSQL.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }
        #endregion

        #region 保证座位号天数

        public static int ZT()
        {
            System.DateTime now = System.DateTime.Now;
            // Each bound is today's short date string plus a fixed time, parsed back with
            // Convert.ToDateTime, so both steps use the current culture's date format.
            string morningStart = System.DateTime.Now.ToShortDateString() + " 07:40:00";
            string morningEnd = System.DateTime.Now.ToShortDateString() + " 12:00:00";
            string afternoonStart = System.DateTime.Now.ToShortDateString() + " 14:10:00";
            string afternoonEnd = System.DateTime.Now.ToShortDateString() + " 18:50:00";
            // Returns 1 from 07:40 to 12:00 and from 14:10 to 18:50, both ends inclusive: 14:10:00
            // gives 1, 12:30 gives 0.
            if ((Convert.ToDateTime(morningStart) <= now && Convert.ToDateTime(morningEnd) >= now) || (Convert.ToDateTime(afternoonStart) <= now && Convert.ToDateTime(afternoonEnd) >= now))
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        #endregion

        #region 判断是否有权 限 使用（新增）
        public static int QX(string CSname)
        {
            try
            {
                // Values go in as parameters, so user name and CSname are never spliced into the
                // SQL text.
                string sql = "SELECT   Endtime   FROM   [dbo].[LYY_USERQX]  where   USERID=@userid  and   CSname=@csname";
                string endtime;
                using (SqlConnection conn = new SqlConnection(MYSQL.Conn01))
                using (SqlCommand comd = new SqlCommand(sql, conn))
                {
                    comd.CommandTimeout = 720;
                    comd.Parameters.AddWithValue("@userid", MYSQL.admin ?? "");
                    comd.Parameters.AddWithValue("@csname", CSname ?? "");
                    conn.Open();
                    // No matching row makes ExecuteScalar return null, which Convert.ToString
                    // turns into an empty string.
                    endtime = Convert.ToString(comd.ExecuteScalar());
                }
                // The stored value goes through MD5MY.Decode and is then parsed as a date; access
                // is granted only while that date is now or later.
                if (Convert.ToDateTime(MD5MY.Decode(endtime)) >= DateTime.Now)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception)
            {
                // Any failure, whether database, decode or date parsing, denies access in the same
                // way as an expired date.
                return 0;
            }
        }
        #endregion

        #region 将字符串加密成SHA白密码
        public static string StringToSHA1Hash(string inputString)
        {
            SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
            byte[] bytes_sha1_in = System.Text.Encoding.UTF8.GetBytes(inputString);
            byte[] bytes_sha1_out = sha.ComputeHash(bytes_sha1_in);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bytes_sha1_out.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, so the 20-byte SHA-1 digest yields a
                // 40-character string; byte 0x0A becomes "0a".
                sb.AppendFormat("{0:x2}", bytes_sha1_out[i]);
            }
            return sb.ToString();
        }
        #endregion

        #region//网络链接检测
        [DllImport("winInet.dll")]
        private static extern bool InternetGetConnectedState(ref int dwFlag, int dwReserved);
        private const int INTERNET_CONNECTION_MODEM = 1;  // Local system uses a modem to connect to the Internet. 
        private const int INTERNET_CONNECTION_LAN = 2;    //Local system uses a local area network to connect to the Internet. 

        ///  <summary>
        ///  检测计算机是否正在连接网络
        ///  </summary>
        ///  <returns>
        ///  如果有网络返回0，没有网络返回1
        ///  </returns>
        public static int GetNetConStatus()
        {
            int netcon = 0;
            int i = 0;
            // Only the return value is used; the connection-type flags written into i are not
            // examined.
            if (!InternetGetConnectedState(ref i, 0))
            {
                netcon = 1;
            }
            return netcon;
        }
        #endregion

        #region
        public void OpenUrl(string url)
        {
            // No error handling: Process.Start throws if iexplore.exe cannot be found.
            Process cmd = new Process();
            cmd.StartInfo.FileName = "iexplore.exe";
            cmd.StartInfo.Arguments = url;
            cmd.Start();
        }

        /// <summary>
        /// 打开默认浏览器
        /// </summary>
        /// <param name="url"></param>
        public static void OpenDefaultBrowserUrl(string url)
        {
            try
            {
                // The default value has the form "path\browser.exe" args, the path quoted or not.
                RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command\");
                // A null key means no http handler is registered, so explorer.exe is asked to open
                // the URL.
                if (regKey != null)
                {
                    // An empty name reads the key's default value; if it is absent, ToString
                    // throws and the catch reports the failure.
                    string defaultBrowserPath = regKey.GetValue("").ToString();
                    int pathIndex = defaultBrowserPath.IndexOf(".exe", StringComparison.Ordinal);
                    // Only all-lowercase or all-uppercase extensions are found; mixed case such as
                    // ".Exe" falls back to explorer.exe.
                    if (pathIndex == -1) pathIndex = defaultBrowserPath.IndexOf(".EXE", StringComparison.Ordinal);
                    // A leading quote is skipped, and the path ends just after ".exe". For
                    // "\"C:\\b.exe\" %1", pathIndex is 5 and the result is "C:\\b.exe". A value with no
                    // ".exe" opens explorer.exe.
                    int pathStart = defaultBrowserPath.StartsWith("\"") ? 1 : 0;
                    defaultBrowserPath = pathIndex == -1 ? "explorer.exe" : defaultBrowserPath.Substring(pathStart, pathIndex + 4 - pathStart);
                    // Process.Start can return null when no new process is started, which triggers
                    // the explorer fallback below.
                    Process browser = Process.Start(defaultBrowserPath, url);
                    if (browser == null)
                    {
                        //使用资源管理器打开浏览器
                        Process defaultBrowser = Process.Start("explorer.exe", url);
                        if (defaultBrowser != null) return;
                        else Process.Start(url);
                    }
                }
                else
                {
                    //使用资源管理器打开浏览器
                    Process defaultBrowser = Process.Start("explorer.exe", url);
                    if (defaultBrowser != null) return;
                    else Process.Start(url);
                }
            }
            catch (Exception er)
            {
                // The full exception text and the URL are shown so the user can open the address
                // by hand.
                MessageBox.Show("打开浏览器失败！失败原因：" + er + "\r\n" + "请手动复制下载地址 " + url + " 粘贴至浏览器后下载更新！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #endregion

    }
}
