/*
 * Installs or uninstalls a service-reporting package on Windows 10 or newer, run as a console
 * program with no argument (install) or a single /u or /U (uninstall). Main checks the OS and
 * arguments, derives the driver setup path from the fixed target folder, then runs Install or
 * Uninstall. Both first stop the running client app through stopClientApp, then copy or remove
 * files, run the driver setup silently, and add or remove the Add/Remove Programs registry entry
 * and a scheduled startup task. Uninstall ends by handing the deletion of the target folder to a
 * batch file that runs after this process exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Threading;

namespace LorbeTix
{
    class Program
    {
        /// <summary>
        /// Binds to the shlwapi export by ordinal 437 rather than by name; IsWindows10 uses it to
        /// tell server editions from client editions.
        /// </summary>
        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
        public static extern bool IsOS(int os);
        const int OS_ANYSERVER = 29;

        /// <summary>
        /// Stays null until Main sets it, so Install and Uninstall must only run after that
        /// assignment.
        /// </summary>
        private static string m_EapiSetup = null;

        /// <summary>
        /// Fixed install location that is shared by the copy steps, the driver setup path, the
        /// uninstall registry entry and the self-delete batch.
        /// </summary>
        private static string m_TargetDir = @"C:\Program Files\Obsalin Touch Solutions\ServiceReporting";

        private static string m_UninstallerRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Values are cast to int and returned from Main as the process exit code.
        /// </summary>
        enum ExitCode
        {
            Success             = 0,
            OsNotSupported      = 1,
            InvalidParams       = 2,
            UserCanceledInstall = 3,
            UserCanceledUninstall = 4
        }

        static int Main(string[] args)
        {
            bool isUninstall = false;

            if (!IsWindows10_OrNewer())
            {
                Console.WriteLine("Only Windows 10 or newer is supported. Exit setup.\n");
                return (int)ExitCode.OsNotSupported;
            }

            // Accepts at most one argument, and only the exact strings /u or /U; for example "/x"
            // or "-u" returns InvalidParams, while no argument means install.
            if (args.Count() > 1)
            {
                Console.WriteLine("Invalid Command line argument count: {0}\n", args.Count());
                return (int)ExitCode.InvalidParams;
            }
            else if (args.Count() == 1)
            {
                if (args.Contains("/u") || (args.Contains("/U")))
                    isUninstall = true;
                else
                    return (int)ExitCode.InvalidParams;
            }        

            // The driver setup is launched from inside the target folder, so during install it
            // exists only after the package copy in Install.
            m_EapiSetup = m_TargetDir + @"\EAPI\driver\win10\setup.exe";

            if (isUninstall)
                Uninstall();
            else
                Install();

            // Success is returned once Install or Uninstall returns; their individual steps report
            // problems only through console output or exceptions.
            return (int)ExitCode.Success;
        }


        static void Install()
        {
            Console.WriteLine("Install(): Start\n\n");

            // The client app runs from the target folder, so it is stopped before any of its files
            // are overwritten.
            stopClientApp();

            Console.WriteLine("Install(): Copy whole setup package to target folder: {0}\n", m_TargetDir);
            Directory.CreateDirectory(m_TargetDir);
            // Relative paths resolve against the current working directory, so setup must be
            // started from the package folder. This pass copies the whole tree recursively,
            // keeping subfolders.
            CopyAll(".", m_TargetDir, false);


            Console.WriteLine("Install(): Copy Common files to target folder: {0}\n", m_TargetDir);
            // The following copies use bFilesOnly = true, flattening only the top-level files of
            // each folder into the target root, which already exists from the step above.
            CopyAll(@".\Common\", m_TargetDir, true);

            Console.WriteLine("Install(): Copy {0} dlls under Common to target folder: {1}\n", (IntPtr.Size == 4) ? "32-Bit" : "64-bit",  m_TargetDir);
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so the DLLs chosen match
            // this process's bitness.
            CopyAll((IntPtr.Size == 4) ? @".\Common\32Bit\" : @".\Common\64Bit", m_TargetDir, true);

            Console.WriteLine("Install(): Copy OpenHardwareMonitor files\n");
            CopyAll(@".\OHM\", m_TargetDir, true);

            Console.WriteLine("Install(): Run EAPI setup\n");
            Process setup = new Process();
            setup.StartInfo.FileName = m_EapiSetup;
            setup.StartInfo.Arguments = "/s /v/qn";
            setup.EnableRaisingEvents = true;
            setup.Start();
            // Waits for the silent driver install to finish before registering and starting the
            // app that depends on it.
            setup.WaitForExit();

            Console.WriteLine("Install(): Create Uninstall entry in Add/Remove Programs\n");
            CreateUninstaller();

            Console.WriteLine("Install(): Creating scheduled task to run the client app at system startup.\n");
            // The task XML is read from the current working directory; this call is not waited on.
            Process.Start("SchTasks.exe", "/CREATE /TN \"Obsalin_Start_AlneVia\" /XML Obsalin_Start_AlneVia.xml /F");

            Console.WriteLine("Install(): Start AlneVia.exe\n");
            setup = new Process();
            setup.StartInfo.FileName = m_TargetDir + @"\AlneVia.exe";
            setup.EnableRaisingEvents = true;
            // Started without waiting, so Install returns while the client keeps running.
            setup.Start();

            Console.WriteLine("Install(): complete\n");
        }

        /// <summary>
        /// If the client holds the global mutex, WaitOne blocks until it is released and then takes
        /// ownership, so the kill happens only outside the client's locked section. The same thread
        /// releases it afterwards.
        /// </summary>
        static void stopClientApp()
        {
            Mutex clientMutex = null;

            // Check/Acquire mutex
            try
            {
                Console.WriteLine("Uninstall(): Checking mutex before terminating AlneVia\n");
                clientMutex = Mutex.OpenExisting("Global\\AlneVia_Mutex");
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                Console.WriteLine("Uninstall(): AlneVia's mutex does not exist. Safe to proceed...\n");
            }
            catch (UnauthorizedAccessException ex)
            {
                Console.WriteLine("Uninstall(): Unauthorized access: {0}\n", ex.Message);
            }

            if (clientMutex != null)
            {
                Console.WriteLine("Uninstall(): Wait for client mutex to be released\n");
                clientMutex.WaitOne();
            }

            Console.WriteLine("Uninstall(): Terminate the AlneVia.exe\n");

            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processInfo.FileName = "cmd.exe";
            // /T also ends child processes and /F forces termination; if no client process exists,
            // TaskKill simply fails and the method continues.
            processInfo.Arguments = "/C TaskKill /IM AlneVia.exe /T /F";
            Process clientKill = new Process();
            clientKill.EnableRaisingEvents = true;
            clientKill.StartInfo = processInfo;
            clientKill.Start();
            clientKill.WaitForExit();

            // wait 2 sec for terminating
            Thread.Sleep(2000);

            Console.WriteLine("Uninstall(): Release the mutex\n");
            // Only released when it was opened, since a missing mutex leaves clientMutex null.
            if (clientMutex != null) clientMutex.ReleaseMutex();

        }


        static void Uninstall()
        {
            Console.WriteLine("Uninstall(): Start\n\n");

            stopClientApp();

            Console.WriteLine("Uninstall(): Uninstall EAPI\n");

            // Runs before the target folder is removed, because this setup.exe lives inside it.
            Process pExec = new Process();
            pExec.StartInfo.FileName = m_EapiSetup;
            pExec.StartInfo.Arguments = "/x /s /v/qn";
            pExec.EnableRaisingEvents = true;
            pExec.Start();
            pExec.WaitForExit();

            Console.WriteLine("Uninstall(): remove the target folder\n");
            DirectoryInfo dir = new DirectoryInfo(m_TargetDir);
            // Files are deleted first so that the recursive Delete below has less left to remove;
            // errors inside EmptyFolder are logged, not thrown.
            EmptyFolder(dir);

            try
            {
                // When this executable was started from the target folder through the uninstall
                // entry, its own file is in use, so this can fail and DeleteSelf finishes the
                // removal.
                dir.Delete(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Uninstall(): Error deleting installation folder: " + ex.Message);
            }

            Console.WriteLine("Uninstall(): remove entry in Add/Remove Programs\n");
            RegistryKey packages = Registry.LocalMachine.OpenSubKey(m_UninstallerRegPath, true);
            // Uses the same assembly GUID as CreateUninstaller, so this removes the key that
            // Install wrote. An absent Uninstall key or entry is skipped, as in CreateUninstaller.
            if (packages != null)
                packages.DeleteSubKey(GetAppGuid(), false);

            Console.WriteLine("Uninstall(): Delete scheduled task for running the client app...\n");
            Process.Start("SchTasks.exe", "/DELETE /TN \"Obsalin_Start_AlneVia\" /F");

            Console.WriteLine("Uninstall(): delete the setup app itself\n");
            DeleteSelf();

        }


        private static void DeleteSelf()
        {
            // The PING to localhost only adds a short delay so this process can exit before its
            // executable and folder are deleted; the last line removes the batch file itself.
            string batchText = @"@ECHO OFF" + "\n";
            batchText += @"PING 127.0.0.1 > nul" + "\n";
            batchText += @"DEL /F /Q """ + m_TargetDir + @"\LorbeTix.exe""" + "\n";
            batchText += @"RD /S /Q """ + m_TargetDir + @"""" + "\n";
            batchText += @"DEL /F /Q DelLorbeTix.bat";

            // Written to and run from the current working directory.
            File.WriteAllText("DelLorbeTix.bat", batchText);
            Process.Start("DelLorbeTix.bat");
        }

        /// <summary>
        /// With bFilesOnly false, dest is created and subfolders are copied recursively; with true,
        /// only src's top-level files are copied, so dest must already exist. Existing files are
        /// overwritten, for example .\Common\a.dll becomes dest\a.dll.
        /// </summary>
        private static void CopyAll(string src, string dest, bool bFilesOnly)
        {
            if (!bFilesOnly)
                Directory.CreateDirectory(dest);

            foreach (string newPath in Directory.GetFiles(src))
                File.Copy(newPath, Path.Combine(dest, Path.GetFileName(newPath)), true);

            // Copy and recurse sub-directories
            if (!bFilesOnly)
            {
                foreach (string dir in Directory.GetDirectories(src))
                    CopyAll(dir, Path.Combine(dest, Path.GetFileName(dir)), false);
            }
        }

        private static string GetAppGuid()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            // Reads the assembly's GuidAttribute; an assembly without one makes the [0] index
            // throw.
            GuidAttribute guidAttr = (GuidAttribute)asm.GetCustomAttributes(typeof(GuidAttribute), true)[0];
            string appGuid = guidAttr.Value;
            return appGuid;
        }

        private static void CreateUninstaller()
        {
            RegistryKey packages = Registry.LocalMachine.OpenSubKey(m_UninstallerRegPath, true);
            if (packages == null)
                return;
            RegistryKey uninstallKey = null;
            try
            {
                string appGuid = GetAppGuid();
                // Reuses an existing key for this GUID, so a repeated install overwrites its
                // values instead of adding a second entry.
                uninstallKey = packages.OpenSubKey(appGuid, true) ?? packages.CreateSubKey(appGuid);
                if (uninstallKey == null)
                    throw new Exception(String.Format("Unable to create uninstaller '{0}\\{1}'", m_UninstallerRegPath, appGuid));

                uninstallKey.SetValue("DisplayName", "Obsalin Service Reporting");
                uninstallKey.SetValue("Publisher", "Obsalin Touch Solutions, Inc.");
                uninstallKey.SetValue("URLInfoAbout", "http://www.vendor.example");
                uninstallKey.SetValue("Contact", "support@vendor.example");
                // Stored as a yyyyMMdd string, for example 20240115 for 15 January 2024.
                uninstallKey.SetValue("InstallDate", DateTime.Now.ToLocalTime().ToString("yyyyMMdd"));
                // Add/Remove Programs runs this command, which reaches Main's /u branch.
                uninstallKey.SetValue("UninstallString", m_TargetDir + @"\LorbeTix.exe /u");
            }
            finally
            {
                if (uninstallKey != null)
                    uninstallKey.Close();
                packages.Close();
            }
        }

        // Depth-first recursive delete, with handling for descendant 
        // directories open in Windows Explorer.
        private static void EmptyFolder(DirectoryInfo directoryInfo)
        {
            try
            {
                // A failing delete stops the rest of this folder's files and subfolders, but a
                // failure inside a subfolder is caught by that recursive call, so its siblings are
                // still processed.
                foreach (FileInfo file in directoryInfo.GetFiles())
                {
                    file.Delete();
                }

                foreach (DirectoryInfo subDirectory in directoryInfo.GetDirectories())
                {
                    EmptyFolder(subDirectory);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("EmptyFolder(): " + ex.Message);
            }
        }

        //https://msdn.microsoft.com/en-us/library/system.operatingsystem.servicepack(v=vs.110).aspx
        //caution : OS version does not provide correct minor version in case of a client OS (win 8+) , but works fine in case of a server OS.
        static bool IsWindows10()
        {
            //Creates an OSVersion object.
            Version osInfo = System.Environment.OSVersion.Version;

            // Server editions report the true version, so 6.2 with build 9200 or later, any 6.3 or
            // higher, and any major above 6 count; for example 6.1.7601 returns false.
            if (IsOS(OS_ANYSERVER))
            {
                //this call only works for server os.
                if (osInfo.Major > 6)
                    return true;

                if (osInfo.Major == 6)
                {
                    if (osInfo.Minor > 2)
                        return true;

                    if (osInfo.Minor == 2)
                    {
                        if (osInfo.Build >= 9200)
                            return true;
                    }
                }
            }
            else
            {
                //this call only works for client OS 
                if (System.Environment.OSVersion.Version.Major >= 10)
                    return true;
            }
            return false;
        }

        //https://msdn.microsoft.com/en-us/library/system.operatingsystem.servicepack(v=vs.110).aspx
        //caution : OS version does not provide correct minor version in case of a client OS (win 8+) , but works fine in case of a server OS.
        //  We're not checking the minor version since this app doesn't install in an earlier version of windows than Win 10 anyway.
        static bool IsWindows10_OrNewer()
        {
            //Creates an OSVersion object.
            Version osInfo = System.Environment.OSVersion.Version;

            Console.WriteLine("IsWindows10_OrNewer: OS version: {0}.{1}.{2}.{3}", osInfo.Major, 
                osInfo.Minor, osInfo.MajorRevision, osInfo.MinorRevision);

            // Only the major number is compared, so 10.0 passes and 6.3 returns false.
            if ((osInfo.Major >= 10))
                return true;

            return false;
        }
    }
}
