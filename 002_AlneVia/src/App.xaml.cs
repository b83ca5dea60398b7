using Microsoft.Win32;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;


namespace AlneVia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Holds the command-line arguments only when at least one was given; with none it stays
        /// null rather than becoming an empty array.
        /// </summary>
        public static string[] Args = null;
        
        void OnStartup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length != 0)
                Args = e.Args;
            // A second copy of this program ends itself at startup, so only the first running
            // process keeps reporting.
            Process thisProc = Process.GetCurrentProcess();
            Process[] procs = Process.GetProcessesByName(thisProc.ProcessName);
            if (procs.Length > 1)
            {
                thisProc.Kill();
            }
        }
        void OnExit(object sender, ExitEventArgs e)
        {
        }
    }
}
