/*
 * Wraps the interop worksheet in ws to read "$B$12"-style addresses, read cell values and search
 * for text on the sheet or along one row. Lookups that fail show a message box and return 0 or
 * null instead of throwing, so callers must check for those values. Every member except
 * GetColumnAddress and GetRowIndex reads ws, which must be set first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Excel;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Excel;

namespace ExcelAutocomplete {
    class ExcelUtil {

        public Excel.Worksheet ws { get; set; }

        public ExcelUtil(Excel.Worksheet worksheet) {
            this.ws = worksheet;
        }

        /// <summary>
        /// Leaves ws null, so the property has to be assigned before any worksheet lookup.
        /// </summary>
        public ExcelUtil() {

        }

        public string GetColumnAddress(string address) {
            // For "$B$12" the split gives "", "B" and "12", so "B" is returned; an address with no
            // '$' gives one part and null.
            string[] splitter = address.Split('$');
            if (splitter.Length < 2) {
                return null;
            }
            return splitter[1];
        }
        public int GetColumnIndex(string address) {
            Excel.Range range = ws.Range[address];
            if (range == null) {
                System.Windows.Forms.MessageBox.Show($"Address not found ({address})");
                return 0;
            }
            return range.Column;
        }

        public int GetRowIndex(string address) {
            // Takes the text after the last '$', so "$B$12" gives 12; for "B12" the index is -1,
            // the whole string is parsed, fails, and 0 is returned after the message.
            string strRow = address.Substring(address.LastIndexOf('$') + 1);
            int row = 0;
            try {
                row = Convert.ToInt32(strRow);
            } catch {
                System.Windows.Forms.MessageBox.Show($"Address not found ({address})");
                return 0;
            }
            return row;
        }

        public string GetValue(int row, string column) {
            // Builds an absolute address such as "$B$12" from the row number and column letters;
            // Value2 returns the raw stored value, so dates come back as serial numbers.
            Excel.Range range = ws.Range[$"${column}${row.ToString()}"];
            if (range == null) {
                System.Windows.Forms.MessageBox.Show($"Address not found (${column}${row.ToString()})");
                return null;
            }

            return Convert.ToString(range.Value2);
        }
        public string GetValue(int row, int column) {
            var cell = ws.Cells[row, column];
            if (cell == null) {
                System.Windows.Forms.MessageBox.Show($"Address not found (Cell {column}{row.ToString()})");
                return null;
            }
            return Convert.ToString(cell.Value2);
        }

        public string GetValue(string address) {
            return Convert.ToString(ws.Range[address].Value2);
        }
        public Excel.Range GetRange(int row, string column) {
            // Unlike GetValue, these overloads treat row as zero-based and add one, so row 0 maps
            // to sheet row 1.
            return ws.Range[$"${column}${(row + 1).ToString()}"];
        }
        public Excel.Range GetRange(int row, int column) {
            return ws.Cells[row + 1, column];
        }

        public string GetAddress(Excel.Range range) {
            // Absolute A1 style, such as "$B$12", which is the form GetColumnAddress and
            // GetRowIndex parse.
            return range.get_Address(Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
        }

        public List<Excel.Range> FindAll(string text, string alternateText = null, bool exactly = false) {
            Excel.Range found = null;
            Excel.Range first = null;
            List<Excel.Range> ranges = new List<Excel.Range>();
            // exactly only turns on case and byte matching; xlPart still matches the text anywhere
            // inside a cell. alternateText is tried only when text finds nothing.
            if (exactly) {
                found = ws.Cells.Find(text, Type.Missing, Excel.XlFindLookIn.xlValues, Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlNext, true, true);
                if (found == null && alternateText != null) {
                    found = ws.Cells.Find(alternateText, Type.Missing, Excel.XlFindLookIn.xlValues, Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlNext, true, true, System.Reflection.Missing.Value);
                }
            }
            else {
                found = ws.Cells.Find(text, Type.Missing, Excel.XlFindLookIn.xlValues, Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlNext, false, false, System.Reflection.Missing.Value);
                if (found == null && alternateText != null)
                    found = ws.Cells.Find(alternateText, Type.Missing, Excel.XlFindLookIn.xlValues, Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlNext, false, false, System.Reflection.Missing.Value);
            }

            // FindNext wraps around to the first hit after the last one, so the loop stops when
            // the first address comes back, or earlier once the cap below is passed.
            while (found != null) {
                if (first == null)
                    first = found;
                else if (GetAddress(found) == GetAddress(first))
                    break;
                ranges.Add(found);
                // The check runs after Add, so at most 31 ranges are returned.
                if (ranges.Count > 30)
                    break;
                found = ws.Cells.FindNext(found);
            }
            return ranges;
        }

        public int FindRight(int row, int column, string text = null, string alternateText = null) {
            // The searched block covers the 100 cells right of column, for example columns 4 to
            // 103 when column is 3; the result is an absolute column number, or 0 silently.
            Excel.Range rng = ws.Range[ws.Cells[row, column + 1], ws.Cells[row, column + 100]];
            Excel.Range found = null;
            if (text != null) {
                found = rng.Find(text, Type.Missing, Excel.XlFindLookIn.xlValues, Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlNext, false, false, System.Reflection.Missing.Value);
                if (found == null && alternateText != null) {
                    found = rng.Find(alternateText, Type.Missing, Excel.XlFindLookIn.xlValues, Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlNext, false, false, System.Reflection.Missing.Value);
                }
                if (found == null)
                    return 0;
                return found.Column;
            }
            else {
                // This scan stops before column + 100, so it checks one cell fewer than the text
                // search, and it returns the first non-empty cell.
                for (int i = column + 1; i < column + 100; i++) {
                    if (!String.IsNullOrEmpty(GetValue(row, i))) {
                        return i;
                    }
                }
                return 0;
            }
        }

        public int FindLeft(int row, int column, string text = null, string alternateText = null) {
            // The text search covers columns 1 through column itself and scans left to right, so a
            // hit is not necessarily the nearest to column.
            Excel.Range rng = ws.Range[ws.Cells[row, 1], ws.Cells[row, column]];
            Excel.Range found = null;
            if (text != null) {

                found = rng.Find(text, Type.Missing, Excel.XlFindLookIn.xlValues, Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlNext, false, false, System.Reflection.Missing.Value);
                if (found == null && alternateText != null)
                    found = rng.Find(alternateText, Type.Missing, Excel.XlFindLookIn.xlValues, Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlNext, false, false, System.Reflection.Missing.Value);

                if (found == null) {
                    System.Windows.Forms.MessageBox.Show($"Not found {text}" + (alternateText != null ? $" or {alternateText}" : ""));
                    return 0;
                }

                return found.Column;
            }
            else {
                // Walks left from the cell just before column and returns the nearest non-empty
                // cell; a miss shows a message and gives 0.
                for (int i = column - 1; i >= 1; i--) {

                    if (!String.IsNullOrEmpty(GetValue(row, i))) {
                        return i;
                    }
                }
                System.Windows.Forms.MessageBox.Show("Not found!");
                return 0;
            }
        }
    }
}
