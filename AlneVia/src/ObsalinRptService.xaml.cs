/*
 * Takes periodic device reports from ObsalinApi, writes them to the Windows event log and posts
 * them to the configured reporting server, keeping reports that cannot be sent in an XML file for
 * a later retry. InitializeService reads the server URL and intervals, then starts three
 * dispatcher timers. The refresh timer only logs the current readings. The report timer snapshots
 * a report, resets the running maxima and touch count, and posts or saves it. The saved-report
 * timer resends the file entry by entry. reportLock pairs each snapshot with its reset, and
 * savedReportFileLock keeps the two sending paths from touching the file at once.
 */
using System.IO;
using System.Net.NetworkInformation;
using System.Xml;
using SyvoLor;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO.Ports;
using System.Windows.Threading;
using Microsoft.Win32;
using TelveTia;
using System.Diagnostics;
using System.Security;

namespace AlneVia
{
    /// <summary>
    /// Interaction logic for ObsalinRptService.xaml
    /// </summary>
    public partial class ObsalinRptService : Window
    {

        /// <summary>
        /// A return value of EApiLibrariesInitialize equal to this marks success. Any other value,
        /// or an exception, leaves bEapiLibraryInitialized false.
        /// </summary>
        private const uint STATUS_SUCCESS = 0x00000000;
        private const uint STATUS_ERROR = 0x0000270F;

        /// <summary>
        /// Static, so it is shared by every instance of the window. In OnTimerReport it covers both
        /// getReport and the resets that follow, so no other holder of this lock can run between
        /// taking a report and clearing its maxima.
        /// </summary>
        private static readonly object reportLock = new object();

        /// <summary>
        /// DispatcherTimer raises Tick on the dispatcher thread that created it. Because of this,
        /// the three handlers never run in parallel; they can only interleave at their awaits.
        /// </summary>
        private DispatcherTimer g_timerReport = new DispatcherTimer();
        private DispatcherTimer g_timerRefresh = new DispatcherTimer();
        private DispatcherTimer g_timerSavedReport = new DispatcherTimer();
        /// <summary>
        /// Both values are in minutes, since they are passed to TimeSpan.FromMinutes.
        /// InitializeService replaces these defaults with values from ObsalinApi.
        /// </summary>
        private double reportInterval = 10.0;
        private double refreshInterval = 1.0;
        /// <summary>
        /// While this is empty, reports are only logged: nothing is posted, nothing is saved to the
        /// file, and the saved file is not sent.
        /// </summary>
        private string ObsalinReportingServerUrl = "";
        /// <summary>
        /// Holds the host part of the URL, which IsInternetConnectionToObsalinServer pings. It
        /// stays empty when the URL does not parse as an absolute URI.
        /// </summary>
        private string ObsalinReportingServerIpAddress = "";
        bool bEapiLibraryInitialized = false;
        /// <summary>
        /// The path is relative, so it resolves against the process's current working directory,
        /// which need not be the executable's folder.
        /// </summary>
        private string savedReportFile = @".\Data\SavedReportsFile.xml";
        /// <summary>
        /// A report already in the file is dropped when a new report's timestamp is more than this
        /// many days later. For example, with 30, a gap of 30.5 days removes the old report, but a
        /// gap of exactly 30 days keeps it.
        /// </summary>
        private int savedReportIntervalDays = 30;
        // Held while the saved-report file is read, sent or written, so a report saved while the
        // saved reports are being sent is not deleted or overwritten with them.
        private readonly SemaphoreSlim savedReportFileLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Construction subscribes to session ending only. The timers and hardware libraries are
        /// set up later, in OnInitialized.
        /// </summary>
        public ObsalinRptService()
        {
            InitializeComponent();

            // SystemEvents is static, so this subscription keeps a reference to the window for as
            // long as it stays attached.
            Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;
        }
        /// <summary>
        /// Releases the hardware libraries when the user logs off or Windows shuts down, before the
        /// process is ended.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            UnInitializeService();
        }

        /// <summary>
        /// Runs on the finalizer thread when the window is collected, so UnInitializeService may
        /// run here as well as from the session-ending handler.
        /// </summary>
        ~ObsalinRptService()
        {
            UnInitializeService();
        }

