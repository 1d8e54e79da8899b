namespace ExcelAutocomplete
{
    using System.Collections.Generic;
    using Microsoft.Office.Interop.Excel;
    using Microsoft.Office.Tools.Ribbon;

    partial class Ribbon : RibbonBase
    {
        private System.ComponentModel.IContainer components = null;

        // The range names attached on each worksheet since the ribbon loaded.
        private Dictionary<Worksheet, List<string>> workList = new Dictionary<Worksheet, List<string>>();
        private Workbook activeWorkbook;

        public Ribbon()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.selectButton = new RibbonButton { Name = "selectButton", Label = "Attach autocomplete" };
            this.updateButton = new RibbonButton { Name = "updateButton", Label = "Update list data" };
            this.selectXLAButton = new RibbonButton { Name = "selectXLAButton", Label = "Select .xla file" };
            this.showLicenseButton = new RibbonButton { Name = "showLicenseButton", Label = "Show license" };
            this.clearLicenseButton = new RibbonButton { Name = "clearLicenseButton", Label = "Clear license" };
            this.helpButton = new RibbonButton { Name = "helpButton", Label = "Help" };
            this.tutButton = new RibbonButton { Name = "tutButton", Label = "Tutorial" };
            this.selectButton.Click += new RibbonControlEventHandler(this.selectButton_Click);
            this.updateButton.Click += new RibbonControlEventHandler(this.updateButton_Click);
            this.selectXLAButton.Click += new RibbonControlEventHandler(this.selectXLAButton_Click);
            this.showLicenseButton.Click += new RibbonControlEventHandler(this.showLicenseButton_Click);
            this.clearLicenseButton.Click += new RibbonControlEventHandler(this.clearLicenseButton_Click);
            this.helpButton.Click += new RibbonControlEventHandler(this.helpButton_Click);
            this.tutButton.Click += new RibbonControlEventHandler(this.tutButton_Click);
            this.Load += new RibbonUIEventHandler(this.Ribbon1_Load);
        }

        internal RibbonButton selectButton;
        internal RibbonButton updateButton;
        internal RibbonButton selectXLAButton;
        internal RibbonButton showLicenseButton;
        internal RibbonButton clearLicenseButton;
        internal RibbonButton helpButton;
        internal RibbonButton tutButton;
    }
}
