/*
 * A picker dialog meant to be shown modally: each dictionary entry becomes one row, and the caller
 * reads returnName after it closes. Enter runs the OK handler, and Escape or Cancel closes it with
 * DialogResult.Cancel.
 */
namespace ExcelAutocomplete
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// Lists each qualifying range name with what it refers to; OK sets returnName to the chosen
    /// name, and closing any other way leaves it empty.
    /// </summary>
    public partial class RangeNameList : Form
    {
        public string returnName = string.Empty;

        private ListView nameListView = new ListView();
        private Button okButton = new Button();
        private Button cancelButton = new Button();

        public RangeNameList(Dictionary<string, string> names)
        {
            Text = "Select Range...";
            ClientSize = new System.Drawing.Size(400, 260);
            nameListView.SetBounds(10, 10, 380, 200);
            nameListView.View = View.Details;
            nameListView.FullRowSelect = true;
            nameListView.MultiSelect = false;
            nameListView.Columns.Add("Name", 150);
            nameListView.Columns.Add("Refers To", 220);
            // Rows follow the dictionary's enumeration order, and the key fills the first column,
            // so an item's Text is the name.
            foreach (var name in names)
            {
                nameListView.Items.Add(new ListViewItem(new[] { name.Key, name.Value }));
            }
            okButton.SetBounds(230, 220, 75, 28);
            okButton.Text = "OK";
            okButton.Click += okButton_Click;
            cancelButton.SetBounds(315, 220, 75, 28);
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { nameListView, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        private void okButton_Click(object sender, System.EventArgs e)
        {
            // With nothing selected the dialog stays open, and returnName keeps its previous
            // value.
            if (nameListView.SelectedItems.Count == 0)
            {
                MessageBox.Show("Please select a range.");
                return;
            }
            // MultiSelect is off, so index 0 is the only selected row.
            returnName = nameListView.SelectedItems[0].Text;
            // Setting DialogResult closes the modal form, so ShowDialog returns OK.
            DialogResult = DialogResult.OK;
        }
    }
}
