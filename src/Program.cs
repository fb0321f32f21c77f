/*
 * Starts the program by enabling visual styles and running Form1 on an STA thread until that
 * window closes.
 */
using System;
using System.Windows.Forms;

namespace ConvertRecordFile
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
