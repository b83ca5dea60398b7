/*
 * Drives ObsalinApi end to end against the server whose URL getObsalinReportingServerUrl gives. It
 * initializes the EApi libraries, then builds this PC's report and prints it. It posts the report,
 * reads it back through the computer lists and last-hours queries, puts it again, deletes it and
 * its computer, and uninitializes. Results of the list and count calls are read from ObsalinApi's
 * static members after each call is awaited.
 */
using System;
using System.Threading.Tasks;
using SyvoLor;
using TelveTia;

namespace Example
{
    /// <summary>
    /// The start of TelveTia and SyvoLor: reads this PC into a report, sends it to the reporting
    /// server named in App.config, reads it back, and removes it again.
    /// </summary>
    class Program
    {
        static void Main()
        {
            // Main is synchronous, so it blocks on Run; an exception inside Run reaches here
            // wrapped in an AggregateException.
            Run().Wait();
        }

        static async Task Run()
        {
            string url = ObsalinApi.getObsalinReportingServerUrl();
            Console.WriteLine("Reporting server: " + url);
            Console.WriteLine("EApiLibrariesInitialize: 0x{0:X}", ObsalinApi.EApiLibrariesInitialize());

            Report rpt = ObsalinApi.getReport();
            Console.WriteLine("Report:");
            foreach (var property in typeof(Report).GetProperties())
                Console.WriteLine("  {0} = {1}", property.Name, property.GetValue(rpt));
            Console.WriteLine("Valid verifier: " + Report.isValidReportVerifier(rpt));

            await ObsalinApi.Post(url, rpt);
            await PrintCounts(url, rpt, "Post");

            // false asks for each computer's newest report and true for its first; the
            // parameterless GetAllComputers() then reads the stored list.
            await ObsalinApi.GetAllComputers(url, false);
            PrintReports("Computers, newest report", ObsalinApi.GetAllComputers());
            await ObsalinApi.GetAllComputers(url, true);
            PrintReports("Computers, first report", ObsalinApi.GetAllComputers());
            // Both last-hours queries leave their list where GetComputerList() reads it, so each
            // is printed before the next query replaces it.
            await ObsalinApi.ClientGetAllReportsFromLastHours(url, 24);
            PrintReports("Reports of the last 24 hours", ObsalinApi.GetComputerList());
            await ObsalinApi.ClientGetComputerReportsFromLastHours(url, rpt.ComputerSn, 24);
            PrintReports("Reports of " + rpt.ComputerSn + " in the last 24 hours", ObsalinApi.GetComputerList());

            await ObsalinApi.Put(url, rpt);
            Console.WriteLine("Put the report back.");

            // Deleting the single report still leaves the computer counted (on a fresh server:
            // reports 0, computers 1); DeleteComputer then removes the computer as well.
            await ObsalinApi.DeleteOneReport(url, rpt.ComputerSn, rpt.ReportVerifier);
            await PrintCounts(url, rpt, "DeleteOneReport");
            await ObsalinApi.DeleteComputer(url, rpt.ComputerSn);
            await PrintCounts(url, rpt, "DeleteComputer");

            ObsalinApi.EApiLibrariesUnInitialize();
        }

        static async Task PrintCounts(string url, Report rpt, string after)
        {
            await ObsalinApi.ClientGetDbReportCount(url);
            Console.Write("After {0}: reports {1}", after, ObsalinApi.m_nReportCount);
            await ObsalinApi.ClientGetDbComputerCount(url);
            Console.Write(", computers {0}", ObsalinApi.m_nComputerCount);
            // This count lands in the same m_nReportCount as the database total, which is why the
            // total is written out first.
            await ObsalinApi.GetComputerReportCount(url, rpt.ComputerSn, 24);
            Console.WriteLine(", reports of {0} in the last 24 hours {1}", rpt.ComputerSn, ObsalinApi.m_nReportCount);
        }

        static void PrintReports(string title, System.Collections.Generic.List<Report> reports)
        {
            Console.WriteLine("{0}: {1}", title, reports.Count);
            foreach (Report r in reports)
                Console.WriteLine("  {0} {1} {2}", r.ComputerSn, r.Timestamp, r.ReportVerifier);
        }
    }
}
