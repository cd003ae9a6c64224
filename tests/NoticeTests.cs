using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace talverex.Tests
{
    /// <summary>XXTZ through the SMS gateway stand-in, and the boxes it shows.</summary>
    public class NoticeTests
    {
        static readonly string Outbox = Path.Combine(BrowserTests.Stubs, "data/sms-outbox.txt");

        public NoticeTests()
        {
            // Loads Conn01 and Conn02 fresh, undoing any earlier test that set Conn02 to 0.
            new Start().Dispose();
        }

        /// <summary>After ms, closes the box titled title; found tells whether it was still open.</summary>
        internal static Timer CloseAfter(int ms, string title, Action<bool> found)
        {
            Timer timer = new Timer { Interval = ms };
            timer.Tick += (s, e) =>
            {
                // This is a one-shot timer: it stops itself before looking. It posts WM_CLOSE only
                // if a window with that title exists, and reports whether one did.
                timer.Stop();
                IntPtr box = MYSQL.FindWindow(null, title);
                if (box != IntPtr.Zero) MYSQL.PostMessage(box, MYSQL.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                found(box != IntPtr.Zero);
            };
            timer.Start();
            return timer;
        }

        static bool Sent(string message)
        {
            // A sent message appears in the outbox after a tab and ends a line.
            return File.Exists(Outbox) && File.ReadAllText(Outbox).Contains("\t" + message + "\n");
        }

        [Fact]
        public void XXTZSendsAndItsBoxClosesItself()
        {
            string message = "通知 " + Guid.NewGuid();
            Stopwatch watch = Stopwatch.StartNew();
            using (CloseAfter(10000, "提示", found => { }))
            {
                MYSQL.XXTZ("13800138000", message);
            }
            // The 提示 box must close on its own within 2.5 to 9 seconds, before the 10 second
            // backstop would close it.
            Assert.InRange(watch.ElapsedMilliseconds, 2500, 9000);
            Assert.True(Sent(message));
        }

        [Fact]
        public void XXTZToABadNumberSendsNothingAndItsBoxStays()
        {
            string message = "通知 " + Guid.NewGuid();
            bool open = false;
            // For a bad number, the 信息发送提示 box must still be open when the timer fires at 4.5
            // seconds.
            using (CloseAfter(4500, "信息发送提示", found => open = found))
            {
                MYSQL.XXTZ("12345", message);
            }
            Assert.True(open);
            Assert.False(Sent(message));
        }

        [Fact]
        public void XXTZWithNoHostShowsTheError()
        {
            string message = "通知 " + Guid.NewGuid();
            bool open = false;
            // With Conn02 at 0, XXTZ is expected to show a 提示 box and send nothing.
            MYSQL.Conn02 = 0;
            using (CloseAfter(500, "提示", found => open = found))
            {
                MYSQL.XXTZ("13800138000", message);
            }
            Assert.True(open);
            Assert.False(Sent(message));
        }
    }
}
