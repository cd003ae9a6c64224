// Stand-in for Microsoft.Office.Interop.Excel: Excel is a host program that can't run here.
// Only the members MYSQL.ExplortEXcel calls; the workbook is written as .xlsx through ClosedXML.
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlWBATemplate { xlWBATWorksheet = -4167 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();
        public void Quit() { }
    }

    public class Workbooks
    {
        /// <summary>A new workbook holding a single sheet.</summary>
        public Workbook Add(object template)
        {
            return new Workbook();
        }
    }

    public class Workbook
    {
        readonly XLWorkbook book = new XLWorkbook();
        public Workbook() { Worksheets = new Sheets(book); }
        public Sheets Worksheets { get; }
        public bool Saved { get; set; }
        public void SaveCopyAs(object filename) { book.SaveAs((string)filename); }
    }

    public class Sheets
    {
        readonly XLWorkbook book;
        public Sheets(XLWorkbook book) { this.book = book; book.AddWorksheet("Sheet1"); }
        /// <summary>1-based, as in Excel.</summary>
        public object this[object index] { get { return new Worksheet(book.Worksheet((int)index)); } }
    }

    public class Worksheet
    {
        public Worksheet(IXLWorksheet sheet) { Cells = Columns = new Range(sheet); }
        public Range Cells { get; }
        public Range Columns { get; }
    }

    public class Range
    {
        readonly IXLWorksheet sheet;
        public Range(IXLWorksheet sheet) { this.sheet = sheet; }
        public object this[object row, object column]
        {
            get { return sheet.Cell((int)row, (int)column).Value; }
            set { sheet.Cell((int)row, (int)column).Value = value; }
        }
        public Range EntireColumn { get { return this; } }
        public object AutoFit() { sheet.Columns().AdjustToContents(); return true; }
    }
}
