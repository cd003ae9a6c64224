/*
 * Starts the WinForms app on an STA thread and runs the Start form as the main window until it
 * closes.
 */
using System;

using System.Windows.Forms;

namespace talverex
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both settings must be applied before any window is created;
            // SetCompatibleTextRenderingDefault throws if a window already exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Start());
        }
    }
}
