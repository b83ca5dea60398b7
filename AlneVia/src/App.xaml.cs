using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;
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

        /// <summary>
        /// Named after the process and kept for its whole life; only the copy that created it
        /// keeps running.
        /// </summary>
        private static Mutex m_InstanceMutex = null;
        
        void OnStartup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length != 0)
                Args = e.Args;
            // A second copy of this program ends itself at startup, so only the first running
            // process keeps reporting. Creating the named mutex is atomic, so of two copies
            // started together exactly one finds it new.
            Process thisProc = Process.GetCurrentProcess();
            bool bCreatedNew;
            m_InstanceMutex = new Mutex(false, @"Global\" + thisProc.ProcessName, out bCreatedNew);
            if (!bCreatedNew)
            {
                thisProc.Kill();
            }
        }
        void OnExit(object sender, ExitEventArgs e)
        {
        }
    }
}
