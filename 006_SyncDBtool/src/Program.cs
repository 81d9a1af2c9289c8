/*
 * Enables visual styles, then runs VersionForm as the main window until that form closes.
 */
using System;
using System.Windows.Forms;

namespace SyncDBtool
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new VersionForm());
        }
    }
}
