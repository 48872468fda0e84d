// Stand-in for the Microsoft.Office.Interop.Excel types that GetAndProcessExcelFile and
// GetFieldSchemaNameToProcess call. The interop is not served and needs a running Excel, so this
// reads the .xlsx workbook through ClosedXML instead. Rows and columns count from 1, as in Excel.
using ClosedXML.Excel;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Stands in for the Excel application; it keeps the workbooks opened through it
    /// </summary>
    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>
        /// No Excel process runs here, so quitting closes the workbooks that are still open
        /// </summary>
        public void Quit()
        {
            foreach (Workbook objWorkbook in Workbooks.liOpenWorkbooks)
            {
                objWorkbook.Close();
            }
            Workbooks.liOpenWorkbooks.Clear();
        }
    }

    public class Workbooks
    {
        internal List<Workbook> liOpenWorkbooks = new List<Workbook>();

        /// <summary>
        /// Opens the .xlsx workbook at the given path; it is read whole, so the file is not held open
        /// </summary>
        /// <param name="sFileName">Path of the workbook</param>
        public Workbook Open(string sFileName)
        {
            Workbook objWorkbook = new Workbook(new XLWorkbook(sFileName));
            liOpenWorkbooks.Add(objWorkbook);
            return objWorkbook;
        }
    }

    public class Workbook
    {
        private readonly XLWorkbook objXLWorkbook;

        internal Workbook(XLWorkbook objXLWorkbookReceived)
        {
            objXLWorkbook = objXLWorkbookReceived;
            Worksheets = objXLWorkbook.Worksheets.Select(objXLWorksheet => new Worksheet(objXLWorksheet)).ToList();
        }

        /// <summary>
        /// The worksheets in the order of their tabs
        /// </summary>
        public List<Worksheet> Worksheets { get; private set; }

        public void Close()
        {
            objXLWorkbook.Dispose();
        }
    }

    public class Worksheet
    {
        private readonly IXLWorksheet objXLWorksheet;

        internal Worksheet(IXLWorksheet objXLWorksheetReceived)
        {
            objXLWorksheet = objXLWorksheetReceived;
        }

        public string Name
        {
            get { return objXLWorksheet.Name; }
        }

        /// <summary>
        /// From the first to the last cell that holds a value; the cell A1 alone on an empty sheet, as in Excel
        /// </summary>
        public Range UsedRange
        {
            get { return new Range(objXLWorksheet.RangeUsed() ?? objXLWorksheet.Range(1, 1, 1, 1)); }
        }
    }

    public class Range
    {
        private readonly IXLRange objXLRange;

        internal Range(IXLRange objXLRangeReceived)
        {
            objXLRange = objXLRangeReceived;
        }

        /// <summary>
        /// The cells of this range, each read through the indexer
        /// </summary>
        public Range Cells
        {
            get { return this; }
        }

        /// <summary>
        /// The cell at the row and column counted from this range's top left cell
        /// </summary>
        public Range this[int iRow, int iColumn]
        {
            get { return new Range(objXLRange.Cell(iRow, iColumn).AsRange()); }
        }

        public Rows Rows
        {
            get { return new Rows(objXLRange.RowCount()); }
        }

        /// <summary>
        /// The value of the range's first cell: null when it is empty, a double for a number, a date
        /// or a time, a bool for a boolean, and a string for text or an error such as "#N/A"
        /// </summary>
        public dynamic Value2
        {
            get
            {
                XLCellValue objValue = objXLRange.FirstCell().Value;

                if (objValue.IsBlank)
                {
                    return null;
                }
                if (objValue.IsUnifiedNumber)
                {
                    return objValue.GetUnifiedNumber();
                }
                if (objValue.IsBoolean)
                {
                    return objValue.GetBoolean();
                }
                return objValue.ToString();
            }
        }
    }

    /// <summary>
    /// The rows of a range; only their count is read
    /// </summary>
    public class Rows
    {
        internal Rows(int iCount)
        {
            Count = iCount;
        }

        public int Count { get; private set; }
    }
}
