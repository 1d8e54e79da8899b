/*
 * A fixed-size form holding only a label that fills it and lists the four steps of use: define a
 * one-column named range, choose the .xla once, attach autocomplete to selected cells, and update
 * after the list changes.
 */
namespace ExcelAutocomplete
{
    using System.Windows.Forms;

    public partial class Tutorial : Form
    {
        public Tutorial()
        {
            Text = "Tutorial";
            ClientSize = new System.Drawing.Size(420, 150);
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10),
                Text = "1. Define a one-column named range holding the list." + System.Environment.NewLine +
                       "2. Choose the .xla file once with \"Select .xla file\"." + System.Environment.NewLine +
                       "3. Select the entry cells and click \"Attach autocomplete\"." + System.Environment.NewLine +
                       "4. After changing the list, click \"Update list data\"."
            });
        }
    }
}
