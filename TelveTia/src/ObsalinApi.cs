/*
 * Collects hardware, OS and display facts about the local machine into a Report, and exchanges
 * Reports with a REST server over HTTP. Each sensor getter picks its source from shared static
 * state. When EApiLibrariesInitialize has set bEapiLibraryInitialized, it queries the native EAPI
 * and EC IO libraries; otherwise it reads the OpenHardwareMonitor Computer held in the computer
 * field. The backlight-level and CPU-temperature getters also fall back to WMI when they still
 * hold -1. getReport calls every getter in turn, opens and closes OpenHardwareMonitor around the
 * sensor section, and computes the verifier last. The async client methods build a new HttpClient
 * per call and leave their results in static counters and lists, which GetAllComputers and
 * GetComputerList expose.
 */
using Microsoft.Win32;
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Configuration;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Media;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using SyvoLor;
using System.Globalization;

namespace TelveTia
{
    /// <summary>
    /// Every member is static, so the initialization flag, the OpenHardwareMonitor instance, the
    /// running maxima and the server result lists are shared by all callers in the process.
    /// </summary>
    [Serializable]
    public static class ObsalinApi
    {

        /// <summary>
        /// Selects the source in every sensor getter and in getReport. It becomes true only after
        /// both EApiLibInitialize and EcIoInitialize report success or already-initialized inside
        /// EApiLibrariesInitialize.
        /// </summary>
        private static bool bEapiLibraryInitialized = false;        
        /// <summary>
        /// The running maxima start at -1, so any real reading replaces them. Because updates use a
        /// strict less-than test, a failed reading of -1 never lowers them, and they persist from
        /// one report to the next.
        /// </summary>
        private static int iCpuTempuratureMax = -1;
        private static int iCpuFanSpeedMax = -1;
        private static int iCpuFan2SpeedMax = -1;
        private static DateTime dateTimeLastChecking = DateTime.Now;
        /// <summary>
        /// Success is 0 for every native status compared in this class. STATUS_ERROR has the same
        /// value as EAPI_STATUS_ERROR and is what this class returns when it catches an exception
        /// itself.
        /// </summary>
        private const uint STATUS_SUCCESS = 0x00;
        private const uint STATUS_ERROR = 0xFFFFFFFF - 3840;       // 0xFFFF F0FF


        private const uint EAPI_STATUS_SUCCESS = 0x00;
        /// <summary>
        /// EApiLibrariesInitialize treats EAPI_STATUS_INITIALIZED like success, so a second call
        /// still sets the flag. Any other non-zero status from an init call is handed back to the
        /// caller unchanged.
        /// </summary>
        private const uint EAPI_STATUS_INITIALIZED = 0xFFFFFFFF - 1;
        private const uint EAPI_STATUS_NOT_INITIALIZED = 0xFFFFFFFF;
        private const uint EAPI_STATUS_INVALID_PARAMETER = 0xFFFFFFFF - 256;
        private const uint EAPI_STATUS_UNSUPPORTED = 0xFFFFFFFF - 768;
        private const uint EAPI_STATUS_MORE_DATA = 0xFFFFFFFF - 1536;
        private const uint EAPI_STATUS_ERROR = 0xFFFFFFFF - 3840;       // 0xFFFF F0FF

        private const uint ECIO_ID_SYS_ON_TIME = 0x90000;        // 0x90000, Get system on time from EC, string, hour and minute
        /// <summary>
        /// getMonitorBacklightHours reads this ID through EcIoGetString and splits the reply on a
        /// colon into an hour part and a minute part.
        /// </summary>
        private const uint ECIO_ID_PANEL_ON_TIME = 0x90001;      // 0x90001, Get panel on time from EC, string, hour and minute

        /// <summary>
        /// Of these three IDs, only EAPI_ID_BACKLIGHT_1 is passed, as the id to
        /// EApiVgaGetBacklightBrightness in getMonitorBacklightLevel.
        /// </summary>
        private const uint EAPI_ID_BACKLIGHT_1 = 0;      
        private const uint EAPI_ID_BACKLIGHT_2 = 1;      
        private const uint EAPI_ID_BACKLIGHT_3 = 2;      

        //Temperature Sensor

        private const uint EAPI_ID_HWMON_CPU_TEMP = 0x20000;      //ID_HWMON_CPU_TEMP 0x20000 R,	//Temperature CPU unsigned int	0 - 3730, 1K = 0.1 degree Celsius

        //Fan Control

        private const uint EAPI_ID_HWMON_FAN_CPU = 0x22000;   //ID_HWMON_FAN_CPU	 0x22000 R,	//Fan CPU unsigned int	Fan speed (RPM)
        private const uint EAPI_ID_HWMON_FAN_CPU2 = 0x22008;  //ID_HWMON_FAN_CPU2	 0x22008 R,	//Fan CPU2 unsigned int Motherboard Sys Fan speed (RPM)

        //Voltage Sensor

        private const uint EAPI_ID_HWMON_VOLTAGE_12V = 0x2101C; //ID_HWMON_VOLTAGE_12V  0x2101C R	//DC Input voltage  unsigned int mV
        private const uint EAPI_ID_HWMON_VOLTAGE_VBAT = 0x21010;  //ID_HWMON_VOLTAGE_VBAT  0x21010 R // CMOS Battery voltage  unsigned int mV

        /// <summary>
        /// Created on demand by OpenHwMonitorLibrariesNewSection. While it is null, the
        /// OpenHardwareMonitor branch of each getter is skipped and the getter keeps its -1 result.
        /// </summary>
        private static OpenHardwareMonitor.Hardware.Computer computer = null;



        /// <summary>
        /// Written by the count requests. ClientGetDbReportCount and GetComputerReportCount both
        /// store into m_nReportCount, so it holds the result of whichever finished last.
        /// </summary>
        public static int m_nReportCount = 0;
        public static int m_nComputerCount = 0;
        /// <summary>
        /// m_ComputerList receives report rows from the two FromLastHours requests, and
        /// m_AllComputers receives the computer list. Each request clears its list first and swaps
        /// in a new list on success, so a reference taken earlier can go stale.
        /// </summary>
        private static List<Report> m_ComputerList = new List<Report>();
        private static List<Report> m_AllComputers = new List<Report>();