        /// <summary>
        /// Starts the service once the window has initialized. The window itself only hosts the
        /// timers.
        /// </summary>
        private void OnInitialized(object sender, EventArgs e)
        {
            InitializeService();
        }

        /// <summary>
        /// The order matters. Settings are read first because the timer intervals and the ping host
        /// depend on them. The timers are started next, and the hardware libraries are opened last.
        /// Each timer's first tick comes one full interval after its Start, not at once.
        /// </summary>
        private void InitializeService()
        {
            uint status = 99999999;
            // The URL and the two intervals are read once here. A later change in ObsalinApi's
            // settings takes effect only after a restart.
            ObsalinReportingServerUrl = ObsalinApi.getObsalinReportingServerUrl();
            reportInterval = ObsalinApi.getReportInterval();
            refreshInterval = ObsalinApi.getRefreshInterval();
            // Only the host is pinged. Uri reads it with or without a port; an empty URL leaves
            // the address empty.
            Uri serverUri;
            if (Uri.TryCreate(ObsalinReportingServerUrl, UriKind.Absolute, out serverUri))
                ObsalinReportingServerIpAddress = serverUri.Host;


            g_timerRefresh.Tick += new EventHandler(OnTimerRefresh);
            g_timerRefresh.Interval = TimeSpan.FromMinutes(refreshInterval);
            g_timerRefresh.Start();
            // Each sleep blocks the UI thread for 623 ms. Because each timer starts counting from
            // its own Start, the first ticks of the three timers are staggered by about that much.
            Thread.Sleep(623);
            g_timerReport.Tick += new EventHandler(OnTimerReport);
            g_timerReport.Interval = TimeSpan.FromMinutes(reportInterval);
            g_timerReport.Start();
            Thread.Sleep(623);
            g_timerSavedReport.Tick += new EventHandler(OnTimerSavedReport);
            // The retry period for saved reports is fixed at 15 minutes and is not read from
            // settings.
            g_timerSavedReport.Interval = TimeSpan.FromMinutes(15);
            g_timerSavedReport.Start();
            Thread.Sleep(623);

            // OpenHwMonitor is opened before EApi. UnInitializeService releases them in the
            // reverse order.
            ObsalinApi.OpenHwMonitorLibrariesNewSection();
            
            try
            {
                // A thrown exception counts the same as a non-success status. In both cases the
                // flag ends up false and startup continues.
                status = ObsalinApi.EApiLibrariesInitialize();
                if (status == STATUS_SUCCESS)
                {
                    bEapiLibraryInitialized = true;
                }
                else
                    bEapiLibraryInitialized = false;
            }
            catch (Exception)
            {
                bEapiLibraryInitialized = false;
            }


            // Logs the effective configuration once at startup, at Information level, so the
            // intervals actually in use can be checked in the event log.
            WriteEvent("ObsalinReportingServerUrl: " + ObsalinReportingServerUrl + "\nReportInterval: " + reportInterval.ToString() + " minutes" +
                               "\nrefreshInterval: " + refreshInterval.ToString() + " minutes" + "\nbEapiLibraryInitialized: " + bEapiLibraryInitialized.ToString());
       }

        /// <summary>
        /// EApi is released before OpenHwMonitor, which reverses the order in which
        /// InitializeService opened them.
        /// </summary>
        private void UnInitializeService()
        {
            ObsalinApi.EApiLibrariesUnInitialize();
            ObsalinApi.OpenHwMonitorLibrariesUnInitialize();
        }

