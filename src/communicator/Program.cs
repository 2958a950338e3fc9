/*
 * Enables visual styles and runs Form1 on a single-threaded apartment thread until the window
 * closes.
 */
using System;
using System.Windows.Forms;

namespace communicator
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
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
