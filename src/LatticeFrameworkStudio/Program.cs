using System;
using System.Windows.Forms;

namespace LatticeFrameworkStudio
{
    internal static class Program
    {
        /// <summary>
        /// Loads the configuration beside the program, then runs the main window.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ConfigManager.Instance.Load();
            Application.Run(new MainForm());
        }
    }
}
