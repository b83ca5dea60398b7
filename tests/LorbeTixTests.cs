/*
 * Runs the built LorbeTix.exe under Mono with /u and checks that it stops at once with exit code 1
 * and the Windows 10 notice on standard output.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class LorbeTixTests
    {
        [Fact]
        public void StopsOnAnOsOlderThanWindows10()
        {
            // Mono reports the Linux kernel's version (6.x), which LorbeTix takes for an old Windows.
            string exe = Path.Combine(Path.GetDirectoryName(typeof(LorbeTixTests).Assembly.Location), "LorbeTix.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" /u")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process lorbeTix = Process.Start(start))
            {
                // Output is read to its end before WaitForExit, so a full pipe cannot keep the
                // child blocked while the test waits for it.
                string output = lorbeTix.StandardOutput.ReadToEnd();
                lorbeTix.WaitForExit();
                Assert.Equal(1, lorbeTix.ExitCode);
                Assert.Contains("Only Windows 10 or newer is supported", output);
            }
        }
    }
}