        /// <summary>
        /// Logs twelve of the report's readings for local monitoring. It neither sends the report
        /// nor resets any counter, so the maxima keep accumulating until the next OnTimerReport.
        /// </summary>
        private void OnTimerRefresh(object sender, EventArgs e)
        {
            string strInfo = "";
            try
            {
                Report rpt;
                lock (reportLock)
                {
                    rpt = ObsalinApi.getReport();
                    // Returning from inside the lock block still releases reportLock. A null
                    // report produces no log entry at all.
                    if (rpt == null) return;
                }
                strInfo = strInfo +"MonitorBacklightHours= " + rpt.MonitorBacklightHours + "\n";
                strInfo = strInfo + "MonitorBacklightLevel= " + rpt.MonitorBacklightLevel + "\n";
                strInfo = strInfo + "ComputerOnHours= " + rpt.ComputerOnHours + "\n";
                strInfo = strInfo + "CpuTemp= " + rpt.CpuTemp + "\n";
                strInfo = strInfo + "CpuTempMax= " + rpt.CpuTempMax + "\n";
                strInfo = strInfo + "CpuFanSpeed= " + rpt.CpuFanSpeed + "\n";
                strInfo = strInfo + "CpuFanSpeedMax= " + rpt.CpuFanSpeedMax + "\n";
                strInfo = strInfo + "CpuFan2Speed= " + rpt.CpuFan2Speed + "\n";
                strInfo = strInfo + "CpuFan2SpeedMax= " + rpt.CpuFan2SpeedMax + "\n";
                strInfo = strInfo + "DcInputVoltage= " + rpt.DcInputVoltage + "\n";
                strInfo = strInfo + "CmosBatteryVoltage= " + rpt.CmosBatteryVoltage + "\n";
                strInfo = strInfo + "TouchCount= " + rpt.TouchCount + "\n";

                WriteEvent("OnTimerRefresh: \n" + strInfo);
            }
            catch (Exception ex1)
            {
                WriteEvent("OnTimerRefresh - ObsalinApi.getReport exception.\n" + ex1.Message);
            }
        }

        /// <summary>
        /// Because this is async void, an exception that escaped would reach the dispatcher; the
        /// outer catch keeps every failure inside the handler and logs it.
        /// </summary>
        private async void OnTimerReport(object sender, EventArgs e)
        {
            try
            {
                Report rpt;
                lock (reportLock)
                {
                    rpt = ObsalinApi.getReport();
                    // The maxima are set to -1 right after the snapshot, so the next report covers
                    // only the next interval. For example, a peak CPU temperature reached in this
                    // period will not appear again in the following report.
                    ObsalinApi.CpuTempuratureMax = -1;
                    ObsalinApi.CpuFanSpeedMax = -1;
                    ObsalinApi.CpuFan2SpeedMax = -1;
                    // Touch count is zeroed together with the maxima, so each report counts only
                    // the touches made since the previous report.
                    ObsalinApi.setTouchCount(0);
                }
                // Send report to cloud server
                if (ObsalinReportingServerUrl != "")
                {
                    // Reachability is checked with a ping to the host taken from the URL; a host
                    // that drops ICMP makes every report go to the file, and so does a Post that
                    // fails. Ping.Send throws when the host is empty, and the catch below then
                    // loses the report.
                    if (IsInternetConnectionToObsalinServer() == false || await ObsalinApi.Post(ObsalinReportingServerUrl, rpt) == false)
                    {
                        // Waiting asynchronously lets a save queue behind OnTimerSavedReport while
                        // that handler is awaiting a Post. The UI thread stays free meanwhile.
                        await savedReportFileLock.WaitAsync();
                        try
                        {
                            SaveReportToFile(rpt);
                        }
                        finally
                        {
                            savedReportFileLock.Release();
                        }
                    }
                }
                // The report is logged whether it was posted, saved to the file, or never sent
                // because no URL is set.
                string reportInfo = ReportToString(rpt);
                WriteEvent("OnTimerReport: , to: " + ObsalinReportingServerUrl + "\n" + reportInfo);
            }
            catch (Exception ex1)
            {
                WriteEvent("OnTimerReport - catch exception.\n" + ex1.Message);
            }
        }

