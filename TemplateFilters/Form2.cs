/*
 * Shows ThisApplication.CheckBoxItem as a check list, and OK copies the checked entries' texts
 * into the static CeknuteItems. The static Cancel flag tells callers whether the dialog ended any
 * other way.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using myModule;

namespace DLL
{
    // Multi-sheet dialog of TemplateFilters: which other sheets' rebars the template keeps.
    public class Form2 : Form
    {
        public static bool Cancel = false;
        /// <summary>
        /// Replaced on each OK and never cleared, so after a cancel it still holds the choice from
        /// the last OK.
        /// </summary>
        public static List<string> CeknuteItems = new List<string>();

        public Form2()
        {
            Cancel = false;
            Text = "Rebars of other sheets";
            Width = 300;
            Height = 320;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            CheckedListBox items = new CheckedListBox { Name = "items", Left = 12, Top = 12, Width = 260, Height = 210, CheckOnClick = true };
            items.Items.AddRange(ThisApplication.CheckBoxItem.ToArray());
            Button ok = new Button { Name = "ok", Text = "OK", Left = 82, Top = 236, Width = 90, DialogResult = DialogResult.OK };
            Button cancel = new Button { Name = "cancel", Text = "Cancel", Left = 182, Top = 236, Width = 90, DialogResult = DialogResult.Cancel };
            // Cast<string> throws unless every checked entry is a string, so CheckBoxItem must
            // hold strings.
            ok.Click += (s, e) => CeknuteItems = items.CheckedItems.Cast<string>().ToList();
            FormClosing += (s, e) => Cancel = DialogResult != DialogResult.OK;
            Controls.AddRange(new Control[] { items, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
