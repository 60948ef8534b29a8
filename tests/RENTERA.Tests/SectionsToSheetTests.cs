/*
 * Tests run Sections to Sheet through its dll() entry on models built from XML fragments. Sheet
 * and Section build the elements, and Run answers Form2 with OK or Cancel. Placed then reads back
 * the viewports. The filter shown in the dialog, such as "VT5", is compared with the section
 * names, and each section the tool places gets the sheet's number in its Sheet Number parameter.
 */
extern alias SectionsToSheet;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Xunit;

namespace RENTERA.Tests
{
    // Sections to Sheet: its dll() run behind the licence check, the dialog answered from the test.
    public class SectionsToSheetTests
    {
        static string Sheet(int id, string number, string name)
        {
            return "<Element id='" + id + "' class='ViewSheet' category='OST_Sheets'><Param name='Sheet Number' string='" + number + "'/><Param name='Sheet Name' string='" + name + "'/></Element>";
        }

        static string Section(int id, string name, string sheet)
        {
            return "<Element id='" + id + "' class='ViewSection' category='OST_Views' name='" + name + "'><Param name='Sheet Number' string='" + sheet + "'/></Element>";
        }

        /// <summary>
        /// The handler is registered before dll() because the dialog opens during that call; if no
        /// Form2 appears, the method returns null.
        /// </summary>
        static string Run(Document doc, bool ok)
        {
            string shown = null;
            Models.Answer("Form2", form =>
            {
                // Captures the prefilled sheet and filter text joined by a space, for example
                // "S.05 VT5".
                shown = form.Controls["sheet"].Text + " " + form.Controls["view"].Text;
                ((Button)form.Controls[ok ? "ok" : "cancel"]).PerformClick();
            });
            new SectionsToSheet::myModule.ThisApplication().dll(Models.UI(doc));
            return shown;
        }

        static int[] Placed(Document doc)
        {
            return new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Viewports).Select(v => v.Id.IntegerValue).ToArray();
        }

        [Fact]
        public void UnplacedViewsNamedWithTheFilterArePlacedOnTheSheet()
        {
            Document doc = Models.Open(Sheet(100, "S.05", "Výkres tvaru") + Sheet(101, "S.06", "Výkres výstuže") + Section(11, "VT5 Rez 1-1", "---")
                + Section(12, "VT5 Rez 2-2", "---") + Section(13, "VT5 Rez 3-3", "S.06") + Section(14, "VV6 Rez 4-4", "---"), activeView: 100);
            // "S.05" yields the drawing number "5" from what follows ".0", so the expected filter
            // is "VT5".
            Assert.Equal("S.05 VT5", Run(doc, true));
            // Only sections 11 and 12 get viewports: 13 is already on S.06 and 14 does not match
            // the VT5 filter.
            Assert.Equal(2, Placed(doc).Length);
            // After the run, 11 and 12 carry S.05, 13 keeps S.06 and 14 stays "---".
            Assert.Equal(new[] { "S.05", "S.05", "S.06", "---" }, new[] { 11, 12, 13, 14 }.Select(id => doc.GetElement(new ElementId(id)).LookupParameter("Sheet Number").AsString()));
        }

        [Fact]
        public void ACancelledDialogPlacesNothingAndTheDrawingNumberIsWhatFollowsTheDotZero()
        {
            Document doc = Models.Open(Sheet(100, "105", "Výkres výstuže") + Section(11, "VV105 Rez 1-1", "---"), activeView: 100);
            // Sheet "105" has no ".0", so the whole number appears in the filter, giving "VV105".
            Assert.Equal("105 VV105", Run(doc, false));
            Assert.Empty(Placed(doc));
            // A second model with no sections is opened only to read the prefill; "10.01" becomes
            // "VV1", since "1" follows ".0".
            Assert.Equal("10.01 VV1", Run(Models.Open(Sheet(100, "10.01", "Výkres výstuže"), activeView: 100), false));
        }
    }
}
