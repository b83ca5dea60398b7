/*
 * Holds a flat set of string fields describing a computer, its monitor and sensor readings, and
 * builds and checks a verifier string over them. getReportVerifier joins every field except
 * ReportVerifier with fixed separator characters, hashes the result with SHA-1 and swaps three
 * pairs of hex digits. getDecoratedReportVerifier pads that value with random hex on both sides,
 * and isValidReportVerifier recomputes the value and compares it with the middle of the stored
 * string. All other fields must be final before the verifier is computed, because any later change
 * makes validation fail. The class also screens serial numbers for placeholder values and formats
 * local timestamps.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SyvoLor
{
    ///
    /// data we want included in the report
    ///
    public class Report
    {
        public string ComputerSn { get; set; }

        public string ComputerModel { get; set; }

        public string MonitorSn { get; set; }

        public string MonitorModel { get; set; }

        public string Timestamp { get; set; }

        public string ComputerName { get; set; }

        public string ComputerDomain { get; set; }

        public string ComputerIp { get; set; }

        public string OsVersion { get; set; }

        public string TouchDriverVersion { get; set; }

        public string UsbDeviceList { get; set; }

        public string MonitorInfo { get; set; }

        public string TimeZone { get; set; }

        public string ReportVerifier { get; set; }

        public string ReportFormat { get; set; }

        public string MonitorBacklightHours { get; set; }

        public string MonitorBacklightLevel { get; set; }

        public string ComputerOnHours { get; set; }

        public string CpuTemp { get; set; }

        public string CpuTempMax { get; set; }

        public string CpuFanSpeed { get; set; }

        public string CpuFanSpeedMax { get; set; }

        public string CpuFan2Speed { get; set; }

        public string CpuFan2SpeedMax { get; set; }

        public string DcInputVoltage { get; set; }

        public string CmosBatteryVoltage { get; set; }

        public string TouchCount { get; set; }

        public string ReportInterval { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// Returns the total character count of all 29 string fields, ReportVerifier included, not
        /// an encoded byte size. If any field is null, this throws a NullReferenceException.
        /// </summary>
        public int getSize()
        {
            return ComputerSn.Length +
            ComputerModel.Length +
            MonitorSn.Length +
            MonitorModel.Length +
            Timestamp.Length +
            ComputerName.Length +
            ComputerDomain.Length +
            ComputerIp.Length +
            OsVersion.Length +
            TouchDriverVersion.Length +
            UsbDeviceList.Length +
            MonitorInfo.Length +
            TimeZone.Length +
            ReportVerifier.Length +
            ReportFormat.Length +
            MonitorBacklightHours.Length +
            MonitorBacklightLevel.Length +
            ComputerOnHours.Length +
            CpuTemp.Length +
            CpuTempMax.Length +
            CpuFanSpeed.Length +
            CpuFanSpeedMax.Length +
            CpuFan2Speed.Length +
            CpuFan2SpeedMax.Length +
            DcInputVoltage.Length +
            CmosBatteryVoltage.Length +
            TouchCount.Length +
            ReportInterval.Length +
            Status.Length;
        }

        /// <summary>
        /// Deterministic for a given set of field values, which is what lets isValidReportVerifier
        /// recompute the value and compare it.
        /// </summary>
        public static string getReportVerifier(Report rpt)
        {
            // The field order and the separator after each field are part of the hash input, so
            // changing either invalidates every verifier issued earlier. A null field is
            // concatenated as an empty string. ReportVerifier is left out so that the verifier can
            // be stored in the same object it covers.
            string txt = rpt.CpuTemp + "c"
                + rpt.CpuFan2SpeedMax + "s"
                + rpt.Timestamp + "3"
                + rpt.ComputerName + "Z"
                + rpt.ReportFormat + "Y"
                + rpt.ComputerDomain + "4"
                + rpt.ComputerIp + "5"
                + rpt.TouchDriverVersion + "7"
                + rpt.UsbDeviceList + "n"
                + rpt.MonitorInfo + "W"
                + rpt.MonitorBacklightHours + "9"
                + rpt.ComputerOnHours + "b"
                + rpt.TouchCount + "j"
                + rpt.CmosBatteryVoltage + "h"
                + rpt.CpuTempMax + "d"
                + rpt.MonitorModel + "H"
                + rpt.MonitorSn + "p"
                + rpt.OsVersion + "6"
                + rpt.CpuFanSpeed + "e"
                + rpt.ReportInterval + "k"
                + rpt.ComputerSn + "<REPORT_VERIFIER_SALT>"
                + rpt.CpuFanSpeedMax + "f"
                + rpt.TimeZone + "8"
                + rpt.DcInputVoltage + "g"
                + rpt.CpuFan2Speed + "x"
                + rpt.ComputerModel + "^"
                + rpt.MonitorBacklightLevel + "a"
                + rpt.Status + "&";

            byte[] hashBytes;
            using (SHA1Managed sha1 = new SHA1Managed())
                hashBytes = sha1.ComputeHash(Encoding.UTF8.GetBytes(txt));
            // SHA-1 yields 20 bytes, and "X2" turns each byte into two uppercase hex digits, so
            // the result is always 40 characters.
            string result = string.Concat(hashBytes.Select(b => b.ToString("X2")));

            // Swaps positions 6 and 14, then 0 and 17, then 19 and 3. All of these indexes are
            // below 40, and the same swaps run on both creation and validation.
            char[] shuffled = result.ToCharArray();
            var t = shuffled[6];
            shuffled[6] = shuffled[14];
            shuffled[14] = t;

            t = shuffled[0];
            shuffled[0] = shuffled[17];
            shuffled[17] = t;

            t = shuffled[19];
            shuffled[19] = shuffled[3];
            shuffled[3] = t;
            return new string(shuffled);
        }

        public static string getDecoratedReportVerifier(Report rpt)
        {
            string verifier = getReportVerifier(rpt);
            char[] hex = new char[] {   '0', '1', '2', '3', '4',
                                        '5', '6', '7', '8', '9',
                                        'A', 'B', 'C', 'D', 'E',
                                        'F'};

            // The padding is random on every call and is never checked, so two decorated verifiers
            // for the same report usually differ.
            Random random = new Random();

            char[] r = new char[4];

            // add 4 random hex characters to the beginning of the string
            for (int i = 0; i < 4; i++)
                r[i] = hex[random.Next(0, hex.Length)];

            // The string is now 4 + 40 = 44 characters.
            verifier = new string(r) + verifier;

            // add 4 random hex characters to the end of the string
            for (int i = 0; i < 4; i++)
                r[i] = hex[random.Next(0, hex.Length)];

            // The final length is 48, which is the exact length isValidReportVerifier requires.
            verifier += new string(r);

            return verifier;
        }

        public static bool isValidReportVerifier(Report rpt)
        {
            if (rpt.ReportVerifier == null) return false;
            // Rejects any value that is not exactly 4 padding + 40 hash + 4 padding characters, so
            // Substring(4, 40) cannot go out of range.
            if (rpt.ReportVerifier.Length != 48) return false;
            string temp = getReportVerifier(rpt);
            // The comparison is ordinal and case-sensitive, so a verifier whose hex digits were
            // lowercased will fail.
            if (temp != rpt.ReportVerifier.Substring(4, 40)) return false;
            return true;
        }

        /// <summary>
        /// Rejects null, whitespace-only and very short values, as well as known placeholder
        /// serials.
        /// </summary>
        public static bool isValidComputerSn(string sn)
        {
            string snInCaps;
            if (string.IsNullOrEmpty(sn)) return false;
            if (string.IsNullOrWhiteSpace(sn)) return false;
            // For example, "AB" is rejected here before any placeholder checks run.
            if (sn.Length < 3) return false;

            snInCaps = sn.ToUpper();

            // Contains rejects any serial that embeds these phrases, while the Equals checks below
            // reject only exact matches.
            if (snInCaps.Contains("TO BE FILLED")) return false;
            if (snInCaps.Contains("SYSTEM SERIAL NUMBER")) return false;
            if (snInCaps.Contains("DEFAULT STRING")) return false;
            if (snInCaps.Contains("NOT APPLICABLE")) return false;
            if (snInCaps.Equals("NONE")) return false;
            if (snInCaps.Equals("00000000")) return false;
            if (snInCaps.Equals("123456789")) return false;
            if (snInCaps.Equals("0123456789")) return false;
            if (snInCaps.Equals("OEM")) return false;
            if (snInCaps.Equals("UNKNOWN SYSTEM SERIAL")) return false;
            if (snInCaps.Equals("SYSTEM")) return false;
            if (snInCaps.Equals("............")) return false;
            if (snInCaps.Equals("$(DEFAULT_STRING)")) return false;
            // Compared against the original input rather than the uppercased copy, so only this
            // exact string is rejected.
            if (sn.Equals("ÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿ")) return false;

            return true;
        }

        public static string getTimestamp()
        {
            DateTime localTime = DateTime.Now;
            localTime = localTime.ToLocalTime();
            // Formats the time on a 24-hour clock with milliseconds and no time zone offset.
            return localTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }
    }
}
