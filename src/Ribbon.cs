/*
 * Turns a selected block of cells into type-ahead inputs backed by a one-column named range. The
 * select handler checks the selection size and license, lets the user pick a qualifying name, and
 * rebuilds a hidden helper sheet whose formulas filter the list by the text in its H2 cell. It
 * then adds list validation to each selected cell, runs macros from a user-chosen .xla add-in, and
 * rewrites the sheet's code module with combobox handlers built by InsertCodeNotDuplicate. The
 * update handler repeats only the helper-sheet rebuild, so refreshed list data reaches the
 * dropdown. The workList map, cleared on ribbon load, records the range names each worksheet uses,
 * so the regenerated selection handler covers all of them.
 */
namespace ExcelAutocomplete
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Diagnostics;
    using Microsoft.Office.Tools.Ribbon;
    using System.Security.Cryptography;
    using System.Windows.Forms;
    using System.Resources;
    using Microsoft.Office.Interop.Excel;
    using Microsoft.Vbe.Interop;
    using System.IO;
    using Microsoft.Win32;

    public partial class Ribbon : RibbonBase
    {
        private void Ribbon1_Load(object sender, RibbonUIEventArgs e)
        {
            // Starting empty means each session tracks only the ranges attached since load; the
            // first attach on a sheet takes the earlier ones from its selection handler.
            workList.Clear();
            activeWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;
        }

        private void selectButton_Click(object sender, RibbonControlEventArgs e)
        {

            Worksheet workSheet;         
            Range entryRange = Globals.ThisAddIn.Application.Selection;
            long rowsCount = entryRange.Rows.Count;
            long columnsCount = entryRange.Columns.Count;
            
            // Cell count of the selection, for example 200 rows by 60 columns gives 12,000, which
            // is compared against the maxSize setting.
            long total = rowsCount * columnsCount;

            if(total > Properties.Settings.Default.maxSize)
            {
                MessageBox.Show("The size of entry range is too large!!! ("+ total.ToString("#,0")  +" cells)"+ Environment.NewLine + "Please select an entry range that include below than 10.000 cells!","Overload!!!");
                return;
            }

            activeWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            workSheet = activeWorkbook.ActiveSheet;

            var ranges = new List<string>();
            if (workList.Keys.Contains(workSheet))
            {
                // The list taken here is the same object stored in workList, so the name added
                // below also lands in the stored entry.
                ranges = workList.Where(x => x.Key== workSheet).First().Value;
            }

            Worksheet ExcelActiveSheet = Globals.ThisAddIn.Application.ActiveSheet;
            string rangeName = string.Empty;

            if (activeWorkbook.Names.Count == 0)
            {
                MessageBox.Show("Please create a range first. Currently, there is not any range defined.");
                return;
            }
            var tempHash = new Dictionary<String, string>();
            // Collects only names that CheckRange accepts, mapping each name to its RefersTo text
            // so the dialog can show both.
            foreach (Microsoft.Office.Interop.Excel.Name name in activeWorkbook.Names)
            {
                if (CheckRange(name.Name))
                {
                    tempHash.Add(name.Name, name.RefersTo);
                }
            }
            if (tempHash.Count == 0)
            {
                MessageBox.Show("Please set range in one column only!");
                return;
            }
            RangeNameList rangeform = new RangeNameList(tempHash);
            rangeform.ShowDialog();
            // An empty returnName means the dialog closed without a choice.
            if (String.IsNullOrEmpty(rangeform.returnName)) { return; }
            rangeName = rangeform.returnName;
            
            var name1 = activeWorkbook.Names.Item( rangeName);
            var rg = name1.RefersToRange;

            // Without an activated setting or a license found by Checker, lists over 10 items are
            // refused and the license dialog opens instead.
            if (!Properties.Settings.Default.licenseActivated)
            {
                if (!Checker.license_checker()) // ถ้าไม่พบ ID บนเครื่อง
                {
                    if (rg.Count > 10)
                    {
                        MessageBox.Show("Range in the free version can have 10 or less item.");
                        license ll = new license();
                        ll.ShowDialog();
                        return;
                    }
                }
            }

            // The name is recorded once per sheet, and the remove-then-add keeps a single
            // dictionary entry for the sheet.
            if (!ranges.Contains(rangeName))
            {
                ranges.Add(rangeName);
                workList.Remove(workSheet);
                workList.Add(workSheet, ranges);
            }

            //create new name for hiddenSheet 
            string hiddenSheetName = CreateName(rangeName);

            // Screen updating is restored after the try block, including after a caught
            // COMException, and before the early return when no .xla path is stored.
            Globals.ThisAddIn.Application.ScreenUpdating = false;
            try
            {

                // The helper sheet is rebuilt from scratch each time; it is made visible first,
                // and alerts are turned off so the delete asks for no confirmation, then back on.
                if (ishiddenSheetExists(hiddenSheetName))
                {
                    activeWorkbook.Sheets[hiddenSheetName].Application.DisplayAlerts = false;
                    activeWorkbook.Sheets[hiddenSheetName].Visible = XlSheetVisibility.xlSheetVisible;
                    activeWorkbook.Sheets[hiddenSheetName].Delete();
                    Globals.ThisAddIn.Application.DisplayAlerts = true;

                }

                //Use range name to insert lookup formula and data validation
                //formula in each column in hiddensheet            
                Worksheet hiddenSheet = activeWorkbook.Worksheets.Add();
                hiddenSheet.Name = hiddenSheetName;
                hiddenSheet.Visible = XlSheetVisibility.xlSheetHidden;
                hiddenSheet.Activate();
                var name2 = activeWorkbook.Names.Item( rangeName);
                var rg2 = name2.RefersToRange;
                // A1 holds the range name as a header, so data starts in row 2, where every
                // formula below begins, and H2 is the search box.
                hiddenSheet.Cells[1, 1].Value2 = rangeName;

                int count = 2;



                // For each list item, column B is 1 when the H2 text occurs anywhere in the item
                // (SEARCH ignores case, and an empty H2 matches every item), and column C numbers
                // the matches in order. With apple, grape, pineapple and H2 "app", B is 1, 0, 1
                // and C is 1, blank, 2.
                foreach (Range cellRange in rg2.Cells)
                {
                    hiddenSheet.Cells[count, 1].Value2 = cellRange.Value2;
                    try
                    {
                        hiddenSheet.Cells[count, 2].Formula = string.Format("=--ISNUMBER(IFERROR(SEARCH($H$2,A{0},1),\"\"))", count.ToString());
                        hiddenSheet.Cells[count, 3].Formula = string.Format("=IF(B{0}=1,COUNTIF($B$2:B{0},1),\"\")", count.ToString());
                    }
                    catch(Exception)
                    {
                        hiddenSheet.Cells[count, 2].Formula = string.Format("=--ISNUMBER(IFERROR(SEARCH($H$2;A{0};1);\"\"))", count.ToString());
                        hiddenSheet.Cells[count, 3].Formula = string.Format("=IF(B{0}=1;COUNTIF($B$2:B{0};1);\"\")", count.ToString());
                    }
                    count += 1;
                }
                // After the loop count is the item count plus 2, so dataCount is the last data
                // row: 3 items fill rows 2 to 4 and give 4.
                int dataCount = count - 1;
                count = 2;

                // Column D gathers the matches at the top: row n asks MATCH for match number n-1
                // in column C. Continuing the example, D2 finds 1 and gives apple, D3 finds 2 and
                // gives pineapple, and D4 finds no 3 and stays blank.
                foreach (Range cellRange in rg2.Cells)
                {
                    try
                    {
                        hiddenSheet.Cells[count, 4].Formula = string.Format("=IFERROR(INDEX($A$2:$A${1},MATCH(ROWS($C$2:C{0}),$C$2:$C${1},0)),\"\")", count.ToString(), dataCount.ToString());
                    }
                    catch (Exception)
                    {
                        hiddenSheet.Cells[count, 4].Formula = string.Format("=IFERROR(INDEX($A$2:$A${1};MATCH(ROWS($C$2:C{0});$C$2:$C${1};0));\"\")", count.ToString(), dataCount.ToString());
                    }
                    count += 1;
                }


                //use hidden sheet just created to create a NamedRange
                try
                {
                    // The name spans D2 down to the row holding the last match, using MAX of
                    // column C, so with two matches it covers D2:D3. It is scoped to the helper
                    // sheet, which is why CheckRange skips names ending in !DropDownList.
                    string refersTo = string.Format("={0}!$D$2:INDEX({0}!$D$2:$D${1},MAX({0}!$C$2:$C${1}),1)", hiddenSheetName, dataCount.ToString());
                    hiddenSheet.Names.Add("DropDownList", refersTo);
                }
                catch(Exception)
                {
                    string refersTo = string.Format("={0}!$D$2:INDEX({0}!$D$2:$D${1};MAX({0}!$C$2:$C${1});1)", hiddenSheetName, dataCount.ToString());
                    hiddenSheet.Names.Add("DropDownList", refersTo);
                }
                ExcelActiveSheet.Activate();
                // add combobox code directly to sheet code

                ExcelUtil excelutil = new ExcelUtil(ExcelActiveSheet);
                // Each selected cell gets a stop-style list validation pointing at the named range
                // itself, so typed values outside the list are rejected. The generated selection
                // handler later reads this validation formula back to learn the range name.
                foreach (Range item in entryRange)
                {
                    
                    int rIndex = excelutil.GetRowIndex(item.get_Address());
                    int cIndex = excelutil.GetColumnIndex(item.get_Address());


                    ExcelActiveSheet.Cells[rIndex, cIndex].Validation.Delete();

                    ExcelActiveSheet.Cells[rIndex, cIndex]
                                    .Validation.Add(XlDVType.xlValidateList,
                                    XlDVAlertStyle.xlValidAlertStop,
                                    Type.Missing, string.Format("={0}", rangeName),
                                    Type.Missing);
                }


                // The .xla location comes from the value saved by selectXLAButton_Click under the
                // current user's ExcelAutocomplete key; without it the handler stops after the
                // validation step.
                var regedit = Registry.CurrentUser.OpenSubKey("ExcelAutocomplete", true);
                var xlaPath = regedit == null ? "" : (string)regedit.GetValue("excelAutoCompleteXLApath", "");
                regedit?.Close();
                if (xlaPath.Equals(""))
                {
                    MessageBox.Show("Please select the .xla file");
                    Globals.ThisAddIn.Application.ScreenUpdating = true;
                    return;
                }
                // Adding the file and marking it installed loads the add-in so that
                // Application.Run can reach its macros below.
                var xlaAddIn = Globals.ThisAddIn.Application.AddIns.Add(
                                                                       xlaPath,
                                                                       System.Type.Missing);
                if (!xlaAddIn.Installed)
                {
                    xlaAddIn.Installed = true;
                }

                var runMacro = string.Format("{0}.{1}", "Sheet1", "CreateCombobox");
                // The combobox name passed here, range name plus _Cbb, is the same name the
                // injected event handlers are generated for. The trailing Type.Missing values fill
                // Run's optional argument slots.
                Globals.ThisAddIn.Application.Run(runMacro, rangeName + "_Cbb", Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing);

                // The returned code name is matched against VBComponent names to find the active
                // sheet's code module.
                string CodeName = Globals.ThisAddIn.Application.Run("returnSheetCodeName", Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing);


                vbext_ProcKind procKind = vbext_ProcKind.vbext_pk_Proc;

                foreach(Microsoft.Vbe.Interop.VBComponent component in activeWorkbook.VBProject.VBComponents)
                {
                    if(component.Name == CodeName)
                    {
                        Microsoft.Vbe.Interop.CodeModule codeModule = component.CodeModule;
                        int lineNum = codeModule.CountOfLines;


                        string codeExists = string.Empty;
                        if (lineNum > 0)
                            codeExists = codeModule.Lines[1, lineNum];

                        // Ranges the old selection handler already covers, such as those attached
                        // before Excel restarted, are kept in the one that replaces it.
                        foreach (string r in tempHash.Keys)
                            if (!ranges.Contains(r) && codeExists.Contains(string.Format("If str = \"{0}\" Then", r)))
                                ranges.Add(r);

                        int i = 1;
                        var exists = false;
                        // Finds the first line whose procedure is Worksheet_SelectionChange, then
                        // removes that procedure so a fresh one covering every range on the sheet
                        // can be appended.
                        while ( i < lineNum )
                        {
                            string procOfLine = codeModule.get_ProcOfLine(i, out procKind);
                            if (procOfLine == "Worksheet_SelectionChange")
                            {

                                int j = i + 1;
                                vbext_ProcKind procKind2 = vbext_ProcKind.vbext_pk_Proc;
                                while ( j < lineNum)
                                {
                                    string procOfLine2 = codeModule.get_ProcOfLine(j, out procKind2);
                                    if (!String.IsNullOrEmpty(procOfLine2)) {
                                        if (!procOfLine2.Equals("Worksheet_SelectionChange"))
                                        {
                                            codeModule.DeleteLines(i, j - i);
                                            lineNum = codeModule.CountOfLines;
                                            codeExists = codeModule.Lines[1, lineNum];
                                            exists = true;
                                            break;
                                        }
                                    }
                                    j++;
                                }
                                if (!exists)
                                {
                                    // When no later procedure is found, the selection handler runs
                                    // to the end of the module, so everything from its first line
                                    // on is deleted.
                                    codeModule.DeleteLines(i, lineNum - i + 1);
                                    lineNum = codeModule.CountOfLines;
                                    codeExists = codeModule.Lines[1, lineNum];
                                }
                                

                                break;
                            }
                            ++i; 
                        }

                        // codeExists has been re-read after any deletion, so the duplicate checks
                        // only see code that remains in the module.
                        string newCode = InsertCodeNotDuplicate(codeExists, rangeName + "_Cbb", ranges, hiddenSheetName);
                        component.CodeModule.AddFromString(newCode);                      
                        break;
                    }
                    
                }
  


            }

            catch (System.Runtime.InteropServices.COMException ex)
            {
                MessageBox.Show("There is an error occured: " + ex.Message);
            }
            Globals.ThisAddIn.Application.ScreenUpdating = true;
       }
            

       private string onlyAlpha(string input)
        {
            // A round trip through the system code page, which VBA modules are written in, keeps
            // the letters VBA can hold and replaces any other character with '?'.
            return Encoding.Default.GetString(Encoding.Default.GetBytes(input));
        }

        private string CreateName(string rangeName)
        {
            string str = onlyAlpha(rangeName);
            if (str.Length > 27)
            {
                // Keeps the helper sheet name within Excel's 31-character sheet name limit: a
                // 30-character name keeps its first 27 characters plus _Cbb.
                return str.Substring(0, 27) + "_Cbb";
            }
            else
            {
                return str + "_Cbb";
            }
            
            
        }

       

        /// <summary>
        /// Builds VBA text to append to a sheet module. rangeName arrives already suffixed with
        /// _Cbb and names the combobox control, while ranges holds the plain range names on the
        /// sheet. Declarations and the three control handlers are emitted only when their exact
        /// text is absent, so repeated runs add nothing twice. The selection handler is always
        /// emitted because the caller deletes the old one first.
        /// sheetName is the helper sheet, as CreateName named it, that the Change and LostFocus
        /// handlers read.
        /// </summary>
        private string InsertCodeNotDuplicate(string codeExists, string rangeName, List<string> ranges, string sheetName)
        {

            rangeName = onlyAlpha(rangeName);

            StringBuilder sb = new StringBuilder();


            // The change flag gates the list refresh in the Change handler; the lost flag gates
            // writing the value back in LostFocus.
            if (!codeExists.Contains(string.Format("Public {0}_comboLostFlg As Boolean", rangeName)))
            {
                sb.AppendLine(string.Format("Public {0}_comboLostFlg As Boolean", rangeName));
            }
            if (!codeExists.Contains(string.Format("Public {0}_comboChangeFlg As Boolean", rangeName)))
            {
                sb.AppendLine(string.Format("Public {0}_comboChangeFlg As Boolean", rangeName));
            }
            if (!codeExists.Contains("Public hiddenSheet As Worksheet"))
            {
                sb.AppendLine("Public hiddenSheet As Worksheet");
            }


            if (!codeExists.Contains(string.Format("Private Sub {0}_Change()", rangeName)))
            {
                // The Change handler writes the typed text into H2 so the helper formulas
                // refilter, then adds the matches, pads with blanks up to 8 entries, and removes
                // the old entries from the front, so the list never empties while it is rebuilt.
                // With 8 old entries and 3 matches, 3 matches and 5 blanks are added and the first
                // 8 are removed. The flag is cleared while it runs so its own edits do not
                // re-enter it.
                sb.AppendLine(string.Format(@"Private Sub {0}_Change()
Set hiddenSheet = ThisWorkbook.Sheets(""{1}"")
If {0}_comboChangeFlg = True Then
    Dim LRange As Range
    Dim SRange As Range
    Dim countRange As Integer
    Dim countCombobox As Integer
    Dim add As Integer
    hiddenSheet.Range(""H2"") = {0}.Text
    Set LRange = hiddenSheet.Range(""DropDownList"")
    countRange = LRange.count
    countCombobox = Me.{0}.ListCount
    add = 8 - countRange
    {0}_comboChangeFlg = False

    For Each SRange In LRange
        Me.{0}.AddItem SRange.Value
    Next
    For i = 1 To add
        Me.{0}.AddItem """"
    Next
    For i = 1 To countCombobox
        Me.{0}.RemoveItem 0
    Next
    
    {0}_comboChangeFlg = True
    Me.{0}.DropDown
End If
End Sub", rangeName, sheetName));
            }

            if (!codeExists.Contains(string.Format("Private Sub {0}_LostFocus()", rangeName)))
            {
                // On losing focus, the combobox value goes into the cell it covers and into H2,
                // and the box is hidden. Events are suspended meanwhile so the cell write does not
                // fire the selection handler.
                sb.AppendLine(string.Format(@"Private Sub {0}_LostFocus()
Dim str as String
If {0}_comboLostFlg = True Then
  Set hiddenSheet = ThisWorkbook.Sheets(""{1}"")
  Application.ScreenUpdating = False
  Application.EnableEvents = False
  {0}_comboChangeFlg = False
  With Me.{0}
    .TopLeftCell.Value = .Value
    .Width = 0
    .Visible = False
  End With
  Debug.Print ""The value is now "" {0}.Value

  hiddenSheet.Range(""H2"").Value = {0}.Value
  Application.ScreenUpdating = True
  Application.EnableEvents = True
  {0}_comboChangeFlg = True
End If
End Sub", rangeName, sheetName));
            }

            if (!codeExists.Contains(string.Format("Private Sub {0}_KeyDown(ByVal KeyCode As MSForms.ReturnInteger, ByVal Shift As Integer)", rangeName)))
            {
                // Tab and Enter commit the value and move right or down. Enter takes the first
                // list entry while a linked cell is set. Arrow keys clear the link and turn off
                // refresh so browsing the list does not refilter it. Other keys turn refresh on
                // only once the current value has two or more characters.
                sb.AppendLine(string.Format(@"Private Sub {0}_KeyDown(ByVal KeyCode As MSForms.ReturnInteger, ByVal Shift As Integer)
        
      Select Case KeyCode
        Case 9 'Tab
          ActiveCell.Value = {0}.Value
          {0}_comboLostFlg = True
          ActiveCell.Offset(0, 1).Activate
        Case 13 'Enter
          
          'When the user hits enter, use the first value of the range'  
          If (StrComp (Me.{0}.LinkedCell, """") <> 0) Then
            Debug.Print ""User still at the cell, not travelling down""
            {0}.Value = Me.{0}.List(0,0)            
            ActiveCell.Value = Me.{0}.List(0,0)            
          Else
            Debug.Print ""user goes down"" TypeName({0}.Value)
            Debug.Print ""user goes to value"" Me.{0}.List(0,0)
            ActiveCell.Value = {0}.Value
          End If
          {0}_comboLostFlg = True
          ActiveCell.Offset(1, 0).Activate

        Case 40 'Down
          {0}_comboChangeFlg = False
          With Me.{0}
            .LinkedCell = """"
          End With
        Case 38 'Down
          {0}_comboChangeFlg = False
          With Me.{0}
            .LinkedCell = """"
          End With
        Case Else
            If(LEN({0}.Value) < 2 ) Then
                {0}_comboChangeFlg = False
            Else
                {0}_comboChangeFlg = True
            End If
      End Select
End Sub", rangeName));
            }


            // The selection handler acts only on cells with list validation (type 3) and strips
            // the leading '=' from the validation formula to recover the range name that selects
            // the matching combobox.
            sb.AppendLine(@"Private Sub Worksheet_SelectionChange(ByVal Target As Range)
Dim str As String
Dim cboTemp As Object
Dim ws As Worksheet
Set ws = ActiveSheet
Dim LRange As Range
Dim SRange As Range
On Error GoTo errHandler
  If Target.Validation.Type = 3 Then
    Application.EnableEvents = False
    'get the data validation formula
    str = Target.Validation.Formula1
    str = Right(str, Len(str) - 1)
    'strCode = MD5(str)
    'MsgBox str");



            // One branch per range on the sheet picks the combobox whose name is that range plus
            // _Cbb.
            foreach (string r in ranges)
            {
                sb.AppendLine(string.Format(@"    If str = ""{0}"" Then
      'Set cboTemp = Me.{0}
      Set cboTemp = Me.{0}_Cbb
    End If", r));
            }


            // The chosen range's flags start false so seeding the list and linking H2 below
            // trigger no Change refresh or LostFocus write-back.
            foreach (string r in ranges)
            {
                sb.AppendLine(string.Format(@"    If str = ""{0}"" Then
      {0}_Cbb_comboChangeFlg = False
      {0}_Cbb_comboLostFlg = False
    End If", r));
            }


            // Every other range's combobox is marked to write back its value when it loses focus.
            foreach (string r in ranges)
            {
                sb.AppendLine(string.Format(@"    If str <> ""{0}"" Then
      {0}_Cbb_comboLostFlg = True
    End If", r));
            }

            // The combobox first writes its value into the cell it last covered, then moves over
            // the target, 15 points wider and 3 taller, with H2 seeded from the target's value so
            // the list starts filtered. The list is refilled with the same pad-to-8 swap as the
            // Change handler.
            sb.AppendLine(string.Format(@"    With cboTemp
      .TopLeftCell.Value = .Value
    End With
    Set hiddenSheet = ThisWorkbook.Sheets(Left(str, 27) & ""_Cbb"")
    hiddenSheet.Range(""H2"").Value2 = Target.Value2
    Set LRange = hiddenSheet.Range(""DropDownList"")
    With cboTemp
      'show the combobox with the list
      .Visible = True
      .Left = Target.Left
      .Top = Target.Top
      .Width = Target.Width + 15
      .Height = Target.Height + 3
      Dim countRange As Integer
      Dim countCombobox As Integer
      Dim add As Integer
      countRange = LRange.Count
      countCombobox = .ListCount
      add = 8 - countRange
     
      For Each SRange In LRange
        .AddItem SRange.Value
      Next
      For i = 1 To add
        .AddItem """"
      Next
      For i = 1 To countCombobox
        .RemoveItem 0
      Next"));

            foreach (string r in ranges)
            {
                sb.AppendLine(string.Format(@"      If str = ""{0}"" Then
        {0}_Cbb_comboChangeFlg = True
      End If", r));
            }

            // Linking to the helper sheet's H2 makes later typing in the combobox update the
            // search cell directly.
            sb.AppendLine(@"      .LinkedCell = hiddenSheet.Name & ""!H2""
    End With
    cboTemp.Activate
  End If
  Application.EnableEvents = True
  Exit Sub
errHandler:");
            // On any error, every combobox is set to write back on focus loss and events are
            // turned back on, so no event stays suspended.
            foreach (string r in ranges)
            {
                sb.AppendLine(string.Format(@"  {0}_comboLostFlg = True", r+"_Cbb"));
            }
            sb.AppendLine(@"  Application.EnableEvents = True
  Exit Sub
End Sub");
            return sb.ToString();
        }

        private bool CheckRange(string rangeName)
        {
            // ตรวจสอบชื่อ range ว่ามี DropDownList อยู่ในชื่อหรือเปล่าด้วย
            Microsoft.Office.Interop.Excel.Name name = activeWorkbook.Names.Item(rangeName);
            // Sheet-scoped DropDownList names created on the helper sheets show up in the
            // workbook's names and must not be offered as sources.
            if (name.Name.EndsWith("!DropDownList"))
            {
                return false;
            }

            // ตรวจสอบ Range ว่าเป็นไฟล์ที่อยู่ใน column เดียวกัน (เป็น List)
            try
            {
                // A one-part address is a single cell and passes. A two-part address passes only
                // when GetColumnAddress gives the same result for both corners. Any exception,
                // such as a name whose target is not a range, gives false.
                string address = name.RefersToRange.get_Address();
                if (address.Split(':').Count() == 1)
                {
                    return true;
                }
                else if (address.Split(':').Count() == 2)
                {
                    var excel = new ExcelUtil();
                    string firstAddress = excel.GetColumnAddress(address.Split(':')[0]);
                    string lastAddress = excel.GetColumnAddress(address.Split(':')[1]);
                    if (firstAddress == lastAddress)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Compares exact sheet names and returns false when no worksheet matches.
        /// </summary>
        private bool ishiddenSheetExists(String sheetName)
        {

            foreach (Worksheet xlSheet in activeWorkbook.Worksheets)
            {
                if (xlSheet.Name == sheetName)
                    return true;
            }
            return false;
        }

        private void Application_SheetSelectionChange(object sender, Microsoft.Office.Interop.Excel.Range Target)
        {
            MessageBox.Show("A");
        }

        private void clearLicenseButton_Click(object sender, RibbonControlEventArgs e)
        {
            // The license file path is relative, so it resolves against the process's current
            // directory.
            System.IO.File.Delete("register.lic");
            Properties.Settings.Default.licenseActivated = false;
            Properties.Settings.Default.Save();
        }

        private void helpButton_Click(object sender, RibbonControlEventArgs e)
        {
            System.Diagnostics.Process.Start("https://tickets.support.example/");
        }

        /// <summary>
        /// The license dialog opens only when license_checker succeeds.
        /// </summary>
        private void showLicenseButton_Click(object sender, RibbonControlEventArgs e)
        {

            if (Checker.license_checker())
            {
                zalnetoLicense license = new zalnetoLicense();
                license = Checker.license_reader();
                ExcelAutocomplete.license lic = new ExcelAutocomplete.license();
                lic.ShowDialog();

            }
        }

        private void tutButton_Click(object sender, RibbonControlEventArgs e)
        {
            Tutorial tut = new Tutorial();
            tut.ShowDialog();
        }

        /// <summary>
        /// Requires a license outright; unlike selection there is no free path for small lists.
        /// </summary>
        private void updateButton_Click(object sender, RibbonControlEventArgs e)
        {



            if (!Properties.Settings.Default.licenseActivated)
            {
                if (!Checker.license_checker()) // ถ้าไม่พบ ID บนเครื่อง
                {
                    license lic = new license();
                    lic.ShowDialog();
                    return;
                }
            }

            Worksheet workSheet;
            Range entryRange = Globals.ThisAddIn.Application.Selection;
            long rowsCount = entryRange.Rows.Count;
            long columnsCount = entryRange.Columns.Count;

            long total = rowsCount * columnsCount;

            if (total > Properties.Settings.Default.maxSize)
            {
                MessageBox.Show("The size of entry range is too large!!! (" + total.ToString("#,0") + " cells)" + Environment.NewLine + "Please select an entry range that include below than 10.000 cells!", "Overload!!!");
                return;
            }

            activeWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            workSheet = activeWorkbook.ActiveSheet;

            var ranges = new List<string>();
            if (workList.Keys.Contains(workSheet))
            {
                ranges = workList.Where(x => x.Key == workSheet).First().Value;
            }

            Worksheet ExcelActiveSheet = Globals.ThisAddIn.Application.ActiveSheet;
            string rangeName = string.Empty;

            if (activeWorkbook.Names.Count == 0)
            {
                MessageBox.Show("Please create a range first. Currently, there is not any range defined.");
                return;
            }
            var tempHash = new Dictionary<String, string>();
            foreach (Microsoft.Office.Interop.Excel.Name name in activeWorkbook.Names)
            {
                if (CheckRange(name.Name))
                {
                    tempHash.Add(name.Name, name.RefersTo);
                }
            }
            if (tempHash.Count == 0)
            {
                MessageBox.Show("Please set range in one column only!");
                return;
            }
            RangeNameList rangeform = new RangeNameList(tempHash);
            rangeform.Text = "Update Range Data...";
            rangeform.ShowDialog();
            if (String.IsNullOrEmpty(rangeform.returnName)) { return; }
            rangeName = rangeform.returnName;

            // Records the range for the sheet the same way as selection, although this handler
            // regenerates no code.
            if (!ranges.Contains(rangeName))
            {
                ranges.Add(rangeName);
                workList.Remove(workSheet);
                workList.Add(workSheet, ranges);
            }

            //create new name for hiddenSheet 
            string hiddenSheetName = CreateName(rangeName);
            Globals.ThisAddIn.Application.ScreenUpdating = false;
            try
            {

                // The helper sheet is deleted and rebuilt under the same name, so the handlers
                // already in the sheet module, which look it up by name, keep working with the new
                // data.
                activeWorkbook.Sheets[hiddenSheetName].Application.DisplayAlerts = false;
                activeWorkbook.Sheets[hiddenSheetName].Visible = XlSheetVisibility.xlSheetVisible;
                activeWorkbook.Sheets[hiddenSheetName].Delete();
                Globals.ThisAddIn.Application.DisplayAlerts = true;

                //Use range name to insert lookup formula and data validation
                //formula in each column in hiddensheet            
                Worksheet hiddenSheet = activeWorkbook.Worksheets.Add();
                hiddenSheet.Name = hiddenSheetName;
                hiddenSheet.Visible = XlSheetVisibility.xlSheetHidden;
                hiddenSheet.Activate();
                var name2 = activeWorkbook.Names.Item(rangeName);
                var rg2 = name2.RefersToRange;
                hiddenSheet.Cells[1, 1].Value2 = rangeName;

                int count = 2;



                // Same formula layout as in selectButton_Click: items in A, match flag in B, match
                // number in C, gathered matches in D.
                foreach (Range cellRange in rg2.Cells)
                {
                    hiddenSheet.Cells[count, 1].Value2 = cellRange.Value2;
                    try
                    {
                        hiddenSheet.Cells[count, 2].Formula = string.Format("=--ISNUMBER(IFERROR(SEARCH($H$2,A{0},1),\"\"))", count.ToString());
                        hiddenSheet.Cells[count, 3].Formula = string.Format("=IF(B{0}=1,COUNTIF($B$2:B{0},1),\"\")", count.ToString());
                    }
                    catch (Exception)
                    {
                        hiddenSheet.Cells[count, 2].Formula = string.Format("=--ISNUMBER(IFERROR(SEARCH($H$2;A{0};1);\"\"))", count.ToString());
                        hiddenSheet.Cells[count, 3].Formula = string.Format("=IF(B{0}=1;COUNTIF($B$2:B{0};1);\"\")", count.ToString());
                    }

                    count += 1;
                }
                int dataCount = count - 1;
                count = 2;

                foreach (Range cellRange in rg2.Cells)
                {
                    try
                    {
                        hiddenSheet.Cells[count, 4].Formula = string.Format("=IFERROR(INDEX($A$2:$A${1},MATCH(ROWS($C$2:C{0}),$C$2:$C${1},0)),\"\")", count.ToString(), dataCount.ToString());
                    }
                    catch (Exception)
                    {
                        hiddenSheet.Cells[count, 4].Formula = string.Format("=IFERROR(INDEX($A$2:$A${1};MATCH(ROWS($C$2:C{0});$C$2:$C${1};0));\"\")", count.ToString(), dataCount.ToString());
                    }
                    count += 1;
                }

                //use hidden sheet just created to create a NamedRange

                try
                {
                    // The DropDownList name is recreated on the new sheet because the old one went
                    // away with the deleted sheet.
                    string refersTo = string.Format("={0}!$D$2:INDEX({0}!$D$2:$D${1},MAX({0}!$C$2:$C${1}),1)", hiddenSheetName, dataCount.ToString());
                    hiddenSheet.Names.Add("DropDownList", refersTo);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                    string refersTo = string.Format("={0}!$D$2:INDEX({0}!$D$2:$D${1};MAX({0}!$C$2:$C${1});1)", hiddenSheetName, dataCount.ToString());
                    hiddenSheet.Names.Add("DropDownList", refersTo);
                }
                ExcelActiveSheet.Activate();

            }

            catch (System.Runtime.InteropServices.COMException ex)
            {
                MessageBox.Show("There is an error occured: " + ex.Message);
            }
            Globals.ThisAddIn.Application.ScreenUpdating = true;
        }

        private void selectXLAButton_Click(object sender, RibbonControlEventArgs e)
        {
            var openDialog = new System.Windows.Forms.OpenFileDialog();
            openDialog.Title = "Select .xla file location";
            openDialog.DefaultExt = "xla";
            if (openDialog.ShowDialog() == DialogResult.OK)
            {
                // The chosen path is saved under the current user's registry key, where
                // selectButton_Click reads it.
                var regkey = Registry.CurrentUser.CreateSubKey("ExcelAutocomplete", true);
                regkey.SetValue("excelAutoCompleteXLApath", openDialog.FileName);
                regkey.Close();
            }
        }

        /// <summary>
        /// Disposes the components container when called from Dispose rather than from a finalizer,
        /// then lets the base class release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
