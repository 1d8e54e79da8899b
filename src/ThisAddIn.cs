namespace ExcelAutocomplete
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// The add-in as VSTO's generated code gives it: the host hands in its Application, and
    /// Globals.ThisAddIn points at the loaded add-in.
    /// </summary>
    public partial class ThisAddIn
    {
        internal Excel.Application Application;

        public ThisAddIn(Excel.Application application)
        {
            Application = application;
            Globals.ThisAddIn = this;
        }
    }

    internal sealed partial class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
