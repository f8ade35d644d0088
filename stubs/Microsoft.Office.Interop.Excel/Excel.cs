// Stand-in for Microsoft.Office.Interop.Excel (Excel itself is a host program that is not here): an
// Application with workbooks and worksheets that hold the cell values and formats the code sets.
// Saving needs Excel, so SaveAs fails.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlHAlign
    {
        xlHAlignCenter,
    }

    public enum XlVAlign
    {
        xlVAlignCenter,
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange,
    }

    public class Application
    {
        public bool Visible { get; set; }

        public bool DisplayAlerts { get; set; }

        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit() => Workbooks.Items.Clear();
    }

    public class Workbooks
    {
        internal List<Workbook> Items { get; } = new();

        /// <summary>A new workbook with one empty worksheet; the template is not used.</summary>
        public Workbook Add(object template)
        {
            var workbook = new Workbook(this);
            Items.Add(workbook);
            return workbook;
        }
    }

    public class Workbook
    {
        private readonly Workbooks _owner;

        internal Workbook(Workbooks owner)
        {
            _owner = owner;
        }

        public Sheets Sheets { get; } = new Sheets();

        public void SaveAs(object filename, object fileFormat, object password, object writeResPassword,
            object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution,
            object addToMru, object textCodepage, object textVisualLayout, object local) =>
            throw new NotSupportedException("Excel is not available here: the workbook cannot be saved to " + filename + ".");

        public void Close(object saveChanges, object filename, object routeWorkbook) => _owner.Items.Remove(this);
    }

    public class Sheets
    {
        private readonly List<Worksheet> _sheets = new() { new Worksheet() };

        /// <summary>1-based, like Excel.</summary>
        public object this[object index] => _sheets[Convert.ToInt32(index) - 1];
    }

    public class Worksheet
    {
        private readonly Dictionary<(int Row, int Column), Range> _cells = new();

        public Worksheet()
        {
            Cells = new Range(this);
            Columns = new Range(this);
        }

        /// <summary>Cells[row, column] (1-based) is one cell; setting it sets the cell's value.</summary>
        public Range Cells { get; }

        /// <summary>Columns[column] (1-based) is one column.</summary>
        public Range Columns { get; }

        internal Range Cell(int row, int column)
        {
            if (!_cells.TryGetValue((row, column), out var cell))
                _cells[(row, column)] = cell = new Range(this);
            return cell;
        }
    }

    public class Range
    {
        private readonly Worksheet _sheet;

        internal Range(Worksheet sheet)
        {
            _sheet = sheet;
        }

        /// <summary>With two indexes a cell, with one a column.</summary>
        public object this[object rowIndex, object columnIndex = null]
        {
            get => columnIndex == null
                ? new Range(_sheet)
                : _sheet.Cell(Convert.ToInt32(rowIndex), Convert.ToInt32(columnIndex));
            set => _sheet.Cell(Convert.ToInt32(rowIndex), Convert.ToInt32(columnIndex)).Value = value;
        }

        internal object Value { get; set; }

        public object NumberFormat { get; set; }

        public object HorizontalAlignment { get; set; }

        public object VerticalAlignment { get; set; }

        /// <summary>Column widths are not kept here, so there is nothing to fit.</summary>
        public void AutoFit()
        {
        }
    }
}
