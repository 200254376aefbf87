using System;
using System.Windows.Forms;

namespace MireNex
{
    static class Program
    {
        /// <summary>
        /// The main entry point of MireNex.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
