/*
 * The constructor fills the read-only MAC box from Checker and prefills the other three boxes from
 * register.lic when that file exists. Save rewrites the file and only then asks license_checker.
 * On rejection the form stays open for another try. register.lic is a relative path, so it
 * resolves against the process's current directory.
 */
namespace ExcelAutocomplete
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Shows this machine's MAC address as Checker finds it, and saves the email, transaction ID and
    /// licence code to register.lic in the order license_reader reads them. licenseActivated is set
    /// only when license_checker accepts the saved file.
    /// </summary>
    public partial class license : Form
    {
        private TextBox macTextBox = new TextBox();
        private TextBox emailTextBox = new TextBox();
        private TextBox transactionTextBox = new TextBox();
        private TextBox codeTextBox = new TextBox();
        private Button saveButton = new Button();

        public license()
        {
            Text = "License";
            ClientSize = new System.Drawing.Size(420, 180);
            AddField("MAC address", macTextBox, 10);
            AddField("Email", emailTextBox, 45);
            AddField("Transaction ID", transactionTextBox, 80);
            AddField("License code", codeTextBox, 115);
            macTextBox.ReadOnly = true;
            try
            {
                // If either Checker call throws, its message shows in the box instead, so the form
                // still opens.
                macTextBox.Text = Checker.GetMacUsingARP(Checker.get_local_ip_address());
            }
            catch (Exception e)
            {
                macTextBox.Text = e.Message;
            }
            if (File.Exists("register.lic"))
            {
                // The three empty strings pad the lines so that indexes 0 to 2 always exist. A
                // one-line file gives an email and two empty boxes, and any lines past the third
                // are ignored.
                string[] licf = File.ReadLines("register.lic").Concat(new[] { "", "", "" }).ToArray();
                emailTextBox.Text = licf[0];
                transactionTextBox.Text = licf[1];
                codeTextBox.Text = licf[2];
            }
            saveButton.SetBounds(320, 145, 90, 28);
            saveButton.Text = "Save";
            saveButton.Click += saveButton_Click;
            Controls.Add(saveButton);
        }

        private void AddField(string caption, TextBox textBox, int top)
        {
            // Each row puts its caption at x 10 and its box at x 115, and callers space the rows
            // 35 pixels apart.
            Controls.Add(new Label { Text = caption, Left = 10, Top = top + 3, Width = 100 });
            textBox.SetBounds(115, top, 295, 24);
            Controls.Add(textBox);
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            // Because the file is written first, license_checker reads these values, and a
            // rejected code is still left in the file.
            File.WriteAllLines("register.lic", new[] { emailTextBox.Text, transactionTextBox.Text, codeTextBox.Text });
            if (Checker.license_checker())
            {
                Properties.Settings.Default.licenseActivated = true;
                Properties.Settings.Default.Save();
                MessageBox.Show("The license is activated.");
                Close();
            }
            else
            {
                MessageBox.Show("The license code is not valid for this machine.");
            }
        }
    }
}
