/*
 * Drives the Ribbon buttons against an Excel object model. Attaching an autocomplete combobox to a
 * selection builds a hidden helper sheet with filter formulas, a list validation, an installed
 * add-in and VBA code in the sheet's module, and the tests check these results and each error
 * message. SetUp gives every test a fresh working directory, no stored registry key, one
 * worksheet, a loaded Ribbon and a dialog answerer. Click queues replies before it presses a
 * button, Define writes a named one-column list, and Module reads back the generated VBA so tests
 * can count declarations and check quoting.
 */
namespace ExcelAutocomplete.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using ExcelAutocomplete.Example;
    using Microsoft.Office.Tools.Ribbon;
    using Microsoft.Win32;
    using NUnit.Framework;
    using Excel = Microsoft.Office.Interop.Excel;

    // Each button is clicked on the Ribbon as ThisAddIn loads it; the dialogs it opens are answered
    // in turn from answers, and what each showed is kept in seen.
    [TestFixture, Apartment(ApartmentState.STA)]
    public class RibbonTests
    {
        Excel.Application app;
        Excel.Worksheet sheet;
        Ribbon ribbon;
        List<string> seen;
        Queue<string> answers;
        System.Windows.Forms.Timer timer;
        string xla;

        [SetUp]
        public void SetUp()
        {
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
            // This drops any .xla path a previous test stored; passing false keeps the call from
            // throwing when the key is absent.
            Registry.CurrentUser.DeleteSubKeyTree("ExcelAutocomplete", false);
            xla = Path.GetFullPath("autocomplete.xla");
            // An empty file is enough, because the path only has to exist on disk.
            File.WriteAllText(xla, "");
            app = new Excel.Application();
            app.ActiveWorkbook = new Excel.Workbook(app);
            sheet = app.ActiveWorkbook.Worksheets.Add();
            new ThisAddIn(app);
            ribbon = new Ribbon();
            ribbon.PerformLoad();
            seen = new List<string>();
            answers = new Queue<string>();
            // The answerer is kept in timer so TearDown can dispose it; once answers is empty,
            // every dialog gets an empty reply.
            timer = Host.AnswerDialogs(form => { seen.Add(Host.Describe(form)); return answers.Count > 0 ? answers.Dequeue() : ""; });
        }

        [TearDown]
        public void TearDown() => timer.Dispose();

        void Click(RibbonButton button, params string[] replies)
        {
            // Replies are queued first because the dialogs open while PerformClick runs.
            foreach (var reply in replies) answers.Enqueue(reply);
            button.PerformClick();
        }

        void Define(string name, string column, int count)
        {
            // For Define("Fruits", "A", 3), cells A1:A3 get Fruits1 to Fruits3 and the name refers
            // to $A$1:$A$3.
            for (int i = 1; i <= count; i++) sheet.Range[column + i].Value2 = name + i;
            app.ActiveWorkbook.Names.Add(name, $"=Sheet1!${column}$1:${column}${count}");
        }

        string Module => string.Join("\n", app.ActiveWorkbook.VBProject.VBComponents.First(c => c.Name == "Sheet1").CodeModule.Text);

        static int Occurrences(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        [Test]
        public void Attach_BuildsHelperSheetValidationAddInAndCode_AndSecondAttachCoversBoth()
        {
            // The reply puts the full .xla path into control 3 of the file dialog and presses
            // Open.
            Click(ribbon.selectXLAButton, $"3={xla}; Open");
            Assert.AreEqual(xla, Registry.CurrentUser.OpenSubKey("ExcelAutocomplete").GetValue("excelAutoCompleteXLApath"));

            Define("Fruits", "A", 3);
            app.Selection = sheet.Range["C2:C3"];
            Click(ribbon.selectButton, "1=Fruits; OK");

            var helper = app.ActiveWorkbook.Sheets["Fruits_Cbb"];
            Assert.AreEqual(Excel.XlSheetVisibility.xlSheetHidden, helper.Visible);
            Assert.AreEqual("Fruits", helper.Range["A1"].Value2);
            Assert.AreEqual("Fruits3", helper.Range["A4"].Value2);
            // Column C gives a running number to each row flagged 1 in column B, so the nth match
            // gets n.
            Assert.AreEqual("=IF(B3=1,COUNTIF($B$2:B3,1),\"\")", helper.Range["C3"].Formula);
            // Column D fetches the item whose running number equals its own position, which packs
            // the matches at the top.
            Assert.AreEqual("=IFERROR(INDEX($A$2:$A$4,MATCH(ROWS($C$2:C4),$C$2:$C$4,0)),\"\")", helper.Range["D4"].Formula);
            // The sheet-level name ends at the row given by the highest running number, so the
            // dropdown lists only the filled cells.
            Assert.AreEqual("=Fruits_Cbb!$D$2:INDEX(Fruits_Cbb!$D$2:$D$4,MAX(Fruits_Cbb!$C$2:$C$4),1)",
                app.ActiveWorkbook.Names.Item("Fruits_Cbb!DropDownList").RefersTo);
            Assert.AreEqual("=Fruits", sheet.Range["C3"].Validation.Formula1);
            // Validation type 3 is Excel's list validation.
            Assert.AreEqual(3, sheet.Range["C2"].Validation.Type);
            Assert.AreSame(sheet, app.ActiveSheet);
            Assert.IsTrue(app.AddIns.Single().Installed);
            Assert.AreEqual(new[] { "Fruits_Cbb" }, sheet.Comboboxes);
            StringAssert.Contains("Private Sub Fruits_Cbb_Change()", Module);
            // Screen updating must be back on once the attach finishes.
            Assert.IsTrue(app.ScreenUpdating);

            Define("Colours", "B", 2);
            app.Selection = sheet.Range["D2"];
            Click(ribbon.selectButton, "1=Colours; OK");
            Click(ribbon.selectButton, "1=Fruits; OK");

            // After attaching Colours and then Fruits a second time, each shared declaration and
            // each per-name handler must still appear only once.
            Assert.AreEqual(1, Occurrences(Module, "Private Sub Worksheet_SelectionChange"));
            Assert.AreEqual(1, Occurrences(Module, "Public hiddenSheet As Worksheet"));
            Assert.AreEqual(1, Occurrences(Module, "Public Fruits_Cbb_comboLostFlg As Boolean"));
            Assert.AreEqual(1, Occurrences(Module, "Private Sub Colours_Cbb_KeyDown"));
            StringAssert.Contains("str = \"Fruits\"", Module);
            StringAssert.Contains("str = \"Colours\"", Module);
            // VBA needs module-level declarations before the first procedure, so the flags of a
            // later combobox must still go above every Sub.
            Assert.Less(Module.IndexOf("Public Colours_Cbb_comboChangeFlg"), Module.IndexOf("Private Sub"));
            Assert.AreEqual(new[] { "Fruits_Cbb", "Colours_Cbb" }, sheet.Comboboxes);
            Assert.IsTrue(app.DisplayAlerts);
            // Each generated line must hold an even number of double quotes, so no string literal
            // is left open.
            CollectionAssert.IsEmpty(Module.Split('\n').Where(line => line.Count(c => c == '"') % 2 == 1));
            CollectionAssert.IsEmpty(seen.Where(s => s.Contains("error")));
        }

        // The helper sheet keeps a non-ASCII name whole and cuts a long one to 27 characters, as
        // the generated code's Sheets(...) lookups and Left(str, 27) expect.
        [Test]
        public void Attach_NamesTheHelperSheetAsTheCodeLooksItUp()
        {
            Registry.CurrentUser.CreateSubKey("ExcelAutocomplete").SetValue("excelAutoCompleteXLApath", xla);
            app.Selection = sheet.Range["C2"];
            foreach (var name in new[] { "Früchte", "FruitsAndVegetablesOfTheSeason" })
            {
                Define(name, "A", 2);
                Click(ribbon.selectButton, $"1={name}; OK");
                // FruitsAndVegetablesOfTheSeason has 30 characters; its first 27 plus _Cbb make
                // 31, which is Excel's limit for a sheet name.
                var helper = app.ActiveWorkbook.Sheets[name.Substring(0, Math.Min(name.Length, 27)) + "_Cbb"];
                Assert.AreEqual(Excel.XlSheetVisibility.xlSheetHidden, helper.Visible);
                StringAssert.Contains($"Private Sub {name}_Cbb_Change()", Module);
            }
            StringAssert.Contains("Set hiddenSheet = ThisWorkbook.Sheets(Left(str, 27) & \"_Cbb\")", Module);
            // Each literal Sheets("...") in the code must name a worksheet that exists in the
            // workbook.
            CollectionAssert.IsEmpty(Regex.Matches(Module, "Sheets\\(\"([^\"]+)\"\\)").Cast<Match>()
                .Where(m => app.ActiveWorkbook.Worksheets.All(s => s.Name != m.Groups[1].Value)));
        }

        [Test]
        public void Load_StartsANewSessionWhoseHandlerKeepsTheSheetsEarlierRanges()
        {
            Registry.CurrentUser.CreateSubKey("ExcelAutocomplete").SetValue("excelAutoCompleteXLApath", xla);
            Define("Fruits", "A", 2);
            Define("Colours", "B", 2);
            app.Selection = sheet.Range["C2"];
            Click(ribbon.selectButton, "1=Fruits; OK");
            // Loading again starts a new session, and the Colours attach after it must still keep
            // the Fruits code.
            ribbon.PerformLoad();
            Click(ribbon.selectButton, "1=Colours; OK");

            StringAssert.Contains("str = \"Fruits\"", Module);
            StringAssert.Contains("str = \"Colours\"", Module);
        }

        [Test]
        public void Attach_StopsWithItsMessageOnEachError()
        {
            // Columns A to CW are 101 wide and rows 1 to 101 are 101 high, so the selection is 101
            // × 101 = 10,201 cells.
            app.Selection = sheet.Range["A1:CW101"];
            Click(ribbon.selectButton, "OK");
            StringAssert.Contains("The size of entry range is too large!!! (10,201 cells)", seen.Last());

            app.Selection = sheet.Range["C2"];
            Click(ribbon.selectButton, "OK");
            StringAssert.Contains("there is not any range defined", seen.Last());

            // Block spans two columns and Formula refers to no range, so neither is a usable
            // one-column list.
            app.ActiveWorkbook.Names.Add("Block", "=Sheet1!$A$1:$B$3");
            app.ActiveWorkbook.Names.Add("Formula", "=SUM(1,2)");
            Click(ribbon.selectButton, "OK");
            StringAssert.Contains("Please set range in one column only!", seen.Last());

            Define("Long", "E", 11);
            Define("Short", "F", 2);
            // The choice dialog lists only the one-column names, which leaves Block out.
            Click(ribbon.selectButton, "Cancel");
            StringAssert.Contains("Long =Sheet1!$E$1:$E$11, Short =Sheet1!$F$1:$F$2", seen.Last());
            StringAssert.DoesNotContain("Block", seen.Last());

            // Long holds 11 items, one over the free limit. The replies pick it, confirm the
            // message and close the License dialog that follows, and no helper sheet may be added.
            Click(ribbon.selectButton, "1=Long; OK", "OK", "");
            StringAssert.Contains("Range in the free version can have 10 or less item.", seen[seen.Count - 2]);
            StringAssert.Contains("dialog \"License\"", seen.Last());
            Assert.AreEqual(1, app.ActiveWorkbook.Worksheets.Count);

            // With no .xla path in the registry, the attach stops at the file prompt: the
            // validation is already set, but no add-in has been installed.
            Click(ribbon.selectButton, "1=Short; OK", "OK");
            StringAssert.Contains("Please select the .xla file", seen.Last());
            Assert.AreEqual("=Short", sheet.Range["C2"].Validation.Formula1);
            Assert.IsEmpty(app.AddIns);
            Assert.IsTrue(app.ScreenUpdating);
        }

        [Test]
        public void Update_WithoutLicenceOpensLicenceDialogAndChangesNothing()
        {
            Define("Fruits", "A", 2);
            app.Selection = sheet.Range["C2"];
            Click(ribbon.updateButton, "");
            Assert.AreEqual(1, seen.Count);
            StringAssert.Contains("dialog \"License\"", seen[0]);
            Assert.AreEqual(1, app.ActiveWorkbook.Worksheets.Count);
        }

        [Test]
        public void ShowLicence_OpensNothingWithoutAValidLicence()
        {
            // The third line is not a hash the checker accepts, so the licence is invalid and the
            // button opens no dialog.
            File.WriteAllLines("register.lic", new[] { "a@b.c", "T1", "0123" });
            Click(ribbon.showLicenseButton);
            Assert.IsEmpty(seen);
        }

        [Test]
        public void ClearLicence_DeletesTheLicenceFile()
        {
            File.WriteAllLines("register.lic", new[] { "a@b.c", "T1", "0123" });
            // The file is deleted even though its content is not a valid licence.
            Click(ribbon.clearLicenseButton);
            Assert.IsFalse(File.Exists("register.lic"));
            Assert.IsFalse(Properties.Settings.Default.licenseActivated);
        }

        // Help hands the support address to the shell; Mono here finds xdg-open but never runs it,
        // so the shell answers that it can't find the file, which the host shows and goes on.
        [Test]
        public void Help_HandsTheSupportAddressToTheShell()
        {
            var error = Assert.Throws<System.ComponentModel.Win32Exception>(() => Click(ribbon.helpButton));
            Assert.AreEqual("Cannot find the specified file", error.Message);
        }

        [Test]
        public void Tutorial_OpensTheTutorialDialog()
        {
            // The one queued reply answers the single dialog this button opens.
            Click(ribbon.tutButton, "");
            StringAssert.Contains("dialog \"Tutorial\"", seen.Single());
        }
    }
}
