/*
 * Refreshes ThisApplication.Days and Server from Activation, then stacks labelled combo boxes and
 * status lines down the form. On OK it writes the four chosen values, one per line, to
 * ThisApplication.SetupPath and then closes. The order of the List and Status calls fixes the
 * layout, and the buttons are placed from top after all the rows.
 */
using System;
using System.IO;
using System.Windows.Forms;
using myModule;

namespace DLL
{
    // Settings dialog of Setup.dll: the annotation types and the filter parameter kept in SetupRENTERA.txt,
    // and the internet, licence and server status.
    public class Form2 : Form
    {
        public static bool Cancel = false;
        public static string SheetForm2, ViewForm2;
        /// <summary>
        /// Y of the next row: each List adds 50 and each Status adds 22, so four lists and three
        /// status lines take it from 12 to 278, and the buttons sit at 286.
        /// </summary>
        private int top = 12;

        public Form2()
        {
            Cancel = false;
            Text = "RENTERA Settings";
            Width = 460;
            Height = 360;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ThisApplication.Days = Activation.ExpireDays();
            ThisApplication.Server = Activation.FastServerCheck();

            ComboBox multi = List("multi", "Multi-rebar annotation (4+ bars):", ThisApplication.ITEMSmulti, ThisApplication.txt1);
            ComboBox multiFew = List("multiFew", "Multi-rebar annotation (fewer bars):", ThisApplication.ITEMSmulti, ThisApplication.txt2);
            ComboBox single = List("single", "Single rebar tag:", ThisApplication.ITEMSsingle, ThisApplication.txt3);
            ComboBox parameter = List("parameter", "Filter rule parameter (or enter some reinforcement parameter):", ThisApplication.ITEMSParameterAssign, ThisApplication.txt4);
            // Switched after List so the box accepts typed text; Text is set again so that a saved
            // value outside the items still shows.
            parameter.DropDownStyle = ComboBoxStyle.DropDown;
            parameter.Text = ThisApplication.txt4;
            Status("Internet: " + ThisApplication.Internet);
            Status("Licence days: " + ThisApplication.Days);
            Status("Server: " + ThisApplication.Server);

            Button ok = new Button { Name = "ok", Text = "OK", Left = 240, Top = top + 8, Width = 90 };
            Button cancel = new Button { Name = "cancel", Text = "Cancel", Left = 340, Top = top + 8, Width = 90, DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) =>
            {
                // Line order matches txt1 to txt4, which preselect the boxes, and the file is
                // rewritten whole on each OK.
                File.WriteAllLines(ThisApplication.SetupPath, new[] { multi.Text, multiFew.Text, single.Text, parameter.Text });
                // The OK button has no DialogResult, so the dialog closes only here, after the
                // write; this line is skipped if the write throws.
                DialogResult = DialogResult.OK;
            };
            // Cancel is set only through this button, which Escape also presses; closing from the
            // title bar leaves it false.
            cancel.Click += (s, e) => Cancel = true;
            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Adds a label, then a pick-only combo box 20 below it with selected chosen, and moves top
        /// down one row.
        /// </summary>
        private ComboBox List(string name, string label, System.Collections.Generic.List<string> items, string selected)
        {
            Controls.Add(new Label { Text = label, Left = 12, Top = top, Width = 420 });
            ComboBox box = new ComboBox { Name = name, Left = 12, Top = top + 20, Width = 420, DropDownStyle = ComboBoxStyle.DropDownList };
            box.Items.AddRange(items.ToArray());
            box.SelectedItem = selected;
            Controls.Add(box);
            top += 50;
            return box;
        }

        private void Status(string text)
        {
            Controls.Add(new Label { Text = text, Left = 12, Top = top, Width = 420 });
            top += 22;
        }
    }
}
