/*
 * Shows two text boxes prefilled from ThisApplication.SHN and VVN, and OK copies their text into
 * the static SheetForm2 and ViewForm2, which callers read after the dialog closes. The static
 * Cancel flag says whether the dialog ended some other way.
 */
using System.Windows.Forms;
using myModule;

namespace DLL
{
    // Sections to Sheet dialog: the sheet to place on, and the text that the views' names hold.
    public class Form2 : Form
    {
        public static bool Cancel = false;
        public static string SheetForm2, ViewForm2;

        public Form2()
        {
            // The static flag outlives each dialog, so it is cleared here for every new one.
            Cancel = false;
            Text = "Sections to Sheet";
            Width = 320;
            Height = 170;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            TextBox sheet = new TextBox { Name = "sheet", Left = 130, Top = 12, Width = 160, Text = ThisApplication.SHN };
            TextBox view = new TextBox { Name = "view", Left = 130, Top = 44, Width = 160, Text = ThisApplication.VVN };
            Button ok = new Button { Name = "ok", Text = "OK", Left = 100, Top = 84, Width = 90, DialogResult = DialogResult.OK };
            Button cancel = new Button { Name = "cancel", Text = "Cancel", Left = 200, Top = 84, Width = 90, DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) =>
            {
                // On a cancel these fields are not written, so they keep whatever an earlier OK
                // stored.
                SheetForm2 = sheet.Text;
                ViewForm2 = view.Text;
            };
            // True for any close but OK, including the title-bar button.
            FormClosing += (s, e) => Cancel = DialogResult != DialogResult.OK;
            Controls.AddRange(new Control[] { new Label { Text = "Sheet number:", Left = 12, Top = 15, Width = 110 }, sheet,
                new Label { Text = "View name holds:", Left = 12, Top = 47, Width = 110 }, view, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
