/*
 * Puts the repository's stubs/browser folder first on PATH and sets BROWSER_LOG to a temporary
 * file, so VisitWebsite starts the program there, which is expected to log the URL it receives.
 * The URL carries a query with "&" to check that it arrives whole, as one line.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace BelroFen.Common.Tests
{
    public class WebHelperTests
    {
        [Fact]
        public void VisitWebsiteReachesTheBrowser()
        {
            // The folder lies five levels above the test assembly's folder.
            string browser = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(WebHelperTests).Assembly.Location), "../../../../../stubs/browser"));
            string log = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("PATH", browser + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("BROWSER_LOG", log);
            const string url = "http://127.0.0.1:8000/page?a=1&b=two";

            WebHelper.VisitWebsite(url);

            // Polls up to 100 times at 50 ms, about five seconds, for the log to fill, then waits
            // 100 ms more for writing to finish.
            for (int i = 0; i < 100 && new FileInfo(log).Length == 0; i++)
            {
                Thread.Sleep(50);
            }
            Thread.Sleep(100);
            Assert.Equal(new[] { url }, File.ReadAllLines(log));
        }
    }
}
