using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace talverex.Tests
{
    /// <summary>Network state through the wininet stand-in, URLs through the stand-in browser of stubs/bin.</summary>
    public class BrowserTests
    {
        /// <summary>
        /// Climbs four folders up from the test output folder to reach the stubs tree, which holds
        /// bin and data.
        /// </summary>
        internal static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));

        [Fact]
        public void GetNetConStatusAgreesWithTheInterfaces()
        {
            // A network counts as up when some non-loopback interface is not Down and has a
            // unicast address. GetNetConStatus must then answer 0, and 1 otherwise.
            bool lan = NetworkInterface.GetAllNetworkInterfaces().Any(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && n.OperationalStatus != OperationalStatus.Down && n.GetIPProperties().UnicastAddresses.Count > 0);
            Assert.Equal(lan ? 0 : 1, MYSQL.GetNetConStatus());
        }

        /// <summary>The name of the stand-in browser that recorded url.</summary>
        static string OpenedWith(string url)
        {
            string opened = Path.Combine(Stubs, "data/opened-urls.txt");
            // Polls 50 times, 100 ms apart, which is about five seconds, and returns the first
            // word of the matching line. It gives null if the URL never shows up.
            for (int i = 0; i < 50; i++, Thread.Sleep(100))
            {
                string line = File.Exists(opened) ? File.ReadLines(opened).FirstOrDefault(l => l.EndsWith(" " + url)) : null;
                if (line != null) return line.Split(' ')[0];
            }
            return null;
        }

        [Fact]
        public void OpenUrlStartsInternetExplorer()
        {
            string url = "http://127.0.0.1/" + Guid.NewGuid();
            new MYSQL().OpenUrl(url);
            Assert.Equal("iexplore.exe", OpenedWith(url));
        }

        [Fact]
        public void OpenDefaultBrowserUrlUsesTheRegisteredBrowserElseExplorer()
        {
            string registered = "http://127.0.0.1/" + Guid.NewGuid(), unregistered = "http://127.0.0.1/" + Guid.NewGuid();
            bool failed = false;
            // a failure shows a box titled "提示"
            using (NoticeTests.CloseAfter(5000, "提示", found => failed |= found))
            {
                MYSQL.OpenDefaultBrowserUrl(unregistered);
            }
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"http\shell\open\command"))
            {
                key.SetValue("", "\"" + Path.Combine(Stubs, "bin/iexplore.exe") + "\" %1");
            }
            try
            {
                using (NoticeTests.CloseAfter(5000, "提示", found => failed |= found))
                {
                    MYSQL.OpenDefaultBrowserUrl(registered);
                }
            }
            finally
            {
                // The finally deletes the whole http key even when the call throws, so later runs
                // again start with no handler registered.
                Registry.ClassesRoot.DeleteSubKeyTree("http");
            }
            Assert.False(failed);
            Assert.Equal("iexplore.exe", OpenedWith(registered));
            Assert.Equal("explorer.exe", OpenedWith(unregistered));
        }
    }
}
