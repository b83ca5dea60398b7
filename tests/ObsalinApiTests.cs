/*
 * Checks ObsalinApi's readings against the simulated devices. Each test sets the variables the
 * simulated libraries read through an EnvironmentScope that is disposed at the test's end, then
 * calls ObsalinApi. EApiLibrariesInitialize's status picks the path: with 0 the readings come from
 * EApi and the EC. With an error status they come from the video library, WMI and
 * OpenHardwareMonitor. Maxima live in static fields, so they are reset before a report is read.
 */
using System.Linq;
using SyvoLor;
using TelveTia;
using Xunit;

namespace Tests
{
    public class ObsalinApiTests
    {
        /// <summary>
        /// Fed to EAPI_INIT_STATUS to force the fallback path; EApiLibrariesInitialize returns it
        /// unchanged, as the fallback test asserts.
        /// </summary>
        private const uint EAPI_STATUS_ERROR = 0xFFFFF0FF;

        /// <summary>
        /// The maxima persist across calls and tests, so a value left by an earlier test would win;
        /// -1 lies below every reading used here, so the first reading becomes the maximum.
        /// </summary>
        private static void ResetMaxima()
        {
            ObsalinApi.CpuTempuratureMax = -1;
            ObsalinApi.CpuFanSpeedMax = -1;
            ObsalinApi.CpuFan2SpeedMax = -1;
        }

        [Fact]
        public void WithoutEapiCpuTempIsTheHighestOpenHardwareMonitorSensorRounded()
        {
            using (var env = new EnvironmentScope().Set("EAPI_INIT_STATUS", EAPI_STATUS_ERROR.ToString())
                .Set("OHM_CPU_TEMP1", "41.2").Set("OHM_CPU_TEMP2", "52.6"))
            {
                ObsalinApi.EApiLibrariesInitialize();
                ResetMaxima();
                Assert.Equal(0u, ObsalinApi.OpenHwMonitorLibrariesInitialize());
                try
                {
                    // Of 41.2 and 52.6 the higher wins and rounds to 53, and the maximum starts
                    // from that first reading.
                    Assert.Equal(53, ObsalinApi.getCpuTemp());
                    Assert.Equal(53, ObsalinApi.getCpuTempMax());

                    env.Set("OHM_CPU_TEMP2", "44.4");
                    // With sensor 2 at 44.4 the current value follows it down to 44, while the
                    // maximum keeps 53.
                    Assert.Equal(44, ObsalinApi.getCpuTemp());
                    Assert.Equal(53, ObsalinApi.getCpuTempMax());
                }
                finally
                {
                    // Done in finally so the monitor is closed even when an assertion fails.
                    ObsalinApi.OpenHwMonitorLibrariesUnInitialize();
                }
            }
        }

        [Fact]
        public void BoardPathFillsTheReportFromEapiAndTheEc()
        {
            using (var env = new EnvironmentScope().Set("EAPI_INIT_STATUS", "0").Set("EAPI_CPU_TEMP", "3282")
                .Set("EAPI_BACKLIGHT", "128").Set("ECIO_PANEL_ON_TIME", "10:30")
                .Set("EAPI_FAN_CPU", "2450").Set("EAPI_FAN_CPU2", "1875")
                .Set("EAPI_VOLTAGE_12V", "12340").Set("EAPI_VOLTAGE_VBAT", "3010"))
            {
                Assert.Equal(0u, ObsalinApi.EApiLibrariesInitialize());
                ResetMaxima();
                Report rpt = ObsalinApi.getReport();

                // On the board path every Report property gets a value, none left null.
                Assert.All(typeof(Report).GetProperties(), p => Assert.False(p.GetValue(rpt) == null, p.Name + " is null"));
                // The raw board values map as the test expects: 3282 gives 55, backlight 128 gives
                // 50, the EC's 10:30 gives 630, and 12340 and 3010 give 12.3 and 3.0.
                Assert.Equal("55", rpt.CpuTemp);
                Assert.Equal("55", rpt.CpuTempMax);
                Assert.Equal("50", rpt.MonitorBacklightLevel);
                Assert.Equal("630", rpt.MonitorBacklightHours);
                Assert.Equal(new[] { "2450", "2450", "1875", "1875" },
                    new[] { rpt.CpuFanSpeed, rpt.CpuFanSpeedMax, rpt.CpuFan2Speed, rpt.CpuFan2SpeedMax });
                Assert.Equal("12.3", rpt.DcInputVoltage);
                Assert.Equal("3.0", rpt.CmosBatteryVoltage);
                Assert.True(Report.isValidReportVerifier(rpt));

                // An EC string without a colon is no reading.
                env.Set("ECIO_PANEL_ON_TIME", "630");
                Assert.Equal("-1", ObsalinApi.getMonitorBacklightHours());

                // A library that was set up already counts as success.
                env.Set("EAPI_INIT_STATUS", "0xFFFFFFFE");
                Assert.Equal(0u, ObsalinApi.EApiLibrariesInitialize());
            }
        }

