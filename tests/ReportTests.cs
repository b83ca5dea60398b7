/*
 * Tests Report's verifier and serial checks. A helper fills in a report and signs it with
 * getDecoratedReportVerifier. The tests check that isValidReportVerifier accepts the signed report
 * and rejects one with a changed field, a shortened verifier or a null verifier. They also check
 * that the verifier's characters at places 3 and 19 can differ, and that isValidComputerSn rejects
 * placeholder serials.
 */
using System.Linq;
using SyvoLor;
using Xunit;

namespace Tests
{
    public class ReportTests
    {
        private static Report SignedReport()
        {
            var rpt = new Report
            {
                ComputerSn = "5CD1234XYZ", MonitorSn = "OTS2314A0042", Timestamp = "2026-12-13 08:15:00.000",
                CpuTemp = "48", TouchCount = "15000", DcInputVoltage = "12.1", Status = "0"
            };
            // The verifier is set last because changing a field such as TouchCount after signing
            // makes validation fail.
            rpt.ReportVerifier = Report.getDecoratedReportVerifier(rpt);
            return rpt;
        }

        [Fact]
        public void SignedReportPassesUntilAFieldOrTheVerifierLengthChanges()
        {
            Report rpt = SignedReport();
            Assert.Equal(48, rpt.ReportVerifier.Length);
            Assert.True(Report.isValidReportVerifier(rpt));

            rpt.TouchCount = "15001";
            Assert.False(Report.isValidReportVerifier(rpt));

            // A fresh signed report is built because the previous one was altered.
            rpt = SignedReport();
            rpt.ReportVerifier = rpt.ReportVerifier.Substring(1);
            Assert.False(Report.isValidReportVerifier(rpt));
            rpt.ReportVerifier = null;
            Assert.False(Report.isValidReportVerifier(rpt));
        }

        [Fact]
        public void VerifierKeepsEveryCharacterOfTheHash()
        {
            // The shuffle swaps characters of the hash; a swap that copies one over the other
            // would make places 3 and 19 equal in every verifier.
            Report rpt = SignedReport();
            // The test passes if at least one of the 16 TouchCount values gives different
            // characters at places 3 and 19.
            Assert.Contains(Enumerable.Range(0, 16), i =>
            {
                rpt.TouchCount = i.ToString();
                string verifier = Report.getReportVerifier(rpt);
                return verifier[3] != verifier[19];
            });
        }

        [Fact]
        public void ComputerSnRefusesPlaceholdersAndTakesARealSerial()
        {
            string[] placeholders =
            {
                null, "", "   ", "AB", "To be filled by O.E.M.", "System Serial Number", "Default string",
                "Not Applicable", "none", "00000000", "123456789", "0123456789", "OEM",
                "Unknown System Serial", "System", "............", "$(DEFAULT_STRING)", new string('ÿ', 33)
            };
            foreach (string sn in placeholders)
                Assert.False(Report.isValidComputerSn(sn), "accepted: " + sn);
            Assert.True(Report.isValidComputerSn("5CD1234XYZ"));
        }
    }
}
