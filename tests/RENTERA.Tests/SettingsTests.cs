/*
 * Tests run the settings dialog through Models.Invoke of "RENTERA.InvokeSetup". The tests answer
 * Form2 and read the settings file back. Types gives the model two multi-reference annotation
 * types and two rebar tag symbols to offer in the combo boxes. The tests expect the file to hold
 * four lines: the multi type, the multiFew type, the single tag and the parameter name.
 */
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Xunit;

namespace RENTERA.Tests
{
    // Settings (Setup.dll) through RENTERA's InvokeSetup, its dialog answered from the test.
    public class SettingsTests
    {
        const string Types = "<Element id='10' class='ViewSection' category='OST_Views'/>"
            + "<Element id='31' class='MultiReferenceAnnotationType' category='OST_MultiReferenceAnnotations' name='Set Default'/>"
            + "<Element id='32' class='MultiReferenceAnnotationType' category='OST_MultiReferenceAnnotations' name='Set 45'/>"
            + "<Element id='41' class='FamilySymbol' category='OST_RebarTags'><Param name='Family Name' string='Rebar Tag'/><Param name='Type Name' string='Standard'/></Element>"
            + "<Element id='42' class='FamilySymbol' category='OST_RebarTags'><Param name='Family Name' string='Rebar Tag'/><Param name='Type Name' string='Length'/></Element>";

        [Fact]
        public void SettingsWritesTheFourChosenLines()
        {
            // Called without lines, SettingsFile only yields the path, so the assertion reads what
            // the dialog wrote.
            string file = Models.SettingsFile();
            Models.Answer("Form2", form =>
            {
                // Exactly the two MultiReferenceAnnotationType elements, 31 and 32, are expected
                // as items.
                Assert.Equal(2, ((ComboBox)form.Controls["multi"]).Items.Count);
                ((ComboBox)form.Controls["multi"]).SelectedItem = "Set 45";
                ((ComboBox)form.Controls["multiFew"]).SelectedItem = "Set Default";
                ((ComboBox)form.Controls["single"]).SelectedItem = "Rebar Tag : Length";
                form.Controls["parameter"].Text = "Partition";
                ((Button)form.Controls["ok"]).PerformClick();
            });
            Models.Invoke("RENTERA.InvokeSetup", Models.Open(Types));
            // The file lines follow the control order multi, multiFew, single, parameter.
            Assert.Equal(new[] { "Set 45", "Set Default", "Rebar Tag : Length", "Partition" }, File.ReadAllLines(file));
        }

        [Fact]
        public void CancelledSettingsWriteNothingAndShowTheOfflineServer()
        {
            // The file is seeded so that the dialog can be checked for preselecting its first
            // line.
            string file = Models.SettingsFile("Set 45", "Set Default", "Rebar Tag : Length", "Partition");
            string shown = null;
            Models.Answer("Form2", form =>
            {
                shown = ((ComboBox)form.Controls["multi"]).Text;
                // Label texts are appended after "|" so that the assertions below can search them
                // in one string.
                foreach (Control c in form.Controls) if (c is Label) shown += "|" + c.Text;
                ((ComboBox)form.Controls["multi"]).SelectedItem = "Set Default";
                ((Button)form.Controls["cancel"]).PerformClick();
            });
            Models.Invoke("RENTERA.InvokeSetup", Models.Open(Types));
            Assert.StartsWith("Set 45|", shown);
            // The labels are expected to report the licence days as "N/A" and the server as
            // "Offline" in this run.
            Assert.Contains("Licence days: N/A", shown);
            Assert.Contains("Server: Offline", shown);
            // The selection changed to "Set Default" before Cancel, yet the first line stays "Set
            // 45".
            Assert.Equal("Set 45", File.ReadAllLines(file)[0]);
        }
    }
}
