/*
 * Tests ObsalinApi's REST calls end to end. The constructor starts ReportServer.exe under Mono on
 * a free local port and waits for its startup line, and Dispose kills it, so each test sees an
 * empty store. ReportAt backdates this PC's report and signs it again so the server accepts it.
 * Counts collects the total reports, the computer count and one computer's recent reports.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SyvoLor;
using TelveTia;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ObsalinApi's REST calls against the reporting server's stand-in, started anew for each test.
    /// </summary>
    public class ReportServerTests : IDisposable
    {
        private readonly Process server;
        private readonly string url;

        public ReportServerTests()
        {
            url = FreeUrl();
            string exe = Path.Combine(Path.GetDirectoryName(typeof(ReportServerTests).Assembly.Location), "ReportServer.exe");
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + url)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Reading the first line blocks until the server says it is listening, so no request
            // goes out before HttpListener has started.
            Assert.StartsWith("ReportServer listening", server.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            // Killing the process drops every stored report, since the server keeps them only in
            // memory.
            server.Kill();
            server.WaitForExit();
            server.Dispose();
        }

        /// <summary>
        /// Port 0 makes the OS pick a free port, and stopping the probe frees it for the server;
        /// the last test also uses it as a URL where nothing listens.
        /// </summary>
        private static string FreeUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://localhost:" + port + "/";
        }

        /// <summary>
        /// The timestamp uses the format the server parses, and the verifier is rebuilt because the
        /// server refuses a report whose verifier no longer matches its fields.
        /// </summary>
        private static Report ReportAt(string computerSn, double hoursAgo)
        {
            Report rpt = ObsalinApi.getReport();
            rpt.ComputerSn = computerSn;
            rpt.Timestamp = DateTime.Now.AddHours(-hoursAgo).ToString("yyyy-MM-dd HH:mm:ss.fff");
            rpt.ReportVerifier = Report.getDecoratedReportVerifier(rpt);
            return rpt;
        }

        /// <summary>
        /// The total is copied before GetComputerReportCount overwrites m_nReportCount, giving {
        /// total reports, computers, this computer's reports in the last hours }.
        /// </summary>
        private async Task<int[]> Counts(string computerSn, int hours)
        {
            await ObsalinApi.ClientGetDbReportCount(url);
            int reports = ObsalinApi.m_nReportCount;
            await ObsalinApi.ClientGetDbComputerCount(url);
            await ObsalinApi.GetComputerReportCount(url, computerSn, hours);
            return new[] { reports, ObsalinApi.m_nComputerCount, ObsalinApi.m_nReportCount };
        }

        [Fact]
        public async Task PostedReportShowsInTheCountsAndTheLastHours()
        {
            Report rpt = ObsalinApi.getReport();
            Assert.True(await ObsalinApi.Post(url, rpt));

            // One report, one computer, and that computer's one report within the hour.
            Assert.Equal(new[] { 1, 1, 1 }, await Counts(rpt.ComputerSn, 1));
            await ObsalinApi.ClientGetAllReportsFromLastHours(url, 1);
            Assert.Equal(rpt.ReportVerifier, ObsalinApi.GetComputerList().Single().ReportVerifier);
            await ObsalinApi.ClientGetComputerReportsFromLastHours(url, rpt.ComputerSn, 1);
            Report back = ObsalinApi.GetComputerList().Single();
            Assert.All(typeof(Report).GetProperties(), p => Assert.Equal(p.GetValue(rpt), p.GetValue(back)));
        }

        [Fact]
        public async Task ComputerListsGiveEachComputersFirstOrNewestReport()
        {
            Report now = ObsalinApi.getReport();
            Report first = ReportAt(now.ComputerSn, 30);
            Report other = ReportAt("OTHER-PC-01", 2);
            // first is 30 hours old, now is current and other is 2 hours old; sorting by serial
            // keeps the comparisons independent of the server's grouping order.
            foreach (Report r in new[] { first, now, other }) await ObsalinApi.Post(url, r);

            await ObsalinApi.GetAllComputers(url, true);
            Assert.Equal(new[] { first.ReportVerifier, other.ReportVerifier },
                ObsalinApi.GetAllComputers().OrderBy(r => r.ComputerSn).Select(r => r.ReportVerifier));
            await ObsalinApi.GetAllComputers(url, false);
            Assert.Equal(new[] { now.ReportVerifier, other.ReportVerifier },
                ObsalinApi.GetAllComputers().OrderBy(r => r.ComputerSn).Select(r => r.ReportVerifier));
        }

        [Fact]
        public async Task LastHoursLeaveOutOlderReports()
        {
            Report now = ObsalinApi.getReport();
            Report old = ReportAt(now.ComputerSn, 5);
            Report otherOld = ReportAt("OTHER-PC-01", 5);
            foreach (Report r in new[] { old, now, otherOld }) await ObsalinApi.Post(url, r);

            // Within 4 hours: 3 reports and 2 computers in all, but only this PC's current report,
            // as the 5-hour-old one is left out; widening to 6 hours counts both.
            Assert.Equal(new[] { 3, 2, 1 }, await Counts(now.ComputerSn, 4));
            Assert.Equal(2, (await Counts(now.ComputerSn, 6))[2]);
            await ObsalinApi.ClientGetAllReportsFromLastHours(url, 4);
            // Both 5-hour-old reports fall outside 4 hours, so only now remains.
            Assert.Equal(now.ReportVerifier, ObsalinApi.GetComputerList().Single().ReportVerifier);
            await ObsalinApi.ClientGetComputerReportsFromLastHours(url, now.ComputerSn, 6);
            Assert.Equal(2, ObsalinApi.GetComputerList().Count);
        }

        [Fact]
        public async Task PutReplacesAndTheDeletesRemove()
        {
            Report rpt = ObsalinApi.getReport();
            await ObsalinApi.Post(url, rpt);
            // PUT replaces the stored report with the same serial and verifier, so the
            // newest-report list then shows Status 1.
            rpt.Status = ((int)ReportStatus.IgnoreComputerAlerts).ToString();
            await ObsalinApi.Put(url, rpt);
            await ObsalinApi.GetAllComputers(url, false);
            Assert.Equal("1", ObsalinApi.GetAllComputers().Single().Status);

            await ObsalinApi.DeleteOneReport(url, rpt.ComputerSn, rpt.ReportVerifier);
            // After the single report is deleted the computer is still counted; DeleteComputer
            // then removes it too.
            Assert.Equal(new[] { 0, 1, 0 }, await Counts(rpt.ComputerSn, 1));
            await ObsalinApi.DeleteComputer(url, rpt.ComputerSn);
            Assert.Equal(new[] { 0, 0, 0 }, await Counts(rpt.ComputerSn, 1));
        }

        [Fact]
        public async Task ReportChangedAfterSigningIsRefused()
        {
            Report rpt = ObsalinApi.getReport();
            // Changing TouchCount after getReport signed the report makes its verifier fail, so
            // the server refuses it and stores nothing.
            rpt.TouchCount += "1";
            await ObsalinApi.Post(url, rpt);
            Assert.Equal(new[] { 0, 0, 0 }, await Counts(rpt.ComputerSn, 1));
        }

        [Fact]
        public async Task PostWithNoServerReturnsFalseWithoutThrowing()
        {
            // Nothing listens on the freshly freed port, so Post must report the failure by
            // returning false.
            Assert.False(await ObsalinApi.Post(FreeUrl(), ObsalinApi.getReport()));
        }
    }
}