        /// <summary>
        /// Resends stored reports oldest first and stops at the first failure. Whatever it does not
        /// send stays in the file for the next tick.
        /// </summary>
        private async void OnTimerSavedReport(object sender, EventArgs e)
        {
            // A tick that comes while an earlier one is still sending is skipped.
            if (!savedReportFileLock.Wait(0)) return;
            try
            {
                // With no Data folder or no file, nothing is pending and the tick does nothing
                // more.
                if (IsSavedReportFileExist() == true)
                {
                    if (ObsalinReportingServerUrl != "")
                    {
                        // Send saved report to cloud server
                        if (IsInternetConnectionToObsalinServer() == true)
                        {
                            // A file that is missing or cannot be parsed as XML, including an
                            // empty one, yields null. The file is then deleted and its contents
                            // are dropped.
                            XmlDocument xmlDoc = LoadSavedReportsFromFile();
                            if (xmlDoc == null)
                            {
                                File.Delete(savedReportFile);
                                return;
                            }
                            // The first child is taken as the "reports" root that SaveReportToFile
                            // writes.
                            XmlNode rootNode = xmlDoc.FirstChild;
                            XmlNodeList xmlNodeList = rootNode.SelectNodes("report");
                            // A file with a root but no reports left is removed, so the next tick
                            // does not load it again.
                            if (xmlNodeList.Count <= 0)
                            {
                                File.Delete(savedReportFile);
                                return;
                            }

                            // The nodes are copied to a list first, so removing a node inside the
                            // loop does not change the collection being enumerated.
                            foreach (XmlNode xmlNode in xmlNodeList.Cast<XmlNode>().ToList())
                            {
                                Report rpt = ConvertSavedReportNodeToReport(xmlNode);
                                // Reachability is checked again before each Post, so a connection
                                // lost partway through stops the loop without waiting for a Post
                                // to fail.
                                if (IsInternetConnectionToObsalinServer() == true && await ObsalinApi.Post(ObsalinReportingServerUrl, rpt))
                                {
                                    string reportInfo = ReportToString(rpt);
                                    WriteEvent("OnTimerSavedReport: , to: " + ObsalinReportingServerUrl + "\n" + reportInfo);
                                    // A report is removed from the document only after Post has
                                    // sent it.
                                    rootNode.RemoveChild(xmlNode);
                                    // Blocks the UI thread for 300 ms between successful posts,
                                    // which spaces out the requests to the server.
                                    Thread.Sleep(300);
                                }
                                else
                                {
                                    // On a lost connection or a failed Post the sent reports are
                                    // written out of the file and the rest are kept; xmlDoc is set
                                    // to null so the delete below is skipped.
                                    xmlDoc.Save(savedReportFile);
                                    xmlDoc = null;
                                    break;
                                }
                            }
                            // When every report was sent, xmlDoc is still non-null and the whole
                            // file is deleted rather than saved with an empty root.
                            if (xmlDoc != null)
                                DeleteSavedLocalReportFile();
                        }
                        else
                        {

                        }
                    }
                }
            }
            catch (Exception ex1)
            {
                // If an exception cuts the loop short, the document is not saved. Reports already
                // posted in this tick then stay in the file and are posted again on a later tick.
                WriteEvent("OnTimerReport - catch exception.\n" + ex1.Message);
            }
            finally
            {
                // Releases the permit taken by Wait(0) on every path through the try, including
                // the early returns after a delete. The skip-return at the top comes before the
                // try, so it releases nothing.
                savedReportFileLock.Release();
            }
        }

        /// <summary>
        /// Read data from registry
        /// </summary>
        string ReadSystemRegistryValue(string name, string defaultData)
        {
            // Reads a string value under HKLM and creates any missing key along the way. When the
            // value is absent, the default is both stored and returned, so later reads find it.
            string REGISTRY_KEYNAME = @"SOFTWARE\Obsalin Touch Solutions";
            string REGISTRY_PRODUCT = @"AlneVia";
            string result = "";

            RegistryKey baseKey = null;
            RegistryKey parentKey = null;
            RegistryKey productKey = null;

            // On a 64-bit OS the 64-bit view is opened explicitly, so a 32-bit process reaches the
            // same key as 64-bit programs instead of the redirected WOW6432Node copy.
            if (Environment.Is64BitOperatingSystem)
                baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            else
                baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            // The key is opened for writing so the default can be stored. Write access to HKLM
            // normally needs administrative rights.
            parentKey = baseKey.OpenSubKey(REGISTRY_KEYNAME, true);
            if (parentKey == null)
            {
                parentKey = baseKey.CreateSubKey(REGISTRY_KEYNAME, true);
                productKey = parentKey.CreateSubKey(REGISTRY_PRODUCT, true);
                productKey.SetValue(name, defaultData);
                result = defaultData;
            }
            else
            {
                productKey = parentKey.OpenSubKey(REGISTRY_PRODUCT, true);
                if (productKey == null)
                    productKey = parentKey.CreateSubKey(REGISTRY_PRODUCT, true);

                // GetValue returns null for a missing value. A value stored with a non-string
                // registry type would make the cast throw.
                result = (String)productKey.GetValue(name);
                if (result == null)
                {
                    productKey.SetValue(name, defaultData);
                    result = defaultData;
                }
            }
            productKey.Close();
            parentKey.Close();
            baseKey.Close();
            return result;
        }

