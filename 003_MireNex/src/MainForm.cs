using System;
using System.Windows.Forms;

namespace MireNex
{
    public class MainForm : Form
    {
        /// <summary>
        /// The program's version, under which its registry values are kept.
        /// </summary>
        public static string ApplicationProductVersion
        {
            get { return Application.ProductVersion; }
        }

        public MainForm()
        {
            Text = "MireNex";
        }
    }
}
