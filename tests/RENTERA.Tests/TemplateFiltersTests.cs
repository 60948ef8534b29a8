/*
 * Tests run TemplateFilters through its dll() entry on active view 10, which is placed on sheet
 * S-101. Each test then inspects the template assigned to that view afterwards. Model supplies
 * template 5, a solid fill pattern, a viewport on S-101 and rebars partitioned S-101 and S-102.
 * Run seeds the settings file, whose fourth line "Partition" appears in the expected filter names.
 * Filters returns the template's filter names in their stored order.
 */
extern alias TemplateFilters;
using System.Linq;
using CheckedListBox = System.Windows.Forms.CheckedListBox;
using Button = System.Windows.Forms.Button;
using Autodesk.Revit.DB;
using Xunit;

namespace RENTERA.Tests
{
    // TemplateFilters: its dll() run behind the licence check.
    public class TemplateFiltersTests
    {
        /// <summary>
        /// The escaped attribute gives the element the name "&lt;Solid fill&gt;".
        /// </summary>
        const string Model = "<Element id='5' class='ViewSection' category='OST_Views' name='Section Template' template='true'/>"
            + "<Element id='7' class='FillPatternElement' name='&lt;Solid fill&gt;'/>"
            + "<Element id='11' class='Viewport' category='OST_Viewports'><Param name='Sheet Number' string='S-101'/></Element>"
            + "<Element id='21' class='Rebar' category='OST_Rebar' views='10'><Param name='Partition' string='S-101'/></Element>"
            + "<Element id='22' class='Rebar' category='OST_Rebar' views='10'><Param name='Partition' string='S-102'/></Element>";

        static string View(string cls, int template, string extra = "")
        {
            return "<Element id='10' class='" + cls + "' category='OST_Views' viewTemplate='" + template + "'><Param name='Sheet Number' string='S-101'/>" + extra + "</Element>";
        }

        static View Run(Document doc)
        {
            Models.SettingsFile("Set 45", "Set Default", "Rebar Tag : Standard", "Partition");
            new TemplateFilters::myModule.ThisApplication().dll(Models.UI(doc));
            // The template is read after dll() because the tool may assign a different one.
            return (View)doc.GetElement(doc.ActiveView.ViewTemplateId);
        }

        static string[] Filters(View template)
        {
            return template.GetFilters().Select(id => template.Document.GetElement(id).Name).ToArray();
        }

        [Fact]
        public void SectionOnSheetGetsACopyOfItsTemplateWithTheSheetFilters()
        {
            Document doc = Models.Open(Model + View("ViewSection", 5));
            View template = Run(doc);
            Assert.Equal("Rez S-101", template.Name);
            // A copy is expected, named from the sheet, rather than template 5 itself.
            Assert.NotEqual(5, template.Id.IntegerValue);
            Assert.Equal(new[] { "S-101 Sections Lines (does not equal)", "S-101 Hide Rebars (does not equal) Partition", "S-101 Color Rebars (does equal) Partition" }, Filters(template));
            ParameterFilterElement hide = new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)).Cast<ParameterFilterElement>().Single(f => f.Name.Contains("Hide"));
            // The Hide filter hides partitions other than S-101, so only rebar 22, partitioned
            // S-102, passes it.
            Assert.Equal(new[] { 22 }, new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Rebar).WherePasses(hide.ElementFilter).Select(e => e.Id.IntegerValue));
        }

        [Fact]
        public void PlanNamesItsTemplatePodorysAndReusesAFilterOfTheSameName()
        {
            string filter = "<Element id='8' class='ParameterFilterElement' name='S-101 Sections Lines (does not equal)'/>";
            // The Associated Level parameter marks the active view as a plan.
            Document doc = Models.Open(Model + filter + View("ViewPlan", 5, "<Param name='Associated Level' string='Level 1'/>"));
            View template = Run(doc);
            Assert.Equal("Pôdorys S-101", template.Name);
            // Filter 8 already bears the expected name, so the template must use it as its first
            // filter.
            Assert.Equal(8, template.GetFilters().First().IntegerValue);
            // No second filter of that name may be created.
            Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)), f => f.Name == "S-101 Sections Lines (does not equal)");
        }

        [Fact]
        public void AnExistingSheetTemplateIsAssignedNotCopied()
        {
            string existing = "<Element id='6' class='ViewSection' category='OST_Views' name='Rez S-101' template='true'/>";
            Document doc = Models.Open(Model + existing + View("ViewSection", 5));
            // The element count is taken before the run to prove nothing is added.
            int elements = new FilteredElementCollector(doc).Count();
            Assert.Equal(6, Run(doc).Id.IntegerValue);
            Assert.Equal(elements, new FilteredElementCollector(doc).Count());
        }

        [Fact]
        public void ASheetTemplateAlreadySetTakesTheCheckedOtherSheets()
        {
            string existing = "<Element id='6' class='ViewSection' category='OST_Views' name='Rez S-101' template='true'/>";
            // The active view already uses template 6, named for its own sheet, so the tool asks
            // which other sheets to add.
            Document doc = Models.Open(Model + existing + View("ViewSection", 6));
            Models.Answer("Form2", form =>
            {
                ((CheckedListBox)form.Controls["items"]).SetItemChecked(0, true);
                ((Button)form.Controls["ok"]).PerformClick();
            });
            View template = Run(doc);
            Assert.Equal("Rez S-101(S-102)", template.Name);
            // The template is expected to gain an S-102 color filter and a combined "S-101,S-102"
            // hide filter after the existing S-101 one.
            Assert.Equal(new[] { "S-102 Color Rebars (does equal) Partition", "S-101 Hide Rebars (does not equal) Partition", "S-101,S-102 Hide Rebars (does not equal) Partition" }, Filters(template));
        }
    }
}
