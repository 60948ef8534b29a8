/*
 * Builds a fixed password dialog whose Trial and Activate buttons each run an Activation call and
 * close the dialog once that call returns true; callers then read the static Cancel flag, which is
 * true unless such a call succeeded.
 */
using System;
using System.Windows.Forms;

namespace DLL
{
    // Activation dialog: shown by Activation.firstRun when this PC has no licence yet.
    public class Form1 : Form
    {
        /// <summary>
        /// Set on each close and not reset at construction, so it holds the last dialog's outcome
        /// until another dialog closes.
        /// </summary>
        public static bool Cancel = false;
        private bool done = false;
        private TextBox password = new TextBox();

        public Form1()
        {
            Text = "RENTERA activation";
            Width = 360;
            Height = 170;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Label label = new Label { Text = "Password:", Left = 12, Top = 18, Width = 70 };
            password.SetBounds(90, 15, 240, 22);
            password.UseSystemPasswordChar = true;
            Button trial = new Button { Text = "Trial", Left = 12, Top = 70, Width = 100 };
            Button activate = new Button { Text = "Activate", Left = 121, Top = 70, Width = 100 };
            Button cancel = new Button { Text = "Cancel", Left = 230, Top = 70, Width = 100, DialogResult = DialogResult.Cancel };
            trial.Click += (s, e) => Try(() => Activation.TrialButt());
            activate.Click += (s, e) => Try(() => Activation.ActivationButt(password.Text));
            Controls.AddRange(new Control[] { label, password, trial, activate, cancel });
            AcceptButton = activate;
            CancelButton = cancel;
            // Any close that did not follow a successful call leaves Cancel true, whether it came
            // from the Cancel button, Escape or the title bar.
            FormClosing += (s, e) => Cancel = !done;
        }

        /// <summary>
        /// An exception shows its message and leaves done false, so the dialog stays open for
        /// another try; only a true result closes it.
        /// </summary>
        private void Try(Func<bool> call)
        {
            try
            {
                done = call();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Licence server", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            if (done)
            {
                Close();
            }
        }
    }
}