        [Fact]
        public void FailedEapiInitFallsBackToTheVideoLibraryAndOpenHardwareMonitor()
        {
            using (new EnvironmentScope().Set("EAPI_INIT_STATUS", EAPI_STATUS_ERROR.ToString())
                .Set("OBSALIN_BACKLIGHT_ON_HOURS", "4321").Set("OBSALIN_MONITOR_BRIGHTNESS", "65")
                .Set("OHM_CPU_TEMP1", "39").Set("OHM_CPU_TEMP2", "38")
                .Set("OHM_FAN1", "1500").Set("OHM_FAN2", "1320").Set("OHM_12V", "11.9").Set("OHM_VBAT", "3.2"))
            {
                // The error status comes back unchanged, so backlight hours and level come from
                // the OBSALIN_ variables and the temperature, fans and voltages from the OHM_
                // sensors.
                Assert.Equal(EAPI_STATUS_ERROR, ObsalinApi.EApiLibrariesInitialize());
                ResetMaxima();
                Report rpt = ObsalinApi.getReport();

                Assert.Equal("4321", rpt.MonitorBacklightHours);
                Assert.Equal("65", rpt.MonitorBacklightLevel);
                // The higher of the two cores, 39 over 38.
                Assert.Equal("39", rpt.CpuTemp);
                Assert.Equal(new[] { "1500", "1500", "1320", "1320" },
                    new[] { rpt.CpuFanSpeed, rpt.CpuFanSpeedMax, rpt.CpuFan2Speed, rpt.CpuFan2SpeedMax });
                Assert.Equal("11.9", rpt.DcInputVoltage);
                Assert.Equal("3.2", rpt.CmosBatteryVoltage);
                Assert.True(Report.isValidReportVerifier(rpt));
            }
        }

        [Fact]
        public void BacklightLevelFallsBackToWmiWhenNoMonitorAnswers()
        {
            using (var env = new EnvironmentScope().Set("EAPI_INIT_STATUS", EAPI_STATUS_ERROR.ToString())
                .Set("OBSALIN_MONITOR_COUNT", "0"))
            {
                ObsalinApi.EApiLibrariesInitialize();
                // No monitor answers, and WmiMonitorBrightness has no instance while its variable
                // is unset, so the level is -1; once the variable is set, the WMI value is used.
                Assert.Equal("-1", ObsalinApi.getMonitorBacklightLevel());
                env.Set("WMI_MONITOR_BRIGHTNESS", "70");
                Assert.Equal("70", ObsalinApi.getMonitorBacklightLevel());
            }
        }

        [Fact]
        public void TouchCountSumsTheScreensAndResets()
        {
            using (var env = new EnvironmentScope().Set("OBSALIN_SCREEN_COUNT", "2")
                .Set("OBSALIN_TOUCH_COUNT_0", "100").Set("OBSALIN_TOUCH_COUNT_1", "250"))
            {
                // 100 + 250 = 350 over the two screens; a reset to 0 succeeds and the sum then
                // reads 0.
                Assert.Equal(350, ObsalinApi.getTouchCount());
                Assert.True(ObsalinApi.setTouchCount(0));
                Assert.Equal(0, ObsalinApi.getTouchCount());

                env.Set("OBSALIN_SCREEN_COUNT", "0");
                // No screens means no reading: -1 rather than a sum of 0, and the reset reports
                // failure.
                Assert.Equal(-1, ObsalinApi.getTouchCount());
                Assert.False(ObsalinApi.setTouchCount(0));
            }
        }

        [Fact]
        public void UsbDeviceListIsShortenedAndMarksAnEmulatedTouchController()
        {
            const string devices = @"USB\VID_04E7&PID_0020&REV_0100&MI_00;USB\VID_0424&PID_2514&REV_0B53";
            using (var env = new EnvironmentScope().Set("OBSALIN_USB_DEVICES", devices).Set("OBSALIN_EMULATION_MODE", "0"))
            {
                // Each ID is cut to VID:PID, then Rev and MI without their underscores, still
                // joined by semicolons.
                Assert.Equal("04E7:0020 Rev0100 MI00;0424:2514 Rev0B53", ObsalinApi.getUsbDeviceList());

                env.Set("OBSALIN_EMULATION_MODE", "1");
                // In emulation mode the 04E7 touch controller's PID shows as 0028 with a star,
                // whether it was reported as 0020 or 0027.
                Assert.Equal("04E7:0028* Rev0100 MI00;0424:2514 Rev0B53", ObsalinApi.getUsbDeviceList());

                env.Set("OBSALIN_USB_DEVICES", devices.Replace("PID_0020", "PID_0027"));
                Assert.Equal("04E7:0028* Rev0100 MI00;0424:2514 Rev0B53", ObsalinApi.getUsbDeviceList());
            }
        }

        [Fact]
        public void ComputerSnFallsBackToTheProcessorIdForAPlaceholderBiosSerial()
        {
            using (var env = new EnvironmentScope().Set("WMI_BIOS_SERIAL", "To be filled by O.E.M.")
                .Set("WMI_PROCESSOR_ID", "BFEBFBFF000A0671"))
            {
                // The placeholder BIOS serial is passed over for the processor ID; a real serial
                // is used as it stands.
                Assert.Equal("BFEBFBFF000A0671", ObsalinApi.getComputerSn());
                env.Set("WMI_BIOS_SERIAL", "5CD9876ABC");
                Assert.Equal("5CD9876ABC", ObsalinApi.getComputerSn());
            }
        }
    }
}
