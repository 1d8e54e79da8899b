/*
 * Checks the licence rules of the Example project: a missing, short or mismatched register.lic
 * must fail Checker.license_checker, and the license dialog must save what was typed even when the
 * code fails for this machine. It also checks how ExcelUtil splits absolute cell addresses. SetUp
 * runs each test in its own new temporary working directory, so the relative register.lic path
 * never sees another test's file.
 */
namespace ExcelAutocomplete.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using ExcelAutocomplete.Example;
    using NUnit.Framework;

    /// <summary>
    /// STA is needed because the tests show Windows Forms dialogs.
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA)]
    public class LicenceTests
    {
        [SetUp]
        public void SetUp() =>
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);

        [Test]
        public void LicenceChecker_IsFalseForMissingShortOrWrongFile()
        {
            Assert.IsFalse(Checker.license_checker());
            File.WriteAllLines("register.lic", new[] { "a@b.c" });
            Assert.IsFalse(Checker.license_checker());
            // The file now has all three lines, but the hash is of the wrong text, so it must
            // still be refused.
            File.WriteAllLines("register.lic", new[] { "a@b.c", "T1", Checker.CalculateMD5Hash("wrong") });
            Assert.IsFalse(Checker.license_checker());
        }

        [Test]
        public void LicenceDialog_ShowsMacFailure_SavesFileInReaderOrder_AndDoesNotActivate()
        {
            File.WriteAllLines("register.lic", new[] { "old@b.c" });
            var seen = new List<string>();
            // Replies are given in dialog order: fill controls 2, 3 and 4 and press Save, press OK
            // on the failure message, then give an empty reply to any dialog after that.
            var answers = new Queue<string>(new[] { "2=a@b.c; 3=T1; 4=ABC; Save", "OK", "" });
            using (Host.AnswerDialogs(form => { seen.Add(Host.Describe(form)); return answers.Dequeue(); }))
                new license().ShowDialog();

            StringAssert.Contains("[1] TextBox: ", seen[0]);
            // The dialog fills control 2 from the first line of the existing file, while control 1
            // starts empty.
            StringAssert.Contains("[2] TextBox: old@b.c", seen[0]);
            StringAssert.Contains("The license code is not valid for this machine.", seen[1]);
            Assert.AreEqual(new[] { "a@b.c", "T1", "ABC" }, File.ReadAllLines("register.lic"));
            Assert.IsFalse(Properties.Settings.Default.licenseActivated);
        }

        [Test]
        public void ExcelUtil_ReadsColumnAndRowOfAnAddress_AndReportsABadOne()
        {
            var app = new Microsoft.Office.Interop.Excel.Application();
            app.ActiveWorkbook = new Microsoft.Office.Interop.Excel.Workbook(app);
            var util = new ExcelUtil(app.ActiveWorkbook.Worksheets.Add());
            Assert.AreEqual("AB", util.GetColumnAddress("$AB$12"));
            // Without the $ signs the address is not split, and null comes back.
            Assert.IsNull(util.GetColumnAddress("AB12"));
            // Column AB counts as 26 + 2 = 28.
            Assert.AreEqual(28, util.GetColumnIndex("$AB$12"));
            Assert.AreEqual(12, util.GetRowIndex("$AB$12"));

            var seen = new List<string>();
            using (Host.AnswerDialogs(form => { seen.Add(Host.Describe(form)); return "OK"; }))
                Assert.AreEqual(0, util.GetRowIndex("$AB$x"));
            StringAssert.Contains("Address not found ($AB$x)", seen[0]);
        }
    }
}
