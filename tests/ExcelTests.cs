/*
 * Exports a grid filled from QT through ExplortEXcel, answering its dialogs from a timer, then
 * reads the workbook with ClosedXML. It also checks that a cancelled or empty export leaves no
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ClosedXML.Excel;
using Xunit;

namespace talverex.Tests
{
    /// <summary>ExplortEXcel on a grid filled by dt, through the Excel stand-in.</summary>
    public class ExcelTests : IDisposable
    {
        readonly Form form = new Form();
        readonly DataGridView grid = new DataGridView();
        readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

        public ExcelTests()
        {
            // Building a QueryTests runs its constructor, which loads Start's settings and
            // rebuilds QT with three rows.
            new QueryTests(); // Start's settings and the table QT
            form.Controls.Add(grid);
            // The grid only fills its rows from DataSource once it is hosted in a shown form.
            form.Show();
            MYSQL.dataGridView_YX(grid);
        }

        public void Dispose()
        {
            form.Dispose();
            File.Delete(file);
        }

        /// <summary>Exports the grid, answering the save dialog with Save or Cancel and each box with OK; returns the titles answered.</summary>
        List<string> Export(bool save)
        {
            List<string> answered = new List<string>();
            using (Timer timer = new Timer { Interval = 300 })
            {
                // The dialogs pump messages while ExplortEXcel waits, so Tick runs every 300 ms
                // and answers the first modal form it finds. The first form is answered by save;
                // any later one gets OK. Example: with save false, Save As is cancelled and no
                // further box appears.
                timer.Tick += (s, e) =>
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        if (!open.Modal) continue;
                        answered.Add(open.Text);
                        (save || answered.Count > 1 ? open.AcceptButton : open.CancelButton).PerformClick();
                        break;
                    }
                };
                timer.Start();
                MYSQL.ExplortEXcel(file, grid);
            }
            return answered;
        }

        [Fact]
        public void ExportWritesTheHeadersAndCells()
        {
            grid.DataSource = MYSQL.dt("SELECT ID, NAME FROM QT ORDER BY ID");
            Assert.Equal(new[] { "Save As", "提示" }, Export(true));
            using (XLWorkbook book = new XLWorkbook(file))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                Assert.Equal("ID", sheet.Cell(1, 1).GetString());
                Assert.Equal("NAME", sheet.Cell(1, 2).GetString());
                // Row 1 holds the headers, so row 3 is ID 2. Row 4 is ID 3, whose NULL NAME
                // exports as empty, and it is the last row used.
                Assert.Equal(2, sheet.Cell(3, 1).GetDouble());
                Assert.Equal("二", sheet.Cell(3, 2).GetString());
                Assert.Equal("", sheet.Cell(4, 2).GetString());
                Assert.Equal(4, sheet.LastRowUsed().RowNumber());
            }
        }

        [Fact]
        public void CancelledExportWritesNothing()
        {
            grid.DataSource = MYSQL.dt("SELECT ID, NAME FROM QT");
            Assert.Equal(new[] { "Save As" }, Export(false));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void EmptyGridWritesNothing()
        {
            // With no rows, only the 提示 box appears and no save dialog is shown.
            grid.DataSource = MYSQL.dt("SELECT ID, NAME FROM QT WHERE ID < 0");
            Assert.Equal(new[] { "提示" }, Export(true));
            Assert.False(File.Exists(file));
        }
    }
}