        /// <summary>
        /// If a native DLL cannot be loaded, the first call to one of its imports throws.
        /// getTouchCount and setTouchCount catch that and turn it into -1 or false.
        /// </summary>
        [DllImport("ObsalinMtApi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 ObsalinGetScreenCount();

        [DllImport("ObsalinMtApi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern ulong ObsalinGetPhysicalTouchCount(Int32 nScreenIndex);

        [DllImport("ObsalinMtApi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern bool ObsalinSetPhysicalTouchCount(Int32 nScreenIndex, ulong ullCount);

        [DllImport("ObsalinMtApi.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern bool ObsalinIsEmulationMode(Int32 nScreenIndex);

        /// <summary>
        /// The video-config imports return a status that callers compare with STATUS_SUCCESS. Their
        /// output arguments are read only after a success.
        /// </summary>
        [DllImport("ObsalinVideoConfig.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern uint ObsalinVideoGetMonitorCount();

        [DllImport("ObsalinVideoConfig.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern uint ObsalinVideoGetBrightness(int nMonitorIndex, ref UInt32 pdwBrightness);

        [DllImport("ObsalinVideoConfig.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern uint ObsalinVideoGetMonitorOnTime(int nMonitorIndex, ref UInt32 pwTotalOnTime, ref UInt32 pwBackLightOnTime);

        [DllImport("ObsalinVideoConfig.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern uint ObsalinVideoGetEdidMonitorCount(ref int nCount);


        /// <summary>
        /// Fills one EDID_MONITOR per entry. getMonitorInfo passes a single struct by ref with a
        /// count of 1, so only the first monitor is described there.
        /// </summary>
        [DllImport("ObsalinVideoConfig.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern uint ObsalinVideoGetEdidMonitors(ref EDID_MONITOR pEdidMonitors, int nCount);

        //ObsalinVideoGetFirmwareVersion(UINT nMonitorIndex, BYTE* pVersion, BYTE* pRevision);
        [DllImport("ObsalinVideoConfig.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern uint ObsalinVideoGetFirmwareVersion(int nMonitorIndex, ref byte pVersion, ref byte pRevision);


        /// <summary>
        /// The builder's capacity must cover the size passed in. getUsbDeviceList allocates 2048
        /// characters and passes 2047.
        /// </summary>
        [DllImport("ObsalinVideoConfig.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern uint ObsalinVideoGetUsbDeviceList(
            [MarshalAs(UnmanagedType.LPWStr)]StringBuilder szUsbList, int nBufSizeInBytes);


        /// <summary>
        /// These ANSI exports write into a caller-owned byte array. Every caller here allocates 64
        /// bytes, decodes the whole array as UTF-8 and strips the NUL padding.
        /// </summary>
        [DllImport("ObsalinVideoConfig.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern uint ObsalinVideoGetPrimaryMonitorAsciiSN(byte[] buf, int nCharCount);

        [DllImport("ObsalinVideoConfig.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern uint ObsalinVideoGetAllMonitorAsciiSN(byte[] buf, int nCharCount);

        [DllImport("ObsalinVideoConfig.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern uint ObsalinVideoGetDisplayNamesByEdid(byte[] pszDisplayName, int nBufLenInBytes);

        [DllImport("ObsalinVideoConfig.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern uint ObsalinVideoGetMonitorPN(int nMonitorIndex, byte[] pszPartNumber, int nCharCount);

        [DllImport("ObsalinVideoConfig.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern uint ObsalinVideoGetMonitorAsciiSN(int nMonitorIndex, byte[] pszSN, int nCharCount);


        [DllImport("ObsalinVideoConfig.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern uint ObsalinVideoGetMonitorPower(int nMonitorIndex, ref int pnPower);


        /// <summary>
        /// Both EApiLibInitialize and EcIoInitialize must succeed before any EApi or EcIo getter is
        /// used. EApiLibrariesInitialize enforces that order and records the result in
        /// bEapiLibraryInitialized.
        /// </summary>
        [DllImport("EAPI_Library.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 EApiLibInitialize();

        [DllImport("EAPI_Library.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 EApiLibUnInitialize();

        [DllImport("ECIOCtrl_Library.DLL", CallingConvention = CallingConvention.StdCall)]
        private static extern uint EcIoInitialize();

        [DllImport("ECIOCtrl_Library.DLL", CallingConvention = CallingConvention.StdCall)]
        private static extern uint EcIoUnInitialize();

        /// <summary>
        /// length goes in as the buffer capacity and is passed by ref. getMonitorBacklightHours
        /// passes 255 for a 255-character builder.
        /// </summary>
        [DllImport("ECIOCtrl_Library.DLL", CallingConvention = CallingConvention.StdCall)]
        private static extern uint EcIoGetString(UInt32 id, StringBuilder buffer, ref UInt32 length);

        [DllImport("EAPI_Library.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern uint EApiVgaGetBacklightBrightness(UInt32 id, out UInt32 value);

        [DllImport("EAPI_Library.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 EApiBoardGetValue(UInt32 id, ref UInt32 value);
               
        /// <summary>
        /// Returns milliseconds since system start as a 64-bit count, so it does not wrap the way
        /// the 32-bit GetTickCount does.
        /// </summary>
        [DllImport("kernel32")]
        private static extern ulong GetTickCount64();


        /// <summary>
        /// Builds a string of the form "&lt;caption&gt; &lt;Version&gt; &lt;UI culture&gt;
        /// &lt;32|64&gt;" from Win32_OperatingSystem, for example "Win10 Ent &lt;Version&gt; en-US
        /// 64", and cuts it to 63 characters.
        /// </summary>
        public static string getOsVersion()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption, Version FROM Win32_OperatingSystem");
            string nString = "";
            string vString = "";
            try
            {
                // Only the last instance returned survives the loop. A WMI failure, or a null
                // property whose ToString throws, is swallowed and leaves the strings empty.
                foreach (ManagementObject os in searcher.Get())
                {
                    nString = os["Caption"].ToString();
                    vString = os["Version"].ToString();
                }
            }
            catch
            {
            }
            // With an empty caption the result begins with a space, as in " <Version> en-US 64".
            if (string.IsNullOrEmpty(nString)) nString = "";
            else
            {
                // The "Microsoft Windows 10" replacement must run before the shorter "Microsoft
                // Windows" one. In the opposite order, "Microsoft Windows 10 Enterprise" would
                // become "Win 10 Ent" instead of "Win10 Ent".
                nString = nString.Replace("Microsoft Windows 10", "Win10");
                nString = nString.Replace("Microsoft Windows", "Win");
                nString = nString.Replace("Enterprise", "Ent");
            }

            string p;
            // This is the bitness of the OS, not of this process.
            if (Environment.Is64BitOperatingSystem) p = "64";
            else p = "32";
            nString = nString + " " + vString
                + " " + System.Globalization.CultureInfo.InstalledUICulture.Name + " " + p;
            //64 chars maximum allowed on the database for OsVersion
            if (nString.Length > 63) nString = nString.Substring(0, 63);

            return nString;
        }

        /// <summary>
        /// Joins the four numeric file-version parts with dots, for example 1.2.3.4.
        /// FileVersionInfo.GetVersionInfo throws for a missing file, which is why
        /// getTouchDriverVersion checks File.Exists before every call.
        /// </summary>
        public static string getFileVer(string file)
        {
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(file);
            string FileVer = myFileVersionInfo.FileMajorPart + "." + myFileVersionInfo.FileMinorPart + "."
                + myFileVersionInfo.FileBuildPart + "." + myFileVersionInfo.FilePrivatePart;
            return FileVer;
        }

        /// <summary>
        /// Tries four locations for ObsalinConfig.exe in a fixed order and returns the version of
        /// the first one found, or "" when none exists. The first location is the process's Program
        /// Files folder, which resolves to the x86 folder in a 32-bit process on a 64-bit OS.
        /// </summary>
        public static string getTouchDriverVersion()
        {
            string ObsalinSwVer = "";
            //get 64bit or 32bit Program Files location
            var environment_64bit = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            //does ObsalinConfig.exe exist?
            string ObsalinConfigExePath32_64 = environment_64bit + "\\Obsalin Touch Solutions\\ObsalinConfig.exe";
            // These two fixed paths cover both program folders on drive C:, whatever the bitness
            // of the process.
            string ObsalinConfigExePath64 = @"C:\Program Files\Obsalin Touch Solutions\ObsalinConfig.exe";
            string ObsalinConfigExePath32 = @"C:\Program Files (x86)\Obsalin Touch Solutions\ObsalinConfig.exe";
            if (System.IO.File.Exists(ObsalinConfigExePath32_64)) ObsalinSwVer = getFileVer(ObsalinConfigExePath32_64);
            else if (System.IO.File.Exists(ObsalinConfigExePath64)) ObsalinSwVer = getFileVer(ObsalinConfigExePath64);
            else if (System.IO.File.Exists(ObsalinConfigExePath32)) ObsalinSwVer = getFileVer(ObsalinConfigExePath32);
            else
            {
                // Last resort: the ProgramFilesDir value under HKLM, defaulting to C:\Program
                // Files when that value is absent.
                environment_64bit = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion", "ProgramFilesDir", @"C:\Program Files");
                string ObsalinConfigExePath64bothProgFiles = environment_64bit + "\\Obsalin Touch Solutions\\ObsalinConfig.exe";
                if (System.IO.File.Exists(ObsalinConfigExePath64bothProgFiles)) ObsalinSwVer = getFileVer(ObsalinConfigExePath64bothProgFiles);
            }
            if (string.IsNullOrEmpty(ObsalinSwVer)) return "";
            else return ObsalinSwVer;
        }

        public static string getUsbDeviceList()
        {
            //<Vid_04E7&Pid_000a&Rev_0001&MI_00#7&353d0c41&0&0000>
            StringBuilder UsbDevices = new StringBuilder("", 2048);
            // The native call fills the builder in place. An empty builder gives an empty result
            // after the replacements below.
            uint status = ObsalinVideoGetUsbDeviceList(UsbDevices, 2047);
            string UsbDevicesString = UsbDevices.ToString();
            // When screen 0 is in emulation mode, the first of two product IDs that matches is
            // rewritten to VID_04E7&PID_0028 followed by an asterisk. Because of the else, only
            // one rewrite happens, and the check is case-sensitive.
            if (ObsalinIsEmulationMode(0))
            {
                if (UsbDevicesString.Contains(("VID_04E7&PID_0020")))            // 85_E+MR40U = 05I3
                    UsbDevicesString = UsbDevicesString.Replace("VID_04E7&PID_0020", "VID_04E7&PID_0028*");            // "*" ==> 85_E+MR40U = 05I3
                else if (UsbDevicesString.Contains(("VID_04E7&PID_0027")))       // 22", 24"
                    UsbDevicesString = UsbDevicesString.Replace("VID_04E7&PID_0027", "VID_04E7&PID_0028*");            // "*" ==> 85_E+MR40U = 05I3
            }
            // Shortens each entry. For example, "USB\VID_1234&PID_5678&REV_0001&MI_00" becomes
            // "1234:5678 Rev0001 MI00". These Replace calls are case-sensitive, so mixed-case text
            // such as "Vid_" is left unchanged.
            string UsbDevicesStringToWs = UsbDevicesString.Replace(@"USB\VID_", "");
            UsbDevicesStringToWs = UsbDevicesStringToWs.Replace("&PID_", ":");
            UsbDevicesStringToWs = UsbDevicesStringToWs.Replace("&REV_", " Rev");
            UsbDevicesStringToWs = UsbDevicesStringToWs.Replace("&MI_", " MI");
            //1024 chars maximum allowed on the database for UsbDeviceList
            UsbDevicesStringToWs = UsbDevicesStringToWs.Substring(0, Math.Min(UsbDevicesStringToWs.Length, 1023));
            return UsbDevicesStringToWs;
        }

        public static string getMonitorInfo()
        {
            // Builds "Label:value " lines separated by newlines. EDID fields come first and appear
            // only when the EDID call succeeds. Then come firmware version, part number, serial
            // and power of monitor index 0, each shown as "n/a" when its call fails.
            string MonitorInfoString = "";
            int nCount = 0;
            // The count is fetched, but only one EDID_MONITOR is requested, so with several
            // monitors only the first is described.
            uint status = ObsalinVideoGetEdidMonitorCount(ref nCount);
            EDID_MONITOR ed = new EDID_MONITOR();
            status = ObsalinVideoGetEdidMonitors(ref ed, 1);
            if (status == STATUS_SUCCESS)
            {
                // The three maker bytes are decoded with the system ANSI code page. The EDID
                // version prints as major.minor, such as 1.4, and the display size with one
                // decimal, such as 23.8.
                byte[] MakerBytes = { ed.maker0, ed.maker1, ed.maker2 };
                MonitorInfoString += "Maker:" + Encoding.Default.GetString(MakerBytes) + " \n";
                MonitorInfoString += "EdidVer:" + string.Format("{0}.{1}", ed.bEdidVerMajor, ed.bEdidVerMinor) + " \n";
                MonitorInfoString += "NumSn:" + ed.dwNumericSn.ToString() + " \n";
                MonitorInfoString += "ProdCode:" + ed.wProdCode.ToString() + " \n";
                MonitorInfoString += "Year:" + ed.wMakeYear.ToString() + " \n";
                MonitorInfoString += "Week:" + ed.wMakeWeek.ToString() + " \n";
                MonitorInfoString += "Size:" + ed.dDisplaySize.ToString("0.0") + " \n";
            }
            byte VerMajor = 0;
            byte VerRevision = 0;
            status = ObsalinVideoGetFirmwareVersion(0, ref VerMajor, ref VerRevision);
            if (status == STATUS_SUCCESS)
            {
                MonitorInfoString += "FwVer:" + string.Format("{0}.{1}", VerMajor, VerRevision) + " \n";
            }
            else
            {
                MonitorInfoString += "FwVer:n/a \n";
            }
            var retArray = new Byte[64];
            status = ObsalinVideoGetMonitorPN(0, retArray, 64);
            var partNumber = "";
            if (status == STATUS_SUCCESS)
            {
                // The whole 64-byte buffer is decoded and every NUL is removed. Any text after an
                // embedded NUL is therefore joined onto the earlier text.
                partNumber = System.Text.Encoding.UTF8.GetString(retArray, 0, retArray.Length);
                partNumber = partNumber.Replace("\0", string.Empty);
                MonitorInfoString += "Obsalin PN:" + partNumber + " \n";
            }
            else
            {
                MonitorInfoString += "Obsalin PN:n/a \n";
            }

            var retArray2 = new Byte[64];
            status = ObsalinVideoGetMonitorAsciiSN(0, retArray2, 64);
            var serialNumber = "";
            if (status == STATUS_SUCCESS)
            {
                serialNumber = System.Text.Encoding.UTF8.GetString(retArray2, 0, retArray2.Length);
                serialNumber = serialNumber.Replace("\0", string.Empty);
                MonitorInfoString += "Obsalin SN:" + serialNumber + " \n";
            }
            else
            {
                MonitorInfoString += "Obsalin SN:n/a \n";
            }
            // The power value is appended as the raw integer returned through pnPower.
            int nPower = 0;
            status = ObsalinVideoGetMonitorPower(0, ref nPower);
            if (status == STATUS_SUCCESS)
            {
                MonitorInfoString += "Obsalin Monitor Power:" + nPower + " \n";
            }
            else
            {
                MonitorInfoString += "Obsalin Monitor Power:n/a \n";
            }
            //udt_Report changed from varchar(50) to varchar(1024)
            if (MonitorInfoString.Length > 1023) MonitorInfoString = MonitorInfoString.Substring(0, 1023);


            return MonitorInfoString;
        }

        /// <summary>
        /// Returns the first IPv4 address that DNS lists for the local host name. With no IPv4
        /// address it throws, and getReport does not catch that, so the whole report fails.
        /// </summary>
        public static string getComputerIp()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        /// <summary>
        /// Reads processorID from the first win32_processor instance only, since the loop breaks
        /// after one. A null property gives "", and the result is cut to 63 characters.
        /// getComputerSn uses this as its fallback.
        /// </summary>
        private static string getCpuSn()
        {
            string processorSN = string.Empty;
            ManagementClass managClas = new ManagementClass("win32_processor");
            ManagementObjectCollection managCol = managClas.GetInstances();
            foreach (ManagementObject managObj in managCol)
            {
                Object RetVal = managObj.Properties["processorID"].Value;
                if (RetVal != null) processorSN = RetVal.ToString();
                else processorSN = "";
                break;
            }
            if (processorSN.Length > 63) processorSN = processorSN.Substring(0, 63);


            return processorSN;
        }

        /// <summary>
        /// Returns the BIOS serial with NULs removed, cut to 63 characters, or the CPU ID when
        /// Report.isValidComputerSn rejects that serial. There is no try block, so a missing
        /// instance or a null SerialNumber throws to the caller.
        /// </summary>
        public static string getComputerSn()
        {
            ManagementClass managClas = new ManagementClass("Win32_BIOS");
            ManagementObjectCollection managCol = managClas.GetInstances();
            ManagementObject obj = managCol.OfType<ManagementObject>().FirstOrDefault();
            string SerialNumber = obj.Properties["SerialNumber"].Value.ToString();
            SerialNumber = SerialNumber.Replace("\0", string.Empty);
            //64 chars maximum allowed on the database for SerialNumber
            if (SerialNumber.Length > 63) SerialNumber = SerialNumber.Substring(0, 63);
            if (!Report.isValidComputerSn(SerialNumber))
            {
                SerialNumber = getCpuSn();
            }


            return SerialNumber;
        }


        /// <summary>
        /// Reads Name from the first Win32_ComputerSystemProduct instance, removes NULs and cuts it
        /// to 63 characters. Any exception is passed to Log.e, and the method then returns an empty
        /// string.
        /// </summary>
        public static string getComputerModel()            //Model =G9C91EA#ABA-_-Rev_1_INCH_DE74    
        {
            try
            {
                var managClass = new ManagementClass("Win32_ComputerSystemProduct");
                var objCollection = managClass.GetInstances();
                var obj = objCollection.OfType<ManagementObject>().FirstOrDefault();
                string RetProductName = obj.Properties["Name"].Value.ToString();
                RetProductName = RetProductName.Replace("\0", string.Empty);
                //64 chars maximum allowed on the database for Computer Model
                if (RetProductName.Length > 63) RetProductName = RetProductName.Substring(0, 63);
                return RetProductName;
            }
            catch (Exception ex)
            {
                Log.e("getComputerModel() failed with exception: {0}", ex.Message);
            }


            return string.Empty;
        }



        /// <summary>
        /// Reads EDID display names into a 64-byte buffer, decodes it as UTF-8 and strips NULs. A
        /// non-success status returns an empty string; exceptions are not caught here.
        /// </summary>
        public static string getMonitorModel()
        {
            byte[] retArray = new Byte[64];
            uint status = ObsalinVideoGetDisplayNamesByEdid(retArray, 64);
            if (status == STATUS_SUCCESS)
            {
                var RetModelNumberString = System.Text.Encoding.UTF8.GetString(retArray, 0, retArray.Length);
                RetModelNumberString = RetModelNumberString.Replace("\0", string.Empty);
                return RetModelNumberString;
            }
            return string.Empty;
        }

        /// <summary>
        /// Decodes the primary monitor's serial the same way as getMonitorModel. Unlike
        /// getMonitorModel, an exception such as a missing DLL also yields an empty string.
        /// </summary>
        public static string getPrimaryMonitorAsciiSn()
        {
            try
            {
                byte[] retArray = new Byte[64];
                uint status = ObsalinVideoGetPrimaryMonitorAsciiSN(retArray, 64);
                if (status == STATUS_SUCCESS)
                {
                    var RetMonitorSerialNumberString = System.Text.Encoding.UTF8.GetString(retArray, 0, retArray.Length);
                    RetMonitorSerialNumberString = RetMonitorSerialNumberString.Replace("\0", string.Empty);
                    return RetMonitorSerialNumberString;
                }
            }
            catch (Exception ex)
            {
                Log.e("getPrimaryMonitorAsciiSn() failed with exception: {0}", ex.Message);
            }
            return string.Empty;
        }
        /// <summary>
        /// Unlike getCpuSn, this keeps up to 64 characters and returns null rather than "" on
        /// failure, so callers must test for null.
        /// </summary>
        public static string getProcessorId()
        {
            try
            {
                var managClass = new ManagementClass("win32_processor");
                var objCollection = managClass.GetInstances();
                var obj = objCollection.OfType<ManagementObject>().FirstOrDefault();
                string RetStr = obj.Properties["processorID"].Value.ToString();
                if (RetStr.Length > 64) RetStr = RetStr.Substring(0, 64);
                return RetStr;
            }
            catch (Exception ex)
            {
                Log.i("getProcessorId() failed with err:{0}", ex.Message);
            }
            return null;

        }
        /// <summary>
        /// Reads UUID from the first win32_ComputerSystemProduct instance and keeps up to 64
        /// characters. There is no exception handling, so a missing instance or value surfaces to
        /// the caller.
        /// </summary>
        public static string getMotherboardUuid()
        {
            var managClass = new ManagementClass("win32_ComputerSystemProduct");
            var objCollection = managClass.GetInstances();
            var obj = objCollection.OfType<ManagementObject>().FirstOrDefault();
            string RetStr = obj.Properties["UUID"].Value.ToString();
            if (RetStr.Length > 64) RetStr = RetStr.Substring(0, 64);
            return RetStr;
        }
        /// <summary>
        /// Whole hours since boot, by integer division. For example, 9,000,000 ms / 3,600,000 = 2,
        /// and the remaining 30 minutes are dropped. The "-1" starting value is always overwritten.
        /// </summary>
        public static string getComputerOnHours()
        {

            string retStr = "-1";
            ulong tick = GetTickCount64();
            tick /= (1000 * 60 * 60);
            retStr = tick.ToString();
            return retStr;
        }

        public static string getComputerName()
        {
            return Environment.MachineName;
        }
        public static string getComputerDomain()
        {
            //64 chars maximum allowed on the database for ComputerDomain
            string compDomain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            if (compDomain.Length > 63) compDomain = compDomain.Substring(0, 63);
            return compDomain;
        }
        /// <summary>
        /// Returns the standard-time name even while daylight saving time is in effect.
        /// </summary>
        public static string getTimeZone()
        {
            TimeZone tz = TimeZone.CurrentTimeZone;
            return tz.StandardName;
        }

        /// <summary>
        /// Returns a string, or "-1" on failure or exception. The EAPI branch returns total minutes
        /// parsed from the EC string. The other branch returns the third value from the first
        /// monitor whose ObsalinVideoGetMonitorOnTime call succeeds, passed through unchanged, so
        /// the unit depends on the branch taken.
        /// </summary>
        public static string getMonitorBacklightHours()
        {
            string strReturn = "-1";
            UInt32 ret;

            var message = new StringBuilder(255);
            // len starts as the builder capacity of 255 and is passed by ref, so the library
            // receives the buffer size and can update it.
            UInt32 len = (uint)message.Capacity;

            UInt32 nCount;
            UInt32 nTotalOnHours = 0;
            UInt32 nUseHours = 0;
            try
            {
                if (bEapiLibraryInitialized)
                {
                    ret = EcIoGetString(ECIO_ID_PANEL_ON_TIME, message, ref len);
                    if (ret == STATUS_SUCCESS)
                    {
                        string strMessage = message.ToString();
                        // Expects "hours:minutes". Convert.ToInt32 throws on a non-numeric part,
                        // and the catch turns that into "-1".
                        string[] buf = strMessage.Split(':');
                        string strHour = buf[0].Trim();
                        string strMinute = buf[1].Trim();
                        int nHour = Convert.ToInt32(strHour);
                        int nMinute = Convert.ToInt32(strMinute);
                        // nMinute becomes the total on-time in minutes, so an EC string "10:30"
                        // yields 30 + 600 = 630. A string without a colon throws on buf[1] and the
                        // catch turns the result into "-1".
                        nMinute += nHour * 60;
                        strReturn = nMinute.ToString();
                    }
                }
                else
                {
                    nCount = ObsalinVideoGetMonitorCount();             // 22", 24", 15"=Obsalin8201L_05B0
                    // Only nUseHours is reported. The loop stops at the first monitor whose call
                    // succeeds, and "-1" remains if none does or if the count is 0.
                    for (int i = 0; i < nCount; ++i)
                    {
                        ret = ObsalinVideoGetMonitorOnTime(i, ref nTotalOnHours, ref nUseHours);
                        if (ret == STATUS_SUCCESS)
                        {
                            strReturn = nUseHours.ToString();
                            break;
                        }
                    }
                }
            }
            catch
            {
                strReturn = "-1";
            }
            return strReturn;

        }
        /// <summary>
        /// Uses the same flag as getMonitorBacklightHours to choose EAPI or the video-config
        /// library. When that still leaves "-1", through failure or exception, it falls back to
        /// WMI's WmiMonitorBrightness.
        /// </summary>
        public static string getMonitorBacklightLevel()
        {
            string strReturn = "-1";
            UInt32 ret;
            UInt32 nCount;
            UInt32 Brightness = 0;
            try
            {
                if (bEapiLibraryInitialized)
                {
                    ret = EApiVgaGetBacklightBrightness(EAPI_ID_BACKLIGHT_1, out Brightness);
                    if (ret == STATUS_SUCCESS)
                    {
                        // Rounds to the nearest percent. 128 gives 128/255*100 = 50.2, plus 0.5 is
                        // 50.7, which the cast truncates to 50. 255 gives exactly 100, and 0 gives
                        // 0.
                        Brightness = (uint)((double)Brightness / 255 * 100 + 0.5);           //0(min) - 255(max) scaled to percent
                        strReturn = Brightness.ToString();
                    }
                }
                else
                {
                    nCount = ObsalinVideoGetMonitorCount();             // 22", 24", 15"=Obsalin8201L_05B0
                    for (int i = 0; i < nCount; ++i)
                    {
                        UInt32 PanelBrightness = 0;
                        ret = ObsalinVideoGetBrightness(i, ref PanelBrightness);
                        if (ret == STATUS_SUCCESS)
                        {
                            // The video-config brightness is returned as read, without the 0-255
                            // to percent scaling used on the EAPI path.
                            strReturn = PanelBrightness.ToString();
                            break;
                        }
                    }
                }
            }
            catch
            {
                strReturn = "-1";
            }
            if (strReturn == "-1")
            {
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\WMI", "Select * From WmiMonitorBrightness");
                    // If WMI returns several instances, the last one's CurrentBrightness wins. No
                    // instances, or a WMI error, leave "-1".
                    foreach (ManagementObject instance in searcher.Get())
                    {
                        strReturn = instance["CurrentBrightness"].ToString();
                    }
                }

                catch (Exception)
                {
                    strReturn = "-1";
                }

            }
            return strReturn;
        }
        /// <summary>
        /// Returns whole degrees or -1, and raises CpuTempuratureMax. On EAPI, data 3132 gives
        /// (3132 - 2732) / 10 = 40. Convert.ToInt32 rounds half to even, so 3137 gives 40.5 and
        /// then 40, while 3147 gives 41.5 and then 42.
        /// </summary>
        public static int getCpuTemp()
        {
            int iReturn = -1;
            UInt32 ret;
            UInt32 data = 0;
            OpenHardwareMonitor.Hardware.IHardware iHardware;
            OpenHardwareMonitor.Hardware.ISensor[] sensors;
            OpenHardwareMonitor.Hardware.ISensor sensor;
            double dDataValueReturn = -1;
            double dDataValueMax = -1;


            try
            {
                if (bEapiLibraryInitialized)
                {
                    ret = EApiBoardGetValue(EAPI_ID_HWMON_CPU_TEMP, ref data);
                    if (ret == STATUS_SUCCESS)
                    {
                        iReturn = Convert.ToInt32((double)(data - 2732) / 10);
                        if (CpuTempuratureMax < iReturn) CpuTempuratureMax = iReturn;
                    }
                }
                else
                {
                    // On OpenHardwareMonitor, only the first CPU hardware is read, and the largest
                    // temperature sensor on it is returned. If it has no temperature sensor,
                    // dDataValueMax stays -1. A sensor without a value throws on Value.Value, and
                    // the catch yields -1.
                    if (computer != null)
                    {
                        for (int i = 0; i < computer.Hardware.Count(); ++i)
                        {
                            iHardware = computer.Hardware[i];
                            // Update refreshes the hardware's readings before its sensors are
                            // inspected.
                            iHardware.Update();
                            if (iHardware.HardwareType == OpenHardwareMonitor.Hardware.HardwareType.CPU)
                            {
                                sensors = computer.Hardware[i].Sensors;
                                for (int j = 0; j < sensors.Count(); ++j)
                                {
                                    sensor = sensors[j];
                                    if (sensors[j].SensorType == OpenHardwareMonitor.Hardware.SensorType.Temperature)
                                    {
                                        dDataValueReturn = sensor.Value.Value;
                                        if (dDataValueMax < dDataValueReturn) dDataValueMax = dDataValueReturn;
                                    }
                                }
                                iReturn = Convert.ToInt32(dDataValueMax);
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                iReturn = -1;
            }
            // When both sources left -1, ACPI thermal zones from WMI are tried. Each instance
            // overwrites iReturn, so the last zone wins.
            if (iReturn == -1)
            {
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\WMI", "Select * From MSAcpi_ThermalZoneTemperature");
                    // Here rounding happens before the division. For example, 3132.5 - 2732 =
                    // 400.5 rounds to 400, and integer division by 10 gives 40, truncating toward
                    // zero.
                    foreach (ManagementObject instance in searcher.Get())
                    {
                        //CurrentTemperature	DWORD	 			The current temperature in tenths of degree Kelvin.
                        iReturn = Convert.ToInt32(Convert.ToDouble(instance.GetPropertyValue("CurrentTemperature").ToString()) - 2732) / 10;
                    }
                }
                catch (Exception)
                {
                    iReturn = -1;
                }
            }

            // This runs for every source, including WMI. A -1 result never lowers the maximum.
            if (CpuTempuratureMax < iReturn) CpuTempuratureMax = iReturn;
            return iReturn;
        }

        public static int getCpuTempMax()
        {
            return CpuTempuratureMax;
        }
        /// <summary>
        /// Returns the CPU fan speed in RPM, or -1. On OpenHardwareMonitor it takes the first Fan
        /// sensor of each sub-hardware under the first Mainboard. The sub-hardware loop keeps
        /// going, so the value that survives is the first fan of the last sub-hardware that has
        /// one.
        /// </summary>
        public static int getCpuFanSpeed()
        {
            int iRet = -1;
            uint ret;
            UInt32 data = 0;
            OpenHardwareMonitor.Hardware.IHardware iHardware;
            OpenHardwareMonitor.Hardware.IHardware[] iHardwareSub;
            OpenHardwareMonitor.Hardware.IHardware iHardwareSubItem;
            OpenHardwareMonitor.Hardware.ISensor[] sensors;
            OpenHardwareMonitor.Hardware.ISensor sensor;
            double dReturn = -1;

            try
            {
                if (bEapiLibraryInitialized)
                {
                    ret = EApiBoardGetValue(EAPI_ID_HWMON_FAN_CPU, ref data);
                    if (ret == STATUS_SUCCESS)
                    {
                        iRet = Convert.ToInt32(data);
                        if (CpuFanSpeedMax < iRet) CpuFanSpeedMax = iRet;
                    }
                }
                else
                {
                    if (computer != null)
                    {
                        for (int i = 0; i < computer.Hardware.Count(); ++i)
                        {
                            iHardware = computer.Hardware[i];
                            iHardware.Update();
                            if (iHardware.HardwareType == OpenHardwareMonitor.Hardware.HardwareType.Mainboard)
                            {
                                iHardwareSub = iHardware.SubHardware;
                                if (iHardwareSub.Count() > 0)
                                {
                                    for (var index1 = 0; index1 < iHardwareSub.Count(); index1++)
                                    {
                                        iHardwareSubItem = iHardwareSub[index1];
                                        iHardwareSubItem.Update();
                                        sensors = iHardwareSubItem.Sensors;
                                        int index = 0;
                                        for (int j = 0; j < sensors.Count(); ++j)
                                        {
                                            sensor = sensors[j];
                                            // index counts Fan sensors within one sub-hardware and
                                            // restarts at 0 for each. The break leaves only the
                                            // sensor loop, not the sub-hardware loop.
                                            if (sensors[j].SensorType == OpenHardwareMonitor.Hardware.SensorType.Fan)
                                            {
                                                if (index == 0)
                                                {
                                                    dReturn = sensor.Value.Value;
                                                    break;
                                                }
                                                index++;
                                            }
                                        }
                                    }
                                }
                                // The cast truncates, so 1234.9 RPM becomes 1234. With no Fan
                                // sensor found, dReturn stays -1, so -1 is returned.
                                iRet = (int)dReturn;
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                iRet = -1;
            }
            if (CpuFanSpeedMax < iRet) CpuFanSpeedMax = iRet;
            return iRet;
        }
        public static int getCpuFanSpeedMax()
        {
            return CpuFanSpeedMax;
        }
        /// <summary>
        /// Walks the same sensors as getCpuFanSpeed but takes the second Fan sensor (index 1) of
        /// each sub-hardware, again keeping the last match; a sub-hardware with a single fan
        /// contributes nothing. The EAPI branch does not update the maximum itself; the update
        /// after the try covers both branches.
        /// </summary>
        public static int getCpuFan2Speed()
        {
            int iRet = -1;
            uint ret;
            UInt32 data = 0;
            OpenHardwareMonitor.Hardware.IHardware iHardware;
            OpenHardwareMonitor.Hardware.IHardware[] iHardwareSub;
            OpenHardwareMonitor.Hardware.IHardware iHardwareSubItem;
            OpenHardwareMonitor.Hardware.ISensor[] sensors;
            OpenHardwareMonitor.Hardware.ISensor sensor;
            double dReturn = -1;

            try
            {
                if (bEapiLibraryInitialized)
                {
                    ret = EApiBoardGetValue(EAPI_ID_HWMON_FAN_CPU2, ref data);
                    if (ret == STATUS_SUCCESS)
                    {
                        iRet = Convert.ToInt32(data);
                    }
                }
                else
                {
                    if (computer != null)
                    {
                        for (int i = 0; i < computer.Hardware.Count(); ++i)
                        {
                            iHardware = computer.Hardware[i];
                            iHardware.Update();
                            if (iHardware.HardwareType == OpenHardwareMonitor.Hardware.HardwareType.Mainboard)
                            {
                                iHardwareSub = iHardware.SubHardware;
                                if (iHardwareSub.Count() > 0)
                                {
                                    for (var index1 = 0; index1 < iHardwareSub.Count(); index1++)
                                    {
                                        iHardwareSubItem = iHardwareSub[index1];
                                        iHardwareSubItem.Update();
                                        sensors = iHardwareSubItem.Sensors;
                                        int index = 0;
                                        for (int j = 0; j < sensors.Count(); ++j)
                                        {
                                            sensor = sensors[j];
                                            if (sensors[j].SensorType == OpenHardwareMonitor.Hardware.SensorType.Fan)
                                            {
                                                if (index == 1)
                                                {
                                                    dReturn = sensor.Value.Value;
                                                    break;
                                                }
                                                index++;
                                            }
                                        }
                                    }
                                }
                                iRet = (int)dReturn;
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                iRet = -1;
            }
            if (CpuFan2SpeedMax < iRet) CpuFan2SpeedMax = iRet;
            return iRet;
        }
        public static int getCpuFan2SpeedMax()
        {
            return CpuFan2SpeedMax;
        }
        /// <summary>
        /// Returns volts, or -1. EAPI reports millivolts, so 12034 becomes 12.034, which getReport
        /// prints as "12.0". The OpenHardwareMonitor branch matches a Voltage sensor named "+12V",
        /// ignoring case.
        /// </summary>
        public static double getDcInputVoltage()
        {
            double dReturn = -1;
            uint ret;
            UInt32 data = 0;

            try
            {
                if (bEapiLibraryInitialized)
                {
                    ret = EApiBoardGetValue(EAPI_ID_HWMON_VOLTAGE_12V, ref data);
                    if (ret == STATUS_SUCCESS)
                    {
                        dReturn = data / 1000d;
                    }
                }
                else
                {
                    if (computer != null)
                    {
                        // The loop does not break after a Mainboard is handled. Every Mainboard
                        // and every sub-hardware is searched, and the last "+12V" found wins.
                        for (int i = 0; i < computer.Hardware.Count(); ++i)
                        {
                            OpenHardwareMonitor.Hardware.IHardware iHardware = computer.Hardware[i];
                            iHardware.Update();
                            if (iHardware.HardwareType == OpenHardwareMonitor.Hardware.HardwareType.Mainboard)
                            {
                                OpenHardwareMonitor.Hardware.IHardware[] iHardwareSub = iHardware.SubHardware;
                                if (iHardwareSub.Count() > 0)
                                {
                                    for (var index1 = 0; index1 < iHardwareSub.Count(); index1++)
                                    {
                                        OpenHardwareMonitor.Hardware.IHardware iHardwareSubItem = iHardwareSub[index1];
                                        iHardwareSubItem.Update();
                                        OpenHardwareMonitor.Hardware.ISensor[] sensors = iHardwareSubItem.Sensors;
                                        for (int j = 0; j < sensors.Count(); ++j)
                                        {
                                            OpenHardwareMonitor.Hardware.ISensor sensor = sensors[j];
                                            if (sensors[j].SensorType == OpenHardwareMonitor.Hardware.SensorType.Voltage)
                                            {
                                                if (string.Equals(sensor.Name, "+12V", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    dReturn = sensor.Value.Value;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                dReturn = -1;
            }
            return dReturn;
        }
        /// <summary>
        /// Same search as getDcInputVoltage, but for a Voltage sensor named "VBat". On EAPI, 3012
        /// mV becomes 3.012 V, which getReport prints as "3.0".
        /// </summary>
        public static double getCmosBatteryVoltage()
        {
            double dReturn = -1;
            uint ret;
            UInt32 data = 0;
            try
            {
                if (bEapiLibraryInitialized)
                {
                    ret = EApiBoardGetValue(EAPI_ID_HWMON_VOLTAGE_VBAT, ref data);
                    if (ret == STATUS_SUCCESS)
                    {
                        dReturn = data / 1000d;
                    }
                }
                else
                {
                    if (computer != null)
                    {
                        for (int i = 0; i < computer.Hardware.Count(); ++i)
                        {
                            OpenHardwareMonitor.Hardware.IHardware iHardware = computer.Hardware[i];
                            iHardware.Update();
                            if (iHardware.HardwareType == OpenHardwareMonitor.Hardware.HardwareType.Mainboard)
                            {
                                OpenHardwareMonitor.Hardware.IHardware[] iHardwareSub = iHardware.SubHardware;
                                if (iHardwareSub.Count() > 0)
                                {
                                    for (var index1 = 0; index1 < iHardwareSub.Count(); index1++)
                                    {
                                        OpenHardwareMonitor.Hardware.IHardware iHardwareSubItem = iHardwareSub[index1];
                                        iHardwareSubItem.Update();
                                        OpenHardwareMonitor.Hardware.ISensor[] sensors = iHardwareSubItem.Sensors;
                                        for (int j = 0; j < sensors.Count(); ++j)
                                        {
                                            OpenHardwareMonitor.Hardware.ISensor sensor = sensors[j];
                                            if (sensors[j].SensorType == OpenHardwareMonitor.Hardware.SensorType.Voltage)
                                            {
                                                if (string.Equals(sensor.Name, "VBat", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    dReturn = sensor.Value.Value;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                dReturn = -1;
            }
            return dReturn;
        }
        /// <summary>
        /// Sums the physical touch counters of all screens; for example, two screens at 100 and 250
        /// give 350. No screens, or an exception from a native call, give -1. Each ulong is cast to
        /// long before adding, so a counter above long.MaxValue wraps to a negative value.
        /// </summary>
        public static long getTouchCount()
        {
            long touchCount = -1;
            try
            {
                Int32 screenCount = ObsalinGetScreenCount();
                if (screenCount <= 0) return -1;
                touchCount = 0;
                for (int i = 0; i < screenCount; i++)
                {
                    touchCount += (long)ObsalinGetPhysicalTouchCount(i);
                }
            }
            catch
            {
                touchCount = -1;
            }
            return touchCount;
        }
        /// <summary>
        /// Writes the same count to every screen. true means every call was made without an
        /// exception, whatever each ObsalinSetPhysicalTouchCount returned. Zero screens give false.
        /// </summary>
        public static bool setTouchCount(ulong count)
        {
            bool bRet = false;
            try
            {
                int screenCount = ObsalinGetScreenCount();
                if (screenCount <= 0) return false;
                for (int i = 0; i < screenCount; i++)
                {
                    ObsalinSetPhysicalTouchCount(i, count);
                }
                bRet = true;
            }
            catch
            {
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Reads ReportIntervalInMinutes from app settings. A missing key gives 0, because
        /// Convert.ToInt32(null) is 0, and non-numeric text throws FormatException.
        /// </summary>
        public static int getReportInterval()
        {
            int iRet;
            iRet = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["ReportIntervalInMinutes"]);
            return iRet;
        }
        /// <summary>
        /// This string is also the version segment of every REST path built below, as in
        /// api/Report/1.0/ComputerCount.
        /// </summary>
        public static string getReportFormat()
        {

            return "1.0";

        }
        /// <summary>
        /// Follows the same rules as getReportInterval, for the RefreshIntervalInMinutes key.
        /// </summary>
        public static int getRefreshInterval()
        {
            int iRet;
            iRet = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["RefreshIntervalInMinutes"]);
            return iRet;
        }
        /// <summary>
        /// Returns null when the key is absent, and initClient would then fail building the Uri.
        /// </summary>
        public static string getObsalinReportingServerUrl()
        {
            string str = System.Configuration.ConfigurationManager.AppSettings["ObsalinReportingServerUrl"];
            return str;
        }
        /// <summary>
        /// Wrapping a value in a one-element array for string.Join returns it unchanged, except
        /// that a null value becomes an empty string. Pairs follow the dictionary's enumeration
        /// order. For example, key a with value say "hi" yields {"a": "say \"hi\""}.
        /// </summary>
        public static string Dic2JSon(Dictionary<string, string> dict)
        {
            // Backslashes and quotes in keys and values are escaped, so the JSON stays well formed.
            Func<string, string> escape = str => str.Replace("\\", "\\\\").Replace("\"", "\\\"");
            IEnumerable<string> items = from keyValue in dict select string.Format("\"{0}\": \"{1}\"", escape(keyValue.Key), escape(string.Join(",", new string[] { keyValue.Value })));
            return "{" + string.Join(",", items) + "}";
        }

        /// <summary>
        /// Initializes EAPI first, then EC IO, and returns EAPI_STATUS_SUCCESS only when both
        /// report success or already-initialized. The first failing status is returned and leaves
        /// the flag false. An exception returns STATUS_ERROR and leaves the flag as the last
        /// completed step set it, so a throw from EcIoInitialize keeps it true.
        /// </summary>
        public static uint EApiLibrariesInitialize()
        {
            uint retFunctionCall = 999;
            try
            {
                //EC
                retFunctionCall = EApiLibInitialize();
                if ((retFunctionCall == EAPI_STATUS_SUCCESS) || (retFunctionCall == EAPI_STATUS_INITIALIZED)) 
                {
                    bEapiLibraryInitialized = true;
                    retFunctionCall = EAPI_STATUS_SUCCESS;
                }
                else
                {
                    bEapiLibraryInitialized = false;
                    return retFunctionCall;
                }
                // EC IO is started only after EAPI has succeeded, because getMonitorBacklightHours
                // reads EcIoGetString under the same flag as the EApi getters.
                retFunctionCall = EcIoInitialize();
                if ((retFunctionCall == EAPI_STATUS_SUCCESS) || (retFunctionCall == EAPI_STATUS_INITIALIZED))
                {
                    bEapiLibraryInitialized = true;
                    retFunctionCall = EAPI_STATUS_SUCCESS;
                }
                else
                {
                    bEapiLibraryInitialized = false;
                    return retFunctionCall;
                }
            }
            catch (Exception ex1)
            {
                Log.e("EApiLibrariesInitialize(): failed Exception, err: {0}", ex1.Message);
                retFunctionCall = STATUS_ERROR;
            }
            return retFunctionCall;
        }
        public static uint EApiLibrariesUnInitialize()
        {
            // bEapiLibraryInitialized is not changed here, so the getters keep choosing the EAPI
            // branch until EApiLibrariesInitialize runs again.
            var ret = STATUS_SUCCESS;
            ret = EApiLibUnInitialize();
            // Both libraries are shut down; the first failure is the one returned.
            var retEcIo = EcIoUnInitialize();
            if (ret == STATUS_SUCCESS) ret = retEcIo;

            return ret;
        }
        public static uint OpenHwMonitorLibrariesNewSection()
        {
            // Creates the Computer only if none exists. It enables the mainboard and CPU readers
            // and leaves the fan controller, GPU, HDD and RAM readers off. It does not call Open,
            // so OpenHwMonitorLibrariesInitialize must follow before sensors are read.
            uint ret = STATUS_SUCCESS;
            try
            {
                if (computer == null)
                {
                    computer = new OpenHardwareMonitor.Hardware.Computer();
                    computer.MainboardEnabled = true;
                    computer.CPUEnabled = true;
                    computer.FanControllerEnabled = false;
                    computer.GPUEnabled = false;
                    computer.HDDEnabled = false;
                    computer.RAMEnabled = false;
                }
            }
            catch
            {
                computer = null;
                return STATUS_ERROR;
            }
            return ret;
        }

        public static uint OpenHwMonitorLibrariesInitialize()
        {
            // Creates and opens the Computer when none exists, or reopens an existing one after
            // OpenHwMonitorLibrariesUnInitialize has closed it. Any exception drops the instance
            // and returns STATUS_ERROR, so the next call starts fresh.
            uint ret = STATUS_SUCCESS;
            try
            {
                if (computer == null)
                {
                    // After a successful NewSection, computer is no longer null, so Open is called
                    // on the instance just configured.
                    if (OpenHwMonitorLibrariesNewSection() == STATUS_SUCCESS) computer.Open();
                    else
                    {
                        computer = null;
                        return STATUS_ERROR;
                    }
                }
                else computer.Open();
            }
            catch
            {
                computer = null;
                return STATUS_ERROR;
            }
            return ret;
        }

        public static uint OpenHwMonitorLibrariesUnInitialize()
        {
            // Closes the Computer but keeps the instance for the next Initialize. The reference is
            // dropped only if Close throws, and STATUS_SUCCESS is returned either way.
            try
            {
                if (computer != null) computer.Close();
            }
            catch
            {
                computer = null;
            }

            return STATUS_SUCCESS;
        }
        /// <summary>
        /// The setters are public, so a caller can reset a running maximum, for example back to -1.
        /// The getters only ever raise it.
        /// </summary>
        public static int CpuTempuratureMax {  
            get { return iCpuTempuratureMax; } 
            set { iCpuTempuratureMax = value; }
        }

        public static int CpuFanSpeedMax
        {
            get { return iCpuFanSpeedMax; }
            set { iCpuFanSpeedMax = value; }
        }

        public static int CpuFan2SpeedMax
        {
            get { return iCpuFan2SpeedMax; }
            set { iCpuFan2SpeedMax = value; }
        }

        //SOFTWARE\Obsalin Touch Solutions\AlneVia
        private static string ReadSystemRegistryValue(string name, string defaultData)
        {
            // Opens, or creates, subKey\subKeyProduct under HKLM with write access and returns the
            // named string value. When the keys or the value are missing, the default is stored
            // and returned. Opening HKLM keys for writing normally needs administrator rights,
            // otherwise the call throws.
            string subKey = "SOFTWARE\\Obsalin Touch Solutions";
            string subKeyProduct = "AlneVia";
            string r = "";
            RegistryKey baseKey = null;
            RegistryKey RptKey = null;
            RegistryKey keyProduct = null;

            // Choosing the 64-bit view on a 64-bit OS keeps a 32-bit process from being redirected
            // to the WOW6432Node copy of the key.
            if (Environment.Is64BitOperatingSystem) baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            else baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RptKey = baseKey.OpenSubKey(subKey, true);
            if (RptKey == null)
            {
                RptKey = baseKey.CreateSubKey(subKey, true);
                keyProduct = RptKey.CreateSubKey(subKeyProduct, true);
                keyProduct.SetValue(name, defaultData);
                r = defaultData;
            }
            else
            {
                keyProduct = RptKey.OpenSubKey(subKeyProduct, true);
                if (keyProduct == null) keyProduct = RptKey.CreateSubKey(subKeyProduct, true);
                // The cast throws InvalidCastException if the value exists with a non-string type
                // such as DWORD. A null result means the value is absent.
                r = (string)keyProduct.GetValue(name);
                if (r == null)
                {
                    keyProduct.SetValue(name, defaultData);
                    r = defaultData;
                }
            }
            keyProduct.Close();
            RptKey.Close();
            baseKey.Close();
            return r;
        }
        private static void WriteSystemRegistryValue(string name, string data)
        {
            // Opens or creates the keys the same way as ReadSystemRegistryValue, then sets the
            // value, overwriting any existing data under that name.
            string subKey = "SOFTWARE\\Obsalin Touch Solutions";
            string subKeyProduct = "AlneVia";
            RegistryKey baseKey = null;
            RegistryKey RptKey = null;
            RegistryKey keyProduct = null;

            if (Environment.Is64BitOperatingSystem) baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            else baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            RptKey = baseKey.OpenSubKey(subKey, true);
            if (RptKey == null)
            {
                RptKey = baseKey.CreateSubKey(subKey, true);

                keyProduct = RptKey.CreateSubKey(subKeyProduct, true);
                keyProduct.SetValue(name, data);
            }
            else
            {
                keyProduct = RptKey.OpenSubKey(subKeyProduct, true);
                if (keyProduct == null) keyProduct = RptKey.CreateSubKey(subKeyProduct, true);
                keyProduct.SetValue(name, data);
            }
            keyProduct.Close();
            RptKey.Close();
            baseKey.Close();
        }
        public static Report getReport()
        {
            // Fills identity and environment fields first, then sensor fields. status stays 0,
            // equal to STATUS_SUCCESS, when EAPI is initialized, so the sensor block always runs
            // then. Otherwise it runs only if OpenHardwareMonitor opened, and the instance is
            // closed again afterwards or on an exception. Exceptions from getComputerSn or
            // getComputerIp leave getReport before the try.
            uint status = 0;
            Report rpt = new Report();
            rpt.ComputerSn = getComputerSn();
            rpt.ComputerModel = getComputerModel();
            rpt.MonitorModel = getMonitorModel();
            rpt.MonitorSn = getPrimaryMonitorAsciiSn();
            rpt.Timestamp = Report.getTimestamp();
            rpt.ComputerName = getComputerName();
            rpt.ComputerDomain = getComputerDomain();
            rpt.ComputerIp = getComputerIp();
            rpt.OsVersion = getOsVersion();
            rpt.TouchDriverVersion = getTouchDriverVersion();
            rpt.UsbDeviceList = getUsbDeviceList();
            rpt.MonitorInfo = getMonitorInfo();
            rpt.TimeZone = getTimeZone();
            // A -1 from getTouchCount is stored as the text "-1".
            rpt.TouchCount = getTouchCount().ToString();
            rpt.ReportInterval = getReportInterval().ToString();
            rpt.ReportFormat = getReportFormat();
            rpt.Status = "0";


            try
            {
                // OpenHardwareMonitor is opened here and closed at the end of the block, so each
                // report gets freshly opened hardware access.
                if (!bEapiLibraryInitialized) status = OpenHwMonitorLibrariesInitialize();
                if (status == STATUS_SUCCESS)
                {
                    rpt.MonitorBacklightHours = getMonitorBacklightHours();
                    rpt.MonitorBacklightLevel = getMonitorBacklightLevel();
                    rpt.ComputerOnHours = getComputerOnHours();
                    // Each current reading must be taken before its maximum, because getCpuTemp,
                    // getCpuFanSpeed and getCpuFan2Speed are what raise the maxima. Reversing a
                    // pair would report the previous report's maximum.
                    rpt.CpuTemp = getCpuTemp().ToString();
                    rpt.CpuTempMax = getCpuTempMax().ToString();
                    rpt.CpuFanSpeed = getCpuFanSpeed().ToString();
                    rpt.CpuFanSpeedMax = getCpuFanSpeedMax().ToString();
                    rpt.CpuFan2Speed = getCpuFan2Speed().ToString();
                    rpt.CpuFan2SpeedMax = getCpuFan2SpeedMax().ToString();
                    rpt.DcInputVoltage = getDcInputVoltage().ToString("0.0");
                    rpt.CmosBatteryVoltage = getCmosBatteryVoltage().ToString("0.0");
                }
                if (!bEapiLibraryInitialized) OpenHwMonitorLibrariesUnInitialize();
            }
            catch (Exception)
            {
                if (!bEapiLibraryInitialized) OpenHwMonitorLibrariesUnInitialize();
            }
            // Computed last, so it is derived from the fully populated report. Any field set after
            // this point is not reflected in the verifier.
            rpt.ReportVerifier = Report.getDecoratedReportVerifier(rpt);
            return rpt;
        }

        /// <summary>
        /// The sequential layout must mirror the native structure field by field. Reordering a
        /// field or changing its type shifts every later field, including the padded trailing
        /// double, and corrupts the values read by getMonitorInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]

        private struct EDID_MONITOR
        {
            public byte maker0;
            public byte maker1;
            public byte maker2;

            public byte bEdidVerMajor;
            public byte bEdidVerMinor;

            public UInt32 dwNumericSn;

            public UInt16 wProdCode;
            public UInt16 wMakeYear;
            public UInt16 wMakeWeek;

            public double dDisplaySize;
        }




        private static HttpClient initClient(string ServerUrl)
        {
            // Each call creates a new HttpClient with the server URL as base address, a 600-second
            // timeout and JSON as the accepted type. It also sets a Basic Authorization header
            // built by Base64-encoding a fixed user:password string taken through the system ANSI
            // code page.
            HttpClient client = new HttpClient();
            client.BaseAddress = new Uri(ServerUrl);
            client.DefaultRequestHeaders.Accept.Clear();
            client.Timeout = TimeSpan.FromSeconds(600);
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            var authenticationBytes = Encoding.Default.GetBytes("AlneVia:<PASSWORD_PLACEHOLDER>");
            var encodedUserInformation = Convert.ToBase64String(authenticationBytes);
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", encodedUserInformation);

            return client;
        }

        public static async Task ClientGetDbReportCount(string ServerUrl)
        {
            // GETs api/Report/<format>/ReportCount/all and stores the integer in m_nReportCount. A
            // non-success status silently keeps the previous value, while an exception is shown in
            // a message box.
            HttpClient client = initClient(ServerUrl);
            try
            {
                HttpResponseMessage response = await client.GetAsync("api/Report/" + getReportFormat() + "/ReportCount/all");
                if (response.IsSuccessStatusCode)                    //200 range statuses ( >= 200 and <= 299 )
                {
                    m_nReportCount = await response.Content.ReadAsAsync<int>();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ClientGetDbReportCount: GetAsync(api/Report/" + ObsalinApi.getReportFormat() + "/ReportCount/all failed");
            }

        }
        public static async Task ClientGetDbComputerCount(string ServerUrl)
        {
            // Same pattern for ComputerCount, storing into m_nComputerCount. The finally block
            // plays a beep in every outcome, success included.
            HttpClient client = initClient(ServerUrl);
            try
            {
                HttpResponseMessage response = await client.GetAsync("api/Report/" + getReportFormat() + "/ComputerCount");
                if (response.IsSuccessStatusCode)                    //200 range statuses ( >= 200 and <= 299 )
                {
                    m_nComputerCount = await response.Content.ReadAsAsync<int>();
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ClientGetDbReportCount: GetAsync(api/Report/" + ObsalinApi.getReportFormat() + "/ReportCount/all failed");
            }
            finally
            {
                SystemSounds.Beep.Play();
            }

        }
        public static async Task GetComputerReportCount(string ServerUrl, string ComputerSn, int nReportPeriodInHours)
        {
            // GETs ReportCount/<ComputerSn>/<hours>. It shares m_nReportCount with
            // ClientGetDbReportCount, so the count left there belongs to whichever request
            // completed last.
            HttpClient client = initClient(ServerUrl);
            try
            {
                HttpResponseMessage response = await client.GetAsync("api/Report/" + getReportFormat() + "/ReportCount/" + ComputerSn + "/" + nReportPeriodInHours.ToString());
                if (response.IsSuccessStatusCode)                    //200 range statuses ( >= 200 and <= 299 )
                {
                    m_nReportCount = await response.Content.ReadAsAsync<int>();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "GetReportCount: GetAsync(api/Report/" + ObsalinApi.getReportFormat() + "/ReportCount/" + ComputerSn + " / " + nReportPeriodInHours.ToString() + " failed with Exception");
            }
        }

        /// <summary>
        /// Returns the current list reference. GetAllComputers(string, bool) swaps in a new list on
        /// success, so re-read this after awaiting that call.
        /// </summary>
        public static List<Report> GetAllComputers()
        {
            return m_AllComputers;
        }
        public static List<Report> GetComputerList()
        {
            return m_ComputerList;
        }

        public static async Task GetAllComputers(string ServerUrl, bool bInitialReport)
        {
            // The list is cleared before the request, so after any failure callers see an empty
            // list. On success the deserialized list replaces it. bInitialReport selects the
            // ComputerList_InitialReport endpoint instead of ComputerList.
            if (m_AllComputers != null)
            {
                m_AllComputers.Clear();
            }
            else
            {
                m_AllComputers = new List<Report>();
            }
            HttpClient client = initClient(ServerUrl);
            var cts = new CancellationTokenSource();
            try
            {
                HttpResponseMessage response = await client.GetAsync("api/Report/" + getReportFormat() + (bInitialReport? "/ComputerList_InitialReport" : "/ComputerList"));
                if (response.IsSuccessStatusCode)                    //200 range statuses ( >= 200 and <= 299 )
                {
                    m_AllComputers = await response.Content.ReadAsAsync<List<Report>>();
                }
                else
                {
                    SystemSounds.Beep.Play();
                    MessageBox.Show("RestApi.cs: GetComputers(): ReasonPhrase: " + response.ReasonPhrase + ", StatusCode = " + response.StatusCode.ToString(), "ClientGetComputerList()");
                }
            }
            catch (System.Net.Http.HttpRequestException httpRequestEx)
            {
                SystemSounds.Beep.Play();
                MessageBox.Show(httpRequestEx.Message, "GetComputers()");
            }
            catch (TaskCanceledException ex)
            {
                // Check for *some* cancellation - and whether that cancellation came from the token you passed in.
                if (ex.CancellationToken == cts.Token)
                {
                    // Handle cancellation from token 
                    SystemSounds.Beep.Play();
                }
                else
                {
                    // Cancellation from request timeout...
                    SystemSounds.Beep.Play();
                }
                MessageBox.Show(ex.Message, "GetComputers()");
            }
            catch (Exception ex)
            {
                SystemSounds.Beep.Play();
                MessageBox.Show(ex.Message, "GetComputers()");
            }
            finally
            {
                // This beep plays in addition to any beep in a catch block, so a failure beeps
                // twice.
                SystemSounds.Beep.Play();
            }
        }


        public static async Task ClientGetAllReportsFromLastHours(string ServerUrl, int nReportPeriodInHours)
        {
            // GETs api/Report/<format>/<hours>. It uses the same clear-then-replace handling on
            // m_ComputerList as GetAllComputers uses on m_AllComputers.
            if (m_ComputerList != null)
            {
                m_ComputerList.Clear();
            }
            else
            {
                m_ComputerList = new List<Report>();
            }
            HttpClient client = initClient(ServerUrl);

            try
            {
                HttpResponseMessage response = await client.GetAsync("api/Report/" + getReportFormat() + "/" + nReportPeriodInHours);
                if (response.IsSuccessStatusCode)                    //200 range statuses ( >= 200 and <= 299 )
                {
                    m_ComputerList = await response.Content.ReadAsAsync<List<Report>>();
                }
                else
                {
                    SystemSounds.Beep.Play();
                    MessageBox.Show(response.ReasonPhrase, "GetAllReportsFromLastHours: GetAsync failed");
                }
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                SystemSounds.Beep.Play();
                MessageBox.Show(ex.Message, "GetAllReportsFromLastHours: GetAsync() HttpRequestException");
            }

            catch (TaskCanceledException ex)
            {
                SystemSounds.Beep.Play();
                MessageBox.Show(ex.Message, "GetAllReportsFromLastHours: GetAsync() TaskCanceledException");
            }
            catch (Exception ex)
            {
                SystemSounds.Beep.Play();
                MessageBox.Show(ex.Message, "GetAllReportsFromLastHours: GetAsync() Exception");
            }
            finally
            {
                SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// GetComputerReportsFromLastHours
        /// </summary>
        public static async Task ClientGetComputerReportsFromLastHours(string ServerUrl, string ComputerSn, int nReportPeriodInHours)
        {
            // Shares m_ComputerList with ClientGetAllReportsFromLastHours, but unlike it does not
            // recreate the list when it is null.
            if (m_ComputerList != null) m_ComputerList.Clear();

            HttpClient client = initClient(ServerUrl);
            try
            {
                HttpResponseMessage response = await client.GetAsync("api/Report/" + getReportFormat() + "/" + ComputerSn + "/" + nReportPeriodInHours);

                if (response.IsSuccessStatusCode)  m_ComputerList = await response.Content.ReadAsAsync<List<Report>>();       
                else
                {
                    SystemSounds.Beep.Play();
                    MessageBox.Show(response.ReasonPhrase, "GetComputerReportsFromLastHours: GetAsync failed");
                }
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                SystemSounds.Beep.Play();
                MessageBox.Show(ex.Message, "GetComputerReportsFromLastHours: GetAsync HttpRequestException");
            }

            catch (TaskCanceledException ex)
            {
                SystemSounds.Beep.Play();
                MessageBox.Show(ex.Message, "GetComputerReportsFromLastHours: GetAsync TaskCanceledException");
            }
            catch (Exception ex)
            {
                SystemSounds.Beep.Play();
                MessageBox.Show(ex.Message, "GetComputerReportsFromLastHours: GetAsync Exception");
            }
            finally
            {
                SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// Returns false when the request failed with an exception, such as a network error, so
        /// the caller can keep the report.
        /// </summary>
        public async static Task<bool> Post(string ServerUrl, Report rpt)
        {

            // Any completed response, including a non-success HTTP status, makes this return true.
            // Only an exception returns false, such as a TaskCanceledException after the
            // 600-second timeout.
            HttpClient client = initClient(ServerUrl);
            try
            {
                    HttpResponseMessage response = await client.PostAsJsonAsync("api/Report/" + getReportFormat(), rpt);
                    return true;
            }
            catch (TaskCanceledException ex)
            {
                Log.w("Post(): failed with TaskCanceledException, err={0}", ex.Message);
            }
            catch (HttpRequestException ex)
            {
                Log.w("Post(): failed with HttpRequestException, err={0}", ex.Message);
            }
            catch (ArgumentException ex)
            {
                Log.w("Post(): failed with ArgumentException (server may not be running) with err: {0}", ex.Message);
            }
            catch (Exception ex)
            {
                Log.w("Post(): failed with Exception (server may not be running) with err: {0}", ex.Message);
            }
            return false;
        }
        public static async Task DeleteComputer(string ServerUrl, string ComputerSn)
        {
            // DELETEs api/Report/<format>/<ComputerSn>. The server is expected to answer with a
            // JSON bool; a false answer or a non-success status is shown in a message box, and a
            // beep always follows.
            try
            {


                HttpClient client = initClient(ServerUrl);
                HttpResponseMessage response = await client.DeleteAsync("api/Report/" + getReportFormat() + "/" + ComputerSn);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsAsync<bool>();
                    if (result == false) MessageBox.Show("DeleteComputer: An error has occurred");
                }
                else MessageBox.Show(response.ReasonPhrase, "DeleteComputer");
            }
            catch (ArgumentNullException ex)
            {
                MessageBox.Show(ex.Message);
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(ex.Message);
            }
            catch (HttpRequestException ex)
            {
                MessageBox.Show(ex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                SystemSounds.Beep.Play();
            }
        }


        public static async Task DeleteOneReport(string ServerUrl, string ComputerSn, string ReportVerifier)
        {
            // DELETEs api/Report/<format>/<ComputerSn>/<ReportVerifier>. There is no try block, so
            // network failures and timeouts reach the awaiting caller as exceptions.
            HttpClient client = initClient(ServerUrl);
            HttpResponseMessage response = await client.DeleteAsync("api/Report/" + getReportFormat() + "/" + ComputerSn + "/" + ReportVerifier);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadAsAsync<bool>();
                if (result == false) MessageBox.Show("DeleteOneReport: An error has occurred");
            }
            else MessageBox.Show((response.ReasonPhrase), "DeleteOneReport: Delete ONE record");
        }

        public static async Task Put(string ServerUrl, Report rpt)
        {

            // PUTs the report as JSON to the same path Post uses and reads the body as a bool. As
            // in DeleteOneReport, exceptions propagate to the caller.
            HttpClient client = initClient(ServerUrl);
            HttpResponseMessage response = await client.PutAsJsonAsync("api/Report/" + getReportFormat(), rpt);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadAsAsync<bool>();
                if (result == false) MessageBox.Show("Put(): An error has occurred");
            }
            else MessageBox.Show((response.ReasonPhrase), "Put()");
        }

    }
}