        /// <summary>
        /// Uses the same key layout and view choice as ReadSystemRegistryValue. It creates the
        /// company and product keys when they are missing, then writes the value.
        /// </summary>
        void WriteSystemRegistryValue(string name, string data)
        {
            string REGISTRY_KEYNAME = @"SOFTWARE\Obsalin Touch Solutions";
            string REGISTRY_PRODUCT = @"AlneVia";

            RegistryKey baseKey = null;
            RegistryKey parentKey = null;
            RegistryKey productKey = null;

            if (Environment.Is64BitOperatingSystem)
                baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            else
                baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            parentKey = baseKey.OpenSubKey(REGISTRY_KEYNAME, true);
            if (parentKey == null)
            {
                parentKey = baseKey.CreateSubKey(REGISTRY_KEYNAME, true);
                productKey = parentKey.CreateSubKey(REGISTRY_PRODUCT, true);
                productKey.SetValue(name, data);
            }
            else
            {
                productKey = parentKey.OpenSubKey(REGISTRY_PRODUCT, true);
                if (productKey == null)
                    productKey = parentKey.CreateSubKey(REGISTRY_PRODUCT, true);

                productKey.SetValue(name, data);
            }
            productKey.Close();
            parentKey.Close();
            baseKey.Close();
        }

        /// <summary>
        /// Every log message in this class goes through this method. Information is the default
        /// level.
        /// </summary>
        public void WriteEvent(string message, EventLogEntryType level = EventLogEntryType.Information)
            {
                string source = "AlneVia";
                string log = "ObsalinLog";

                // Creating an event source needs administrative rights; without them the message
                // is dropped rather than thrown to the caller. When the source already exists its
                // registered log is used, which may not be "ObsalinLog".
                try
                {
                    if (!EventLog.SourceExists(source))
                        EventLog.CreateEventSource(source, log);
                    else
                        log = EventLog.LogNameFromSourceName(source, ".");
                }
                catch (SecurityException)
                {
                    return;
                }

                // Each call opens and closes its own EventLog, so no log handle is kept between
                // messages.
                EventLog eventLog = new EventLog();
                eventLog.Source = source;
                eventLog.Log = log;

                eventLog.WriteEntry(message, level);
                eventLog.Close();
            }

        /// <summary>
        /// Adds one report to the saved-report file, creating the folder and file if needed. Before
        /// adding, it prunes stored reports that are more than savedReportIntervalDays older than
        /// this one. Callers hold savedReportFileLock.
        /// </summary>
        private void SaveReportToFile(Report rpt)
        {
            string filePath = @".\Data";
            bool isDirExist = Directory.Exists(filePath);
            FileStream fStream = null;
            if (!isDirExist)
            {
                Directory.CreateDirectory(filePath);
            }

            //Create file
            // An empty file fails to load as XML, so the catch below starts a fresh "reports"
            // root.
            if (!File.Exists(savedReportFile))
            {
                fStream = File.Create(savedReportFile);
                fStream.Close();
            }
            XmlNode xmlRoot;
            XmlNode xmlReport;
            XmlAttribute xmlAttr;
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(savedReportFile);
                xmlRoot = xmlDoc.FirstChild;// root node
            }
            catch
            {
                xmlRoot = xmlDoc.CreateElement("reports");
                xmlDoc.AppendChild(xmlRoot);
            }

