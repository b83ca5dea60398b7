using System;
using System.IO;
using System.Linq;
using TelveTia;
using Xunit;

namespace Tests
{
    public class LogTests
    {
        [Fact]
        public void InfoGoesToTheFileOfItsDayWithLevelAndTimestamp()
        {
            DateTime before = DateTime.Now;
            Log.init(false);
            try
            {
                Log.i("report {0} sent", 7);
            }
            finally
            {
                Log.init(true);
            }
            DateTime after = DateTime.Now;

            // writeLog names the file after the app and the local date.
            string path = new[] { before, after }
                .Select(t => Path.Combine(Directory.GetCurrentDirectory(),
                    AppDomain.CurrentDomain.FriendlyName + t.ToString("yyyyMMdd") + ".log"))
                .First(File.Exists);
            string line = File.ReadAllLines(path).Last();
            File.Delete(path);

            Assert.Matches(@"^INFO \d{8} \d{2}:\d{2}:\d{2}\.\d{3}: report 7 sent$", line);
            DateTime stamp = DateTime.ParseExact(line.Substring(5, 21), "yyyyMMdd HH:mm:ss.fff", null);
            Assert.InRange(stamp, before.AddMilliseconds(-1), after);
        }

        [Fact]
        public void EventLogWithoutTheRightsToRegisterTheSourceDoesNotThrow()
        {
            // Mono registers a source by setting its log folder's permissions with chmod; when it
            // cannot, it throws the SecurityException that Windows gives a process without
            // administrative rights.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                using (new EnvironmentScope().Set("MONO_EVENTLOG_TYPE", "local:" + folder).Set("PATH", ""))
                    Log.w("server {0} not answering", "localhost");
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
