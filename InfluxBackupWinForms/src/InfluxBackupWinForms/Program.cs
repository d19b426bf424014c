using System;
using System.Windows.Forms;

namespace InfluxBackupWinForms
{
    static class Program
    {
        /// <summary>
        /// Starts the backup window; FormBackupUI reads "/scheduled" from the command line itself.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FormBackupUI());
        }
    }
}
