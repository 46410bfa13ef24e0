using System;
using System.Windows.Forms;

namespace FPReaderSystemTray
{
    static class Program
    {
        /// <summary>
        /// The main entry point: runs the sys tray worker as the application's form.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FPReaderWorker());
        }
    }
}