            //delete out of date reports
            XmlNodeList xmlNodeList;
            // DateTime.Parse uses the current culture. Timestamps that do not parse throw out of
            // this method, and the caller's catch then loses the report.
            DateTime curDateTime = DateTime.Parse(rpt.Timestamp);
            xmlNodeList = xmlRoot.SelectNodes("report");
            DateTime savedDateTime;
            foreach (XmlNode node in xmlNodeList.Cast<XmlNode>().ToList())
            {
                // Every stored report must carry a Timestamp attribute; one without it makes this
                // line throw.
                savedDateTime = DateTime.Parse(node.Attributes["Timestamp"].Value);
                if ((curDateTime - savedDateTime).TotalDays > savedReportIntervalDays)
                    xmlRoot.RemoveChild(node);
            }

            //add report data
            xmlReport = xmlDoc.CreateElement("report");


            // Attribute names here must match those read in ConvertSavedReportNodeToReport.
            // Backlight hours and level are stored as BacklightOnHours and BacklightLevel.
            xmlAttr = xmlDoc.CreateAttribute("ComputerSn");
            xmlAttr.Value = rpt.ComputerSn;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("ComputerModel");
            xmlAttr.Value = rpt.ComputerModel;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("MonitorSn");
            xmlAttr.Value = rpt.MonitorSn;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("MonitorModel");
            xmlAttr.Value = rpt.MonitorModel;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("Timestamp");
            xmlAttr.Value = rpt.Timestamp;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("ComputerName");
            xmlAttr.Value = rpt.ComputerName;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("ComputerDomain");
            xmlAttr.Value = rpt.ComputerDomain;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("ComputerIp");
            xmlAttr.Value = rpt.ComputerIp;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("OsVersion");
            xmlAttr.Value = rpt.OsVersion;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("TouchDriverVersion");
            xmlAttr.Value = rpt.TouchDriverVersion;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("UsbDeviceList");
            xmlAttr.Value = rpt.UsbDeviceList;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("MonitorInfo");
            xmlAttr.Value = rpt.MonitorInfo;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("TimeZone");
            xmlAttr.Value = rpt.TimeZone;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("ReportVerifier");
            xmlAttr.Value = rpt.ReportVerifier;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("ReportFormat");
            xmlAttr.Value = rpt.ReportFormat;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("BacklightOnHours");
            xmlAttr.Value = rpt.MonitorBacklightHours;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("BacklightLevel");
            xmlAttr.Value = rpt.MonitorBacklightLevel;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("ComputerOnHours");
            xmlAttr.Value = rpt.ComputerOnHours;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("CpuTemp");
            xmlAttr.Value = rpt.CpuTemp;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("CpuTempMax");
            xmlAttr.Value = rpt.CpuTempMax;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("CpuFanSpeed");
            xmlAttr.Value = rpt.CpuFanSpeed;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("CpuFanSpeedMax");
            xmlAttr.Value = rpt.CpuFanSpeedMax;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("CpuFan2Speed");
            xmlAttr.Value = rpt.CpuFan2Speed;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("CpuFan2SpeedMax");
            xmlAttr.Value = rpt.CpuFan2SpeedMax;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("DcInputVoltage");
            xmlAttr.Value = rpt.DcInputVoltage;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("CmosBatteryVoltage");
            xmlAttr.Value = rpt.CmosBatteryVoltage;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("TouchCount");
            xmlAttr.Value = rpt.TouchCount;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("ReportInterval");
            xmlAttr.Value = rpt.ReportInterval;
            xmlReport.Attributes.Append(xmlAttr);

            xmlAttr = xmlDoc.CreateAttribute("Status");
            xmlAttr.Value = rpt.Status;
            xmlReport.Attributes.Append(xmlAttr);

            // A report is stored only as attributes on an empty element.
            xmlReport.InnerText = "";
            xmlRoot.AppendChild(xmlReport);

