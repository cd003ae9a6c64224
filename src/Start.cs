/*
 * Copies Conn01 and the integer Conn02 from App.config into MYSQL's static fields when the form is
 * built; a missing Conn02 setting becomes 0.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace talverex
{
    /// <summary>
    /// 启动窗体：从 App.config 读入连接字符串和公用变量。
    /// </summary>
    class Start : Form
    {
        public Start()
        {
            MYSQL.Conn01 = ConfigurationManager.ConnectionStrings["Conn01"].ConnectionString;
            MYSQL.Conn02 = Convert.ToInt32(ConfigurationManager.AppSettings["Conn02"]);
            Text = "talverex";
        }
    }
}
