/*
 * Runs the MYSQL form helpers on a single UI thread: settings loading, SHA-1 hex, the
 * working-hours flag, grid layout, clearing inputs and window animation. The animation is checked
 * by sampling one screen pixel.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Windows Forms under Mono wants one UI thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace talverex.Tests
{
    /// <summary>
    /// These tests share MYSQL's static fields and the real screen, so they rely on the serial run
    /// set on the assembly.
    /// </summary>
    public class FormTests
    {
        [Fact]
        public void StartLoadsTheSettings()
        {
            // Clearing both fields first means the assertions can only pass if Start set them.
            MYSQL.Conn01 = null;
            MYSQL.Conn02 = 0;
            using (new Start())
            {
                Assert.StartsWith("Server=127.0.0.1,1433;Database=talverex;", MYSQL.Conn01);
                Assert.Equal(1, MYSQL.Conn02);
            }
        }

        [Fact]
        public void StringToSHA1HashGivesLowercaseHex()
        {
            // This is the standard SHA-1 digest of abc, in lowercase hex with no separators.
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", MYSQL.StringToSHA1Hash("abc"));
            // Under an ASCII encoding both two-character strings would become ??, giving equal
            // hashes; this assertion rules that out.
            Assert.NotEqual(MYSQL.StringToSHA1Hash("密码"), MYSQL.StringToSHA1Hash("啊啊"));
        }

        [Fact]
        public void ZTFollowsTheWorkingHours()
        {
            // The bounds are inclusive: 07:40 to 12:00 and 14:10 to 18:50 count as working time.
            TimeSpan now = DateTime.Now.TimeOfDay;
            bool working = (now >= new TimeSpan(7, 40, 0) && now <= new TimeSpan(12, 0, 0))
                || (now >= new TimeSpan(14, 10, 0) && now <= new TimeSpan(18, 50, 0));
            Assert.Equal(working ? 1 : 0, MYSQL.ZT());
        }

        [Fact]
        public void DataGridViewYXLaysOutTheGrid()
        {
            using (DataGridView dgv = new DataGridView())
            {
                MYSQL.dataGridView_YX(dgv);
                Assert.Equal(DataGridViewSelectionMode.FullRowSelect, dgv.SelectionMode);
                Assert.True(dgv.ReadOnly);
                Assert.False(dgv.RowHeadersVisible);
                Assert.False(dgv.AllowUserToAddRows);
            }
        }

        [Fact]
        public void ClearAllTextEmptiesTextAndComboBoxes()
        {
            using (Form form = new Form())
            {
                TextBox text = new TextBox { Text = "a" };
                ComboBox combo = new ComboBox { Text = "b" };
                Label label = new Label { Text = "c" };
                form.Controls.AddRange(new Control[] { text, combo, label });
                MYSQL.ClearAllText(form);
                Assert.Equal("", text.Text);
                Assert.Equal("", combo.Text);
                Assert.Equal("c", label.Text);
            }
        }

        [Fact]
        public void AnimateWindowHidesAndShowsTheForm()
        {
            // The form is placed by hand so that screen point 150,150 lies inside its magenta
            // area.
            using (Form form = new Form { BackColor = Color.Magenta, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(50, 50, 200, 200) })
            {
                Color before = Pixel(150, 150);
                form.Show();
                Color shown = Pixel(150, 150);
                Assert.NotEqual(before, shown);
                // Hiding must bring back the pixel seen before the form was shown, and activating
                // must restore the magenta one.
                MYSQL.AnimateWindow(form.Handle, 200, MYSQL.AW_HIDE | MYSQL.AW_BLEND);
                Assert.Equal(before, Pixel(150, 150));
                MYSQL.AnimateWindow(form.Handle, 200, MYSQL.AW_ACTIVATE | MYSQL.AW_BLEND);
                Assert.Equal(shown, Pixel(150, 150));
            }
        }

        /// <summary>The colour on the screen at x, y once the form has drawn itself.</summary>
        static Color Pixel(int x, int y)
        {
            // Ten rounds of DoEvents with 20 ms pauses let the window paint before the screen is
            // read.
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            using (Bitmap bitmap = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.CopyFromScreen(x, y, 0, 0, new Size(1, 1));
                }
                return bitmap.GetPixel(0, 0);
            }
        }
    }
}