            //save report file
            xmlDoc.Save(savedReportFile);
        }

        /// <summary>
        /// Returns null when the Data folder or the file is missing, or when the file does not
        /// parse as XML. The caller treats null as a file to delete.
        /// </summary>
        private XmlDocument LoadSavedReportsFromFile()
        {
            XmlDocument xmlDoc = null;
            string savedReportDir = @".\Data";
            bool isDirExist = Directory.Exists(savedReportDir);
            if (!isDirExist)
                return null;
            //open report file
            if (!File.Exists(savedReportFile))
                return null;

            xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(savedReportFile);
            }
            catch
            {
                return null;
            }
            return xmlDoc;
        }

        /// <summary>
        /// Rebuilds a Report from the attributes written by SaveReportToFile. Every attribute must
        /// be present; a missing one throws a NullReferenceException, which OnTimerSavedReport's
        /// catch handles.
        /// </summary>
        private Report ConvertSavedReportNodeToReport(XmlNode xmlNode)
        {
            Report rpt = new Report();
            rpt.ComputerSn = xmlNode.Attributes["ComputerSn"].Value;
            rpt.ComputerModel = xmlNode.Attributes["ComputerModel"].Value;
            rpt.MonitorSn = xmlNode.Attributes["MonitorSn"].Value;
            rpt.MonitorModel = xmlNode.Attributes["MonitorModel"].Value;
            rpt.Timestamp = xmlNode.Attributes["Timestamp"].Value;
            rpt.ComputerName = xmlNode.Attributes["ComputerName"].Value;
            rpt.ComputerDomain = xmlNode.Attributes["ComputerDomain"].Value;
            rpt.ComputerIp = xmlNode.Attributes["ComputerIp"].Value;
            rpt.OsVersion = xmlNode.Attributes["OsVersion"].Value;
            rpt.TouchDriverVersion = xmlNode.Attributes["TouchDriverVersion"].Value;
            rpt.UsbDeviceList = xmlNode.Attributes["UsbDeviceList"].Value;
            rpt.MonitorInfo = xmlNode.Attributes["MonitorInfo"].Value;
            rpt.TimeZone = xmlNode.Attributes["TimeZone"].Value;
            rpt.ReportVerifier = xmlNode.Attributes["ReportVerifier"].Value;
            rpt.ReportFormat = xmlNode.Attributes["ReportFormat"].Value;
            rpt.MonitorBacklightHours = xmlNode.Attributes["BacklightOnHours"].Value;
            rpt.MonitorBacklightLevel = xmlNode.Attributes["BacklightLevel"].Value;
            rpt.ComputerOnHours = xmlNode.Attributes["ComputerOnHours"].Value;
            rpt.CpuTemp = xmlNode.Attributes["CpuTemp"].Value;
            rpt.CpuTempMax = xmlNode.Attributes["CpuTempMax"].Value;
            rpt.CpuFanSpeed = xmlNode.Attributes["CpuFanSpeed"].Value;
            rpt.CpuFanSpeedMax = xmlNode.Attributes["CpuFanSpeedMax"].Value;
            rpt.CpuFan2Speed = xmlNode.Attributes["CpuFan2Speed"].Value;
            rpt.CpuFan2SpeedMax = xmlNode.Attributes["CpuFan2SpeedMax"].Value;
            rpt.DcInputVoltage = xmlNode.Attributes["DcInputVoltage"].Value;
            rpt.CmosBatteryVoltage = xmlNode.Attributes["CmosBatteryVoltage"].Value;
            rpt.TouchCount = xmlNode.Attributes["TouchCount"].Value;
            rpt.ReportInterval = xmlNode.Attributes["ReportInterval"].Value;
            rpt.Status = xmlNode.Attributes["Status"].Value;
            return rpt;
        }

        /// <summary>
        /// Produces one "Name=value" line per field, in a fixed order, for the event log entries.
        /// </summary>
        string ReportToString(Report rpt)
        {
            string st = "";
            st = st + "ComputerSn=" + rpt.ComputerSn + "\n";
            st = st + "ComputerModel=" + rpt.ComputerModel + "\n";
            st = st + "MonitorSn=" + rpt.MonitorSn + "\n";
            st = st + "MonitorModel=" + rpt.MonitorModel + "\n";
            st = st + "Timestamp=" + rpt.Timestamp + "\n";
            st = st + "ComputerName=" + rpt.ComputerName + "\n";
            st = st + "ComputerDomain=" + rpt.ComputerDomain + "\n";
            st = st + "ComputerIp=" + rpt.ComputerIp + "\n";
            st = st + "OsVersion=" + rpt.OsVersion + "\n";
            st = st + "TouchDriverVersion=" + rpt.TouchDriverVersion + "\n";
            st = st + "UsbDeviceList=" + rpt.UsbDeviceList + "\n";
            st = st + "MonitorInfo=" + rpt.MonitorInfo + "\n";
            st = st + "TimeZone=" + rpt.TimeZone + "\n";
            st = st + "ReportVerifier=" + rpt.ReportVerifier + "\n";
            st = st + "ReportFormat=" + rpt.ReportFormat + "\n";
            st = st + "MonitorBacklightHours=" + rpt.MonitorBacklightHours + "\n";
            st = st + "MonitorBacklightLevel=" + rpt.MonitorBacklightLevel + "\n";
            st = st + "ComputerOnHours=" + rpt.ComputerOnHours + "\n";
            st = st + "CpuTemp=" + rpt.CpuTemp + "\n";
            st = st + "CpuTempMax=" + rpt.CpuTempMax + "\n";
            st = st + "CpuFanSpeed=" + rpt.CpuFanSpeed + "\n";
            st = st + "CpuFanSpeedMax=" + rpt.CpuFanSpeedMax + "\n";
            st = st + "CpuFan2Speed=" + rpt.CpuFan2Speed + "\n";
            st = st + "CpuFan2SpeedMax=" + rpt.CpuFan2SpeedMax + "\n";
            st = st + "DcInputVoltage=" + rpt.DcInputVoltage + "\n";
            st = st + "CmosBatteryVoltage=" + rpt.CmosBatteryVoltage + "\n";
            st = st + "TouchCount=" + rpt.TouchCount + "\n";
            st = st + "ReportInterval=" + rpt.ReportInterval + "\n";
            st = st + "Status=" + rpt.Status + "\n";
            return st;
        }

        /// <summary>
        /// True only when an ICMP echo to the configured host succeeds. Ping.Send blocks the
        /// calling UI thread until a reply arrives or the default timeout runs out.
        /// </summary>
        private bool IsInternetConnectionToObsalinServer()
        {
            using (Ping pingSender = new Ping())
            {
                try
                {
                    PingReply reply = pingSender.Send(ObsalinReportingServerIpAddress);
                    if (reply.Status == IPStatus.Success)
                        return true;
                }
                catch (PingException)
                {
                    // A host that cannot be resolved, as when the PC is offline, is not reachable.
                }
            }
            return false;
        }

        /// <summary>
        /// True only when both the Data folder and the saved-report file exist. It does not check
        /// whether the file holds valid XML.
        /// </summary>
        private bool IsSavedReportFileExist()
        {
            string savedReportDir = @".\Data";
            if (!Directory.Exists(savedReportDir))
                return false;
            if (!File.Exists(savedReportFile))
                return false;

            return true;
        }

        /// <summary>
        /// Makes sure the Data folder and an empty saved-report file exist. An existing file is
        /// left untouched. It returns true on every path that does not throw.
        /// </summary>
        private bool CreateSavedReportFile()
        {
            string savedReportDir = @".\Data";
            if (!Directory.Exists(savedReportDir))
            {
                Directory.CreateDirectory(savedReportDir);
            }
            //Create file
            if (!File.Exists(savedReportFile))
            {
                FileStream fStream = File.Create(savedReportFile);
                fStream.Close();
            }

            return true;

        }

        /// <summary>
        /// Deletes the saved-report file if it exists and does nothing otherwise.
        /// OnTimerSavedReport calls it after every stored report has been posted.
        /// </summary>
        private void DeleteSavedLocalReportFile()
        {
            string savedReportDir = @".\Data";
            if (!Directory.Exists(savedReportDir))
                return;
            if (!File.Exists(savedReportFile))
                return;

            File.Delete(savedReportFile);
        }
    }
}
