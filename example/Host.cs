// Example host: does Excel's part at start. It builds a stand-in workbook from the lines it reads,
// loads ThisAddIn and the Ribbon, fires Load, clicks ribbon buttons on the selection given, answers
// the dialogs that open, and prints what the workbook holds after each click.
namespace ExcelAutocomplete.Example
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Excel = Microsoft.Office.Interop.Excel;

    public static class Host
    {
        const string Usage = "cell A1 apple | name Fruits A1:A3 | select B2:B5 | click selectButton|updateButton|selectXLAButton|showLicenseButton|clearLicenseButton|helpButton|tutButton | quit";

        [STAThread]
        public static void Main()
        {
            var app = new Excel.Application();
            app.ActiveWorkbook = new Excel.Workbook(app);
            app.ActiveWorkbook.Worksheets.Add();
            new ThisAddIn(app);
            var ribbon = new Ribbon();
            ribbon.PerformLoad();
            Console.WriteLine(Usage);
            AnswerDialogs(form => { Console.WriteLine(Describe(form)); Console.Write("answer> "); return Console.ReadLine() ?? ""; });
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                var sheet = app.ActiveSheet;
                try
                {
                    switch (words.FirstOrDefault())
                    {
                        case "cell": sheet.Range[words[1]].Value2 = words.Length > 2 ? words[2] : null; break;
                        case "name": app.ActiveWorkbook.Names.Add(words[1], $"={sheet.Name}!{sheet.Range[words[2]].get_Address()}"); break;
                        case "select": app.Selection = sheet.Range[words[1]]; break;
                        case "click":
                            ((Microsoft.Office.Tools.Ribbon.RibbonButton)typeof(Ribbon).GetField(words[1],
                                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ribbon)).PerformClick();
                            Console.WriteLine(Describe(app.ActiveWorkbook));
                            break;
                        default: Console.WriteLine(Usage); break;
                    }
                }
                catch (Exception e)
                {
                    // Excel shows an add-in's unhandled exception and goes on.
                    Console.WriteLine("error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Answers each dialog that opens while a click runs. An answer is "N=value; ..." for the
        /// numbered fields Describe lists (a list item to pick, or text), then the caption of the
        /// button to press; an empty answer closes the dialog. Returns the timer that polls for them.
        /// </summary>
        public static Timer AnswerDialogs(Func<Form, string> answer)
        {
            var timer = new Timer { Interval = 50 };
            var answered = new HashSet<Form>();
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !answered.Contains(f));
                if (form == null) return;
                answered.Add(form);
                var parts = answer(form).Split(';').Select(p => p.Trim()).ToList();
                var fields = Fields(form);
                foreach (var part in parts.Where(p => p.Contains("=")))
                {
                    var field = fields[int.Parse(part.Substring(0, part.IndexOf('='))) - 1];
                    string value = part.Substring(part.IndexOf('=') + 1);
                    if (field is ListView list) list.Items.Cast<ListViewItem>().First(i => i.Text == value).Selected = true;
                    else field.Text = value;
                }
                var button = All(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == parts.Last());
                // The press runs after this tick, so the timer answers the dialogs it opens, and a
                // dialog still open after its answer is asked again.
                form.BeginInvoke((Action)(() =>
                {
                    if (button != null) button.PerformClick();
                    else form.Close();
                    answered.Remove(form);
                }));
            };
            timer.Start();
            return timer;
        }

        static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        static List<Control> Fields(Form form) =>
            All(form).Where(c => c.Visible && (c is TextBoxBase || c is ComboBox || c is ListView)).ToList();

        public static string Describe(Form form)
        {
            var message = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var lines = new List<string> { $"dialog \"{form.Text}\" {message?.GetValue(form)}" };
            var fields = Fields(form);
            for (int i = 0; i < fields.Count; i++)
            {
                string value = fields[i] is ListView list
                    ? string.Join(", ", list.Items.Cast<ListViewItem>().Select(it => it.Text + " " + it.SubItems[1].Text))
                    : fields[i].Text;
                lines.Add($"  [{i + 1}] {fields[i].GetType().Name}: {value}");
            }
            lines.Add("  buttons: " + string.Join(", ", All(form).OfType<Button>().Where(b => b.Visible).Select(b => b.Text)));
            return string.Join(Environment.NewLine, lines);
        }

        public static string Describe(Excel.Workbook book)
        {
            var lines = new List<string>();
            foreach (var sheet in book.Worksheets)
            {
                lines.Add($"sheet {sheet.Name} ({sheet.CodeName}, {sheet.Visible}) comboboxes: {string.Join(", ", sheet.Comboboxes)}");
                foreach (var cell in sheet.cells.OrderBy(c => c.Key.Item1).ThenBy(c => c.Key.Item2))
                    lines.Add($"  {Excel.Range.ColumnName(cell.Key.Item2)}{cell.Key.Item1} = {cell.Value.Formula ?? cell.Value.Value2}"
                        + (cell.Value.Validation.Type == 3 ? $" [list {cell.Value.Validation.Formula1}]" : ""));
            }
            lines.AddRange(book.Names.Select(n => $"name {n.Name} {n.RefersTo}"));
            foreach (var component in book.VBProject.VBComponents.Where(c => c.CodeModule.CountOfLines > 0))
                lines.Add($"module {component.Name}:{Environment.NewLine}{component.CodeModule.Lines[1, component.CodeModule.CountOfLines]}");
            return string.Join(Environment.NewLine, lines);
        }
    }
}
